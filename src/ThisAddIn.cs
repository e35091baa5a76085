using System;
using VelneDex.UserSettings;
using VelneDex.Utils;
using Office = Microsoft.Office.Core;

namespace VelneDex
{
    /// <summary>
    /// The add-in as Excel loads it: the start hooks the event handlers to Excel, loads the
    /// user's preferences and connects to the data server; the shutdown closes that connection.
    /// </summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.Excel.AddInBase
    {
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            AppX.m_PE = new EvvorioEvents();
            AppX.m_PE.Hook(Application);
            UserPrefs.LoadFromReg();
            RtdClient.Instance.StartConnection();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            RtdClient.Instance.Close();
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }
    }
}
