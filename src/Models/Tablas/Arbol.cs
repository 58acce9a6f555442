/*
 * Maps three public-schema tables: an Arbol header with registration and update timestamps, a
 * cambio flag and idpp, and two child tables, ArbolDet and ArbolObjetivo. Each child points back
 * through a nullable idarbol. ArbolObjetivo also links to a Calendario.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Tablas
{
    [Table("tb_arbol", Schema = "public")]
    public class Arbol
    {
        [Key]
        public int idarbol { get; set; }
        public DateTime fecharegistro { get; set; }
        /// <summary>
        /// Nullable, unlike cambio, so a header row can have no activo value stored.
        /// </summary>
        public bool? activo { get; set; }
        public DateTime fechaupdate { get; set; }
        public bool cambio { get; set; }
        public int idpp { get; set; }       
    }
    [Table("tb_arboldet", Schema = "public")]
    public class ArbolDet
    {
        [Key]
        public int idarboldet { get; set; }
        /// <summary>
        /// Nullable, so a detail row may belong to no Arbol; its navigation is then null.
        /// </summary>
        public int? idarbol { get; set; }
        public string descripcion { get; set; }
        public string idcampo { get; set; }
        public string fila { get; set; }
        public int? total { get; set; }
        public virtual Arbol Arbol { get; set; }
    }
    [Table("tb_arbolobjet", Schema = "public")]
    public class ArbolObjetivo
    {
        [Key]
        public int idarbolobj { get; set; }
        public int? idarbol { get; set; }
        public string descripcion { get; set; }
        public string idcampo { get; set; }
        public string fila { get; set; }
        public int? idnivelobj { get; set; }
        public bool? creado { get; set; }
        public int? idcalendario { get; set; }
        public string orden { get; set; }
        public virtual Arbol Arbol { get; set; }
        public virtual Calendario Calendario { get; set; }
    }
}
