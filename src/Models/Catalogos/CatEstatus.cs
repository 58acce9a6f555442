/*
 * Maps to public.cat_estatus; idestatus is the primary key, with a description and an active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_estatus", Schema = "public")]
    public class CatEstatus
    {
        [Key]
        public int idestatus { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
