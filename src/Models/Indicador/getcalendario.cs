/*
 * Plain data holder with no behavior. All properties except idficha and anio are strings, so
 * goals, thresholds and monthly values arrive as text and need parsing before any arithmetic.
 */
namespace Indicadores.Models.Indicador
{
    /// <summary>
    /// One row of the sp_getcalendario procedure: a sheet with its calendar's monthly goals.
    /// </summary>
    public class getcalendario
    {
        /// <summary>
        /// idficha and anio are non-nullable ints, unlike every other column here.
        /// </summary>
        public int idficha { get; set; }
        public string nombindi { get; set; }
        public string eje { get; set; }
        public string objetivo { get; set; }
        public string progmpresup { get; set; }
        public string unidadmedida { get; set; }
        public string metainstitu { get; set; }
        public string unidadmedidavalor { get; set; }
        public string metavalor { get; set; }
        public string valor { get; set; }
        public int anio { get; set; }
        public string verde { get; set; }
        public string amarillo { get; set; }
        public string rojo { get; set; }
        /// <summary>
        /// One property per month, from enero to diciembre in calendar order, each holding that
        /// month's value as text.
        /// </summary>
        public string enero { get; set; }
        public string febrero { get; set; }
        public string marzo { get; set; }
        public string abril { get; set; }
        public string mayo { get; set; }
        public string junio { get; set; }
        public string julio { get; set; }
        public string agosto { get; set; }
        public string septiembre { get; set; }
        public string octubre { get; set; }
        public string noviembre { get; set; }
        public string diciembre { get; set; }
        public string montosoli { get; set; }
        public string idcalendario { get; set; }
    }
}
