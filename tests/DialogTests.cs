/*
 * Drives the table dialogs through EvvorioEvents. Host.AnswerDialog starts a 100 ms timer that
 * waits for a visible form of the given type, fills it and sets its DialogResult, so it must be
 * called before the Open...Dlg call shows that form. Each test starts from Host.NewWorkbook, which
 * makes a new application and workbook current and empties AppX.m_WBDict.
 */
using System.Windows.Forms;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.Tests
{
    /// <summary>The table dialogs answered as a user would, behind the permission check.</summary>
    public class DialogTests
    {
        [Fact]
        public void QuoteDialogBuildsItsTableAndDeleteRemovesIt()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            var events = new EvvorioEvents();
            Host.AnswerDialog<FormQuote>(f => { f.Symbols = Host.Syms("CL@1", "NG@1"); f.Fids = new List<PxField> { new PxField("Last") }; }, DialogResult.OK);
            Assert.Equal(DialogResult.OK, events.OpenQuoteDlg(null, ws.Range["B2"]));
            // Anchored at B2, symbols run down column B from B3 and the field name lands in D2.
            Assert.Equal("CL@1", ws.Range["B3"].Formula);
            Assert.Equal("NG@1", ws.Range["B4"].Formula);
            Assert.Equal("Last", ws.Range["D2"].Formula);

            var table = (TableQuote)AppX.GetTable(ws.Range["B2"]);
            // Reopened with the existing table, the dialog shows its symbols; answering No removes
            // the table and clears its cells.
            Host.AnswerDialog<FormQuote>(f => Assert.Equal(new[] { "CL@1", "NG@1" }, f.Symbols.Select(s => s.Symbol)), DialogResult.No);
            Assert.Equal(DialogResult.No, events.OpenQuoteDlg(table, null));
            Assert.Equal("", ws.Range["B3"].Formula);
            Assert.Null(AppX.GetTable(ws.Range["B2"]));
        }

        [Fact]
        public void HistoryForwardCurveAndChartDialogsBuildTheirTables()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            var events = new EvvorioEvents();
            Host.AnswerDialog<FormHistory>(f => { f.Symbols = Host.Syms("CL@1"); f.Periods = 5; }, DialogResult.OK);
            events.OpenHistDlg(null, ws.Range["B2"]);
            Assert.IsType<TableHistory>(AppX.GetTable(ws.Range["B2"]));
            Assert.Equal("CL@1", ws.Range["B3"].Formula);

            Host.AnswerDialog<FormFwdCurve>(f => f.Symbols = Host.Syms("NG@1"), DialogResult.OK);
            events.OpenFwdCurveDlg(null, ws.Range["B10"]);
            Assert.IsType<TableFwdCurve>(AppX.GetTable(ws.Range["B10"]));

            Host.AnswerDialog<Charts.FormChart>(f => { f.Symbols = Host.Syms("CL@1"); f.ChartType = ChartTypeEnum.Line; }, DialogResult.OK);
            events.OpenChartDlg(null, ws.Range["B30"]);
            // The chart dialog is expected to add exactly one shape to the sheet.
            Assert.Single(ws.Shapes.Cast<object>());
        }

        [Fact]
        public void OkWithNoSymbolsLeavesTheSheetAlone()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            Host.AnswerDialog<FormQuote>(f => f.Symbols = new List<PxSym>(), DialogResult.OK);
            new EvvorioEvents().OpenQuoteDlg(null, ws.Range["B2"]);
            // OK with an empty symbol list writes nothing and registers no table.
            Assert.Equal("", ws.Range["B2"].Formula);
            Assert.Empty(AppX.m_WBDict);
        }
    }
}
