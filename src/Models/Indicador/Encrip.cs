/*
 * Pair of strings, Var1 and Var2, with no behavior or checks.
 */
namespace Indicadores.Models.Indicador
{
    public class Encrip
    {
        public string Var1 { get; set; }
        public string Var2 { get; set; }
    }
}
