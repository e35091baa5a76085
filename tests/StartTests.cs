/*
 * Builds a quote table on a fresh workbook with the data server connected, writes the add-in's
 * tables into the workbook's XML part and saves it to a temp file. It then loads the add-in
 * through ThisAddIn and wipes the add-in's workbook state. Reopening the file therefore has to
 * restore the table at B2 from the file alone. Both the double-click on that anchor and the
 * ribbon's quotes button must end at the "not authorized" message and leave the selected cell
 * empty.
 */
using System.Windows.Forms;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.Tests
{
    /// <summary>The add-in started through ThisAddIn as Office starts it, on the Excel stand-in.</summary>
    public class StartTests
    {
        [Fact]
        public void StartHooksTheHandlersAndTheRibbonStopsAtThePermissionCheck()
        {
            Host.ConnectDataServer();
            Excel.Worksheet ws = Host.NewWorkbook();
            // The Layout is set at creation, and the test fills m_data directly so Update(null)
            // builds the table without any dialog.
            var table = new TableQuote(ws.Range["B2"], 1) { Layout = "H" };
            table.m_data = new PxQuoteData(new List<PxSym> { new PxSym("CL@1") }, new List<PxField> { new PxField("Last") });
            table.Update(null);
            AppX.AddTable(table);
            // StoreXmlPart runs before SaveAs so the saved file carries the table; the reopen
            // below depends on it.
            AppX.StoreXmlPart();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            ws.Parent.SaveAs(file);

            Excel.Application app = Host.App;
            var ribbon = (Ribbon)new ThisAddIn().Load(app);
            // With the dictionary cleared and no current workbook, the checks after Open can pass
            // only if the open handler reads the tables back from the file.
            AppX.m_WBDict.Clear();
            AppX.SetWB(null);

            Excel.Workbook wb = app.Workbooks.Open(file);         // WorkbookOpen reads the tables back
            Assert.Same(wb, AppX.GetWB());
            Excel.Range anchor = ((Excel.Worksheet)wb.ActiveSheet).Range["B2"];
            Assert.IsType<TableQuote>(AppX.GetTable(anchor));

            // Host.Answer returns a list that collects the text of each message box it answers
            // with OK.
            List<string> seen = Host.Answer(DialogResult.OK);      // SheetBeforeDoubleClick: the table's cell, behind the check
            Assert.True(app.DoubleClick(anchor));
            Assert.Contains(seen, m => m.Contains("not authorized"));

            app.Select(((Excel.Worksheet)wb.ActiveSheet).Range["H2"]);
            seen = Host.Answer(DialogResult.OK);
            ribbon.OnButtonQuotes(null);
            Assert.Contains(seen, m => m.Contains("not authorized"));
            // An empty formula shows the button wrote nothing into H2 once it was refused.
            Assert.Equal("", ((Excel.Worksheet)wb.ActiveSheet).Range["H2"].Formula);
        }
    }
}
