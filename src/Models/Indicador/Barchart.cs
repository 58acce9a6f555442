/*
 * One bar of a chart: month label, color, numeric value, and Val as a separate string.
 */
namespace Indicadores.Models.Indicador
{
    public class Barchart
    {
        public string Mes { get; set; }
        public string Color { get; set; }
        public double Valor { get; set; }
        public string Val { get; set; }
    }
}
