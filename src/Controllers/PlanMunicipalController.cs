/*
 * Serves the municipal-plan indicator screens. Indicators (Tb_Indicador) and their period rows
 * (detalleindicador) are read and written through one Entity Framework context that is shared by
 * every action of a request. Record ids and GUIDs leave the server only as AES tokens from
 * EncryptString, carrying a key read from Parametros. GetTableData and GetData return those
 * tokens, and ReporteAnace, GetData, UploadFile and getDocument decrypt them to find rows again.
 * Evidence files are zipped by _comprimirArchivo under a year\month folder, named after the
 * period's GUID, and served back by getDocument after _descomprimirArchivo.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;
using Indicadores.Models.PDM;
using Indicadores.Models.Sistema;

namespace Indicadores.Controllers
{
    /// <summary>
    /// MVC controller whose JSON actions return status in the payload, such as activo, "0"/"1" or
    /// Error.IdError, and not as HTTP error codes.
    /// </summary>
    public class PlanMunicipalController : Controller
    {
        /// <summary>
        /// One context per controller instance. Dispose releases it, so entities loaded in one
        /// action are tracked until the request ends.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();

        /// <summary>
        /// Renders the report for the indicator whose GUID is in the token. The token is the "code"
        /// column produced by GetTableData.
        /// </summary>
        public ActionResult ReporteAnace(string cf_d4k_f4)
        {
            // Form and query decoding turns '+' in a Base64 token into a space, so the plus signs
            // are put back before decoding.
            cf_d4k_f4 = cf_d4k_f4.Replace(' ', '+');
            var desencriptado = DecryptString(getkey(), cf_d4k_f4);
            Guid guids = Guid.Parse(desencriptado);
            // If several indicators share the GUID, the last one loaded is shown. If none match,
            // the view receives null.
            var lista = db.Tb_Indicador.Where(x => x.guids == guids).ToList();
            var datos = lista.LastOrDefault();
            return View(datos);
        }

        /// <summary>
        /// Server-side paging for the indicator grid. The form fields follow the DataTables request
        /// format: draw, start, length, search[value] and order[0][...].
        /// </summary>
        [HttpPost]
        public ActionResult GetTableData()
        {
            var jsonResult = new JsonResult();
            try
            {
                // GetValues(...)[0] throws when a field is absent. The catch then leaves
                // jsonResult as an empty JsonResult.
                var search = Request.Form.GetValues("search[value]")[0];
                var draw = Request.Form.GetValues("draw")[0];
                var order = Request.Form.GetValues("order[0][column]")[0];
                var orderDir = Request.Form.GetValues("order[0][dir]")[0];
                int startRec = Convert.ToInt32(Request.Form.GetValues("start")[0]);
                int pageSize = Convert.ToInt32(Request.Form.GetValues("length")[0]);
                // Only active indicators, with their secretaría, eje and sentido loaded eagerly.
                // Filtering, sorting and paging after this point all run in memory.
                var query = db.Tb_Indicador.Include(x=>x.CatSecretarias).Include(x => x.CatEje).Include(x => x.CatSentidoInd).Where(x => x.activo == true).ToList();
                // Group 1 sees every indicator. Any other user sees only the rows of their own
                // secretaría.
                if (User.Identity.GetIdGrupo() != 1)
                {
                    query = query.Where(x => x.idsecretaria == User.Identity.GetIdSecretaria()).ToList();
                }

                // recordsTotal is counted after the secretaría filter but before the text search,
                // so the grid can show "filtered from N".
                var ResquestCount = query.Count;
                // search
                if (!string.IsNullOrEmpty(search) &&
                    !string.IsNullOrWhiteSpace(search))
                {
                    // Case-insensitive substring match on programa, nombreindicador or
                    // medioverificacion. A row with null in any field reached by the test throws,
                    // and the request falls into the catch.
                    query = query.Where(p => p.programa.ToString().ToLower().Contains(search.ToLower()) ||
                                             p.nombreindicador.ToString().ToLower().Contains(search.ToLower()) ||
                                             p.medioverificacion.ToString().ToLower().Contains(search.ToLower())
                                             ).ToList();
                }

                // sort
                query = this.SortTableData(order, orderDir, query);
                // total number of rows count ; 
                var displyResult = query.Count;

                // after sort and search result with paging

                query = query.Skip(startRec).Take(pageSize).ToList();
                // Builds display strings. For example, lineabase 40 with aniobase 2021 gives "40%
                // / 2021", and a null resultado shows as "0%". code carries the GUID for
                // ReporteAnace, and ids carries the numeric id for GetData.
                var data = query.Select(p => new
                {
                    p.idindicador,
                    secretaria = (p.CatSecretarias == null ? "" :
                            p.CatSecretarias.descripcion)
                    , eje = (p.CatEje == null ? "" : p.CatEje.descripcion),
                    p.nombreindicador,                   
                    linebase = p.lineabase+ "% / " +p.aniobase,
                    meta = p.meta+"%",
                    resultado = (!p.resultado.HasValue ? "0"+"%" : p.resultado + "%"),
                    variacion = (!p.resulvariacion.HasValue ? "0"+"%" : p.resulvariacion + "%"),
                    observa = (string.IsNullOrEmpty(p.observaciones) ? "" :
                    p.observaciones.ToString()),
                    p.programa,
                    sentido = (p.CatSentidoInd==null?"":p.CatSentidoInd.descripcion),
                    code=EncryptString(getkey(),p.guids.ToString()),
                    ids=EncryptString(getkey(), p.idindicador.ToString()),
                    p.path
                }).ToList();

                // Paging example: start=20 with length=10 returns the 21st to 30th rows of the
                // sorted, filtered list. recordsFiltered still counts all of them.
                jsonResult = Json(new
                {
                    draw = Convert.ToInt32(draw),
                    recordsTotal = ResquestCount,
                    recordsFiltered = displyResult,
                    data = data
                }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                db.SaveChanges();
            }

            return jsonResult;
        }


        /// <summary>
        /// Returns the descripcion of the Parametros row with key 2, used as the AES key text for
        /// every token. A missing row throws.
        /// </summary>
        public string getkey()
        {
            return db.Parametros.Find(2).descripcion;
        }

        /// <summary>
        /// Reverses EncryptString. The key's UTF-8 bytes must be 16, 24 or 32 long or setting
        /// aes.Key throws. A malformed Base64 string throws in FromBase64String.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                // The token is IV, ciphertext and an HMAC of both: a changed or forged token is refused
                // before anything is decrypted.
                IdToken.Check(aes.Key, buffer);
                // The first 16 bytes are the IV written by EncryptString.
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // The ciphertext starts at offset 16 and stops 32 bytes before the end, leaving
                // the trailing check bytes out. For an 80-byte token that is bytes 16 to 47.
                using (MemoryStream memoryStream = new MemoryStream(buffer, 16, buffer.Length - 48))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            // Reading through the CryptoStream decrypts and removes the padding.
                            // The text is decoded as UTF-8, matching the StreamWriter used for
                            // encryption.
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces the Base64 tokens that DecryptString accepts: IV, then ciphertext, then what
        /// IdToken.Sign adds, all built with the same key text.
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

                // The encryptor uses the key and IV captured above, so the IV stored in the token
                // is the one that was used.
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // The bytes are taken only after the StreamWriter is disposed. Disposing
                        // it closes the CryptoStream, which writes the final padded block.
                        // MemoryStream.ToArray still works on a closed stream.
                        array = memoryStream.ToArray();
                    }
                }
                // The IV is prepended before signing, so the signature covers both the IV and the
                // ciphertext.
                array = IdToken.Sign(aes.Key, iv.Concat(array).ToArray());
            }

            // The Base64 result can contain '+', '/' and '='. That is why every decrypting action
            // restores '+' from spaces.
            return Convert.ToBase64String(array);
        }

        /// <summary>
        /// Orders the grid rows by idindicador, ascending unless orderDir is "DESC" (compared
        /// without regard to case). The column index does not change the key.
        /// </summary>
        private List<Tb_Indicador> SortTableData(string order, string orderDir, List<Tb_Indicador> data)
        {
            // If sorting throws, this empty list is returned and the grid shows no rows.
            List<Tb_Indicador> sorted = new List<Tb_Indicador>();
            try
            {
                if (order == "0")
                {
                    sorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                        data.OrderByDescending(p => p.idindicador).ToList() :
                        data.OrderBy(p => p.idindicador).ToList();
                }
                else
                {
                    sorted = orderDir.Equals("DESC", StringComparison.CurrentCultureIgnoreCase) ?
                        data.OrderByDescending(p => p.idindicador).ToList() :
                        data.OrderBy(p => p.idindicador).ToList();
                }
            }
            catch (Exception ex)
            {
                db.SaveChanges();
            }

            return sorted;
        }

        /// <summary>
        /// Creates an indicator and its schedule of empty period rows. The returned JSON echoes the
        /// entity, and activo reports the outcome: true on success, false on any exception.
        /// </summary>
        [HttpPost]
        public JsonResult NuevoRegistro([Bind(Include = "idindicador,idfrecuencia,ideje,idsecretaria,programa,nombreindicador,lineabase,aniobase,meta,idsentido,resultado,resulvariacion,observaciones,medioverificacion,path,fecharegistro,idacceso,activo,borrado,aniometa,descindicador,idobjetiv,obj_resnarr")] Tb_Indicador tb_Indicador)
        {
            Tb_Indicador tb = new Tb_Indicador();
            try
            {
               // The GUID is the indicator's public identity, later encrypted into the "code"
               // token.
               Guid id= System.Guid.NewGuid();
                tb_Indicador.guids = id;
                tb_Indicador.fecharegistro = DateTime.Now;
                db.Tb_Indicador.Add(tb_Indicador);
                // Saving first makes the database-generated idindicador available. The period rows
                // below need it as their foreign key.
                db.SaveChanges();
                var ultimoid = tb_Indicador.idindicador;
                List<Frecuencia> lis = new List<Frecuencia>();
                // The schedule depends on idfrecuencia. 3 gives nine rows at months 3, 6, 9 and 12
                // from Mz2022 to Mz2024. 4 gives four rows at months 6 and 12 of 2022 and 2023. 5
                // gives two rows at month 12. Any other value gives none. GetFrecuencia only
                // offers ids 3 to 5.
                switch (tb_Indicador.idfrecuencia)
                {
                    case 3:
                        lis.Add(new Frecuencia { mes = "Mz2022",nomes=3});
                        lis.Add(new Frecuencia { mes = "Jn2022" ,nomes=6});
                        lis.Add(new Frecuencia { mes = "Sp2022" , nomes = 9});
                        lis.Add(new Frecuencia { mes = "Dc2022" , nomes = 12});

                        lis.Add(new Frecuencia { mes = "Mz2023", nomes = 3 });
                        lis.Add(new Frecuencia { mes = "Jn2023", nomes = 6 });
                        lis.Add(new Frecuencia { mes = "Sp2023", nomes = 9 });
                        lis.Add(new Frecuencia { mes = "Dc2023", nomes = 12 });

                        lis.Add(new Frecuencia { mes = "Mz2024", nomes = 3 });
                        break;
                    case 4:
                        lis.Add(new Frecuencia { mes = "Jn2022", nomes = 6 });
                        lis.Add(new Frecuencia { mes = "Dc2022", nomes = 12 });

                        lis.Add(new Frecuencia { mes = "Jn2023", nomes = 6 });
                        lis.Add(new Frecuencia { mes = "Dc2023", nomes = 12 });
                        break;
                    case 5:
                        lis.Add(new Frecuencia { mes = "Dc2022", nomes = 12 });

                        lis.Add(new Frecuencia { mes = "Dc2023", nomes = 12 });
                        break;
                }


                // Each period starts at resultado and resulvariacion 0 with its own GUID. That
                // GUID later names the uploaded file for the period. Each row is saved on its own,
                // so a failure partway leaves the earlier rows stored.
                foreach (Frecuencia f in lis)
                {
                    Guid ids = System.Guid.NewGuid();
                    detalleindicador detalle = new detalleindicador();
                    detalle.idindicador = ultimoid;
                    detalle.resultado = 0;
                    detalle.resulvariacion = 0;
                    detalle.observaciones = "";
                    detalle.mescurso = f.nomes;
                    detalle.descmes = f.mes;
                    detalle.activo = true;
                    detalle.guid = ids;
                    detalle.fecharegistro = DateTime.Now;
                    db.detalleindicadors.Add(detalle);
                    db.SaveChanges();
                }
               
                tb_Indicador.activo= true;
            }
            catch (Exception ex)
            {

                tb_Indicador.activo = false;
            }

            return Json(tb_Indicador);
        }

        /// <summary>
        /// Records this month's progress for an indicator and copies the editable fields onto the
        /// stored indicator. activo in the returned JSON is true on success and false on refusal or
        /// error.
        /// </summary>
        [HttpPost]
        public JsonResult EditaRegistro([Bind(Include = "idindicador,idfrecuencia,ideje,idsecretaria,programa,nombreindicador,lineabase,aniobase,meta,idsentido,resultado,resulvariacion,observaciones,medioverificacion,path,fecharegistro,idacceso,activo,borrado,aniometa,descindicador,idobjetiv,obj_resnarr")] Tb_Indicador tb_Indicador)
        {
            Tb_Indicador tb = new Tb_Indicador();
            try
            {
                // An unknown id makes tb1 null. Using it throws, and the catch reports activo =
                // false.
                Tb_Indicador tb1 = db.Tb_Indicador.Find(tb_Indicador.idindicador);
                // Only an administrator or the indicator's secretaría edits it (the rows GetTableData lists).
                if (User.Identity.GetIdGrupo() != 1 && tb1.idsecretaria != User.Identity.GetIdSecretaria())
                {
                    tb_Indicador.activo = false;
                    return Json(tb_Indicador);
                }
                // Worked example: in March 2024, mes is 3 and anio is "2024". A scheduled row
                // "Mz2024" with mescurso 3 matches, and so would one created here as "032024".
                int mes = int.Parse(DateTime.Now.ToString("MM"));                
                // The period of this month of this year: descmes ends with its year (Dc2023, 122026).
                string anio = DateTime.Now.Year.ToString();
                var existe=  db.detalleindicadors.Where(x => x.idindicador == tb_Indicador.idindicador && x.mescurso == mes && x.descmes.EndsWith(anio)).ToList();            

                // When several rows match, the last one loaded is updated. Its descmes and guid
                // are kept, so any file already uploaded for it stays linked.
                if (existe.Count()>0)
                {
                    var lasmodificacion=existe.LastOrDefault().iddetindic;
                    detalleindicador detalle =db.detalleindicadors.Find(lasmodificacion);
                    detalle.idindicador = tb_Indicador.idindicador;
                    detalle.resultado = tb_Indicador.resultado ?? 0;
                    detalle.resulvariacion = tb_Indicador.resulvariacion ?? 0;
                    detalle.observaciones = tb_Indicador.observaciones;
                    detalle.mescurso =mes;                    
                    detalle.activo = true;
                    db.Entry(detalle).State = EntityState.Modified;
                    db.SaveChanges();
                }
                else
                {
                    // No scheduled period for this month exists, so one is created with descmes in
                    // MMyyyy form (for example "032024"). GetData can read the year from that
                    // form.
                    detalleindicador detalle = new detalleindicador();
                    detalle.idindicador = tb_Indicador.idindicador;
                    detalle.resultado = tb_Indicador.resultado ?? 0;
                    detalle.resulvariacion = tb_Indicador.resulvariacion ?? 0;
                    detalle.observaciones = tb_Indicador.observaciones;
                    detalle.mescurso =mes;                   
                    detalle.descmes = DateTime.Now.ToString("MMyyyy");
                    detalle.guid = System.Guid.NewGuid();
                    detalle.activo = true;
                    detalle.fecharegistro = DateTime.Now;
                    db.detalleindicadors.Add(detalle);
                    db.SaveChanges();                    
                }

                // Only these five fields are copied to the stored indicator. Other posted values,
                // such as meta or nombreindicador, are ignored here.
                tb1.idsentido = tb_Indicador.idsentido;
                tb1.idsecretaria= tb_Indicador.idsecretaria;
                tb1.observaciones= tb_Indicador.observaciones;
                tb1.resultado = tb_Indicador.resultado;
                tb1.resulvariacion = tb_Indicador.resulvariacion;
                db.Entry(tb1).State = EntityState.Modified;
                db.SaveChanges();
                tb_Indicador.activo = true;
            }
            catch (Exception ex)
            {
                tb_Indicador.activo = false;
            }

            return Json(tb_Indicador);
        }

        /// <summary>
        /// Saves progress on one period row identified by its plain numeric id. Returns "1" on
        /// success and "0" on refusal or any error, including a missing row or text that cannot be
        /// parsed.
        /// </summary>
        [HttpPost]
        public JsonResult GuardaAvance(int id,string resultado,string comentario,string variacion)
        {
            try
            {
                resultado=resultado.Replace("%", "");
                variacion=variacion.Replace("%", "");
                double valresul = 0;
                double valvaria = 0;

                if (!string.IsNullOrEmpty(resultado))
                {
                    valresul=Convert.ToDouble(resultado);
                }
                if (!string.IsNullOrEmpty(variacion))
                {
                    valvaria = Convert.ToDouble(variacion);
                }
                // The row is loaded before the permission check because the owning secretaría
                // comes from its indicator.
                detalleindicador detalle = db.detalleindicadors.Find(id);
                // Only an administrator or the indicator's secretaría records its progress.
                if (User.Identity.GetIdGrupo() != 1 && detalle.Tb_Indicador.idsecretaria != User.Identity.GetIdSecretaria())
                {
                    return Json("0");
                }
                detalle.idindicador =detalle.idindicador;
                detalle.resultado =   valresul;
                detalle.resulvariacion = valvaria;
                detalle.observaciones = comentario;
                detalle.mescurso = detalle.mescurso;            
                detalle.activo = true;
                db.Entry(detalle).State = EntityState.Modified;
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                return Json("0");
            }
            return Json("1");
        }


        /// <summary>
        /// Returns the period history of the indicator in the token (the "ids" column of
        /// GetTableData), ordered by row id, which is creation order.
        /// </summary>
        public JsonResult GetData(string idindicador)
        {
            idindicador = idindicador.Replace(' ', '+');
            var desencriptado = DecryptString(getkey(), idindicador);
            int id =int.Parse(desencriptado);
            var historico=(db.detalleindicadors.Where(x => x.idindicador == id).ToList()).OrderBy(x=>x.iddetindic);
            List<DetalleIndicadorPmd> det = new List<DetalleIndicadorPmd>();
            foreach(var x in historico)
            {
                // The month name comes from the server's current culture and is upper-cased.
                // mescurso must be 1 to 12, or GetMonthName throws.
                string str = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(x.mescurso).ToUpper();
                DetalleIndicadorPmd det1 = new DetalleIndicadorPmd();
                det1.iddetindic = x.iddetindic;
                det1.secreatria = x.Tb_Indicador.CatSecretarias.descripcion;
                det1.indicador = x.Tb_Indicador.nombreindicador;
                det1.lineabase = x.Tb_Indicador.lineabase.ToString();
                det1.meta = x.Tb_Indicador.meta.ToString()+"%";
                det1.resultado = x.resultado.ToString();
                det1.resulvariacion = x.resulvariacion.ToString()+"%";
                // captura marks a row as editable when its mescurso equals the current month
                // number. The year is not compared.
                int mes = int.Parse(DateTime.Now.ToString("MM"));
                det1.captura =false;
                det1.idgrupo=User.Identity.GetIdGrupo();
                if (mes == x.mescurso)
                {
                    det1.captura = true;
                }
                det1.desmes = x.descmes.ToString();
                // The year is read from characters 2 to 5 of descmes. That works for both stored
                // forms: "Dc2023" gives "2023" and "122026" gives "2026". descmes shorter than six
                // characters throws.
                det1.mescurso = str+" "+x.descmes.ToString().Substring(2,4);
                det1.path = x.path;
                // code is the row's own token, which UploadFile and getDocument decrypt.
                det1.code=EncryptString(getkey(), x.iddetindic.ToString());                
                det1.observaciones= x.observaciones;

                det.Add(det1);
            }

            return Json(det);
        }

        public ActionResult Inicio()
        {
            return View();
        }
        public ActionResult Indicador()
        {
            return View();
        }
        /// <summary>
        /// Active ejes ordered by description. The SelectList is rebuilt over its items so the JSON
        /// holds plain Value/Text pairs.
        /// </summary>
        public JsonResult GetEje()
        {
            var s = new SelectList(db.CatEjes.Where(x=>x.activo==true).OrderBy(c => c.descripcion), "ideje", "descripcion");
            var datos = new SelectList(s.ToList(), "Value", "Text");
            return Json(datos, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Active secretarías for a dropdown, shaped as Value/Text pairs like the other catalog
        /// lookups.
        /// </summary>
        public JsonResult GetSecretarias()
        {
            var prev = db.CatSecretarias.Where(x=>x.estatus==true).ToList();
            var s = new SelectList(prev.OrderBy(c => c.descripcion), "idSecretaria", "descripcion");
            var datos = new SelectList(s.ToList(), "Value", "Text");
            return Json(datos, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetSentidoIndicador()
        {
            var s = new SelectList(db.CatSentidoInd.Where(x=>x.activo==true).OrderBy(c => c.descripcion), "idsentido", "descripcion");
            var datos = new SelectList(s.ToList(), "Value", "Text");
            return Json(datos, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Only frequency ids 3 to 5, the same ones NuevoRegistro turns into a schedule.
        /// </summary>
        public JsonResult GetFrecuencia()
        {
            var s = new SelectList(db.CatFrecuenciaMeds.Where(x=>x.activo==true && x.idfrecuencia >=3 && x.idfrecuencia <=5).OrderBy(c => c.idfrecuencia), "idfrecuencia", "descripcion");
            var datos = new SelectList(s.ToList(), "Value", "Text");
            return Json(datos, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Releases the shared context together with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stores an evidence file for one period row and saves its progress values. Error.IdError
        /// is 1 when saved, 2 when a file already exists and remplazo is false, and 0 for a
        /// rejected type, an exception, or a request without a non-empty file.
        /// </summary>
        [HttpPost]
        public JsonResult UploadFile(string idindicador, bool remplazo, string resultado, string comentario, string variacion)
        {
            Error err = new Error();
            try
            {
                string NombreFile = "";
               
                idindicador=idindicador.Replace(' ', '+');
                var desencriptado = DecryptString(getkey(), idindicador);
                int id = int.Parse(desencriptado);
                detalleindicador detalle = db.detalleindicadors.Find(id); 
                HttpFileCollectionBase fileCollection = Request.Files;

                HttpFileCollectionBase Files = Request.Files;
                // The loop returns on the first file that has content, so at most one file per
                // request is stored.
                for (int i = 0; i < fileCollection.Count; i++)
                {
                   
                    HttpPostedFileBase file = fileCollection[i];
                    string filename = fileCollection.AllKeys[i].ToString();
                    NombreFile = file.FileName;

                    if (file != null && file.ContentLength > 0)
                    {
                        var path = "";
                        var dir = "";
                        // Files go to UploadedFiles\<year>\<month>\, with the month not
                        // zero-padded (for example 2024\3\). This folder path is stored in
                        // detalle.path and used by getDocument.
                        dir = DateTime.Now.Year + @"\" + DateTime.Now.Month + @"\";
                        path = "\\" + dir;                       
                        string saveLocation = System.IO.Path.Combine(Server.MapPath("~/UploadedFiles//" + path));
                        string saveLocation1 = System.IO.Path.Combine(Server.MapPath("~/UploadedFiles//" + path));

                        if (!System.IO.Directory.Exists(saveLocation))
                        {
                            System.IO.Directory.CreateDirectory(saveLocation);
                        }
                        int fileSize = file.ContentLength;
                        string contentType = file.ContentType;
                        byte[] fileBytes = new byte[] { };

                        using (System.IO.BinaryReader theReader = new System.IO.BinaryReader(file.InputStream))
                        {
                            fileBytes = theReader.ReadBytes(file.ContentLength);
                        }
                        // The upload is packed into a one-entry ZIP archive in memory. The bytes
                        // are that ZIP, even though the file on disk is given a ".gz" name.
                        var result = _comprimirArchivo(file.FileName, fileBytes);

                        bool EsCorrecto = false;
                        var extFile = Path.GetExtension(NombreFile);
                        // Allowed extensions are .doc, .docx, .xls, .xlsx, .pptx and .pdf,
                        // compared without regard to case. Any other extension returns IdError 0.
                        switch (extFile.ToLower())
                        {
                            case ".doc":
                                EsCorrecto = true;
                                break;
                            case ".docx":
                                EsCorrecto = true;
                                break;
                            case ".xlsx":
                                EsCorrecto = true;
                                break;
                            case ".pptx":
                                EsCorrecto = true;
                                break;
                            case ".pdf":
                                EsCorrecto = true;
                                break;
                            case ".xls":
                                EsCorrecto = true;
                                break;
                            default:
                                EsCorrecto = false;
                                err.IdError = 0;
                                err.Desc = "Archivo no compatible!.";
                                return Json(err, JsonRequestBehavior.AllowGet);
                        }

                        if (EsCorrecto)
                        {
                            // The stored name is the period's GUID, so each period holds at most
                            // one file. A new upload overwrites the old file only when remplazo is
                            // true.
                            var fileInfo = new FileInfo(saveLocation1+detalle.guid+".gz");
                            bool exists = fileInfo.Exists;                           
                            if (remplazo)
                            {
                                exists = false;                                                      
                            }
                            if (exists)
                            {
                                err.IdError = 2;
                                err.Desc = "Existe un archivo cargado, ¿desea reemplazarlo?";
                                return Json(err, JsonRequestBehavior.AllowGet);
                            }
                            
                            System.IO.FileStream fx = new System.IO.FileStream(saveLocation1 + detalle.guid + ".gz", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                            fx.Write(result, 0, result.Length);
                            fx.Close();
                            result = null;

                            // The MIME type and original name are saved so that getDocument can
                            // serve the file back as it was uploaded.
                            detalle.tipo = MimeMapping.GetMimeMapping(NombreFile);
                             detalle.path = saveLocation;
                            detalle.nombrearchivo = NombreFile;
                            // Same parsing as GuardaAvance: percent signs are stripped, an empty
                            // value counts as 0, and the current culture is used.
                            resultado= resultado.Replace("%", "");
                            variacion = variacion.Replace("%", "");

                            double valresul = 0;
                            double valvaria = 0;

                            if (!string.IsNullOrEmpty(resultado))
                            {
                                valresul = Convert.ToDouble(resultado);
                            }
                            if (!string.IsNullOrEmpty(variacion))
                            {
                                valvaria = Convert.ToDouble(variacion);
                            }

                            detalle.resultado = valresul;
                            detalle.resulvariacion = valvaria;                           
                            detalle.observaciones = comentario;
                            detalle.activo = true;
                            db.Entry(detalle).State = EntityState.Modified;
                            db.SaveChanges();                          
                          
                            err.IdError = 1;
                            err.Desc = "Archivo guardado correctamente!.";
                            return Json(err, JsonRequestBehavior.AllowGet);
                        }
                        else
                        {
                            err.IdError = 0;                            
                            err.Desc = "Archivos No Valido!! (" + NombreFile + ")";
                            return Json(err, JsonRequestBehavior.AllowGet);
                        }
                    }
                   

                }
            }
            catch (Exception ex)
            {
                err.IdError = 0;
                err.Desc = ex.Message;
                return Json(err, JsonRequestBehavior.AllowGet);
            }
            // Reached only when no posted file had content.
            err.IdError = 0;
            err.Desc = "Error!.";
            return Json(err, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sends back the file stored for the period row in the token. An unknown row, a missing
        /// file or a bad token all end as 404.
        /// </summary>
        public ActionResult getDocument(string name)
        {
            try
            {
                List<SourceFile> list = new List<SourceFile>();

                byte[] archiveObjet = null;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (ZipArchive zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        foreach (SourceFile file in list)
                        {
                            ZipArchiveEntry zipFile = zipArchive.CreateEntry(file.Name + "." + file.Extension);

                            using (MemoryStream originalFileMemoryStream = new MemoryStream(file.FileBytes))
                            {
                                using (Stream entryStream = zipFile.Open())
                                {
                                    originalFileMemoryStream.CopyTo(entryStream);
                                }
                            }
                        }
                    }

                    archiveObjet = memoryStream.ToArray();
                }



                name = name.Replace(' ', '+');
                var desencriptado = DecryptString(getkey(), name);
                int id = int.Parse(desencriptado);
                detalleindicador Archivo = db.detalleindicadors.Find(id);
                if (Archivo == null)
                {
                    return HttpNotFound();
                }
                string path=Archivo.path;
                // The read path is rebuilt exactly as UploadFile wrote it: the stored folder, then
                // the GUID, then ".gz".
                byte[] archiveObject = System.IO.File.ReadAllBytes(Archivo.path+Archivo.guid+".gz");

                archiveObject =_descomprimirArchivo(archiveObject);
                var result = new FileContentResult(archiveObject, Archivo.tipo);

                // Inline disposition lets the browser display the file when it can. Downloads keep
                // the original upload name.
                ContentDisposition cd = new ContentDisposition
                {
                    Inline = true,
                    FileName = Archivo.nombrearchivo
                };

                Response.Headers.Add("Content-Disposition", cd.ToString());

                return result;
            }
            catch (Exception ex)
            {
            }

            return HttpNotFound();
        }

        /// <summary>
        /// Unpacks a ZIP from memory. Every entry is read, but only the last one's bytes are
        /// returned, and null comes back for an archive with no entries. Archives from
        /// _comprimirArchivo hold exactly one entry.
        /// </summary>
        private byte[] _descomprimirArchivo(byte[] data)
        {
            byte[] result = null;

            using (MemoryStream zipFileMemoryStream = new MemoryStream(data))
            {
                using (ZipArchive zipFile = new ZipArchive(zipFileMemoryStream))
                {
                    foreach (var entry in zipFile.Entries)
                    {
                        using (var unzippedEntryStream = entry.Open())
                        {
                            // Copies in 16 KB chunks until Read returns 0.
                            byte[] buffer = new byte[16384];
                            using (MemoryStream ms = new MemoryStream())
                            {
                                int read;
                                while ((read = unzippedEntryStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    ms.Write(buffer, 0, read);
                                }

                                result = ms.ToArray();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps data in a ZIP archive with one entry named fileName.
        /// </summary>
        private byte[] _comprimirArchivo(string fileName, byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true so that the MemoryStream survives the archive's disposal. The
                // archive writes its central directory only on dispose, so ToArray has to run
                // after this block.
                using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    var fileInArchive = archive.CreateEntry(fileName);

                    using (MemoryStream originalFileStream = new MemoryStream(data))
                    {
                        using (var entryStream = fileInArchive.Open())
                        {
                            originalFileStream.CopyTo(entryStream);
                        }
                    }
                }

                return ms.ToArray();
            }
        }
    }
}
