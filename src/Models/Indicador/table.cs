/*
 * A name paired with an integer value, with no behavior.
 */
using System.ComponentModel.DataAnnotations.Schema;


namespace Indicadores.Models.Indicador
{
    public class table
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
