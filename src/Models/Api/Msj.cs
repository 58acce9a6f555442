/*
 * Plain data carrier that wraps a single message string.
 */
using System.Web;

namespace Indicadores.Models.Api
{
    public class Msj
    {
        public string Mensaje { get; set; }
    }
}
