namespace VelneDex
{
    partial class ThisAddIn
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        internal Microsoft.Office.Interop.Excel.Application Application;

        /// <summary>
        /// Takes the host's application and makes this the add-in that Globals names.
        /// </summary>
        protected override void Initialize()
        {
            Application = GetHostItem<Microsoft.Office.Interop.Excel.Application>();
            Globals.ThisAddIn = this;
        }

        protected override void InternalStartup()
        {
            Startup += new System.EventHandler(ThisAddIn_Startup);
            Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
    }

    internal sealed partial class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
