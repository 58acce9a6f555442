/*
 * Serves the calendar screens: MVC views, DataTables JSON feeds and AJAX actions that read and
 * change Calendario rows, their monthly DetalleCalendario rows, their Ficha and the TbComentario
 * requests attached to them. Record ids leave the server as Base64 tokens made by EncryptString
 * with the key from getkey, and come back through DecryptString after spaces are turned back into
 * '+'. A comment stored by Send stays pending until ValidaComentario or RechazaComentario marks it
 * answered; validating sets the calendar's cambio flag, which makes Send refuse new comments until
 * UpdateDetalleCalendario2 or RechazaComentario clears it. Actions share one context db and one
 * Bitacora instance, and most of them record a failure as a Bitacora row holding the exception
 * message before returning a fallback result.
 */
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Indicador;
using Indicadores.Models.Sistema;
using Indicadores.Models.SistemaPostgreSql;
using Indicadores.Models.Tablas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Indicadores.Models.Extensions;

namespace Indicadores.Controllers
{
    /// <summary>
    /// Holds one ApplicationDbConext and one Bitacora per controller instance; since ASP.NET MVC
    /// builds a controller for each request, both serve only the work of a single action call.
    /// </summary>
    public class CalendarioController : Controller
    {
        /// <summary>
        /// Every query, update and log row in the actions goes through this context, so entities
        /// loaded earlier in a request stay tracked and a later Find for the same key is answered
        /// from them without a new query.
        /// </summary>
        ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// The single log row an action fills in and adds to db when it records an event or an
        /// exception; its fields are set just before it is added.
        /// </summary>
        Bitacora bitacora = new Bitacora();

        /// <summary>
        /// Decrypts the calendar token, then writes the same estatus value to the Calendario and to
        /// the Ficha it points to, answering "1" when both saves succeed. Each SaveChanges commits
        /// on its own, so if the Ficha step fails the Calendario status is already stored while the
        /// caller gets "0".
        /// </summary>
        [HttpPost]
        public JsonResult ValidaFicha(string code, int estatus)
        {
            try
            {
                // Base64 tokens may contain '+', which URL and form decoding turn into a space;
                // putting it back is needed before FromBase64String in DecryptString can read the
                // token.
                code = code.Replace(' ', '+');
                string DesEncodedText = DecryptString(getkey(), code);
                // The token's plain text is the decimal calendar id; text that is not an integer
                // makes int.Parse throw, which lands in the catch below.
                int idcal = int.Parse(DesEncodedText);
                Calendario cal = db.Calendario.Find(idcal);
                cal.idestatus = estatus;
                db.Entry(cal).State = EntityState.Modified;
                db.SaveChanges();
                Ficha fic = db.Ficha.Find(cal.idficha);
                fic.idestatus = estatus;
                db.Entry(fic).State = EntityState.Modified;
                db.SaveChanges();
                return Json("1");
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "ValidaFicha";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                //Aqui grabmos la bitacora
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            // Reached only after a logged exception, since the success path returns inside the
            // try.
            return Json("0");
        }

        /// <summary>
        /// Returns the text of the last comment row the query yields for the calendar behind the
        /// token, with no ordering applied. When the calendar has no comments, LastOrDefault gives
        /// null, reading comentario throws, and the catch logs it so the method answers "0".
        /// </summary>
        [HttpPost]
        public JsonResult CargaComenatrio(string code)
        {
            try
            {
                code = code.Replace(' ', '+');
                string DesEncodedText = DecryptString(getkey(), code);
                int idcal = int.Parse(DesEncodedText);
                List<TbComentario> data = db.TbComentario.Where(x => x.idcalendario == idcal).ToList();
                return Json(data.LastOrDefault().comentario);
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "Detalle";
                //Aqui grabmos la bitacora
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json("0");
        }

        /// <summary>
        /// Stores txt as a new TbComentario for the calendar behind the token, stamped with
        /// GetIdLogin() and the current time, and answers "1". It answers "0" without writing when
        /// the calendar does not exist or its cambio flag is true; contestado is not set here, so
        /// the comment appears in GetTablaSolicitudes until it is validated or rejected.
        /// </summary>
        [HttpPost]
        public JsonResult Send(string code, string txt)
        {
            try
            {
                code = code.Replace(' ', '+');
                string DesEncodedText = DecryptString(getkey(), code);
                int idcal = int.Parse(DesEncodedText);
                Calendario cal = db.Calendario.Find(idcal);
                if (cal != null)
                {
                    // A calendar whose comment was validated (cambio true) takes no further
                    // comments until UpdateDetalleCalendario2 or RechazaComentario sets cambio
                    // back to false.
                    if (cal.cambio == true)
                    { return Json("0"); }
                    TbComentario tb = new TbComentario();
                    tb.comentario = txt;
                    tb.idcalendario = idcal;
                    tb.usuario = User.Identity.GetIdLogin();
                    tb.fecha = DateTime.Now;
                    db.TbComentario.Add(tb);
                    db.SaveChanges();

                    // The comment row is already saved before this second SaveChanges, so a
                    // failure here leaves the comment stored while the catch answers "0".
                    cal.cambio = false;
                    db.Entry(cal).State = EntityState.Modified;
                    db.SaveChanges();

                    return Json("1");
                }
                else
                {
                    return Json("0");
                }
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "Detalle";
                //Aqui grabmos la bitacora
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json("0");
        }

        /// <summary>
        /// Copies the edited monthly values from the client model onto the DetalleCalendario row
        /// with the same iddetcalen, reassigns that row to update.idcalendario, and clears that
        /// calendar's cambio flag so Send accepts comments again. The client gets its own model
        /// back with activo true on success, or activo false and the exception text in error on
        /// failure.
        /// </summary>
        [HttpPost]
        public JsonResult UpdateDetalleCalendario2(DetCalendario update)
        {
            string json = "";
            {
                try
                {
                    // An unknown iddetcalen makes Find return null and the next line throw, which
                    // ends in the catch with activo false.
                    DetalleCalendario det = db.DetalleCalendario.Find(update.iddetcalen);

                    update.iddetcalen = det.iddetcalen;
                    // Unlike UpdateDetalleCalendario, this version also moves the row to the
                    // calendar id sent by the client, and that id is the one whose cambio flag is
                    // reset below in a separate save.
                    det.idcalendario = update.idcalendario;
                    det.v1r = update.v1r;
                    det.v2p = update.v2p;
                    det.av1r = update.Av1r;
                    det.av2p = update.Av2p;
                    det.avance = update.Avance;
                    det.avancemesrep = update.AvanceMesRep;
                    det.avanceanio = update.Avanceanio;

                    // activo is a flag on the returned model only; it tells the client the save
                    // went through and is not written to the database.
                    update.activo = true;
                    db.Entry(det).State = EntityState.Modified;
                    db.SaveChanges();

                    Calendario cal = db.Calendario.Find(update.idcalendario);
                    cal.cambio = false;
                    db.Entry(cal).State = EntityState.Modified;
                    db.SaveChanges();

                    // A log row with the serialized model is written only when the row's descmes
                    // equals the Btn value the client sent; other successful saves leave no
                    // Bitacora entry.
                    if (det.descmes == update.Btn)
                    {
                        //Se convierte el modelo a string para guardarlo
                        json = JsonConvert.SerializeObject(new { update });

                        bitacora.fecha = DateTime.Now;
                        bitacora.idacceso = User.Identity.GetIdLogin();//la tabla pide identidad
                        bitacora.sentencia = json;
                        bitacora.parametro = update.iddetcalen.ToString();
                        bitacora.componente = "UpdateDetalleCalendario2";
                        db.Bitacora.Add(bitacora);
                        db.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    // The serialized model, error text included, becomes the log sentence, so the
                    // failed input can be read back from Bitacora.
                    update.error = ex.Message;
                    //Se convierte el modelo a string para guardarlo
                    json = JsonConvert.SerializeObject(new { update });
                    update.activo = false;

                    bitacora.fecha = DateTime.Now;
                    bitacora.idacceso = 1;
                    bitacora.sentencia = json;
                    bitacora.componente = "UpdateDetalleCalendario2";
                    db.Bitacora.Add(bitacora);
                    db.SaveChanges();
                }

                // On both paths the client's own model object is returned, now carrying activo
                // and, after a failure, error.
                return Json(update);
            }
        }

        /// <summary>
        /// Same update as UpdateDetalleCalendario2 except that idcalendario and the cambio flag are
        /// left untouched and every successful save is logged with the model serialized as JSON.
        /// </summary>
        [HttpPost]
        public JsonResult UpdateDetalleCalendario(DetCalendario update)
        {
            string json = "";
            {
                try
                {
                    DetalleCalendario det = db.DetalleCalendario.Find(update.iddetcalen);

                    update.iddetcalen = det.iddetcalen;
                    det.v1r = update.v1r;
                    det.v2p = update.v2p;
                    det.av1r = update.Av1r;
                    det.av2p = update.Av2p;
                    det.avance = update.Avance;
                    det.avancemesrep = update.AvanceMesRep;
                    det.avanceanio = update.Avanceanio;

                    update.activo = true;
                    db.Entry(det).State = EntityState.Modified;
                    db.SaveChanges();

                    //Se convierte el modelo a string para guardarlo
                    json = JsonConvert.SerializeObject(new { update });

                    bitacora.fecha = DateTime.Now;
                    bitacora.idacceso = User.Identity.GetIdLogin();//la tabla pide identidad
                    bitacora.sentencia = json;
                    // Only this success row sets json and tipo; the catch branch below sets
                    // neither.
                    bitacora.json = true;
                    bitacora.tipo = 1;
                    bitacora.parametro = update.iddetcalen.ToString();
                    bitacora.componente = "UpdateDetalleCalendario";
                    db.Bitacora.Add(bitacora);
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    update.activo = false;
                    update.error = ex.Message;

                    //Se convierte el modelo a string para guardarlo
                    json = JsonConvert.SerializeObject(new { update });

                    bitacora.fecha = DateTime.Now;
                    bitacora.idacceso = 1;
                    bitacora.sentencia = json; 
                    bitacora.componente = "UpdateDetalleCalendario";
                    db.Bitacora.Add(bitacora);
                    db.SaveChanges();
                }

                return Json(update);
            }
        }

        /// <summary>
        /// Builds one DetCalendario per monthly row of the calendar, in iddetcalen order, adding
        /// meta, indicator name, direction and the caller's group. Rows with no planned value (v2p
        /// empty or "0") repeat the running Av1r, Av2p and Avanceanio from the last row that had
        /// one, while their v1r, v2p, Avance and AvanceMesRep are "0". On an exception the list
        /// built so far is still returned.
        /// </summary>
        [HttpPost]
        public JsonResult GetDetalleCalendario(int idcalendario)
        {
            List<DetCalendario> lstCalendario = new List<DetCalendario>();

            try
            {
                List<DetalleCalendario> lstdetcalendario = db.DetalleCalendario.Where(x => x.idcalendario == idcalendario).OrderBy(x => x.iddetcalen).ToList();
                // Running values carried between iterations; only av1r, av2p and AvA are ever
                // reassigned, so v1r, v2p, av and AvC stay "0".
                string v1r = "0";
                string v2p = "0";
                string av1r = "0";
                string av2p = "0";
                string av = "0";
                string AvC = "0";
                string AvA = "0";
                foreach (DetalleCalendario det in lstdetcalendario)
                {
                    DetCalendario cal = new DetCalendario();
                    cal.Variacion = 0;
                    // Variacion is 1 only when Ficha.idmetcal equals 2 and 0 for any other value,
                    // including none.
                    if (det.Calendario.Ficha.idmetcal == 2)
                        cal.Variacion = 1;
                    // idmetcal.Value throws when the Ficha has no value there, which ends the loop
                    // in the catch.
                    cal.MetodoCalculo = det.Calendario.Ficha.idmetcal.Value;
                    cal.iddetcalen = det.iddetcalen;
                    cal.idcalendario = det.idcalendario;
                    cal.descmes = det.descmes;

                    // Worked example: January has v2p "10", av2p "10", av1r "8", avanceanio "5"
                    // and February has v2p empty; February is sent with v1r "0", v2p "0", Av2p
                    // "10", Av1r "8" and Avanceanio "5", the values carried from January.
                    if (string.IsNullOrEmpty(det.v2p) || det.v2p == "0")
                    {
                        cal.v1r = v1r;
                        cal.v2p = v2p;
                        cal.Av1r = av1r;
                        cal.Av2p = av2p;
                        cal.Avance = av;
                        cal.AvanceMesRep = AvC;
                        cal.Avanceanio = AvA;
                        cal.comentarios = det.comentarios;
                        cal.anio = det.anio;
                        cal.Meta = det.Calendario.meta;
                        cal.Indicador = det.Calendario.Ficha.nombindi;
                        cal.Direccion = det.Calendario.Ficha.CatDirecciones.descripcion;
                        cal.idgrupo = User.Identity.GetIdGrupo();
                        cal.capturado = det.capturado;
                    }
                    else
                    {
                        // A row with a planned value refreshes the carried values, so later empty
                        // months repeat them.
                        av2p = det.av2p;
                        if (det.av1r != null)
                        {
                            av1r = det.av1r;
                        }
                        if(det.av1r == null)
                        {
                            // When this row has no av1r, the last non-null av1r in the whole
                            // ordered list is used, which may belong to a later month than this
                            // one; with none at all the value is "0".
                            if (lstdetcalendario.Where(x => x.av1r != null).ToList().Count > 0)
                            {
                                av1r = lstdetcalendario.Where(x => x.av1r != null).LastOrDefault().av1r.ToString();
                            }
                            else
                            {
                                av1r = "0";
                            }
                        }
                        AvA = det.avanceanio;

                        cal.v1r = det.v1r;
                        cal.v2p = det.v2p;
                        cal.Av1r = av1r;
                        cal.Av2p = det.av2p;
                        cal.Avance = det.avance;
                        cal.AvanceMesRep = det.avancemesrep;
                        cal.Avanceanio = det.avanceanio;
                        cal.comentarios = det.comentarios;
                        cal.anio = det.anio;
                        cal.Meta = det.Calendario.meta;
                        cal.Indicador = det.Calendario.Ficha.nombindi;
                        cal.Direccion = det.Calendario.Ficha.CatDirecciones.descripcion;
                        cal.idgrupo = User.Identity.GetIdGrupo();
                        cal.capturado = det.capturado;
                    }

                    // Only a true porcentaje sets Porcentaje; every other value gives false.
                    if (det.Calendario.porcentaje == true)
                    {
                        cal.Porcentaje = true;
                    }
                    else
                        cal.Porcentaje = false;

                    lstCalendario.Add(cal);
                }
                return Json(lstCalendario);
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "GetDetalleCalendario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(lstCalendario);
        }
        /// <summary>
        /// Returns the active directions of secretaria id, sorted by description, as a JSON select
        /// list built from idDireccion and descripcion; it also answers GET requests.
        /// </summary>
        public JsonResult GetDirecciones(int id)
        {
            var resp = new SelectList(db.CatDirecciones.Where(x => x.idsecretaria == id && x.estatus == true).OrderBy(s => s.descripcion), "idDireccion", "descripcion");
            return Json(new SelectList(resp.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Decrypts the calendar token and renders the view with that Calendario; an unknown id
        /// gives the view a null model, and a token that is refused or does not decode to an
        /// integer is not caught here.
        /// </summary>
        [Autorizacion]
        public ActionResult PlantillaPorcentaje(string codigo)
        {
            codigo = codigo.Replace(' ', '+');
            int idcal = int.Parse(DecryptString(getkey(), codigo));
            Calendario det = db.Calendario.Find(idcal);
            return View(det);
        }

        /// <summary>
        /// Same token-to-Calendario lookup as PlantillaPorcentaje, rendered with this action's
        /// view.
        /// </summary>
        [Autorizacion]
        public ActionResult EditaPlantilla(string codigo)
        {
            codigo = codigo.Replace(' ', '+');
            string DesEncodedText = DecryptString(getkey(), codigo);
            int idcal = int.Parse(DesEncodedText);
            Calendario det = db.Calendario.Find(idcal);
            return View(det);
        }

        /// <summary>
        /// Same token-to-Calendario lookup as PlantillaPorcentaje, rendered with this action's
        /// view.
        /// </summary>
        [Autorizacion]
        public ActionResult Plantilla(string codigo)
        {
            codigo = codigo.Replace(' ', '+');
            string DesEncodedText = DecryptString(getkey(), codigo);
            int idcal = int.Parse(DesEncodedText);
            Calendario det = db.Calendario.Find(idcal);
            return View(det);
        }

        /// <summary>
        /// Fills ViewBag.idDireccion with the active directions of the caller's own secretaria,
        /// sorted by description.
        /// </summary>
        [Autorizacion]
        public ActionResult Lista()
        {
            var SecId = User.Identity.GetIdSecretaria();
            ViewBag.idDireccion = new SelectList(db.CatDirecciones.Where(x => x.estatus == true && x.idsecretaria == SecId).OrderBy(s => s.descripcion), "idDireccion", "descripcion");
            return View();
        }

        /// <summary>
        /// Offers the active programs sorted by description; callers whose GetIdGrupo() is 2 or
        /// more see only the programs of their own secretaria, lower groups see all of them.
        /// </summary>
        [Autorizacion]
        public ActionResult ListaPp()
        {
            var resp = db.CatProgPres.Where(x => x.activo == true).OrderBy(s => s.descripcion).ToList();
            if (User.Identity.GetIdGrupo() >= 2)
            {
                resp = resp.Where(x => x.idsecretaria == User.Identity.GetIdSecretaria()).ToList();
            }
            ViewBag.idpp = new SelectList(resp, "idpp", "descripcion");
            return View();
        }

        /// <summary>
        /// Renders the calendar's monthly rows as one HTML table row: for each month, a cell with
        /// the planned v2p and a cell with the reported v1r coloured by the avance percentage. Both
        /// numbers use the "#,##0.##" pattern, so 1234.567 shows as 1,234.57 under a culture with
        /// comma groups and point decimals. On an exception the markup built so far, without the
        /// closing tag, is returned.
        /// </summary>
        [HttpPost]
        public JsonResult Detalle(int idcalendario)
        {

            string html = "<tr>";
            try
            {
                List<DetalleCalendario> det = db.DetalleCalendario.Where(x => x.idcalendario == idcalendario).OrderBy(c => c.iddetcalen).ToList();
                Double ava = 0;
                Double v1r = 0;
                string v1r_f = "";
                string ava_f = "";
                string v2p_f = "";
                foreach (DetalleCalendario row in det)
                {

                    if ((row.v2p == null))
                    { v2p_f = "0"; }
                    else
                    {
                        v2p_f = row.v2p;
                    }

                    v2p_f = string.Format("{0:#,##0.##}", double.Parse(v2p_f));
                    html += "<td>" + v2p_f + "</td>";

                    if (row.avance == null)
                    {
                        ava_f = "0";
                    }
                    else { ava_f = row.avance; }

                    // '%' is stripped before parsing, so avance "85%" gives 85 and an empty or
                    // bare "%" value gives 0.
                    ava = Convert.ToDouble(String.IsNullOrEmpty(ava_f.Replace("%", "")) ? "0" : ava_f.Replace("%", ""));
                   
                    if (row.v1r == null)
                    {
                        v1r_f = "0";
                    } else { v1r_f = row.v1r; }


                    v1r = double.Parse(String.IsNullOrEmpty(v1r_f.Replace("%", "")) ? "0" : v1r_f.Replace("%", ""));

                    string resultado = String.Format("{0:#,##0.##}", v1r);
                    // Colour bands: 80 and above, above 50 but below 80, and 50 or below; for
                    // example 79.5 lands in the middle band and exactly 50 in the lowest.
                    if (ava >= 80)
                    {
                        html += "<td style='background-color:#77dd77;'>" + resultado + "</td>";
                    }
                    else if (ava > 50 && ava < 80)
                    {
                        html += "<td style='background-color:#fdfd96;'>" + resultado + "</td>";
                    }
                    else if (ava <= 50)
                    {
                        string col = "#ff6961";
                        // In the lowest band a month that is not captured is drawn white instead
                        // of the low colour.
                        if (!row.capturado)
                            col = "white";
                        html += "<td style='background-color:" + col + ";'>" + resultado + "</td>";
                    }
                }

                html += "</tr>";
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "Detalle";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(html);
        }


        /// <summary>
        /// Server-side feed for a DataTables grid of active calendars with idarbol 0. It loads them
        /// all into memory, narrows them by the caller's group and the secretaria and direction
        /// column filters, counts them, applies the free-text search, sorts with SortTableDataPoa,
        /// takes one page and projects each row with encrypted tokens for the calendar and its
        /// Ficha. On an exception the empty JsonResult made at the start is returned.
        /// </summary>
        [HttpPost]
        public ActionResult GetTableData()
        {
            JsonResult result = new JsonResult();
            try
            {
                // The field names follow the DataTables server-side request format; draw is echoed
                // back so the grid can match answers to requests, and start and length select the
                // page.
                string search = Request.Form.GetValues("search[value]")[0];
                string draw = Request.Form.GetValues("draw")[0];
                string order = Request.Form.GetValues("order[0][column]")[0];
                string orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);
                string iddireccion = Request.Form.GetValues("columns[1][search][value]").FirstOrDefault();
                string idsecretaria = Request.Form.GetValues("columns[2][search][value]").FirstOrDefault();
                // An unset direction filter may come as "null": it means every direction.
                if (iddireccion == null || iddireccion == "null")
                {
                    iddireccion = "";
                }


                // All filtering, sorting and paging below runs in memory on this list, reading
                // Ficha, CatDirecciones and DetalleCalendario through navigation properties.
                var data = db.Calendario.Include(d => d.CatObj_Estrat).Include(e => e.CatObj_Estrat.CatEje).Where(x => x.activo == true && x.idarbol == 0).ToList();

                //Ordena por secretaria y direccion 

                data = data.OrderBy(s => s.Ficha.CatDirecciones.orden).ThenBy(x => x.Ficha.contador).ToList();

                //Filtro para usuario de secretaria
                if (User.Identity.GetIdGrupo() <= 4)
                {
                    // Groups up to 1 may filter by any secretaria and direction or leave both
                    // open; groups 2 to 4 are always restricted to the posted secretaria, and
                    // groups above 4 to their own.
                    if (this.User.Identity.GetIdGrupo() <= 1)
                    {
                        if (idsecretaria != "0" && idsecretaria != "" && idsecretaria != null && idsecretaria != "null")
                        {
                            int secretaria = int.Parse(String.IsNullOrEmpty(idsecretaria) ? "0" : idsecretaria);
                            data = data.Where(x => x.idsecretaria == secretaria).ToList();
                        }
                        if (iddireccion != "0" && iddireccion != "")
                        {
                            int direccion = int.Parse(String.IsNullOrEmpty(iddireccion) ? "0" : iddireccion);
                            data = data.Where(x => x.iddireccion == direccion).ToList();
                        }
                    }
                    else
                    {
                        if (idsecretaria == null || idsecretaria == "null")
                        {
                            idsecretaria = "";
                        }

                        // For groups 2 to 4 a missing secretaria parses as 0, so only calendars
                        // with idsecretaria 0 remain.
                        int secretaria = int.Parse(String.IsNullOrEmpty(idsecretaria) ? "0" : idsecretaria);
                        data = data.Where(x => x.idsecretaria == secretaria).ToList();

                        int dire = int.Parse(String.IsNullOrEmpty(iddireccion) ? "0" : iddireccion);
                        if (dire != 0)
                        {
                            data = data.Where(x => x.iddireccion == dire).ToList();
                        }
                    }
                }
                else
                {
                    data = data.Where(x => x.idsecretaria == this.User.Identity.GetIdSecretaria()).ToList();
                    int dire = int.Parse(String.IsNullOrEmpty(iddireccion) ? "0" : iddireccion);
                    if (dire != 0)
                    {
                        data = data.Where(x => x.iddireccion == dire).ToList();
                    }
                }

                // recordsTotal counts rows after the group and column filters but before the
                // search, while recordsFiltered below counts them after it, the two totals
                // DataTables shows.
                var recordsTotal = data.Count();

                // The search is a case-insensitive substring match on indicator name, unit text or
                // meta; its ordering by iddireccion only matters for ties in the sort that
                // follows.
                if (!string.IsNullOrEmpty(search) &&
                    !string.IsNullOrWhiteSpace(search))
                {
                    // Filtrar el resultado 
                    data = data.Where(p => p.Ficha.nombindi.ToString().ToLower().Contains(search.ToLower()) || p.Ficha.unidadmedidavalor.ToString().ToLower().Contains(search.ToLower()) || p.meta.ToString().ToLower().Contains(search.ToLower())).OrderBy(s => s.iddireccion).ToList();
                }

                //Ordenar la información de la forma en que lo solicitan en los link, ya sea de A-Z o de Z-A
                data = SortTableDataPoa(order, orderDir, data);
                //Se cuenta la cantidad de todos los datos por si se tuviera una búsqueda
                var recordsFilteredTotal = data.Count;


                //Aqui se aplica el query a todos los elementos para realizar la búsqueda (al número de registros a devolver)
                data = data.Skip(startRec).Take(pageSize).ToList();

                // The Select is deferred: the projection, with its DateTime.Now month lookups and
                // token encryption, runs when the JsonResult is serialized after the action
                // returns, outside this try. col10 to col12 come from the last monthly row by
                // iddetcalen that has avancemesrep, and col16 and col17 from the row whose nomes
                // is the current month padded to two digits, such as "03" for March.
                var result_f = data.Select(p => new
                {
                    col1 = p.idcalendario,
                    col2 = p.Ficha.CatDirecciones.abrev,
                    col3 = p.Ficha.nombindi,
                    col4 = p.Ficha.unidadmedidavalor,
                    col5 = p.Ficha.metavalor,
                    col6 = EncryptString(getkey(), p.idcalendario.ToString()),
                    col7 = EncryptString(getkey(), p.idficha.ToString()),
                    col8 = p.idestatus,
                    col9 = p.Ficha.idestatus,
                    col10 = p.DetalleCalendario.Where(g => g.avancemesrep != null).OrderBy(c => c.iddetcalen).LastOrDefault().av1r,
                    col11 = p.DetalleCalendario.Where(g => g.avancemesrep != null).OrderBy(c => c.iddetcalen).LastOrDefault().av2p,
                    col12 = p.DetalleCalendario.Where(g => g.avancemesrep != null).OrderBy(c => c.iddetcalen).LastOrDefault().avancemesrep,
                    Avanceanio = p.DetalleCalendario.Where(g => g.avanceanio != null).OrderBy(c => c.iddetcalen).LastOrDefault().avanceanio,
                    col13 = p.porcentaje,
                    col14 = p.cambio,
                    col15 = p.folio,
                    col16 = p.DetalleCalendario.Where(g => g.nomes == DateTime.Now.Month.ToString().PadLeft(2, '0')).OrderBy(c => c.iddetcalen).LastOrDefault().avance,
                    col17 = p.DetalleCalendario.Where(g => g.nomes == DateTime.Now.Month.ToString().PadLeft(2, '0')).OrderBy(c => c.iddetcalen).LastOrDefault().capturado,
                    mes = DateTime.Now.Month,
                    col18 = p.Ficha.contador,
                    col19 = p.Ficha.idmetcal
                });


                result = new JsonResult()
                {
                    Data = new
                    {
                        draw = Convert.ToInt32(draw),
                        recordsTotal = recordsTotal,
                        recordsFiltered = recordsFilteredTotal,
                        data = result_f
                    },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet

                };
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
            return result;
        }

        /// <summary>
        /// Orders calendar rows for GetTableData: column "0" by Ficha.iddireccion then
        /// Ficha.contador, column "1" by indicator name, anything else by idcalendario. orderDir
        /// "desc" in any letter case sorts descending and any other value ascending; LINQ ordering
        /// is stable, so ties keep the order they arrived in. On an exception the empty list is
        /// returned and the grid shows no rows.
        /// </summary>
        private List<Calendario> SortTableDataPoa(string order, string orderDir, List<Calendario> data)
        {
            List<Calendario> lst = new List<Calendario>();
            try
            {
                switch (order)
                {
                    case "0":
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(d => d.Ficha.iddireccion).ThenByDescending(p => p.Ficha.contador).ToList()
                                : data.OrderBy(d => d.Ficha.iddireccion).ThenBy(p => p.Ficha.contador).ToList();
                            break;
                        }
                    case "1":
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(p => p.Ficha.nombindi).ToList()
                                : data.OrderBy(p => p.Ficha.nombindi).ToList();
                            break;
                        }
                    default:
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(p => p.idcalendario).ToList()
                                : data.OrderBy(p => p.idcalendario).ToList();
                            break;
                        }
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
            //Regresa la lista a la función de la tabla, ya con los datos ordenador por las columnas de A-Z o Z-A
            return lst;
        }
        /// <summary>
        /// Variant used by GetTableDataPp: column "0" sorts by idarbol then orden, while column "1"
        /// and the default match SortTableDataPoa.
        /// </summary>
        private List<Calendario> SortTableData(string order, string orderDir, List<Calendario> data)
        {
            List<Calendario> lst = new List<Calendario>();
            try
            {
                switch (order)
                {
                    case "0":
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(d => d.idarbol).ThenByDescending(p => p.orden).ToList()
                                : data.OrderBy(d => d.idarbol).ThenBy(p => p.orden).ToList();
                            break;
                        }
                    case "1":
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(p => p.Ficha.nombindi).ToList()
                                : data.OrderBy(p => p.Ficha.nombindi).ToList();
                            break;
                        }
                    default:
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(p => p.idcalendario).ToList()
                                : data.OrderBy(p => p.idcalendario).ToList();
                            break;
                        }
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
            //Regresa la lista a la función de la tabla, ya con los datos ordenador por las columnas de A-Z o Z-A
            return lst;
        }

        /// <summary>
        /// Reads the encryption key text from the Parametros row with key 2; within one request
        /// later calls get the tracked entity back from Find.
        /// </summary>
        public string getkey()
        {
            return db.Parametros.Find(2).descripcion;
        }
        /// <summary>
        /// Reverses EncryptString: once IdToken.Check accepts the token, the first 16 bytes become
        /// the IV and the bytes between them and the trailing 32 are decrypted and read back as
        /// text. For an 80-byte token that is bytes 16 to 47, two AES blocks.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            // A string that is not valid Base64 throws FormatException here, before the check.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                // The key text's UTF-8 bytes are the AES key, so they must come to 16, 24 or 32
                // bytes or setting Key throws.
                aes.Key = Encoding.UTF8.GetBytes(key);
                // The token is IV, ciphertext and an HMAC of both: a changed or forged token is refused
                // before anything is decrypted.
                IdToken.Check(aes.Key, buffer);
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer, 16, buffer.Length - 48))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
							return streamReader.ReadToEnd();
						}
                    }
                }
            }
        }
        /// <summary>
        /// Turns plainText into a Base64 token: AES with the key's UTF-8 bytes and the default mode
        /// and padding of Aes.Create, the IV placed before the ciphertext, and the result passed
        /// through IdToken.Sign, giving the layout DecryptString reads. The same id gives a
        /// different token on each call because the IV changes.
        /// </summary>
        public static string EncryptString(string key, string plainText)
        {
            byte[] iv;
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                // A new random IV for each token; it goes in front of the ciphertext.
                iv = aes.IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // ToArray is taken after the writer's using block because disposing the
                        // writer closes the CryptoStream, which writes the final padded block;
                        // MemoryStream.ToArray still works on a closed stream.
                        array = memoryStream.ToArray();
                    }
                }
                // Sign gets the same AES key and covers the IV and ciphertext together.
                array = IdToken.Sign(aes.Key, iv.Concat(array).ToArray());
            }

            return Convert.ToBase64String(array);
        }

        /// <summary>
        /// Soft-deletes a calendar by its plain id: sets activo false on the Calendario and on its
        /// Ficha, then logs the id with the caller's login, answering "1" or "0". GetTableData and
        /// GetTableDataPp list only active calendars, so it drops out of both.
        /// </summary>
        [HttpPost]
        public JsonResult BorraRegistro(int id)
        {
            string result = "";
            try
            {
                Calendario plt = db.Calendario.Find(id);
                plt.activo = false;
                db.Entry(plt).State = EntityState.Modified;
                db.SaveChanges();

                Ficha fic = db.Ficha.Find(plt.idficha);
                fic.activo = false;
                db.Entry(fic).State = EntityState.Modified;
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id calendario:" + id.ToString();
                bitacora.componente = "BorraRegistroCalendario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                result = "1";
            }
            catch (Exception ex)
            {
                result = "0";

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "BorraCalendario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// DataTables feed for calendars with idarbol above 0, built like GetTableData with
        /// different filters: groups above 4 see only calendars whose idusuario is their login, a
        /// posted secretaria applies to every group, and without one groups 3 and up fall back to
        /// their own. A program filter on Ficha.idpp and a search over indicator name and
        /// CatNivObjetiv description follow, then SortTableData, paging and the projection.
        /// </summary>
        [HttpPost]
            public ActionResult GetTableDataPp()
            {
                JsonResult result = new JsonResult();
                try
                {
                    string search = Request.Form.GetValues("search[value]")[0];
                    string draw = Request.Form.GetValues("draw")[0];
                    string order = Request.Form.GetValues("order[0][column]")[0];
                    string orderDir = Request.Form.GetValues("order[0][dir]")[0];
                    int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                    int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);
                    string ppid = Request.Form.GetValues("columns[1][search][value]").FirstOrDefault();
                    string idsecretaria = Request.Form.GetValues("columns[2][search][value]").FirstOrDefault();


                    var data = db.Calendario.Include(x => x.Ficha).Include(x => x.Ficha.CatObj_Estrat).Where(x => x.activo == true && x.idarbol > 0).OrderBy(x => x.idarbol).ToList();
                    // The second OrderBy makes orden the main key; since LINQ ordering is stable,
                    // rows with equal orden stay in idarbol order.
                    data = data.OrderBy(s => s.orden).ToList();

                    //Filtro para usuario de secretaria
                    if (this.User.Identity.GetIdGrupo() > 4)
                    {
                        data = data.Where(x => x.idusuario == User.Identity.GetIdLogin()).ToList();
                    }
                    // No secretaria filter, or "0": groups 1 and 2 keep every secretaria, groups 3
                    // and up get their own.
                    if (idsecretaria == null || idsecretaria == "" || idsecretaria == "null" || idsecretaria == "0")
                    {
                        if (this.User.Identity.GetIdGrupo() >= 3)
                        {
                            int secretaria = User.Identity.GetIdSecretaria();
                            data = data.Where(x => x.idsecretaria == secretaria).ToList();
                        }
                    }
                    else
                    {
                        int secretaria = int.Parse(idsecretaria);
                        data = data.Where(x => x.idsecretaria == secretaria).ToList();
                    }
                    if (ppid != null && ppid != "" && ppid != "null" && ppid != "0")
                    {
                        int idpp = int.Parse(ppid);
                        data = data.Where(x => x.Ficha.idpp == idpp).ToList();

                    }
                    var recordsTotal = data.Count();

                    if (!string.IsNullOrEmpty(search) &&
                        !string.IsNullOrWhiteSpace(search))
                    {
                        // Filtrar el resultado 
                        data = data.Where(p => p.Ficha.nombindi.ToString().ToLower().Contains(search.ToLower()) || p.Ficha.CatNivObjetiv.descripcion.ToString().ToLower().Contains(search.ToLower())).OrderBy(s => s.iddireccion).ToList();
                    }

                    //Ordenar la información de la forma en que lo solicitan en los link, ya sea de A-Z o de Z-A
                    data = SortTableData(order, orderDir, data);

                    //Se cuenta la cantidad de todos los datos por si se tuviera una búsqueda
                    var recordsFilteredTotal = data.Count;


                    //Aqui se aplica el query a todos los elementos para realizar la búsqueda (al número de registros a devolver)
                    data = data.Skip(startRec).Take(pageSize).ToList();

                    // As in GetTableData the projection runs only at serialization; col20 and
                    // col21 take the last current-month row in the collection's own order, with no
                    // OrderBy.
                    var result_f = data.Select(p => new
                    {
                        col1 = p.idcalendario,
                        col2 = p.Ficha.CatDirecciones.abrev,
                        col3 = p.Ficha.CatNivObjetiv.descripcion,
                        col4 = p.orden,
                        col5 = p.Ficha.nombindi,
                        col6 = p.Ficha.unidadmedidavalor,
                        col7 = p.Ficha.metavalor,
                        col8 = EncryptString(getkey(), p.idcalendario.ToString()),
                        col9 = EncryptString(getkey(), p.idficha.ToString()),
                        col10 = p.idestatus,
                        col11 = p.Ficha.idestatus,
                        col12 = p.DetalleCalendario.Where(g => g.avancemesrep != null).OrderBy(c => c.iddetcalen).LastOrDefault().av1r,
                        col13 = p.DetalleCalendario.Where(g => g.avancemesrep != null).OrderBy(c => c.iddetcalen).LastOrDefault().av2p,
                        col14 = p.DetalleCalendario.Where(g => g.avancemesrep != null).OrderBy(c => c.iddetcalen).LastOrDefault().avancemesrep,
                        Avanceanio = p.DetalleCalendario.Where(g => g.avanceanio != null).OrderBy(c => c.iddetcalen).LastOrDefault().avanceanio,
                        col15 = p.porcentaje,
                        col16 = p.cambio,
                        col17 = p.idarbol,
                        col18 = p.Ficha.idcategoria,
                        col19 = p.folio,
                        col20 = p.DetalleCalendario.Where(g => g.nomes == DateTime.Now.Month.ToString().PadLeft(2, '0')).LastOrDefault().avance,
                        col21 = p.DetalleCalendario.Where(g => g.nomes == DateTime.Now.Month.ToString().PadLeft(2, '0')).LastOrDefault().capturado,
                        mes = DateTime.Now.Month,
                        col22 = p.Ficha.contador,
                        col23 = p.Ficha.idmetcal
                    });


                    result = new JsonResult()
                    {
                        Data = new
                        {
                            draw = Convert.ToInt32(draw),
                            recordsTotal = recordsTotal,
                            recordsFiltered = recordsFilteredTotal,
                            data = result_f
                        },
                        JsonRequestBehavior = JsonRequestBehavior.AllowGet

                    };
                }
                catch (Exception ex)
                {
                    bitacora.fecha = DateTime.Now;
                    bitacora.idacceso = 1;
                    bitacora.sentencia = ex.Message;
                    bitacora.componente = "GetTableDataPp";
                    db.Bitacora.Add(bitacora);
                    db.SaveChanges();
                }
                return result;
            }

        /// <summary>
        /// Fills the same direction list as Lista, for this action's view.
        /// </summary>
        public ActionResult Solicitudes()
        {
            var SecId = User.Identity.GetIdSecretaria();
            ViewBag.idDireccion = new SelectList(db.CatDirecciones.Where(x => x.estatus == true && x.idsecretaria == SecId).OrderBy(s => s.descripcion), "idDireccion", "descripcion");
            return View();
        }

        /// <summary>
        /// DataTables feed of pending comments: TbComentario rows with contestado unset whose
        /// calendar is active. Each row carries tokens for the calendar and the comment, the latter
        /// taken by ValidaComentario and RechazaComentario, plus the indicator name, the comment
        /// text and its date as text.
        /// </summary>
        [HttpPost]
        public ActionResult GetTablaSolicitudes()
        {
            JsonResult result = new JsonResult();
            try
            {
                string search = Request.Form.GetValues("search[value]")[0];
                string draw = Request.Form.GetValues("draw")[0];
                string order = Request.Form.GetValues("order[0][column]")[0];
                string orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);


                var data = db.TbComentario.Include(x => x.Calendario).Where(x => x.Calendario.activo == true && x.contestado == null).ToList();

                var recordsTotal = data.Count();

                if (!string.IsNullOrEmpty(search) &&
                    !string.IsNullOrWhiteSpace(search))
                {
                    // Filtrar el resultado 
                    data = data.Where(p => p.Calendario.Ficha.nombindi.ToString().ToLower().Contains(search.ToLower())).OrderBy(s => s.Calendario.iddireccion).ToList();
                }

                //Ordenar la información de la forma en que lo solicitan en los link, ya sea de A-Z o de Z-A
                data = SortTableData(order, orderDir, data);

                //Se cuenta la cantidad de todos los datos por si se tuviera una búsqueda
                var recordsFilteredTotal = data.Count;


                //Aqui se aplica el query a todos los elementos para realizar la búsqueda (al número de registros a devolver)
                data = data.Skip(startRec).Take(pageSize).ToList();

                // col6 keeps the first ten characters of the culture-formatted fecha, the date
                // part under a format such as dd/MM/yyyy.
                var result_f = data.Select(p => new
                {
                    col1 = p.idcalendario,
                    col2 = EncryptString(getkey(), p.idcalendario.ToString()),
                    col3 = EncryptString(getkey(), p.idcomentario.ToString()),
                    col4 = p.Calendario.Ficha.nombindi,
                    col5 = p.comentario,
                    col6 = p.fecha.ToString().Substring(0,10)
                });


                result = new JsonResult()
                {
                    Data = new
                    {
                        draw = Convert.ToInt32(draw),
                        recordsTotal = recordsTotal,
                        recordsFiltered = recordsFilteredTotal,
                        data = result_f
                    },
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet

                };
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "GetTablaSolicitudes";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return result;
        }

        /// <summary>
        /// Accepts a pending comment: marks it contestado, which removes it from
        /// GetTablaSolicitudes, sets its calendar's cambio flag so Send refuses further comments
        /// until UpdateDetalleCalendario2 or RechazaComentario clears it, and logs the comment id
        /// with the caller's login.
        /// </summary>
        [HttpPost]
        public JsonResult ValidaComentario(string Codigo)
        {
            string result = "";
            try
            {
                Codigo = Codigo.Replace(' ', '+');
                string DesEncodedText = DecryptString(getkey(), Codigo);//Desencriptar
                int idx = int.Parse(DesEncodedText);
                TbComentario tbc = db.TbComentario.Find(idx);
                tbc.contestado = true;
                db.Entry(tbc).State = EntityState.Modified;
                db.SaveChanges();

                Calendario cal = db.Calendario.Find(tbc.idcalendario);
                cal.cambio = true;
                db.Entry(cal).State = EntityState.Modified;
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id comentario:" + idx.ToString();
                bitacora.componente = "ValidaComentario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                result = "1";
            }
            catch (Exception ex)
            {
                result = "0";

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "ValidaComentario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Rejects a pending comment: marks it contestado like ValidaComentario but sets the
        /// calendar's cambio to false, so Send keeps accepting comments for it.
        /// </summary>
        [HttpPost]
        public JsonResult RechazaComentario(string Codigo)
        {
            string result = "";
            try
            {
                Codigo = Codigo.Replace(' ', '+');
                string DesEncodedText = DecryptString(getkey(), Codigo);//Desencriptar
                int idx = int.Parse(DesEncodedText);
                TbComentario tbc = db.TbComentario.Find(idx);
                tbc.contestado = true;
                db.Entry(tbc).State = EntityState.Modified;
                db.SaveChanges();

                Calendario cal = db.Calendario.Find(tbc.idcalendario);
                cal.cambio = false;
                db.Entry(cal).State = EntityState.Modified;
                db.SaveChanges();

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = User.Identity.GetIdLogin();
                bitacora.sentencia = "id comentario:" + idx.ToString();
                bitacora.componente = "RechazaComentario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                result = "1";
            }
            catch (Exception ex)
            {
                result = "0";

                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "RechazaComentario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sort for the comments grid: every column, "0" included, orders by idcalendario,
        /// ascending unless orderDir is "desc" in any case; stable ordering keeps the earlier order
        /// among comments of the same calendar.
        /// </summary>
        private List<TbComentario> SortTableData(string order, string orderDir, List<TbComentario> data)
        {
            List<TbComentario> lst = new List<TbComentario>();
            try
            {
                switch (order)
                {
                    case "0":
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(d => d.idcalendario).ToList()
                                : data.OrderBy(d => d.idcalendario).ToList();
                            break;
                        }
                    default:
                        {
                            lst =
                                orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase)
                                ? data.OrderByDescending(p => p.idcalendario).ToList()
                                : data.OrderBy(p => p.idcalendario).ToList();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "SortGetTablaSolicitudes";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            //Regresa la lista a la función de la tabla, ya con los datos ordenador por las columnas de A-Z o Z-A
            return lst;
        }
    }
}
