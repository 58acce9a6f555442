/*
 * Calls a remote API in two steps. Index first gets a bearer token by posting a password grant to
 * the Token endpoint under ApiBaseUrl. It then posts a Table body as JSON to /api/ChartPoa/getdata
 * with that token, parses the reply into Root and renders the default view. Both requests block
 * the calling thread until the remote reply arrives.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Web.Mvc;
using System.Web;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using Indicadores.Models;
using Microsoft.Owin.Security.OAuth;

using System.Security.Claims;

namespace Indicadores.Controllers
{
    public class TestController : Controller
    {
        //Code to connect
        static string baseUrl = System.Configuration.ConfigurationManager.AppSettings["ApiBaseUrl"];

        /// <summary>
        /// One chart entry in the parsed reply: a name, an integer value and a color.
        /// </summary>
        public class GetChart
        {
            public string Name { get; set; }
            public int Value { get; set; }
            public string Color { get; set; }
        }

        public class Root
        {
            public List<GetChart> GetChart { get; set; }
        }
        /// <summary>
        /// Request body for getdata; below it serializes to {"idsecretaria":"13","iddireccion":""}.
        /// </summary>
        public class Table
        {
            public string idsecretaria { get; set; }
            public string iddireccion { get; set; }
        }

        public ActionResult Index()
        {
            //LoginToken's
            var loginTokenResult = new LoginTokenResult();
            // LoginTokenResult.ToString returns AccessToken, so this holds the raw token text.
            loginTokenResult.AccessToken = GetLoginToken("usuario@correo.example", "YOUR_PASSWORD").ToString();

            //Table body
            var table = new Table();
            table.idsecretaria = "13";
            table.iddireccion = "";
            //WebRequest
            var tableBody = JsonConvert.SerializeObject(table);
            string result_data = "";
            WebRequest oReq = WebRequest.Create(baseUrl + "/api/ChartPoa/getdata");
            oReq.Method = "post";
            oReq.Headers.Add("Authorization", "Bearer " + loginTokenResult.AccessToken);
            oReq.ContentType = "application/json;charset=UTF-8";
            using (var streamWriter = new StreamWriter(oReq.GetRequestStream()))
            {
                streamWriter.Write(tableBody);
                streamWriter.Flush();
                streamWriter.Close();
            }
            WebResponse oResp = oReq.GetResponse();
            using (var streamReader = new StreamReader(oResp.GetResponseStream()))
            {
                result_data = streamReader.ReadToEnd().Trim();
            }
            // The reply body is a JSON string whose content is itself JSON, so it is decoded
            // twice: first into that string, then into Root.
            string evalRes = JsonConvert.DeserializeObject<string>(result_data);
            var _parsedResponse = JsonConvert.DeserializeObject<Root>(evalRes);
            return View();
        }


        static LoginTokenResult GetLoginToken(string username, string password)
        {
            HttpClient httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(baseUrl);
            // The credentials are URL-encoded so characters such as & or = cannot split the form
            // fields; .Result blocks until the reply arrives.
            var response = httpClient.PostAsync("Token", new StringContent(string.Format("grant_type=password&username={0}&password={1}",
                HttpUtility.UrlEncode(username),
                HttpUtility.UrlEncode(password)),
                Encoding.UTF8, "application/x-www-form-urlencoded")).Result;

            var result = response.Content.ReadAsStringAsync().Result;
            // In an OAuth 2.0 error reply, error and error_description fill Error and
            // ErrorDescription, and AccessToken stays null.
            var loginTokenResult = JsonConvert.DeserializeObject<LoginTokenResult>(result);

            return loginTokenResult;
        }

        public class LoginTokenResult
        {
            [JsonProperty(PropertyName = "access_token")]
            public string AccessToken { get; set; }

            [JsonProperty(PropertyName = "error")]
            public string Error { get; set; }

            [JsonProperty(PropertyName = "error_description")]
            public string ErrorDescription { get; set; }

            public override string ToString()
            {
                return AccessToken;
            }
        }

        /// <summary>
        /// Maps the standard OAuth 2.0 token reply fields: access token, token type, lifetime in
        /// seconds and refresh token.
        /// </summary>
        internal class Token
        {
            [JsonProperty("access_token")]
            public string AccessToken { get; set; }

            [JsonProperty("token_type")]
            public string TokenType { get; set; }

            [JsonProperty("expires_in")]
            public int ExpiresIn { get; set; }

            [JsonProperty("refresh_token")]
            public string RefreshToken { get; set; }
        }
    }
}
