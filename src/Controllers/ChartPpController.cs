/*
 * Counts active calendar records whose Ficha has category 2 into four progress buckets for a
 * chart, optionally narrowed by secretaría and dirección. Each record is placed by its latest
 * reported monthly progress value. The four counts are returned in a fixed order, each with a name
 * and a color, as a JSON string under a "data" key. Any parse or data failure becomes a BadRequest
 * carrying the exception message.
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
    public class ChartPpController : ApiController
    {
        private ApplicationDbConext db = new ApplicationDbConext();

        [Indicadores.Models.Api.Authorize]
        [HttpPost]
        [Route("api/ChartPp/getdata")]
        public IHttpActionResult getdata([FromBody] Table tb)
        {
            string data = "";
            try
            {
                
                
                // The active and category filters run in the database; the id filters below run in
                // memory on this loaded list.
                var record =  db.Calendario.Include(x => x.Ficha).Where(x => x.activo == true && x.Ficha.idcategoria== 2 ).ToList();
                if(!string.IsNullOrEmpty(tb.idsecretaria)){
                    // A non-numeric id makes int.Parse throw, and the catch turns that into a
                    // BadRequest.
                    var idsecre = int.Parse(tb.idsecretaria);
                    record = record.Where(x => x.idsecretaria == idsecre).ToList();
                }
                if (!string.IsNullOrEmpty(tb.iddireccion))
                {
                    var id = int.Parse(tb.iddireccion);
                    record = record.Where(x => x.iddireccion == id).ToList();
                }

                double avance = 0;
                int riesgo=0,enProceso=0,aceptable=0,noProgramado=0;
                foreach (var calendario in record)
                {
                    // Takes the last detail row, in the collection's order, that has a month
                    // value; with no such row this is null and the record counts as not
                    // programmed.
                    var avanceMes = calendario.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;
                    if (string.IsNullOrEmpty(avanceMes))
                    {
                        noProgramado++;
                    }
                    else
                    {
                        // A value double.Parse cannot read throws and ends the whole request as a
                        // BadRequest.
                        avance = double.Parse(avanceMes);
                        // Bounds: 0 to 50 inclusive is risk, above 50 and below 80 is in process,
                        // 80 or more is acceptable; "50" goes to riesgo, "65" to enProceso, "80"
                        // to aceptable.
                        if (avance >= 0 && avance <= 50)
                        {
                            riesgo++;
                        }
                        else if (avance > 50 && avance < 80)
                        {
                            enProceso++;
                        }else if (avance >= 80)
                        {
                            aceptable++;
                        }
                    }
                }

                
                List<Charts.GetChart> list = new List<Charts.GetChart>();
                list.Add(new Charts.GetChart { Name = "Riesgo", Value = riesgo, Color = "Red" });
                list.Add(new Charts.GetChart { Name = "En Proceso", Value = enProceso, Color = "Yellow" });
                list.Add(new Charts.GetChart { Name = "Aceptable", Value = aceptable, Color = "Verde" });
                list.Add(new Charts.GetChart { Name = "No se Programa", Value = noProgramado, Color = "Gris" });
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
