/*
 * Maps to public.cat_frecuenciamed; idfrecuencia is the primary key, with a description and an
 * active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_frecuenciamed", Schema = "public")]
    public class CatFrecuenciaMed
    {
        [Key]
        public int idfrecuencia { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
