/*
 * Plain data carrier for one indicator row: an int calendar id and a long folio, with every other
 * field, goal and progress values included, held as strings, so nothing here parses or formats
 * numbers.
 */
using Indicadores.Models.Catalogos;
using System.Web;

namespace Indicadores.Models.Api
{
    public class Indicador
    {
        public int idcalendario { get; set; }
        public long folio { get; set; }
        public string Actividad { get; set; }
        public string Programa { get; set; }
        public string Categoria { get; set; }
        public string UnidadDeMedidaPorcentual { get; set; }
        public string MetaPorcentual { get; set; }
        public string UnidadDeMedidaDerivada { get; set; }
        public string MetaEnCantidad { get; set; }
        public string AvanceAcumuladoMes { get; set; }
        public string AvanceAnio { get; set; }
    }
}
