/*
 * Counts active calendar entries whose linked record has category 3, optionally narrowed by the
 * secretariat and direction ids in the request body, and groups them into four progress slices for
 * a chart. Each entry is classed by the last non-null monthly progress value among its details.
 * The slices are wrapped in a data envelope and returned as a JSON string. Any exception inside
 * the handler becomes a 400 carrying the exception message.
 */
using Indicadores.Models;
using Indicadores.Models.Api;
using Indicadores.Models.Charts;
using Indicadores.Models.Tablas;
using Indicadores.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;

namespace Indicadores.Controllers
{
    public class ChartPoaController : ApiController
    {
        ApplicationDbConext db = new ApplicationDbConext();

        [Models.Api.Authorize]
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("api/ChartPoa/getdata")]
        public IHttpActionResult getdata([System.Web.Http.FromBody] Table tb)
        {
            string json = "";

            try
            {
                // Both optional filters run in memory on this materialised list, after the active
                // and category filters have been applied in the query.
                var data = db.Calendario.Include(x => x.Ficha).Where(x => x.activo == true && x.Ficha.idcategoria == 3).ToList();
                var idsecre = 0;

                if (!String.IsNullOrEmpty(tb.idsecretaria))
                {
                    // A non-numeric id makes int.Parse throw, which the catch turns into a 400.
                    idsecre = int.Parse(tb.idsecretaria);

                    data = data.Where(x => x.idsecretaria == idsecre).ToList();
                }

                if (!String.IsNullOrEmpty(tb.iddireccion))
                {
                    int iddir = int.Parse(tb.iddireccion);

                    data = data.Where(x => x.iddireccion == iddir).ToList();
                }

                double avance = 0;
                var Riesgo = 0;
                var Enproceso = 0;
                var Aceptable = 0;
                var noProgramado = 0;

                foreach (Calendario item in data)
                {
                    // Takes the last detail in enumeration order that has a value; the result is
                    // null when no detail has one.
                    var avan = item.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;

                    if (String.IsNullOrEmpty(avan))
                    {
                        noProgramado = noProgramado + 1;
                    }
                    else
                    {

                        avance = double.Parse(avan);


                        // For example, 50 is Riesgo, 50.5 is En proceso and 80 is Aceptable; a
                        // negative value matches no branch and is not counted.
                        if (avance >= 0 && avance <= 50)
                        {
                            Riesgo = Riesgo + 1;
                        }
                        else if (avance > 50 && avance < 80)
                        {
                            Enproceso = Enproceso + 1;
                        }
                        else if (avance >= 80)
                        {
                            Aceptable = Aceptable + 1;
                        }

                    }





                }



                List<GetChart> chart = new List<GetChart>();

                chart.Add(new GetChart { Name = "Riesgo", Value = Riesgo ,Color= "Red" });
                chart.Add(new GetChart { Name = "En Proceso", Value = Enproceso, Color = "Yellow" });
                chart.Add(new GetChart { Name = "Aceptable", Value = Aceptable, Color = "Verde" });
                chart.Add(new GetChart { Name = "No se Programa", Value = noProgramado, Color = "Gris" });

                // The envelope is serialized here, so Ok receives an already-built JSON string.
                json = JsonConvert.SerializeObject(new DataEnvelope<List<GetChart>>(chart));


                return Ok(json);
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
    }
}
