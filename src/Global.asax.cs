/*
 * Sets up routing and bearer-token issuing once at start-up, then rebuilds the user of each
 * request from the database. Start-up maps the attribute-routed Web API controllers, the
 * conventional MVC route that defaults to Home/Index, and OAuth server options with the token
 * endpoint at /Token. After authentication has set Context.User, the per-request handler takes the
 * signed-in name from the forms identity. It loads the matching acceso row with its employee and
 * that employee's direction, and turns their ids and names into claims. Because the row is read on
 * every request, changes to it take effect without signing in again.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Indicadores.Models;
using Indicadores.Models.Security;
using Microsoft.Owin.Security.OAuth;

namespace Indicadores
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config => config.MapHttpAttributeRoutes());
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            // Tokens issued at /Token expire after one day. AllowInsecureHttp lets the endpoint
            // answer over http as well as https.
            OAuthAuthorizationServerModule.Options = new OAuthAuthorizationServerOptions
            {
                TokenEndpointPath = "/Token",
                Provider = new MyAuthorizationServerProvider(),
                AccessTokenExpireTimeSpan = TimeSpan.FromDays(1),
                AllowInsecureHttp = true
            };
        }

        /// <summary>
        /// Gives every request a claims principal: a bearer token's identity stays as issued, a
        /// forms sign-in gets the claims of its acceso row, and anyone else an anonymous identity.
        /// </summary>
        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            var user = Context.User;
            // Any authenticated identity that is not a forms identity is kept as it is, not only
            // one from a bearer token.
            if (user != null && user.Identity.IsAuthenticated && !(user.Identity is FormsIdentity))
                return;
            // Built without an authentication type, so IsAuthenticated is false. This default also
            // stands when a forms cookie names a user who no longer has an acceso row.
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "") });
            if (user != null && user.Identity.IsAuthenticated)
            {
                using (var db = new ApplicationDbConext())
                {
                    string usuario = user.Identity.Name;
                    // Include fetches the employee and its direction together with the row. Either
                    // may still be null, which is why the claims below use ?. and fall back to 0
                    // or an empty name.
                    var acceso = db.Acceso.Include(x => x.Empleado.CatDirecciones).FirstOrDefault(x => x.usuario == usuario);
                    if (acceso != null)
                    {
                        var empleado = acceso.Empleado;
                        var direccion = empleado?.CatDirecciones;
                        // The "Forms" authentication type makes this identity authenticated.
                        // FullName joins the non-empty name parts with spaces: nombre "A",
                        // apellidopaterno "B" and a null apellidomaterno give "A B". Without an
                        // employee, FullName is the user name.
                        identity = new ClaimsIdentity(new[]
                        {
                            new Claim(ClaimTypes.Name, acceso.usuario),
                            new Claim("userLogin", acceso.usuario),
                            new Claim("idLogin", acceso.idacceso.ToString()),
                            new Claim("idGrupo", acceso.idgrupo.ToString()),
                            new Claim("idEmpleado", acceso.idempleado.ToString()),
                            new Claim("iddireccion", (empleado?.iddireccion ?? 0).ToString()),
                            new Claim("idsecretaria", (direccion?.idsecretaria ?? 0).ToString()),
                            new Claim("Name", empleado?.nombre ?? ""),
                            new Claim("FullName", empleado == null ? acceso.usuario
                                : string.Join(" ", new[] { empleado.nombre, empleado.apellidopaterno, empleado.apellidomaterno }.Where(p => !string.IsNullOrEmpty(p))))
                        }, "Forms");
                    }
                }
            }
            // Thread.CurrentPrincipal is set to the same principal, so code that reads the thread
            // sees the same claims as code that reads HttpContext.
            Context.User = Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
        }
    }
}
