/*
 * One month of a calendar's detail, as shown or edited. It holds ids, month name and abbreviation,
 * the v1r and v2p values with their Av counterparts, progress strings and comments, plus the
 * sheet's Meta, Direccion and Indicador for display.
 */
namespace Indicadores.Models.Indicador
{
    public class DetCalendario
    {
        /// <summary>
        /// Message string carried beside the data in the same object.
        /// </summary>
        public string error { get; set; }
        public int iddetcalen { get; set; }
        public int idgrupo { get; set; }
        public int idcalendario { get; set; }

        public string descmes { get; set; }
        /// <summary>
        /// The values and progress figures are strings, so arithmetic must parse them and handle
        /// empty text.
        /// </summary>
        public string v1r { get; set; }
        public string v2p { get; set; }
        public string Av1r { get; set; }
        public string Av2p { get; set; }
        public string Avance { get; set; }
        public string AvanceMesRep { get; set; }
        public string Avanceanio { get; set; }
        public string comentarios { get; set; }
        /// <summary>
        /// The year is an int, unlike the text values above.
        /// </summary>
        public int anio { get; set; }
        public string abrev { get; set; }
        public bool activo { get; set; }

        public string Meta { get; set; }
        public string Direccion { get; set; }
        public string Indicador { get; set; }

        public bool Porcentaje { get; set; }
        /// <summary>
        /// Porcentaje and capturado are independent flags; nothing here ties them to the value
        /// fields.
        /// </summary>
        public bool capturado { get; set; }

        /// <summary>
        /// 1 when the sheet's calculation method is the variation (idmetcal 2), else 0.
        /// </summary>
        public int Variacion { get; set; }

        /// <summary>
        /// Plain string with no logic attached here.
        /// </summary>
        public string Btn { get; set; }

        //Metodo calculo avance reportado
        public int MetodoCalculo { get; set; }

    }
}
