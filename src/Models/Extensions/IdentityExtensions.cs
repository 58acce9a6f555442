/*
 * Extension methods that read named claims from an identity by casting it to ClaimsIdentity and
 * taking the first claim of the given type. String readers return an empty string when the claim
 * is absent; integer readers return 0 and otherwise convert the text with Convert.ToInt32.
 * NoVersion ignores the identity and reports the running assembly's version instead.
 */
using System;
using System.Security.Principal;
using System.Security.Claims;
using System.Reflection;

namespace Indicadores.Models.Extensions
{
    public static class IdentityExtensions
    {
        public static string GetFullName(this IIdentity identity)
        {
            // The direct cast throws InvalidCastException for any identity that is not a
            // ClaimsIdentity, a precondition every claim reader here shares; FindFirst matches the
            // type ignoring case and returns only the first of duplicate claims.
            Claim claim = ((ClaimsIdentity)identity).FindFirst("FullName");
            // An absent claim and a claim whose value is empty both come back as an empty string,
            // so callers cannot tell them apart.
            if (claim == null)
                return string.Empty;

            return claim.Value;
        }

        public static int GetIdEmpleado(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("idEmpleado");
            // 0 serves as the missing-claim result, so a stored id of 0 looks the same as no claim
            // at all.
            if (claim == null)
                return 0;

            // A value of "42" yields 42; non-numeric text throws FormatException and a value
            // beyond Int32 range throws OverflowException, as in every integer reader here.
            return Convert.ToInt32(claim.Value);
        }

        public static int GetIdGrupo(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("idGrupo");
            if (claim == null)
                return 0;

            return Convert.ToInt32(claim.Value);
        }

        public static int GetIdLogin(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("idLogin");
            if (claim == null)
                return 0;

            return Convert.ToInt32(claim.Value);
        }

        public static string GetName(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("Name");
            if (claim == null)
                return string.Empty;

            return claim.Value;
        }

        public static string GetUser(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("userLogin");
            if (claim == null)
                return string.Empty;

            return claim.Value;
        }

        public static int GetIdDireccion(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("iddireccion");
            if (claim == null)
                return 0;

            return Convert.ToInt32(claim.Value);
        }

        public static int GetIdSecretaria(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("idsecretaria");
            if (claim == null)
                return 0;

            return Convert.ToInt32(claim.Value);
        }

        public static string NoVersion(this IIdentity identity)
        {
            // The result does not depend on the identity: it is the version of the assembly
            // containing this class, rendered in dotted form.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string GetProveedor(this IIdentity identity)
        {
            Claim claim = ((ClaimsIdentity)identity).FindFirst("proveedor");
            if (claim == null)
                return string.Empty;

            return claim.Value;
        }


    }
}
