/*
 * Activity entry whose description, row, id and order are all kept as text.
 */
namespace Indicadores.Models.Indicador
{
    public class Actividades
    {
        public string desc { get; set; }
        public string fila { get; set; }
        public string id { get; set; }
        public string orden { get; set; }
    }
}
