/*
 * Constants for the RTD server ProgId, the help page address, the not-ready marker text, the
 * registry subkey and the process name.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.Utils
{
    internal struct EvvorioInfoConfig
    {
        public const string RtdProgId = "ProphetX.RtdServer";
        public const string HelpUrl = "http://www.trading-help.example/trading/support/documentation/EvvorioHelpV4/Installing_Excel_Addin.htm";
        /// <summary>
        /// The text used as the RTD not-ready marker.
        /// </summary>
        public const string RtdNotReady = "Wait";
        public const string RegSubKey = "Info";
        public const string ProphetXProcessName = "ProphetX";
    };
}
