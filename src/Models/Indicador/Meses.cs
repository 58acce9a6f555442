namespace Indicadores.Models.Indicador
{
    /// <summary>
    /// Monthly value for charts, stored as a float.
    /// </summary>
    public class Meses
    {
        public string Mes { get; set; }
        public float Val { get; set; }
    }
}
