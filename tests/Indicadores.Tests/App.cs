/*
 * Helpers that reach the running application over HTTP and its PostgreSQL database directly. Both
 * the base URL and the connection string are read out of src/Web.config with regular expressions;
 * Root finds that file by walking up from the test binaries. Client gives each session its own
 * cookie jar. SignIn posts the login form on one such client and returns it, so its cookie carries
 * the session into later Get, Post and DataTables calls, all of which block on .Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Npgsql;

namespace Indicadores.Tests
{
    /// <summary>
    /// Drives the running application (scripts/start.sh) over HTTP as a browser does.
    /// </summary>
    public static class App
    {
        /// <summary>
        /// If the ApiBaseUrl key is missing, Groups[1].Value is an empty string, and the first new
        /// Uri in Client throws UriFormatException.
        /// </summary>
        public static readonly string BaseUrl = Regex.Match(
            File.ReadAllText(Path.Combine(Root, "src", "Web.config")),
            "key=\"ApiBaseUrl\" value=\"([^\"]+)\"").Groups[1].Value;

        public const string Admin = "usuario@correo.example", AdminPassword = "YOUR_PASSWORD";
        public const string Capturista = "capturista", CapturistaPassword = "Captura.2026";

        static string Root
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                // TrimEnd is needed because BaseDirectory ends in a slash, and GetDirectoryName
                // would otherwise return the same folder. For example, "/r/tests/bin/Debug/"
                // becomes "/r/tests/bin". Walking past the file-system root without finding src
                // ends in an exception.
                while (!Directory.Exists(Path.Combine(dir, "src")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        /// <summary>A client with its own cookies that does not follow redirects.</summary>
        public static HttpClient Client()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(handler) { BaseAddress = new Uri(BaseUrl) };
        }

        public static HttpResponseMessage Post(this HttpClient client, string url, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // fields alternates name and value; an odd count throws IndexOutOfRangeException on
            // the last name's missing value.
            for (int i = 0; i < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            return client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
        }

        public static HttpResponseMessage Get(this HttpClient client, string url)
        {
            return client.GetAsync(url).Result;
        }

        public static string Text(this HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public static JToken Json(this HttpResponseMessage response)
        {
            return JToken.Parse(response.Text());
        }

        /// <summary>Signs in through AppUser/Login and returns the client holding the session.</summary>
        public static HttpClient SignIn(string user = Admin, string password = AdminPassword)
        {
            var client = Client();
            var answer = client.Post("AppUser/Login", "usuario", user, "password", password);
            // A successful login answers with a 302 redirect, which is only visible because Client
            // doesn't follow redirects. Any other status, such as 200 re-showing the form, counts
            // as failure.
            if (answer.StatusCode != HttpStatusCode.Found)
                throw new InvalidOperationException("sign-in failed for " + user);
            return client;
        }

        /// <summary>A DataTables server-side request: search text, sort column and per-column filters.</summary>
        public static JToken DataTables(this HttpClient client, string url, string search = "", int orderColumn = 0,
            string dir = "asc", int length = 100, params string[] columnFilters)
        {
            var fields = new List<string> { "draw", "1", "start", "0", "length", length.ToString(),
                "search[value]", search, "order[0][column]", orderColumn.ToString(), "order[0][dir]", dir };
            // At least four columns[i] filters are always sent, empty where none is given. One
            // filter "x" yields columns[0]="x" and columns[1] to columns[3] empty.
            for (int i = 0; i < Math.Max(columnFilters.Length, 4); i++)
                fields.AddRange(new[] { "columns[" + i + "][search][value]", i < columnFilters.Length ? columnFilters[i] : "" });
            return client.Post(url, fields.ToArray()).Json();
        }

        /// <summary>Runs a query on the application's database (to check what a request wrote).</summary>
        public static object Scalar(string sql, params object[] values)
        {
            var cs = Regex.Match(File.ReadAllText(Path.Combine(Root, "src", "Web.config")),
                "name=\"DefaultConnection\" providerName=\"Npgsql\" connectionString=\"([^\"]+)\"").Groups[1].Value;
            using (var cn = new NpgsqlConnection(cs))
            using (var cmd = new NpgsqlCommand(sql, cn))
            {
                cn.Open();
                // Values bind as p0, p1 and so on in order, so the SQL refers to them as @p0, @p1.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
