/*
 * Entity Framework mapping of table pmd.tb_indicador. Each row is one indicator with its frequency
 * and axis, optional secretaría, sentido and objective, baseline and goal with their years, latest
 * result and variation, an evidence file (path, guid, name, type), and active and deleted flags.
 * Virtual navigation properties point to the catalog entities.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Indicadores.Models.Catalogos;

namespace Indicadores.Models.PDM
{
    [Table("tb_indicador", Schema = "pmd")]
    public class Tb_Indicador
    {
        /// <summary>
        /// Parameterless constructor, which Entity Framework needs to build instances.
        /// </summary>
        public Tb_Indicador(){}

        /// <summary>
        /// Primary key; detalleindicador rows refer to it through their own idindicador.
        /// </summary>
        [Key]
        public int idindicador { get; set; }
        /// <summary>
        /// Not nullable, unlike idsecretaria, so every indicator carries a frequency and an axis
        /// id.
        /// </summary>
        public int idfrecuencia { get; set; }
        public int ideje { get; set; }
        /// <summary>
        /// Nullable foreign keys let an indicator be saved before a secretaría, sentido or objective is
        /// assigned.
        /// </summary>
        public Nullable<int> idsecretaria { get; set; }
        public string programa { get; set; }
        public string nombreindicador { get; set; }
        /// <summary>
        /// Baseline and goal are doubles, but the baseline year is an int and the goal year
        /// aniometa is a double.
        /// </summary>
        public double lineabase { get; set; }
        public int aniobase { get; set; }
        public double meta { get; set; }
        public Nullable<int> idsentido { get; set; }
        /// <summary>
        /// Nullable result and variation, so an indicator can exist before any result is recorded.
        /// </summary>
        public Nullable<double> resultado { get; set; }
        public Nullable<double> resulvariacion { get; set; }
        public string observaciones { get; set; }
        public string medioverificacion { get; set; }
        public string path { get; set; }
        /// <summary>
        /// Not nullable; if never set, it keeps DateTime's default minimum value.
        /// </summary>
        public System.DateTime fecharegistro { get; set; }
        public int idacceso { get; set; }
        public bool activo { get; set; }
        /// <summary>
        /// Nullable bool kept separately from activo; null is a third state beside true and false.
        /// </summary>
        public Nullable<bool> borrado { get; set; }
        public double aniometa { get; set; }
        /// <summary>
        /// Named guids here but guid in detalleindicador.
        /// </summary>
        public Nullable<System.Guid> guids { get; set; }
        public string nombrearchivo { get; set; }
        public string tipo { get; set; }
        public string descindicador { get; set; }
        public Nullable<int> idobjetiv { get; set; }
        public string obj_resnarr { get; set; }

        /// <summary>
        /// Virtual so Entity Framework can load each catalog row lazily through a proxy.
        /// </summary>
        public virtual CatFrecuenciaMed CatFrecuenciaMed { get; set; }
        public virtual CatEje CatEje { get; set; }
        public virtual CatObj_Estrat CatObj_Estrat { get; set; }
        public virtual CatSecretarias CatSecretarias { get; set; }
        public virtual CatSentidoInd CatSentidoInd { get; set; }
    }
}
