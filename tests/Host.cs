using System.Windows.Forms;
using Microsoft.Win32;
using VelneDex.Utils;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VelneDex.Tests
{
    /// <summary>
    /// Joins the add-in to the Excel stand-in as the add-in's start does: one application whose
    /// window owns the message boxes, and a new workbook made the add-in's current one.
    /// </summary>
    internal static class Host
    {
        private static readonly Form Window = new Form();

        internal static Excel.Application App => Globals.ThisAddIn.Application;

        internal static Excel.Worksheet NewWorkbook()
        {
            Globals.ThisAddIn = new ThisAddIn { Application = new Excel.Application(Window.Handle.ToInt32()) };
            Excel.Workbook wb = App.Workbooks.Add();
            AppX.SetWB(wb);
            AppX.m_WBDict.Clear();
            return (Excel.Worksheet)wb.ActiveSheet;
        }

        private static bool s_connected;

        /// <summary>Connects RtdClient to the data server replacement named by the registry setting.</summary>
        internal static void ConnectDataServer()
        {
            if (s_connected)
                return;
            s_connected = true;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MINOZO\VelneDex"))
                key.SetValue("RtdServer", typeof(Stubs.DataServer).AssemblyQualifiedName);
            RtdClient.Instance.StartConnection();
            for (int i = 0; i < 100 && RtdClient.Instance.GetFreshValue("INFO", "LOGIN") == null; i++)
                Thread.Sleep(100);
            Thread.Sleep(2500);     // the client checks the permission 2 s after it connects
        }

        /// <summary>Symbols as the search hands them over, each with the Close field.</summary>
        internal static List<PxSym> Syms(params string[] names) =>
            names.Select(n => new PxSym(n) { sDescription = n + " front month", m_Fields = new List<PxField> { new PxField("Close", "", "", "Price") } }).ToList();

        /// <summary>The date of a symbol's newest daily bar, asked as TableHistory asks it.</summary>
        internal static double NewestBar(string sym) =>
            (double)RtdClient.Instance.GetValue(null, false, "AIHIST", sym, "DAILY", "1", "", "0", "DATETIME", "XD");

        internal static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

        /// <summary>Raises a control's event as the user's mouse or keyboard would, through its On… method.</summary>
        internal static void Raise(Control c, string onEvent, EventArgs e)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(onEvent, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    m.Invoke(c, new object[] { e });
                    return;
                }
            }
        }

        private static Stubs.SymbolSearch s_search;

        /// <summary>
        /// Starts the symbol search replacement on a free local port, answering the given
        /// password, and points the symbol panel at it.
        /// </summary>
        internal static Stubs.SymbolSearch StartSymbolSearch(string password = "demo-pass")
        {
            ConnectDataServer();
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            int free = ((System.Net.IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            var server = new Stubs.SymbolSearch(free, "demo", password);
            PointSearchAt(server);
            return server;
        }

        private static void PointSearchAt(Stubs.SymbolSearch server)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MINOZO\VelneDex"))
                key.SetValue("SymbolSearchWS", server.Url);
        }

        /// <summary>Fills the next table dialog of type T as a user would, and closes it with the given button.</summary>
        internal static void AnswerDialog<T>(Action<T> fill, DialogResult answer) where T : Form
        {
            if (s_search == null)
                s_search = StartSymbolSearch();
            PointSearchAt(s_search);
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                fill(form);
                form.DialogResult = answer;
            };
            timer.Start();
        }

        /// <summary>Answers the next message box with the given button, as a user would.</summary>
        internal static List<string> Answer(DialogResult answer)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != Window && f.Visible).ToList())
                {
                    // Mono's message box draws its text itself and keeps it in a field.
                    object text = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(f);
                    if (text == null)
                        continue;
                    seen.Add(text.ToString());
                    f.DialogResult = answer;
                    timer.Stop();
                }
            };
            timer.Start();
            return seen;
        }
    }
}
