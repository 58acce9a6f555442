/*
 * Builds the same indicator rows as IndicadoresPoa, but for active calendar records with idarbol
 * above 0, sorted by orden. The records are optionally narrowed by secretaría and dirección. Each
 * record becomes an Indicador with folio, indicator name, program and objective-level
 * descriptions, unit, goal and latest month and year progress. The list is returned as a JSON
 * string under a "data" key, and failures become a BadRequest with the exception message.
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

    public class IndicadoresPpController : ApiController
    {
        private ApplicationDbConext db = new ApplicationDbConext();

        [Indicadores.Models.Api.Authorize]
        [HttpPost]
        [Route("api/IndicadoresPp/getdata")]
        public IHttpActionResult getdata([FromBody] Table tb)
        {
            string data = "";
            try
            {
                
                var record = db.Calendario.Include(x => x.Ficha).Where(x => x.activo == true && x.idarbol > 0).OrderBy(x => x.idarbol).ToList();
                // OrderBy is stable, so records with equal orden stay in idarbol order; orden 1
                // with idarbol 5 and 3 comes out as 3, then 5.
                record = record.OrderBy(s => s.orden).ToList();
                
                var idsecre = 0;
                if (!string.IsNullOrEmpty(tb.idsecretaria)){
                    idsecre = int.Parse(tb.idsecretaria);
                    // Where keeps list order, so the sorted order survives the in-memory id
                    // filters; a non-numeric id throws and ends as a BadRequest.
                    record = record.Where(x => x.idsecretaria == idsecre ).ToList();
                }
                if (!string.IsNullOrEmpty(tb.iddireccion))
                {
                    var id = int.Parse(tb.iddireccion);
                    record = record.Where(x => x.iddireccion == id).ToList();
                }
                
                List<Indicador> list = new List<Indicador>();
                foreach (var rec in record)
                {
                    Indicador registro = new Indicador();
                    registro.idcalendario = rec.idcalendario;
                    // A record with a null folio makes .Value throw, which fails the whole
                    // request.
                    registro.folio = rec.folio.Value;
                    registro.Actividad = rec.Ficha.nombindi;
                    registro.Programa = rec.Ficha.CatProgPres.descripcion;
                    registro.Categoria = rec.Ficha.CatNivObjetiv.descripcion;
                    registro.UnidadDeMedidaDerivada = rec.unidadmedidameta;
                    registro.MetaEnCantidad = rec.meta;
                    // A goal with no detail row with a month value gets none.
                    registro.AvanceAcumuladoMes = rec.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;
                    // The year value is chosen separately and may come from a different detail row
                    // than the month value.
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
        /// Releases the context this controller owns when Web API disposes the controller.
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
