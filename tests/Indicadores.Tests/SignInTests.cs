using System.Net;
using Xunit;

namespace Indicadores.Tests
{
    public class SignInTests
    {
        [Fact]
        public void AnonymousPagesGoToLogin()
        {
            var client = App.Client();
            foreach (var url in new[] { "", "Home/Index" })
            {
                var answer = client.Get(url);
                Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
                Assert.EndsWith("/AppUser/Login", answer.Headers.Location.ToString());
            }
        }

        [Fact]
        public void ApiWithoutTokenIsRefused()
        {
            var answer = App.Client().Post("api/ChartPoa/getdata", "idsecretaria", "13");
            Assert.NotEqual(HttpStatusCode.OK, answer.StatusCode);
            Assert.DoesNotContain("Riesgo", answer.Text());
        }
    }
}
