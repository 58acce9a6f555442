/*
 * Plain data carrier with name, color and value, all as strings.
 */
using System.Web;

namespace Indicadores.Models.Api
{
    public class TableGet
    {
        public string Name { get; set; }
        public string Color { get; set; }
        public string Value { get; set; }
    }
}
