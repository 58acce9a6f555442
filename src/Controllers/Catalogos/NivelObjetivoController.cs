/*
 * Serves the catalogue of objective levels (CatNivObjetiv) to AJAX calls from its views. Create,
 * Update and Borra change a row and then write a Bitacora audit row, answering the JSON string "1"
 * on success or "0" after any exception. Borra never deletes a row; it clears activo, and
 * GetTableData lists only rows whose activo is true, so a removed level simply drops out of the
 * table. GetTableData reads DataTables-style form fields, then filters, sorts through
 * SortTableData and pages in memory. All actions of a controller instance share one context and
 * one Bitacora object, and Dispose releases the context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;
using Indicadores.Models.Sistema;
using Indicadores.Models.SistemaPostgreSql;

namespace Indicadores.Controllers.Catalogos
{
    public class NivelObjetivoController : Controller
    {
        /// <summary>
        /// One context serves every action of this controller instance and is released in Dispose.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// One audit row object is reused by whichever action runs. Each path fills fecha,
        /// idacceso, sentencia and componente before adding it, and a catch block may add it again
        /// after everything has been detached.
        /// </summary>
        private Bitacora bitacora = new Bitacora();

        [Autorizacion]
        public ActionResult Inicio()
        {
            return View();
        }

        [Autorizacion]
        [HttpPost]
        public JsonResult Borra(int id)
        {
            string answer = "";
            try
            {

                // Find returns null for an unknown id. The next line then throws, and control goes
                // to the catch, which answers "0".
                CatNivObjetiv r = db.CatNivObjetiv.Find(id);
                r.activo = false;
                db.Entry(r).State = System.Data.Entity.EntityState.Modified;
                // The level is saved before its audit row. If only the logging fails, the level
                // stays deactivated but the answer is still "0".
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id NivelObj:" + id;
                bitacora.componente = "BorraNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                answer = "1";
            }
            catch (Exception ex)
            {
                answer = "0";
                bitacora.fecha = DateTime.Now;
                // Error rows carry a fixed idacceso of 1 instead of the caller's login id.
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "BorraNivelObj";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(answer, JsonRequestBehavior.AllowGet);
        }


        [Autorizacion]
        [HttpPost]
        public JsonResult Create(string descripcion)
        {
            string answer = "";
            try
            {
                CatNivObjetiv r = new CatNivObjetiv();
                // A null descripcion throws here and is answered with "0". The audit row below
                // records the untrimmed text.
                r.descripcion = descripcion.Trim();
                r.activo = true;
                db.CatNivObjetiv.Add(r);
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "descripcion:" + descripcion;
                bitacora.componente = "CreateNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                answer = "1";
            }
            catch (Exception ex)
            {
                answer = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "CreateNivelObj";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(answer, JsonRequestBehavior.AllowGet);
        }

        [Autorizacion]
        [HttpPost]
        public JsonResult Update(string descripcion, int id)
        {
            string answer = "";
            try
            {
                CatNivObjetiv r = db.CatNivObjetiv.Find(id);
                // The description from before the change is kept so the audit row can record it in
                // componente.
                string descAnterior = r.descripcion;
                r.descripcion = descripcion.Trim();
                db.Entry(r).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "NivelObj:" + descripcion;
                bitacora.componente = "UpdateNivelObj: "+descAnterior;
                // Only Update sets parametro, and it holds the row id as text.
                bitacora.parametro = id.ToString();
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                answer = "1";
            }
            catch (Exception ex)
            {
                answer = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "UpdateNivelObj";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(answer, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult Get(int id)
        {
            // Only the id and the description are copied into a fresh object, so the JSON carries
            // just those two fields. There is no try here, so an unknown id leaves r null and the
            // exception propagates out of the action.
            CatNivObjetiv o = new CatNivObjetiv();
            CatNivObjetiv r = db.CatNivObjetiv.Find(id);
            o.descripcion = r.descripcion;
            o.idnivelobj = r.idnivelobj;

            return Json(o, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Borrar()
        {
            return View();
        }

        [HttpPost]
        public ActionResult GetTableData()
        {
            var answer = new JsonResult();
            try
            {

                // Each GetValues(...)[0] needs its form field to be present. A missing field
                // throws, and the catch then logs it.
                var search = Request.Form.GetValues("search[value]")[0];
                var draw = Request.Form.GetValues("draw")[0];
                var order = Request.Form.GetValues("order[0][column]")[0];
                var orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);
                // All active rows are loaded here, and the search, sort and paging below all run
                // in memory. recordsTotal is the active count taken before the search.
                List<CatNivObjetiv> rowsData = db.CatNivObjetiv.Where(x => x.activo == true).ToList();
                int recordsTotal = rowsData.Count;
                if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
                {
                    // The search ignores case and matches the id text or the description. For
                    // example, search "2" keeps id 2, id 12 and any description containing "2".
                    rowsData = rowsData.Where(p => p.idnivelobj.ToString().ToLower().Contains(search.ToLower())
                             || p.descripcion.ToString().ToLower().Contains(search.ToLower())
                             ).ToList();
                }
                rowsData = SortTableData(order, orderDir, rowsData);
                // recordsFiltered is counted after the search but before paging. With start 20 and
                // length 10, the next line keeps rows 21 to 30 of the sorted list.
                int recFilter = rowsData.Count;
                rowsData = rowsData.Skip(startRec).Take(pageSize).ToList();
                var items = rowsData.Select(d => new
                {
                    idnivelobj = d.idnivelobj,
                    descripcion = d.descripcion
                });
                answer = Json(new { draw = Convert.ToInt32(draw), recordsTotal = recordsTotal, recordsFiltered = recFilter, data = items }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // On failure, answer stays an empty JsonResult, and nothing is detached from the
                // context before the log row is saved.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "GetTableDataNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return answer;
        }
        /// <summary>
        /// Column "0" orders by id and column "1" by description; any other column falls back to
        /// id. orderDir "desc" in any letter case gives descending order, and every other value
        /// gives ascending. If sorting throws, the error is logged and the empty list is returned,
        /// so the table shows no rows.
        /// </summary>
        private List<CatNivObjetiv> SortTableData(string order, string orderDir, List<CatNivObjetiv> data)
        {
            var lstSorted = new List<CatNivObjetiv>();
            try
            {
                switch (order)
                {
                    case "0":
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                           data.OrderByDescending(p => p.idnivelobj).ToList() :
                           data.OrderBy(p => p.idnivelobj).ToList();
                        break;
                    case "1":
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                           data.OrderByDescending(p => p.descripcion).ToList() :
                           data.OrderBy(p => p.descripcion).ToList();
                        break;
                    default:
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                            data.OrderByDescending(p => p.idnivelobj).ToList() :
                            data.OrderBy(p => p.idnivelobj).ToList();
                        break;

                }
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "SortTableDataNivelObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return lstSorted;
        }

        /// <summary>
        /// The context is released only when disposing is true, that is, on an explicit Dispose
        /// rather than from a finalizer.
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
