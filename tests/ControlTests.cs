/*
 * Works the dialogs' list and settings controls through Host's helpers: Find looks through every
 * nested control for a name, and Press calls a control's protected OnKeyDown by reflection so
 * shortcuts run without a keystroke. The field-list and history tests show their controls in a
 * form first. The interval test shares one registry key between two controls, so its save must
 * come before its load.
 */
using System.Windows.Forms;
using VelneDex.Utils;
using Xunit;

namespace VelneDex.Tests
{
    /// <summary>The dialogs' building blocks, shown in a form as a dialog hosts them.</summary>
    public class ControlTests
    {
        /// <summary>
        /// A name that matches nothing throws at the [0] rather than giving null.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => Host.Find<T>(parent, name);

        /// <summary>
        /// Host.Raise calls the first non-public OnKeyDown declared on the control's type or a base
        /// type, and drops the press if there is none.
        /// </summary>
        private static void Press(Control c, Keys keys) => Host.Raise(c, "OnKeyDown", new KeyEventArgs(keys));

        [Fact]
        public void FidListAddsMovesDeletesAndUndoes()
        {
            var list = new UCFidList { FidForm = new FormHistoryFids(), Dock = DockStyle.Fill };
            using (var form = new Form())
            {
                form.Controls.Add(list);
                form.Show();
                // The name the field form does not know is expected to be dropped quietly.
                list.FidStrings = new[] { "Close", "High", "Bogus" };
                Assert.Equal(new[] { "Close", "High" }, list.FidStrings);

                list.OnNewFid(list.FidForm.FromString("Low"));      // the picker's choice is appended and selected
                // Up moves the selected Low past High: Close, High, Low becomes Close, Low, High.
                Find<Button>(list, "m_buttonUp").PerformClick();
                Assert.Equal(new[] { "Close", "Low", "High" }, list.FidStrings);

                var lv = Find<VirtualListView>(list, "m_listView");
                lv.SelectIndex(0);
                Assert.False(lv.OkToMoveUp);
                Find<Button>(list, "m_buttonDelete").PerformClick();
                Assert.Equal(new[] { "Low", "High" }, list.FidStrings);

                // Each Ctrl+Z undoes one step, newest first: this one restores the deleted Close,
                // and the next reverses the Up move.
                Press(lv, Keys.Control | Keys.Z);
                Assert.Equal(new[] { "Close", "Low", "High" }, list.FidStrings);
                Press(lv, Keys.Control | Keys.Z);
                Assert.Equal(new[] { "Close", "High", "Low" }, list.FidStrings);
                Press(lv, Keys.Control | Keys.Y);
                Assert.Equal(new[] { "Close", "Low", "High" }, list.FidStrings);

                lv.SelectAll();                                    // the list may not be emptied
                Assert.False(lv.OkToDelete);
            }
        }

        [Fact]
        public void IntervalSettingsRoundTripThroughTheRegistry()
        {
            var fresh = new UCInterval { RangeSelection = RangeEnum.FixedRange, IntervalUnit = UCInterval.IntervalEnum.Minute };
            Assert.Equal(DateTime.Today, fresh.StartDateTime);         // today's whole day, in order
            // 1439 is 24 × 60 − 1: the end is the day's last minute, not the next midnight.
            Assert.Equal(DateTime.Today.AddMinutes(1439), fresh.EndDateTime);

            var saved = new UCInterval { RegKey = "TestInterval" };
            saved.IntervalUnit = UCInterval.IntervalEnum.Weekly;
            saved.IntervalAmount = 2;
            saved.Periods = 25;
            saved.Order = UCInterval.OrderEnum.OldestFirst;
            saved.BlankCode = "BE";
            saved.SaveToReg();

            var loaded = new UCInterval { RegKey = "TestInterval" };
            loaded.LoadFromReg();
            Assert.Equal(UCInterval.IntervalEnum.Weekly, loaded.IntervalUnit);
            Assert.Equal(2, loaded.IntervalAmount);
            Assert.Equal(25, loaded.Periods);
            Assert.Equal(UCInterval.OrderEnum.OldestFirst, loaded.Order);
            Assert.Equal("BE", loaded.BlankCode);
        }

        [Fact]
        public void SymbolRowsComeFromTheirSymbols()
        {
            var sym = new PxSym("NG@1", null, null, null, null, null, null, null, null, null, 0, null) { sDescription = "Natural Gas" };
            var item = new SymListItem(sym) { m_SrcCur = "USD", m_DstCur = "EUR", TotalLag = -3 };
            // A TotalLag of −3 shows as Lead 3, and the two currencies are joined with ->.
            Assert.Equal(new[] { "NG@1", "Natural Gas", "USD->EUR", "", "Lead 3" }, item.Strings);

            var list = new UCSymList();
            list.Symbols = new List<PxSym> { sym };
            // With true, CL@1 is expected after the NG@1 already set, not in its place.
            list.Add(new List<PxSym> { new PxSym("CL@1", null, null, null, null, null, null, null, null, null, 0, null) }, true);
            Assert.Equal(new[] { "NG@1", "CL@1" }, list.Symbols.Select(s => s.Symbol));
        }

        [Fact]
        public void HistoryFieldsGoToTheSelectedSymbolsOrAllOfThem()
        {
            using (var form = new FormHistory(true))
            {
                // Each Host.Syms symbol has Close as its only field, so the field list starts with
                // Close.
                form.Symbols = Host.Syms("CL@1", "NG@1");
                form.Show();
                var fids = Find<UCFidList>(form, "m_fidList");
                var symbols = Find<VirtualListView>(Find<UCSymList>(form, "m_symList"), "m_listView");

                fids.OnNewFid(fids.FidForm.FromString("High"));            // nothing selected: every symbol
                // NG@1 is selected only after the add and already shows High, so High went to both
                // symbols.
                symbols.SelectIndex(1);
                Assert.Equal(new[] { "Close", "High" }, fids.FidStrings);
                Find<VirtualListView>(fids, "m_listView").SelectIndex(0);
                Find<Button>(fids, "m_buttonDelete").PerformClick();       // NG@1 alone loses Close

                Assert.Equal(new[] { "CL@1: Close,High", "NG@1: High" }, form.Symbols.Select(s => s.Symbol + ": " + string.Join(",", s.m_Fields.Select(f => f.FidName))));
            }
        }
    }
}
