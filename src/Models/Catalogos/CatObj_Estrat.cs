/*
 * Maps to public.cat_obj_estrat with idobjetiv as primary key; ideje and the CatEje reference,
 * which unlike other references here is not virtual, tie each row to a CatEje record.
 */
using Indicadores.Models.Extensions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_obj_estrat", Schema = "public")]
    public class CatObj_Estrat
    {
        [Key]
        public int idobjetiv { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
        public int ideje { get; set; }

        public CatEje CatEje { get; set; }
    }
}
