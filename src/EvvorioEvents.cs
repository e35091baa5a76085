using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex
{
    /// <summary>
    /// The add-in's Excel event handlers (ThisWorkbook.Events.cs holds the handlers themselves).
    /// </summary>
    partial class EvvorioEvents
    {
        static internal System.Collections.Concurrent.ConcurrentQueue<Tuple<TableHistory, string>> WaitingToExpand = new System.Collections.Concurrent.ConcurrentQueue<Tuple<TableHistory, string>>();
        static internal System.Collections.Concurrent.ConcurrentQueue<Tuple<TableFwdCurve, string>> WaitingToExpandCurve = new System.Collections.Concurrent.ConcurrentQueue<Tuple<TableFwdCurve, string>>();

        /// <summary>
        /// Subscribes the handlers to the application's events and starts the expansion timer.
        /// The click handlers take the range alone. The workbook that becomes active is the
        /// current one, as WorkbookDeactivated clears it.
        /// </summary>
        internal void Hook(Excel.Application app)
        {
            app.WorkbookOpen += WorkbookOpen;
            app.WorkbookBeforeSave += WorkbookSave;
            app.WorkbookAfterSave += WorkbookAfterSave;
            app.WorkbookBeforeClose += WorkbookBeforeClose;
            app.WorkbookDeactivate += WorkbookDeactivated;
            app.WorkbookActivate += AppX.SetWB;
            app.WorkbookNewSheet += NewSheet;
            app.SheetChange += SheetChanged;
            app.SheetBeforeDelete += SheetDelete;
            app.SheetBeforeDoubleClick += (object sheet, Excel.Range target, ref bool cancel) => SheetBeforeDoubleClick(target, ref cancel);
            app.SheetBeforeRightClick += (object sheet, Excel.Range target, ref bool cancel) => SheetBeforeRightClick(target, ref cancel);
            m_timer = new System.Windows.Forms.Timer { Interval = 1000 };
            m_timer.Tick += OnTick;
            m_timer.Start();
        }

        /// <summary>
        /// The sheet is no longer the current one, as WorkbookDeactivated clears the current
        /// workbook after it.
        /// </summary>
        internal void SheetDeactivated(Excel.Worksheet sheet)
        {
            AppX.SetWS(null);
        }
    }
}
