// Stand-in for the symbol search web service, which is not here: a small working replacement,
// an HTTP listener on 127.0.0.1 that answers the symbol panel's form POSTs (username, password,
// path, searchText, limit, start, include… flags) from data/symbols.txt beside this assembly.
// Each line there is: category path ("a||b"), symbol, description and optional flags
// ("inactive", "notperm"), separated by tabs.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace VelneDex.Stubs
{
    public class SymbolSearch : IDisposable
    {
        private class Sym
        {
            internal string[] Path;
            internal string Symbol, Description;
            internal bool Active, Perm;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _user, _password;
        private readonly List<Sym> _syms = new List<Sym>();
        private readonly Thread _server;

        /// <summary>Serves at http://127.0.0.1:port/ to the given user and password only.</summary>
        public SymbolSearch(int port, string user, string password)
        {
            _user = user;
            _password = password;
            string dir = Path.GetDirectoryName(new Uri(typeof(SymbolSearch).Assembly.CodeBase).LocalPath);
            foreach (string line in File.ReadAllLines(Path.Combine(dir, "data", "symbols.txt")))
            {
                string[] f = line.Split('\t');
                if (f.Length < 3 || line.StartsWith("#"))
                    continue;
                string flags = f.Length > 3 ? f[3] : "";
                _syms.Add(new Sym { Path = f[0].Split(new[] { "||" }, StringSplitOptions.None), Symbol = f[1], Description = f[2],
                    Active = !flags.Contains("inactive"), Perm = !flags.Contains("notperm") });
            }
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _server = new Thread(Serve) { IsBackground = true };
            _server.Start();
        }

        public string Url { get; }

        /// <summary>Stops listening and lets the serving thread end before the process does.</summary>
        public void Dispose()
        {
            _listener.Close();
            _server.Join(2000);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.ASCII))
                    body = reader.ReadToEnd();
                NameValueCollection form = HttpUtility.ParseQueryString(body);
                bool ok = form["username"] == _user && form["password"] == _password;
                ctx.Response.StatusCode = ok ? 200 : 401;
                byte[] reply = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(ok ? Answer(form)
                    : new Dictionary<string, object> { ["data"] = new Dictionary<string, object>(), ["error"] = "Invalid user or password" }));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// The categories one level below path that hold matching symbols, and the matching
        /// symbols anywhere below path, a page of them from start.
        /// </summary>
        private object Answer(NameValueCollection form)
        {
            string[] path = string.IsNullOrEmpty(form["path"]) ? new string[0] : form["path"].Split(new[] { "||" }, StringSplitOptions.None);
            string[] words = (form["searchText"] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool inactive = form["includeInactive"] == "true", notPerm = form["includeNotPermSymbols"] == "true";
            bool notPermCats = form["includeNotPermCategories"] == "true";
            int.TryParse(form["limit"], out int limit);
            int.TryParse(form["start"], out int start);

            List<Sym> found = _syms.Where(s => s.Path.Length >= path.Length && s.Path.Take(path.Length).SequenceEqual(path)
                && words.All(w => (s.Symbol + " " + s.Description).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            var categories = found.Where(s => s.Path.Length > path.Length).GroupBy(s => s.Path[path.Length])
                .Select(g => new Dictionary<string, object>
                {
                    ["name"] = g.Key,
                    ["count"] = g.Count(s => s.Perm),
                    ["notPermCount"] = g.Count(s => !s.Perm),
                    ["more"] = g.Any(s => s.Path.Length > path.Length + 1)
                })
                .Where(c => notPermCats || (int)c["count"] > 0).ToList();
            List<Sym> shown = found.Where(s => (inactive || s.Active) && (notPerm || s.Perm)).ToList();
            var symbols = shown.Skip(start).Take(limit).Select(s => new Dictionary<string, object>
            {
                ["symbol"] = s.Symbol,
                ["description"] = s.Description,
                ["active"] = s.Active,
                ["notPerm"] = !s.Perm
            }).ToList();
            return new Dictionary<string, object>
            {
                ["data"] = new Dictionary<string, object>
                {
                    ["categoryList"] = categories,
                    ["symbolList"] = symbols,
                    ["hasMore"] = start + limit < shown.Count
                }
            };
        }
    }
}
