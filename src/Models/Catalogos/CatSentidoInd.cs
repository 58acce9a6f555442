/*
 * Maps to public.cat_sentidoind; idsentido is the primary key, with a description and an active
 * flag, and nothing else.
 */
using Indicadores.Models.Extensions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;


namespace Indicadores.Models.Catalogos
{
    [Table("cat_sentidoind", Schema = "public")]
    public class CatSentidoInd
    {
        [Key]
        public int idsentido { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }

    }
}
