/*
 * Objective data for a sheet: secretaría, direction, unit, axis, objective and level ids, both
 * tree ids, and the program name, supuestos and medios texts.
 */
namespace Indicadores.Models.Indicador
{
    public class ObjetiboFicha
    {
        public int idsecretaria { get; set; }
        public int iddireccion { get; set; }
        public int idunidadadmin { get; set; }
        public int ideje { get; set; }
        public int idobjetivo { get; set; }
        public int idnivelobjetivo { get; set; }
        public int idarbol { get; set; }
        public int idarbolobj { get; set; }
        public string nombreprograma { get; set; }
        public string supuestos { get; set; }
        public string medios { get; set; }
    }
}
