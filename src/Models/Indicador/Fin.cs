/*
 * Fin entry of an objective tree holding description, id, order and the calendar, tree and
 * tree-detail ids, all as strings.
 */
namespace Indicadores.Models.Indicador
{
    public class Fin
    {
        public string desc { get; set; }
        public string id { get; set; }
        public string idcalendario { get; set; }
        public string orden { get; set; }
        public string idarbol { get; set; }
        public string idarboldet { get; set; }
    }
}
