/*
 * Maps to public.cat_dimensionind; iddimensind is the primary key, with a description and an
 * active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_dimensionind", Schema = "public")]
    public class CatDimension
    {
        [Key]
        public int iddimensind { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
