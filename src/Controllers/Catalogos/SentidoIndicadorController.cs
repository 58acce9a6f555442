/*
 * Runs the JSON endpoints for the CatSentidoInd catalog: create, rename, soft delete by clearing
 * activo, lookup by id, and a paged, searchable, sortable list of active rows for a grid. Each
 * write commits the catalog change and then adds a Bitacora audit row in a second SaveChanges,
 * under component names such as BorraNivelObj, CreateNivelObj and UpdateNivelObj. Failures return
 * "0" and log the exception message with idacceso 1. GetTableData parses the request form, filters
 * and counts in memory, sorts through SortTableData and returns one page.
 */
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;
using Indicadores.Models.Sistema;
using Indicadores.Models.SistemaPostgreSql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Dynamic;

namespace Indicadores.Controllers.Catalogos
{
    public class SentidoIndicadorController : Controller
    {

        /// <summary>
        /// One context per controller instance, shared by all actions and disposed in Dispose.
        /// Every catch that saves an audit row after a write detaches its tracked entries first.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// One audit entity, filled and added once per action, on either the success path or the
        /// failure path.
        /// </summary>
        private Bitacora bitacora = new Bitacora();
        
        // GET: Catalogos/SentidoIndicador
        [Autorizacion]
        public ActionResult Inicio()
        {
            
            return View();
        }


        /// <summary>
        /// Clears activo instead of deleting, so the row drops out of GetTableData, which loads
        /// only activo true. Returns "1" on success and "0" on any exception, for example an id not
        /// found, where cat is null and the assignment throws.
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult Borra(int id)
        {

            string resultado = "";
            try
            {

                CatSentidoInd cat = db.CatSentidoInd.Find(id);
                cat.activo = false;
                db.Entry(cat).State = EntityState.Modified;
                db.SaveChanges();
                // Logged only after the change is committed. If this second save fails, the catch
                // runs with activo already false in the database.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin(); 
                bitacora.sentencia = "id NivelObj:" + id.ToString();
                bitacora.componente = "BorraNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                resultado = "1";

            }
            catch (Exception e)
            {
                resultado = "0";
                bitacora.fecha = DateTime.Now;
                // The failure log uses idacceso 1 and the exception text in place of the caller's
                // id and the id sentence.
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "BorraNivelObj";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return Json(resultado, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Stores the trimmed description as an active row and logs the untrimmed input. A null
        /// descripcion throws at Trim, so the reply is "0".
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult Create(string descripcion)
        {

            string resultado = "";
            try
            {
                CatSentidoInd cat = new CatSentidoInd();
                cat.descripcion = descripcion.Trim();
                cat.activo = true;
                db.CatSentidoInd.Add(cat);
                db.SaveChanges();
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin(); 
                bitacora.sentencia = "descripcion:" + descripcion;
                bitacora.componente = "CreateNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                resultado = "1";

            }
            catch (Exception e)
            {
                resultado = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "CreateNivelObj";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }


            return Json(resultado, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Replaces the description of the row with this id. The log keeps the new text in
        /// sentencia, the old text in componente and the id in parametro. For example, changing id
        /// 3 from "Ascendente" to "Descendente" logs componente "UpdateNivelObj: Ascendente".
        /// </summary>
        [Autorizacion]
        [HttpPost]
        
        public JsonResult Update(string descripcion, int id)
        {

            string resultado = "";
            try
            {

                CatSentidoInd cat = db.CatSentidoInd.Find(id);
                // Captured before the new value is assigned, since the tracked entity no longer
                // holds the old text after that.
                string campoanterior = cat.descripcion;
                cat.descripcion = descripcion.Trim();
               
                db.Entry(cat).State = EntityState.Modified;
                db.SaveChanges();
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin(); 
                bitacora.sentencia = "NivelObj:" + descripcion ;
                bitacora.componente = "UpdateNivelObj: " + campoanterior ;
                bitacora.parametro = id.ToString();
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                resultado = "1";

            }
            catch (Exception e)
            {
                resultado = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "UpdateNivelObj";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }


            return Json(resultado, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Has no Autorizacion attribute and no try/catch. It returns a new CatSentidoInd holding
        /// only descripcion and idsentido. An unknown id makes sentido null and the call throws.
        /// </summary>
        [HttpPost]
        public JsonResult Get(int id)
        {
            CatSentidoInd cat = new CatSentidoInd();
            CatSentidoInd sentido = db.CatSentidoInd.Find(id);
            cat.descripcion = sentido.descripcion;
            cat.idsentido = sentido.idsentido;
            
            return Json(cat, JsonRequestBehavior.AllowGet);
        }
        public ActionResult Borrar()
        {
            return View();
        }

        /// <summary>
        /// Expects the form keys search[value], draw, order[0][column], order[0][dir], start and
        /// length. Any missing key throws at the [0] indexer and ends in the catch. draw is
        /// returned as an integer so the client pairs the reply with its request.
        /// </summary>
        [HttpPost]
        public ActionResult GetTableData()
        {
            // Returned as-is, with no Data, when the catch runs.
            var data = new JsonResult();

            try
            {
            // Datos enviados en la petición	
           	    var searchtext = Request.Form.GetValues("search[value]")[0];	// Valor en buscar
			    var draw = Request.Form.GetValues("draw")[0];					// Posicion de la petición
			    var order = Request.Form.GetValues("order[0][column]")[0];		// Posición Columna 
			    var orderDir = Request.Form.GetValues("order[0][dir]")[0];		// Acendentente o Desdendente	 
			    var startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]); // Registro inicial de la pagina
			    var pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]); // Tamaño de la pagina

                // Every active row is materialized here, so filtering, sorting and paging all
                // happen in memory.
                List<CatSentidoInd> cat = db.CatSentidoInd.Where(x => x.activo == true).ToList();

			    // recordsTotal counts active rows before the search, and recordsFiltered counts
			    // them after it.
			    int recsTotal = cat.Count; // Total de Registros
     
			    // si el campo de buscar tiene un valor lo aplica a la busqueda
			    if (!string.IsNullOrEmpty(searchtext) && !string.IsNullOrWhiteSpace(searchtext))
			    {
				    // Matches the search text, ignoring case, as a substring of the id's digits or
				    // of the description. For example, "2" keeps ids 2, 12 and 20 plus any
				    // description containing 2.
				    cat = cat.Where(p => p.idsentido.ToString().ToLower().Contains(searchtext.ToLower()) || p.descripcion.ToString().ToLower().Contains(searchtext.ToLower())).ToList();
			    }
			    // Organiza los Datos pot medio de SortTableData()
			    cat = SortTableData(order, orderDir, cat);

			    int recFilter = cat.Count; // Total de registros despues del filtro
			    // Skip and Take cut one page. For example, start 0 and length 10 over 4 matches
			    // returns all 4, and start 20 over 4 matches returns none.
			    cat = cat.Skip(startRec).Take(pageSize).ToList(); // Obtiene el rango de registros qur se va a mostrar el pagina actual

			    // retorna los datos en forma de tabla
			    var table = from d in cat
						    select new { d.idsentido, d.descripcion };
			    // retorna Json
			    data = Json(new { draw = Convert.ToInt32(draw), recordsTotal = recsTotal, recordsFiltered = recFilter, data = table }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // No entity is modified by this action, so the audit row is the only pending
                // change and no detach is needed.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "GetTableDataNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            

        return data;
        }
        /// <summary>
        /// Column "0" and any unknown column sort by idsentido, and "1" sorts by descripcion. The
        /// order is descending only for "DESC" in any case, otherwise ascending. Any exception,
        /// such as a null orderDir, is logged and the empty list is returned.
        /// </summary>
        private List<CatSentidoInd> SortTableData(string order, string orderDir, List<CatSentidoInd> data)
        {
            // Solo las columnas con datos son ordenados otras son omitidas
            List<CatSentidoInd> lstSort = new List<CatSentidoInd>();
            try
            {
                switch (order)
                {
                    case "0":
                        lstSort = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.idsentido).ToList() : data.OrderBy(p => p.idsentido).ToList();
                        break;
                    case "1":
                        lstSort = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.descripcion).ToList() : data.OrderBy(p => p.descripcion).ToList();
                        break;

                    default:
                        lstSort = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.idsentido).ToList() : data.OrderBy(p => p.idsentido).ToList();
                        break;
                }
            }
            catch (Exception e)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "SortTableDataNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return lstSort;
        }

        /// <summary>
        /// Disposes the context when the framework disposes the controller.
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
