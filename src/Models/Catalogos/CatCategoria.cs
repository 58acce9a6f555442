/*
 * Maps to public.cat_categoria; idcategoria is the primary key, with a description and an active
 * flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_categoria", Schema = "public")]
    public class CatCategoria
    {
        [Key]
        public int idcategoria { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
