/*
 * Integration tests, signed in as the admin, of the dashboard's pages and JSON endpoints and of
 * the nine catalogs. Page tests fetch each URL and look for fixed markup fragments. The pie and
 * table tests compare band counts for secretaría 13 with the five seeded sheets, and AssertCounts
 * allows for active sheets other tests have added. The catalog theory runs one create, search,
 * read, rename and delete cycle per catalog on a uniquely named row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Indicadores.Tests
{
    /// <summary>Dashboard (Home/Index) and the nine catalog pages.</summary>
    public class PagesTests
    {
        /// <summary>
        /// Order matters: Take(7) below gives Borrar pages to the first seven only, leaving out
        /// Direcciones and ObjetivoEstrategico.
        /// </summary>
        static readonly string[] Catalogs = { "Categoria", "DimensionIndicador", "FrecuenciaMed", "MetodoCalculo",
            "NivelObjetivo", "SentidoIndicador", "Secretarias", "Direcciones", "ObjetivoEstrategico" };

        [Fact]
        public void PagesOpenWithTheirFormAndTable()
        {
            var client = App.SignIn();
            var pages = new Dictionary<string, string[]>
            {
                { "Home/Index", new[] { "id=\"idsecretaria\"", "id=\"iddireccion\"", "id=\"idpp\"", "id=\"tablaPoa\"", "id=\"tablaPp\"" } },
                { "Direcciones/Editar/1", new[] { "Direcciones/Inicio" } },
                { "ObjetivoEstrategico/Editar/1", new[] { "ObjetivoEstrategico/Inicio" } }
            };
            foreach (var c in Catalogs)
                pages[c + "/Inicio"] = new[] { "<form id=\"forma\"", "id=\"descripcion\"", "<table id=\"tabla\"" };
            foreach (var c in Catalogs.Take(7))
                pages[c + "/Borrar"] = new[] { c + "/Inicio" };
            // These lines extend entries the loop above created, so they must run after it or the
            // indexer throws KeyNotFoundException. They also require the two Inicio pages to offer
            // options 13 and 1 in their dropdowns.
            pages["Direcciones/Inicio"] = pages["Direcciones/Inicio"].Concat(new[] { "<option value=\"13\">" }).ToArray();
            pages["ObjetivoEstrategico/Inicio"] = pages["ObjetivoEstrategico/Inicio"].Concat(new[] { "<option value=\"1\">" }).ToArray();
            foreach (var page in pages)
            {
                var answer = client.Get(page.Key);
                Assert.True(answer.StatusCode == HttpStatusCode.OK, page.Key + ": " + answer.StatusCode);
                var html = answer.Text();
                foreach (var part in page.Value)
                    Assert.True(html.Contains(part), page.Key + " lacks " + part);
            }
        }

        /// <summary>Active sheets beyond the five seeded ones (written by other tests) may only add to the seeded counts.</summary>
        static void AssertCounts(int[] seeded, int[] actual, string extraSql)
        {
            // count(*) comes back as a boxed bigint, so it must be unboxed as long; an (int) cast
            // would throw InvalidCastException. Sheets with idcalendario up to 5 are treated as
            // the seeded ones.
            long extra = (long)App.Scalar("SELECT count(*) FROM tb_calendario c JOIN tb_ficha f ON f.idficha = c.idficha WHERE c.activo AND c.idcalendario > 5 AND " + extraSql);
            // The band sum must equal the seeded sum plus the extras, and no band may fall below
            // its seed. With seeded {1,1,0,0} and two extras, the bands must add to 4, with the
            // first two at least 1 each.
            Assert.Equal(seeded.Sum() + extra, actual.Sum());
            for (int i = 0; i < seeded.Length; i++)
                Assert.True(actual[i] >= seeded[i], "band " + i + ": " + actual[i] + " < " + seeded[i]);
        }

        [Fact]
        public void PieEndpointsCountSeededSheetsByBand()
        {
            var client = App.SignIn();
            // Seeded POA sheets of secretaría 13: 1 -> 45 (riesgo), 2 -> 65 (progreso)
            var poa = client.Post("Home/GetPieChartDataPoa", "idsecretaria", "13", "iddireccion", "").Json();
            Assert.Equal(new[] { "En riesgo", "En progreso", "Aceptable", "No se Programa <br>ejecución" }, poa.Select(b => (string)b["Key"]));
            Assert.Equal(new[] { "Red", "Yellow", "Verde", "Gris" }, poa.Select(b => (string)b["Color"]));
            AssertCounts(new[] { 1, 1, 0, 0 }, poa.Select(b => (int)b["Valor"]).ToArray(), "f.idcategoria = 3 AND c.idsecretaria = 13");
            // Seeded PP sheets of programa 1: 4 -> 85 (aceptable), 5 -> not reported; iddireccion carries the programa
            var pp = client.Post("Home/GetPieChartDataPp", "idsecretaria", "13", "iddireccion", "1").Json();
            AssertCounts(new[] { 0, 0, 1, 1 }, pp.Select(b => (int)b["Valor"]).ToArray(), "f.idcategoria = 2 AND c.idsecretaria = 13 AND f.idpp = 1");
        }

        [Fact]
        public void TableEndpointsCountSeededSheetsByRow()
        {
            var client = App.SignIn();
            // The total arrays follow the table's order Aceptable, Progreso, Riesgo, Na, unlike
            // the pie's Riesgo-first order. So POA {0,1,1,0} is the pie's seeded one riesgo and
            // one progreso.
            var cases = new[]
            {
                new { url = "Home/GetTablePoa", rows = new[] { "Dirección de Recursos Humanos", "Dirección de Tecnologías de la Información" }, total = new[] { 0, 1, 1, 0 }, sql = "c.idarbol = 0 AND c.idsecretaria = 13" },
                new { url = "Home/GetTablePp", rows = new[] { "E001 Administración de recursos humanos" }, total = new[] { 1, 0, 0, 1 }, sql = "c.idarbol > 0 AND c.idsecretaria = 13" }
            };
            foreach (var t in cases)
            {
                var rows = client.Post(t.url, "idsecretaria", "13").Json();
                var last = rows.Last();
                Assert.Equal("Total", (string)last["Direccion"]);
                // Assert.Subset takes the returned names as the superset: every listed row must
                // appear, and further rows are allowed.
                Assert.Subset(new HashSet<string>(rows.Select(r => (string)r["Direccion"])), new HashSet<string>(t.rows));
                foreach (var r in rows)
                    Assert.Equal((int)r["Total"], (int)r["Aceptable"] + (int)r["Progreso"] + (int)r["Riesgo"] + (int)r["Na"]);
                foreach (var band in new[] { "Aceptable", "Progreso", "Riesgo", "Na", "Total" })
                    Assert.Equal((int)last[band], rows.Take(rows.Count() - 1).Sum(r => (int)r[band]));
                AssertCounts(t.total, new[] { (int)last["Aceptable"], (int)last["Progreso"], (int)last["Riesgo"], (int)last["Na"] }, t.sql);
            }
        }

        /// <summary>
        /// Each row names the catalog's controller; its create, get, update and delete actions; the
        /// id field Update expects; the id property of table rows; and one optional extra form
        /// field written as name=value.
        /// </summary>
        [Theory]
        [InlineData("Categoria", "Create", "Get", "Update", "id", "Borra", "idcategoria", "")]
        [InlineData("DimensionIndicador", "Create", "Get", "Update", "id", "Borra", "iddimensind", "")]
        [InlineData("FrecuenciaMed", "Create", "Get", "Update", "id", "Borra", "idfrecuencia", "")]
        [InlineData("MetodoCalculo", "Create", "Get", "Update", "id", "Borra", "idmetcal", "")]
        [InlineData("NivelObjetivo", "Create", "Get", "Update", "id", "Borra", "idnivelobj", "")]
        [InlineData("SentidoIndicador", "Create", "Get", "Update", "id", "Borra", "idsentido", "")]
        [InlineData("Secretarias", "CreateSecretaria", "Getsecretaria", "UpdateSecretaria", "idSecretaria", "BorraSecretaria", "idsecretaria", "")]
        [InlineData("Direcciones", "CreateDireccion", "GetDireccion", "UpdateDireccion", "idDireccion", "BorraDirecc", "iddireccion", "idsecretaria=14")]
        [InlineData("ObjetivoEstrategico", "Create", "Get", "Update", "idobjetiv", "Borra", "idobjetiv", "ideje=2")]
        public void CatalogCreateListEditDelete(string c, string create, string get, string update, string idName, string borra, string key, string extra)
        {
            var client = App.SignIn();
            var name = "Prueba " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var fields = new List<string> { "descripcion", name };
            // Split turns "idsecretaria=14" into the pair "idsecretaria", "14", which is appended
            // to the form.
            if (extra != "")
                fields.AddRange(extra.Split('='));
            Assert.Equal("1", (string)client.Post(c + "/" + create, fields.ToArray()).Json());
            var found = client.DataTables(c + "/GetTableData", name);
            // The unique name must match exactly one row while the catalog holds more than one.
            Assert.Equal(1, (int)found["recordsFiltered"]);
            Assert.True((int)found["recordsTotal"] > 1);
            var id = (string)found["data"].Single()[key];
            Assert.Equal(name, (string)client.Post(c + "/" + get, "id", id).Json()["descripcion"]);
            // fields[1] is the descripcion value. The id pair is added after it so Update knows
            // which row to change.
            fields[1] = name + " editado";
            fields.AddRange(new[] { idName, id });
            Assert.Equal("1", (string)client.Post(c + "/" + update, fields.ToArray()).Json());
            // Searching by the old name still finds the row because the new description starts
            // with it. The delete check at the end relies on the same match.
            Assert.Equal(name + " editado", (string)client.DataTables(c + "/GetTableData", name)["data"].Single()["descripcion"]);
            Func<string> direcciones = () => client.Get("Direcciones/GetDirecciones?id=14").Text(); // the dropdown, also by GET
            // Only the Direcciones case created its row under secretaría 14, the one this dropdown
            // lists.
            if (c == "Direcciones")
                Assert.Contains(name + " editado", direcciones());
            Assert.Equal("1", (string)client.Post(c + "/" + borra, "id", id).Json());
            Assert.Empty(client.DataTables(c + "/GetTableData", name)["data"]);
            if (c == "Direcciones")
                Assert.DoesNotContain(name, direcciones());
        }

        [Fact]
        public void SavingAMissingRecordAnswersZero()
        {
            // Id 0 matches no row, and Update answers "0" instead of "1".
            Assert.Equal("0", (string)App.SignIn().Post("Categoria/Update", "id", "0", "descripcion", "x").Json());
        }
    }
}
