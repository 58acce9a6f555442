/*
 * Manages strategic objectives (CatObj_Estrat), each tied to an axis from CatEjes through ideje,
 * for AJAX calls from its views. Inicio and GetEjes build the list of active axes, ordered by
 * description, that supplies the axis choice, and Create and Update store the chosen ideje
 * together with the text. Borra only clears activo, and GetTableData shows the active rows with
 * their axis description. Every successful write is followed by a Bitacora audit row, and the JSON
 * answer is "1" on success or "0" after an exception, which is logged too.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Indicadores.Models;
using Indicadores.Models.Extensions;
using Indicadores.Models.Sistema;
using Indicadores.Models.SistemaPostgreSql;
using Indicadores.Models.Catalogos;

namespace Indicadores.Controllers.Catalogos
{
    public class ObjetivoEstrategicoController : Controller
    {
        /// <summary>
        /// One context serves every action of this controller instance, and Dispose releases it.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// This audit object is filled and added by whichever action fails or succeeds. After a
        /// failed save, the catch blocks detach everything and add it again.
        /// </summary>
        private Bitacora bitacora = new Bitacora();

        [Autorizacion]
        public ActionResult Inicio()
        {
            // The list values are ideje and the shown text is the axis description, matching the
            // ideje parameter of Create and Update.
            ViewBag.ideje = new SelectList(db.CatEjes.Where(x => x.activo == true).OrderBy(s => s.descripcion), "ideje", "descripcion");
            return View();
        }

        public ActionResult Editar(int id)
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
                // An unknown id makes r null, so the next line throws and the catch answers "0".
                CatObj_Estrat r = db.CatObj_Estrat.Find(id);
                r.activo = false;
                db.Entry(r).State = System.Data.Entity.EntityState.Modified;
                // The deactivation is saved before the audit row. If only the logging fails, the
                // change stays but the answer is "0".
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id direccion:" + id;
                bitacora.componente = "BorraObj";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                answer = "1";
            }
            catch (Exception ex)
            {
                answer = "0";
                bitacora.fecha = DateTime.Now;
                // Error rows carry a fixed idacceso of 1 rather than the caller's login.
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "BorraDirecc";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(answer, JsonRequestBehavior.AllowGet);
        }

        [Autorizacion]
        [HttpPost]
        public JsonResult Create(string descripcion, int ideje)
        {
            string answer = "";
            try
            {
                CatObj_Estrat r = new CatObj_Estrat();
                // A null descripcion throws here and is answered with "0".
                r.descripcion = descripcion.Trim();
                r.activo = true;
                r.ideje = ideje;
                db.CatObj_Estrat.Add(r);
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                // sentencia records both the untrimmed text and the axis id.
                bitacora.sentencia = "descripcion:" + descripcion + ". ideje:" + ideje;
                bitacora.componente = "CreateObjetivoEstrategico";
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
                bitacora.componente = "CreateObjetivoEstrategico";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(answer, JsonRequestBehavior.AllowGet);
        }


        [Autorizacion]
        [HttpPost]
        public JsonResult Update(int idobjetiv, string descripcion, int ideje)
        {
            string answer = "";
            try
            {
                // The key arrives as idobjetiv, not id. The old description is kept so the audit
                // row can record it in componente.
                CatObj_Estrat r = db.CatObj_Estrat.Find(idobjetiv);
                string descAnterior = r.descripcion;
                r.ideje = ideje;
                r.descripcion = descripcion.Trim();
                db.Entry(r).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "descripcion:" + descripcion + ". ideje:" + ideje; ;
                bitacora.componente = "UpdateObjetivoEstrategico - " + descAnterior;
                // parametro holds the updated row id as text.
                bitacora.parametro = idobjetiv.ToString();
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
                bitacora.componente = "UpdateObjetivoEstrategico";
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
            CatObj_Estrat o = new CatObj_Estrat();
            CatObj_Estrat r = db.CatObj_Estrat.Find(id);
            // The id is copied from the argument rather than from r. Only the id, the description
            // and ideje are filled, so the other properties keep their defaults in the JSON. There
            // is no try here, so an unknown id throws out of the action.
            o.idobjetiv = id;
            o.descripcion = r.descripcion;
            o.ideje = r.ideje;

            return Json(o, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetEjes()
        {
            // This is built the same way as in Inicio and then re-wrapped by its Value and Text,
            // so each JSON item carries the axis id as Value and its description as Text.
            SelectList item = new SelectList(db.CatEjes.Where(x => x.activo == true).OrderBy(s => s.descripcion), "ideje", "descripcion");
            return Json(new SelectList(item.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult GetTableData()
        {
            var answer = new JsonResult();
            try
            {

                var search = Request.Form.GetValues("search[value]")[0];
                var draw = Request.Form.GetValues("draw")[0];
                var order = Request.Form.GetValues("order[0][column]")[0];
                var orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);
                // Include loads each row's axis along with it, so p.CatEje can be read in memory
                // after ToList by the search, the sort and the projection. recordsTotal is the
                // active count before the search.
                List<CatObj_Estrat> rowsData = db.CatObj_Estrat.Include(c => c.CatEje).Where(x => x.activo == true).ToList();
                int recordsTotal = rowsData.Count;
                if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
                {
                    // The match ignores case. For example, search "plan" keeps an objective whose
                    // id text, description or axis description contains "plan" or "Plan".
                    rowsData = rowsData.Where(p => p.idobjetiv.ToString().ToLower().Contains(search.ToLower())
                             || p.descripcion.ToString().ToLower().Contains(search.ToLower())
                             || p.CatEje.descripcion.ToString().ToLower().Contains(search.ToLower())
                             ).ToList();
                }
                rowsData = SortTableData(order, orderDir, rowsData);
                // This count is taken after the search and before paging. With start 0 and length
                // 25, the next line keeps the first 25 sorted rows.
                int recFilter = rowsData.Count;
                rowsData = rowsData.Skip(startRec).Take(pageSize).ToList();
                var items = rowsData.Select(d => new
                {
                    idobjetiv = d.idobjetiv,
                    descripcion = d.descripcion,
                    ejes = d.CatEje.descripcion
                });
                answer = Json(new { draw = Convert.ToInt32(draw), recordsTotal = recordsTotal, recordsFiltered = recFilter, data = items }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                // On failure, answer stays an empty JsonResult, and the log row is saved without
                // detaching earlier changes.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "GetTableData";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return answer;
        }
        /// <summary>
        /// Column "0" orders by id and column "1" by the axis description; any other index falls
        /// back to id. orderDir "desc" in any letter case gives descending order, and every other
        /// value gives ascending. On an exception, the error is logged and the empty list is
        /// returned, so the table shows no rows.
        /// </summary>
        private List<CatObj_Estrat> SortTableData(string order, string orderDir, List<CatObj_Estrat> data)
        {
            var lstSorted = new List<CatObj_Estrat>();
            try
            {
                switch (order)
                {
                    case "0":
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                           data.OrderByDescending(p => p.idobjetiv).ToList() :
                           data.OrderBy(p => p.idobjetiv).ToList();
                        break;
                    case "1":
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                           data.OrderByDescending(p => p.CatEje.descripcion).ToList() :
                           data.OrderBy(p => p.CatEje.descripcion).ToList();
                        break;
                    default:
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                            data.OrderByDescending(p => p.idobjetiv).ToList() :
                            data.OrderBy(p => p.idobjetiv).ToList();
                        break;

                }
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "SortTableData";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return lstSorted;
        }

        /// <summary>
        /// The context is disposed only on an explicit Dispose, when disposing is true.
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
