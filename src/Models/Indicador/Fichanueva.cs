/*
 * Input for creating an indicator sheet. Catalog and owner ids are integers, while descriptions,
 * goals and values are strings. It carries up to four variables with two acronyms, plus the year,
 * user, active flag and porcentaje. Its property names differ from CalendarioM in places, so any
 * code copying between the two by name must allow for each difference.
 */
using Indicadores;

namespace Indicadores.Models.Indicador
{
    public class Fichanueva
    {
        public int idsecretaria { get; set; }
        public int idficha { get; set; }
        public int idcategoria { get; set; }
        /// <summary>
        /// Named idDireccion here but iddireccion in CalendarioM; the case differs.
        /// </summary>
        public int idDireccion { get; set; }
        public int idobjetiv { get; set; }
        public string progmpresup { get; set; }
        public string supuestos { get; set; }
        public string orden { get; set; }
        public string nombindi { get; set; }
        public string descindicador { get; set; }
        public int idnivelobj { get; set; }
        public string obj_resnarr { get; set; }
        public int idtipoind { get; set; }
        public int iddimensind { get; set; }
        public int idfrecuencia { get; set; }
        public string unidadmedida { get; set; }
        public string metainstitu { get; set; }
        public string unidadmedidavalor { get; set; }
        public string metavalor { get; set; }
        /// <summary>
        /// valor, metavalor and metainstitu are text; whoever stores them must parse them.
        /// </summary>
        public string valor { get; set; }
        public int anio { get; set; }
        public int idsentido { get; set; }
        /// <summary>
        /// Spelled idestatus here but idestaus in CalendarioM, so matching by name will not pair
        /// them.
        /// </summary>
        public int idestatus { get; set; }
        public string verde { get; set; }
        public string amarillo { get; set; }
        public string rojo { get; set; }
        public string mediosverificacion { get; set; }
        /// <summary>
        /// The user is identified by an integer id.
        /// </summary>
        public int usuario { get; set; }
        public bool activo { get; set; }
        public int idmetcal { get; set; }
        public string codigo { get; set; }
        public string variable1 { get; set; }
        public string variable2 { get; set; }
        /// <summary>
        /// variable3 and variable4 have no counterpart in CalendarioM, which carries only variable1
        /// and variable2.
        /// </summary>
        public string variable3 { get; set; }
        public string variable4 { get; set; }
        public string acronimo1 { get; set; }
        public string acronimo2 { get; set; }
        public int ideje { get; set; }
        public bool porcentaje { get; set; }
    }
}
