/*
 * Holds one user's directory attributes as strings. The property names match the LDAP attribute
 * names, such as sAMAccountName, userPrincipalName and distinguishedName, so values can be copied
 * across by name.
 */
using System.Web;
using System.DirectoryServices;

namespace Indicadores.Models.Indicador
{
    public class ADClass
    {
        public string givenName { get; set; }
        public string sn { get; set; }
        public string displayName { get; set; }
        public string physicalDeliveryOfficeName { get; set; }
        public string department { get; set; }
        public string sAMAccountName { get; set; }
        public string distinguishedName { get; set; }
        public string userPrincipalName { get; set; }
        public string mail { get; set; }
    }
}
