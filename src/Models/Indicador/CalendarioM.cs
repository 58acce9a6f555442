/*
 * Flat model that carries an indicator sheet and its calendar together. It holds integer catalog
 * ids (category, direction, objective level, calculation method, type, dimension, frequency,
 * sentido), their text names, the verde, amarillo and rojo values, one string per month, and tree
 * ids. Goals, amounts and monthly values are strings, so any arithmetic on them must parse the
 * text first and must handle an empty or null string. The error string travels in the same object
 * as the data.
 */
using System.ComponentModel.DataAnnotations.Schema;
namespace Indicadores.Models.Indicador
{
    public class CalendarioM
    {
        public string error { get; set; }
        public int idcomponente { get; set; }
        public int idestaus { get; set; }
        public int idcategoria { get; set; }
        public int iddireccion { get; set; }
        public int idobjetiv { get; set; }
        public string progmpresup { get; set; }
        public string orden { get; set; }
        public string nombindi { get; set; }
        public string descindicador { get; set; }
        public int idnivelobj { get; set; }
        public string obj_resnarr { get; set; }
        /// <summary>
        /// Calculation method id; DetCalendario.Variacion is derived from it.
        /// </summary>
        public int idmetcal { get; set; }
        public string variable1 { get; set; }
        public string variable2 { get; set; }
        public int idtipoind { get; set; }
        public int iddimensind { get; set; }
        public int idfrecuencia { get; set; }
        public string unidadmedida { get; set; }
        public string metainstitu { get; set; }
        public string unidadmedidavalor { get; set; }
        public string metavalor { get; set; }
        public string mediosverificacion { get; set; }
        public string montosolicitado { get; set; }
        public string valor { get; set; }
        /// <summary>
        /// The year is an int, while metavalor and valor beside it are text.
        /// </summary>
        public int anio { get; set; }
        public int idsentido { get; set; }
        /// <summary>
        /// The verde, amarillo and rojo values are strings, so comparing them with a numeric
        /// progress figure needs parsing.
        /// </summary>
        public string verde { get; set; }
        public string amarillo { get; set; }
        public string rojo { get; set; }
        /// <summary>
        /// Twelve month properties, Enero through Diciembre, each holding that month's value as
        /// text and each null until assigned.
        /// </summary>
        public string Enero { get; set; }
        public string Febrero { get; set; }
        public string Marzo { get; set; }
        public string Abril { get; set; }
        public string Mayo { get; set; }
        public string Junio { get; set; }
        public string Julio { get; set; }
        public string Agosto { get; set; }
        public string Septiembre { get; set; }
        public string Octubre { get; set; }
        public string Noviembre { get; set; }
        public string Diciembre { get; set; }
        public string actividad { get; set; }
        public int ideje { get; set; }
        public string objetivo { get; set; }
        /// <summary>
        /// Separate from montosolicitado. Nothing here keeps the two in step.
        /// </summary>
        public string MontoSoli { get; set; }

        public string eje { get; set; }
        public int idficha { get; set; }
        public int idcalendario { get; set; }

        public int idsecretaria { get; set; }
        public bool activo { get; set; }
        public bool porcentaje { get; set; }
        public string Supuestos { get; set; }
        public int UnidadAdmnEje { get; set; }
        public int idarbol { get; set; }
        public int idarbolobj { get; set; }
        /// <summary>
        /// Unlike the other ids, this one is text.
        /// </summary>
        public string idcampo { get; set; }
        public string valorcant { get; set; }
        /// <summary>
        /// CrypArbol and CrypCateg are strings held beside the integer idarbol and idcategoria.
        /// Nothing here relates them.
        /// </summary>
        public string CrypArbol { get; set; }
        public string CrypCateg { get; set; }
        public string Categoria { get; set; }
        public string Secretaria { get; set; }
        public string Direccion { get; set; }
        /// <summary>
        /// Text names held beside idnivelobj, idmetcal, idtipoind, iddimensind and idfrecuencia, so
        /// a view can show them without a catalog lookup.
        /// </summary>
        public string NivelObjetivo { get; set; }
        public string TipoCalculo { get; set; }
        public string TipoIndicador { get; set; }
        public string Dimension { get; set; }
        public string Frecuencia { get; set; }
        public bool indicadornuevo { get; set; }
        public int idcap { get; set; }
        public int idpp { get; set; }
    }
}
