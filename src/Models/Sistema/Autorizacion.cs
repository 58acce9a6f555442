/*
 * Guards MVC actions. Unauthenticated requests are sent to ~/AppUser/Login. Authenticated users
 * whose group id is 1 pass with no lookup. Any other user passes only when a permission of their
 * group links to an active resource whose controller and action equal the current route's;
 * otherwise the request goes to ~/Home/Index.
 */
using Indicadores.Models.Extensions;
using Indicadores.Models.SistemaPostgreSql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Indicadores.Models.Sistema
{
    public class Autorizacion : AuthorizeAttribute
    {
        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            var currentUser = filterContext.HttpContext.User;
            var username = filterContext.HttpContext.User.Identity.Name.ToString();
            if (filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                if (currentUser.Identity.GetIdGrupo() != 1)
                {
                    ApplicationDbConext db = new ApplicationDbConext();
                    var currentController = filterContext.RouteData.Values["controller"].ToString();
                    // Route values hold the short name, so a resource's controller column must
                    // hold the class name: route "Home" matches only "HomeController".
                    currentController += "Controller";
                    var currentAction = filterContext.RouteData.Values["action"].ToString();
                    int idEmpleado = currentUser.Identity.GetIdEmpleado();
                    int idGrupo = currentUser.Identity.GetIdGrupo();
                    // The group's permissions are loaded first, then each Recurso is read through
                    // its navigation property and copied into a detached list.
                    var permisos = db.Permisoes.Where(x => x.idgrupo == idGrupo).ToList();
                    var recursos = new List<Recurso>();
                    foreach(var permiso in permisos)
                    {
                        Recurso recurso = new Recurso();
                        recurso.action = permiso.Recurso.action;
                        recurso.url = permiso.Recurso.url;
                        recurso.activo = permiso.Recurso.activo;
                        recurso.controller = permiso.Recurso.controller;
                        recursos.Add(recurso);
                    }
                    // Matching is exact and case-sensitive; only active resources grant access.
                    if (!recursos.Any(r => r.activo && r.controller == currentController && r.action == currentAction))
                    {
                        // Setting Result stops the action from running; leaving it null lets the
                        // request go on.
                        filterContext.Result = new RedirectResult("~/Home/Index");
                    }

                }

            }
            else
            {
                filterContext.Result = new RedirectResult("~/AppUser/Login");
            }
        }
    }
}
