/*
 * End-to-end xUnit tests that drive the indicator-sheet web app over HTTP. Each test signs in
 * through App and creates its own sheet under a name made unique by a GUID fragment. It then finds
 * that sheet again by filtering the list endpoint on the name. Shared helpers build the flat
 * key/value form the creation page posts, create a sheet and return its list row, load its twelve
 * month records, and save one month with the values a capture page would compute. Later steps
 * depend on values from earlier answers: the list row's col1 is the calendar id, and col6 and col7
 * are the codes passed to pages, so every test creates before it reads, edits or captures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Indicadores.Tests
{
    /// <summary>
    /// Indicator sheets as their pages drive them: create, edit and view, monthly progress, change
    /// requests, problem tree to sheet, PDF. Every sheet is new and found by its unique name.
    /// </summary>
    public class SheetsTests
    {
        /// <summary>
        /// Month names in calendar order. They are used as form keys in SheetForm, so each month's
        /// programmed value is posted under its own name.
        /// </summary>
        static readonly string[] Months = { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto",
            "Septiembre", "Octubre", "Noviembre", "Diciembre" };

        /// <summary>
        /// Appends the first 10 of the 32 hex digits that the "N" format gives. Names then differ
        /// from run to run, and an exact name search finds only this test's sheet.
        /// </summary>
        static string Unique(string what) { return what + " " + Guid.NewGuid().ToString("N").Substring(0, 10); }

        /// <summary>
        /// Escapes an encrypted code so it travels as a single query-string value, whatever
        /// characters the token contains.
        /// </summary>
        static string Q(string encrypted) { return Uri.EscapeDataString(encrypted); }

        /// <summary>The fields Ficha/Completa posts (CalendarioM), for a sheet of secretaría 13, dirección 2.</summary>
        static List<string> SheetForm(string name, string meta = "120", string febrero = "10", bool porcentaje = false)
        {
            // Alternating key, value entries in one flat list, so a caller can replace a value at
            // IndexOf(key) + 1, as the tree test's set helper does. The default meta of 120 equals
            // twelve months of 10.
            var f = new List<string> { "idestaus", "0", "idarbol", "0", "idcampo", "", "orden", "", "idcategoria", "3",
                "idsecretaria", "13", "iddireccion", "2", "UnidadAdmnEje", "2", "ideje", "1", "idobjetiv", "2", "idpp", "2",
                "idcap", "1", "montosolicitado", "1000", "nombindi", name, "descindicador", "Prueba", "obj_resnarr", "Resumen",
                "idnivelobj", "1", "idtipoind", "2", "iddimensind", "1", "idfrecuencia", "1", "idsentido", "1", "idmetcal", "1",
                "variable1", "Realizadas", "variable2", "Programadas", "unidadmedidavalor", "Acciones", "metavalor", meta,
                "valorcant", meta, "anio", DateTime.Now.Year.ToString(), "mediosverificacion", "Reporte", "Supuestos", "Ninguno",
                "verde", ">=80%", "amarillo", ">50% & <80%", "rojo", "<=50%" };
            // The percentage flag is added only when requested; a plain sheet posts no
            // "porcentaje" key at all.
            if (porcentaje) f.AddRange(new[] { "porcentaje", "true" });
            // Every month is programmed at 10 except Febrero, which lets the progress test give
            // February 2.5 and check that the cumulative total becomes 12.5.
            foreach (var m in Months)
                f.AddRange(new[] { m, m == "Febrero" ? febrero : "10" });
            return f;
        }

        static JToken PoaRow(HttpClient client, string name)
        {
            // Searches by the unique name, sorted on column 0 and capped at 100 rows, with the
            // last column filter set to secretaría 13 to match SheetForm. Single then proves the
            // name picks out exactly one sheet.
            var rows = client.DataTables("Calendario/GetTableData", name, 0, "asc", 100, "", "", "13")["data"];
            Assert.Single(rows);
            return rows[0];
        }

        /// <summary>Creates a POA sheet the way Lista → "Nueva ficha" → Completa does; answers its list row.</summary>
        static JToken CreatePoa(HttpClient client, string name, string febrero = "10", bool porcentaje = false)
        {
            // Home/Encript answers the encrypted form of category 3 in Var1, and Ficha/Completa
            // only takes the category in that form.
            var categoria = (string)client.Post("Home/Encript", "idcategoria", "3").Json()["Var1"];
            // The form is loaded before posting so that a missing nombindi field fails here, ahead
            // of the create call.
            var form = client.Get("Ficha/Completa?idcategoria=" + Q(categoria));
            Assert.Equal(HttpStatusCode.OK, form.StatusCode);
            Assert.Contains("name=\"nombindi\"", form.Text());
            // ToArray passes the key/value list in pair order, the same shape every Post call in
            // this file uses.
            var created = client.Post("Ficha/CreateCalendario", SheetForm(name, febrero: febrero, porcentaje: porcentaje).ToArray()).Json();
            Assert.True((bool)created["activo"]);
            // A sheet created outside a problem tree comes back with no CrypArbol; the tree test
            // checks that one created from a node does get one.
            Assert.Null((string)created["CrypArbol"]);
            return PoaRow(client, name);
        }

        static JToken Months12(HttpClient client, JToken row)
        {
            // Month records are looked up by the calendar id, which is the list row's col1.
            var months = client.Post("Calendario/GetDetalleCalendario", "idcalendario", (string)row["col1"]).Json();
            Assert.Equal(12, months.Count());
            return months;
        }

        /// <summary>Saves one month as the capture page does (values computed by the page).</summary>
        static JToken SaveMonth(HttpClient client, string url, JToken month, string v1r, string av1r, string avance, string acumulado)
        {
            // Echoes the month's own ids and programmed values v2p and Av2p, and sends only the
            // real values and percentages the caller gives. Btn repeats descmes, and the annual
            // advance is held at 5.
            return client.Post(url, "iddetcalen", (string)month["iddetcalen"], "idcalendario", (string)month["idcalendario"],
                "descmes", (string)month["descmes"], "Btn", (string)month["descmes"], "v1r", v1r, "v2p", (string)month["v2p"],
                "Av1r", av1r, "Av2p", (string)month["Av2p"], "Avance", avance, "AvanceMesRep", acumulado, "Avanceanio", "5").Json();
        }

        [Fact]
        public void CreatedPoaSheetIsListedAndOpens()
        {
            var client = App.SignIn();
            var name = Unique("Ficha creada");
            // A fresh sheet is listed with meta 120, validation state col9 at 0, and change flag
            // col14 unset.
            var row = CreatePoa(client, name);
            Assert.Equal("DTI", (string)row["col2"]);
            Assert.Equal("120", (string)row["col5"]);
            Assert.Equal(0, (int)row["col9"]);
            Assert.NotEqual(true, (bool?)row["col14"]);
            Assert.Equal(HttpStatusCode.OK, client.Get("Calendario/Lista").StatusCode);
            // Creating a sheet also stores one detail row per month, 12 in all, checked straight
            // in the database.
            Assert.Equal(12L, App.Scalar("SELECT count(*) FROM detallecalendario WHERE idcalendario = @p0", (int)row["col1"]));
            // the list's dirección and secretaría filters (columns[1], columns[2])
            Assert.Single(client.DataTables("Calendario/GetTableData", name, 0, "asc", 100, "", "2", "13")["data"]);
            // Dirección 1 and secretaría 14 both differ from the 2 and 13 the form posted, so each
            // filter must drop the row.
            Assert.Empty(client.DataTables("Calendario/GetTableData", name, 0, "asc", 100, "", "1", "13")["data"]);
            Assert.Empty(client.DataTables("Calendario/GetTableData", name, 0, "asc", 100, "", "", "14")["data"]);
            Assert.Single(client.DataTables("Calendario/GetTableData", name, 0, "asc", 100, "", "null", "13")["data"]); // unset dirección
            // validate and delete from the list
            Assert.Equal("1", (string)client.Post("Calendario/ValidaFicha", "code", (string)row["col6"], "estatus", "1").Json());
            // ValidaFicha with estatus 1 moves col9 from 0 to 1, read back through a fresh list
            // query.
            Assert.Equal(1, (int)PoaRow(client, name)["col9"]);
            // Deletion answers "1", and the following search by the same name then finds nothing.
            Assert.Equal("1", (string)client.Post("Calendario/BorraRegistro", "id", (string)row["col1"]).Json());
            Assert.Empty(client.DataTables("Calendario/GetTableData", name, 0, "asc", 100, "", "", "13")["data"]);
        }

        [Fact]
        public void SheetIsEditedAndViewed()
        {
            var client = App.SignIn();
            var name = Unique("Ficha editada");
            var row = CreatePoa(client, name);
            // Editing is opened by the col6 code, escaped as a query value.
            var page = client.Get("Ficha/Editar?codigo=" + Q((string)row["col6"]));
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            var html = page.Text();
            Assert.Contains(name, html);
            // The sheet id is not in the list row, so it is scraped from the hidden idficha input
            // on the edit page.
            var idficha = Regex.Match(html, "name=\"idficha\" value=\"(\\d+)\"").Groups[1].Value;
            var form = SheetForm(name + " editada", meta: "240");
            // Updateficha needs both ids on top of the creation fields; the name and meta also
            // change so the edit can be seen in the list.
            form.AddRange(new[] { "idficha", idficha, "idcalendario", (string)row["col1"] });
            // Replaces the value after the descindicador key, using the pair layout of SheetForm.
            form[form.IndexOf("descindicador") + 1] = "Descripcion editada";
            var saved = client.Post("Ficha/Updateficha", form.ToArray()).Json();
            Assert.True((bool)saved["activo"]);
            // The old name no longer matches, so the row is found under the new one, with col5 now
            // 240.
            var edited = PoaRow(client, name + " editada");
            Assert.Equal("240", (string)edited["col5"]);
            var view = client.Get("Ficha/Vista?codigo=" + Q((string)row["col6"]));
            Assert.Equal(HttpStatusCode.OK, view.StatusCode);
            Assert.Contains("Descripcion editada", view.Text());
            // The view page shows the same sheet with its fields inside a disabled fieldset, which
            // makes it read-only.
            Assert.Contains("<fieldset disabled", view.Text());
            var ficha = client.Post("Ficha/GetFicha", "idficha", idficha).Json();
            Assert.Equal(name + " editada", (string)ficha["nombindi"]);
            Assert.Equal(3, (int)ficha["idcategoria"]);
            Assert.Equal(2, (int)ficha["idDireccion"]);
        }

        [Fact]
        public void TwoMonthsOfProgressAreCapturedAndColoured()
        {
            var client = App.SignIn();
            var name = Unique("Ficha avance");
            // February is programmed at 2.5 and January at 10, so the cumulative programme for
            // February is 10 + 2.5 = 12.5.
            var row = CreatePoa(client, name, febrero: "2.5");
            var page = client.Get("Calendario/Plantilla?codigo=" + Q((string)row["col6"]));
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            var months = Months12(client, row);
            // Before any capture, the page's own condition offers January.
            Assert.True(Offered(page.Text(), months[0]));
            Assert.Equal("2.5", (string)months[1]["v2p"]);
            Assert.Equal("12.5", (string)months[1]["Av2p"]);
            // January: real 9 of 10 gives 90 for the month, and 90 cumulative.
            Assert.True((bool)SaveMonth(client, "Calendario/UpdateDetalleCalendario", months[0], "9", "9", "90", "90")["activo"]);
            // February: real 1 of 2.5 gives 40; cumulative real 10 of 12.5 gives 80.
            Assert.True((bool)SaveMonth(client, "Calendario/UpdateDetalleCalendario", months[1], "1", "10", "40", "80")["activo"]);
            months = Months12(client, row);
            Assert.Equal(new[] { "9", "1" }, months.Take(2).Select(m => (string)m["v1r"]));
            Assert.Equal(new[] { "90", "40" }, months.Take(2).Select(m => (string)m["Avance"]));
            // The page HTML is reused, so only the month data changes: January, now captured, is
            // no longer offered, and March becomes the month offered.
            Assert.False(Offered(page.Text(), months[0]));
            Assert.True(Offered(page.Text(), months[2]));
            var bars = client.Post("Home/BarChart", "iddetcalen", (string)row["col1"]).Json();
            // 90 falls in the sheet's top band (>=80%) and 40 in its bottom band (<=50%), so the
            // two bars get different colours.
            Assert.Equal(new[] { "#6DB193", "#C14545" }, bars.Take(2).Select(b => (string)b["Color"]));
            // col12 shows the latest cumulative advance, February's 80.
            Assert.Equal("80", (string)PoaRow(client, name)["col12"]);
            // the list's month detail: programmed 2.5 stays a decimal; real values coloured by avance
            var detail = (string)client.Post("Calendario/Detalle", "idcalendario", (string)row["col1"]).Json();
            // Each month gives programmed, then real; the real cells are coloured by that month's
            // advance, and 2.5 must not be rounded.
            Assert.StartsWith("<tr><td>10</td><td style='background-color:#77dd77;'>9</td><td>2.5</td><td style='background-color:#ff6961;'>1</td>", detail);
            Assert.EndsWith("</tr>", detail);
        }

        [Fact]
        public void PercentageSheetOpensItsCapturePage()
        {
            var client = App.SignIn();
            var name = Unique("Ficha porcentaje");
            var row = CreatePoa(client, name, porcentaje: true);
            // col13 carries the percentage flag posted by SheetForm.
            Assert.True((bool)row["col13"]);
            var page = client.Get("Calendario/PlantillaPorcentaje?codigo=" + Q((string)row["col6"]));
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            var html = page.Text();
            Assert.Contains(name, html);
            var months = Months12(client, row);
            Assert.True(Offered(html, months[0]));
            // what the page sends for programmed 50 and real 40: the month's advance 40 / 50 = 80 %
            Assert.True((bool)client.Post("Calendario/UpdateDetalleCalendario", "iddetcalen", (string)months[0]["iddetcalen"],
                "idcalendario", (string)row["col1"], "descmes", "En", "Btn", "En", "v1r", "40", "v2p", "50", "Av1r", "40", "Av2p", "50",
                "Avance", "80", "AvanceMesRep", "80", "Avanceanio", "33.33").Json()["activo"]);
            // The stored month keeps the posted programmed 50, real 40 and advance 80, since this
            // page sends values it computed itself.
            months = Months12(client, row);
            Assert.Equal(new[] { "50", "40", "80" }, new[] { "v2p", "v1r", "Avance" }.Select(k => (string)months[0][k]));
            Assert.False(Offered(html, months[0]));
            Assert.True(Offered(html, months[1]));
            // The first bar's value is January's advance, 80.
            Assert.Equal(80, (double)client.Post("Home/BarChart", "iddetcalen", (string)row["col1"]).Json()[0]["Valor"]);
        }

        /// <summary>Whether a capture page offers a month: the page's own condition, run on the month's data.</summary>
        static bool Offered(string page, JToken month)
        {
            var flags = Regex.Match(page, "todo = (true|false), prog = (true|false)");
            // Takes the page's own expression for whether a month is editable, which stops at the
            // first semicolon.
            var condition = Regex.Match(page, "var edita = ([^;]+);").Groups[1].Value;
            // Runs that expression under Jint with r bound to the month's JSON, and !! turns its
            // result into a boolean, so the test follows the page's rule instead of copying it.
            return new Jint.Engine()
                .Execute("var todo = " + flags.Groups[1] + ", prog = " + flags.Groups[2] + ", r = " + month + ";")
                .Evaluate("!!(" + condition + ")").ToObject().Equals(true);
        }

        [Fact]
        public void ProgressBandsColourBarsAndMonthDetail()
        {
            var client = App.SignIn();
            var name = Unique("Ficha semaforo");
            var row = CreatePoa(client, name);
            var months = Months12(client, row);
            // These values sit on each side of the bands the form posted: 0 and 50 are <=50%, 50.5
            // and 79.99 are between 50% and 80%, and 80 and 100 are >=80%.
            var avances = new[] { "0", "50", "50.5", "79.99", "80", "100" };
            // Months 1 to 6 each get one of these values, with the cumulative real value rising 1
            // to 6, so the bars follow the same order.
            for (int i = 0; i < avances.Length; i++)
                Assert.True((bool)SaveMonth(client, "Calendario/UpdateDetalleCalendario", months[i], "1", (i + 1).ToString(), avances[i], avances[i])["activo"]);
            var bars = client.Post("Home/BarChart", "iddetcalen", (string)row["col1"]).Json();
            // Pairs of bars share a colour, so each colour covers exactly the values on its side
            // of a boundary.
            Assert.Equal(new[] { "#C14545", "#C14545", "#F0CA6D", "#F0CA6D", "#6DB193", "#6DB193" }, bars.Take(6).Select(b => (string)b["Color"]));
            // The bar values are the saved advances unchanged, parsed as doubles for the
            // comparison.
            Assert.Equal(avances.Select(double.Parse), bars.Take(6).Select(b => (double)b["Valor"]));
            var detail = (string)client.Post("Calendario/Detalle", "idcalendario", (string)row["col1"]).Json();
            // The month detail uses its own palette; the first six background colours belong to
            // the six captured real cells.
            var colours = Regex.Matches(detail, "background-color:([^;]+);").Cast<Match>().Select(m => m.Groups[1].Value).Take(6);
            Assert.Equal(new[] { "#ff6961", "#ff6961", "#fdfd96", "#fdfd96", "#77dd77", "#77dd77" }, colours);
            // The last month saved had a cumulative 100, which becomes the list's col12.
            Assert.Equal("100", (string)PoaRow(client, name)["col12"]);
        }

        [Fact]
        public void ApprovedChangeRequestOpensEditaPlantillaUntilUsed()
        {
            var admin = App.SignIn();
            // The sheet's owner is a separate capture user, while the administrator is the only
            // one who lists and decides requests.
            var owner = App.SignIn(App.Capturista, App.CapturistaPassword);
            var name = Unique("Ficha cambio");
            var row = CreatePoa(owner, name);
            var code = (string)row["col6"];
            // Reads the pending requests again on each call, filtered by this sheet's name.
            Func<JToken> pending = () => admin.DataTables("Calendario/GetTablaSolicitudes", name)["data"];

            // requested: listed for the administrator, the sheet still closed
            Assert.Equal("1", (string)owner.Post("Calendario/Send", "code", code, "txt", "Corregir enero").Json());
            // The stored comment is read back by the same code used to send it.
            Assert.Equal("Corregir enero", (string)owner.Post("Calendario/CargaComenatrio", "code", code).Json());
            Assert.Equal(HttpStatusCode.OK, admin.Get("Calendario/Solicitudes").StatusCode);
            // Exactly one request exists for the sheet; its col3 is the code that rejection and
            // approval take.
            var request = pending().Single();
            Assert.Equal("Corregir enero", (string)request["col5"]);
            // A pending request alone does not set the change flag col14.
            Assert.NotEqual(true, (bool?)PoaRow(owner, name)["col14"]);

            // rejected: leaves the list, the sheet stays closed
            Assert.Equal("1", (string)admin.Post("Calendario/RechazaComentario", "Codigo", (string)request["col3"]).Json());
            // Rejection removes the request without opening the sheet, so the owner can send a new
            // one.
            Assert.Empty(pending());
            Assert.NotEqual(true, (bool?)PoaRow(owner, name)["col14"]);

            // approved: cambio opens EditaPlantilla, no second request meanwhile
            Assert.Equal("1", (string)owner.Post("Calendario/Send", "code", code, "txt", "Corregir febrero").Json());
            request = pending().Single();
            // Approval both removes the request and sets col14 on the owner's list row.
            Assert.Equal("1", (string)admin.Post("Calendario/ValidaComentario", "Codigo", (string)request["col3"]).Json());
            Assert.Empty(pending());
            Assert.True((bool)PoaRow(owner, name)["col14"]);
            // While an approved change is unused, Send answers "0" and no second request is taken.
            Assert.Equal("0", (string)owner.Post("Calendario/Send", "code", code, "txt", "Otra").Json());
            var page = owner.Get("Calendario/EditaPlantilla?codigo=" + Q(code));
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            // The change page posts to UpdateDetalleCalendario2, not the ordinary capture action.
            Assert.Contains("UpdateDetalleCalendario2", page.Text());

            // saving a month there uses the change
            var month = Months12(owner, row)[0];
            // Saving through the change action uses up the approval: col14 clears, and the month
            // keeps the new 80.
            var saved = SaveMonth(owner, "Calendario/UpdateDetalleCalendario2", month, "8", "8", "80", "80");
            Assert.True((bool)saved["activo"]);
            Assert.NotEqual(true, (bool?)PoaRow(owner, name)["col14"]);
            Assert.Equal("80", (string)Months12(owner, row)[0]["Avance"]);
        }

        [Fact]
        public void ProblemTreeBecomesObjectiveTreeAndANodeGetsASheet()
        {
            var client = App.SignIn();
            var fin = Unique("Fin");
            // problem tree: 2 effects, the problem, cause 1 with 2 sub-causes, cause 2 with 1
            var problems = client.Post("Arbol/Problemas", "idpp", "2", "totalefecto", "2", "efecto1", "Efecto uno", "efecto2", "Efecto dos",
                "problema1", "Problema central", "subcausas", "12,21", "causa1", "Causa uno", "subcausa11", "Sub 1.1", "subcausa12", "Sub 1.2",
                "causa2", "Causa dos", "subcausa21", "Sub 2.1");
            // The client does not follow redirects, so the 302 and its Location can be inspected.
            Assert.Equal(HttpStatusCode.Found, problems.StatusCode);
            Assert.Contains("/Arbol/Objetivos?", problems.Headers.Location.ToString());
            // The Location may be relative, so it is resolved against the base address before its
            // query is read.
            var query = new Uri(client.BaseAddress, problems.Headers.Location).Query;
            // Pulls one parameter's raw value from the query and unescapes it; the tokens are
            // passed on as found.
            Func<string, string> q = k => Uri.UnescapeDataString(Regex.Match(query, "[?&]" + k + "=([^&]*)").Groups[1].Value);
            string idarbol = q("idarbol"), idpp = q("idpp");
            Assert.Equal(HttpStatusCode.OK, client.Get("Arbol/Objetivos?idarbol=" + Q(idarbol) + "&idpp=" + Q(idpp)).StatusCode);
            var data = client.Post("Arbol/GetDataArbol", "idarbol", idarbol).Json();
            Assert.Equal(new[] { "Efecto uno", "Efecto dos" }, data["listafin"].Select(x => (string)x["desc"]));
            Assert.Equal("Problema central", (string)data["listaproposito"][0]["desc"]);
            // One component per cause, named causa1 and causa2, in posting order.
            Assert.Equal(new[] { "causa1", "causa2" }, data["listacomponente"].Select(x => (string)x["id"]));
            // Sub-causes come back as HTML inside their cause's entry, so the test looks for the
            // input name there.
            Assert.Contains("name='subcausa12'", (string)data["listacomponente"][0]["total"]);

            // objective tree
            var categoria = (string)client.Post("Home/Encript", "idcategoria", "2").Json()["Var1"];
            // The same subcausas layout is reposted; "12" and "21" match subcausa11/12 and
            // subcausa21, with objective texts replacing the problem texts.
            var objectives = client.Post("Arbol/Objetivos", "idpp", idpp, "idarbol", idarbol, "idcategoria", categoria, "subcausas", "12,21",
                "efecto1", fin, "problema1", "Propósito", "causa1", "Componente uno", "subcausa11", "Actividad 1.1",
                "subcausa12", "Actividad 1.2", "causa2", "Componente dos", "subcausa21", "Actividad 2.1");
            Assert.Equal(HttpStatusCode.Found, objectives.StatusCode);
            Assert.Contains("/Arbol/ArbolFicha?", objectives.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.OK, client.Get("Arbol/ArbolFicha?idarbol=" + Q(idarbol) + "&idcategoria=" + Q(categoria)).StatusCode);
            var tree = client.Post("Arbol/GetArbol", "idarbol", idarbol).Json();
            Assert.Equal(fin, (string)tree["listafin"][0]["desc"]);
            // Saving the objective tree already gives the fin node a calendar.
            Assert.False(string.IsNullOrEmpty((string)tree["listafin"][0]["idcalendario"]));
            Assert.Contains("id='actividad11'", (string)tree["listacomponente"][0]["total"]);
            // The activity 1.1 link opens a sheet with order 31, the same value posted later as
            // orden.
            Assert.Contains("GetFicha(this.id ,31)", (string)tree["listacomponente"][0]["total"]);

            // node without a sheet → Ficha/Completa, prefilled from the tree (its fin sheet has no objective)
            Assert.Equal("0", (string)client.Post("Arbol/ValidaFicha", "idarbol", idarbol, "idcampo", "actividad11").Json()["val1"]);
            // val1 "0" means the node has no sheet, so the page sends to Ficha/Completa with the
            // tree, node and order in the query.
            Assert.Equal(HttpStatusCode.OK, client.Get("Ficha/Completa?idcategoria=" + Q(categoria) + "&idarbol=" + Q(idarbol) + "&idcampo=actividad11&orden=31").StatusCode);
            // Ficha/GetArbol takes the plain numeric tree id, which is read from the database by
            // the fin text.
            int arbol = (int)App.Scalar("SELECT idarbol FROM tb_arbolobjet WHERE descripcion = @p0", fin);
            var prefill = client.Post("Ficha/GetArbol", "idarbol", arbol.ToString(), "idcampo", "actividad11");
            Assert.Equal(HttpStatusCode.OK, prefill.StatusCode);
            Assert.Equal(13, (int)prefill.Json()["idsecretaria"]);
            Assert.Equal(1, (int)prefill.Json()["idnivelobjetivo"]);
            // the fin sheet the tree made has no calculation method: GetFicha still reads it whole
            var finSheet = client.Post("Ficha/GetFicha", "idficha", App.Scalar("SELECT idficha FROM tb_ficha WHERE nombindi = @p0", fin).ToString()).Json();
            Assert.True((bool)finSheet["activo"]);

            var name = Unique("Actividad con ficha");
            var sheet = SheetForm(name);
            // Overwrites a key's value in place, relying on the pair layout of SheetForm.
            Action<string, string> set = (k, v) => sheet[sheet.IndexOf(k) + 1] = v;
            set("idestaus", "1"); set("idarbol", arbol.ToString()); set("idcampo", "actividad11"); set("orden", "31"); set("idcategoria", "2");
            // Creating with idarbol, idcampo and orden ties the new sheet to the activity node,
            // and the answer carries encrypted tree and category tokens.
            var created = client.Post("Ficha/CreateCalendario", sheet.ToArray()).Json();
            Assert.True((bool)created["activo"]);
            // tokens carry a random IV: the same id gives another token each time, which opens the same records
            Assert.NotEqual(categoria, (string)client.Post("Home/Encript", "idcategoria", "2").Json()["Var1"]);
            Assert.Equal(fin, (string)client.Post("Arbol/GetArbol", "idarbol", (string)created["CrypArbol"]).Json()["listafin"][0]["desc"]);
            Assert.Contains("<option value=\"2\">PP</option>", client.Get("Ficha/Completa?idcategoria=" + Q((string)created["CrypCateg"])).Text());

            // the node now has its sheet: ArbolFicha marks it and opens Ficha/Editar
            Assert.Contains("fa-check-circle", (string)client.Post("Arbol/GetArbol", "idarbol", idarbol).Json()["listacomponente"][0]["total"]);
            // Now val1 is empty and val2 holds the code that opens the node's existing sheet for
            // editing.
            var valid = client.Post("Arbol/ValidaFicha", "idarbol", idarbol, "idcampo", "actividad11").Json();
            Assert.Equal("", (string)valid["val1"]);
            var edit = client.Get("Ficha/Editar?codigo=" + Q((string)valid["val2"]));
            Assert.Equal(HttpStatusCode.OK, edit.StatusCode);
            Assert.Contains(name, edit.Text());
            // The PP list exposes the link: col17 is the numeric tree id, col4 the order, and
            // col18 the category.
            var pp = client.DataTables("Calendario/GetTableDataPp", name)["data"].Single();
            Assert.Equal(arbol, (int)pp["col17"]);
            Assert.Equal("31", (string)pp["col4"]);
            // EncriptArbol turns those plain ids into tokens; Var2 opens the same tree as the
            // original one.
            var link = client.Post("Home/EncriptArbol", "idcategoria", (string)pp["col18"], "idarbol", (string)pp["col17"]).Json();
            Assert.Equal(fin, (string)client.Post("Arbol/GetArbol", "idarbol", (string)link["Var2"]).Json()["listafin"][0]["desc"]);

            // editing the problem tree
            Assert.Equal(HttpStatusCode.OK, client.Get("Arbol/EditarArbol?idarbol=" + Q(idarbol) + "&idcategoria=" + Q(categoria)).StatusCode);
            // The edit posts the whole tree again, changing one problem text and one sub-cause,
            // and answers 200 rather than a redirect.
            var edited = client.Post("Arbol/EditarArbol?idarbol=" + Q(idarbol) + "&idcategoria=" + Q(categoria), "totalefecto", "2",
                "efecto1", "Efecto uno editado", "efecto2", "Efecto dos", "problema", "Problema editado", "subcausas", "12,21",
                "causa1", "Causa uno", "subcausa11", "Sub 1.1", "subcausa12", "Sub 1.2 editada", "causa2", "Causa dos", "subcausa21", "Sub 2.1");
            Assert.Equal(HttpStatusCode.OK, edited.StatusCode);
            data = client.Post("Arbol/GetDataArbol", "idarbol", idarbol).Json();
            Assert.Equal("Problema editado", (string)data["listaproposito"][0]["desc"]);
            Assert.Contains("Sub 1.2 editada", (string)data["listacomponente"][0]["total"]);
        }

        /// <summary>The text drawn in the PDF's compressed content streams.</summary>
        static string PdfText(byte[] pdf)
        {
            // ISO-8859-1 maps each byte to one char, so a string index here is also a byte offset
            // into the PDF.
            var raw = Encoding.GetEncoding("ISO-8859-1").GetString(pdf);
            var text = new StringBuilder();
            foreach (Match m in Regex.Matches(raw, "stream\r?\n"))
            {
                // A stream's data starts right after the keyword's line break and runs to the next
                // endstream.
                int start = m.Index + m.Length, end = raw.IndexOf("endstream", start, StringComparison.Ordinal);
                try
                {
                    // DeflateStream reads raw deflate, so the 2-byte zlib header is skipped; any
                    // stream that fails to inflate is ignored by the catch.
                    using (var z = new DeflateStream(new MemoryStream(pdf, start + 2, end - start - 2), CompressionMode.Decompress))
                    using (var r = new StreamReader(z, Encoding.GetEncoding("ISO-8859-1")))
                        text.Append(r.ReadToEnd());
                }
                catch (Exception) { } // not a Flate stream
            }
            // The result joins the inflated text of all content streams in file order.
            return text.ToString();
        }

        [Fact]
        public void SheetPdfDownloadsWithItsName()
        {
            var client = App.SignIn();
            var name = Unique("Ficha PDF");
            var row = CreatePoa(client, name);
            // The PDF is asked for by the col7 code, not the col6 code the pages use.
            var answer = client.Get("Home/Pdf?codigo=" + Q((string)row["col7"]));
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Equal("application/pdf", answer.Content.Headers.ContentType.MediaType);
            var pdf = answer.Content.ReadAsByteArrayAsync().Result;
            Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(pdf, 0, 5));
            Assert.Contains("%%EOF", Encoding.ASCII.GetString(pdf, pdf.Length - 8, 8)); // nothing after the PDF
            // PDF text operands are strings in parentheses, so the name is searched in that form.
            Assert.Contains("(" + name + ")", PdfText(pdf));
        }
    }
}
