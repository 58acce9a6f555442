/*
 * Attaches one document to an indicator record and serves it back. The record id reaches the
 * browser as an AES-encrypted, signed Base64 token built by EncryptString, and DecryptString turns
 * it back into an id before Tb_Indicador is looked up. Both use a key string read by getkey from
 * the Parametros table, so tokens only decode while that row is unchanged. Uploads are zipped in
 * memory by _comprimirArchivo and written under a year\month folder as the record's guids value
 * plus ".gz"; the record then gets the MIME type, folder and original name, which getDocument
 * reads back before unzipping with _descomprimirArchivo.
 */
using Indicadores.Models;
using Indicadores.Models.PDM;
using Indicadores.Models.Sistema;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Indicadores.Controllers
{

    public class ArchivosController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by getkey, the Find lookups and the
        /// SaveChanges in the upload action.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        // GET: Archivos
        public ActionResult Index()
        {
            return View();
        }


        [HttpGet]
        public ActionResult UploadFile()
        {
            
            // The view receives a token for the fixed value "22", made the same way as every other
            // id token, so the posted idindicador can go through DecryptString.
            ViewBag.encryptedString = EncryptString(getkey(),"22");
            return View();
        }

        public static string EncryptString(string key, string plainText)
        {
            byte[] iv;
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // Aes accepts only 16, 24 or 32 key bytes, so the parameter string must encode to
                // one of those lengths in UTF-8 or this setter throws.
                aes.Key = Encoding.UTF8.GetBytes(key);
                // A new random IV for each token; it goes in front of the ciphertext.
                iv = aes.IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(cs))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Disposing the StreamWriter also closes the CryptoStream, which writes
                        // the final padded block, so the array is read only after that to hold the
                        // whole ciphertext.
                        array = memoryStream.ToArray();
                    }
                }
                // The IV goes first, then the ciphertext; DecryptString reads what Sign returns as
                // 16 IV bytes, ciphertext, then 32 trailing bytes.
                array = IdToken.Sign(aes.Key, iv.Concat(array).ToArray());
            }

            return Convert.ToBase64String(array);
        }
        [HttpPost]

        public JsonResult UploadFile(string idindicador , bool remplazo)
        {
            Error opt = new Error();
            try
            {
                    string name = "";
                // Base64 may contain '+', which URL and form decoding turns into a space; putting
                // it back lets Convert.FromBase64String parse the token.
                idindicador = idindicador.Replace(' ', '+');
                string decryptedString = DecryptString(getkey(), idindicador);
                int ids = int.Parse(decryptedString);
                // A token that doesn't decrypt to an integer makes int.Parse throw, and a missing
                // row leaves ind null so the later ind.guids throws; either way the catch answers
                // with IdError 0 and the exception message.
                Tb_Indicador ind = db.Tb_Indicador.Find(ids);

                HttpFileCollectionBase files = Request.Files;

                var listdocumentos = Request.Files;
                // Every branch that handles a file with content returns, so the first non-empty
                // file decides the reply; empty files are skipped, and if none has content the
                // loop ends at the generic "Error!." reply.
                for (int i = 0; i< files.Count; i++ )
                {
                    HttpPostedFileBase file = files[i];
                    string cual = files.AllKeys[i].ToString();

                    name = file.FileName;
                    
                    if (file != null && file.ContentLength > 0)
                    {
                        string estruct = "";
                        // The month isn't zero-padded: a file sent in month 3 goes under
                        // UploadedFiles\<year>\3\, and the trailing backslash lets the file name
                        // be appended directly later.
                        string custom = DateTime.Now.Year.ToString() + "\\" + DateTime.Now.Month.ToString() + "\\";
                        estruct = estruct + "\\" + custom;

                        // Path.Combine with an extra empty segment returns the same path, so
                        // customPathSP and customPathFT name the same folder: one is stored on the
                        // record, the other used to write the file.
                        string customPathSP = Path.Combine(Server.MapPath("~/UploadedFiles//" + estruct + "")); //  una ruta de carga para que los usuarios pueda guardar sus archivos
                        string customPathFT = Path.Combine(Server.MapPath("~/UploadedFiles//" + estruct + ""), ""); //  una ruta de carga para que los usuarios pueda guardar sus archivos
                        if (!Directory.Exists(customPathSP))
                        {
                            Directory.CreateDirectory(customPathSP);
                        }
                        int fileSize = file.ContentLength;
                        string fileType = file.ContentType;

                        byte[] sentFile = new Byte[0];

                        // Create a new Binary Reader 
                        using (BinaryReader binFile = new BinaryReader(file.InputStream))
                        {
                            // Read Binary File 
                            sentFile = binFile.ReadBytes(file.ContentLength);
                        }
                        byte[] sentFileC = new Byte[0];
                        
                        // Compression runs before the extension check, so a file with a rejected
                        // extension is still read and zipped before the reply is sent.
                        sentFileC = _comprimirArchivo(file.FileName,sentFile);

                        bool allow = false;

                        string ext = Path.GetExtension(name);

                        // Only .doc, .docx, .xls, .xlsx, .pptx and .pdf pass, compared
                        // case-insensitively; anything else, including a name with no extension,
                        // gets IdError 0 at once.
                        switch (ext.ToLower())
                        {
                            case ".doc":
                                allow = true;
                                break;
                            case ".docx":
                                allow = true;
                                break;
                            case ".xlsx":
                                allow = true;
                                break;
                            case ".pptx":
                                allow = true;
                                break;
                            case ".pdf":
                                allow = true;
                                break;
                            case ".xls":
                                allow = true;
                                break;
                            default:
                                allow = false;
                                opt.IdError = 0;
                                opt.Desc = "Archivo no compatible!.";
                                return Json(opt, JsonRequestBehavior.AllowGet);
                        }
                        if (allow)
                        {
                            // The stored file is named by the record's guids value, not the
                            // upload's name, so each indicator has one slot per year\month folder
                            // and a new upload lands in the same slot.
                            FileInfo fileInfo = new FileInfo(customPathFT + ind.guids + ".gz");
                            bool archivo = fileInfo.Exists;

                           
                            // With remplazo set the existence check is ignored; without it an
                            // existing file gets IdError 2 so the client can ask and post again
                            // with remplazo true.
                            if (remplazo)
                            {
                                archivo = false;
                            }

                            if (archivo)
                            {
                                opt.IdError = 2;
                                opt.Desc = "Existe un archivo cargado, ¿desea reemplazarlo?";
                                return Json(opt, JsonRequestBehavior.AllowGet);
                            }
                            else
                            {
                                // FileMode.Create truncates an existing file, which is how a
                                // confirmed replacement overwrites the earlier upload.
                                FileStream fs = new FileStream(customPathFT + ind.guids + ".gz", FileMode.Create, FileAccess.ReadWrite);
                                fs.Write(sentFileC, 0, sentFileC.Length);
                                fs.Close();
                                sentFileC = null; //limpiando de memoria

                                // The MIME type comes from the original name's extension and is
                                // later sent back by getDocument as the response content type.
                                ind.tipo = MimeMapping.GetMimeMapping(name);
                                ind.path = customPathSP;
                                ind.nombrearchivo = name;

                                db.Entry(ind).State = EntityState.Modified;
                                db.SaveChanges();

                                opt.IdError = 1;
                                opt.Desc = "Archivo guardado correctamente!.";

                                return Json(opt, JsonRequestBehavior.AllowGet);
                            }
                        }
                        else
                        {
                            opt.IdError = 0;
                            opt.Desc = "Archivos No Valido!! (" + name + ")";

                            return Json(opt, JsonRequestBehavior.AllowGet);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // IdError 0 marks every failure, 1 a saved file and 2 an existing file awaiting
                // confirmation.
                opt.IdError = 0;
                opt.Desc = ex.Message;

                return Json(opt, JsonRequestBehavior.AllowGet);
            }
            opt.IdError = 0;
            opt.Desc = "Error!.";

            return Json(opt, JsonRequestBehavior.AllowGet);
        }


        public ActionResult getDocument(String name)
        {
            try
            {
                List<SourceFile> list = new List<SourceFile>(); // lista de fuentes

                byte[] zip = null;


                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                    {
                        foreach (SourceFile sourceFile in list)
                        {

                            var zipArchiveEntry = archive.CreateEntry(sourceFile.Name + "." + sourceFile.Extension);


                            using (var originalFileStream = new MemoryStream(sourceFile.FileBytes))
                            {
                                using (Stream zipStream = zipArchiveEntry.Open())
                                {
                                    originalFileStream.CopyTo(zipStream);
                                }
                            }
                        }
                    }

                    zip = (memoryStream.ToArray());
                }

                //Obtener
                name = name.Replace(' ', '+');
                // The same token format as the upload action: spaces restored to '+', then
                // decrypted to the indicator id.
                string decryptedString = DecryptString(getkey(), name);
                int ids = int.Parse(decryptedString);
                Tb_Indicador ind = db.Tb_Indicador.Find(ids);

                if (ind == null)
                {

                    return HttpNotFound();

                }

                string ruta = ind.path;

                // The path is rebuilt from the stored folder and guids exactly as the upload wrote
                // it; a missing file throws and ends in the HttpNotFound below.
                byte[] bytes = System.IO.File.ReadAllBytes(ind.path + ind.guids + ".gz");

                bytes = _descomprimirArchivo(bytes);
                var contentFile = new FileContentResult(bytes, ind.tipo);

                var customCD = new System.Net.Mime.ContentDisposition
                {
                    Inline = true,
                    FileName = ind.nombrearchivo
                };

                // Inline asks the browser to display the document rather than save it, under the
                // original upload name.
                Response.Headers.Add("Content-Disposition", customCD.ToString());
                return contentFile;
            }
            catch (Exception ex)
            {

            }
            // Reached only after an exception, so a bad token, unreadable file or failed unzip all
            // look like a missing document.
            return HttpNotFound();
        }

        public string getkey()
        {
            // Parameter row 2 holds the key string; if that row is missing Find returns null and
            // reading descripcion throws.
            return db.Parametros.Find(2).descripcion;
        }


        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            // Base64 decoding happens before the signature check, so a token that isn't valid
            // Base64 throws FormatException here.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                // The token is IV, ciphertext and an HMAC of both: a changed or forged token is refused
                // before anything is decrypted.
                IdToken.Check(aes.Key, buffer);
                // The first 16 bytes are the IV that EncryptString placed in front of the
                // ciphertext.
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // Skipping 16 bytes and leaving out 48 in total keeps only the ciphertext: 16 IV
                // bytes at the front and 32 trailing bytes at the end are excluded, so a 64-byte
                // token yields 16 bytes of ciphertext.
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



        private byte[] _descomprimirArchivo(byte[] data)
        {
            byte[] archivo = null;
            using (var stream = new MemoryStream(data))
            {
                using (var zip = new ZipArchive(stream))
                {
                    // Each entry overwrites archivo, so the last entry's bytes are returned;
                    // archives from _comprimirArchivo hold exactly one entry.
                    foreach (var entry in zip.Entries)
                    {
                        // Get the stream of the attachment
                        using (var reader = entry.Open())
                        {
                            // Entries are copied in 16 KB chunks until Read returns 0, since an
                            // entry stream's length isn't known in advance.
                            var dimension = 16 * 1024;
                            byte[] buffer = new byte[dimension];

                            using (MemoryStream ms = new MemoryStream())
                            {
                                int read;

                                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    ms.Write(buffer, 0, read);
                                }
                                archivo = ms.ToArray();
                            }

                        }
                    }

                }
            }
            
            // Null when the archive has no entries.
            return archivo;
        }

        private byte[] _comprimirArchivo(string fileName, byte[] data)
        {
            using (var outStream = new MemoryStream())
            {
                // leaveOpen is true so outStream stays usable after the archive is disposed.
                using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true))
                {
                    var fileInArchive = archive.CreateEntry(fileName);
                    using (var originalFileStream = new MemoryStream(data))
                    {
                        using (var entryStream = fileInArchive.Open())
                        {
                            originalFileStream.CopyTo(entryStream);
                        }
                    }
                }

                // ToArray runs after the archive's using block, because disposing the archive is
                // what writes its central directory; reading earlier would give an incomplete zip.
                return outStream.ToArray();
            }
        }
    }

}
