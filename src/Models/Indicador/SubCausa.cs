/*
 * One sub-cause in a tree: its description and id, both strings.
 */
namespace Indicadores.Models.Indicador
{
    public class SubCausa
    {
        public string descsubcausa { get; set; }
        public string idsubcausa { get; set; }
    }
}
