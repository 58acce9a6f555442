/*
 * Maps to public.cat_eje_estrat; ideje is the primary key, with a description and an active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_eje_estrat", Schema = "public")]
    public class CatEje
    {
        [Key]
        public int ideje { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
