using System;
using System.IO;
using Microsoft.Win32;

namespace VelneDex
    {
    internal class Logging
        {
        internal enum Level { Debug, Information, Warning, Error }

        private static StreamWriter LogFile;

        /// <summary>
        /// Opens the log under the base folder read from the registry; any failure leaves LogFile
        /// null and only traces the error.
        /// </summary>
        private static void OpenStream()
            {
            string sName;
            string sFName = "";
            try
                {
                string sDir;
                using (RegistryKey RegDTNkey = Registry.CurrentUser.OpenSubKey("Software\\MINOZO"))
                    sDir = RegDTNkey.GetValue("MINOZOBaseDir").ToString();

                sName = Path.Combine(sDir, @"System\VelneDex");
                sFName = sName + ".log";

                // A missing file returns an early placeholder date, which the year test skips.
                DateTime dt = File.GetLastWriteTime(sFName);        // If log file is older, move the old to old name, start new
                // Keeps one previous day: the old log replaces any earlier _Prev file.
                if (dt.Year > 1900 && dt.Date != DateTime.Today)    // Ignore dummy value if function fails
                    {
                    string sOldName = sName + "_Prev.log";
                    if (File.Exists(sOldName)) File.Delete(sOldName);
                    if (File.Exists(sFName)) File.Move(sFName, sOldName);
                    }

                LogFile = new StreamWriter(sFName, true);
                if (LogFile != null) LogFile.WriteLine("");
                }
            catch (Exception ex)
                { System.Diagnostics.Trace.WriteLine(String.Format("Error opening logging stream \"{0}\" - {1}", sFName, ex)); }
           
            }   // End of routine OpenStream

        internal static void Log(string sMsg, Level level = Level.Information)
            {
            // Retries opening on each call while no stream is open.
            if (LogFile == null) OpenStream();

            string sTime = System.DateTime.Now.ToString("hh:mm:ss tt MM/dd/yy");
            // Indents continuation lines of multi-line messages under the entry.
            string sLog = String.Format("{0} - {1}\t{2}", sTime, level.ToString(), sMsg.Replace("\n", "\r\n\t"));
            if (LogFile != null)
                {
                LogFile.WriteLine(sLog); LogFile.Flush();
                }
            else    // Fall back to logging for debugger
                { System.Diagnostics.Trace.WriteLine(sLog); }
            }   // End of routine Log

        }   // End of class Logging
    }   // End of namespace VelneDex
