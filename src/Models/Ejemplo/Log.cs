/*
 * Plain data carrier holding a single name string.
 */
using System.Web;

namespace Indicadores.Models.Ejemplo
{
    public class Log
    {
        public string name { get; set; }
    }
}
