/*
 * Turns off Excel recalculation, screen updating, the status bar, events and page-break display,
 * then restores them. Freeze saves the current values on a shared static stack before changing
 * them, and UnFreeze pops them back in reverse order. Each Freeze therefore needs exactly one
 * later UnFreeze, and nested pairs unwind innermost first.
 */
using System.Collections.Generic;

using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex
{
    class ExcelActionControl
    {
        public static void Freeze()
        {
            Excel.Application app = AppX.GetApp();

            Excel.Worksheet ws = app.ActiveWorkbook.ActiveSheet as Excel.Worksheet;

            _status.Push(app.Calculation);
            _status.Push(app.ScreenUpdating);
            _status.Push(app.DisplayStatusBar);
            _status.Push(app.EnableEvents);
            if (ws != null) _status.Push(ws.DisplayPageBreaks);
            // The sheet is pushed last, even when null, so UnFreeze pops it first and can tell
            // whether a page-break flag sits beneath it.
            _status.Push(ws);

            app.Calculation = Excel.XlCalculation.xlCalculationManual;
            app.ScreenUpdating = false;
            app.DisplayStatusBar = false;
            app.EnableEvents = false;
            if (ws != null) ws.DisplayPageBreaks = false;
        }

        public static void UnFreeze()
        {
            Excel.Application app = AppX.GetApp();
            Excel.Worksheet ws = (Excel.Worksheet)_status.Pop();
            if (ws != null) ws.DisplayPageBreaks = (bool)_status.Pop();
            app.EnableEvents = (bool)_status.Pop();
            app.DisplayStatusBar = (bool)_status.Pop();
            app.ScreenUpdating = (bool)_status.Pop();
            app.Calculation = (Excel.XlCalculation)_status.Pop();
        }

        private static Stack<object> _status = new Stack<object>();

    }
}
