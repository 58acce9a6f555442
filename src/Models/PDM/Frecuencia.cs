/*
 * Month name paired with its number, nomes.
 */
using System.ComponentModel.DataAnnotations.Schema;


namespace Indicadores.Models.PDM
{
    public class Frecuencia
    {
        public string mes { get; set; }
        public int nomes { get; set; }
    }
}
