// Stand-in for the Microsoft.Owin.Security.OAuth package (and the part of the OWIN pipeline the
// application used from it), which the package registry here does not serve. It holds only what
// the application calls: the authorization server provider and its two contexts, the server
// options, and an ASP.NET HTTP module that answers the token endpoint with the resource-owner
// password grant and turns "Authorization: Bearer <token>" into the request's user. Tokens are
// random strings kept in this process's memory until they expire.
using System;
using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerOptions
    {
        public string AuthenticationType { get; set; } = "Bearer";
        public string TokenEndpointPath { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        public bool AllowInsecureHttp { get; set; }
    }

    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            return Task.FromResult(0);
        }

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            return Task.FromResult(0);
        }
    }

    public abstract class BaseValidatingContext
    {
        protected BaseValidatingContext(OAuthAuthorizationServerOptions options)
        {
            Options = options;
        }

        public OAuthAuthorizationServerOptions Options { get; private set; }
        public bool IsValidated { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            Error = null;
            return true;
        }

        public void SetError(string error, string errorDescription)
        {
            IsValidated = false;
            Error = error;
            ErrorDescription = errorDescription;
        }
    }

    public class OAuthValidateClientAuthenticationContext : BaseValidatingContext
    {
        public OAuthValidateClientAuthenticationContext(OAuthAuthorizationServerOptions options) : base(options)
        {
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext : BaseValidatingContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(OAuthAuthorizationServerOptions options, string userName, string password)
            : base(options)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; private set; }
        public string Password { get; private set; }
        public ClaimsIdentity Identity { get; private set; }

        public bool Validated(ClaimsIdentity identity)
        {
            Identity = identity;
            return Validated();
        }
    }

    /// <summary>
    /// Registered in Web.config; the application sets Options at start.
    /// </summary>
    public class OAuthAuthorizationServerModule : IHttpModule
    {
        public static OAuthAuthorizationServerOptions Options { get; set; }

        static readonly ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>> Tokens =
            new ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>>();

        public void Init(HttpApplication application)
        {
            application.BeginRequest += (s, e) => OnBeginRequest(((HttpApplication)s).Context);
            application.AuthenticateRequest += (s, e) => OnAuthenticateRequest(((HttpApplication)s).Context);
        }

        public void Dispose()
        {
        }

        void OnBeginRequest(HttpContext context)
        {
            var request = context.Request;
            if (Options == null || request.HttpMethod != "POST"
                || !string.Equals(request.Path, Options.TokenEndpointPath, StringComparison.OrdinalIgnoreCase))
                return;
            // Katana's authorization server ignores a plain-HTTP token request when
            // AllowInsecureHttp is false and lets it go on down the pipeline. This stub instead
            // ends the request here with 400 and invalid_request.
            if (!Options.AllowInsecureHttp && !request.IsSecureConnection)
            {
                Answer(context, 400, "{\"error\":\"invalid_request\"}");
                return;
            }
            // Only the password grant is served here. Any other grant_type, including
            // authorization_code, refresh_token and client_credentials, which Katana handles
            // through further provider methods, gets 400 unsupported_grant_type.
            if (request.Form["grant_type"] != "password")
            {
                Answer(context, 400, "{\"error\":\"unsupported_grant_type\"}");
                return;
            }
            var client = new OAuthValidateClientAuthenticationContext(Options);
            Options.Provider.ValidateClientAuthentication(client).Wait();
            if (!client.IsValidated)
            {
                Answer(context, 400, ErrorJson(client.Error ?? "invalid_client", client.ErrorDescription));
                return;
            }
            var grant = new OAuthGrantResourceOwnerCredentialsContext(Options, request.Form["username"], request.Form["password"]);
            Options.Provider.GrantResourceOwnerCredentials(grant).Wait();
            if (!grant.IsValidated || grant.Identity == null)
            {
                Answer(context, 400, ErrorJson(grant.Error ?? "invalid_grant", grant.ErrorDescription));
                return;
            }
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            var token = HttpServerUtility.UrlTokenEncode(bytes);
            // Katana's default access token is the ticket itself, serialized and protected with
            // data-protection keys, so any server holding those keys can read it. Here the token
            // is only a key into this process's dictionary.
            Tokens[token] = Tuple.Create(grant.Identity, DateTime.UtcNow + Options.AccessTokenExpireTimeSpan);
            Answer(context, 200, string.Format("{{\"access_token\":\"{0}\",\"token_type\":\"bearer\",\"expires_in\":{1}}}",
                token, (long)Options.AccessTokenExpireTimeSpan.TotalSeconds));
        }

        void OnAuthenticateRequest(HttpContext context)
        {
            var header = context.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return;
            var token = header.Substring(7).Trim();
            Tuple<ClaimsIdentity, DateTime> entry;
            if (!Tokens.TryGetValue(token, out entry))
                return;
            if (entry.Item2 < DateTime.UtcNow)
            {
                Tokens.TryRemove(token, out entry);
                return;
            }
            context.User = Thread.CurrentPrincipal = new ClaimsPrincipal(entry.Item1);
        }

        static string ErrorJson(string error, string description)
        {
            return "{\"error\":" + Quote(error) + (description == null ? "" : ",\"error_description\":" + Quote(description)) + "}";
        }

        static string Quote(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        static void Answer(HttpContext context, int status, string json)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json;charset=UTF-8";
            context.Response.Headers["Cache-Control"] = "no-cache";
            context.Response.Write(json);
            context.ApplicationInstance.CompleteRequest();
        }
    }
}
