/*
 * Maps to public.cat_capgasto; idcap is the primary key, with a description and an active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_capgasto", Schema = "public")]
    public class CatGasto
    {
        [Key]
        public int idcap { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
    }
}
