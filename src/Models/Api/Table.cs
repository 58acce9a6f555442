/*
 * Plain data carrier holding two ids, both typed as strings.
 */
using System.Web;

namespace Indicadores.Models.Api
{
    public class Table
    {
        public string idsecretaria { get; set; }
        public string iddireccion { get; set; }
    }
}
