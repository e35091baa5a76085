/*
 * Gives Excel the ribbon markup embedded in the assembly and handles the ribbon's callbacks. Each
 * table button passes NewTable a delegate that opens its dialog. NewTable runs that delegate with
 * the current selection, but only after the permission check succeeds. Help launches the help URL
 * instead.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace VelneDex
{
    /// <summary>
    /// The ribbon (Ribbon.xml): each button opens its dialog for a new table at the selected
    /// cell, once the permission check passes; Help opens the add-in's help page.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : Office.IRibbonExtensibility
    {
        public string GetCustomUI(string ribbonID)
        {
            // The resource name must match the embedded file's namespace-qualified name; if it
            // does not, the stream is null and the StreamReader constructor throws.
            using (Stream stream = typeof(Ribbon).Assembly.GetManifestResourceStream("VelneDex.Ribbon.xml"))
            using (StreamReader reader = new StreamReader(stream)) {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// These handlers pass null as the dialog's first argument and the selection as its range;
        /// when the check fails, no dialog opens.
        /// </summary>
        public void OnButtonQuotes(Office.IRibbonControl control) => NewTable(range => AppX.m_PE.OpenQuoteDlg(null, range));
        public void OnButtonHistory(Office.IRibbonControl control) => NewTable(range => AppX.m_PE.OpenHistDlg(null, range));
        public void OnButtonFwdCurve(Office.IRibbonControl control) => NewTable(range => AppX.m_PE.OpenFwdCurveDlg(null, range));
        public void OnButtonChart(Office.IRibbonControl control) => NewTable(range => AppX.m_PE.OpenChartDlg(null, range));
        public void OnButtonFuel(Office.IRibbonControl control) => NewTable(range => AppX.m_PE.OpenFuelDlg(null, range));
        /// <summary>
        /// Process.Start with a URL hands it to the shell, which opens it in the default browser.
        /// </summary>
        public void OnButtonHelp(Office.IRibbonControl control) => System.Diagnostics.Process.Start(Utils.EvvorioInfo.Instance.GetHelpUrl());

        private static void NewTable(Action<Excel.Range> open)
        {
            if (AppX.m_PE.VerifyEvvorio()) {
                // The selection is cast with as, so when it is not a range (a chart or shape, for
                // example), the dialog receives null.
                open(AppX.GetApp().Selection as Excel.Range);
            }
        }
    }
}
