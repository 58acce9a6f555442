/*
 * Counts active calendar records with idarbol 0 per dirección description, optionally narrowed by
 * secretaría and dirección. The counts are returned with the largest first as a JSON string under
 * a "data" key. Failures, including a non-numeric id, become a BadRequest with the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Runtime.Remoting;
using System.Web.Http;
using Indicadores.Models;
using Indicadores.Models.Api;
using Charts = Indicadores.Models.Charts;
using Indicadores.Models.Tablas;


namespace Indicadores.Controllers
{

    public class TablePoaController : ApiController
    {
        private ApplicationDbConext db = new ApplicationDbConext();

        [Indicadores.Models.Api.Authorize]
        [HttpPost]
        [Route("api/TablePoa/getdata")]
        public IHttpActionResult getdata([FromBody] Table tb)
        {
            string data = "";
            try
            {
                
                // Loads each Ficha with its CatDirecciones so the description can be read for
                // every record below.
                var record = db.Calendario.Include(x => x.Ficha.CatDirecciones).Where(x => x.activo == true && x.idarbol == 0).ToList();

                // An empty filter is set to null on the request object and leaves the list
                // unfiltered.
                if (string.IsNullOrEmpty(tb.idsecretaria))
                {
                    tb.idsecretaria = null;
                }
                else
                {
                    var id = int.Parse(tb.idsecretaria);
                    record = record.Where(x => x.idsecretaria == id).ToList();
                }

                if (string.IsNullOrEmpty(tb.iddireccion))
                {
                    tb.iddireccion = null;
                }
                else
                {
                    var id = int.Parse(tb.iddireccion);
                    record = record.Where(x => x.iddireccion == id).ToList();
                }

                var slist = record.Select(x => x.Ficha.CatDirecciones.descripcion).ToList();

                // Groups identical descriptions and counts them; [A, B, A] gives A with 2, then B
                // with 1. Ties keep the order in which each description first appears, because
                // grouping keeps first-appearance order and the descending sort is stable.
                var porDireccion = from p in slist
                            group p by p into g
                            let count = g.Count()
                            orderby count descending
                            select new { Value = g.Key, Count = count };
                
                
                var list = new List<Charts.GetTable>();
                foreach (var s in porDireccion)
                {
                    Charts.GetTable objeto = new Charts.GetTable();

                    objeto.Total = s.Count;
                    objeto.Direccion = s.Value;
                    list.Add(objeto);
                }
                data = Newtonsoft.Json.JsonConvert.SerializeObject(new { data = list });
                return Ok(data);

            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }




    }
}
