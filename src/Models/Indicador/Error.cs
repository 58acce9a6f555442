/*
 * Result record with a numeric id, description, an integer Existe field and a message msj.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Indicadores.Models.Indicador
{
    public class Error
    {
        public int IdError { get; set; }
        public string Desc { get; set; }
        public int Existe { get; set; }
        public string msj { get; set; }
    }
}
