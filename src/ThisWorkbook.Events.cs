/*
 * Handles Excel workbook and sheet events for the add-in. Open, save and deactivate keep AppX's
 * current workbook and its stored XML part in step with Excel, while sheet changes rescan cell
 * comments so a table whose marker comment has moved is reattached or cloned. Right-click and
 * double-click on a table cell or a broken control cell lead to breaking the cell or to the
 * create/modify dialogs. Each dialog copies a table's settings into a form and, on OK, builds a
 * replacement table, updates the sheet from it and registers it with AppX, or cleans it up if the
 * update fails. Save and after-save share m_sWBN to detect a rename, and m_sClose follows the
 * closing workbook's name through that rename. A timer tick drains queues of history and
 * forward-curve tables waiting to expand.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;

namespace VelneDex
{
    partial class EvvorioEvents
    {
        public int m_init = 0;

        /// <summary>
        /// Static, so a single timer is shared by every instance of the class.
        /// </summary>
        internal static System.Windows.Forms.Timer m_timer;


        #region WorkbookOpen/Save/AfterSave/BeforeClose Logic

        /// <summary>
        /// The opened workbook is made current first, so AppX already holds it when LoadXmlPart
        /// runs.
        /// </summary>
        private void WorkbookOpen(Excel.Workbook workbook)
        {
            Logging.Log($"Open Workbook: {workbook.Name}");
            AppX.SetWB(workbook);
            AppX.LoadXmlPart();
        }

        private string m_sWBN;

        /// <summary>
        /// Makes the workbook being saved current for the duration of the save steps, then restores
        /// whatever was current before. The finally block puts it back even when a step throws.
        /// Errors are logged and shown, but Cancel is never set, so Excel still goes ahead with the
        /// save. StoreXmlPart comes last, after the rename check, validation and UpdErrVal, so the
        /// stored part reflects their results.
        /// </summary>
        private void WorkbookSave(Excel.Workbook workbook, bool SaveAsUI, ref bool Cancel)
        {
            Logging.Log($"Save Workbook: {workbook.Name}");

            // Previous current workbook, possibly a different one or null, kept for the restore in
            // the finally block.
            var wb = AppX.GetWB();
            AppX.SetWB(workbook);
            try
            {
                Logging.Log($"Begin Workbook Save");
                AppX.CheckWorkbookRename();
                AppX.Validate();
                AppX.UpdErrVal();
                AppX.StoreXmlPart();
                Logging.Log($"End Workbook Save");
            }
            catch (Exception ex)
            {
                Logging.Log($"ERROR Saving Workbook: {ex}");
                MessageBox.Show($"ERROR Saving Workbook: {ex}");
            }
            finally
            {
                AppX.SetWB(wb);
            }
            // Keeps the name the saved workbook has before the save, so WorkbookAfterSave can
            // compare it with the name it has afterwards.
            m_sWBN = workbook.Name;
        }

        /// <summary>
        /// Runs after Excel has saved, when workbook.Name already holds the new name. UpdateRefs is
        /// given the new and old names on every save, even when they are equal. If this workbook
        /// was the one being closed, m_sClose is moved to the new name. For example, saving
        /// "Book1.xlsx" as "Prices.xlsx" with m_sClose "Book1.xlsx" logs the rename and leaves
        /// m_sClose as "Prices.xlsx". m_sWBN is then reset to "".
        /// </summary>
        private void WorkbookAfterSave(Excel.Workbook workbook, bool Success)
        {
            AppX.UpdateRefs(workbook.Name, m_sWBN);
            if (workbook.Name != m_sWBN)
                Logging.Log(string.Format("Rename Workbook: {0} -> {1}", m_sWBN, workbook.Name));
            if (m_sClose == m_sWBN)
                m_sClose = workbook.Name;
            m_sWBN = "";
        }

        /// <summary>
        /// Name of the workbook last reported to WorkbookBeforeClose, updated by WorkbookAfterSave
        /// when that workbook is renamed during the save.
        /// </summary>
        internal string m_sClose;       // Yes, I know, saving a variable as a string ees kind of lame.

        /// <summary>
        /// Only records the name; bCancel is left alone, so the close proceeds.
        /// </summary>
        private void WorkbookBeforeClose(Excel.Workbook workbook, ref bool bCancel)
        {
            Logging.Log($"Close Workbook: {workbook.Name}");
            m_sClose = workbook.Name;
        }

        /// <summary>
        /// Only a worksheet is passed to SheetDeactivated, because a chart sheet fails the cast and
        /// gives null. AppX's current workbook is then cleared, so no workbook is current until
        /// another is set.
        /// </summary>
        private void WorkbookDeactivated(Excel.Workbook workbook)
        {
            var sheet = workbook.ActiveSheet as Excel.Worksheet;
            if (sheet != null)
                SheetDeactivated(sheet);

            AppX.SetWB(null);
        }

        /// <summary>
        /// Excel passes the deleted sheet as object. Only worksheets reach AppX.DeleteSheet; chart
        /// sheets and other sheet kinds return early.
        /// </summary>
        private void SheetDelete(object sheet)
        {
            Excel.Worksheet sheetObj = null;
            if (sheet is Excel.Worksheet) sheetObj = (Excel.Worksheet)sheet;
            if (sheetObj == null)     // Not usually a Worksheet
                return;
            AppX.DeleteSheet(sheetObj);
        }

        #endregion

        #region SheetChanged/Deactivated

        /// <summary>
        /// Every comment on the sheet is rechecked, whichever cells are in range.
        /// </summary>
        private void SheetChanged(object sheet, Excel.Range range)
        {
            CheckAllComments(sheet as Excel.Worksheet);
        }

        /// <summary>
        /// A new sheet, for example a copy of an existing one, may already carry marker comments,
        /// so they are checked at once.
        /// </summary>
        private void NewSheet(Excel.Workbook wb, object sheet)
        {
            CheckAllComments(sheet as Excel.Worksheet);
        }

        private void CheckAllComments(Excel.Worksheet sheet)
        {
            // A chart sheet or other non-worksheet arrives here as null and is skipped.
            if (sheet == null) return;

            foreach (Excel.Comment comment in sheet.Comments)
                CheckComment(comment);
        }

        /// <summary>
        /// Returns the table that a marker comment belongs to, repairing the link when the comment
        /// is no longer at that table's top-left cell. Comments whose text gives no table name, or
        /// whose parent is not a range, are left untouched and give null. A table at the comment's
        /// cell with a matching top-left address is returned as is. Otherwise the comment is
        /// cleared, the table is looked up by name, and a clone anchored at the comment's cell is
        /// registered and given a fresh comment.
        /// </summary>
        private TableObj CheckComment(Excel.Comment comment)
        {
            if (comment == null)
                return null;

            string tableName = EvvorioRange.ExtractName(comment.Text());
            if (tableName == null)
                return null;

            Excel.Range cmntRange = comment.Parent as Excel.Range;

            if (cmntRange == null)
                return null;

            string A1Cell = cmntRange.get_Address(ColumnAbsolute: true, External: true);

            // Table whose cells cover the comment's cell, if any; it is only accepted below when
            // its first cell is exactly this cell.
            TableObj table = AppX.GetTable(cmntRange);

            // Absolute external addresses on both sides, so the comment's cell and the table's
            // cells are compared on the same terms, workbook and sheet included. A match means the
            // comment is still where its table is.
            if (table?.GetCells(0, 0, 0, 0)?.get_Address(ColumnAbsolute: true, External: true) == A1Cell)
                return table;

            // Cleared before any lookup, so when no table of that name exists the comment stays
            // removed and null is returned. For example, a "T1" comment on a cell with no table is
            // cleared; if FindTable("T1") succeeds, a clone anchored at that cell is added and
            // commented.
            cmntRange.ClearComments();

            if (table == null)
                table = AppX.FindTable(tableName);

            if (table == null)
                return null;

            // Clone can return null; then nothing is registered, no comment is set, and null is
            // returned.
            TableObj clone = table.Clone(cmntRange);
            if (clone != null)
            {
                AppX.AddTable(clone);
                clone.SetComment(cmntRange);
            }
            return clone;
        }
        #endregion

        #region SheetBeforeRightClick/BreakControlCell

        /// <summary>
        /// Offers to break a table's control cell on right-click, but only when the current user's
        /// registry value BreakCtrlCell is the integer 1. A missing key, a missing value or a value
        /// of another type returns with Cancel false, so Excel's context menu shows as usual.
        /// Cancel becomes true only after a confirmed break, which suppresses the menu. Any
        /// exception is shown in an error box and the menu still appears.
        /// </summary>
        private void SheetBeforeRightClick(Excel.Range xRng, ref bool Cancel)
        {
            Cancel = false;
            if (xRng == null) return;

            // OpenSubKey without a writable flag opens the key read-only; it returns null when the
            // key is absent, which the null-conditional calls below allow for.
            Microsoft.Win32.RegistryKey EvvorioKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\MINOZO\VelneDex");
            object oVal = EvvorioKey?.GetValue("BreakCtrlCell");
            EvvorioKey?.Close();
            if (!(oVal is int) || (int)oVal != 1)        // break cell option disabled?
                return;

            TableObj tblObj = null;

            try
            {
                tblObj = AppX.GetTable(xRng);
                if (tblObj != null)
                {
                    DialogResult result = MessageBox.Show("Would you like to break this control cell?", AppX.EvvorioCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Yes)
                    {
                        AppX.BreakTable(xRng, tblObj);
                        Cancel = true;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString(), AppX.EvvorioCaption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
        #endregion

        #region BreakControlCell

        /// <summary>
        /// Two paths. A cell inside a registered table opens that table's dialog after a silent
        /// connection check. Otherwise a cell whose formula carries the control-cell marker is
        /// treated as a broken control cell: after VerifyEvvorio, the formula is parsed into a new
        /// table and the dialog is opened with the old range and name. Cells matching neither keep
        /// Cancel false, so Excel's default double-click editing runs.
        /// </summary>
        private void SheetBeforeDoubleClick(Excel.Range xRng, ref bool Cancel)
        {
            Cancel = false;
            if (xRng == null) return;

            TableObj tabObj = null;

            try
            {
                tabObj = AppX.GetTable(xRng);
                if (tabObj != null)
                {
                    // Set before the connection check, so a failed check still keeps Excel from
                    // entering edit mode on the cell.
                    Cancel = true;

                    if (! VerifySilientEvvorioConnection())
                        return;

                    // Wait cursor for the dialog setup; the finally block restores the default
                    // cursor even when OpenTableDlg throws.
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                    try
                    {
                        OpenTableDlg(tabObj, null, null);
                    }
                    finally
                    {
                        System.Windows.Forms.Cursor.Current = Cursors.Default;
                    }

                    return;
                }

                if (!IsCtrlCell(xRng))
                    return;

                // Cancel is also set before the connection check here, for the same reason as
                // above.
                Cancel = true;

                if (!VerifyEvvorio())
                    return;

                string sNR = GetRngName(xRng);    // After CleanUp the named range has been deleted!!!
                tabObj = ParseCtrlCell(xRng, sNR);
                // The old range and its name are passed so OpenTableDlg can remove a name once the
                // dialog ends.
                if (tabObj != null)
                    OpenTableDlg(tabObj, xRng, sNR);
            }

            catch (Exception err)
            {
                MessageBox.Show(err.ToString(), AppX.EvvorioCaption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Plain substring test on the formula text; an empty cell's formula is "" and gives false.
        /// </summary>
        internal bool IsCtrlCell(Excel.Range xRng)
        {
            string sFormula = xRng.Formula.ToString();
            return (sFormula.IndexOf("&IF(IFERROR(RTD(") > -1);   // It's a control cell
        }

        /// <summary>
        /// Precondition: the formula must contain the marker, as checked by IsCtrlCell, because its
        /// index is used as the cut length. Only the text before the marker is kept; it is split on
        /// '=', double quote and space, with empty pieces dropped, and the first token is
        /// upper-cased. For example, a prefix ="Daily" gives the single token "DAILY". The user is
        /// then asked to confirm; No returns null, Yes builds the table through ParseTable.
        /// </summary>
        internal TableObj ParseCtrlCell(Excel.Range xRng, string sNR)
        {
            string sRngFormula = xRng.Formula.ToString();
            int i = sRngFormula.IndexOf("&IF(IFERROR(RTD(");
            sRngFormula = sRngFormula.Substring(0, i);

            char[] seps = { '=', '\"', ' ' };
            List<string> sList = new List<string>(sRngFormula.Split(seps, StringSplitOptions.RemoveEmptyEntries));
            sList[0] = sList[0].ToUpper();
            Type objType = ParseTableType(sNR, sList);

            // TableTypeStr gives "" for a null type; ParseTable then returns null, so a Yes answer
            // opens no dialog.
            string sTT = TableTypeStr(objType);
            DialogResult oDR1 = MessageBox.Show("VelneDex has determined this is a broken control cell.\r\n" +
                                                "Would you like to rebuild the " + sTT + " table?",
                                                AppX.EvvorioCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (oDR1 == DialogResult.No)
                return null;

            return ParseTable(objType, xRng, sList);
        }

        /// <summary>
        /// Chooses the table type from the token count. With one token, "QUOTES" means TableQuote;
        /// "DAILY", "WEEKLY" or "MONTHLY" get a "1" inserted in front, so ["DAILY"] becomes ["1",
        /// "DAILY"], the two-token shape ParseTable expects. With two tokens, a second token of
        /// "MINUTE" is chosen. For these interval cases, a range name containing "PxC" gives
        /// ChartTable and any other name gives TableHistory. Every other shape gives null. The
        /// insert changes the caller's list.
        /// </summary>
        internal Type ParseTableType(string sNR, List<string> sList)
        {
            Type objType = null;
            var cc = (sNR.IndexOf("PxC") > -1);   // is this control cell for a chart?
            switch (sList.Count)
            {
                case 1:
                    if (sList[0].Equals("QUOTES"))
                    {
                        objType = typeof(TableQuote);
                        break;
                    }
                    // broken daily/weekly/monthly table doesn't have the word "day", "week', or "month"
                    if (sList[0].Equals("DAILY") || sList[0].Equals("WEEKLY") || sList[0].Equals("MONTHLY"))
                    {
                        sList.Insert(0, "1");
                        if (cc)
                            objType = typeof(Charts.ChartTable);
                        else
                            objType = typeof(TableHistory);
                    }
                    break;

                case 2:
                    if (sList[1].Equals("MINUTE"))
                    {
                        if (cc)
                            objType = typeof(Charts.ChartTable);
                        else
                            objType = typeof(TableHistory);
                    }
                    break;
            }
            return objType;
        }

        /// <summary>
        /// Reading Name on a range that has no defined name throws, so any failure is swallowed and
        /// "" is returned. An empty name then selects TableHistory over ChartTable in
        /// ParseTableType.
        /// </summary>
        internal string GetRngName(Excel.Range xRng)
        {
            string sVal = "";
            try
            {
                sVal = xRng.Name.Name;
            }
            catch { }
            return sVal;
        }

        /// <summary>
        /// Text for the rebuild prompt; "" for a null or unrecognised type.
        /// </summary>
        internal string TableTypeStr(Type tt)
        {
            if (tt == typeof(TableQuote))
                return "Quote";
            if (tt == typeof(Charts.ChartTable))
                return "Chart";
            if (tt == typeof(TableHistory))
                return "History";
            return "";
        }

        /// <summary>
        /// Builds a table of the chosen type and lets it rebuild itself from the control cell.
        /// Chart and history tables take the first two tokens, for example "1" and "DAILY". Any
        /// other type gives null.
        /// </summary>
        internal TableObj ParseTable(Type tt, Excel.Range xRng, List<string> sList)
        {
            if (tt == typeof(TableQuote))
            {
                TableQuote qTab = new TableQuote();
                qTab.Rebuild(xRng);
                return qTab;
            }
            if (tt == typeof(Charts.ChartTable))
            {
                Charts.ChartTable chTab = new Charts.ChartTable(sList[0], sList[1]);
                chTab.Rebuild(xRng);
                return chTab;
            }
            if (tt == typeof(TableHistory))
            {
                TableHistory hTab = new TableHistory(sList[0], sList[1]);
                hTab.Rebuild(xRng);
                return hTab;
            }
            return null;
        }

        #endregion BreakControlCell

        #region Create/Modify Dialogs

        /// <summary>
        /// Dispatches to the dialog for the table's exact runtime type. Exact GetType comparisons
        /// matter: ChartTable is passed where a TableHistory is expected in OpenChartDlg, so a
        /// chart must not take the history branch. An unresolvable anchor logs and returns before
        /// any dialog. ReadFromSheet runs first, so the form shows what the sheet currently holds.
        /// </summary>
        internal void OpenTableDlg(TableObj to, Excel.Range xOldRng, string sNR)
        {
            Excel.Range anchor = to.m_anchor.XlRange();
            if (anchor == null)
            {
                AppX.LogXlRange("EvvorioEvents::SheetBeforeDoubleClick   XlRange returned null\n");
                return;
            }
            DialogResult oDR = DialogResult.None;
            to.ReadFromSheet();
            if (to.GetType() == typeof(TableQuote))
            {
                oDR = OpenQuoteDlg((TableQuote)to, anchor);
            }
            else if (to.GetType() == typeof(TableHistory))
            {
                oDR = OpenHistDlg((TableHistory)to, anchor);
            }
            else if (to.GetType() == typeof(Charts.ChartTable))
            {
                oDR = OpenChartDlg((Charts.ChartTable)to);
            }
            else if (to.GetType() == typeof(TableFwdCurve))
            {
                oDR = OpenFwdCurveDlg((TableFwdCurve)to, anchor);
            }
            else if (to.GetType() == typeof(Fuel.FuelTable))
            {
                // OpenFuelDlg returns nothing, so oDR stays None for fuel tables and the
                // named-range step below does nothing for them.
                OpenFuelDlg((Fuel.FuelTable)to, anchor);
            }
            // Only rebuilt control cells pass xOldRng. Cancel removes the name from the new
            // table's anchor; OK deletes the old named range sNR. Delete (No) and other results
            // leave names as they are.
            if (xOldRng != null)
            {
                if (oDR == DialogResult.Cancel)
                    to.m_anchor.RemoveName();
                else if (oDR == DialogResult.OK)
                    AppX.DelNameRange(sNR);
            }
        }

        /// <summary>
        /// Unlike the silent check, a restartable client is only kicked off and the user is told to
        /// retry, returning false without waiting. A connected but unauthorised user gets a message
        /// and false.
        /// </summary>
        internal bool VerifyEvvorio()
        {
            if (Utils.RtdClient.Instance.IsRestartable)
            {
                Utils.RtdClient.Instance.StartConnection();
                AppX.MessageBox("ProphetX is connecting, please wait a moment and try again");
                return false;
            }
            if (!Utils.RtdClient.Instance.IsAllRight)
            {
                AppX.MessageBox("This user ID is not authorized for ProphetX Excel Add-in functionality");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used on the double-click path for an existing table. A restartable client is started and
        /// its login checked synchronously under a wait cursor. Failure is reported only when the
        /// client is no longer restartable and not authorised; if it is still restartable after the
        /// attempt, the check passes. Exceptions are logged without a message box and give false,
        /// and every exit path restores the default cursor.
        /// </summary>
        internal bool VerifySilientEvvorioConnection()
        {
            try
            {
                if (Utils.RtdClient.Instance.IsRestartable)
                {
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                    Utils.RtdClient.Instance.StartConnection();
                    Utils.RtdClient.Instance.CheckLoginStatus();
                    System.Windows.Forms.Cursor.Current = Cursors.Default;
                }

                if (!Utils.RtdClient.Instance.IsRestartable && !Utils.RtdClient.Instance.IsAllRight)
                {
                    System.Windows.Forms.Cursor.Current = Cursors.Default;

                    AppX.MessageBox("This user ID is not authorized for ProphetX Excel Add-in functionality.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;

                Logging.Log($"RtdClient.VerifySilientEvvorioConnection: RTD server down - {ex}");
                return false;
            }
        }

        /// <summary>
        /// Form defaults come from the registry first; when modifying, the existing table's
        /// symbols, fields and orientation overwrite them and a Delete button is added. No means
        /// Delete and removes the old table. On OK the form is saved back to the registry, and a
        /// table is built only when both symbols and fields are non-empty. It is copy-constructed
        /// from the old table, or new at the range, and Update receives the old table. Success
        /// registers it; failure calls CleanUp. The result is returned so OpenTableDlg can handle
        /// names.
        /// </summary>
        internal DialogResult OpenQuoteDlg(TableQuote qTab, Excel.Range range)
        {
            FormQuote fQuote = new FormQuote();
            fQuote.LoadFromReg();
            if (qTab != null)
            {
                fQuote.Symbols = qTab.m_data.m_Syms;
                fQuote.Fids = qTab.m_data.m_Fields;
                fQuote.Orientation = qTab.IsHorz() ? LayoutOrientation.SymbolsHorizontal : LayoutOrientation.SymbolsVertical;
                fQuote.AddDeleteButton();
            }
            DialogResult dlgResult = fQuote.ShowDialogWithSearch(AppWindow);     // Shows the "Quote" dialog box ("Create Quote" or "Modify Quote")
            if (dlgResult == DialogResult.No)      // "Delete" Button Hit
            {
                if (qTab != null)
                    qTab.Remove();
            }
            else if (dlgResult == DialogResult.OK)
            {
                fQuote.SaveToReg();
                // With no symbols or no fields, OK is still returned but no table is built or
                // changed.
                if (fQuote.Symbols.Count > 0 && fQuote.Fids.Count > 0)
                {
                    TableQuote qTab1;
                    if (qTab != null)
                        qTab1 = new TableQuote(qTab);
                    else
                        qTab1 = new TableQuote(range, 1);
                    qTab1.m_data = new PxQuoteData(fQuote.Symbols, fQuote.Fids);
                    // "H" when symbols run horizontally, "V" otherwise, the same mapping IsHorz
                    // reads back into the form.
                    string sVHV = (fQuote.Orientation == LayoutOrientation.SymbolsHorizontal) ? "H" : "V";
                    qTab1.Layout = sVHV;
                    qTab1.Print("OnButtonQuotes: ");
                    if (qTab1.Update(qTab))
                        AppX.AddTable(qTab1);
                    else
                        qTab1.CleanUp();
                }
            }
            fQuote.Dispose();
            return dlgResult;
        }

        /// <summary>
        /// Same create/modify/delete flow as the quote dialog, using the "History" registry
        /// section. Here only the symbols must be non-empty. Interval, layout and display settings
        /// move between table and form through CopyHistTableToForm and CopyHistFormToTable.
        /// </summary>
        internal DialogResult OpenHistDlg(TableHistory hTab, Excel.Range range)
        {
            FormHistory fHist = new FormHistory(true);
            fHist.LoadFromReg("History");
            if (hTab != null)
            {
                fHist.Symbols = hTab.m_data.m_Syms;
                CopyHistTableToForm(hTab, fHist);
            }
            DialogResult dlgResult = fHist.ShowDialogWithSearch(AppWindow);
            if (dlgResult == DialogResult.No)       // "Delete" Button Hit
            {
                if (hTab != null)
                    hTab.Remove();
            }
            else if (dlgResult == DialogResult.OK)
            {
                fHist.SaveToReg();
                if (fHist.Symbols.Count > 0)
                {
                    TableHistory hTab1;
                    if (hTab != null)
                        hTab1 = new TableHistory(hTab);
                    else
                        hTab1 = new TableHistory(range, 1, null);
                    hTab1.m_data = new PxHistData(fHist.Symbols);
                    CopyHistFormToTable(fHist, hTab1);
                    hTab1.Print("OnButtonHistory: ");
                    if (hTab1.Update(hTab))
                        AppX.AddTable(hTab1);
                    else
                        hTab1.CleanUp();
                }
            }
            return dlgResult;
        }

        /// <summary>
        /// Same flow as the history dialog for forward curves, with the "FwdCurve" registry
        /// section, PxFwdData and the forward-curve copy helpers, which carry no average or
        /// standard-deviation flags.
        /// </summary>
        internal DialogResult OpenFwdCurveDlg(TableFwdCurve hTab, Excel.Range range)
        {
            FormFwdCurve fHist = new FormFwdCurve(true);
            fHist.LoadFromReg("FwdCurve");
            if (hTab != null)
            {
                fHist.Symbols = hTab.m_data.m_Syms;
                CopyFwdCurveTableToForm(hTab, fHist);
            }
            DialogResult dlgResult = fHist.ShowDialogWithSearch(AppWindow);
            if (dlgResult == DialogResult.No)       // "Delete" Button Hit
            {
                if (hTab != null)
                    hTab.Remove();
            }
            else if (dlgResult == DialogResult.OK)
            {
                fHist.SaveToReg();
                if (fHist.Symbols.Count > 0)
                {
                    TableFwdCurve hTab1;
                    if (hTab != null)
                        hTab1 = new TableFwdCurve(hTab);
                    else
                        hTab1 = new TableFwdCurve(range, 1, null);
                    hTab1.m_data = new PxFwdData(fHist.Symbols);
                    CopyFwdCurveFormToTable(fHist, hTab1);
                    hTab1.Print("OnButtonHistory: ");
                    if (hTab1.Update(hTab))
                        AppX.AddTable(hTab1);
                    else
                        hTab1.CleanUp();
                }
            }
            return dlgResult;
        }

        /// <summary>
        /// For an existing table, the chart area replaces xRng and the table anchor is resolved
        /// before the dialog; an unresolvable anchor returns None without showing it. Delete
        /// removes the old table; any result other than OK returns unchanged. On OK a ChartObj is
        /// built over xRng, and a new chart takes its table anchor from the chart's HistTabCell.
        /// Precision specs carry over from the old table. After a successful Update, the chart is
        /// created with Excel actions frozen; UnFreeze sits in finally, so it runs even when chart
        /// creation throws.
        /// </summary>
        internal DialogResult OpenChartDlg(Charts.ChartTable tableObj, Excel.Range xRng = null)
        {
            Charts.FormChart fChart = new Charts.FormChart();
            Excel.Range tableAnchor = null;
            if (tableObj != null)
            {
                fChart.Symbols = tableObj.m_data.m_Syms;
                CopyHistTableToForm(tableObj, fChart);
                fChart.ChartType = tableObj.ChartType;
                xRng = tableObj.ChartArea;
                tableAnchor = tableObj.m_anchor.XlRange();
                if (tableAnchor == null)
                {
                    AppX.LogXlRange("EvvorioEvents::OpenChartDlg1   XlRange returned null\n");
                    return DialogResult.None;
                }
            }
            DialogResult dlgResult = fChart.ShowDialogWithSearch(AppWindow);
            if (dlgResult == DialogResult.No)
            {
                if (tableObj != null)
                    tableObj.Remove();
                return dlgResult;
            }
            else if (dlgResult != DialogResult.OK)
            {
                return dlgResult;
            }
            fChart.SaveToReg();
            Charts.ChartObj chObj = new Charts.ChartObj(xRng);
            if (tableAnchor == null)
                tableAnchor = chObj.HistTabCell;
            Charts.ChartTable chTable = new Charts.ChartTable(chObj, tableAnchor);
            if (tableObj != null)
                chTable.PrecisionSpecs = tableObj.PrecisionSpecs;
            chTable.m_data = new PxHistData(fChart.Symbols);
            CopyHistFormToTable(fChart, chTable);
            chTable.ChartType = fChart.ChartType;
            if (chTable.Update(tableObj))
            {
                AppX.AddTable(chTable);
                ExcelActionControl.Freeze();
                try
                {
                    if (fChart.ChartType == ChartTypeEnum.Performance)
                        chTable.CreatePerformanceTable(0);
                    // RTD refresh and calculation of the table's extent run before CreateChart, so
                    // the chart is built after the table's formulas have been refreshed and
                    // recalculated.
                    AppX.GetApp().RTD.RefreshData();
                    chTable.GetExtent().Calculate();
                    chObj.CreateChart(chTable);
                    Excel.Range anchor = chTable.m_anchor.XlRange();
                    if (anchor == null)
                    {
                        AppX.LogXlRange("EvvorioEvents::OpenChartDlg2   XlRange returned null\n");
                    }
                    else
                    {
                        anchor.Select();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"OpenChartDlg: {ex}");
                }
                finally
                {
                    ExcelActionControl.UnFreeze();
                }
            }
            else
            {
                chTable.CleanUp();
            }
            return dlgResult;
        }

        /// <summary>
        /// Same create/modify/delete flow as the quote dialog, with ByType carried both ways.
        /// Unlike quotes, the table is built on OK even with empty symbols or fields. Nothing is
        /// returned, so callers cannot tell OK from Cancel.
        /// </summary>
        internal void OpenFuelDlg(Fuel.FuelTable fTab, Excel.Range range)
        {
            FormFuel fFuel = new FormFuel();
            fFuel.LoadFromReg();
            if (fTab != null)
            {
                fFuel.Symbols = fTab.m_data.m_Syms;
                fFuel.Fids = fTab.m_data.m_Fields;
                fFuel.ByType = fTab.ByType;
                fFuel.AddDeleteButton();
            }
            DialogResult dlgResult = fFuel.ShowDialogWithSearch(AppWindow);     // Shows the "Fuel" dialog box
            if (dlgResult == DialogResult.No)      // "Delete" Button Hit
            {
                if (fTab != null)
                    fTab.Remove();
                return;
            }
            else if (dlgResult != DialogResult.OK)
            {
                return;
            }
            fFuel.SaveToReg();
            Fuel.FuelTable fTab1;
            if (fTab != null)
                fTab1 = new Fuel.FuelTable(fTab);
            else
                fTab1 = new Fuel.FuelTable(range, 1);
            fTab1.m_data = new PxQuoteData(fFuel.Symbols, fFuel.Fids);
            fTab1.ByType = fFuel.ByType;
            fTab1.Print("OnButtonFuel: ");
            if (fTab1.Update(fTab))
                AppX.AddTable(fTab1);
            else
                fTab1.CleanUp();
        }

        /// <summary>
        /// Fills the form from an existing table, so a Delete button is always added. The days
        /// setting moves between two enum types by value name: the table's value is turned into
        /// text and parsed into UCInterval.DaysEnum. When parsing fails, the form keeps its default
        /// day selection.
        /// </summary>
        private void CopyHistTableToForm(TableHistory hTab, FormHistory hForm)
        {
            hForm.IntervalUnit = hTab.m_interval.GetItvlUnit();
            hForm.IntervalAmount = hTab.m_interval.GetComp();
            hForm.Periods = hTab.m_interval.m_nPeriods;
            hForm.Order = hTab.m_interval.GetOrder();
            hForm.Orientation = hTab.IsHorz() ? LayoutOrientation.SymbolsHorizontal : LayoutOrientation.SymbolsVertical;
            hForm.DateTimeList = hTab.m_interval.m_dDateList;

            hForm.AddDeleteButton();
            hForm.ShowAverage = hTab.m_bShowAvg;
            hForm.ShowStdDev = hTab.m_bShowStdDev;
            hForm.BlankCode = hTab.m_sBlankCode;

            var bDaysEnum = new UCInterval.DaysEnum();
            if (Enum.TryParse(hTab.m_interval.m_days.ToString(), out bDaysEnum))
            {
                hForm.DaysSelection = bDaysEnum;
            }
            hForm.RangeSelection = hTab.m_interval.m_RangeSelection;
        }

        /// <summary>
        /// Replaces the table's interval with a new PxInterval built from the form; unit, amount
        /// and order are passed as text. Day selection maps back by name, and a name
        /// PxInterval.DayEnum cannot parse falls back to TradingDays.
        /// </summary>
        private void CopyHistFormToTable(FormHistory hForm, TableHistory hTab)
        {
            string sInterval = hForm.IntervalUnit.ToString();
            string sComp = hForm.IntervalAmount.ToString();

            var rDaysEnum = new PxInterval.DayEnum();
            if(!Enum.TryParse(hForm.DaysSelection.ToString(), out rDaysEnum))
            {
                rDaysEnum = PxInterval.DayEnum.TradingDays;
            }

            hTab.m_interval = new PxInterval(sInterval, sComp, hForm.Periods, hForm.Order.ToString(), hForm.DateTimeList, rDaysEnum, hForm.RangeSelection);
            string sVHV = (hForm.Orientation == LayoutOrientation.SymbolsHorizontal) ? "H" : "V";
            hTab.Layout = sVHV;
            hTab.m_bShowAvg = hForm.ShowAverage;
            hTab.m_bShowStdDev = hForm.ShowStdDev;
            hTab.m_sBlankCode = hForm.BlankCode;
        }

        /// <summary>
        /// Forward-curve counterpart of CopyHistTableToForm, without the average and
        /// standard-deviation flags.
        /// </summary>
        private void CopyFwdCurveTableToForm(TableFwdCurve hTab, FormFwdCurve hForm)
        {
            hForm.IntervalUnit = hTab.m_interval.GetItvlUnit();
            hForm.IntervalAmount = hTab.m_interval.GetComp();
            hForm.Periods = hTab.m_interval.m_nPeriods;
            hForm.Order = hTab.m_interval.GetOrder();
            hForm.Orientation = hTab.IsHorz() ? LayoutOrientation.SymbolsHorizontal : LayoutOrientation.SymbolsVertical;
            hForm.DateTimeList = hTab.m_interval.m_dDateList;

            hForm.AddDeleteButton();
            hForm.BlankCode = hTab.m_sBlankCode;

            var bDaysEnum = new UCInterval.DaysEnum();
            if (Enum.TryParse(hTab.m_interval.m_days.ToString(), out bDaysEnum))
            {
                hForm.DaysSelection = bDaysEnum;
            }
            hForm.RangeSelection = hTab.m_interval.m_RangeSelection;
        }

        /// <summary>
        /// Forward-curve counterpart of CopyHistFormToTable, with the same TradingDays fallback for
        /// day selection.
        /// </summary>
        private void CopyFwdCurveFormToTable(FormFwdCurve hForm, TableFwdCurve hTab)
        {
            string sInterval = hForm.IntervalUnit.ToString();
            string sComp = hForm.IntervalAmount.ToString();

            var rDaysEnum = new PxInterval.DayEnum();
            if (!Enum.TryParse(hForm.DaysSelection.ToString(), out rDaysEnum))
            {
                rDaysEnum = PxInterval.DayEnum.TradingDays;
            }

            hTab.m_interval = new PxInterval(sInterval, sComp, hForm.Periods, hForm.Order.ToString(), hForm.DateTimeList, rDaysEnum, hForm.RangeSelection);
            string sVHV = (hForm.Orientation == LayoutOrientation.SymbolsHorizontal) ? "H" : "V";
            hTab.Layout = sVHV;
            hTab.m_sBlankCode = hForm.BlankCode;
        }

        /// <summary>
        /// Case-insensitive through ToUpper: "close" and "OpenInt" are accepted, while null, "" or
        /// "Last" are rejected.
        /// </summary>
        internal static bool IsValidDailyFid(string fidName)
        {
            if (fidName == null || fidName == "")
                return false;
            switch (fidName.ToUpper())
            {
                case "DATE":
                case "OPEN":
                case "HIGH":
                case "DATETIME":
                case "LOW":
                case "CLOSE":
                case "VOLUME":
                case "OPENINT":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the daily-field picker at the mouse cursor, or at (x, y) when both are
        /// non-negative, 6 pixels lower. A field name that fails IsValidDailyFid is replaced by
        /// "Close" before the dialog opens; that value is returned on Cancel or when nothing is
        /// selected. Any other result, OK included, reads the list selection.
        /// </summary>
        internal static string PopupDailyFids(string fidName, double x, double y)
        {
            FormDailyFids fDlg = new FormDailyFids();
            System.Drawing.Point ptLoc = Cursor.Position;
            if (x >= 0 && y >= 0)
            {
                ptLoc.X = (int)x;
                ptLoc.Y = (int)y;
            }
            fDlg.SetDesktopLocation(ptLoc.X, ptLoc.Y + 6);
            fDlg.StartPosition = FormStartPosition.Manual;
            if (!IsValidDailyFid(fidName))      // force a fid until someone picks one...
                fidName = "Close";
            DialogResult result = fDlg.ShowDialog();
            if (result == DialogResult.OK)
            { }
            else if (result == DialogResult.Cancel)
            {
                return fidName;
            }
            // On OK the selected list item is returned, or with nothing selected the field as it
            // was.
            int index = fDlg.listBox1.SelectedIndex;
            if (index < 0)
                return fidName;
            return fDlg.listBox1.Items[index].ToString();
        }

        /// <summary>
        /// Excel's main window wrapped as a handle for each ShowDialogWithSearch call; null when
        /// AppX has no application.
        /// </summary>
        protected WindowHandle AppWindow
        {
            get
            {
                Excel.Application app = AppX.GetApp();
                if (app != null)
                    return new WindowHandle((IntPtr)app.Hwnd);
                return null;
            }
        }

        #endregion Create/Modify Dialogs

        #region Expand Waiting Tables

        /// <summary>
        /// Does nothing while screen updating is already off, so it never turns back on screen
        /// updating that something else turned off. Empty queues also return early, so the setting
        /// is not toggled on idle ticks. The history queue is drained completely before the
        /// forward-curve queue.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if (!AppX.GetApp().ScreenUpdating)
            {
                return;
            }
            if (WaitingToExpand.IsEmpty && WaitingToExpandCurve.IsEmpty)
            {
                return;
            }
            try
            {
                AppX.GetApp().ScreenUpdating = false;

                // The queues are drained in one go while screen updating is off. A failing expansion
                // ends the pass with a logged error; tables still queued stay for the next tick, and
                // screen updating is always turned back on.
                while (WaitingToExpand.TryDequeue(out Tuple<TableHistory, string> dequeued))
                {
                    // Item2 is the string each queued entry carries for ExpandTable.
                    dequeued.Item1.ExpandTable(dequeued.Item2);
                }
                while (WaitingToExpandCurve.TryDequeue(out Tuple<TableFwdCurve, string> curve))
                {
                    curve.Item1.ExpandTable(curve.Item2);
                }
            }
            catch (Exception ex)
            {
                Logging.Log($"ERROR Expanding Table: {ex}", Logging.Level.Error);
            }
            finally
            {
                AppX.GetApp().ScreenUpdating = true;
            }
        }

        #endregion Expand Waiting Tables
    }
}
