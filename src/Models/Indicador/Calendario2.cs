/*
 * One month row of a calendar: the detail-row and calendar ids, the month, the v1r and v2p values
 * with their Av counterparts, progress figures and comments, all as strings, plus the mescurso
 * flag.
 */
namespace Indicadores.Models.Indicador
{
    public class Calendario2
    {
        public int iddetcalen { get; set; }
        public int idcalendario { get; set; }

        public string mes { get; set; }
        public string v1r { get; set; }
        public string v2p { get; set; }
        public string Av1r { get; set; }
        public string Av2p { get; set; }
        public string Avance { get; set; }
        public string AvanceMesRep { get; set; }
        public string Avanceanio { get; set; }
        public string Comentarios { get; set; }
        public string id { get; set; }
        public bool mescurso { get; set; }

    }
}
