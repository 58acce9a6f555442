namespace Indicadores.Models
{
    /// <summary>
    /// A file to pack into a download: its name, extension and contents.
    /// </summary>
    public class SourceFile
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public byte[] FileBytes { get; set; }
    }
}
