/*
 * Maps to public.cat_progpres with idpp as primary key; idsecretaria and the virtual
 * CatSecretarias reference tie each row to a secretaria, alongside a description and active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_progpres", Schema = "public")]
    public class CatProgPres
    {
        [Key]
        public int idpp { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
        public int idsecretaria { get; set; }

        public virtual CatSecretarias CatSecretarias { get; set; }
    }
}
