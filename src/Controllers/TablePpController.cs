/*
 * Counts active calendar records with idarbol above 0 per dirección description, optionally
 * narrowed by secretaría and dirección. This is the counterpart of TablePoa, which takes idarbol
 * 0. The counts are returned with the largest first as a JSON string under a "data" key. Any
 * failure becomes a BadRequest carrying the exception message.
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
using Indicadores.Models.Catalogos;

namespace Indicadores.Controllers
{

    public class TablePpController : ApiController
    {
        private ApplicationDbConext db = new ApplicationDbConext();

        [Indicadores.Models.Api.Authorize]
        [HttpPost]
        [Route("api/TablePp/getdata")]
        public IHttpActionResult getdata([FromBody] Table tb)
        {
            string data = "";
            try
            {
                
                // Loads each Ficha with its CatDirecciones so the description is available per
                // record; the id filters below run in memory.
                var record = db.Calendario.Include(x => x.Ficha.CatDirecciones).Where(x => x.activo == true && x.idarbol > 0).ToList();

                // An empty filter becomes null on the request object and leaves the list as
                // loaded.
                if (string.IsNullOrEmpty(tb.idsecretaria))
                {
                    tb.idsecretaria = null;
                }
                else
                {
                    // A non-numeric id makes int.Parse throw, which ends as a BadRequest.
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

                // Counts each description; [X, Y, Y] gives Y with 2, then X with 1. Equal counts
                // keep the order of first appearance, since grouping preserves it and the sort is
                // stable.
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
