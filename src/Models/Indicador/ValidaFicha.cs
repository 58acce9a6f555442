namespace Indicadores.Models.Indicador
{
    /// <summary>
    /// Pair of values checked when validating a sheet.
    /// </summary>
    public class ValidaFicha 
    {
        public string val1 { get; set; }
        public string val2 { get; set; }
    }
}
