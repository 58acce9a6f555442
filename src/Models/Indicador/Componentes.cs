/*
 * Component entry holding description, total, id, owning calendar id and order, all as strings.
 */
namespace Indicadores.Models.Indicador
{
    public class Componentes
    {
        public string desc { get; set; }
        public string total { get; set; }
        public string id { get; set; }
        public string idcalendario { get; set; }
        public string orden { get; set; }
    }
}
