using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;

namespace Indicadores.Models.Api
{
    /// <summary>
    /// Shares the Web API attribute's name so this namespace's [Authorize] resolves to it.
    /// </summary>
    public class AuthorizeAttribute : System.Web.Http.AuthorizeAttribute
    {
        /// <summary>
        /// Tells apart users who are not signed in from signed-in users who lack permission.
        /// </summary>
        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            // Reads HttpContext.Current, so it depends on running under the ASP.NET pipeline.
            if (!HttpContext.Current.User.Identity.IsAuthenticated)
            {
                //the user is not authenticated
                base.HandleUnauthorizedRequest(actionContext);
            }
            else
            {
                //the user is authenticated but not authorized to access the API
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);
            }

        }
    }
}
