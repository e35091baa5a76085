/*
 * Drives the dialog openers on EvvorioEvents, with each dialog answered ahead of time by
 * Host.AnswerDialog, which fills the form's fields in a callback and returns the given result. The
 * fuel test builds a table, checks its cells, comment and anchor name, then reopens it to add a
 * symbol column. The forward curve test checks that reopening a table prefills its dialog. The
 * break test turns on a registry value and builds quote, chart and history tables. It then breaks
 * each one by right-click, parses it back from its control cell under a comma-decimal culture, and
 * requires the symbols and dates to survive. A finally block restores the culture, the registry
 * value and the static timer.
 */
using VelneDex.Utils;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.Tests
{
    /// <summary>The table jobs past the create path: fuel tables, modify, break and rebuild.</summary>
    public class TableJobTests
    {
        [Fact]
        public void FuelDialogBuildsItsTableAndModifiesIt()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            var events = new EvvorioEvents();
            // The answer is queued before the opener runs; the callback sets one symbol and two
            // fields, then the dialog returns OK.
            Host.AnswerDialog<FormFuel>(f => { f.Symbols = Host.Syms("RACK.CHI.ULSD"); f.Fids = new List<PxField> { new PxField("ProductName"), new PxField("Last") }; }, DialogResult.OK);
            events.OpenFuelDlg(null, ws.Range["B2"]);
            Assert.StartsWith("=\"Fuel\"&IF(IFERROR(RTD(", (string)ws.Range["B2"].Formula);
            // Symbols run across from C2, and field names run down from B4.
            Assert.Equal("RACK.CHI.ULSD", ws.Range["C2"].Formula);
            Assert.Equal("ProductName", ws.Range["B4"].Formula);
            var table = Assert.IsType<Fuel.FuelTable>(AppX.GetTable(ws.Range["B2"]));
            // The prefix check relies only on the table name the add-in assigns to the anchor.
            Assert.StartsWith("PxR", table.m_anchor.Name);
            // This comment names the table, which links the anchor cell back to its table for the
            // double-click path.
            Assert.Equal("Double-click to modify table " + table.m_anchor.Name, ws.Range["B2"].Comment.Text());

            Host.AnswerDialog<FormFuel>(f =>                    // the double-click path, behind the permission check
            {
                // The reopened dialog arrives prefilled with the table's fields in their original
                // order.
                Assert.Equal(new[] { "ProductName", "Last" }, f.Fids.Select(x => x.FidName));
                f.Symbols = f.Symbols.Concat(Host.Syms("RACK.CHI.UNL")).ToList();
            }, DialogResult.OK);
            events.OpenTableDlg(table, null, null);
            Assert.Equal("RACK.CHI.UNL", ws.Range["D2"].Formula);
            // The new D2 symbol gets a QUOTE cell for the field in B5; the pattern accepts either
            // absolute or relative references.
            Assert.Matches("\"QUOTE\", \\$?D\\$?2, \\$?B\\$?5\\)", (string)ws.Range["D5"].Formula);
        }

        [Fact]
        public void ForwardCurveDialogShowsTheTablesSymbols()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            var events = new EvvorioEvents();
            Host.AnswerDialog<FormFwdCurve>(f => f.Symbols = Host.Syms("NG@1"), DialogResult.OK);
            events.OpenFwdCurveDlg(null, ws.Range["B2"]);
            var seen = new List<string>();
            // Cancel leaves the table untouched; the callback only records the symbols the dialog
            // was given.
            Host.AnswerDialog<FormFwdCurve>(f => seen.AddRange(f.Symbols.Select(s => s.Symbol)), DialogResult.Cancel);
            events.OpenTableDlg(AppX.GetTable(ws.Range["B2"]), null, null);
            Assert.Equal(new[] { "NG@1" }, seen);
        }

        [Fact]
        public void RightClickBreaksAControlCellAndDoubleClickRebuildsIt()
        {
            Excel.Worksheet ws = Host.NewWorkbook();
            var events = new EvvorioEvents();
            events.Hook(Host.App);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // BreakCtrlCell is set under the add-in's key in the current user hive before any
            // right-click, and the finally block deletes it again.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MINOZO\VelneDex"))
                key.SetValue("BreakCtrlCell", 1);
            try
            {
                Host.AnswerDialog<FormQuote>(f => { f.Symbols = Host.Syms("CL@1", "NG@1"); f.Fids = new List<PxField> { new PxField("Last") }; }, DialogResult.OK);
                events.OpenQuoteDlg(null, ws.Range["B2"]);
                Host.AnswerDialog<Charts.FormChart>(f => f.Symbols = Host.Syms("CL@1"), DialogResult.OK);
                // Although the chart dialog opens at H2, the loop below finds its table at H17
                // with its symbol in H18.
                events.OpenChartDlg(null, ws.Range["H2"]);
                Host.ConnectDataServer();
                // The newest minute bar's time is read from AIHIST so the fixed range ends at a
                // bar the server has.
                DateTime bar = DateTime.FromOADate((double)RtdClient.Instance.GetValue(null, false, "AIHIST", "CL@1", "MINUTE", "1", "", "0", "DATETIME", "XD"));
                Host.AnswerDialog<FormHistory>(f =>                 // minute bars: dates with a time of day
                {
                    f.Symbols = Host.Syms("CL@1");
                    f.IntervalUnit = UCInterval.IntervalEnum.Minute;
                    f.RangeSelection = RangeEnum.FixedRange;
                    // Two dates are given: two minutes before that bar, and the bar itself.
                    f.DateTimeList = new List<double> { bar.AddMinutes(-2).ToOADate(), bar.ToOADate() };
                }, DialogResult.OK);
                events.OpenHistDlg(null, ws.Range["B40"]);
                // The dates are captured before the culture switch and compared after the rebuild.
                List<double> dates = ((TableHistory)AppX.GetTable(ws.Range["B40"])).m_interval.m_dDateList;
                // From here on, every rebuild must parse its dates the same way under a culture
                // that writes decimals with commas.
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // a comma-decimal system

                foreach (string anchor in new[] { "B2", "H17", "B40" })
                {
                    Excel.Range cell = ws.Range[anchor];
                    string name = AppX.GetTable(cell).m_anchor.Name;
                    // Yes answers the break prompt, and the returned list must hold exactly that
                    // one question.
                    List<string> asked = Host.Answer(DialogResult.Yes);
                    Assert.True(Host.App.RightClick(cell));
                    Assert.Equal(new[] { "Would you like to break this control cell?" }, asked);
                    Assert.Null(AppX.GetTable(cell));
                    Assert.Null(cell.Comment);
                    // After the break the cell still reads as a control cell, which ParseCtrlCell
                    // needs.
                    Assert.True(events.IsCtrlCell(cell));

                    Host.Answer(DialogResult.Yes);                  // the double-click path, behind the permission check
                    // The range name is read from the broken cell; the old table name, saved
                    // before the break, goes to OpenTableDlg with the rebuilt table.
                    TableObj rebuilt = events.ParseCtrlCell(cell, events.GetRngName(cell));
                    // An empty callback with OK rebuilds the table as parsed, with nothing
                    // changed.
                    Host.AnswerDialog<FormTable>(f => { }, DialogResult.OK);
                    events.OpenTableDlg(rebuilt, cell, name);
                    TableObj back = AppX.GetTable(cell);
                    Assert.NotNull(back);
                    Assert.Equal("Double-click to modify table " + back.m_anchor.Name, cell.Comment.Text());
                }
                Assert.Equal(new[] { "CL@1", "NG@1" }, ((TableQuote)AppX.GetTable(ws.Range["B2"])).m_data.m_Syms.Select(s => s.Symbol));
                Assert.Equal("CL@1", ws.Range["H18"].Formula);
                Assert.Equal(dates, ((TableHistory)AppX.GetTable(ws.Range["B40"])).m_interval.m_dDateList);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MINOZO\VelneDex"))
                    key.DeleteValue("BreakCtrlCell");
                // m_timer is static, so it is stopped here to keep it from ticking into other
                // tests.
                EvvorioEvents.m_timer.Stop();
            }
        }
    }
}
