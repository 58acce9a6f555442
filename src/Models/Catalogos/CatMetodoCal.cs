using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    /// <summary>
    /// Maps to public.cat_metodocalc; idmetcal is the primary key.
    /// </summary>
    [Table("cat_metodocalc", Schema = "public")]
    public class CatMetodoCal
    {
        [Key]
        public int idmetcal { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
