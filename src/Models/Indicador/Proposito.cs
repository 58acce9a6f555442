/*
 * Proposito entry holding description, id, calendar id and order, all as strings.
 */
namespace Indicadores.Models.Indicador
{
    public class Proposito
    {
        public string desc { get; set; }
        public string id { get; set; }
        public string idcalendario { get; set; }
        public string orden { get; set; }
    }
}
