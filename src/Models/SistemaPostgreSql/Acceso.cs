/*
 * Maps the access-control tables of the public schema for Entity Framework. Acceso rows tie a
 * username to an Empleado and a Grupo. Permiso rows join a Grupo to a Recurso that names a
 * controller and action. Bitacora rows reference an Acceso. Sign-in finds Acceso by usuario and
 * reads idgrupo, and the authorization filter reads Permiso with its Recurso. Modulo, Parametros
 * and Tb_Htmls have no navigation properties.
 */
using Indicadores.Models.Catalogos;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Indicadores.Models.SistemaPostgreSql
{
    [Table("acceso", Schema = "public")]
    public class Acceso
    {
        [Key]
        public int idacceso { get; set; }
        /// <summary>
        /// Sign-in matches this by exact equality and takes the first matching row if there are
        /// several.
        /// </summary>
        public string usuario { get; set; }
        public DateTime fecha { get; set; }
        public int idempleado { get; set; }
        public virtual Empleado Empleado { get; set; }
        /// <summary>
        /// Sign-in accepts only group 1, and the authorization filter lets group 1 reach every
        /// action; other groups are limited to their Permiso rows.
        /// </summary>
        public int idgrupo { get; set; }
        public virtual Grupo Grupo { get; set; }
        public string password { get; set; }
    }
    [Table("bitacoramovimiento", Schema = "public")]
    public class Bitacora
    {
        [Key]
        public int id { get; set; }
        public DateTime fecha { get; set; }
        public int idacceso { get; set; }
        public string sentencia { get; set; }
        public string componente { get; set; }
        public string parametro { get; set; }
        public bool json { get; set; }
        public int tipo { get; set; }
        public virtual Acceso Acceso { get; set; }
    }
    [Table("empleado", Schema = "public")]
    public class Empleado
    {
        [Key]
        public int idempleado { get; set; }
        public string nombre { get; set; }
        public string apellidopaterno { get; set; }
        public string apellidomaterno { get; set; }
        public bool activo { get; set; }
        public DateTime fecha { get; set; }
        /// <summary>
        /// Nullable, so an employee can have no direction id stored.
        /// </summary>
        public int? iddireccion { get; set; }
        public virtual Indicadores.Models.Catalogos.CatDirecciones CatDirecciones { get; set; }
    }
    [Table("grupo", Schema = "public")]
    public class Grupo
    {
        [Key]
        public int idgrupo { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }

    }
    [Table("modulo", Schema = "public")]
    public class Modulo
    {
        [Key]
        public int idmodulo { get; set; }
        public string nombre { get; set; }
    }
    [Table("parametros", Schema = "public")]
    public class Parametros
    {
        [Key]
        public int idparametro { get; set; }
        public long? valor { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
    [Table("permiso", Schema = "public")]
    public class Permiso
    {
        [Key]
        public int idpermiso { get; set; }
        public int idgrupo { get; set; }
        public int idrecurso { get; set; }
        public virtual Grupo Grupo { get; set; }
        public virtual Recurso Recurso { get; set; }
    }
    [Table("recurso", Schema = "public")]
    public class Recurso
    {
        [Key]
        public int idrecurso { get; set; }
        public string url { get; set; }
        /// <summary>
        /// Compared case-sensitively against the route's controller name plus the "Controller"
        /// suffix.
        /// </summary>
        public string controller { get; set; }
        public string action { get; set; }
        /// <summary>
        /// An inactive resource grants nothing, even when a Permiso row points to it.
        /// </summary>
        public bool activo { get; set; }
    }
    [Table("tb_htmls", Schema = "public")]
    public class Tb_Htmls
    {
        [Key]
        public int idhtml { get; set; }
        public string cuerpo { get; set; }
        public bool activo { get; set; }
        public string descripcion { get; set; }
    }
}
