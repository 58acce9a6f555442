/*
 * One effect in a tree: its description and id, both strings.
 */
namespace Indicadores.Models.Indicador
{
    public class Efecto
    {
        public string descefecto { get; set; }
        public string idefecto { get; set; }
    }
}
