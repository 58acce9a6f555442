/*
 * Lists active calendar records with idarbol 0 as indicator rows for a table, optionally narrowed
 * by secretaría and dirección. Each record is copied into an Indicador with its folio, indicator
 * name, program and objective-level descriptions, unit, goal and latest month and year progress.
 * The list is returned as a JSON string under a "data" key, and any failure becomes a BadRequest
 * with the exception message. The controller owns its database context and releases it in Dispose.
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
using Indicadores.Models.Tablas;
using Indicadores.Models.Catalogos;

namespace Indicadores.Controllers
{

    public class IndicadoresPoaController : ApiController
    {
        private ApplicationDbConext db = new ApplicationDbConext();

        [Indicadores.Models.Api.Authorize]
        [HttpPost]
        [Route("api/IndicadoresPoa/getdata")]
        public IHttpActionResult getdata([FromBody] Table tb)
        {
            string data = "";
            try
            {
                List<Indicador> list = new List<Indicador>();
                // idarbol 0 selects exactly the records that IndicadoresPp, which takes idarbol
                // above 0, leaves out; the id filters below run in memory.
                var record = db.Calendario.Include(x => x.Ficha).Where(x => x.activo == true && x.idarbol == 0).ToList();
                var idsecre = 0;
                if(!string.IsNullOrEmpty(tb.idsecretaria)){
                     // A non-numeric id makes int.Parse throw, which ends the request as a
                     // BadRequest.
                     idsecre = int.Parse(tb.idsecretaria);
                    record = record.Where(x => x.idsecretaria == idsecre ).ToList();
                }
                if (!string.IsNullOrEmpty(tb.iddireccion)) {
                    var id = int.Parse(tb.iddireccion);
                    record = record.Where(x => x.iddireccion == id).ToList();
                }

                foreach (var rec in record)
                {
                    Indicador registro = new Indicador();
                    registro.idcalendario = rec.idcalendario;
                    // folio is nullable here; a record without one makes .Value throw and the
                    // whole request fails.
                    registro.folio = rec.folio.Value;
                    registro.Actividad = rec.Ficha.nombindi;
                    registro.Programa = rec.Ficha.CatProgPres.descripcion;
                    registro.Categoria = rec.Ficha.CatNivObjetiv.descripcion;
                    registro.UnidadDeMedidaDerivada = rec.unidadmedidameta;
                    registro.MetaEnCantidad = rec.meta;
                    // A goal without any reported progress gets no month or year value.
                    registro.AvanceAcumuladoMes = rec.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;
                    // The year value is picked on its own, so it may come from a different detail
                    // row than the month value.
                    registro.AvanceAnio = rec.DetalleCalendario.Where(x => x.avanceanio != null).LastOrDefault()?.avanceanio;
                   
                    list.Add(registro);
                }
                
            
                data = Newtonsoft.Json.JsonConvert.SerializeObject(new { data = list });
                return Ok(data);

            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Releases the context this controller created when Web API disposes the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }




    }
}
