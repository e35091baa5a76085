/*
 * Runs RtdClient against Stubs.DataServer. Host.ConnectDataServer writes that type's name to the
 * user registry and starts the connection. It then waits up to 10 s for a LOGIN value and 2.5 s
 * more for the permission check. The static constructor runs it before the first test here, and
 * Host's flag keeps it to one connection for the whole run. The tests read info topics, watch a
 * quote fed by lines appended to data/quotes.csv, and fill a price preview from the newest daily
 * bars.
 */
using Microsoft.Win32;
using VelneDex.Utils;
using Xunit;

namespace VelneDex.Tests
{
    /// <summary>RtdClient connected to the data server replacement named by the registry setting.</summary>
    public class DataServerTests
    {
        static DataServerTests() => Host.ConnectDataServer();

        [Fact]
        public void ConnectsButIsNotPermissioned()
        {
            Assert.Equal("demo", RtdClient.Instance.GetFreshValue("INFO", "USERNAME"));
            // The login succeeds, yet the client is expected to report no permission and no
            // restart.
            Assert.False(RtdClient.Instance.IsAllRight);
            Assert.False(RtdClient.Instance.IsRestartable);
        }

        [Fact]
        public void InfoTopicsReachTheirReaders()
        {
            Assert.Equal("demo", EvvorioInfo.Instance.GetInfo("USERNAME"));
            Assert.Equal("Int64", FidInfoStore.Instance.GetTypeString("Volume"));
            Assert.Equal("Price", FidInfoStore.Instance.GetTypeString("Last"));
            Assert.True(AppX.ValidFunc("RSI"));
            Assert.False(AppX.ValidFunc("NUMFLD"));
            Assert.EndsWith("/help/100", (string)RtdClient.Instance.GetValue(null, false, "INFO", "HELP", "XLADDIN", "100"));
        }

        [Fact]
        public void HelpUrlComesFromTheServerAndIsKeptForWhenItIsAway()
        {
            string url = EvvorioInfo.Instance.GetHelpUrl();
            Assert.EndsWith("/help/100", url);
            // The fetched URL is expected in the user registry under Info, HelpUrl, as GetVal's
            // first entry.
            Assert.Equal(url, new RegUser().GetVal("Info", "HelpUrl")[0]);
        }

        [Fact]
        public void WatchedQuoteUpdatesThroughRefreshData()
        {
            string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Stubs.DataServer).Assembly.CodeBase).LocalPath), "data", "quotes.csv");
            string before = File.ReadAllText(file);
            var seen = new List<object>();
            var later = new List<object>();
            var calling = new ManualResetEventSlim();
            var added = new ManualResetEventSlim();
            // The first watcher holds the refresh in its callback until another watch is added.
            TopicChangeCallback callback = (key, value) => { lock (seen) seen.Add(value); if (Equals(value, 3.5)) { calling.Set(); added.Wait(5000); } };
            TopicChangeCallback another = (key, value) => { lock (later) later.Add(value); };
            try
            {
                // Watching reports the current Last at once, so seen starts with 3.412 before any
                // line is appended.
                Assert.True(RtdClient.Instance.Watch(callback, true, "QUOTE", "NG@1", "Last"));
                File.AppendAllText(file, "NG@1,Last,3.5\n");
                Assert.True(calling.Wait(5000));
                // This Watch is made while the first callback is still blocked inside the refresh,
                // and later is expected to get 3.5 too.
                Assert.True(RtdClient.Instance.Watch(another, true, "QUOTE", "NG@1", "Last"));
                added.Set();
                File.AppendAllText(file, "NG@1,Last,3.6\n");
                for (int i = 0; i < 50 && !(seen.Contains(3.6) && later.Contains(3.6)); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                // The watches are removed and quotes.csv restored even when a wait fails, so later
                // tests see the original prices.
                RtdClient.Instance.KillWatch(callback, "QUOTE", "NG@1", "Last");
                RtdClient.Instance.KillWatch(another, "QUOTE", "NG@1", "Last");
                File.WriteAllText(file, before);
            }
            Assert.Equal(new object[] { 3.412, 3.5, 3.6 }, seen);
            Assert.Equal(new object[] { 3.5, 3.6 }, later);
        }

        [Fact]
        public void PreviewFillsFromTheHistDatesReply()
        {
            var preview = new UCFidPriceData { Dock = System.Windows.Forms.DockStyle.Fill };
            using (var form = new System.Windows.Forms.Form())
            {
                form.Controls.Add(preview);
                form.Show();
                preview.SetSymbol("NG@1");
                var list = (System.Windows.Forms.ListView)preview.Controls.Find("PriceData", true)[0];
                // The list fills after SetSymbol returns; DoEvents lets its updates through, for
                // up to 100 × 50 ms.
                for (int i = 0; i < 100 && list.Items.Count == 0; i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.Equal(new[] { "Date", "Close", "High", "Low", "Mid" }, list.Columns.Cast<System.Windows.Forms.ColumnHeader>().Select(c => c.Text));
                double last = Host.NewestBar("NG@1");
                string day = DateTime.FromOADate(last).ToString("M/d/yy");
                var row = list.Items.Cast<System.Windows.Forms.ListViewItem>().Single(r => r.Text == day);
                // Four cells against five columns: this row is expected to have no Mid cell.
                Assert.Equal(new[] { day, "2.909", "2.945", "2.88" }, row.SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(c => c.Text));
            }
        }
    }
}
