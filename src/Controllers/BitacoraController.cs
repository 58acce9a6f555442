/*
 * Serves a paged, searchable, sortable list of Bitacora rows as JSON, and renders an HTML
 * comparison for a row the client picks. GetTableData loads every row with its Acceso, filters by
 * the search text, orders through SortTableData, pages, and sends each row's id and parametro as
 * tokens made by EncryptString under the key from getkey. GetData receives those two tokens back,
 * opens them with DecryptString under the same key, finds the matching row, deserializes its JSON
 * sentencia into Root, and fills an HTML template from Tb_Htmls with the logged values and, where
 * available, the current ones. Any exception in these methods is written as a new Bitacora row
 * through the shared db context and bitacora field, and the response falls back to empty JSON or
 * "0".
 */
using Indicadores.Models;
using Indicadores.Models.SistemaPostgreSql;
using Indicadores.Models.Tablas;
using Indicadores.Models.Sistema;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;

namespace Indicadores.Controllers
{
    public class BitacoraController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by all actions and helpers here and released
        /// in Dispose.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// Reusable entity that the catch blocks fill and insert as an error record, with idacceso
        /// fixed at 1 and the exception message in sentencia.
        /// </summary>
        private Bitacora bitacora = new Bitacora();
        // GET: Bitacora
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public ActionResult GetTableData()
        {
            // Starts with no Data, so if the try block throws, the client gets this empty result
            // after the error is logged.
            JsonResult jr = new JsonResult();
            try
            {
                // GetValues returns null for an absent field, so a request missing any of these
                // fields throws here and ends in the catch block.
                string search = Request.Form.GetValues("search[value]")[0];
                string draw = Request.Form.GetValues("draw")[0];

                string order = Request.Form.GetValues("order[0][column]")[0];
                string orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);

                var values = Request.Form.GetValues("columns[1][search][value]").FirstOrDefault();
                var values2 = Request.Form.GetValues("columns[2][search][value]").FirstOrDefault();

                // Every row is loaded at once, so all filtering, sorting and paging below run in
                // memory over the full list.
                var data = db.Bitacora.Include(x => x.Acceso).ToList();

                List<Bitacora> filterdata = data;

                // Total before searching, reported as iTotalRecords; recFilter below is the count
                // after searching.
                int count = filterdata.Count;

                // The first check is implied by the second, so a whitespace-only search leaves the
                // list unfiltered.
                if (!string.IsNullOrEmpty(search) && !string.IsNullOrWhiteSpace(search))
                {
                    // Case-insensitive substring match on either the user name or componente; the
                    // OrderBy by id here is replaced by the sort that follows.
                    filterdata = filterdata
                     .Where(p =>
                     p.Acceso.usuario.ToString().ToLower().Contains(search.ToLower()) ||
                     p.componente.ToString().ToLower().Contains(search.ToLower())).OrderBy(s => s.id).ToList();
                }

                // If sorting throws, SortTableData logs the error and returns an empty list, so
                // this request then shows zero rows with the original total.
                filterdata = SortTableData(order, orderDir, filterdata);

                int recFilter = filterdata.Count;

                // Paging happens after sorting; with start 20 and length 10 the client receives
                // items 21 to 30 of the sorted, filtered list.
                filterdata = filterdata.Skip(startRec).Take(pageSize).ToList();

                // This projection is deferred: getkey and EncryptString run for each row only when
                // the JsonResult is serialized, after this method returns, so exceptions raised
                // there are not caught by the catch below.
                var resulset = from p in filterdata

                               select new
                               {
                                   id = p.id,
                                   fecha = p.fecha.ToShortDateString(),
                                   usuario = p.Acceso.usuario,
                                   componente = p.componente,
                                   parametro = EncryptString(getkey(), p.parametro),
                                   id_encrip = EncryptString(getkey(), p.id.ToString()),
                               };

                // draw is echoed back as an integer so the client can match this response to its
                // request.
                jr = Json(new { draw = Convert.ToInt32(draw), iTotalRecords = count, iTotalDisplayRecords = recFilter, aaData = resulset, }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "GetTableDataBitacora";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return jr;
        }

        /// <summary>
        /// Reads the descripcion of the Parametros row with key 2 as the key text; called twice per
        /// row in GetTableData and twice in GetData.
        /// </summary>
        public string getkey()
        {
            return db.Parametros.Find(2).descripcion;
        }

        /// <summary>
        /// Result is Base64 of IdToken.Sign applied to the 16-byte IV followed by the AES
        /// ciphertext; DecryptString reads back the same layout.
        /// </summary>
        public static string EncryptString(string key, string plainText)
        {
            byte[] iv;
            byte[] array;

            // Aes.Create starts with a random key and IV; only the key is replaced below, so the
            // IV stays random.
            using (Aes aes = Aes.Create())
            {
                // The UTF-8 byte length of the key text must be a valid AES key size of 16, 24 or
                // 32 bytes, or this assignment throws.
                aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
                // A new random IV for each token; it goes in front of the ciphertext.
                iv = aes.IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer flushes the text and closes the CryptoStream, which
                        // writes the final padded block; ToArray must come after this block or the
                        // last block would be missing.
                        using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // Read while the CryptoStream block is still open, but after the writer
                        // has already completed it.
                        array = memoryStream.ToArray();
                    }
                }
                // The IV is put in front of the ciphertext before signing, so DecryptString finds
                // the IV in the first 16 bytes.
                array = IdToken.Sign(aes.Key, iv.Concat(array).ToArray());
            }

            return Convert.ToBase64String(array);
        }
        /// <summary>
        /// Sorts by the DataTables-style column index in order: "0" by id, "1" by user name,
        /// anything else by componente; orderDir "DESC" in any letter case sorts descending, any
        /// other value ascending.
        /// </summary>
        private List<Bitacora> SortTableData(string order, string orderDir, List<Bitacora> data)
        {
            List<Bitacora> lst = new List<Bitacora>();
            try
            {
                switch (order)
                {
                    case "0":
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(d => d.id).ToList() : data.OrderBy(d => d.id).ToList();
                        break;

                    case "1":
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.Acceso.usuario).ToList() : data.OrderBy(p => p.Acceso.usuario).ToList();
                        break;

                    // Column 2, an unknown index, or a null index all land here and sort by
                    // componente.
                    default:
                        lst = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ? data.OrderByDescending(p => p.componente).ToList() : data.OrderBy(p => p.componente).ToList();
                        break;
                }
            }
            catch (Exception e)
            {
                // On an exception lst stays the empty list created above, which is what the caller
                // receives.
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "SortTableDataBitacora";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            return lst;
        }

        /// <summary>
        /// Both arguments are tokens from GetTableData; the reply is an HTML string, or "0" when
        /// nothing can be shown.
        /// </summary>
        [HttpPost]
        public JsonResult GetData(string parametro, string idbitacora)
        {
            try
            {
                string final = "";
                // A '+' from Base64 can arrive as a space after form decoding, so spaces are
                // turned back into '+' before Base64 decoding.
                idbitacora = idbitacora.Replace(' ', '+');
                string decryptedId = DecryptString(getkey(), idbitacora);
                // A token whose content is not a whole number makes int.Parse throw, and the
                // request then returns "0".
                var idbit = int.Parse(decryptedId);

                parametro = parametro.Replace(' ', '+');

                string decryptedString = DecryptString(getkey(), parametro);


                // Picks the newest row with this parametro whose id is not above the given one;
                // with rows 10, 15 and 22 sharing a parametro, id 22 yields row 22 and id 20
                // yields row 15.
                List<Bitacora> bitacoras = db.Bitacora
                .Where(x => x.parametro == decryptedString && x.id <= idbit)
                .OrderByDescending(s => s.id)
                .Take(1)
                .ToList();
                // Take(1) leaves at most one row, so the loops below run once and LastOrDefault is
                // that same row.
                if (bitacoras.Count() >= 1)
                {
                    // tipo 1 rows hold a DetCalendario under the JSON property "update"; they use
                    // template 1.
                    if (bitacoras.LastOrDefault().tipo == 1)
                    {
                        var htmls = db.Tb_Htmls.Find(1);
                        int iddetalle = 0;
                        foreach (var item in bitacoras)
                        {
                            // sentencia must be JSON matching Root; if it has no "update" object,
                            // DetCalendario is null and the next line throws, ending in "0".
                            Root arc = JsonConvert.DeserializeObject<Root>(item.sentencia);
                            iddetalle = arc.DetCalendario.iddetcalen;
                            final += "<div class='col-md-6'>";
                            // Logged values are HTML-encoded before insertion; @Id and @date get
                            // numeric and date text unencoded.
                            final += htmls.cuerpo
                                .Replace("@Id", arc.DetCalendario.iddetcalen.ToString())
                                .Replace("@Titulo", "Modificado")
                                .Replace("@RV1", HttpUtility.HtmlEncode(arc.DetCalendario.v1r))
                                .Replace("@PV2", HttpUtility.HtmlEncode(arc.DetCalendario.v2p))
                                .Replace("@ARV1", HttpUtility.HtmlEncode(arc.DetCalendario.Av1r))
                                .Replace("@APV2", HttpUtility.HtmlEncode(arc.DetCalendario.Av2p))
                                .Replace("@Avance", HttpUtility.HtmlEncode(arc.DetCalendario.Avance))
                                .Replace("@AMes", HttpUtility.HtmlEncode(arc.DetCalendario.AvanceMesRep))
                                .Replace("@AAnio", HttpUtility.HtmlEncode(arc.DetCalendario.Avanceanio))
                                .Replace("@date", item.fecha.ToString());
                            final += "</div>";
                        }
                        // Current state of the same detail row, for the "Nuevo" panel beside the
                        // logged one.
                        List<DetalleCalendario> nuevo = db.DetalleCalendario.Where(x => x.iddetcalen == iddetalle).ToList();

                        final += "<div class='col-md-6'>";
                        // If no DetalleCalendario row has that id, LastOrDefault returns null, the
                        // exception is logged, and the reply is "0".
                        final += htmls.cuerpo.Replace("@Id", nuevo.LastOrDefault().iddetcalen.ToString())
                            .Replace("@Titulo", "Nuevo")
                            .Replace("@RV1", HttpUtility.HtmlEncode(nuevo.LastOrDefault().v1r))
                            .Replace("@PV2", HttpUtility.HtmlEncode(nuevo.LastOrDefault().v2p))
                            .Replace("@ARV1", HttpUtility.HtmlEncode(nuevo.LastOrDefault().av1r))
                            .Replace("@APV2", HttpUtility.HtmlEncode(nuevo.LastOrDefault().av2p))
                            .Replace("@Avance", HttpUtility.HtmlEncode(nuevo.LastOrDefault().avance))
                            .Replace("@AMes", HttpUtility.HtmlEncode(nuevo.LastOrDefault().avancemesrep))
                            .Replace("@AAnio", HttpUtility.HtmlEncode(nuevo.LastOrDefault().avanceanio))
                            .Replace("@date", DateTime.Now.ToString());
                        final += "</div>";

                        return Json(final);
                    }
                    else if (bitacoras.LastOrDefault().tipo == 2)
                    {
                        // tipo 2 rows hold a Calendario under the JSON property "Json"; they use
                        // template 2.
                        var htmls = db.Tb_Htmls.Find(2);
                        int idficha = 0;
                        foreach (var item in bitacoras)
                        {
                            Root arc = JsonConvert.DeserializeObject<Root>(item.sentencia);
                            idficha = arc.Calendario.idficha;
                            final += "<div class='col-md-6'>";
                            // "@MetaPorc" is replaced before "@Meta"; the other order would turn
                            // "@MetaPorc" into the meta value followed by "Porc".
                            final += htmls.cuerpo.Replace("@Id", arc.Calendario.idficha.ToString())
                                .Replace("@Titulo", "Modificado")
                                .Replace("@Cat", HttpUtility.HtmlEncode(arc.Calendario.Categoria))
                                .Replace("@Secr", HttpUtility.HtmlEncode(arc.Calendario.Secretaria))
                                .Replace("@Dire", HttpUtility.HtmlEncode(arc.Calendario.Direccion))
                                .Replace("@Eje", HttpUtility.HtmlEncode(arc.Calendario.eje.ToString()))
                                .Replace("@Objetivo", HttpUtility.HtmlEncode(arc.Calendario.objetivo.ToString()))
                                .Replace("@NombProg", HttpUtility.HtmlEncode(arc.Calendario.progmpresup))
                                .Replace("@Actividad", HttpUtility.HtmlEncode(arc.Calendario.nombindi))
                                .Replace("@Def", HttpUtility.HtmlEncode(arc.Calendario.obj_resnarr))
                                .Replace("@Nivel", HttpUtility.HtmlEncode(arc.Calendario.NivelObjetivo))
                                .Replace("@TipoC", HttpUtility.HtmlEncode(arc.Calendario.TipoCalculo))
                                .Replace("@v1", HttpUtility.HtmlEncode(arc.Calendario.variable1))
                                .Replace("@v2", HttpUtility.HtmlEncode(arc.Calendario.variable2))
                                .Replace("@TipInd", HttpUtility.HtmlEncode(arc.Calendario.TipoIndicador))
                                .Replace("@DimInd", HttpUtility.HtmlEncode(arc.Calendario.Dimension))
                                .Replace("@FrecMed", HttpUtility.HtmlEncode(arc.Calendario.Frecuencia))
                                .Replace("@MetaPorc", HttpUtility.HtmlEncode(arc.Calendario.metainstitu))
                                .Replace("@UnidMed", HttpUtility.HtmlEncode(arc.Calendario.unidadmedidavalor))
                                .Replace("@Meta", HttpUtility.HtmlEncode(arc.Calendario.metavalor))
                                .Replace("@VP", HttpUtility.HtmlEncode(arc.Calendario.valor))
                                .Replace("@VC", HttpUtility.HtmlEncode(arc.Calendario.valorcant))
                                .Replace("@Anio", arc.Calendario.anio.ToString())
                                .Replace("@Evidencia", HttpUtility.HtmlEncode(arc.Calendario.mediosverificacion))
                                .Replace("@date", item.fecha.ToString());
                            final += "</div>";
                        }

                        // Only Updateficha entries get a "Nuevo" panel; other tipo 2 entries
                        // return just the logged panel.
                        if (bitacoras.LastOrDefault().componente == "Updateficha")
                        {
                            // First throws when no Ficha has that idficha, which ends in the catch
                            // block and a "0" reply.
                            var nuevo = db.Ficha.Include(x => x.CatObj_Estrat.CatEje).Where(x => x.idficha == idficha).First();
                            final += "<div class='col-md-6'>";
                            // The current record has no percentage meta or valor field here, so
                            // @MetaPorc and @VP are blanked instead of left as placeholders.
                            final += htmls.cuerpo.Replace("@Id", nuevo.idficha.ToString())
                                  .Replace("@Titulo", "Nuevo")
                                  .Replace("@Cat", HttpUtility.HtmlEncode(nuevo.CatCategoria.descripcion))
                                  .Replace("@Secr", HttpUtility.HtmlEncode(nuevo.CatDirecciones.CatSecretarias.descripcion))
                                  .Replace("@Dire", HttpUtility.HtmlEncode(nuevo.CatDirecciones.descripcion))
                                  .Replace("@Eje", HttpUtility.HtmlEncode(nuevo.CatObj_Estrat.CatEje.descripcion.ToString()))
                                  .Replace("@Objetivo", HttpUtility.HtmlEncode(nuevo.CatObj_Estrat.descripcion))
                                  .Replace("@NombProg", HttpUtility.HtmlEncode(nuevo.CatProgPres.descripcion))
                                  .Replace("@Actividad", HttpUtility.HtmlEncode(nuevo.nombindi))
                                  .Replace("@Def", HttpUtility.HtmlEncode(nuevo.obj_resnarr))
                                  .Replace("@Nivel", HttpUtility.HtmlEncode(nuevo.CatNivObjetiv.descripcion))
                                  .Replace("@TipoC", HttpUtility.HtmlEncode(nuevo.CatMetodoCal.descripcion))
                                  .Replace("@v1", HttpUtility.HtmlEncode(nuevo.variable1))
                                  .Replace("@v2", HttpUtility.HtmlEncode(nuevo.variable2))
                                  .Replace("@TipInd", HttpUtility.HtmlEncode(nuevo.CatTipoIndicador.descripcion))
                                  .Replace("@DimInd", HttpUtility.HtmlEncode(nuevo.CatDimension.descripcion))
                                  .Replace("@FrecMed", HttpUtility.HtmlEncode(nuevo.CatFrecuenciaMed.descripcion))
                                  .Replace("@MetaPorc", "")
                                  .Replace("@UnidMed", HttpUtility.HtmlEncode(nuevo.unidadmedidavalor))
                                  .Replace("@Meta", HttpUtility.HtmlEncode(nuevo.metavalor))
                                  .Replace("@VP", "")
                                  .Replace("@VC", HttpUtility.HtmlEncode(nuevo.valorcant))
                                  .Replace("@Anio", HttpUtility.HtmlEncode(nuevo.anio.ToString()))
                                  .Replace("@Evidencia", HttpUtility.HtmlEncode(nuevo.mediosverificacion))
                                  .Replace("@date", DateTime.Now.ToString());
                            final += "</div>";
                        }
                        return Json(final);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure above, including a bad token, lands here; the error is stored and
                // the method falls through to "0".
                bitacora.fecha = DateTime.Now;
                bitacora.idacceso = 1;
                bitacora.sentencia = e.Message;
                bitacora.componente = "Bit error";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }
            // Also reached when no row matches or when tipo is neither 1 nor 2.
            return Json("0");
        }
        public static string DecryptString(string key, string cipherText)
        {
            // 16 bytes, the AES block size, matching the IV that EncryptString puts in front.
            byte[] iv = new byte[16];
            // Throws FormatException on text that is not valid Base64, which GetData turns into a
            // "0" reply.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
                // The token is IV, ciphertext and an HMAC of both: a changed or forged token is refused
                // before anything is decrypted.
                IdToken.Check(aes.Key, buffer);
                // The first 16 bytes of the token are the IV written by EncryptString.
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // Decrypts from offset 16 and leaves out the final 32 bytes; for an id such as 42,
                // padding gives one 16-byte block, so a 64-byte buffer decrypts bytes 16 to 31.
                using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(buffer, 16, buffer.Length - 48))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(cryptoStream))
                        {
                            // The decryptor strips the padding; a wrong key or corrupted
                            // ciphertext makes the padding check throw while reading.
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Shape of the "Json" object in a tipo 2 sentencia; GetData reads only some of these
        /// members when filling the "Modificado" panel.
        /// </summary>
        public class Calendario
        {
            public object error { get; set; }
            public int idcomponente { get; set; }
            public int idestaus { get; set; }
            public int idcategoria { get; set; }
            public int iddireccion { get; set; }
            public int idobjetiv { get; set; }
            public string progmpresup { get; set; }
            public object orden { get; set; }
            public string nombindi { get; set; }
            public string descindicador { get; set; }
            public int idnivelobj { get; set; }
            public string obj_resnarr { get; set; }
            public int idmetcal { get; set; }
            public string variable1 { get; set; }
            public string variable2 { get; set; }
            public int idtipoind { get; set; }
            public int iddimensind { get; set; }
            public int idfrecuencia { get; set; }
            public string unidadmedida { get; set; }
            public string metainstitu { get; set; }
            public string unidadmedidavalor { get; set; }
            public string metavalor { get; set; }
            public string mediosverificacion { get; set; }
            public string montosolicitado { get; set; }
            public string valor { get; set; }
            public int anio { get; set; }
            public int idsentido { get; set; }
            public string verde { get; set; }
            public string amarillo { get; set; }
            public string rojo { get; set; }
            public string Enero { get; set; }
            public string Febrero { get; set; }
            public string Marzo { get; set; }
            public string Abril { get; set; }
            public string Mayo { get; set; }
            public string Junio { get; set; }
            public string Julio { get; set; }
            public string Agosto { get; set; }
            public string Septiembre { get; set; }
            public string Octubre { get; set; }
            public string Noviembre { get; set; }
            public string Diciembre { get; set; }
            public object actividad { get; set; }
            public int ideje { get; set; }
            public string objetivo { get; set; }
            public object MontoSoli { get; set; }
            public string eje { get; set; }
            public int idficha { get; set; }
            public int idcalendario { get; set; }
            public int idsecretaria { get; set; }
            public bool activo { get; set; }
            public bool porcentaje { get; set; }
            public object Supuestos { get; set; }
            public int UnidadAdmnEje { get; set; }
            public int idarbol { get; set; }
            public int idarbolobj { get; set; }
            public object idcampo { get; set; }
            public string valorcant { get; set; }
            public object CrypArbol { get; set; }
            public object CrypCateg { get; set; }
            public string Categoria { get; set; }
            public string Secretaria { get; set; }
            public string Direccion { get; set; }
            public string NivelObjetivo { get; set; }
            public string TipoCalculo { get; set; }
            public string TipoIndicador { get; set; }
            public string Dimension { get; set; }
            public string Frecuencia { get; set; }
        }

        /// <summary>
        /// Shape of the "update" object in a tipo 1 sentencia; GetData reads the v1r through
        /// Avanceanio values and iddetcalen.
        /// </summary>
        public class DetCalendario
        {
            public object error { get; set; }
            public int iddetcalen { get; set; }
            public int idgrupo { get; set; }
            public int idcalendario { get; set; }
            public object descmes { get; set; }
            public string v1r { get; set; }
            public string v2p { get; set; }
            public string Av1r { get; set; }
            public string Av2p { get; set; }
            public string Avance { get; set; }
            public string AvanceMesRep { get; set; }
            public string Avanceanio { get; set; }
            public object comentarios { get; set; }
            public int anio { get; set; }
            public object abrev { get; set; }
            public bool activo { get; set; }
            public object Meta { get; set; }
            public object Direccion { get; set; }
            public object Indicador { get; set; }
            public bool Porcentaje { get; set; }
            public bool capturado { get; set; }
            public int Variacion { get; set; }
            public object Btn { get; set; }
            public int MetodoCalculo { get; set; }
        }
        /// <summary>
        /// Root of a sentencia JSON; a row carries one of its two objects depending on tipo, and
        /// the other stays null.
        /// </summary>
        public class Root
        {
            /// <summary>
            /// Maps the JSON property "Json" onto Calendario, and "update" onto DetCalendario
            /// below.
            /// </summary>
            [JsonProperty("Json")]
            public Calendario Calendario { get; set; }
            [JsonProperty("update")]
            public DetCalendario DetCalendario { get; set; }
        }

        /// <summary>
        /// Disposes the shared context only on an explicit dispose, not on the finalizer path.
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
