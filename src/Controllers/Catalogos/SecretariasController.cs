/*
 * Serves the JSON endpoints for the CatSecretarias catalog: create, rename, soft delete by
 * clearing estatus, lookup by id, and a paged, searchable, sortable list of active rows for a
 * grid. Each write saves the catalog change first and then a Bitacora audit row in a second
 * SaveChanges, with the caller's login id on success and 1 on failure. The entity changes and the
 * audit row share one db context and one bitacora instance per controller. GetTableData reads the
 * request form, filters and counts in memory, sorts through SortTableData, then returns one page.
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
    public class SecretariasController : Controller
    {

        /// <summary>
        /// One context serves every action of this controller instance and is disposed in Dispose.
        /// The catch blocks detach its tracked entries before they save the audit row.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// One audit entity is reused by the action that runs. Each action fills its fields and
        /// adds it once, either on the success path or in the catch.
        /// </summary>
        private Bitacora bitacora = new Bitacora();
        
        // GET: Catalogos/Secretarias
        [Autorizacion]
        public ActionResult Inicio()
        {
            
            return View();
        }


        /// <summary>
        /// Soft delete: the row stays in the table with estatus false, which hides it from
        /// GetTableData because that list loads only estatus true. Returns the string "1" on
        /// success and "0" on any exception, including an id that Find does not resolve, where sec
        /// is null and the assignment throws.
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult BorraSecretaria(int id)
        {

            string resultado = "";
            try
            {

                CatSecretarias sec = db.CatSecretarias.Find(id);
                sec.estatus = false;
                db.Entry(sec).State = EntityState.Modified;
                db.SaveChanges();
                // The audit row is saved in its own SaveChanges after the delete is committed, so
                // an exception from here on reaches the catch with the delete already stored.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin(); 
                bitacora.sentencia = "id secretaria:" + id;
                bitacora.componente = "BorraSecretaria";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                resultado = "1";

            }
            catch (Exception e)
            {
                resultado = "0";
                bitacora.fecha = DateTime.Now;
                // Failure rows carry idacceso 1 rather than the logged-in id, and the exception
                // message as the sentence.
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "BorraSecretaria";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return Json(resultado, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Adds an active row with the trimmed description, while the audit sentence keeps the
        /// description as received. A null descripcion makes Trim throw, so the call ends in the
        /// catch and returns "0".
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult CreateSecretaria(string descripcion)
        {

            string resultado = "";
            try
            {
                CatSecretarias sec = new CatSecretarias();
                sec.descripcion = descripcion.Trim();
                sec.estatus = true;
                db.CatSecretarias.Add(sec);
                db.SaveChanges();
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin(); 
                bitacora.sentencia = "descripcion:" + descripcion;
                bitacora.componente = "CreateSecretaria";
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
                bitacora.componente = "CreateSecretaria";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }


            return Json(resultado, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Renames a row by id. The audit row records the new description in sentencia, the
        /// previous one appended to componente and the id in parametro. For example, renaming id 7
        /// from "Salud" to "Salud Pública" logs componente "UpdateSecretaria : Salud".
        /// </summary>
        [Autorizacion]
        [HttpPost]
        
        public JsonResult UpdateSecretaria(string descripcion, int idSecretaria)
        {

            string resultado = "";
            try
            {

                CatSecretarias sec = db.CatSecretarias.Find(idSecretaria);
                // Read before the assignment below, because after it the tracked entity holds only
                // the new value.
                string campoanterior = sec.descripcion;
                sec.descripcion = descripcion.Trim();
               
                db.Entry(sec).State = EntityState.Modified;
                db.SaveChanges();
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin(); 
                bitacora.sentencia = "Secretaria:" + descripcion ;
                bitacora.componente = "UpdateSecretaria : " + campoanterior ;
                bitacora.parametro = idSecretaria.ToString();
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
                bitacora.componente = "UpdateSecretaria";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }


            return Json(resultado, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Has no Autorizacion attribute and no catch. It copies the description and idsecretaria
        /// into a new CatDirecciones, so the JSON has that type's shape. An unknown id leaves sec
        /// null and the call throws.
        /// </summary>
        [HttpPost]
        public JsonResult Getsecretaria(int id)
        {
            CatDirecciones cat = new CatDirecciones();
            CatSecretarias sec = db.CatSecretarias.Find(id);
            cat.descripcion = sec.descripcion;
            cat.idsecretaria = sec.idsecretaria;
            
            return Json(cat, JsonRequestBehavior.AllowGet);
        }
        public ActionResult Borrar()
        {
            return View();
        }

        /// <summary>
        /// Answers a grid's paging request. The form must carry search[value], draw,
        /// order[0][column], order[0][dir], start and length. A missing key makes GetValues return
        /// null and the indexer throw, which the catch logs. draw is echoed back as a number so the
        /// client can match the reply to its request.
        /// </summary>
        [HttpPost]
        public ActionResult GetTableData()
        {
            // If the catch runs, this stays a JsonResult with no Data set, and it is what the
            // action returns.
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

                // All active rows are loaded into memory. The search, sort and paging below run on
                // this list, not in the database.
                List<CatSecretarias> sec = db.CatSecretarias.Where(x => x.estatus == true).ToList();

			    // recordsTotal counts every active row before the search, and recordsFiltered
			    // counts after it.
			    int recsTotal = sec.Count; // Total de Registros
     
			    // si el campo de buscar tiene un valor lo aplica a la busqueda
			    if (!string.IsNullOrEmpty(searchtext) && !string.IsNullOrWhiteSpace(searchtext))
			    {
				    // Case-insensitive substring match on the id's text or on the description. For
				    // example, a search for "1" keeps ids 1, 10 and 21 as well as any description
				    // containing 1.
				    sec = sec.Where(p => p.idsecretaria.ToString().ToLower().Contains(searchtext.ToLower()) || p.descripcion.ToString().ToLower().Contains(searchtext.ToLower())).ToList();
			    }
			    // Organiza los Datos pot medio de SortTableData()
			    sec = SortTableData(order, orderDir, sec);

			    int recFilter = sec.Count; // Total de registros despues del filtro
			    // start is a zero-based row offset and length the page size. For example, start 10
			    // and length 5 over 23 matches returns rows 11 to 15, and a start past the end
			    // returns an empty page.
			    sec = sec.Skip(startRec).Take(pageSize).ToList(); // Obtiene el rango de registros qur se va a mostrar el pagina actual

			    // retorna los datos en forma de tabla
			    var table = from d in sec
						    select new { d.idsecretaria, d.descripcion };
			    // retorna Json
			    data = Json(new { draw = Convert.ToInt32(draw), recordsTotal = recsTotal, recordsFiltered = recFilter, data = table }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // This action changes no entity, so nothing else is pending when the audit row is
                // saved, and no detach comes first.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "GetTableDataSecretaria";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            

        return data;
        }
        /// <summary>
        /// Orders by column index: "0" by idsecretaria, "1" by descripcion, and any other value by
        /// idsecretaria. The order is descending only when orderDir equals "DESC" ignoring case,
        /// otherwise ascending. On an exception, such as a null orderDir, it logs and returns the
        /// empty list, so the page shows no rows.
        /// </summary>
        private List<CatSecretarias> SortTableData(string order, string orderDir, List<CatSecretarias> data)
        {
            // Solo las columnas con datos son ordenados otras son omitidas
            List<CatSecretarias> lstSort = new List<CatSecretarias>();
            try
            {
                switch (order)
                {
                    case "0":
                        lstSort = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.idsecretaria).ToList() : data.OrderBy(p => p.idsecretaria).ToList();
                        break;
                    case "1":
                        lstSort = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.descripcion).ToList() : data.OrderBy(p => p.descripcion).ToList();
                        break;

                    default:
                        lstSort = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.idsecretaria).ToList() : data.OrderBy(p => p.idsecretaria).ToList();
                        break;
                }
            }
            catch (Exception e)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "SortTableDataSecretaria";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return lstSort;
        }

        /// <summary>
        /// The context is released together with the controller when the framework disposes it.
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
