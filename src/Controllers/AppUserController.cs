/*
 * Signs a user in with a forms-authentication cookie only when two checks pass: the user name has
 * an acceso row, and the directory validator accepts the name and password. An empty name or
 * password, or a failed check, shows the form again with a message and the typed values.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using Indicadores.Models;
using Indicadores.Models.Api;
using Indicadores.Models.Sistema;

namespace Indicadores.Controllers
{
    /// <summary>
    /// Sign-in against the directory; the acceso row of the user name gives the session's claims
    /// (built on each request in Global.asax).
    /// </summary>
    public class AppUserController : Controller
    {
        ApplicationDbConext db = new ApplicationDbConext();

        public ActionResult Login()
        {
            return View(new Login());
        }

        [HttpPost]
        public ActionResult Login(Login model)
        {
            if (String.IsNullOrEmpty(model.usuario) || String.IsNullOrEmpty(model.password))
            {
                ViewBag.Mensaje = "Escriba el usuario y la contraseña.";
                return View(model);
            }
            var acceso = db.Acceso.Where(x => x.usuario == model.usuario).FirstOrDefault();
            // Because of the short-circuit, the directory is asked only when a row exists. Both
            // failures give the same message.
            if (acceso == null || !new ActiveDirectoryValidator().IsAuthenticated(model.usuario, model.password))
            {
                ViewBag.Mensaje = "Usuario o contraseña incorrectos.";
                return View(model);
            }
            // The cookie is not persistent, so it ends with the browser session.
            FormsAuthentication.SetAuthCookie(acceso.usuario, false);
            return RedirectToAction("Index", "Home");
        }
    }
}
