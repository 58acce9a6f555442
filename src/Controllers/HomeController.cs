/*
 * Serves the indicator dashboard through three groups of actions. JSON actions sort active
 * calendars into traffic-light buckets for charts and summary tables. Other actions turn record
 * ids into encrypted, signed tokens and read them back, and two actions render an indicator sheet
 * into a downloadable PDF. The chart and table actions all read a calendar's last reported monthly
 * advance and use the same cut-offs: 50 or less is at risk, above 50 and below 80 is in progress,
 * and 80 or more is acceptable. EncryptString makes the tokens sent to the browser; ValidaFicha,
 * Pdf and PdfPmd turn them back with DecryptString, and both sides use the key returned by getkey.
 * The chart actions write failures to the Bitacora table through the shared context and then
 * return a null JSON body.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Indicadores.Models;
using Indicadores.Models.Api;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;
using Indicadores.Models.Indicador;
using Indicadores.Models.Tablas;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Net.Mail;
using System.Net.Mime;
using Indicadores.Models.PDM;
using Indicadores.Models.SistemaPostgreSql;
using Indicadores.Models.Sistema;

namespace Indicadores.Controllers
{
    /// <summary>
    /// All actions share one database context and one log-entry object held in fields. MVC's
    /// default controller factory builds a new controller for each request, so these fields live
    /// for a single request.
    /// </summary>
    public class HomeController : Controller
    {
        /// <summary>
        /// Every query in the class and every log write go through this one context. getkey calls
        /// Find, and after the first lookup in a request Find answers from this context's tracked
        /// entities without another query.
        /// </summary>
        private readonly ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// One log entry object is reused by every catch block. Each action has a single catch, so
        /// the entry is added to the context at most once per request.
        /// </summary>
        private Bitacora bitacora = new Bitacora();

        [Models.Sistema.Autorizacion]
        public ActionResult Index()
        {
            return View();
        }
        /// <summary>
        /// Turns a category id into an opaque token for the browser. Json is called without
        /// JsonRequestBehavior.AllowGet, so MVC rejects GET requests here and the action answers
        /// POST only.
        /// </summary>
        [System.Web.Mvc.Authorize]
        public JsonResult Encript(string idcategoria)
        {
            // The reply object is created before the try, so the same object goes back on success
            // and on failure.
            Encrip me = new Encrip();
            try
            {
                // EncryptString draws a fresh IV on every call, so the same id gives a different
                // token each time. Code that reads tokens must decrypt them and must not compare
                // token strings.
                me.Var1 = EncryptString(getkey(), idcategoria);
                return Json(me);
            }catch(Exception ex)
            {
            }
            // Reached only when getkey or EncryptString throws, for example when no key row exists
            // or the key has a length AES refuses. The reply then carries an Encrip whose Var1 was
            // never set.
            return Json(me);
        }
        /// <summary>
        /// Works like Encript but encrypts two ids in one call. Both tokens use the same key and
        /// separate IVs, so each can be decrypted on its own.
        /// </summary>
        [System.Web.Mvc.Authorize]
        public JsonResult EncriptArbol(string idcategoria, string idarbol)
        {
            Encrip me = new Encrip();
            try
            {
                me.Var1 = EncryptString(getkey(), idcategoria);
                // The second getkey call is answered from the context's tracked entity, so it runs
                // no second query.
                me.Var2 = EncryptString(getkey(), idarbol);
                return Json(me);
            }catch(Exception ex)
            {
            }
            return Json(me);
        }
        /// <summary>
        /// Builds one bar per month for a single calendar. The argument is compared with
        /// idcalendario, so callers must pass a calendar id.
        /// </summary>
        [Models.Sistema.Autorizacion]
        public JsonResult BarChart(int iddetcalen)
        {
            try
            {
                // The whole month list for the calendar is loaded into memory before any ordering
                // or parsing.
                var detcalen = db.DetalleCalendario.Where(x => x.idcalendario == iddetcalen).ToList();
                // Bars follow the order of the detail ids, so months appear in the order their
                // rows were numbered, not by month name.
                var meses = detcalen.OrderBy(x => x.iddetcalen);
                List<Barchart> bar = new List<Barchart>();
                string colors = "";
                double aux = 0;
                foreach (var item in meses)
                {
                    aux = Convert.ToDouble(string.IsNullOrEmpty(item.avance) ? "0" : item.avance);
                    // The cut-offs match the pie charts and tables. For example, 50 gives red, 65
                    // gives the yellow shade, and 80 gives green.
                    if(aux <= 50)
                    {
                        colors = "#C14545";
                    }else if(aux > 50 && aux < 80)
                    {
                        colors = "#F0CA6D";
                    }else if(aux >= 80)
                    {
                        colors = "#6DB193";
                    }
                    // Valor holds the number used for bar height, and Val holds the same number as
                    // text, for labels.
                    bar.Add(new Barchart
                    {
                        Mes = item.descmes,
                        Valor = aux,
                        Color = colors,
                        Val = aux.ToString()
                    });
                }
                // Returned without AllowGet, so only non-GET requests receive the bars.
                return Json(bar);
            }
            catch (Exception ex)
            {
                // Logging happens in the catch. If SaveChanges fails here too, that second
                // exception leaves the action instead of the null reply.
                bitacora.fecha = DateTime.Now;
                // The access id is fixed at 1 for every entry written from this controller. The
                // message and the component name are the only details that tell the entries apart.
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "BarChart";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            // A null body tells the client that the chart could not be built. The reason exists
            // only in the log row.
            return Json(null);
        }
        /// <summary>
        /// Counts active calendars of category 3 into four pie slices, narrowed by caller,
        /// secretariat and direction.
        /// </summary>
        public JsonResult GetPieChartDataPoa(string iddireccion, string idsecretaria)
        {
            try
            {
                // Group 6 gets a single placeholder slice before any data is read, so it never
                // reaches the queries below.
                if (User.Identity.GetIdGrupo() == 6)
                {
                    object[] datosVacio = new object[]{
                    new {Key = "Por definir", Valor = 0, Color= "White"}
                };
                    // The placeholder keeps the same Key/Valor/Color shape as the real slices, so
                    // the client can draw it without a special case.
                    return Json(datosVacio);
                }
                // Only active calendars whose ficha has category 3 are counted. The list is loaded
                // into memory here, and every later filter runs in memory.
                var calendario = db.Calendario.Include(x => x.Ficha).Where(x => x.activo == true && x.Ficha.idcategoria == 3).ToList();
                // Callers whose group id is above 2 see only calendars whose idusuario equals
                // their login id. Groups 1 and 2 see all of them.
                if (User.Identity.GetIdGrupo() > 2)
                {
                    calendario = calendario.Where(x => x.idusuario == User.Identity.GetIdLogin()).ToList();
                }
                // One variable serves both filters; the secretariat value is overwritten by the
                // direction value when both are given.
                int id = 0;

                // An empty secretariat means all secretariats.
                if (!String.IsNullOrEmpty(idsecretaria))
                {
                    // A numeric string of "0" also means all secretariats. A non-numeric value
                    // such as "-1" or "abc" fails IsNumeric and is ignored without error.
                    if (IsNumeric(idsecretaria) && idsecretaria != "0")
                    {
                        id = Int32.Parse(idsecretaria);
                        calendario = calendario.Where(x => x.idsecretaria == id).ToList();
                    }
                    
                }
                // The direction value goes through no IsNumeric check. Text that Int32.Parse
                // rejects throws, is logged under this component, and turns the reply into null.
                if(!String.IsNullOrEmpty(iddireccion) && iddireccion != "0")
                {
                    id = Int32.Parse(iddireccion);
                    calendario = calendario.Where(x => x.iddireccion == id).ToList();
                }
                decimal aux = 0;
                int rojo = 0;
                int amarillo = 0;
                int verde = 0;
                int noprog = 0;
                // Each calendar adds exactly one count unless its value is negative.
                foreach (var item in calendario)
                {
                    // Takes the last detail with a non-null reported advance, in the order the
                    // navigation collection yields its rows. An empty string there counts as not
                    // programmed, the same as having no report at all.
                    var avance = (item.DetalleCalendario.Where(x => x.avancemesrep != null)).LastOrDefault()?.avancemesrep;
                    if (string.IsNullOrEmpty(avance))
                    {
                        noprog++;
                    }
                    else
                    {
                        // decimal.Parse uses the current culture. A text that is not a plain
                        // number, such as "Infinity", throws, and the whole chart becomes a logged
                        // null.
                        aux = decimal.Parse(avance);
                        // For example, "72.5" is above 50 and below 80, so it counts as in
                        // progress. A negative value matches no branch and is left out of all four
                        // counts, so the slices can add up to fewer than the number of calendars.
                        if (aux >= 0 && aux <= 50)
                        {
                            rojo++;
                        }
                        else if (aux > 50 && aux < 80)
                        {
                            amarillo++;
                        }
                        else if (aux >= 80)
                        {
                            verde++;
                        }
                    }

                }
                // The slice order and the Key texts reach the client unchanged; the last Key
                // contains a <br> tag used as a line break in the label.
                object[] datos = new object[]{
                    new { Key = "En riesgo", Valor = rojo, Color="Red" },
                    new { Key = "En progreso", Valor = amarillo, Color="Yellow"},
                    new { Key = "Aceptable", Valor = verde, Color="Verde"},
                    new { Key = "No se Programa <br>ejecución", Valor = noprog, Color="Gris"}
                };
                // Returned without AllowGet, so GET requests are refused.
                return Json(datos);
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "GetPieChartDataPoa";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(null);
        }
        /// <summary>
        /// Works like the POA pie above, but counts category 2 calendars and narrows by budget
        /// program instead of by direction.
        /// </summary>
        public JsonResult GetPieChartDataPp(string iddireccion, string idsecretaria)
        {
            try
            {
                // Group 6 again gets the placeholder slice before any query runs.
                if (User.Identity.GetIdGrupo() == 6)
                {
                    object[] datosVacio = new object[]{
                    new {Key = "Por definir", Valor = 0, Color= "White"}
                };
                    return Json(datosVacio);
                }
                // Only active calendars whose ficha has category 2 are counted.
                var calendario = db.Calendario.Include(x => x.Ficha).Where(x => x.activo == true && x.Ficha.idcategoria == 2).ToList();
                if (User.Identity.GetIdGrupo() > 2)
                {
                    calendario = calendario.Where(x => x.idusuario == User.Identity.GetIdLogin()).ToList();
                }
                // This variable first holds the secretariat id, then the program id.
                int idpp = 0;
                if (!String.IsNullOrEmpty(idsecretaria))
                {
                    // The rules match the POA pie: "0" or a non-numeric value leaves the
                    // secretariat filter off.
                    if (IsNumeric(idsecretaria) && idsecretaria != "0")
                    {
                        idpp = Int32.Parse(idsecretaria);
                        calendario = calendario.Where(x => x.idsecretaria == idpp).ToList();
                    }
                }
                // The argument is named iddireccion, but its value is matched against the ficha's
                // budget program id, Ficha.idpp.
                if (!String.IsNullOrEmpty(iddireccion) && iddireccion != "0")
                {
                    idpp = Int32.Parse(iddireccion);
                    calendario = calendario.Where(x => x.Ficha.idpp == idpp).ToList();
                }
                double aux = 0;
                int rojo = 0;
                int amarillo = 0;
                int verde = 0;
                int noprog = 0;
                foreach (var item in calendario)
                {
                    // Same rule as the POA pie: the last non-null reported advance, with empty
                    // text counted as not programmed.
                    var avance = (item.DetalleCalendario.Where(x => x.avancemesrep != null)).LastOrDefault()?.avancemesrep;
                    if (string.IsNullOrEmpty(avance))
                    {
                        noprog++;
                    }
                    else
                    {
                        // This variant parses with double rather than decimal, under the current
                        // culture. Text that fails to parse throws and is logged under
                        // GetPieChartDataPp.
                        aux = double.Parse(avance);
                        // The same cut-offs as above. For example, 50 counts as at risk, 50.5 as
                        // in progress and 80 as acceptable.
                        if (aux >= 0 && aux <= 50)
                        {
                            rojo++;
                        }
                        else if (aux > 50 && aux < 80)
                        {
                            amarillo++;
                        }
                        else if (aux >= 80)
                        {
                            verde++;
                        }
                    }
                   
                }
                // The slice layout is identical to the POA pie, so one client routine can draw
                // either chart.
                object[] datos = new object[]{
                    new { Key = "En riesgo", Valor = rojo, Color="Red" },
                    new { Key = "En progreso", Valor = amarillo, Color="Yellow"},
                    new { Key = "Aceptable", Valor = verde, Color="Verde"},
                    new { Key = "No se Programa <br>ejecución", Valor = noprog, Color="Gris"}
                };
                return Json(datos);
            }
            catch (Exception ex)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = ex.Message;
                bitacora.componente = "GetPieChartDataPp";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return Json(null);
        }
        /// <summary>
        /// Builds one table row per budget program plus a final total row, counting calendars
        /// linked to a tree. Unlike the pie actions, it has no try/catch, so parse failures or null
        /// program ids reach MVC's own error handling.
        /// </summary>
        public JsonResult GetTablePp(string idsecretaria, string iddireccion)
        {
            // idarbol greater than 0 picks calendars linked to a tree, the complement of
            // GetTablePoa's idarbol equal to 0. The list is ordered by the direction's orden,
            // which also sets the order of the program rows.
            var calendario = db.Calendario.Include(x => x.Ficha.CatDirecciones).Where(x => x.activo == true && x.idarbol > 0).OrderBy(x => x.Ficha.CatDirecciones.orden).ToList();
            // Callers whose group id is above 2 are limited to their own calendars, the same as in
            // the pie actions.
            if (User.Identity.GetIdGrupo() > 2)
            {
                calendario = calendario.Where(x => x.idusuario == User.Identity.GetIdLogin()).ToList();
            }
            // Group 6 passes the ownership filter first, because 6 is above 2. It then keeps only
            // its calendars with direction 0 and secretariat 0, and that raw list is returned in
            // place of the table rows.
            if (User.Identity.GetIdGrupo() == 6)
            {
                calendario = calendario.Where(x => x.iddireccion == 0 && x.idsecretaria == 0).ToList();
                return Json(calendario);
            }
            // An empty secretariat leaves all secretariats in.
            if (string.IsNullOrEmpty(idsecretaria))
                idsecretaria = null;
            else
            {
                // int.Parse throws on a non-numeric secretariat. There is no numeric guard here,
                // unlike the pie actions.
                var id_secretaria = int.Parse(idsecretaria);
                calendario = calendario.Where(x => x.idsecretaria == id_secretaria).ToList();
            }
            // Projects each calendar to its program id and program description, which is the key
            // for the rows.
            var lista = from x in calendario
                        select new
                        {
                            idpp = x.Ficha.idpp,
                            descripcion = x.Ficha.CatProgPres.descripcion
                        };

            // Anonymous types compare by the values of all their properties, so calendars that
            // share a program id and description collapse into one row.
            lista = lista.Distinct();
            int total_fc = 0; int total_fa = 0; int total_fp = 0; int total_fna = 0;
            int total = 0;

            List<Tablita> datos = new List<Tablita>();
            // Each program row rescans the filtered calendar list for that program's calendars.
            foreach (var item in lista)
            {
                decimal aux = 0;
                int fa = 0, fp = 0, fc = 0, fna = 0;
                var detcalen = calendario.Where(x => x.Ficha.idpp == item.idpp).ToList();
                foreach (var item2 in detcalen)
                {
                    // The advance is picked the same way as in the pie charts, so table counts and
                    // pie counts agree for the same filters.
                    var avance = (item2.DetalleCalendario.Where(x => x.avancemesrep != null)).LastOrDefault()?.avancemesrep;
                    if (string.IsNullOrEmpty(avance))
                    {
                        fna++;
                        total_fna++;
                    }
                    else
                    {
                        // Parsed as decimal under the current culture. Text that fails to parse
                        // throws out of the action.
                        aux = decimal.Parse(avance);
                        // The Riesgo column counts values from 0 to 50, Progreso counts values
                        // above 50 and below 80, and Aceptable counts 80 or more. A negative value
                        // adds to no column, so it also adds nothing to Total.
                        if (aux >= 0 && aux <= 50)
                        {
                            fa++;
                            total_fa++;
                        }
                        else if (aux > 50 && aux < 80)
                        {
                            fp++;
                            total_fp++;
                        }
                        else if (aux >= 80)
                        {
                            fc++;
                            total_fc++;
                        }
                    }
                    
                }
                // Builds the grand total from each row's count sum, so the total row's Total
                // equals the sum of the per-row totals.
                total += fp + fna + fa + fc; //fila total Horizontal
                // The Tablita field called iddireccion carries the program id here. idpp.Value
                // throws if a calendar's ficha has no program.
                datos.Add(new Tablita
                {
                    iddireccion = item.idpp.Value,
                    Aceptable = fc,
                    Riesgo = fa,
                    Progreso = fp,
                    Na = fna,
                    Direccion = item.descripcion,
                    Total = fp + fna + fa + fc
                });
            }
            // The closing row uses id 0 and the label "Total". Its bucket counts are running sums
            // across all program rows.
            datos.Add(new Tablita
            {
                iddireccion = 0,
                Aceptable = total_fc,
                Riesgo = total_fa,
                Progreso = total_fp,
                Na = total_fna,
                Direccion = "Total",
                Total = total
            });
            // Returned without AllowGet, so only non-GET requests get the table.
            return Json(datos);
        }
        /// <summary>
        /// Builds one table row per direction plus a total row, counting calendars not linked to a
        /// tree (idarbol equal to 0). It follows the same bucket rules as GetTablePp and also has
        /// no try/catch.
        /// </summary>
        public JsonResult GetTablePoa(string idsecretaria)
        {
            // Calendars are sorted by the direction's orden before grouping, so direction rows
            // come out in that order.
            var calendario = db.Calendario.Include(x => x.Ficha.CatProgPres).Where(x => x.activo == true && x.idarbol == 0).OrderBy(x => x.Ficha.CatDirecciones.orden).ToList();
            if (User.Identity.GetIdGrupo() > 2)
            {
                calendario = calendario.Where(x => x.idusuario == User.Identity.GetIdLogin()).ToList();
            }
            // Group 6 keeps only its calendars whose ficha has program 0 and secretariat 0, and
            // gets that list back instead of table rows.
            if (User.Identity.GetIdGrupo() == 6)
            {
                calendario = calendario.Where(x => x.Ficha.idpp == 0 && x.idsecretaria == 0).ToList();
                return Json(calendario);
            }
            if (string.IsNullOrEmpty(idsecretaria))
                idsecretaria = null;
            else
            {
                // A non-numeric secretariat makes int.Parse throw out of the action.
                var id_secretaria = int.Parse(idsecretaria);
                calendario = calendario.Where(x => x.idsecretaria == id_secretaria).ToList();
            }
            // Rows are keyed on the calendar's iddireccion and labelled with the ficha's direction
            // description.
            var lista = from x in calendario
                        select new
                        {
                            iddireccion = x.iddireccion,
                            descripcion = x.Ficha.CatDirecciones.descripcion
                        };

            lista = lista.Distinct();
            int total_fc = 0; int total_fa = 0; int total_fp = 0; int total_fna = 0;
            int total = 0;

            List<Tablita> datos = new List<Tablita>();
            foreach (var item in lista)
            {
                decimal aux = 0;
                int fa = 0, fp = 0, fc = 0, fna = 0;
                // Counting matches on the ficha's iddireccion, not the calendar's. A calendar is
                // counted in its own row only when the two ids are equal.
                var detcalen = calendario.Where(x => x.Ficha.iddireccion == item.iddireccion).ToList();
                foreach (var item2 in detcalen)
                {
                    var avance = (item2.DetalleCalendario.Where(x => x.avancemesrep != null)).LastOrDefault()?.avancemesrep;
                    if (string.IsNullOrEmpty(avance))
                    {
                        fna++;
                        total_fna++;
                    }
                    else
                    {
                        // decimal has no infinity and decimal.Parse throws on this text. Storing
                        // it as 0 instead puts such a calendar in the at-risk column.
                        if (avance == "Infinity")
                        {
                            avance = "0";
                        }
                        aux = decimal.Parse(avance);
                        // Example: "Infinity" becomes 0 and lands in Riesgo, while "81" lands in
                        // Aceptable.
                        if (aux >= 0 && aux <= 50)
                        {
                            fa++;
                            total_fa++;
                        }
                        else if (aux > 50 && aux < 80)
                        {
                            fp++;
                            total_fp++;
                        }
                        else if (aux >= 80)
                        {
                            fc++;
                            total_fc++;
                        }

                    }

                }
                total += fp + fna + fa + fc; //fila total Horizontal
                // iddireccion.Value throws if a calendar has no direction id.
                datos.Add(new Tablita
                {
                    iddireccion = item.iddireccion.Value,
                    Aceptable = fc,
                    Riesgo = fa,
                    Progreso = fp,
                    Na = fna,
                    Direccion = item.descripcion,
                    Total = fp + fna + fa + fc
                });
            }
            // The total row has id 0 and the label "Total", as in GetTablePp.
            datos.Add(new Tablita
            {
                iddireccion = 0,
                Aceptable = total_fc,
                Riesgo = total_fa,
                Progreso = total_fp,
                Na = total_fna,
                Direccion = "Total",
                Total = total
            });
            return Json(datos);
        }
        /// <summary>
        /// Encrypts a string with AES and returns Base64 of the signed token. The token holds the
        /// IV, then the ciphertext, then whatever IdToken.Sign adds. Its output is
        /// non-deterministic because each call uses a new IV.
        /// </summary>
        public static string EncryptString(string key, string plainText)
        {
            byte[] iv;
            byte[] array;
            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16, 24 or 32 byte keys, and the key is the UTF-8 encoding of
                // the stored text. A character outside ASCII takes more than one byte, so the
                // stored parameter must encode to one of those lengths or this assignment throws.
                aes.Key = Encoding.UTF8.GetBytes(key);
                // A new random IV for each token; it goes in front of the ciphertext.
                iv = aes.IV;
                // Aes.Create defaults to CBC mode with PKCS7 padding, and DecryptString relies on
                // the same defaults.
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // StreamWriter writes UTF-8, which is the encoding the StreamReader in
                        // DecryptString expects when it reads the text back.
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }
                        // Read only after the writer has closed. Closing it flushes the
                        // CryptoStream, which writes the final padded block; reading earlier would
                        // drop the last block. Example: "123" pads to one 16-byte block.
                        array = memoryStream.ToArray();
                    }
                }
                // Signing covers the IV together with the ciphertext, so changing either one makes
                // the later check fail.
                array = IdToken.Sign(aes.Key, iv.Concat(array).ToArray());
            }
            // Base64 output can contain '+', '/' and '='. A '+' placed in a query string comes
            // back as a space, which is why the readers turn spaces into '+' before decoding.
            return Convert.ToBase64String(array);
        }
        /// <summary>
        /// Reports, for a tree token and a field id, whether the linked calendar exists and has a
        /// reported advance. val1 is "1" for created with a report, "" for created without one, and
        /// "0" for not created or any failure. val2 carries a token for the calendar id when one
        /// exists.
        /// </summary>
        public JsonResult ValidaFicha(string idarbol,string idcampo)
        {
            ValidaFicha me = new ValidaFicha();
            try
            {
                // Reverses the query-string decoding that turned Base64 '+' into spaces.
                idarbol = idarbol.Replace(' ', '+');
                // A token that fails decoding, fails signature checking or holds a non-integer
                // throws here, and the catch turns that into the "0" reply.
                int arbolid = Int32.Parse(DecryptString(getkey(), idarbol));
                // Objectives are matched on both the tree id and the field id, which is compared
                // as a string.
                var objetivos = db.ArbolObjetivo.Where(x => x.idarbol == arbolid && x.idcampo == idcampo).ToList();
                // Objectives take priority; activities are looked up only when no objective
                // matches.
                if (objetivos.Count() > 0)
                {
                    // When several objectives match, the last one in the list decides.
                    if (objetivos.LastOrDefault().creado == true)
                    {
                        // Uses the same rule as the dashboards: the last detail with a non-null
                        // reported advance. Empty text counts as not reported.
                        var det = objetivos.LastOrDefault().Calendario.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;
                        if (!string.IsNullOrEmpty(det))
                        {
                            me.val1 = "1";
                            // The calendar id is re-encrypted, so the browser gets a new token for
                            // it.
                            me.val2 = EncryptString(getkey(), objetivos.LastOrDefault().idcalendario.ToString());
                        }
                        else
                        {
                            me.val1 = "";
                            me.val2 = EncryptString(getkey(), objetivos.LastOrDefault().idcalendario.ToString());
                        }
                    }
                    else
                    {
                        me.val1 = "0";
                        me.val2 = "";
                    }
                    // AllowGet is set here, so this action answers GET requests, unlike the chart
                    // actions.
                    return Json(me, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    // The activity fallback loads its calendar with Include before reading the
                    // details.
                    var actividades = db.DetActividad.Include(x => x.Calendario).Where(x => x.idarbol == arbolid && x.idcampo == idcampo).ToList();
                    // With no matching activity, LastOrDefault returns null and this line throws.
                    // The catch then gives the "0" reply, the same as for a record that is not
                    // created.
                    if (actividades.LastOrDefault().creado == true)
                    {
                        var det = actividades.LastOrDefault().Calendario.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;
                        if (!string.IsNullOrEmpty(det))
                        {
                            me.val1 = "1";
                            me.val2 = EncryptString(getkey(), actividades.LastOrDefault().idcalendario.ToString());
                        }
                        else
                        {
                            me.val1 = "";
                            me.val2 = EncryptString(getkey(), actividades.LastOrDefault().idcalendario.ToString());
                        }
                    }
                    else
                    {
                        me.val1 = "0";
                        me.val2 = "";
                    }
                    return Json(me, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception e) { }
            // Any swallowed failure ends here with val1 "0" and an empty val2.
            me.val1 = "0";
            me.val2 = "";
            return Json(me, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Reads the shared encryption key from the Parametros row whose key is 2. Every token made
        /// earlier stops decrypting if this value changes, and a missing row throws a
        /// NullReferenceException in the caller.
        /// </summary>
        public string getkey()
        {
            return db.Parametros.Find(2).descripcion;
        }

        /// <summary>
        /// Checks and decrypts a token made by EncryptString, returning the plain text. Signature
        /// checking comes before any decryption.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            // The IV is the first 16 bytes of the token, matching the AES block size.
            byte[] iv = new byte[16];
            // Throws FormatException on text that is not valid Base64, including Base64 whose '+'
            // signs were turned into spaces and not restored.
            byte[] buffer = System.Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                // The token is IV, ciphertext and an HMAC of both: a changed or forged token is refused
                // before anything is decrypted.
                IdToken.Check(aes.Key, buffer);
                // Copies the leading 16 bytes into the IV used for decryption.
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // Reads from byte 16 for Length minus 48 bytes, which skips the 16-byte IV and the
                // last 32 bytes. Example: an id "123" gives 16 + 16 + 32 = 64 bytes, so exactly
                // one 16-byte block is decrypted.
                using (MemoryStream memoryStream = new MemoryStream(buffer, 16, buffer.Length - 48))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            // Bad padding throws CryptographicException while the stream is read,
                            // so callers see an exception rather than a partial string.
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Renders the technical sheet of one ficha, whose id comes from an encrypted token, into a
        /// temporary PDF. It streams that PDF as ficha.pdf and deletes it. On any failure inside
        /// the try it closes, deletes the file and returns the Pdf view.
        /// </summary>
        public ActionResult Pdf(string codigo)
        {
            // Restores '+' characters that arrive as spaces in the query string.
            codigo = codigo.Replace(' ', '+');
            // A bad token throws here, before the try, so the cleanup below does not run and the
            // error goes to MVC.
            string decryptedText = DecryptString(getkey(), codigo);
            int code = Int32.Parse(decryptedText);
            Paragraph paragraph = new Paragraph(Chunk.Newline);
            // Letter page with margins of 10 points on the left, right and bottom and 30 points on
            // the top.
            Document doc = new Document(PageSize.Letter, 10, 10, 30, 10);
            // The ficha id plus a new GUID names the file, so concurrent downloads of the same
            // ficha never write to the same path.
            string pdfpath = Server.MapPath("~/Archivos/" + code + "-" + Guid.NewGuid() + ".pdf");
            // The file is created as soon as the writer is set up, so every path after this point
            // must close the writer and remove the file.
            PdfWriter writer = PdfWriter.GetInstance(doc,
            new FileStream(pdfpath, FileMode.Create));
            try
            {
                // The strategic objective and its axis are included for the axis lookup below. The
                // query filters on the ficha id, so the list is expected to hold at most one row,
                // and every later LastOrDefault reads that row.
                var ficha = db.Ficha.Include(x => x.CatObj_Estrat.CatEje).Where(x => x.idficha == code).ToList();
                doc.AddTitle("Ficha Técnica");
                doc.AddCreator("Laura Medina");
                // The document must be opened before any content is added; adding first throws.
                doc.Open();
                writer.PageEvent = new Footer();
                Font fontTitle = new Font(Font.HELVETICA, 9, Font.BOLD, BaseColor.Black);
                Font font = new Font(Font.HELVETICA, 8, Font.NORMAL, BaseColor.Black);
                Font fonttablita = new Font(Font.HELVETICA, 6, Font.NORMAL, BaseColor.Black);
                Font fonttablita2 = new Font(Font.HELVETICA, 7, Font.NORMAL, BaseColor.Black);
                Font fonttablita3 = new Font(Font.HELVETICA, 6, Font.NORMAL, BaseColor.Black);
                // A three-column header with the logo, the centred title lines and an empty cell
                // to balance the layout.
                PdfPTable table = new PdfPTable(3);
                string imagepath = Server.MapPath("~/Imagen/");
                string rutaLogo = imagepath + "Login2.png";

                // Image.GetInstance throws if the logo file is missing, and the catch then
                // discards the whole PDF.
                Image selloGoberacion = Image.GetInstance(rutaLogo);
                selloGoberacion.ScaleToFit(100, 80);
                selloGoberacion.Alignment = Image.ALIGN_LEFT;
                PdfPCell cellImagen = new PdfPCell(selloGoberacion);
                cellImagen.BorderWidth = 0;
                cellImagen.BorderWidthBottom = 0f;
                // A negative bottom padding pulls the logo closer to the row below.
                cellImagen.PaddingBottom = -20f;
                table.AddCell(cellImagen);
                Chunk chunkEquipoCalidad = new Chunk("Secretaría Ejecutiva", FontFactory.GetFont("Cambria", 10, Font.BOLD));
                Chunk chunkEquipoCalidad2 = new Chunk("Dirección de Planeación, Enlace y Proyectos Estratégicos ", FontFactory.GetFont("Cambria", 8, Font.NORMAL));
                Paragraph paraEquipoCalidad = new Paragraph();
                paraEquipoCalidad.Add(chunkEquipoCalidad);
                // The paragraph holding only Chunk.Newline splits the two title lines, and the
                // same object is reused below as a blank spacer.
                paraEquipoCalidad.Add(paragraph);
                paraEquipoCalidad.Add(chunkEquipoCalidad2);
                paraEquipoCalidad.Alignment = Element.ALIGN_CENTER;
                cellImagen = new PdfPCell(paraEquipoCalidad);
                cellImagen.BorderWidth = 0;
                cellImagen.VerticalAlignment = Element.ALIGN_CENTER;
                cellImagen.HorizontalAlignment = Element.ALIGN_CENTER;
                cellImagen.BorderWidthBottom = 0f;
                table.AddCell(cellImagen);

                cellImagen = new PdfPCell(new Phrase(" "));
                cellImagen.BorderWidth = 0;
                cellImagen.BorderWidthBottom = 0f;
                table.AddCell(cellImagen);
                doc.Add(table);
                doc.Add(paragraph);
                // The four widths are relative, so label columns get 20% of the width and value
                // columns 30%. A PdfPTable fills cells left to right and wraps after four columns,
                // so each row's colspans must add up to four.
                PdfPTable tabla = new PdfPTable(4);
                float[] medidaCeldas = new float[4] { 20f, 30f, 20f, 30f };
                tabla.SetWidths(medidaCeldas);

                // Title row spanning all four columns.
                PdfPCell celda = new PdfPCell(new Phrase("Ficha de indicadores", fontTitle));
                celda.Colspan = 4;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);

                // Each field follows the same pattern: a shaded label cell of span 1, then a value
                // cell of span 3, or span 1 when two fields share a row.
                celda = new PdfPCell(new Phrase("Categoría", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var categoria = "";
                // A missing category leaves the value cell empty.
                if(ficha.LastOrDefault().CatCategoria != null)
                {
                    categoria = ficha.LastOrDefault().CatCategoria.descripcion;
                }
                celda = new PdfPCell(new Phrase(categoria, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Secretaría", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var secretaria = "";
                // A ficha without a direction shows both the secretariat and the responsible unit
                // as empty. The secretariat is reached through the direction.
                if (ficha.LastOrDefault().CatDirecciones != null)
                {
                    secretaria = ficha.LastOrDefault().CatDirecciones.CatSecretarias.descripcion;
                }
                celda = new PdfPCell(new Phrase(secretaria, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Unidad Responsable", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var direccion = "";
                if (ficha.LastOrDefault().CatDirecciones != null)
                {
                    direccion = ficha.LastOrDefault().CatDirecciones.descripcion;
                }
                celda = new PdfPCell(new Phrase(direccion, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                // Axis and strategic objective share one row at 1+1+1+1. The objective value uses
                // the smallest font because its text can be long.
                celda = new PdfPCell(new Phrase("Eje estratégico", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var eje = "";
                if (ficha.LastOrDefault().CatObj_Estrat != null)
                {
                    eje = ficha.LastOrDefault().CatObj_Estrat.CatEje.descripcion;
                }
                celda = new PdfPCell(new Phrase(eje, font));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Objetivo estratégico", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                tabla.AddCell(celda);
                var obj_estrat = "";
                if (ficha.LastOrDefault().CatObj_Estrat != null)
                {
                    obj_estrat = ficha.LastOrDefault().CatObj_Estrat.descripcion;
                }
                celda = new PdfPCell(new Phrase(obj_estrat, fonttablita3));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Programa presupuestario", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var prog_pres = "";
                // The program name is read only when the ficha has a program id.
                if (ficha.LastOrDefault().idpp != null)
                {
                    prog_pres = ficha.LastOrDefault().CatProgPres.descripcion;
                }
                celda = new PdfPCell(new Phrase(prog_pres, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Nombre del Indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                // Values read straight from the ficha, such as this name, go in as they are with
                // no null handling.
                celda = new PdfPCell(new Phrase(ficha.LastOrDefault().nombindi, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Definición del indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                celda = new PdfPCell(new Phrase(ficha.LastOrDefault().descindicador, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Nivel de Objetivo", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var nivelobj = "";
                if (ficha.LastOrDefault().CatNivObjetiv != null)
                {
                    nivelobj = ficha.LastOrDefault().CatNivObjetiv.descripcion;
                }
                celda = new PdfPCell(new Phrase(nivelobj, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Objetivo / Resumen narrativo", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                celda = new PdfPCell(new Phrase(ficha.LastOrDefault().obj_resnarr, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Tipo de cálculo", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var metodocalculo = "";
                if (ficha.LastOrDefault().CatMetodoCal != null)
                {
                    metodocalculo = ficha.LastOrDefault().CatMetodoCal.descripcion;
                }
                celda = new PdfPCell(new Phrase(metodocalculo, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                // The two variables sit side by side in a nested two-column table, which then
                // fills the three value columns.
                PdfPTable tablainterna = new PdfPTable(2);
                float[] medidaCeldasinterna = new float[2] { 50f, 50f };
                tablainterna.SetWidths(medidaCeldasinterna);

                PdfPCell celdainterna = new PdfPCell(new Phrase(ficha.LastOrDefault().variable1, fonttablita));
                celdainterna.Colspan = 1;
        
                celdainterna.PaddingTop = 10f;
                celdainterna.PaddingLeft = 5f;
                celdainterna.PaddingRight = 5f;
                celdainterna.PaddingBottom = 10f;
                celdainterna.BorderWidthRight = 1;
                celdainterna.HorizontalAlignment = Element.ALIGN_LEFT;
                celdainterna.VerticalAlignment = Element.ALIGN_LEFT;
                tablainterna.AddCell(celdainterna);
                celdainterna = new PdfPCell(new Phrase(ficha.LastOrDefault().variable2, fonttablita));
                celdainterna.Colspan = 1;
                celdainterna.BorderWidthLeft = 1;
                celdainterna.PaddingTop = 10f;
                celdainterna.PaddingLeft = 5f;
                celdainterna.PaddingRight = 5f;
                celdainterna.PaddingBottom = 10f;
                celdainterna.HorizontalAlignment = Element.ALIGN_LEFT;
                celdainterna.VerticalAlignment = Element.ALIGN_LEFT;
                tablainterna.AddCell(celdainterna);

                celda = new PdfPCell(new Phrase("Variables", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                celda = new PdfPCell(tablainterna);
                celda.Colspan = 3;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                // Indicator type and dimension share one row, each as a label plus a value of span
                // 1.
                celda = new PdfPCell(new Phrase("Tipo de indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var tipoindi = "";
                if (ficha.LastOrDefault().CatTipoIndicador != null)
                {
                    tipoindi = ficha.LastOrDefault().CatTipoIndicador.descripcion;
                }
                celda = new PdfPCell(new Phrase(tipoindi, font));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Dimensión del indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                tabla.AddCell(celda);
                var dimensionindicador = "";
                if (ficha.LastOrDefault().CatDimension != null)
                {
                    dimensionindicador = ficha.LastOrDefault().CatDimension.descripcion;
                }
                celda = new PdfPCell(new Phrase(dimensionindicador, font));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Frecuencia de medición", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var frecumedi = "";
                if (ficha.LastOrDefault().CatFrecuenciaMed != null)
                {
                    frecumedi = ficha.LastOrDefault().CatFrecuenciaMed.descripcion;
                }
                celda = new PdfPCell(new Phrase(frecumedi, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                // decimal.Parse throws on a missing or non-numeric target, which discards the PDF.
                // "{0:n0}" rounds to a whole number with the culture's group separators, so "85.4"
                // with the percent flag set shows as "85%".
                decimal meta = decimal.Parse(ficha.LastOrDefault().metavalor);
                String metaTexto = String.Format("{0:n0}", meta);
                var esporcentaje = ficha.LastOrDefault().porcentaje;
                if (esporcentaje == true)
                {
                    metaTexto += "%";
                }
                // Target and unit of measure share one row of four single-span cells.
                celda = new PdfPCell(new Phrase("Meta", fontTitle));
                celda.Colspan = 1;
                celda.BorderWidth = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215); ;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase(metaTexto, font));
                celda.Colspan = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BorderWidth = 1;
                celda.BackgroundColor = BaseColor.White; ;
                tabla.AddCell(celda);
                

                celda = new PdfPCell(new Phrase("Unidad de medida", fontTitle));
                celda.Colspan = 1;
                celda.BorderWidth = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase(ficha.LastOrDefault().unidadmedidavalor, font));
                celda.Colspan = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.BackgroundColor = BaseColor.White; ;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BorderWidth = 1;
                tabla.AddCell(celda);

                #region TABLITA 2 //LINEA BASE
                // Baseline block: a header spanning two columns, then a Valor/Año header pair,
                // then the baseline value and its year.
                PdfPTable tabla2 = new PdfPTable(2);
                PdfPCell celda2 = new PdfPCell(new Phrase("Línea base", fontTitle));
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.Colspan = 2;
                celda2.BackgroundColor = new BaseColor(228, 220, 215);
                tabla2.AddCell(celda2);
                celda2 = new PdfPCell(new Phrase("Valor", fontTitle));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                celda2.BackgroundColor = new BaseColor(228, 220, 215);
                tabla2.AddCell(celda2);
                celda2 = new PdfPCell(new Phrase("Año", fontTitle));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                celda2.BackgroundColor = new BaseColor(228, 220, 215);
                tabla2.AddCell(celda2);
                celda2 = new PdfPCell(new Phrase(ficha.LastOrDefault().valorcant, font));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                tabla2.AddCell(celda2);
                var anio = ficha.LastOrDefault().anio;
                celda2 = new PdfPCell(new Phrase((anio).ToString(), font));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                tabla2.AddCell(celda2);
                #endregion
                #region TABLITA 3 //SENTIDO
                // Single-column block holding the indicator's direction.
                PdfPTable tabla3 = new PdfPTable(1);
                PdfPCell celda3 = new PdfPCell(new Phrase("Sentido del indicador", fontTitle));
                celda3.HorizontalAlignment = Element.ALIGN_CENTER;
                celda3.Colspan = 2;
                celda3.PaddingTop = 10f;
                celda3.PaddingBottom = 10f;
                celda3.BackgroundColor = new BaseColor(228, 220, 215);
                tabla3.AddCell(celda3);
                var sentido = "";
                if (ficha.LastOrDefault().CatSentidoInd != null)
                {
                    sentido = ficha.LastOrDefault().CatSentidoInd.descripcion;
                }
                celda3 = new PdfPCell(new Phrase(sentido, font));
                celda3.PaddingTop = 10f;
                celda3.PaddingBottom = 10f;
                celda3.HorizontalAlignment = Element.ALIGN_CENTER;
                tabla3.AddCell(celda3);
                #endregion
                #region TABLITA 4 //SEMAFORIZACION
                // The traffic-light block has three coloured headers, with the ficha's own text
                // for each band below them.
                PdfPTable tabla4 = new PdfPTable(3);
                PdfPCell celda4 = new PdfPCell(new Phrase("Semaforización", fontTitle));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.Colspan = 3;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                celda4.BackgroundColor = new BaseColor(228, 220, 215);
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase("Óptimo", font));
                celda4.BackgroundColor = new BaseColor(119, 221, 119);
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase("En progreso", font));
                celda4.BackgroundColor = new BaseColor(253, 253, 150);
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase("En riesgo", font));
                celda4.BackgroundColor = new BaseColor(255, 105, 97);
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                tabla4.AddCell(celda4);
                // The green, yellow and red band texts come from the ficha as stored, in the same
                // order as the headers above.
                celda4 = new PdfPCell(new Phrase(ficha.LastOrDefault().verde, fonttablita2));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingBottom = 10f;
                celda4.PaddingTop = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase(ficha.LastOrDefault().amarillo, fonttablita2));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingBottom = 10f;
                celda4.PaddingTop = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase(ficha.LastOrDefault().rojo, fonttablita2));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingBottom = 10f;
                celda4.PaddingTop = 10f;
                tabla4.AddCell(celda4);
                #endregion
                #region TABLITA DONDE SE METEN LAS 3 TABLITAS
                // The three small tables sit side by side in one three-column table, which spans
                // all four columns of the main table.
                PdfPTable tabla5 = new PdfPTable(3);

                PdfPCell celda5 = new PdfPCell(tabla2);

                tabla5.AddCell(celda5);

                celda5 = new PdfPCell(tabla3);
                tabla5.AddCell(celda5);

                celda5 = new PdfPCell(tabla4);
                tabla5.AddCell(celda5);
                celda = new PdfPCell(tabla5);
                celda.Colspan = 4;
                tabla.AddCell(celda);
                #endregion
                #region LIENZOS
                // A borderless spacer row spanning all four columns separates the blocks from the
                // evidence row.
                PdfPCell cell_vacia4 = new PdfPCell(paragraph);
                cell_vacia4.Colspan = 4;
                cell_vacia4.BorderWidth = 0;
                cell_vacia4.BorderColor = BaseColor.White;
                tabla.AddCell(cell_vacia4);
                #endregion
                celda = new PdfPCell(new Phrase("Medios de verificación / Evidencia", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                celda = new PdfPCell(new Phrase(ficha.LastOrDefault().mediosverificacion, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);
                // The main table is added only after all its cells are built.
                doc.Add(tabla);
                // Closing the document and writer writes the file out completely before it is read
                // back for the response.
                doc.Close();

                writer.Close();
                System.IO.FileInfo file = new System.IO.FileInfo(pdfpath);
                // The browser always receives the name ficha.pdf, whatever the temporary file is
                // called.
                string headerContentDisposition = string.Format("attachment; filename={0}", "ficha.pdf");
                // Clearing the response first keeps any buffered output out of the PDF bytes.
                Response.Clear();
                Response.AddHeader("content-disposition", headerContentDisposition);
                Response.ContentType = "application/pdf";
                Response.WriteFile(file.FullName);
                // The flush sends the file to the client before the temporary copy is deleted on
                // the next line.
                Response.Flush();
                file.Delete();
                // The body has already been written, so no view is rendered.
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                // Closes the document and writer so the file handle is released and the delete
                // below can succeed.
                doc.Close();
                writer.Close();
                // The half-written temporary file is not left behind.
                System.IO.File.Delete(pdfpath);
            }
            // Falls back to the Pdf view when the sheet could not be built.
            return View();
        }
        /// <summary>
        /// Builds the same sheet layout as Pdf for a municipal development plan indicator from
        /// Tb_Indicador. Many fields are fixed texts, empty or "N/A", and blank spacer rows
        /// separate the sections.
        /// </summary>
        public ActionResult PdfPmd(string codigo)
        {
            // Restores '+' characters turned into spaces by URL decoding before the token is
            // decoded.
            codigo = codigo.Replace(' ', '+');
            string decryptedText = DecryptString(getkey(), codigo);
            // The decrypted text is an indicator id here, not a ficha id.
            int code = Int32.Parse(decryptedText);
            Paragraph paragraph = new Paragraph(Chunk.Newline);
            Document doc = new Document(PageSize.Letter);
            // Left and right margins are 0, so the tables run to the page edges, with 25 points on
            // top and 10 at the bottom.
            doc.SetMargins(0, 0, 25, 10);

            // Uses the same temporary naming as Pdf, so the two actions never write to each
            // other's files.
            string pdfpath = Server.MapPath("~/Archivos/" + code + "-" + Guid.NewGuid() + ".pdf");
            PdfWriter writer = PdfWriter.GetInstance(doc,
            new FileStream(pdfpath, FileMode.Create));
            try
            {
                // The axis, frequency, secretariat and direction catalog rows are included because
                // the sheet reads their descriptions. The id filter leaves at most one row, and a
                // missing row throws at the first LastOrDefault use.
                var ficha = db.Tb_Indicador.Include(x => x.CatEje).Include(x => x.CatFrecuenciaMed).Include(x => x.CatSecretarias).Include(x => x.CatSentidoInd).Where(x => x.idindicador == code).ToList();
                doc.AddTitle("Ficha Técnica");
                doc.AddCreator("Laura Medina");
                doc.Open();
                writer.PageEvent = new Footer();
                Font fontTitle = new Font(Font.HELVETICA, 9, Font.BOLD, BaseColor.Black);
                Font font = new Font(Font.HELVETICA, 8, Font.NORMAL, BaseColor.Black);
                Font fonttablita = new Font(Font.HELVETICA, 6, Font.NORMAL, BaseColor.Black);
                Font fonttablita2 = new Font(Font.HELVETICA, 7, Font.NORMAL, BaseColor.Black);
                Font fonttablita3 = new Font(Font.HELVETICA, 6, Font.NORMAL, BaseColor.Black);
                PdfPTable table = new PdfPTable(3);
                string imagepath = Server.MapPath("~/Imagen/");
                string rutaLogo = imagepath + "Login2.png";

                Image selloGoberacion = Image.GetInstance(rutaLogo);
                selloGoberacion.ScaleToFit(100, 80);
                selloGoberacion.Alignment = Image.ALIGN_LEFT;
                PdfPCell cellImagen = new PdfPCell(selloGoberacion);
                cellImagen.BorderWidth = 0;
                cellImagen.BorderWidthBottom = 0f;
                cellImagen.PaddingBottom = -20f;
                table.AddCell(cellImagen);
                Chunk chunkEquipoCalidad = new Chunk("Secretaría Ejecutiva", FontFactory.GetFont("Cambria", 10, Font.BOLD));
                Chunk chunkEquipoCalidad2 = new Chunk("Dirección de Planeación, Enlace y Proyectos Estratégicos ", FontFactory.GetFont("Cambria", 8, Font.NORMAL));
                Paragraph paraEquipoCalidad = new Paragraph();
                paraEquipoCalidad.Add(chunkEquipoCalidad);
                paraEquipoCalidad.Add(paragraph);
                paraEquipoCalidad.Add(chunkEquipoCalidad2);
                paraEquipoCalidad.Alignment = Element.ALIGN_CENTER;
                cellImagen = new PdfPCell(paraEquipoCalidad);
                cellImagen.BorderWidth = 0;
                cellImagen.VerticalAlignment = Element.ALIGN_CENTER;
                cellImagen.HorizontalAlignment = Element.ALIGN_CENTER;
                cellImagen.BorderWidthBottom = 0f;
                table.AddCell(cellImagen);

                cellImagen = new PdfPCell(new Phrase(" "));
                cellImagen.BorderWidth = 0;
                cellImagen.BorderWidthBottom = 0f;
                table.AddCell(cellImagen);
                doc.Add(table);
                doc.Add(paragraph);
                PdfPTable tabla = new PdfPTable(4);
                // Label columns get 22% and value columns 28%, a little wider than in Pdf.
                float[] medidaCeldas = new float[4] { 22f, 28f, 22f, 28f };
                tabla.SetWidths(medidaCeldas);

                PdfPCell celda = new PdfPCell(new Phrase("Ficha de indicadores", fontTitle));
                celda.Colspan = 4;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Categoría", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                // The category is a fixed text rather than a catalog lookup.
                var categoria = "Plan Municipal de Desarrollo";
                celda = new PdfPCell(new Phrase(categoria, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Secretaría", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var secretaria = "";
                // The secretariat comes straight from the indicator, not through a direction.
                if (ficha.LastOrDefault().CatSecretarias != null)
                {
                    secretaria = ficha.LastOrDefault().CatSecretarias.descripcion;
                }
                celda = new PdfPCell(new Phrase(secretaria, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Unidad Responsable", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                celda = new PdfPCell(new Phrase(secretaria, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                celda = new PdfPCell(new Phrase("Eje estratégico", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var eje = "";
                // The axis is also read directly from the indicator.
                if (ficha.LastOrDefault().CatEje != null)
                {
                    eje = ficha.LastOrDefault().CatEje.descripcion;
                }
                celda = new PdfPCell(new Phrase(eje, font));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Objetivo estratégico", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                tabla.AddCell(celda);
                var obj_estrat = "";
                celda = new PdfPCell(new Phrase(obj_estrat, fonttablita3));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Programa presupuestario", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                var prog_pres = "N/A";
                celda = new PdfPCell(new Phrase(prog_pres, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;

                // A blank four-column row used as a section spacer.
                celda = new PdfPCell((paragraph));
                celda.Colspan = 4;
                celda.BorderWidth = 0;
                celda.BorderColor = BaseColor.White;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Nombre del Indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                // The indicator name is placed without null handling.
                celda = new PdfPCell(new Phrase(ficha.LastOrDefault().nombreindicador, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Definición del indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                celda = new PdfPCell(new Phrase("", font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Nivel de Objetivo", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var nivelobj = "";
                celda = new PdfPCell(new Phrase(nivelobj, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Objetivo / Resumen narrativo", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                celda = new PdfPCell(new Phrase("", font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell((paragraph));
                celda.Colspan = 4;
                celda.BorderWidth = 0;
                celda.BorderColor = BaseColor.White;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Tipo de cálculo", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var metodocalculo = ficha.LastOrDefault().nombreindicador;
                celda = new PdfPCell(new Phrase(metodocalculo, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                PdfPTable tablainterna = new PdfPTable(2);
                float[] medidaCeldasinterna = new float[2] { 50f, 50f };
                tablainterna.SetWidths(medidaCeldasinterna);

                PdfPCell celdainterna = new PdfPCell(new Phrase(ficha.LastOrDefault().nombreindicador, fonttablita));
                celdainterna.Colspan = 1;
                celdainterna.PaddingTop = 10f;
                celdainterna.PaddingLeft = 5f;
                celdainterna.PaddingRight = 5f;
                celdainterna.PaddingBottom = 10f;
                celdainterna.BorderWidthRight = 1;
                celdainterna.HorizontalAlignment = Element.ALIGN_LEFT;
                celdainterna.VerticalAlignment = Element.ALIGN_LEFT;
                tablainterna.AddCell(celdainterna);
                celdainterna = new PdfPCell(new Phrase(ficha.LastOrDefault().nombreindicador, fonttablita));
                celdainterna.Colspan = 1;
                celdainterna.BorderWidthLeft = 1;
                celdainterna.PaddingTop = 10f;
                celdainterna.PaddingLeft = 5f;
                celdainterna.PaddingRight = 5f;
                celdainterna.PaddingBottom = 10f;
                celdainterna.HorizontalAlignment = Element.ALIGN_LEFT;
                celdainterna.VerticalAlignment = Element.ALIGN_LEFT;
                tablainterna.AddCell(celdainterna);

                celda = new PdfPCell(new Phrase("Variables", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                celda = new PdfPCell(tablainterna);
                celda.Colspan = 3;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell((paragraph));
                celda.Colspan = 4;
                celda.BorderWidth = 0;
                celda.BorderColor = BaseColor.White;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Tipo de indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var tipoindi = "";
                celda = new PdfPCell(new Phrase(tipoindi, font));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Dimensión del indicador", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                celda.PaddingLeft = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                tabla.AddCell(celda);
                var dimensionindicador = "";
                celda = new PdfPCell(new Phrase(dimensionindicador, font));
                celda.Colspan = 1;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("Frecuencia de medición", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                var frecumedi = "";
                if (ficha.LastOrDefault().CatFrecuenciaMed != null)
                {
                    frecumedi = ficha.LastOrDefault().CatFrecuenciaMed.descripcion;
                }
                celda = new PdfPCell(new Phrase(frecumedi, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);

                celda = new PdfPCell((paragraph));
                celda.Colspan = 4;
                celda.BorderWidth = 0;
                celda.BorderColor = BaseColor.White;
                tabla.AddCell(celda);

                // The target is shown with its default ToString, without the n0 rounding or
                // percent sign used in Pdf.
                var metaTexto = ficha.LastOrDefault().meta.ToString();
                celda = new PdfPCell(new Phrase("Meta", fontTitle));
                celda.Colspan = 1;
                celda.BorderWidth = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215); ;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase(metaTexto, font));
                celda.Colspan = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BorderWidth = 1;
                celda.BackgroundColor = BaseColor.White; ;
                tabla.AddCell(celda);


                celda = new PdfPCell(new Phrase("Unidad de medida", fontTitle));
                celda.Colspan = 1;
                celda.BorderWidth = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                tabla.AddCell(celda);

                celda = new PdfPCell(new Phrase("N/A", font));
                celda.Colspan = 1;
                celda.PaddingBottom = 10f;
                celda.PaddingTop = 10f;
                celda.BackgroundColor = BaseColor.White; ;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BorderWidth = 1;
                tabla.AddCell(celda);

                #region TABLITA 2 //LINEA BASE
                PdfPTable tabla2 = new PdfPTable(2);
                PdfPCell celda2 = new PdfPCell(new Phrase("Línea base", fontTitle));
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.Colspan = 2;
                celda2.BackgroundColor = new BaseColor(228, 220, 215);
                tabla2.AddCell(celda2);
                celda2 = new PdfPCell(new Phrase("Valor", fontTitle));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                celda2.BackgroundColor = new BaseColor(228, 220, 215);
                tabla2.AddCell(celda2);
                celda2 = new PdfPCell(new Phrase("Año", fontTitle));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                celda2.BackgroundColor = new BaseColor(228, 220, 215);
                tabla2.AddCell(celda2);
                // Baseline value and base year come from numeric fields converted with ToString.
                celda2 = new PdfPCell(new Phrase(ficha.LastOrDefault().lineabase.ToString(), font));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                tabla2.AddCell(celda2);
                celda2 = new PdfPCell(new Phrase(ficha.LastOrDefault().aniobase.ToString(), font));
                celda2.HorizontalAlignment = Element.ALIGN_CENTER;
                celda2.PaddingTop = 10f;
                celda2.PaddingBottom = 10f;
                tabla2.AddCell(celda2);
                #endregion
                #region TABLITA 3 //SENTIDO
                PdfPTable tabla3 = new PdfPTable(1);
                PdfPCell celda3 = new PdfPCell(new Phrase("Sentido del indicador", fontTitle));
                celda3.HorizontalAlignment = Element.ALIGN_CENTER;
                celda3.Colspan = 2;
                celda3.PaddingTop = 10f;
                celda3.PaddingBottom = 10f;
                celda3.BackgroundColor = new BaseColor(228, 220, 215);
                tabla3.AddCell(celda3);
                var sentido = "";
                if (ficha.LastOrDefault().CatSentidoInd != null)
                {
                    sentido = ficha.LastOrDefault().CatSentidoInd.descripcion;
                }
                celda3 = new PdfPCell(new Phrase(sentido, font));
                celda3.PaddingTop = 10f;
                celda3.PaddingBottom = 10f;
                celda3.HorizontalAlignment = Element.ALIGN_CENTER;
                tabla3.AddCell(celda3);
                #endregion
                #region TABLITA 4 //SEMAFORIZACION
                PdfPTable tabla4 = new PdfPTable(3);
                PdfPCell celda4 = new PdfPCell(new Phrase("Semaforización", fontTitle));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.Colspan = 3;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                celda4.BackgroundColor = new BaseColor(228, 220, 215);
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase("Óptimo", font));
                celda4.BackgroundColor = new BaseColor(119, 221, 119);
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase("En progreso", font));
                celda4.BackgroundColor = new BaseColor(253, 253, 150);
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase("En riesgo", font));
                celda4.BackgroundColor = new BaseColor(255, 105, 97);
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingTop = 10f;
                celda4.PaddingBottom = 10f;
                tabla4.AddCell(celda4);
                // The band texts are fixed here and repeat the dashboard cut-offs: 80 or more,
                // above 50 and below 80, and 50 or less.
                celda4 = new PdfPCell(new Phrase(">=80%", fonttablita2));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingBottom = 10f;
                celda4.PaddingTop = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase(">50% & <80%", fonttablita2));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingBottom = 10f;
                celda4.PaddingTop = 10f;
                tabla4.AddCell(celda4);
                celda4 = new PdfPCell(new Phrase("<=50%", fonttablita2));
                celda4.HorizontalAlignment = Element.ALIGN_CENTER;
                celda4.PaddingBottom = 10f;
                celda4.PaddingTop = 10f;
                tabla4.AddCell(celda4);
                #endregion
                #region TABLITA DONDE SE METEN LAS 3 TABLITAS
                // The baseline, direction and traffic-light blocks again sit side by side,
                // spanning the full table width.
                PdfPTable tabla5 = new PdfPTable(3);

                PdfPCell celda5 = new PdfPCell(tabla2);

                tabla5.AddCell(celda5);

                celda5 = new PdfPCell(tabla3);
                tabla5.AddCell(celda5);

                celda5 = new PdfPCell(tabla4);
                tabla5.AddCell(celda5);
                celda = new PdfPCell(tabla5);
                celda.Colspan = 4;
                tabla.AddCell(celda);
                #endregion
                #region LIENZOS
                PdfPCell cell_vacia4 = new PdfPCell(paragraph);
                cell_vacia4.Colspan = 4;
                cell_vacia4.BorderWidth = 0;
                cell_vacia4.BorderColor = BaseColor.White;
                tabla.AddCell(cell_vacia4);
                #endregion
                celda = new PdfPCell(new Phrase("Medios de verificación / Evidencia", fontTitle));
                celda.Colspan = 1;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_CENTER;
                celda.VerticalAlignment = Element.ALIGN_CENTER;
                celda.BackgroundColor = new BaseColor(228, 220, 215);
                tabla.AddCell(celda);
                // The evidence text is taken from medioverificacion as stored.
                celda = new PdfPCell(new Phrase(ficha.LastOrDefault().medioverificacion, font));
                celda.Colspan = 3;
                celda.PaddingLeft = 10f;
                celda.PaddingTop = 10f;
                celda.PaddingBottom = 10f;
                celda.BorderWidth = 1;
                celda.HorizontalAlignment = Element.ALIGN_LEFT;
                tabla.AddCell(celda);
                doc.Add(tabla);
                // The document and writer are closed before the file is read back and sent.
                doc.Close();

                writer.Close();
                System.IO.FileInfo file = new System.IO.FileInfo(pdfpath);
                string headerContentDisposition = string.Format("attachment; filename={0}", "ficha.pdf");
                Response.Clear();
                Response.AddHeader("content-disposition", headerContentDisposition);
                Response.ContentType = "application/pdf";
                Response.WriteFile(file.FullName);
                // The flush comes before the delete so the client gets the whole file.
                Response.Flush();
                file.Delete();
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                // Releases the file so the cleanup delete can run, then falls through to the
                // PdfPmd view.
                doc.Close();
                writer.Close();
                // The half-written temporary file is not left behind.
                System.IO.File.Delete(pdfpath);
            }
            return View();
        }
        /// <summary>
        /// Returns true when every character counts as a Unicode number; this also holds for an
        /// empty string. Signs and decimal points fail the test, and callers check for empty text
        /// before calling it.
        /// </summary>
        public bool IsNumeric(string value)
        {
            return value.All(char.IsNumber);
        }
        /// <summary>
        /// Both test actions ignore their argument and return their default view.
        /// </summary>
        public ActionResult Test(string valor)
        {
            return View();
        }
        public ActionResult Test2(string valor)
        {
            return View();
        }
    }
}
