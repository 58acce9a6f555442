/*
 * Maps to public.cat_direcciones with iddireccion as primary key; besides description,
 * abbreviation, status flag and a nullable order, idsecretaria and the virtual CatSecretarias
 * reference tie each row to a secretaria.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace Indicadores.Models.Catalogos
{
    [Table("cat_direcciones", Schema = "public")]
    public class CatDirecciones
    {
        [Key]
        public int iddireccion { get; set; }
        public string descripcion { get; set; }
        public string abrev { get; set; }
        public bool estatus { get; set; }
        public int idsecretaria { get; set; }
        public int? orden { get; set; }

        public virtual CatSecretarias CatSecretarias { get; set; }
    }
}
