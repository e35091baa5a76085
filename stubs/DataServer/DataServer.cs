// Stand-in for the market-data RTD server, which is not here: a small working replacement that
// answers every topic the add-in asks from the files in data/ beside this assembly, and tells the
// add-in of changed values (UpdateNotify, then RefreshData) when those files change.
// Every bar's date read from daily.csv, minute.csv and curve.csv moves forward by whole weeks: the
// fewest that bring the newest daily bar into the 7 days before today, none while it is already
// there; weekdays and the gaps between bars stay as in the files.
// XLAPERMSTATE is the licence check: this server always answers 0, not permissioned.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Office.Interop.Excel;

namespace VelneDex.Stubs
{
    public class DataServer : IRtdServer
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly string _dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DataServer).Assembly.CodeBase).LocalPath), "data");
        private readonly Dictionary<int, string[]> _topics = new Dictionary<int, string[]>();
        private readonly Dictionary<int, object> _sent = new Dictionary<int, object>();
        private IRTDUpdateEvent _callback;
        private System.Threading.Timer _watch;
        private DateTime _stamp;

        public int ServerStart(IRTDUpdateEvent CallbackObject)
        {
            _callback = CallbackObject;
            _stamp = Stamp();
            _watch = new System.Threading.Timer(_ => CheckFiles(), null, 500, 500);
            return 1;
        }

        public object ConnectData(int TopicID, ref Array Strings, ref bool GetNewValues)
        {
            string[] args = Strings.Cast<object>().Select(a => Convert.ToString(a, Inv)).ToArray();
            lock (_topics)
            {
                _topics[TopicID] = args;
                return _sent[TopicID] = Answer(args);
            }
        }

        /// <summary>Topic ids in row 0 and their new values in row 1, for values changed since sent.</summary>
        public Array RefreshData(ref int TopicCount)
        {
            var changed = new List<KeyValuePair<int, object>>();
            lock (_topics)
            {
                foreach (var t in _topics)
                {
                    object v = Answer(t.Value);
                    if (!Equals(v, _sent[t.Key]))
                        changed.Add(new KeyValuePair<int, object>(t.Key, _sent[t.Key] = v));
                }
            }
            var data = new object[2, changed.Count];
            for (int i = 0; i < changed.Count; i++)
            {
                data[0, i] = changed[i].Key;
                data[1, i] = changed[i].Value;
            }
            TopicCount = changed.Count;
            return data;
        }

        public void DisconnectData(int TopicID)
        {
            lock (_topics) { _topics.Remove(TopicID); _sent.Remove(TopicID); }
        }

        public int Heartbeat() => 1;

        public void ServerTerminate()
        {
            _watch?.Dispose();
            _callback = null;
        }

        private DateTime Stamp() => Directory.GetFiles(_dir).Max(f => File.GetLastWriteTimeUtc(f));

        private void CheckFiles()
        {
            DateTime stamp = Stamp();
            if (stamp == _stamp) return;
            _stamp = stamp;
            _callback?.UpdateNotify();
        }

        private object Answer(string[] a)
        {
            switch (a[0].ToUpperInvariant())
            {
                case "QUOTE": return Quote(a[1], a[2]);
                case "AIHIST": return LastBar(a[1], a[2], a[3], false);
                case "RAWHIST": return LastBar(a[1], a[2], a[3], true);
                case "INFO": return Info(a);
            }
            return "#N/A";
        }

        private object Info(string[] a)
        {
            switch (a[1].ToUpperInvariant())
            {
                case "XLAPERMSTATE": return 0;
                case "LOGIN": return 1;
                case "FIDSDAT": return Path.Combine(_dir, "fids.dat");
                case "STDFUNCDEFS": return File.ReadAllText(Path.Combine(_dir, "funcs.xml"));
                case "HELP": return Setting("HelpUrl") + a[3];
                case "USERNAME": return Setting("User");
                case "PRXPASSWORD": return Encode(Setting("Password"));
                case "HISTDATES": return HistDates(a, false);
                case "RAWHISTDATES": return HistDates(a, true);
            }
            return "#N/A";
        }

        private string Setting(string name)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(_dir, "server.txt")))
                if (line.StartsWith(name + "="))
                    return line.Substring(name.Length + 1);
            return "";
        }

        /// <summary>The last line naming the symbol and field wins, so appending a line is an update.</summary>
        private object Quote(string sym, string field)
        {
            if (field == "Market Condition") return 0.0;
            object v = "#N/A";
            foreach (string line in File.ReadAllLines(Path.Combine(_dir, "quotes.csv")).Skip(1))
            {
                string[] f = line.Split(',');
                if (f.Length >= 3 && f[0] == sym && f[1] == field)
                    v = double.TryParse(f[2], NumberStyles.Float, Inv, out double d) ? (object)d : f[2];
            }
            return v;
        }

        /// <summary>
        /// Bars of a symbol: date, then Open, High, Low, Close, Volume, OpenInt; the raw topics
        /// read the forward-curve points.
        /// </summary>
        private List<(double date, string[] vals)> Bars(string sym, string itvl, string comp, bool raw)
        {
            string file = raw ? "curve.csv" : itvl.ToUpperInvariant() == "MINUTE" ? "minute.csv" : "daily.csv";
            var bars = new List<(double, string[])>();
            int shift = Shift();
            foreach (string line in File.ReadAllLines(Path.Combine(_dir, file)).Skip(1))
            {
                string[] f = line.Split(',');
                if (f[0] == sym)
                    bars.Add((DateTime.Parse(f[1], Inv).AddDays(shift).ToOADate(), f.Skip(2).ToArray()));
            }
            int step = Math.Max(1, int.TryParse(comp, out int n) ? n : 1);
            string unit = itvl.ToUpperInvariant();
            if (unit == "WEEKLY" || unit == "MONTHLY")
                return bars.GroupBy(b => unit == "WEEKLY" ? (int)(b.Item1 - 2) / 7 : DateTime.FromOADate(b.Item1).Year * 12 + DateTime.FromOADate(b.Item1).Month)
                           .Select(g => g.Last()).ToList();
            return bars.Where((b, i) => i % step == step - 1 || step == 1).OrderBy(b => b.Item1).ToList();
        }

        /// <summary>Days every bar moves forward: the whole weeks that bring the newest daily bar within 7 days of today.</summary>
        private int Shift()
        {
            DateTime newest = File.ReadAllLines(Path.Combine(_dir, "daily.csv")).Skip(1).Select(l => l.Split(','))
                .Where(f => f.Length > 1).Max(f => DateTime.Parse(f[1], Inv)).Date;
            int late = (DateTime.Today - newest).Days - 7;
            return late <= 0 ? 0 : (late + 6) / 7 * 7;
        }

        private object LastBar(string sym, string itvl, string comp, bool raw)
        {
            var bars = Bars(sym, itvl, comp, raw);
            return bars.Count == 0 ? (object)"#N/A" : bars.Last().date;
        }

        private static readonly string[] Fields = { "Open", "High", "Low", "Close", "Volume", "OpenInt" };

        /// <summary>
        /// INFO, HISTDATES, symbol, interval, compression, begin, end, limit [, flag, fields]:
        /// the bars' dates from begin to end as oadate or oadate(v1_v2_…) for the fields asked.
        /// </summary>
        private object HistDates(string[] a, bool raw)
        {
            DateTime beg = DateTime.Parse(a[5], Inv), end = DateTime.Parse(a[6], Inv);
            if (beg > end) { DateTime t = beg; beg = end; end = t; }
            int limit = a.Length > 7 && int.TryParse(a[7], out int l) ? l : int.MaxValue;
            string[] fids = a.Length > 9 ? a[9].Split(',') : new string[0];
            var items = Bars(a[2], a[3], a[4], raw).Where(b => b.date >= beg.ToOADate() && b.date <= end.ToOADate() + 0.99999).Take(limit)
                .Select(b => b.date.ToString("R", Inv) + (fids.Length == 0 ? "" :
                    "(" + string.Join("_", fids.Select(f => Array.IndexOf(Fields, f.Trim()) is int i && i >= 0 && i < b.vals.Length ? b.vals[i] : "")) + ")"));
            return string.Join(Inv.TextInfo.ListSeparator, items);
        }

        /// <summary>The password as the symbol search panel reads it: XOR with the MD5 of a fixed salt, base64.</summary>
        private static string Encode(string password)
        {
            byte[] data = Encoding.Unicode.GetBytes(password);
            byte[] key = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("{00000000-0000-0000-0000-000000000000}"));
            for (int i = 0; i < data.Length; i++)
                data[i] ^= key[i % 16];
            return Convert.ToBase64String(data);
        }
    }
}
