// Host example, a stand-in for Excel itself: one window whose handle is the application's Hwnd,
// the in-memory Excel of stubs/Excel, the add-in loaded through ThisAddIn as Office loads it,
// and typed user actions (one a line on standard input) turned into what Excel does.
// Message boxes and table dialogs are answered as armed by "answer" and "dialog"; one that is
// not armed is printed and declined (OK for a message box, Cancel for a dialog).
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.Stubs
{
    /// <summary>
    /// Opens a visible form as the Excel window and takes a free loopback port by opening and
    /// closing a listener. It then writes the registry values the add-in reads: its base folder,
    /// the data server type and the symbol search address. Next it loads the add-in, adds one
    /// workbook, and maps each ribbon button's label to its onAction method name from the add-in's
    /// ribbon XML. Each line of standard input runs as one command until "quit" or end of input;
    /// errors are printed and window messages are pumped after each command. A 100 ms timer answers
    /// visible modal forms other than the main window from the queues that "answer" and "dialog"
    /// fill.
    /// </summary>
    internal static class Program
    {
        private const string Help = @"Commands (cells as A1 addresses):
  new | open FILE | save | saveas FILE | close | quit
  select CELL | type CELL TEXT | copy CELL CELL | dblclick CELL | rightclick CELL
  addsheet | copysheet NAME | delsheet NAME | sheet NAME | dump [FILE] | wait SECONDS | log
  ribbon Quotes|History|Forward Curve|Chart|Fuel|Help
  answer Yes|No|OK|Cancel              the next message box's button
  dialog ok|cancel|delete [symbols=A,B] [fields=X,Y] [layout=H|V] [periods=N] [range=R] [charttype=T] [bytype=0|1]
                                       the next table dialog's answer";

        private static Excel.Application s_app;
        private static string s_log;
        private static int s_logShown;
        private static Dictionary<string, string> s_ribbon;
        private static readonly Queue<DialogResult> s_answers = new Queue<DialogResult>();
        private static readonly Queue<string[]> s_dialogs = new Queue<string[]>();

        [STAThread]
        private static int Main()
        {
            Application.EnableVisualStyles();
            var window = new Form { Text = "Excel (stand-in)", Size = new System.Drawing.Size(400, 100) };
            window.Show();
            Application.DoEvents();

            // Points the add-in at the data server and symbol search replacements.
            string dataDir = Path.Combine(Path.GetDirectoryName(typeof(DataServer).Assembly.Location), "data");
            var server = File.ReadAllLines(Path.Combine(dataDir, "server.txt")).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            int free = ((System.Net.IPEndPoint)port.LocalEndpoint).Port;
            port.Stop();
            var search = new SymbolSearch(free, server["User"], server["Password"]);
            // The add-in's log goes under the base folder, in System/VelneDex.log.
            string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "MINOZO");
            Directory.CreateDirectory(Path.Combine(baseDir, "System"));
            s_log = Path.Combine(baseDir, "System", "VelneDex.log");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MINOZO"))
                key.SetValue("MINOZOBaseDir", baseDir);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MINOZO\VelneDex"))
            {
                key.SetValue("RtdServer", typeof(DataServer).AssemblyQualifiedName);
                key.SetValue("SymbolSearchWS", search.Url);
            }

            s_app = new Excel.Application(window.Handle.ToInt32());
            var addIn = new ThisAddIn();
            var ribbonXml = new XmlDocument();
            object ribbon = addIn.Load(s_app);
            s_app.Workbooks.Add();      // Excel starts with a new workbook
            ribbonXml.LoadXml(((Microsoft.Office.Core.IRibbonExtensibility)ribbon).GetCustomUI("Microsoft.Excel.Workbook"));
            s_ribbon = ribbonXml.GetElementsByTagName("button").Cast<XmlElement>().ToDictionary(b => b.GetAttribute("label"), b => b.GetAttribute("onAction"));

            var answerer = new System.Windows.Forms.Timer { Interval = 100 };
            answerer.Tick += (s, e) => AnswerOpenForms(window);
            answerer.Start();

            Console.WriteLine("Excel stand-in with the add-in loaded; type 'help' for the commands.");
            string line;
            while (Prompt() && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                    break;
                try { Run(line, ribbon); }
                catch (Exception ex) { Console.WriteLine("error: " + (ex is System.Reflection.TargetInvocationException ? ex.InnerException : ex).Message); }
                Application.DoEvents();
            }
            addIn.Unload();
            search.Dispose();
            return 0;
        }

        private static bool Prompt()
        {
            Console.Write("> ");
            return true;
        }

        private static Excel.Worksheet Sheet => (Excel.Worksheet)s_app.ActiveWorkbook.ActiveSheet;
        private static Excel.Range Cell(string address) => Sheet.Range[address];

        private static void Run(string line, object ribbon)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "": break;
                case "help": Console.WriteLine(Help); break;
                case "new": s_app.Workbooks.Add(); Console.WriteLine(s_app.ActiveWorkbook.Name); break;
                case "open": s_app.Workbooks.Open(arg); Console.WriteLine(s_app.ActiveWorkbook.Name); break;
                case "save": s_app.ActiveWorkbook.Save(); break;
                case "saveas": s_app.ActiveWorkbook.SaveAs(arg); Console.WriteLine(s_app.ActiveWorkbook.Name); break;
                case "close": s_app.ActiveWorkbook.Close(); break;
                case "select": s_app.Select(Cell(arg)); break;
                case "type":
                    string[] cellText = arg.Split(new[] { ' ' }, 2);
                    Excel.Range typed = Cell(cellText[0]);
                    typed.Formula = cellText.Length > 1 ? cellText[1] : "";
                    s_app.OnSheetChange(typed);
                    break;
                case "copy":
                    string[] cells = arg.Split(' ');
                    Cell(cells[0]).Copy(Cell(cells[1]));
                    break;
                case "dblclick": Console.WriteLine(s_app.DoubleClick(Cell(arg)) ? "(handled by the add-in)" : "(in-cell editing)"); break;
                case "rightclick": Console.WriteLine(s_app.RightClick(Cell(arg)) ? "(handled by the add-in)" : "(context menu)"); break;
                case "addsheet": Console.WriteLine(s_app.ActiveWorkbook.Worksheets.Add().Name); break;
                case "copysheet": ((Excel.Worksheet)s_app.ActiveWorkbook.Worksheets[arg]).Copy(); Console.WriteLine(Sheet.Name); break;
                case "delsheet": ((Excel.Worksheet)s_app.ActiveWorkbook.Worksheets[arg]).Delete(); break;
                case "sheet": ((Excel.Worksheet)s_app.ActiveWorkbook.Worksheets[arg]).Activate(); break;
                case "dump":
                    string file = arg != "" ? arg : Path.GetTempFileName();
                    AppX.DumpSheet(file);
                    // The sheet's names and comments follow its cells.
                    File.AppendAllLines(file, s_app.ActiveWorkbook.Names.Cast<Excel.Name>().Select(n => $"name {n.Name} {n.RefersTo}")
                        .Concat(Sheet.Comments.Cast<Excel.Comment>().Select(c => $"comment [{((Excel.Range)c.Parent).Row},{((Excel.Range)c.Parent).Column}] {c.Text()}")));
                    if (arg == "")
                        Console.Write(File.ReadAllText(file));
                    break;
                case "wait":
                    DateTime until = DateTime.Now.AddSeconds(double.Parse(arg));
                    while (DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(50); }
                    break;
                case "ribbon":
                    ribbon.GetType().GetMethod(s_ribbon[arg]).Invoke(ribbon, new object[] { new RibbonControl(arg) });
                    break;
                case "log":
                    // The add-in's log lines written since the last "log".
                    string[] lines = File.Exists(s_log) ? File.ReadAllLines(s_log) : new string[0];
                    foreach (string logLine in lines.Skip(s_logShown).Where(l => l != ""))
                        Console.WriteLine(logLine);
                    s_logShown = lines.Length;
                    break;
                case "answer": s_answers.Enqueue((DialogResult)Enum.Parse(typeof(DialogResult), arg, true)); break;
                case "dialog": s_dialogs.Enqueue(arg.Split(' ')); break;
                default: Console.WriteLine("unknown command; type 'help'"); break;
            }
        }

        private class RibbonControl : Microsoft.Office.Core.IRibbonControl
        {
            public RibbonControl(string id) { Id = id; }
            public string Id { get; }
        }

        /// <summary>Answers the open message boxes and table dialogs as armed, printing what they say.</summary>
        private static void AnswerOpenForms(Form window)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != window && f.Visible && f.Modal).ToList())
            {
                object text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                if (text != null)
                {
                    DialogResult answer = s_answers.Count > 0 ? s_answers.Dequeue() : DialogResult.OK;
                    Console.WriteLine($"message: {text} -> {answer}");
                    form.DialogResult = answer;
                }
                else if (form is FormTable table)
                {
                    string[] armed = s_dialogs.Count > 0 ? s_dialogs.Dequeue() : new[] { "cancel" };
                    Console.WriteLine($"dialog: {table.Text} -> {string.Join(" ", armed)}");
                    table.DialogResult = Fill(table, armed);
                }
            }
        }

        private static DialogResult Fill(FormTable table, string[] armed)
        {
            var options = armed.Skip(1).Select(o => o.Split(new[] { '=' }, 2)).ToDictionary(o => o[0], o => o.Length > 1 ? o[1] : "");
            List<string> List(string name) => options.TryGetValue(name, out string v) ? v.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList() : null;
            List<string> fields = List("fields");
            if (List("symbols") is List<string> symbols)
                table.Symbols = symbols.Select(s => new PxSym(s) { sDescription = s,
                    m_Fields = (fields ?? new List<string> { "Close" }).Select(f => new PxField(f, "", "", "Price")).ToList() }).ToList();
            if (fields != null && table is FormQuote quote)
                quote.Fids = fields.Select(f => new PxField(f)).ToList();
            if (options.TryGetValue("layout", out string layout))
                table.Orientation = layout == "H" ? LayoutOrientation.SymbolsHorizontal : LayoutOrientation.SymbolsVertical;
            if (table is FormHistory history)
            {
                if (options.TryGetValue("periods", out string periods))
                    history.Periods = int.Parse(periods);
                if (options.TryGetValue("range", out string range))
                    history.RangeSelection = (RangeEnum)Enum.Parse(typeof(RangeEnum), range);
            }
            if (table is Charts.FormChart chart && options.TryGetValue("charttype", out string type))
                chart.ChartType = (ChartTypeEnum)Enum.Parse(typeof(ChartTypeEnum), type);
            if (table is FormFuel fuel && options.TryGetValue("bytype", out string byType))
                fuel.ByType = int.Parse(byType);
            return armed[0] == "ok" ? DialogResult.OK : armed[0] == "delete" ? DialogResult.No : DialogResult.Cancel;
        }
    }
}
