/*
 * Two plain chart carriers: a named, colored integer value, and a direction name with an integer
 * total.
 */
using System.Web;

namespace Indicadores.Models.Charts
{
    public class GetChart
    {
        public string Name { get; set; }
        public int Value { get; set; }
        public string Color { get; set; }
    }

    public class GetTable
    {
        public string Direccion { get; set; }
        public int Total { get; set; }
    }
}
