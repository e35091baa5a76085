using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex
{
    /// <summary>
    /// The add-in's Excel event handlers (ThisWorkbook.Events.cs holds the handlers themselves).
    /// </summary>
    partial class EvvorioEvents
    {
        static internal System.Collections.Concurrent.ConcurrentQueue<Tuple<TableHistory, string>> WaitingToExpand = new System.Collections.Concurrent.ConcurrentQueue<Tuple<TableHistory, string>>();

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
