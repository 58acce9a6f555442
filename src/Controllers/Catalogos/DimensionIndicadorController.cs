/*
 * Manages the indicator-dimension catalog behind an authorized page. Create, Update and Borra
 * change CatDimensions rows and reply with the JSON string "1" or "0", Get returns one row's id
 * and description, and GetTableData feeds the paged, searched and sorted grid. Borra does not
 * remove rows; it clears activo, and the grid lists only rows with activo true, so removed
 * dimensions disappear from view but remain stored. Each write saves the change, then saves a
 * Bitacora log row through the same context; a caught failure is logged with the exception
 * message.
 */
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;
using Indicadores.Models.Sistema;
using Indicadores.Models.SistemaPostgreSql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;
using static System.Net.WebRequestMethods;

namespace Indicadores.Controllers.Catalogos
{
    public class DimensionIndicadorController : Controller
    {
        /// <summary>
        /// Shared by every action and by SortTableData, so the catalog change and its log row pass
        /// through the same context; a failed change is therefore detached before the log row is
        /// saved.
        /// </summary>
        ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// One log entity per controller instance: each action fills its fields and adds it, and a
        /// field set earlier in the request, such as parametro, remains on the saved row.
        /// </summary>
        Bitacora bitacora = new Bitacora();
        [Autorizacion]
        public ActionResult Inicio()
        {
            return View();
        }
        [Autorizacion]
        [HttpPost]
        public JsonResult Borra(int id)
        {
            string textItem = "";
            try
            {
                CatDimension catDimension = db.CatDimensions.Find(id);
                catDimension.activo = false;
                db.Entry(catDimension).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id DimensionInd:" + id.ToString();
                bitacora.componente = "BorraDimensionInd";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                textItem = "1";
            }
            catch (Exception ex)
            {
                textItem = "0";
                bitacora.fecha = DateTime.Now;
                // Error rows carry the fixed access id 1, not the caller's login id.
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "BorraDimensionInd";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = System.Data.Entity.EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            // The reply is a JSON string: "1" on success, "0" after any caught failure.
            return Json(textItem, JsonRequestBehavior.AllowGet);
        }

        [Autorizacion]
        [HttpPost]
        public JsonResult Create(string descripcion)
        {
            string textItem = "";
            try
            {
                CatDimension dimension = new CatDimension();
                dimension.descripcion = descripcion.Trim();
                dimension.activo = true;
                db.CatDimensions.Add(dimension);
                db.SaveChanges();
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "descripcion:" + descripcion;
                bitacora.componente = "CreateDimensionInd";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                textItem = "1";
            }
            catch (Exception ex)
            {
                textItem = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "CreateDimensionInd";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = System.Data.Entity.EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(textItem, JsonRequestBehavior.AllowGet);
        }
        [Autorizacion]
        [HttpPost]
        public JsonResult Update(string descripcion, int id)
        {
            string textItem = "";
            try
            {
                CatDimension catDimension = db.CatDimensions.Find(id);
                // Read before the assignment below; otherwise the log would show the new
                // description in both places.
                string descAnterior = catDimension.descripcion;
                catDimension.descripcion = descripcion.Trim();
                db.Entry(catDimension).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "DimensionInd:" + descripcion;
                bitacora.componente = "UpdateDimensionInd: " + descAnterior;
                bitacora.parametro = id.ToString();
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                textItem = "1";
            }
            catch (Exception ex)
            {
                textItem = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "UpdateDimensionInd";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = System.Data.Entity.EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(textItem, JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public JsonResult Get(int id)
        {
            CatDimension oTable = new CatDimension();
            CatDimension data = db.CatDimensions.Find(id);
            oTable.descripcion = data.descripcion;
            oTable.iddimensind = data.iddimensind;
           
            return Json(oTable, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Returns the view named Borrar with no model.
        /// </summary>
        public ActionResult Borrar()
        {
            return View();
        }
        [HttpPost]
        public  ActionResult GetTableData()
        {
            JsonResult result = new JsonResult();
            try
            {
                //Table Search
                String search = Request.Form.GetValues("search[value]")[0];
                // draw is echoed back as an integer so the grid can pair this reply with its
                // request.
                String draw = Request.Form.GetValues("draw")[0];
                String order = Request.Form.GetValues("order[0][column]")[0];
                String orderDir = Request.Form.GetValues("order[0][dir]")[0];
                // start is the zero-based index of the first row to send; length is how many rows
                // to send.
                Int32 startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                Int32 pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);
                // Loads every active row into memory; the search, sort and paging that follow run
                // on this list, not in the database.
                List<CatDimension> data = ((from x in db.CatDimensions select x).Where(x => x.activo == true)).ToList();
                // recordsTotal is the count of active rows before searching.
                int totalRecords = data.Count;

                // A null, empty or whitespace-only search leaves the list unfiltered. Otherwise a
                // row matches when its id as text or its description contains the search, ignoring
                // case. For example, "2" matches ids 2, 12 and 20 and any description containing
                // "2".
                if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
                {
                    //cuando haya filtro
                    data = data.Where(p => p.iddimensind .ToString().ToLower().Contains(search.ToLower()) || p.descripcion.ToString().ToLower().Contains(search.ToLower())).ToList();
                }


                //Ordena la tabla
                data = SortTableData(order, orderDir, data);
                // recordsFiltered is the count after searching. For 30 active rows with 5 matches,
                // recordsTotal is 30 and recordsFiltered is 5. Then start=0 and length=10 returns
                // all 5 sorted matches.
                int recFilter = data.Count;
                //Get records, post search *and sort  
                data = data.Skip(startRec).Take(pageSize).ToList();

                //Shape Data
                var items = data.Select(d => new
                {
                    d.iddimensind,d.descripcion
                });

                //Return info
                result = Json(new
                {
                    draw = Convert.ToInt32(draw),
                    recordsTotal = totalRecords,
                    recordsFiltered = recFilter,
                    data = items
                }, JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                // The grid then receives the empty JsonResult from the top, without draw or data.
                bitacora.componente = "GetTableDataDimensionInd";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return result;
        }

        /// <summary>
        /// Sorts by the grid's column index: "0" by iddimensind, "1" by descripcion, and anything
        /// else by iddimensind. orderDir "desc" in any letter case gives descending order; any
        /// other value gives ascending. If sorting throws, the failure is logged and an empty list
        /// comes back, so the caller reports recordsFiltered 0 and an empty page.
        /// </summary>
        private List<CatDimension> SortTableData(string order, string orderDir, List<CatDimension> data)
        {
            List<CatDimension> lstSorted = new List<CatDimension>();
            try
            {
                switch (order)
                {
                    case "0":
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.iddimensind).ToList() : data.OrderBy(p => p.iddimensind).ToList();
                        break;
                    case "1":
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.descripcion).ToList() : data.OrderBy(p => p.descripcion).ToList();
                        break;
                    default:
                        lstSorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.iddimensind).ToList() : data.OrderBy(p => p.iddimensind).ToList();
                        break;
                }
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "SortTableDataDimensionInd";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return lstSorted;
        }

        /// <summary>
        /// Disposes the shared context when called with disposing true, then defers to the base
        /// class.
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
