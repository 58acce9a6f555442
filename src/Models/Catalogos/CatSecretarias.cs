/*
 * Maps to public.cat_secretarias; idsecretaria is the primary key, with a description and a status
 * flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_secretarias", Schema = "public")]
    public class CatSecretarias
    {
        [Key]
        public int idsecretaria { get; set; }
        public string descripcion { get; set; }
        public bool estatus { get; set; }
    }
}
