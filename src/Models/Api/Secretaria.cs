/*
 * Plain data carrier that holds only a description string.
 */
using System.Web;

namespace Indicadores.Models.Api
{
    public class Secretaria
    {
        public string descripcion { get; set; }
    }
}
