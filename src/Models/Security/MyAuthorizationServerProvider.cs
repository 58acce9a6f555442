/*
 * Issues OAuth identities for the resource-owner password grant. Client validation accepts every
 * request. A user is granted only when an Acceso row has exactly that username with idgrupo 1 and
 * the directory accepts the username and password; otherwise the request fails with invalid_grant.
 */
using Indicadores.Models.Sistema;
using Indicadores.Models.SistemaPostgreSql;
using Microsoft.Owin.Security.OAuth;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Indicadores.Models.Security
{
    public class MyAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        public override async Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            context.Validated();
        }
        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            // The identity uses the options' AuthenticationType, so the token middleware accepts
            // it when Validated is called.
            var identity = new ClaimsIdentity(context.Options.AuthenticationType);
            // A context per request: the one provider serves token requests that run at the same time.
            ApplicationDbConext db = new ApplicationDbConext();
            var user = db.Acceso.Where(x => x.usuario == context.UserName).FirstOrDefault();
            // && short-circuits, so the directory bind runs only for a known group-1 user.
            if(user != null && user.idgrupo == 1
                && new ActiveDirectoryValidator().IsAuthenticated(context.UserName, context.Password))
            {
                identity.AddClaim(new Claim(ClaimTypes.Role, "admin"));
                identity.AddClaim(new Claim("username", "admin"));
                identity.AddClaim(new Claim(ClaimTypes.Name, "Usuario Ejemplo"));
                context.Validated(identity);
            }
            else
            {
                context.SetError("invalid_grant", "Provided username and password is incorrect...");
            }
        }
    }
}
