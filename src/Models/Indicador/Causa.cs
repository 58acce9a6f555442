namespace Indicadores.Models.Indicador
{
    /// <summary>
    /// One cause branch of a problem tree.
    /// </summary>
    public class Causa
    {
        public string desccausa { get; set; }
        public string idcausa { get; set; }
    }
}
