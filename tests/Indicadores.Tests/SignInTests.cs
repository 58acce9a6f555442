/*
 * Drives the running web application over HTTP to check sign-in and authorization end to end.
 * Anonymous requests must redirect to the login form. Form sign-in must reach the dashboard, and a
 * failed sign-in must re-render the form with a message. Group permisos limit which pages open,
 * the Token endpoint gives bearer tokens only to administrators, and the api controllers answer
 * only with that token. One test turns a recurso row off and restores it in a finally block,
 * because later checks depend on it being active.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Indicadores.Tests
{
    public class SignInTests
    {
        [Fact]
        public void AnonymousPagesGoToLogin()
        {
            var client = App.Client();
            // The empty url is the site root; both urls must answer 302 with a Location ending in
            // the login path.
            foreach (var url in new[] { "", "Home/Index" })
            {
                var answer = client.Get(url);
                Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
                Assert.EndsWith("/AppUser/Login", answer.Headers.Location.ToString());
            }
            // ids are encrypted and catalogs changed for signed-in users only
            foreach (var url in new[] { "Home/Encript", "Home/EncriptArbol", "Arbol/Encript", "Categoria/Create", "DimensionIndicador/Update",
                "FrecuenciaMed/Borra", "MetodoCalculo/Create", "NivelObjetivo/Create", "SentidoIndicador/Create",
                "Secretarias/CreateSecretaria", "Direcciones/CreateDireccion", "ObjetivoEstrategico/Create" })
            {
                // One set of form fields covers the names the different actions read; the values
                // barely matter, since an anonymous post must be redirected first. Contains is
                // used instead of EndsWith, so extra text after the login path in the Location
                // still passes.
                var answer = client.Post(url, "idcategoria", "3", "idarbol", "1", "descripcion", "Anónimo", "id", "1", "idsecretaria", "13", "ideje", "1");
                Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
                Assert.Contains("/AppUser/Login", answer.Headers.Location.ToString());
            }
        }

        [Fact]
        public void SignInReachesTheDashboardWithTheUsersClaims()
        {
            var client = App.Client();
            // A good login answers with a redirect; following its Location on the same client must
            // show the user's name on the page.
            var answer = client.Post("AppUser/Login", "usuario", App.Admin, "password", App.AdminPassword);
            Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
            var page = client.Get(answer.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("Usuario Ejemplo", page.Text());
        }

        [Theory]
        [InlineData(App.Admin, "mala")]
        [InlineData(App.Admin, "")]
        [InlineData("", App.AdminPassword)]
        [InlineData("nadie", App.AdminPassword)]
        public void FailedSignInStaysOnTheFormWithAMessage(string user, string password)
        {
            var answer = App.Client().Post("AppUser/Login", "usuario", user, "password", password);
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            // The expected prefix depends on the input. With an empty field, e.g. ("",
            // AdminPassword), the form must say "Escriba". With both fields filled but wrong, e.g.
            // ("nadie", AdminPassword), it must say "Usuario o contrase". Only the prefix is
            // compared.
            Assert.Contains("class=\"error\">" + (user == "" || password == "" ? "Escriba" : "Usuario o contrase"), answer.Text());
        }

        [Fact]
        public void OtherGroupsOpenOnlyThePagesOfTheirPermisos()
        {
            // A page outside the group's permisos redirects to Home/Index, not to the login form.
            var client = App.SignIn(App.Capturista, App.CapturistaPassword);
            Assert.Equal(HttpStatusCode.OK, client.Get("Calendario/Lista").StatusCode);
            var denied = client.Get("Categoria/Inicio");
            Assert.Equal(HttpStatusCode.Found, denied.StatusCode);
            Assert.EndsWith("/Home/Index", denied.Headers.Location.ToString());
            // a permiso whose recurso is inactive grants nothing
            App.Scalar("UPDATE recurso SET activo = false WHERE url = '/Ficha/ListaPlantillas'");
            // Restoring in finally reactivates the recurso even when the assertion fails. The
            // check after it proves the permiso works again once the recurso is active.
            try
            {
                Assert.EndsWith("/Home/Index", client.Get("Ficha/ListaPlantillas").Headers.Location?.ToString());
            }
            finally
            {
                App.Scalar("UPDATE recurso SET activo = true WHERE url = '/Ficha/ListaPlantillas'");
            }
            Assert.Equal(HttpStatusCode.OK, client.Get("Ficha/ListaPlantillas").StatusCode);
        }

        /// <summary>
        /// Posts the password-grant form to the Token endpoint from a fresh client and returns the
        /// raw response.
        /// </summary>
        static HttpResponseMessage Token(string user, string password)
        {
            return App.Client().Post("Token", "grant_type", "password", "username", user, "password", password);
        }

        [Fact]
        public void TokenIsGivenOnlyToAdministratorsWithTheirPassword()
        {
            var ok = Token(App.Admin, App.AdminPassword);
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            Assert.False(string.IsNullOrEmpty((string)ok.Json()["access_token"]));
            // A non-administrator with a valid password and an administrator with a wrong or empty
            // password are all refused alike, with 400 and "invalid_grant".
            foreach (var refused in new[] { Token(App.Capturista, App.CapturistaPassword), Token(App.Admin, "mala"), Token(App.Admin, "") })
            {
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Equal("invalid_grant", (string)refused.Json()["error"]);
            }
        }

        [Fact]
        public void ParallelSignInsAllSucceedAndLeaveTheApplicationAnswering()
        {
            // Raises the per-host connection limit so the four streams can keep requests open
            // together instead of queueing.
            ServicePointManager.DefaultConnectionLimit = 8;
            var streams = Enumerable.Range(0, 4).Select(stream => Task.Run(() =>
            {
                for (int i = 0; i < 10; i++)
                {
                    // The parity alternates request kinds and offsets the streams. Stream 0 starts
                    // with a form login and stream 1 with a token, so at each step two streams do
                    // each, 40 requests in all. An assertion failing inside a task makes
                    // Task.WaitAll throw, which fails the test.
                    if ((stream + i) % 2 == 0)
                        Assert.Equal(HttpStatusCode.Found, App.Client().Post("AppUser/Login", "usuario", App.Capturista, "password", App.CapturistaPassword).StatusCode);
                    else
                        Assert.Equal(HttpStatusCode.OK, Token(App.Admin, App.AdminPassword).StatusCode);
                }
            })).ToArray();
            Task.WaitAll(streams);
            Assert.Equal(HttpStatusCode.OK, App.SignIn().Get("Home/Index").StatusCode);
        }

        [Fact]
        public void ApiAnswersWithTheTokenAndRefusesWithout()
        {
            // For each api, a fresh client without Authorization must not get 200; the same client
            // with the Bearer header must.
            var token = (string)Token(App.Admin, App.AdminPassword).Json()["access_token"];
            foreach (var api in new[] { "ChartPoa", "ChartPp", "IndicadoresPoa", "IndicadoresPp", "TablePoa", "TablePp" })
            {
                var url = "api/" + api + "/getdata";
                var body = "{\"idsecretaria\":\"13\",\"iddireccion\":\"\"}";
                var client = App.Client();
                Assert.NotEqual(HttpStatusCode.OK, client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).Result.StatusCode);
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                var answer = client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).Result;
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                // The body is read as a JSON string and parsed again, so its inner JSON must be an
                // object or array with content. The api name labels the failure.
                Assert.True(JToken.Parse((string)answer.Json()).HasValues, api);
            }
        }

        [Fact]
        public void ApiSamplePageRuns()
        {
            Assert.Equal(HttpStatusCode.OK, App.SignIn().Get("Test/Index").StatusCode);
        }
    }
}
