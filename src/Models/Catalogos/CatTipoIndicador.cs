/*
 * Maps to public.cat_tipoindicador; idtipoind is the primary key, with a description, an active
 * flag and an integer column named doble.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_tipoindicador", Schema = "public")]
    public class CatTipoIndicador
    {
        [Key]
        public int idtipoind { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
        public int doble { get; set; }
    }
}
