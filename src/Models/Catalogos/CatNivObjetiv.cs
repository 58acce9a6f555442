/*
 * Maps to public.cat_nivobjetiv; idnivelobj is the primary key, with a description, an active flag
 * and an integer column named doble.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_nivobjetiv", Schema = "public")]
    public class CatNivObjetiv
    {
        [Key]
        public int idnivelobj { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
        public int doble { get; set; }
    }
}
