/*
 * Drives the municipal plan end to end: indicators and their period history, monthly progress with
 * evidence files, an indicator's attachments, and the audit log's before-and-after detail. Most
 * tests create their own indicator through NuevoIndicador, which posts NuevoRegistro and then
 * finds the new row in GetTableData by its Guid-made name. That row's ids, idindicador and code,
 * plus the history's iddetindic, are what the other endpoints receive. Several expectations follow
 * today's month and year through the captura flag. Uploads answer in JSON, where IdError 1 means
 * saved, 2 an existing file awaiting confirmation, and 0 a refused type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Indicadores.Tests
{
    /// <summary>
    /// Municipal plan (PlanMunicipal/Inicio, Indicador), attachments (Archivos/UploadFile) and the audit
    /// log (Bitacora/Index), driven through the endpoints the way their pages call them.
    /// Every test works on rows it creates itself, named with a fresh Guid.
    /// </summary>
    public class PlanTests
    {
        /// <summary>
        /// Keys are the first two letters of a quarterly period's desmes. A period from any other
        /// month would throw KeyNotFoundException in the first test.
        /// </summary>
        static readonly Dictionary<string, int> Meses = new Dictionary<string, int>
        {
            { "Mz", 3 }, { "Jn", 6 }, { "Sp", 9 }, { "Dc", 12 }
        };

        /// <summary>
        /// Twelve hex digits of a fresh Guid keep names distinct across tests and runs, so a table
        /// search on one finds only its own row.
        /// </summary>
        static string Unico(string prefijo)
        {
            return prefijo + " " + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>PlanMunicipal/Indicador's form posted to NuevoRegistro; returns the indicator's row of GetTableData.</summary>
        static JToken NuevoIndicador(HttpClient client, string nombre, string idfrecuencia = "3")
        {
            // Every field except the name and frequency is fixed, and the first test's
            // expectations come from them: idsecretaria 13, meta 60 and idsentido 1. The tests use
            // idfrecuencia 3 as quarterly, which writes nine periods, and 1 as monthly, which
            // writes none.
            var creado = client.Post("PlanMunicipal/NuevoRegistro",
                "activo", "true", "borrado", "false", "ideje", "1", "idsecretaria", "13",
                "programa", "E002 Gobierno digital", "nombreindicador", nombre,
                "descindicador", "Indicador de prueba", "obj_resnarr", "Resumen de prueba",
                "lineabase", "20", "aniobase", "2021", "meta", "60", "aniometa", "2024",
                "idsentido", "1", "idfrecuencia", idfrecuencia,
                "medioverificacion", "Reporte de prueba", "observaciones", "").Json();
            Assert.True((bool)creado["activo"]);
            Assert.True((int)creado["idindicador"] > 0);
            return Fila(client, nombre);
        }

        static JToken Fila(HttpClient client, string nombre)
        {
            var tabla = client.DataTables("PlanMunicipal/GetTableData", search: nombre);
            // The search may also match longer names that contain this one, so the row is picked
            // by exact name. Single throws if none or several remain.
            return tabla["data"].Single(x => (string)x["nombreindicador"] == nombre);
        }

        static JArray Historial(HttpClient client, JToken fila)
        {
            // GetData is keyed by the row's ids value, while EditaRegistro below takes
            // idindicador. The cast throws if the answer isn't a JSON array.
            var respuesta = client.Post("PlanMunicipal/GetData", "idindicador", (string)fila["ids"]);
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return (JArray)respuesta.Json();
        }

        static JToken EditaRegistro(HttpClient client, JToken fila, string resultado, string idsecretaria = "13", string idsentido = "1")
        {
            // resulvariacion and observaciones are fixed here, which is why the tests later expect
            // "Editado" in the edited period.
            return client.Post("PlanMunicipal/EditaRegistro", "idindicador", (string)fila["idindicador"],
                "idsecretaria", idsecretaria, "idsentido", idsentido, "resultado", resultado,
                "resulvariacion", "5", "observaciones", "Editado").Json();
        }

        /// <summary>A multipart POST as the pages' FormData sends it (fields, then the file).</summary>
        static JToken Sube(HttpClient client, string url, string archivo, byte[] contenido, params string[] campos)
        {
            var form = new MultipartFormDataContent();
            for (int i = 0; i < campos.Length; i += 2)
            {
                var campo = new ByteArrayContent(Encoding.UTF8.GetBytes(campos[i + 1]));
                // The name is quoted by hand so the part header carries name="..." the way a
                // browser writes it.
                campo.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + campos[i] + "\"" };
                form.Add(campo);
            }
            var parte = new ByteArrayContent(contenido);
            parte.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"archivo\"", FileName = "\"" + archivo + "\"" };
            // Only a .pdf name gets application/pdf; everything else is sent as
            // application/octet-stream. So when a .docx comes back as Docx, the server has not
            // taken the type from this header.
            parte.Headers.ContentType = new MediaTypeHeaderValue(archivo.EndsWith(".pdf") ? "application/pdf" : "application/octet-stream");
            form.Add(parte);
            var respuesta = client.PostAsync(url, form).Result;
            // Refusals still come back as 200; the outcome is in the JSON's IdError and Desc.
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return respuesta.Json();
        }

        /// <summary>
        /// Returns the raw bytes so tests can compare a download byte for byte with what they
        /// uploaded.
        /// </summary>
        static byte[] Documento(HttpClient client, string url)
        {
            var respuesta = client.Get(url);
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return respuesta.Content.ReadAsByteArrayAsync().Result;
        }

        const string Docx = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        static byte[] Bytes(string texto)
        {
            return Encoding.UTF8.GetBytes(texto);
        }

        [Fact]
        public void IndicadorDelPlan_SeCreaYSeVeSuHistorialReportePdfYEdicion()
        {
            var client = App.SignIn();
            var nombre = Unico("Indicador PMD");
            var fila = NuevoIndicador(client, nombre);
            // These are how the table renders the fixed values NuevoIndicador posted: secretaría
            // 13, meta 60 and sentido 1.
            Assert.Equal("Secretaría de Administración", (string)fila["secretaria"]);
            Assert.Equal("60%", (string)fila["meta"]);
            Assert.Equal("Ascendente", (string)fila["sentido"]);

            // quarterly: the nine periods NuevoRegistro writes; capture is open only for the current month
            var historial = Historial(client, fila);
            Assert.Equal(9, historial.Count);
            foreach (var periodo in historial)
                Assert.Equal(Meses[((string)periodo["desmes"]).Substring(0, 2)] == DateTime.Now.Month, (bool)periodo["captura"]);

            // The report is addressed by the row's code value under the query name cf_d4k_f4.
            var reporte = client.Get("PlanMunicipal/ReporteAnace?cf_d4k_f4=" + Uri.EscapeDataString((string)fila["code"]));
            Assert.Equal(HttpStatusCode.OK, reporte.StatusCode);
            Assert.Contains(nombre, reporte.Text());
            Assert.Contains("Reporte de prueba", reporte.Text());

            var pdf = Documento(client, "Home/PdfPmd?codigo=" + Uri.EscapeDataString((string)fila["ids"]));
            // A PDF starts with the four bytes %PDF.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));

            // Moves the indicator to secretaría 14 and sentido 2 with result 45, which the re-read
            // row below checks.
            var editado = EditaRegistro(client, fila, "45", "14", "2");
            Assert.True((bool)editado["activo"]);
            fila = Fila(client, nombre);
            Assert.Equal("Secretaría de Obras Públicas", (string)fila["secretaria"]);
            Assert.Equal("Descendente", (string)fila["sentido"]);
            Assert.Equal("45%", (string)fila["resultado"]);
            // The last capturable period is this month's. The edit makes sure one exists even
            // outside quarter months, as the next test shows.
            var mes = Historial(client, fila).Last(x => (bool)x["captura"]);
            Assert.Equal("45", (string)mes["resultado"]);
            Assert.Equal("Editado", (string)mes["observaciones"]);
            // the edit lands on this year's period; earlier years' periods of the same month keep theirs
            Assert.EndsWith(DateTime.Now.Year.ToString(), (string)mes["desmes"]);
            Assert.All(Historial(client, fila).Where(x => !((string)x["desmes"]).EndsWith(DateTime.Now.Year.ToString())),
                x => Assert.Equal("0", (string)x["resultado"]));

            // now of Obras Públicas: a user of another secretaría neither edits it nor records its progress
            var otro = App.SignIn(App.Capturista, App.CapturistaPassword);
            // After the move to secretaría 14, the capturista account is refused: EditaRegistro
            // answers activo false, GuardaAvance answers "0", and the stored 45 stays.
            Assert.False((bool)EditaRegistro(otro, fila, "99")["activo"]);
            Assert.Equal("0", (string)otro.Post("PlanMunicipal/GuardaAvance", "id", (string)mes["iddetindic"],
                "resultado", "99", "comentario", "Ajeno", "variacion", "1").Json());
            Assert.Equal("45", (string)Historial(client, fila).Last(x => (bool)x["captura"])["resultado"]);
        }

        [Fact]
        public void IndicadorSinPeriodoEnElMes_AlEditarloGanaElMesYSuHistorialSigueAbriendo()
        {
            // An indicator with no period in the current month (any quarterly one outside Mar/Jun/Sep/Dec;
            // here a monthly one, which NuevoRegistro gives no periods): EditaRegistro adds the month's row.
            var client = App.SignIn();
            var fila = NuevoIndicador(client, Unico("Indicador PMD mensual"), "1");
            Assert.Empty(Historial(client, fila));

            // A monthly indicator starts with an empty history. The edit creates the single row
            // for the current month and writes the result into it.
            Assert.True((bool)EditaRegistro(client, fila, "12")["activo"]);
            var historial = Historial(client, fila);
            var mes = Assert.Single(historial);
            Assert.True((bool)mes["captura"]);
            Assert.Equal("12", (string)mes["resultado"]);
            Assert.EndsWith(DateTime.Now.Year.ToString(), (string)mes["mescurso"]);

            Assert.Equal("1", (string)client.Post("PlanMunicipal/GuardaAvance", "id", (string)mes["iddetindic"],
                "resultado", "15", "comentario", "Avance del mes", "variacion", "1").Json());
            Assert.Equal("15", (string)Historial(client, fila).Single()["resultado"]);
            // Here the capturista's save succeeds, unlike in the first test, because this
            // indicator stays in secretaría 13, EditaRegistro's default.
            Assert.Equal("1", (string)App.SignIn(App.Capturista, App.CapturistaPassword).Post("PlanMunicipal/GuardaAvance",
                "id", (string)mes["iddetindic"], "resultado", "16", "comentario", "Avance del mes", "variacion", "1").Json());
        }

        [Fact]
        public void AvanceDelMes_SinYConEvidencia_SeVeEnElHistorialYLaEvidenciaSeAbreYSeReemplaza()
        {
            var client = App.SignIn();
            var fila = NuevoIndicador(client, Unico("Indicador PMD avance"));
            EditaRegistro(client, fila, "0"); // makes sure the current month has its period
            var mes = Historial(client, fila).Last(x => (bool)x["captura"]);

            // without a file
            Assert.Equal("1", (string)client.Post("PlanMunicipal/GuardaAvance", "id", (string)mes["iddetindic"],
                "resultado", "30%", "comentario", "Sin evidencia", "variacion", "2%").Json());
            var guardado = Historial(client, fila).Single(x => (int)x["iddetindic"] == (int)mes["iddetindic"]);
            // The stored result drops the % from "30%", while resulvariacion keeps "2%" as sent.
            Assert.Equal("30", (string)guardado["resultado"]);
            Assert.Equal("2%", (string)guardado["resulvariacion"]);
            Assert.Equal("Sin evidencia", (string)guardado["observaciones"]);
            Assert.True(string.IsNullOrEmpty((string)guardado["path"]));

            // with an evidence file
            var code = (string)mes["code"];
            var primero = Bytes("%PDF-1.4 evidencia " + Guid.NewGuid());
            var respuesta = Sube(client, "PlanMunicipal/UploadFile", "evidencia.pdf", primero,
                "idindicador", code, "remplazo", "false", "resultado", "35", "comentario", "Con evidencia", "variacion", "3");
            Assert.Equal(1, (int)respuesta["IdError"]);
            guardado = Historial(client, fila).Single(x => (int)x["iddetindic"] == (int)mes["iddetindic"]);
            Assert.Equal("35", (string)guardado["resultado"]);
            Assert.Equal("Con evidencia", (string)guardado["observaciones"]);
            Assert.False(string.IsNullOrEmpty((string)guardado["path"]));
            // Opens the document by the code of the re-read period. The later downloads use the
            // code taken before the upload, so both must name the same file.
            var abrir = client.Get("PlanMunicipal/getDocument?name=" + Uri.EscapeDataString((string)guardado["code"]));
            Assert.Equal("application/pdf", abrir.Content.Headers.ContentType.MediaType);
            Assert.Equal(primero, abrir.Content.ReadAsByteArrayAsync().Result);

            // a second file asks first, then replaces
            var segundo = Bytes("%PDF-1.4 otra evidencia " + Guid.NewGuid());
            respuesta = Sube(client, "PlanMunicipal/UploadFile", "evidencia2.docx", segundo,
                "idindicador", code, "remplazo", "false", "resultado", "36", "comentario", "Reemplazo", "variacion", "3");
            // Without remplazo=true an existing file is kept, and IdError 2 asks for confirmation.
            // The download still returns the first bytes.
            Assert.Equal(2, (int)respuesta["IdError"]);
            Assert.Equal(primero, Documento(client, "PlanMunicipal/getDocument?name=" + Uri.EscapeDataString(code)));
            respuesta = Sube(client, "PlanMunicipal/UploadFile", "evidencia2.docx", segundo,
                "idindicador", code, "remplazo", "true", "resultado", "36", "comentario", "Reemplazo", "variacion", "3");
            Assert.Equal(1, (int)respuesta["IdError"]);
            Assert.Equal(segundo, Documento(client, "PlanMunicipal/getDocument?name=" + Uri.EscapeDataString(code)));
            // The .docx was sent as application/octet-stream but is served with the Word MIME
            // type, so the served type does not come from the upload's header.
            Assert.Equal(Docx, client.Get("PlanMunicipal/getDocument?name=" + Uri.EscapeDataString(code)).Content.Headers.ContentType.MediaType);

            // a refused type
            respuesta = Sube(client, "PlanMunicipal/UploadFile", "evidencia.txt", Bytes("texto"),
                "idindicador", code, "remplazo", "true", "resultado", "37", "comentario", "Texto", "variacion", "3");
            Assert.Equal(0, (int)respuesta["IdError"]);
            Assert.Equal("Archivo no compatible!.", (string)respuesta["Desc"]);
            // The refused upload leaves the period's result at 36 from the confirmed replacement,
            // so none of its fields were saved.
            Assert.Equal("36", (string)Historial(client, fila).Single(x => (int)x["iddetindic"] == (int)mes["iddetindic"])["resultado"]);
        }

        [Fact]
        public void Archivo_SeSubeYSeAbre()
        {
            var client = App.SignIn();
            // The row's ids value serves as idindicador on upload and as name on download.
            var ids = (string)NuevoIndicador(client, Unico("Indicador archivo"))["ids"];
            var contenido = Bytes("PK documento " + Guid.NewGuid());
            var respuesta = Sube(client, "Archivos/UploadFile", "informe.docx", contenido, "idindicador", ids, "remplazo", "false");
            Assert.Equal(1, (int)respuesta["IdError"]);
            Assert.Equal("Archivo guardado correctamente!.", (string)respuesta["Desc"]);

            var abrir = client.Get("Archivos/getDocument?name=" + Uri.EscapeDataString(ids));
            Assert.Equal(HttpStatusCode.OK, abrir.StatusCode);
            // The download carries the uploaded file name in Content-Disposition.
            Assert.Contains("informe.docx", abrir.Content.Headers.ContentDisposition.ToString());
            Assert.Equal(Docx, abrir.Content.Headers.ContentType.MediaType); // sent as application/octet-stream
            Assert.Equal(contenido, abrir.Content.ReadAsByteArrayAsync().Result);
        }

        [Fact]
        public void Archivo_ExistentePreguntaYSoloSeReemplazaAlConfirmar()
        {
            var client = App.SignIn();
            var ids = (string)NuevoIndicador(client, Unico("Indicador reemplazo"))["ids"];
            var primero = Bytes("%PDF-1.4 primero " + Guid.NewGuid());
            Assert.Equal(1, (int)Sube(client, "Archivos/UploadFile", "uno.pdf", primero, "idindicador", ids, "remplazo", "false")["IdError"]);

            var segundo = Bytes("%PDF-1.4 segundo " + Guid.NewGuid());
            var pregunta = Sube(client, "Archivos/UploadFile", "dos.pdf", segundo, "idindicador", ids, "remplazo", "false");
            Assert.Equal(2, (int)pregunta["IdError"]);
            Assert.Contains("reemplazarlo", (string)pregunta["Desc"]);
            // Until replacement is confirmed, the first file is the one served.
            Assert.Equal(primero, Documento(client, "Archivos/getDocument?name=" + Uri.EscapeDataString(ids)));

            Assert.Equal(1, (int)Sube(client, "Archivos/UploadFile", "dos.pdf", segundo, "idindicador", ids, "remplazo", "true")["IdError"]);
            Assert.Equal(segundo, Documento(client, "Archivos/getDocument?name=" + Uri.EscapeDataString(ids)));
        }

        [Fact]
        public void Archivo_DeTipoNoPermitido_RegresaElMensajeYNoSeGuarda()
        {
            var client = App.SignIn();
            var ids = (string)NuevoIndicador(client, Unico("Indicador rechazo"))["ids"];
            var respuesta = Sube(client, "Archivos/UploadFile", "programa.exe", Bytes("MZ"), "idindicador", ids, "remplazo", "false");
            Assert.Equal(0, (int)respuesta["IdError"]);
            Assert.Equal("Archivo no compatible!.", (string)respuesta["Desc"]);
            // Nothing was stored for the refused .exe, so the download answers 404.
            Assert.Equal(HttpStatusCode.NotFound, client.Get("Archivos/getDocument?name=" + Uri.EscapeDataString(ids)).StatusCode);
        }

        [Fact]
        public void Bitacora_MuestraAntesYDespuesDeUnAvanceYDeUnaEdicionDeFicha()
        {
            var client = App.SignIn();
            var nombre = Unico("Ficha bitacora");
            // The sheet form's fields as name/value pairs. nombindi is left out so create and
            // update can each add their own name, and the twelve months follow in the loop below
            // with 1 each.
            var ficha = new List<string>
            {
                "idcategoria", "3", "idsecretaria", "15", "iddireccion", "6", "idobjetiv", "4", "idestaus", "1",
                "descindicador", "Ficha de prueba", "idnivelobj", "1", "obj_resnarr", "Resumen de prueba",
                "idmetcal", "1", "variable1", "Pagos realizados", "variable2", "Pagos programados", "idtipoind", "2",
                "iddimensind", "1", "idfrecuencia", "1", "unidadmedidavalor", "Pagos", "metavalor", "12",
                "mediosverificacion", "Reporte de egresos", "anio", DateTime.Now.Year.ToString(), "idsentido", "1",
                "verde", ">=80%", "amarillo", ">50% & <80%", "rojo", "<=50%", "montosolicitado", "0",
                "idarbol", "0", "idpp", "4", "idcap", "1", "valorcant", "12", "porcentaje", "false",
                "Supuestos", "Ninguno", "UnidadAdmnEje", "6"
            };
            foreach (var m in new[] { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" })
                ficha.AddRange(new[] { m, "1" });
            // Concat leaves ficha unchanged, so the same base list is reused for the update.
            var creada = client.Post("Ficha/CreateCalendario", ficha.Concat(new[] { "nombindi", nombre }).ToArray()).Json();
            Assert.True((bool)creada["activo"]);
            // The new ids are read from the database by the unique name. The March ('Mz') detail
            // row is the one whose progress is captured.
            var idficha = Convert.ToInt32(App.Scalar("SELECT idficha FROM tb_ficha WHERE nombindi = @p0", nombre));
            var idcalendario = Convert.ToInt32(App.Scalar("SELECT idcalendario FROM tb_calendario WHERE idficha = @p0", idficha));
            var iddetcalen = Convert.ToInt32(App.Scalar("SELECT iddetcalen FROM detallecalendario WHERE idcalendario = @p0 AND descmes = 'Mz'", idcalendario));
            // The steps after the ids are known sit in try so the calendar is deleted even when an
            // assertion fails. BorraRegistro's answer isn't checked.
            try
            {
                // progress capture (Calendario/Plantilla)
                var avance = client.Post("Calendario/UpdateDetalleCalendario", "iddetcalen", iddetcalen.ToString(),
                    "v1r", "1", "v2p", "1", "Av1r", "3", "Av2p", "3", "Avance", "100", "AvanceMesRep", "100", "Avanceanio", "25").Json();
                Assert.True((bool)avance["activo"]);

                // sheet edit (Ficha/Editar)
                var editada = nombre + " editada";
                var edicion = client.Post("Ficha/Updateficha", ficha.Concat(new[] { "nombindi", editada,
                    "idficha", idficha.ToString(), "idcalendario", idcalendario.ToString() }).ToArray()).Json();
                Assert.True((bool)edicion["activo"]);

                var detalleAvance = DetalleBitacora(client, "UpdateDetalleCalendario", iddetcalen);
                // The detail shows the record before (Modificado) and after (Nuevo) the change,
                // each labelled with the record id.
                Assert.Contains("Modificado (registro " + iddetcalen + ")", detalleAvance);
                Assert.Contains("Nuevo (registro " + iddetcalen + ")", detalleAvance);
                Assert.Contains("<td>25</td>", detalleAvance);

                var detalleFicha = DetalleBitacora(client, "Updateficha", idficha);
                Assert.Contains("Modificado (ficha " + idficha + ")", detalleFicha);
                Assert.Contains("Nuevo (ficha " + idficha + ")", detalleFicha);
                Assert.Contains("<td>" + nombre + "</td>", detalleFicha);
                Assert.Contains("<td>" + editada + "</td>", detalleFicha);
                Assert.DoesNotContain("@", detalleFicha);
                var programa = (string)App.Scalar("SELECT descripcion FROM cat_progpres WHERE idpp = 4");
                // Only the part from "Nuevo (ficha" on is searched. So the program's HTML-encoded
                // description, read for idpp 4, must appear in the after table.
                Assert.Contains("<td>" + WebUtility.HtmlEncode(programa) + "</td>", detalleFicha.Substring(detalleFicha.IndexOf("Nuevo (ficha")));
            }
            finally
            {
                client.Post("Calendario/BorraRegistro", "id", idcalendario.ToString());
            }
        }

        /// <summary>Bitacora/Index: finds the log row in GetTableData and asks GetData for its detail.</summary>
        static string DetalleBitacora(HttpClient client, string componente, int parametro)
        {
            // parametro is compared as text, and max(id) picks the newest entry for this component
            // and record.
            var id = Convert.ToInt32(App.Scalar("SELECT max(id) FROM bitacoramovimiento WHERE componente = @p0 AND parametro = @p1",
                componente, parametro.ToString()));
            // The search is by component, sorted descending on column 0, with the default length
            // of 100. The wanted row must be among those first 100 matches, or Single throws. This
            // endpoint returns its rows under aaData, not data.
            var tabla = client.DataTables("Bitacora/GetTableData", search: componente, orderColumn: 0, dir: "desc");
            var fila = tabla["aaData"].Single(x => (int)x["id"] == id);
            Assert.Equal(componente, (string)fila["componente"]);
            // GetData is called with the row's parametro and id_encrip value rather than the plain
            // id.
            var detalle = (string)client.Post("Bitacora/GetData", "parametro", (string)fila["parametro"],
                "idbitacora", (string)fila["id_encrip"]).Json();
            Assert.NotEqual("0", detalle);
            return detalle;
        }
    }
}
