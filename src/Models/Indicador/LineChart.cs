/*
 * One line-chart point, set through the constructor: a name as x and a count as y.
 */
namespace Indicadores.Models.Indicador
{
    public class LineChart
    {
        public LineChart(string name, double cnt)
        { x = name; y = cnt; }
        public string x { get; set; }
        public double y { get; set; }
    }
}
