/*
 * Serves the screen that manages the CatDirecciones catalogue, where each row is linked to a row
 * of CatSecretarias. Page actions render views, and JSON actions create, rename, soft-delete and
 * list rows. All actions share one ApplicationDbConext and one Bitacora object. Each write saves
 * the row first, then fills the Bitacora with the login, the values and a component name and saves
 * it with a second SaveChanges. Write actions answer "1" on success; on an exception they answer
 * "0", detach every tracked entry and log the message. GetTableData answers the server-side paging
 * requests of a DataTables grid and sorts through SortTableData.
 */
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;
using Indicadores.Models.Sistema;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Indicadores.Controllers.Catalogos
{
    public class DireccionesController : Controller
    {
        /// <summary>
        /// One context per controller instance, and every action tracks and saves through it, so a
        /// change that stays tracked would be sent again by any later SaveChanges on this context.
        /// </summary>
        ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// A single log row object that every action fills and adds to db.Bitacora. A field a path
        /// does not set, such as parametro outside UpdateDireccion, keeps whatever value it already
        /// holds.
        /// </summary>
        Models.SistemaPostgreSql.Bitacora bitacora = new Models.SistemaPostgreSql.Bitacora();

        [Models.Sistema.Autorizacion]
        public ActionResult Inicio()
        {
            // Offers only active secretarias, ordered by id; the SelectList reads idSecretaria for
            // the value and descripcion for the text.
            ViewBag.listasecretaria = new SelectList(db.CatSecretarias.Where(x => x.estatus==true).OrderBy(s => s.idsecretaria), "idSecretaria", "descripcion");
            return View();
        }

        public ActionResult Editar(int id)
        {
            return View();
        }

        /// <summary>
        /// Soft delete: the row is kept and only estatus becomes false, so it drops out of every
        /// list here that filters on estatus == true.
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult BorraDirecc(int id)
        {
            string resultado = "";

            try
            {
                // Find returns null for an unknown id, so the next line throws, the catch branch
                // runs and the caller gets "0".
                CatDirecciones modelo = db.CatDirecciones.Find(id);
                modelo.estatus = false;
                db.Entry(modelo).State = EntityState.Modified;
                db.SaveChanges();

                // The log row is added only after the change itself was saved.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id direccion:" + id.ToString();
                bitacora.componente = "BorraDire";

                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                resultado = "1";
            }
            catch (Exception ex)
            {
                resultado = "0";
                bitacora.fecha = DateTime.Now;
                // Failures are logged under access id 1 rather than the caller's login, with the
                // exception message as the statement.
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "BorraDirecc";

                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return Json(resultado, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Adds an active row placed after every existing one by orden.
        /// </summary>
        [Autorizacion]
        [HttpPost]
        public JsonResult CreateDireccion(string descripcion,int idsecretaria)
        {
            string resultado = "";

            try
            {
                CatDirecciones modelo = new CatDirecciones();
                // A null descripcion throws here and yields "0"; only the stored value is trimmed,
                // while the log keeps the text as received.
                modelo.descripcion = descripcion.Trim();
                modelo.estatus = true;
                modelo.idsecretaria = idsecretaria;
                // orden is one past the highest orden in the whole table, across all secretarias
                // and including inactive rows. With no rows, or only null orden values, Max gives
                // null and the new row gets 1; a highest orden of 7 gives 8.
                modelo.orden = (db.CatDirecciones.Max(x => x.orden) ?? 0) + 1;
                
                db.CatDirecciones.Add(modelo);
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "descripcion:" + descripcion + ". idsecretaria:" + idsecretaria.ToString();
                bitacora.componente = "CreateDireccion";

                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                resultado = "1";
            }
            catch (Exception ex)
            {
                resultado = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "CreateDireccion";

                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return Json(resultado, JsonRequestBehavior.AllowGet);
        }
        

        [Autorizacion]
        [HttpPost]
        public JsonResult UpdateDireccion(int idDireccion, string descripcion, int idSecretaria)
        {
            string resultado = "";

            try
            {
                CatDirecciones modelo = db.CatDirecciones.Find(idDireccion);
                // The old description is read before it is overwritten so the log can record it,
                // for example "UpdateDireccion - Old name".
                string descripcionanterior = modelo.descripcion;

                modelo.iddireccion = idDireccion;
                modelo.descripcion = descripcion.Trim();
                // estatus and orden are left as they are, so an update neither reactivates nor
                // reorders the row.
                modelo.idsecretaria = idSecretaria;

                db.Entry(modelo).State = EntityState.Modified;
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "descripcion:" + descripcion + ". idsecretaria:" + idSecretaria.ToString();
                bitacora.componente = "UpdateDireccion" + " - " + descripcionanterior;
                // parametro is set only in this action.
                bitacora.parametro = idDireccion.ToString();

                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                resultado = "1";
            }
            catch (Exception ex)
            {
                resultado = "0";
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "UpdateDireccion";

                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return Json(resultado, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Copies id, descripcion and idsecretaria into a new object, so the JSON carries these
        /// values and defaults for the other properties. An unknown id leaves data null, and the
        /// action throws because it has no catch.
        /// </summary>
        [HttpPost]
        public JsonResult GetDireccion(int id)
        {
            CatDirecciones Modelo = new CatDirecciones();
            //obtener datos de la tabla como tal
            CatDirecciones data = db.CatDirecciones.Find(id);
            Modelo.iddireccion = id;
            Modelo.descripcion = data.descripcion;
            Modelo.idsecretaria = data.idsecretaria;
            return Json(Modelo, JsonRequestBehavior.AllowGet);
        }


        public JsonResult GetDirecciones(int id)
        {
            // Active directions of one secretaria sorted by description, for a dependent
            // drop-down; the inner SelectList maps idDireccion and descripcion to Value and Text.
            var direcciones = new SelectList(db.CatDirecciones.Where(x => x.idsecretaria ==id && x.estatus == true).OrderBy(s => s.descripcion), "idDireccion", "descripcion");
            // Rebuilding the list from the items keeps only Value and Text in the JSON.
            return Json(new SelectList(direcciones.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetSecretarias()
        {
            // Same shape as GetDirecciones: all active secretarias sorted by description.
            var secretaria = new SelectList(
               db.CatSecretarias.Where(x => x.estatus==true).OrderBy(s => s.descripcion), "idSecretaria", "descripcion");
            return Json(new SelectList(secretaria.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult GetTableData()
        {
            JsonResult resultado = new JsonResult();
            try
            {
                // A missing form field makes GetValues return null and the [0] throw, so the catch
                // logs it and the action returns an empty JsonResult.
                var search = Request.Form.GetValues("search[value]")[0];
                var draw = Request.Form.GetValues("draw")[0];
                var order = Request.Form.GetValues("order[0][column]")[0];
                var orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);
               
                // The secretaria filter comes in as column 3's own search value; empty or "0"
                // means every secretaria.
                string IdSecretaria = Request.Form.GetValues("columns[3][search][value]").FirstOrDefault();
                List<CatDirecciones> all_Direcciones;
           

                if (IdSecretaria == null || IdSecretaria == "" || IdSecretaria=="0")
                {
                    // Rows whose orden is null are left out in both branches. All matching rows,
                    // with their secretaria, are loaded into memory, and the search, sort and
                    // paging below run on that list.
                    all_Direcciones = db.CatDirecciones.Include(e => e.CatSecretarias).Where(x=>x.estatus==true && x.orden!=null).ToList();
                }
                else
                {
                    int idsecetaria = int.Parse(IdSecretaria);
                    all_Direcciones = db.CatDirecciones.Include(e => e.CatSecretarias).Where(x=>x.estatus == true && x.idsecretaria == idsecetaria && x.orden!=null).ToList();
                }

                // recordsTotal counts rows after the secretaria filter but before the text search.
                int totalRecods = all_Direcciones.Count;

                // Case-insensitive substring match on the id as text, the description or the
                // secretaria's description; a search of "1" matches ids 1, 10 and 21.
                if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
                {
                    all_Direcciones = all_Direcciones.Where(p =>
                        (p.iddireccion.ToString().ToLower().Contains(search.ToLower())) || p.descripcion.ToString().ToLower().Contains(search.ToLower())
                        || (p.CatSecretarias.descripcion.ToString().ToLower().Contains(search.ToLower()))).ToList();
                }

                all_Direcciones = SortTableData(order, orderDir, all_Direcciones);

                int recFilter = all_Direcciones.Count;

                // With start 20 and length 10 the page holds items 21 to 30 of the sorted list,
                // while recordsFiltered still reports the full filtered count so the grid can work
                // out the number of pages.
                all_Direcciones = all_Direcciones.Skip(startRec).Take(pageSize).ToList();

                var data = all_Direcciones.Select(d => new
                {
                    iddireccion = d.iddireccion,
                    descripcion = d.descripcion,
                    secretaria = d.CatSecretarias.descripcion
            
                });
                // draw is sent back as a number so the grid can match this answer to its request.
                resultado = Json(new { draw = Convert.ToInt32(draw), recordsTotal = totalRecods, recordsFiltered = recFilter, data = data }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "GetTableData";

                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return resultado;
        }

        /// <summary>
        /// Maps the grid's column index to a sort key: "0" sorts by secretaria id, "1" by
        /// secretaria description, and any other value by direction id. Every case breaks ties on
        /// orden ascending, whatever the direction. Only "DESC", in any letter case, reverses the
        /// main key. On an exception, such as a null orderDir, it logs the error and returns an
        /// empty list, so the page comes out empty.
        /// </summary>
        private List<CatDirecciones> SortTableData(string order, string orderDir, List<CatDirecciones> data)
        {
            List<CatDirecciones> lst = new List<CatDirecciones>();
            try
            {
                switch (order)
                {
                    case "0":
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.idsecretaria).ThenBy(x=>x.orden).ToList() : data.OrderBy(p => p.idsecretaria).ThenBy(x => x.orden).ToList();
                        break;
                    case "1":
                        // Setting Descripcion 
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.CatSecretarias.descripcion).ThenBy(x => x.orden).ToList() : data.OrderBy(p => p.CatSecretarias.descripcion).ThenBy(x => x.orden).ToList();
                        break;
                    default:
                        // Setting Default order
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.iddireccion).ThenBy(x => x.orden).ToList() : data.OrderBy(p => p.iddireccion).ThenBy(x => x.orden).ToList();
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
            return lst;
        }

        protected override void Dispose(bool disposing)
        {
            // The shared context is released only when disposing is true, that is, on an explicit
            // Dispose.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
