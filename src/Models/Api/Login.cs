/*
 * Plain data carrier holding a user name and password as strings.
 */
using System.Web;

namespace Indicadores.Models.Api
{
    public class Login
    {
        public string usuario { get; set; }
        public string password { get; set; }
    }
}
