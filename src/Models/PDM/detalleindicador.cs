/*
 * Two shapes of an indicator result. detalleindicador is mapped by Entity Framework attributes to
 * table pmd.detalleindicador, with a navigation to its Tb_Indicador. DetalleIndicadorPmd is a
 * flat, mostly string view that joins the result with its indicator's secretaría, axis, baseline
 * and goal for display. Some names and types differ between the two, so copying from one to the
 * other needs explicit conversion.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Indicadores.Models.Catalogos;

namespace Indicadores.Models.PDM
{
    [Table("detalleindicador", Schema = "pmd")]
    public class detalleindicador
    {
        /// <summary>
        /// Primary key of the mapped table.
        /// </summary>
        [Key]
        public int iddetindic { get; set; }
        public int idindicador { get; set; }
        public double resultado { get; set; }
        /// <summary>
        /// resultado and resulvariacion are separate doubles; nothing here derives one from the
        /// other.
        /// </summary>
        public double resulvariacion { get; set; }
        public string observaciones { get; set; }
        /// <summary>
        /// An int here, but a string in DetalleIndicadorPmd and a bool in Calendario2.
        /// </summary>
        public int mescurso { get; set; }
        public bool activo { get; set; }
        public DateTime fecharegistro { get; set; }
        public string path { get; set; }
        /// <summary>
        /// Nullable, so a result row can exist without a file guid.
        /// </summary>
        public Nullable<Guid> guid { get; set; }
        public string nombrearchivo { get; set; }
        public string tipo { get; set; }
        public string descmes { get; set; }

        /// <summary>
        /// Virtual, so Entity Framework can substitute a proxy that loads the related indicator
        /// when the property is read.
        /// </summary>
        public virtual Tb_Indicador Tb_Indicador { get; set; }

        /// <summary>
        /// Parameterless constructor, which Entity Framework uses to build instances.
        /// </summary>
        public detalleindicador() {}
    } 

    public class DetalleIndicadorPmd
    {
        public int iddetindic { get; set; }
        public int idindicador { get; set; }
        /// <summary>
        /// Spelled secreatria; bindings and views must use this exact name.
        /// </summary>
        public string secreatria { get; set; }
        public string indicador { get; set; }
        public string eje { get; set; }
        public string lineabase { get; set; }
        public string meta { get; set; }
        public string resultado { get; set; }
        public string resulvariacion { get; set; }
        public string observaciones { get; set; }
        /// <summary>
        /// Text here, unlike the int mescurso of detalleindicador.
        /// </summary>
        public string mescurso { get; set; }
        public string path { get; set; }
        public string code { get; set; }
        /// <summary>
        /// True when the result is of the current month, the one open to capture.
        /// </summary>
        public bool captura { get; set; }
        /// <summary>
        /// Spelled desmes here but descmes in detalleindicador.
        /// </summary>
        public string desmes { get; set; }
        public int idgrupo { get; set; }
    }
}
