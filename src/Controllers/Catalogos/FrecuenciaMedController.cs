/*
 * Keeps the CatFrecuenciaMed catalog through MVC actions. Pages are served as views, and JSON
 * actions create, rename and soft-delete rows. Each write saves its change, then adds a Bitacora
 * log row with the login id and a text of what changed, and answers "1". On an exception it
 * answers "0", detaches the tracked entries and saves a log row holding the exception message.
 * Both the context and the one bitacora object are fields that every action on this controller
 * instance shares. GetTableData loads the active rows, searches them in memory, passes them to
 * SortTableData and then cuts out the requested page.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.SistemaPostgreSql;
using Indicadores.Models.Extensions;
using Indicadores.Models.Sistema;

namespace Indicadores.Controllers.Catalogos
{
    public class FrecuenciaMedController : Controller
    {
        /// <summary>
        /// Every action reads and writes through this one context. An entry left tracked by a
        /// failed save would be sent again by the next SaveChanges.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// Every action reuses this one log object. Each use overwrites fecha, idacceso, sentencia
        /// and componente before adding it. Only Update sets parametro, and nothing here clears it.
        /// </summary>
        private Bitacora bitacora = new Bitacora();

        [Autorizacion]
        public ActionResult Inicio()
        {
            return View();
        }
        /// <summary>
        /// This is a soft delete: the row stays in the table with activo false, and GetTableData
        /// then leaves it out. For an id with no row, Find returns null, the next line throws and
        /// the reply is "0".
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult Borra(int id)
        {
            string respuesta = "";
            try
            {
                var f = db.CatFrecuenciaMeds.Find(id);
                f.activo = false;
                db.Entry(f).State = EntityState.Modified;
                db.SaveChanges();

                // The log row is written only after the delete has saved, so a failed delete
                // leaves just the error row from the catch.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id Frecuencia:"+id.ToString();
                bitacora.componente = "BorraFrecuencia";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                respuesta = "1";
            }
            catch(Exception e)
            {
                respuesta = "0";
                bitacora.fecha = DateTime.Now;
                // Error rows carry the fixed idacceso 1 rather than the login id used in the try
                // block.
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "BorraFrecuencia";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(respuesta,JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Adds an active row holding the trimmed description. A null descripcion throws at Trim
        /// and gives "0". The log keeps the text as it was sent, before trimming.
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult Create(string descripcion)
        {
            string respuesta = "";
            try
            {
                var f = new CatFrecuenciaMed();
                f.descripcion = descripcion.Trim();
                f.activo = true;
                db.CatFrecuenciaMeds.Add(f);
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "descripcion:"+descripcion;
                bitacora.componente = "CreateFrecuencia";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                respuesta = "1";
            }
            catch(Exception e)
            {
                respuesta = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "CreateFrecuencia";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(respuesta,JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Renames a row and logs both values. For id 3 renamed from "old" to "new", componente is
        /// "UpdateFrecuencia: old", sentencia is "Frecuencia:new" and parametro is "3". An unknown
        /// id makes Find return null, and the reply is "0".
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult Update(string descripcion,int id)
        {
            string respuesta = "";
            try
            {
                var f = db.CatFrecuenciaMeds.Find(id);
                var anterior = f.descripcion;
                f.descripcion = descripcion.Trim();
                db.Entry(f).State = EntityState.Modified;
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "Frecuencia:"+descripcion;
                bitacora.componente = "UpdateFrecuencia: "+anterior;
                bitacora.parametro = id.ToString();
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                respuesta = "1";
            }
            catch(Exception e)
            {
                respuesta = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "UpdateFrecuencia";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(respuesta,JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Builds a new object and copies only descripcion and idfrecuencia from the stored row, so
        /// any other property in the JSON keeps its default value. There is no try block here, so
        /// an unknown id lets the exception leave the action.
        /// </summary>
        [HttpPost]
        public JsonResult Get(int id)
        {
            var f = new CatFrecuenciaMed();
            var bd = db.CatFrecuenciaMeds.Find(id);
            f.descripcion = bd.descripcion;
            f.idfrecuencia = bd.idfrecuencia;
            return Json(f,JsonRequestBehavior.AllowGet);
        }
        public ActionResult Borrar()
        {
            return View();
        }
        /// <summary>
        /// Reads draw, start, length, the search text and the first sort column and direction from
        /// the posted form. It sends draw back unchanged so the client can match each reply to its
        /// request. A missing key makes GetValues return null, the [0] index throws, and the catch
        /// runs.
        /// </summary>
        [HttpPost]
        public ActionResult GetTableData()
        {
            JsonResult result = new JsonResult();
            try
            {
                var search = Request.Form.GetValues("search[value]")[0];
                var draw = Request.Form.GetValues("draw")[0];
                var order = Request.Form.GetValues("order[0][column]")[0];
                var orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);

                #region Datatable
                // The search, sort and paging below all work on this in-memory list, not in the
                // database. recordsTotal counts the active rows before any search.
                var data = db.CatFrecuenciaMeds.Where(x=>x.activo ==true).ToList();
                int recordsTotal = data.Count();

                // Keeps rows whose id as text or whose description contains the search text,
                // ignoring case. For example, search "2" keeps ids 2, 12 and 20.
                if(!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
                {
                    data = data.Where(p => p.idfrecuencia.ToString().ToLower().Contains(search.ToLower()) ||
                        p.descripcion.ToString().ToLower().Contains(search.ToLower())                      
                    ).ToList();
                }

                data = SortTableData(order,orderDir,data);
                // recordsFiltered counts rows after the search but before paging. With 25 matches,
                // start 10 and length 10, rows 11 to 20 of the sorted list are sent.
                int recFilter = data.Count();
                data = data.Skip(startRec).Take(pageSize).ToList();

                var jsonData = new
                {
                    draw = Convert.ToInt32(draw),
                    recordsFiltered = recFilter,
                    recordsTotal = recordsTotal,
                    data = (from d in data
                        select new 
                        {
                            d.idfrecuencia,
                            d.descripcion
                        })
                };
                result = Json(jsonData,JsonRequestBehavior.AllowGet);
                #endregion
            }
            catch(Exception e)
            {
                // On failure the empty JsonResult made at the start is returned after the error is
                // logged.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "GetTableDataFrecuencia";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return result;
        }
        /// <summary>
        /// Column "0" sorts by idfrecuencia, "1" by descripcion, and any other value falls back to
        /// idfrecuencia. Only "DESC", in any letter case, sorts descending. If sorting throws, for
        /// example on a null orderDir, the empty list is returned, so the caller sends no rows and
        /// recordsFiltered 0.
        /// </summary>
        private List<CatFrecuenciaMed> SortTableData(string order, string orderDir, List<CatFrecuenciaMed> data)
        {
            List<CatFrecuenciaMed> lst = new List<CatFrecuenciaMed>();
            try
            {
                switch(order)
                {
                    case "0":
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)?data.OrderByDescending(p=>p.idfrecuencia).ToList():data.OrderBy(p=>p.idfrecuencia).ToList();
                        break;
                    case "1":
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)?data.OrderByDescending(p=>p.descripcion).ToList():data.OrderBy(p=>p.descripcion).ToList();
                        break;
                    default:
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)?data.OrderByDescending(p=>p.idfrecuencia).ToList():data.OrderBy(p=>p.idfrecuencia).ToList();
                        break;
                }
            }
            catch(Exception e)
            {    
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "SortTableDataFrecuencia";
                // The log row is only added to the context here. It is stored by whatever
                // SaveChanges next runs on db.
                db.Bitacora.Add(bitacora);
            }
            return lst;
        }

        /// <summary>
        /// When disposing is true, the context is disposed along with the controller.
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
