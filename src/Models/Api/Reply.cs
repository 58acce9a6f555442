/*
 * Plain result carrier pairing a boolean outcome with a message.
 */
using System.Web;

namespace Indicadores.Models.Api
{
    public class Reply
    {
        public bool result { get; set; }
        public string message { get; set; }
    }
}
