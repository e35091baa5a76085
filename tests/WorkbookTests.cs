/*
 * Follows a workbook through save, open, SaveAs, close, copy, sheet copy and delete, and live data
 * updates, with the add-in's handlers hooked to the app by Hooked. Tables are built through the
 * dialog openers with answers queued by Host.AnswerDialog. Results are read back through AppX,
 * whose state is static and keyed by workbook name, so each test reaches its tables through their
 * anchor cells. The expansion test also feeds replies straight into the tables' private callbacks
 * by reflection. It then pumps messages until the queued expansion runs, and finally checks that
 * deleted tables leave the data server's status handlers.
 */
using System.Windows.Forms;
using VelneDex.Utils;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.Tests
{
    /// <summary>A workbook's life through the add-in's own handlers, hooked to the Excel stand-in.</summary>
    public class WorkbookTests
    {
        /// <summary>
        /// A new GUID name per call keeps the files of different tests and saves apart.
        /// </summary>
        private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        /// <summary>
        /// Hooking before any table is built lets the handlers see every later event on this
        /// workbook.
        /// </summary>
        private static (Excel.Worksheet, EvvorioEvents) Hooked()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            var events = new EvvorioEvents();
            events.Hook(Host.App);
            return (ws, events);
        }

        /// <summary>
        /// Builds a one-symbol, one-field quote table anchored at the given cell.
        /// </summary>
        private static void Quote(EvvorioEvents events, Excel.Range at)
        {
            Host.AnswerDialog<FormQuote>(f => { f.Symbols = Host.Syms("CL@1"); f.Fids = new List<PxField> { new PxField("Last") }; }, DialogResult.OK);
            events.OpenQuoteDlg(null, at);
        }

        [Fact]
        public void SaveDropsStaleNamesFreezesFallbacksAndStoresThePart()
        {
            var (ws, events) = Hooked();
            Quote(events, ws.Range["B2"]);
            // This defined name follows the add-in's table naming but points at a cell with no
            // table behind it.
            ws.Parent.Names.Add("PxH123", "=Sheet1!$Z$1");           // a table name whose table is gone
            // Before saving, the D3 formula ends in a 0 argument.
            Assert.EndsWith(",0)", (string)ws.Range["D3"].Formula);

            ws.Parent.SaveAs(TempFile());

            // After saving, only the live table's anchor name remains among the workbook's names.
            Assert.Equal(new[] { AppX.GetTable(ws.Range["B2"]).m_anchor.Name }, ws.Parent.Names.Cast<Excel.Name>().Select(n => n.Name));
            Assert.EndsWith(",\"\")", (string)ws.Range["D3"].Formula);   // the shown value, blank on the stand-in
            // Exactly one custom XML part is stored, holding the add-in's tables.
            var part = Assert.Single(ws.Parent.CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>());
            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(part.XML);
            // The root is "Evvorio" with a "Cntr" child and an "Anch" child whose first element is
            // named after the anchor.
            Assert.Equal("Evvorio", doc.DocumentElement.Name);
            Assert.NotNull(doc.DocumentElement["Cntr"]);
            Assert.Equal(AppX.GetTable(ws.Range["B2"]).m_anchor.Name, doc.DocumentElement["Anch"].FirstChild.Name);
        }

        [Fact]
        public void OpeningASavedWorkbookBringsBackEveryTableType()
        {
            var (ws, events) = Hooked();
            Quote(events, ws.Range["B2"]);
            // One table of each type, each at its own anchor cell spaced well apart.
            Host.AnswerDialog<FormHistory>(f => { f.Symbols = Host.Syms("NG@1"); f.Periods = 2; }, DialogResult.OK);
            events.OpenHistDlg(null, ws.Range["B6"]);
            Host.AnswerDialog<FormFwdCurve>(f => { f.Symbols = Host.Syms("NG@1"); f.Periods = 2; }, DialogResult.OK);
            events.OpenFwdCurveDlg(null, ws.Range["B10"]);
            Host.AnswerDialog<Charts.FormChart>(f => { f.Symbols = Host.Syms("CL@1"); f.Periods = 2; }, DialogResult.OK);
            events.OpenChartDlg(null, ws.Range["B14"]);
            Host.AnswerDialog<FormFuel>(f => { f.Symbols = Host.Syms("RACK.CHI.ULSD"); f.Fids = new List<PxField> { new PxField("Last") }; }, DialogResult.OK);
            events.OpenFuelDlg(null, ws.Range["L2"]);
            string file = TempFile();
            ws.Parent.SaveAs(file);

            // The second Hooked call also creates a fresh workbook; only its handlers, "later",
            // are used afterwards.
            var (_, later) = Hooked();                                 // a new session
            Excel.Workbook wb = Host.App.Workbooks.Open(file);
            // The assertion depends on the tables coming back in the order they were created.
            var tables = AppX.m_WBDict[wb.Name].Values.ToList();
            Assert.Equal(new[] { "TableQuote", "TableHistory", "TableFwdCurve", "ChartTable", "FuelTable" }, tables.Select(t => t.GetType().Name));
            var shown = new List<string>();
            foreach (TableObj table in tables)
            {
                // FormTable answers whatever dialog each table type opens; Cancel leaves the table
                // as it is, and only the title and symbols are recorded.
                Host.AnswerDialog<FormTable>(f => shown.Add(f.Text + ": " + string.Join(",", f.Symbols.Select(s => s.Symbol))), DialogResult.Cancel);
                later.OpenTableDlg(table, null, null);
            }
            Assert.Equal(new[] { "Modify Quote: CL@1", "Modify History: NG@1", "Modify Forward Curve: NG@1", "Modify Chart: CL@1", "Modify Fuel: RACK.CHI.ULSD" }, shown);
        }

        [Fact]
        public void SaveAsMovesTheTablesAndCloseLeavesNoCurrentWorkbook()
        {
            var (ws, events) = Hooked();
            Quote(events, ws.Range["B2"]);
            string first = TempFile(), second = TempFile();
            ws.Parent.SaveAs(first);
            ws.Parent.SaveAs(second);
            // After the second SaveAs, the only key is the new file name, so the tables moved
            // rather than being copied.
            Assert.Equal(new[] { Path.GetFileName(second) }, AppX.m_WBDict.Keys);
            Assert.NotNull(AppX.GetTable(ws.Range["B2"]));

            ws.Parent.Close();
            // Closing the workbook leaves the add-in with no current workbook.
            Assert.Null(AppX.GetWB());

            Excel.Worksheet late = Host.NewWorkbook();
            AppX.SetWB(null);                   // the add-in loaded into an Excel that had this workbook open
            // Fresh handlers, hooked while the workbook is already open and no workbook is
            // current, must still let SaveAs write the file.
            new EvvorioEvents().Hook(Host.App);
            string third = TempFile();
            late.Parent.SaveAs(third);
            Assert.True(File.Exists(third));
        }

        [Fact]
        public void CopiesOfAnAnchorOrItsSheetCloneTheTableAndDeletingASheetDropsItsTables()
        {
            var (ws, events) = Hooked();
            Host.AnswerDialog<FormFwdCurve>(f => { f.Symbols = Host.Syms("NG@1"); f.Periods = 2; }, DialogResult.OK);
            events.OpenFwdCurveDlg(null, ws.Range["B2"]);
            string name = AppX.GetTable(ws.Range["B2"]).m_anchor.Name;

            // Copying the anchor cell makes a new table of the same type with its own name and
            // comment.
            ws.Range["B2"].Copy(ws.Range["B30"]);
            TableObj copied = AppX.GetTable(ws.Range["B30"]);
            Assert.IsType<TableFwdCurve>(copied);
            Assert.NotEqual(name, copied.m_anchor.Name);
            Assert.Equal("Double-click to modify table " + copied.m_anchor.Name, ws.Range["B30"].Comment.Text());

            // The sheet copy lands in the same workbook as "Sheet1 (2)", and its anchor gets a
            // table too.
            ws.Copy();
            var sheet = (Excel.Worksheet)ws.Parent.ActiveSheet;
            Assert.Equal("Sheet1 (2)", sheet.Name);
            Assert.IsType<TableFwdCurve>(AppX.GetTable(sheet.Range["B2"]));
            // Four tables: the original, the B30 copy, and the copies of both on the new sheet.
            Assert.Equal(4, AppX.m_WBDict[ws.Parent.Name].Count);

            sheet.Delete();
            // Deleting the sheet removes its two tables and keeps the original.
            Assert.Equal(2, AppX.m_WBDict[ws.Parent.Name].Count);
            Assert.NotNull(AppX.GetTable(ws.Range["B2"]));
        }

        [Fact]
        public void NewDatesExpandExpandingHistoryAndCurveTablesUntilTheyAreDeleted()
        {
            var (ws, events) = Hooked();
            Host.ConnectDataServer();
            // The newest bar and the three days before it.
            double last = Host.NewestBar("NG@1");
            // The start is three days before the newest bar, using OLE date arithmetic.
            DateTime start = DateTime.FromOADate(last - 3);
            Host.AnswerDialog<FormHistory>(f =>
            {
                f.Symbols = Host.Syms("NG@1");
                f.RangeSelection = RangeEnum.ExpandingRange;
                f.Order = UCInterval.OrderEnum.OldestFirst;
                // Only the start date is given, since the expanding range grows from it as replies
                // arrive.
                f.DateTimeList = new List<double> { start.ToOADate() };
            }, DialogResult.OK);
            events.OpenHistDlg(null, ws.Range["B2"]);
            var table = (TableHistory)AppX.GetTable(ws.Range["B2"]);
            // Before any reply, the table holds just the start date.
            Assert.Equal(new List<double> { start.ToOADate() }, table.m_interval.m_dDateList);

            // The HISTDATES reply, handed to the table as its RTD callback would.
            object reply = RtdClient.Instance.GetValue(null, false, "INFO", "HISTDATES", "NG@1", "DAILY", "1",
                start.ToString("yyyy-M-d"), DateTime.FromOADate(last).ToString("yyyy-M-d"), "100", "0");
            // The reply lists four consecutive days, from last minus three up to last, joined by
            // commas.
            Assert.Equal(string.Join(",", Enumerable.Range(0, 4).Select(i => last - 3 + i)), reply);
            // OnTopicChangeList is private and is invoked by reflection with a null topic and the
            // reply text.
            typeof(TableHistory).GetMethod("OnTopicChangeList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(table, new object[] { null, reply });
            // The reply queues the table for expansion instead of expanding it at once.
            Assert.False(EvvorioEvents.WaitingToExpand.IsEmpty);
            // The loop waits up to 60 rounds of 50 ms, about three seconds, pumping messages so
            // the timer can fire.
            for (int i = 0; i < 60 && !EvvorioEvents.WaitingToExpand.IsEmpty; i++)   // the timer's tick expands it
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.Equal(4, table.m_interval.m_dDateList.Count);
            Assert.Equal(last.ToString(), ws.Range["H2"].Formula);   // the dates run across in the vertical layout
            // Each data cell pairs its row's symbol in column B with the date heading of its
            // column in row 2.
            Assert.Matches("\"AIHIST\", \\$B3, .*H\\$2", (string)ws.Range["H3"].Formula);

            // A forward curve grows the same way from its RAWHISTDATES reply.
            string[] points = ((string)RtdClient.Instance.GetValue(null, false, "INFO", "RAWHISTDATES", "CL@FC", "DAILY", "1",
                "2000-1-1", "2100-1-1", "100", "0")).Split(',');
            Host.AnswerDialog<FormFwdCurve>(f =>
            {
                f.Symbols = Host.Syms("CL@FC");
                f.RangeSelection = RangeEnum.ExpandingRange;
                f.Order = UCInterval.OrderEnum.OldestFirst;
                f.DateTimeList = new List<double> { double.Parse(points[0]) };
            }, DialogResult.OK);
            events.OpenFwdCurveDlg(null, ws.Range["B20"]);
            var curve = (TableFwdCurve)AppX.GetTable(ws.Range["B20"]);
            typeof(TableFwdCurve).GetMethod("OnTopicChangeList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(curve, new object[] { null, string.Join(",", points.Take(3)) });
            // The loop waits, with the same three-second limit, until the curve holds the three
            // points it was sent.
            for (int i = 0; i < 60 && curve.m_interval.m_dDateList.Count < 3; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.Equal(points.Take(3).Select(double.Parse), curve.m_interval.m_dDateList);

            // Deleting either table takes its handlers off the data server's status changes.
            Func<object[]> watching = () => ((Delegate)typeof(RtdClient).GetField("StatusMonitor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(RtdClient.Instance))?.GetInvocationList().Select(d => d.Target).ToArray() ?? new object[0];
            Assert.Contains(table, watching());
            Assert.Contains(curve, watching());
            foreach (TableObj gone in new TableObj[] { table, curve })
            {
                // Answering the modify dialog with No deletes the table, as the checks after the
                // loop show.
                Host.AnswerDialog<FormTable>(f => { }, DialogResult.No);
                events.OpenTableDlg(gone, null, null);
            }
            Assert.DoesNotContain(table, watching());
            Assert.DoesNotContain(curve, watching());
        }
    }
}
