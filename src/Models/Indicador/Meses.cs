namespace Indicadores.Models.Indicador
{
    /// <summary>
    /// A month's programmed value, from which a calendar's monthly detail rows are made.
    /// </summary>
    public class Meses
    {
        public string Mes { get; set; }
        public float Val { get; set; }
    }
}
