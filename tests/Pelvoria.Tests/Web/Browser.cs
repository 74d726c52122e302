// Test helper: plays a browser against the running PELVORIA site (PELVORIA_WEB_URL, default
// http://127.0.0.1:8080/): keeps the session cookie, follows redirects and posts a page's form
// back with its fields as a browser would (hidden fields, text boxes, checked boxes, selected options).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Pelvoria.Tests.Web
{
    public class Browser
    {
        public static readonly Uri Site = new Uri(Environment.GetEnvironmentVariable("PELVORIA_WEB_URL") ?? "http://127.0.0.1:8080/");
        private readonly CookieContainer cookies = new CookieContainer();
        public Uri Url { get; private set; }
        public string Html { get; private set; }

        public string Get(string page) { return Send(new Uri(Site, page), null); }

        /// <summary>Posts the page's form back. fields: name, value pairs that set or add fields
        /// (the clicked button's name and value, __EVENTTARGET, typed text); a null value drops the field.</summary>
        public string Post(params string[] fields)
        {
            var form = Fields();
            for (int i = 0; i < fields.Length; i += 2)
                if (fields[i + 1] == null) form.Remove(fields[i]); else form[fields[i]] = fields[i + 1];
            string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Send(new Uri(Url, action), string.Join("&", form.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
        }

        /// <summary>Clicks the __doPostBack link with the given text (a tree node, a link button).</summary>
        public string Click(string linkText)
        {
            Match m = Regex.Match(WebUtility.HtmlDecode(Html), "__doPostBack\\('([^']*)','([^']*)'\\)\"[^>]*>" + Regex.Escape(linkText) + "</a>");
            if (!m.Success) throw new InvalidOperationException("no postback link " + linkText + " on " + Url);
            return Post("__EVENTTARGET", m.Groups[1].Value, "__EVENTARGUMENT", m.Groups[2].Value);
        }

        /// <summary>What the page's form would send without a click: named inputs (not buttons or
        /// disabled ones, boxes only when checked), selected options and text areas.</summary>
        public Dictionary<string, string> Fields()
        {
            var form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input\\b[^>]*>", RegexOptions.IgnoreCase))
            {
                string type = Attr(m.Value, "type") ?? "text", name = Attr(m.Value, "name");
                if (name == null || Attr(m.Value, "disabled") != null || type == "submit" || type == "image" || type == "button") continue;
                if ((type == "checkbox" || type == "radio") && Attr(m.Value, "checked") == null) continue;
                form[name] = Attr(m.Value, "value") ?? (type == "checkbox" || type == "radio" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(Html, "<select\\b([^>]*)>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                var options = Regex.Matches(m.Groups[2].Value, "<option\\b[^>]*>", RegexOptions.IgnoreCase).Cast<Match>().Select(o => o.Value).ToList();
                string chosen = options.FirstOrDefault(o => Attr(o, "selected") != null) ?? options.FirstOrDefault();
                if (Attr(m.Groups[1].Value, "name") != null && chosen != null) form[Attr(m.Groups[1].Value, "name")] = Attr(chosen, "value");
            }
            foreach (Match m in Regex.Matches(Html, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
                if (Attr(m.Groups[1].Value, "name") != null) form[Attr(m.Groups[1].Value, "name")] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return form;
        }

        /// <summary>The decoded value of an attribute of a tag, "" for a bare one, null when absent.</summary>
        public static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "(?:\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+)))?(?=[\\s/>])", RegexOptions.IgnoreCase);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value) : null;
        }

        /// <summary>The tag whose id is given, e.g. to read a control's value or state.</summary>
        public string Tag(string id)
        {
            return Regex.Match(Html, "<[a-z]+\\b[^>]*\\sid=\"" + Regex.Escape(id) + "\"[^>]*>", RegexOptions.IgnoreCase).Value;
        }

        private string Send(Uri url, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            request.Timeout = 120000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { response = (HttpWebResponse)ex.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                Url = response.ResponseUri;
                return Html = reader.ReadToEnd();
            }
        }

        /// <summary>Runs SQL with @p0, @p1 ... on the site's database (the PELVORIA connection of
        /// the test config); returns the first column of the first row, if any.</summary>
        public static object Sql(string sql, params object[] args)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["PELVORIA"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < args.Length; i++) command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
