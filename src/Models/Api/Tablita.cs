/*
 * Plain data carrier for one row of per-direction counts: an id and name, four category counts, a
 * total and a calendar id.
 */
using System.Web;

namespace Indicadores.Models.Api
{
    public class Tablita
    {
        public int iddireccion { get; set; }
        public string Direccion { get; set; }
        public int Aceptable { get; set; }
        public int Progreso { get; set; }
        public int Riesgo { get; set; }
        public int Na { get; set; }
        public int Total { get; set; }
        public int idcalendario { get; set; }
    }
}
