namespace Indicadores.Models.Indicador
{
    /// <summary>
    /// One colored value for a chart.
    /// </summary>
    public class Charts
    {
        public string Color { get; set; }
        public string Valor { get; set; }
    }
}
