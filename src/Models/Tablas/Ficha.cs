/*
 * Maps the indicator sheet table and its comment table in the public schema. A Ficha row holds
 * text columns, many nullable ids and virtual navigations to catalog types such as CatCategoria
 * and CatDimension. TbComentario rows hold two comment texts and two dates, and point to a
 * Calendario through a nullable idcalendario.
 */
using Indicadores.Models.Catalogos;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Indicadores.Models.Tablas
{
    [Table("tb_ficha", Schema = "public")]
    public class Ficha
    {
        [Key]
        public int idficha { get; set; }
        public int? idcategoria { get; set; }
        public int? idsecretaria { get; set; }
        public int? iddireccion { get; set; }
        public int? idobjetiv { get; set; }
        public string nombindi { get; set; }
        public string descindicador { get; set; }
        public int? idnivelobj { get; set; }
        public string obj_resnarr { get; set; }
        /// <summary>
        /// Each catalog navigation is virtual, so Entity Framework can load it lazily on first
        /// access.
        /// </summary>
        public virtual CatObj_Estrat CatObj_Estrat { get; set; }
        public virtual CatCategoria CatCategoria { get; set; }
        public virtual CatDirecciones CatDirecciones { get; set; }
        public virtual CatNivObjetiv CatNivObjetiv { get; set; }
        public int? idtipoind { get; set; }
        public virtual CatTipoIndicador CatTipoIndicador { get; set; }
        public int? iddimensind { get; set; }
        public virtual CatDimension CatDimension { get; set; }
        public int? idfrecuencia { get; set; }
        public virtual CatFrecuenciaMed CatFrecuenciaMed { get; set; }
        public string unidadmedidavalor { get; set; }
        public string metavalor { get; set; }
        public int? anio { get; set; }
        public int? idsentido { get; set; }
        public virtual CatSentidoInd CatSentidoInd { get; set; }
        public int? idestatus { get; set; }
        /// <summary>
        /// verde, amarillo and rojo are strings, so any numeric use must parse them first.
        /// </summary>
        public string verde { get; set; }
        public string amarillo { get; set; }
        public string rojo { get; set; }
        public string mediosverificacion { get; set; }
        /// <summary>
        /// The only non-nullable date; fechamodificacion and fechaeliminacion stay null until they
        /// are set.
        /// </summary>
        public System.DateTime fecharegistro { get; set; }
        public System.DateTime? fechamodificacion { get; set; }
        public System.DateTime? fechaeliminacion { get; set; }
        public bool? activo { get; set; }
        /// <summary>
        /// An int? here and in TbComentario, not a username string as in Acceso.
        /// </summary>
        public int? usuario { get; set; }
        public int? idmetcal { get; set; }
        public virtual CatMetodoCal CatMetodoCal { get; set; }
        public string variable1 { get; set; }
        public string variable2 { get; set; }
        public string supuestos { get; set; }
        public int? idejecutora { get; set; }
        public string valorcant { get; set; }
        public string orden { get; set; }
        /// <summary>
        /// long?, like Calendario.folio, so values beyond int range fit.
        /// </summary>
        public long? folio { get; set; }
        public int? contador { get; set; }
        public int? idcap { get; set; }
        public int? idpp { get; set; }
        public virtual CatProgPres CatProgPres { get; set; }
        /// <summary>
        /// Nullable flag, matching the porcentaje column on Calendario.
        /// </summary>
        public bool? porcentaje { get; set; }
    }
    [Table("tbcomentario", Schema = "public")]
    public class TbComentario
    {
        [Key]
        public int idcomentario { get; set; }
        public string comentario { get; set; }
        public int? idcalendario { get; set; }
        public int? usuario { get; set; }
        /// <summary>
        /// Nullable, so a comment's contestado can be true, false or unset.
        /// </summary>
        public bool? contestado { get; set; }
        public DateTime? fecha { get; set; }
        public string comentario2 { get; set; }
        public DateTime? fecharespuesta { get; set; }
        public virtual Calendario Calendario { set; get; }
    }
}
