/*
 * Maps the calendar tables of the public schema. A Calendario row holds twelve month values plus
 * montosoli and meta as strings, and has navigations to a Ficha, a CatObj_Estrat and its
 * DetalleCalendario rows. DetActividad points to a Calendario through a nullable idcalendario,
 * while DetalleCalendario requires one. DetSubCausa has no navigation properties.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Indicadores.Models.Catalogos;

namespace Indicadores.Models.Tablas
{
    [Table("tb_calendario", Schema = "public")]
    public class Calendario
    {
        [Key]
        public int idcalendario { get; set; }
        /// <summary>
        /// Month values are stored as text, so sums or comparisons must parse them first.
        /// </summary>
        public string enero { get; set; }
        public string febrero { get; set; }
        public string marzo { get; set; }
        public string abril { get; set; }
        public string mayo { get; set; }
        public string junio { get; set; }
        public string julio { get; set; }
        public string agosto { get; set; }
        public string septiembre { get; set; }
        public string octubre { get; set; }
        public string noviembre { get; set; }
        public string diciembre { get; set; }
        public string montosoli { get; set; }
        public int? idficha { get; set; }
        /// <summary>
        /// idficha is nullable, so a calendar row can exist with no Ficha.
        /// </summary>
        public virtual Ficha Ficha { get; set; }
        public int? idestatus { get; set; }
        public int? idusuario { get; set; }
        public int? idobjetiv { get; set; }
        public string meta { get; set; }
        public string unidadmedidameta { get; set; }
        public bool? activo { get; set; }
        public int? idsecretaria { get; set; }
        public int? iddireccion { get; set; }
        public bool? porcentaje { get; set; }
        public int? idarbol { get; set; }
        public bool? padre { get; set; }
        public bool? cambio { get; set; }
        public string orden { get; set; }
        public long? folio { get; set; }
        /// <summary>
        /// Non-nullable, unlike most columns here; a new instance holds DateTime.MinValue until it
        /// is set.
        /// </summary>
        public System.DateTime fecharegistro { get; set; }
        public virtual CatObj_Estrat CatObj_Estrat { get; set; }
        /// <summary>
        /// Virtual, so Entity Framework can load the detail rows on first access; a new instance
        /// has null here until it is assigned.
        /// </summary>
        public virtual ICollection<DetalleCalendario> DetalleCalendario { get; set; }
    }
    [Table("detactividad", Schema = "public")]
    public class DetActividad
    {
        [Key]
        public int idactividad { get; set; }
        /// <summary>
        /// Only Calendario is mapped as a relation; idarboldet has no navigation here.
        /// </summary>
        public int? idarboldet { get; set; }
        public string  descripcion { get; set; }
        public string idcampo { get; set; }
        public int? idnivelobj { get; set; }
        public int? idarbol { get; set; }
        public bool? creado { get; set; }
        public int? idcalendario { get; set; }
        public string orden { get; set; }
        public virtual Calendario Calendario { get; set; }
    }
    [Table("detallecalendario", Schema = "public")]
    public class DetalleCalendario
    {
        [Key]
        public int iddetcalen  { get; set; }
        /// <summary>
        /// Non-nullable, so every detail row must belong to a Calendario.
        /// </summary>
        public int idcalendario { get; set; }
        public string descmes { get; set; }
        public string v1r { get; set; }
        public string v2p { get; set; }
        public string av1r { get; set; }
        public string av2p { get; set; }
        public string avance { get; set; }
        public string avancemesrep { get; set; }
        public string avanceanio { get; set; }
        public string comentarios { get; set; }
        public bool mescurso { get; set; }
        public int anio { get; set; }
        public string nomes { get; set; }
        public bool capturado { get; set; }
        public virtual Calendario Calendario { get; set; }
    }
    [Table("detsubcausa", Schema = "public")]
    public class DetSubCausa
    {
        [Key]
        public int idsubcausa { get; set; }
        /// <summary>
        /// Plain int with no navigation property, so the ArbolDet row must be fetched by a separate
        /// query.
        /// </summary>
        public int idarboldet { get; set; }
        public string descripcion { get; set; }
        public string fila { get; set; }
        public string idcampo { get; set; }
    }
}
