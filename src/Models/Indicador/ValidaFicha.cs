namespace Indicadores.Models.Indicador
{
    /// <summary>
    /// Answer of ValidaFicha: val1 "0" no sheet yet, "" sheet without progress, "1" progress reported; val2 the calendar's id token.
    /// </summary>
    public class ValidaFicha 
    {
        public string val1 { get; set; }
        public string val2 { get; set; }
    }
}
