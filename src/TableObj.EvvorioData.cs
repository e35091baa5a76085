using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Xml;
using VelneDex.UserSettings;

namespace VelneDex
{

    // A collection of symbols and a collection of fields
    internal class PxQuoteData
    {
        internal List<PxSym>   m_Syms   = new List<PxSym>();
        internal List<PxField> m_Fields = new List<PxField>();
        internal PxQuoteData()
        {
        }
        internal PxQuoteData(List<PxSym> Syms, List<PxField> Fields)
        {
            // The given lists are kept by reference, not copied.
            m_Syms   = Syms;
            m_Fields = Fields;
        }
        internal void LoadXml(XmlNode node)
        {
            XmlNode pxqnode = node["QuoteData"];
            // Entries are appended, so loading into a non-empty object adds to the existing lists.
            foreach (XmlNode s in pxqnode.SelectNodes("PxSym"))
            {
                PxSym pxs = new PxSym("");
                pxs.LoadXml(s);
                m_Syms.Add(pxs);
            }
            foreach (XmlNode f in pxqnode.SelectNodes("PxField"))
            {
                PxField pxf = new PxField("", "", "", null);
                pxf.LoadXml(f);
                m_Fields.Add(pxf);
            }
        }
        internal void StoreXml(XmlNode node)
        {
            XmlElement pxqnode = XmlX.InsTag(node, "QuoteData");
            foreach (PxSym s in m_Syms)
            {
                s.StoreXml(pxqnode);
            }
            foreach (PxField f in m_Fields)
            {
                f.StoreXml(pxqnode);
            }
        }
        internal int TotCnt()
        {
            // Currency conversion adds two columns and unit conversion one. For example, 3 fields
            // with both conversions give 6 columns.
            int nTotCols = m_Fields.Count;
            // One symbol needing conversion is enough to add the columns for the whole table.
            if (CnvrtCur())
                nTotCols += 2;                      // Account for extra currency
            if (CnvrtUnit())
                nTotCols++;                         // Account for extra units
            return nTotCols;
        }
        internal bool CnvrtCur()
        {
            foreach (PxSym s in m_Syms)
            {
                if (s.CnvrtCur())
                    return true;
            }
            return false;
        }
        internal bool CnvrtUnit()
        {
            foreach (PxSym s in m_Syms)
            {
                if (s.CnvrtUnit())
                    return true;
            }
            return false;
        }
        internal void Clear()
        {
            m_Syms.Clear();
            m_Fields.Clear();
        }
    }

    // Base class for managing tables in Excel
    // - This is a EvvorioRange with knowledge of table types
    internal class TableObj
    {
        private void TableObjectClear()
        {
            m_anchor     = null;
            m_nDesc      = 0;                   // Need: sensible default
            m_nStat      = -1;                  // This should always be reset by the caller
        }

        // Private properties
        internal String Layout;                                         // Promoted from EvvorioRange
        internal EvvorioRange m_anchor;                                     // Use this for table identification
        internal int      m_nDesc;
        internal int      m_nStat;
        protected int     DarkRowIx;

        /// <summary>
        /// Single quotes are swapped for double quotes so the literal can be written readably. The
        /// label gets "(OFF)" appended unless the server reports login state 1.
        /// </summary>
        protected readonly String _offlineForm = @"='{0}'&IF(IFERROR(RTD('RTDSERVER',,'INFO','LOGIN'),0)=1,'','(OFF)')".Replace("'", "\"").Replace("RTDSERVER", "ProphetX.RtdServer");
        /// <summary>
        /// Takes the text after the first "*" in the referenced cell and converts it to a number.
        /// </summary>
        protected readonly String _currencyForm = @"=VALUE(REPLACE({0},1,FIND('*',{0}),''))".Replace("'", "\"");

        // Public property(s)
        internal int Status { get { return m_nStat; } }

        // Constructor(s)
        internal TableObj()                                             // Need: make sure this is instantiable by derived classes
        {
            TableObjectClear();
        }
        internal TableObj(Range range)                                  // Use this to create a table (not done so in derived classes)
        {
            TableObjectClear();
            m_anchor = new EvvorioRange();
            m_anchor.SetName(this, range);
        }
        internal virtual void Copy(TableObj obj, Range newrange = null) // Copy constructor
        {
            Range oRange = obj.m_anchor.XlRange();
            if (oRange == null)
            {
                AppX.LogXlRange("TableObj::Copy   XlRange returned null\n");
                return;
            }
            // Copy members
            Layout         = obj.Layout;
            m_nDesc        = obj.m_nDesc;
            m_nStat        = obj.m_nStat;
            DarkRowIx      = obj.DarkRowIx;
            m_anchor       = new EvvorioRange();
            // Followup on range request
            if (newrange == null)
            {
                // With no target range, the copy takes the same cells as the source.
                newrange = oRange.Cells;                    // Copy on same range
            }
            else
            {
                // The copy keeps the source table's size, anchored at the top-left of newrange.
                newrange = newrange.Resize[oRange.Rows.Count, oRange.Columns.Count];
            }
            m_anchor.SetName(this, newrange);
        }
        internal virtual void LoadXml(XmlNode node)
        {
            // Read in anchor data
            XmlNode nodeBTbl   = node["BaseTable"];
            // Promote these to belong to the base table
            XmlX.GetVal(nodeBTbl, "Layout", ref Layout);       // Need: remove all weird jazz like this where it can
            XmlX.GetVal(nodeBTbl, "Desc", ref m_nDesc);
            XmlX.GetVal(nodeBTbl, "Stat", ref m_nStat);
            // A fresh anchor is created, so loading never shares the anchor of another table.
            m_anchor                = new EvvorioRange();
            m_anchor.LoadXml(nodeBTbl);                       // This is an embedded sub-class
        }
        internal virtual void StoreXml(XmlNode node)
        {
            try
            {
                // Create anchor data
                XmlElement nodeBTbl = XmlX.InsTag(node, "BaseTable");
                // Promote these to belong to the base table
                XmlX.InsVal(nodeBTbl, "Layout", Layout);       // Need: remove all weird jazz like this where it can
                XmlX.InsVal(nodeBTbl, "Desc", m_nDesc);
                XmlX.InsVal(nodeBTbl, "Stat", m_nStat);
                m_anchor.StoreXml(nodeBTbl);                      // This is an embedded sub-class
            }
            catch (Exception) { }
        }

        // Public common methods
        internal bool IsHorz()
        {
            return Layout == "H";
        }
        internal bool IsVert()
        {
            return Layout == "V";
        }
        internal virtual String TypeName()      // Class/UDF  X: TableType
        {
            return "N/A";
        }
        internal bool ValidTable()
        {
            // Returns false if invalid/not yet determined
            bool b = false;
            try
            {
                // Any failure, such as a missing name, yields false.
                b = AppX.ValidRef(AppX.GetWB().Names.Item(m_anchor.Name).RefersTo);
            }
            catch
            {
            }
            return b;
        }
        internal virtual void ReadFromSheet()
        {
        }
        internal virtual void UpdErrVal()
        {
        }
        internal virtual TableObj Clone(Range range = null)
        {
            return null;
        }

        // Protected methods
        internal enum EType { Num, Str, Date };
        internal string   AQS(string sP)                // AQ = Add Quotes & SEP
        {                                               // convert to a function parameter (append comma character)
            return AS(QT(sP));                          //  - This reflect the use in the Excel formula of a literal
        }
        internal string    QT(string sP)
        {
            return AppX.QuoteText(sP);
        }
        internal string    AS(string sP)
        {
            return AppX.AddSep(sP);
        }
        internal string FormatFormula(string sFormat, params object[] objs)     // A string function tr's its like function
        {                                                                       // that takes cares of apostrophes
            // Commas become the user's list separator and backticks become double quotes. For
            // example, "IF(A1,`x`)" becomes IF(A1;"x") when the separator is ";".
            return string.Format(sFormat.Replace(",", UserSettings.UserPrefs.Comma).Replace("`", "\""), objs);
        }
        internal string QuoteRtdWrap(string sSym, string sFid, string sDef, bool bAsString = false)
        {
            // The string form adds one extra literal argument, "2", to the RTD call.
            string strErrorHandlingForUI = bAsString ? UserSettings.UserPrefs.Comma + QT("2") : "";
            string strRtd = "RTD(" + AQS("ProphetX.RtdServer") + AQS("") + AQS("QUOTE") + AS(sSym) + sFid + strErrorHandlingForUI + ")";
            // Any RTD error shows sDef instead. SetErrVal later rewrites that fallback.
            strRtd = "IFERROR(" + strRtd + UserSettings.UserPrefs.Comma + sDef + ")";        // The easer path
            strRtd = "=" + strRtd;
            return strRtd;
        }
        internal string QuoteRtdWrapFunc(string sSym, string sDef)
        {
        string strRtd = "RTD(" + AQS("ProphetX.RtdServer") + AQS("") + AQS("AIHIST") + AS(sSym) + AQS("DAILY") + AQS("1") + AS("NOW()") + AQS("") + AQS("Price") + AS("0") + ")";
            strRtd = "IFERROR(" + strRtd + UserSettings.UserPrefs.Comma + sDef + ")";        // The easy path
            strRtd = "=" + strRtd;
            return strRtd;
        }

        internal bool SetErrVal(Range cell, double dUnit = 0, bool bCur = false)
        {
            if (cell == null)
                return false;
            // Isolate the old formula
            string sFun = cell.Formula;
            // A constant cell has no formula to rewrite, so it is left untouched.
            if (!sFun.StartsWith("="))
                return false;
            sFun = sFun.Substring(1);
            // Unwrap the outer IFERROR, if present
            bool b = false;
            String IFERROR1 = "IFERROR(";
            String IFERROR2 = @"+0" + UserSettings.UserPrefs.Comma + @"NA())";
            if (sFun.StartsWith(IFERROR1) && sFun.EndsWith(IFERROR2))
            {
                b = true;
                // Strips the outer wrapper so only the inner formula is left. For example,
                // "IFERROR(X+0,NA())" becomes "X", using the user's list separator in place of the
                // comma.
                sFun = sFun.Substring(IFERROR1.Length, sFun.Length - (IFERROR1.Length + IFERROR2.Length));
            }
            // Find the right IFERROR
            int nE = sFun.IndexOf("IFERROR(");
            if (nE == -1)
                return false;
            int nP = 0, nCma = 0;
            // Scanning starts at the "(" of the found IFERROR, so the depth count becomes 1 on the
            // first character. nP ends on the matching ")" and nCma on the last comma outside
            // quotes before it. That comma separates the value argument from the fallback
            // argument.
            if (!ParseErrFun(sFun, nE + 7, ref nP, ref nCma))
                return false;
            // Formulate the refresh value
            string sVal;
            if(cell.Value is double)
            {
                double dVal = cell.Value;
                // The shown value has already been multiplied by the unit and currency factors.
                // Dividing here stores the fallback in the raw units of the data.
                if (dUnit != 0)
                    dVal = dVal / dUnit;
                if (bCur)
                    dVal = dVal / GetCurValue(cell, sFun, nP);
                // Rounds to five decimals, half away from zero. For example, 1.234567 becomes
                // 1.23457 and -1.234567 becomes -1.23457.
                dVal = Math.Round(dVal * 100000, MidpointRounding.AwayFromZero) / 100000.0;
                // Invariant culture always gives a "." decimal point, whatever the machine locale.
                sVal = dVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                sVal = GetDescStr(cell.Text, sFun, nP);
                // An error text becomes NA(), so a failed lookup still shows #N/A instead of the
                // literal string.
                if (sVal == "#N/A")
                    sVal = "NA()";
                else
                    sVal = QT(sVal);
            }
            // Replace the error value in the old formula
            sFun = sFun.Substring(0, nCma + 1) + sVal + sFun.Substring(nP);
            // Put the outer IFERROR back
            if (b)
                sFun = IFERROR1 + sFun + IFERROR2;

            try
            {

                // The method reports true even when Excel rejects the formula. The user sees the
                // message box instead.
                cell.Formula = "=" + sFun;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(String.Format("SetErrVal: \n{0}\n\n{1}", sFun, e));
            }
            return true;
        }
        internal bool ParseErrFun(string sFun, int nS, ref int nP, ref int nCma)
        {
            // Look for the closing parenthesis or a comma
            bool b = true;      // In/out
            int nI = 0;
            int L = sFun.Length;
            for (nP = nS; nP < L; nP++)
            {
                // Commas and parentheses inside a quoted literal are skipped for the comma,
                // because b flips at each double quote.
                if (sFun[nP] == ',' & b)            // Watch for quotes to keep track of inner/outer
                    nCma = nP;
                else if (sFun[nP] == '"')
                    b = !b;
                else if (sFun[nP] == '(')
                    nI++;
                else if (sFun[nP] == ')')
                {
                    nI--;
                    if (nI == 0)
                        return true;
                }
            }
            // Reached when the text ends before the parenthesis depth returns to zero.
            return false;       // Didn't find the right parenthesis
        }
        internal double GetCurValue(Range cell, string sFun, int nP)
        {
            double v = 0;
            // The cell address is the text between the first "*" after nP and the next "*", or the
            // end of the formula. With no "*" the result is 0.
            int nC = sFun.IndexOf('*', nP) + 1;
            if (nC > 0)     // Add character immediately after the wildcard
            {
                int nCS = sFun.IndexOf('*', nC);
                if (nCS == -1)
                    nCS = sFun.Length;
                String sCurCell = sFun.Substring(nC, nCS - nC).Trim();
                Range CurCellRange = cell.Worksheet.Range[sCurCell];
                v = CurCellRange.Value;
            }
            return v;
        }
        internal string GetDescStr(string sVal, string sFun, int nP)
        {
            // Text after the first "&" past nP, with quotes trimmed, is treated as a suffix. The
            // shown text is cut where that suffix starts.
            int nC = sFun.IndexOf('&', nP) + 1;
            if (nC > 0)     // Add character immediately after the wildcard
            {
                string sSkip = sFun.Substring(nC, sFun.Length - nC);
                sSkip = sSkip.Trim('\"');
                int fc = sVal.IndexOf(sSkip);
                if (fc > -1)
                    sVal = sVal.Substring(0, fc);
            }
            return sVal;
        }
        internal Range GetCell(int nRO = 0, int nCO = 0)                    // Provides items in sequence
        {
            int nCol, nRow;
            if (IsHorz())
            {
                // Negative offsets count back from the end. With 10 total rows, nRO = -1 gives row
                // 9.
                nRow = nRO >= 0 ? nRO : TotRows() + nRO;
                nCol = nCO >= 0 ? nCO : TotCols() + nCO;
            }
            else
            {
                // In a vertical layout the logical row and column offsets swap on the sheet.
                nRow = nCO >= 0 ? nCO : TotCols() + nCO;
                nCol = nRO >= 0 ? nRO : TotRows() + nRO;
            }
            Range rng = m_anchor.XlRange();
            if (rng == null)
            {
                AppX.LogXlRange("TableObj::GetCell   XlRange returned null\n");
                return rng;
            }
            // Offsets are zero-based and Excel indexing is one-based, hence the +1.
            return rng[nRow + 1, nCol + 1];                                 // The only place in the code where offsets are offset
        }
        internal Range    GetCells(int nRO1, int nCO1, int nRO2, int nCO2)  // Range is inclusive
        {                                               // CO2 must be > CO2, or results are not well-defined
            Range Range1 = GetCell(nRO1, nCO1);         // NOTE: Range not always normalized, and this approach would not be enough
            return Range1.Worksheet.Range[Range1, GetCell(nRO2, nCO2)];
        }
        internal String GetAddress(int nRO, int nCO, bool rAbs = true, bool cAbs = true)
        {
            if (IsHorz())
                return GetCell(nRO, nCO).get_Address(rAbs, cAbs, XlReferenceStyle.xlA1);
            // The absolute flags swap to match the swapped axes of a vertical layout.
            return GetCell(nRO, nCO).get_Address(cAbs, rAbs, XlReferenceStyle.xlA1);
        }
        internal String GetLongAddress(int nRO, int nCO, bool rAbs = true, bool cAbs = true)
        {
            string name = GetCell(nRO, nCO).Worksheet.Name;
            // Sheet names with spaces must be quoted in an A1 reference.
            if (name.Contains(" "))
                name = "'" + name + "'";
            return string.Format("={0}!{1}", name, GetAddress(nRO, nCO, rAbs, cAbs));
        }

        // Methods
        internal virtual TableObj Dialog()  // Possibly wrappable in an UpdateBtn context
        {
            return null;
        }
        internal virtual int TotRows()      // Hopefully access is intentionally public, or not
        {
            return 0;                       // Constraining this to return an int is kinda dopey,
        }                                   // but what can you do?
        internal virtual int TotCols()      //  - Anyway, one can always defer to GetExtent() for the real poop
        {
            return 0;
        }
        internal virtual Range GetExtent()
        {
            Range First = GetCell(0, 0);
            // The extent runs from the first cell to the last cell given by TotRows and TotCols.
            // The base class returns 0 for both.
            return First.Worksheet.Range[First, GetCell(TotRows() - 1 , TotCols() - 1)];
        }
        internal virtual bool Update(TableObj oldTable)     // Why is this in base?
        {                                                   // Need: should be pure virtual
            TableObj curTableObj = this;
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            ExcelActionControl.Freeze();
            try
            {
                Range r = GetExtent();
                Range oldExtent = oldTable == null ? null : oldTable.GetExtent();
                // Cells still filled by the old table count as clear. Only user content outside it
                // blocks the rebuild.
                if (!RangeIsClear(r, oldExtent))              // What's up with this?
                {
                    r.Select();
                    AppX.MessageBox("This operation would overwrite non-empty cells, which is not allowed.");
                    return false;
                }
                // Delete old chart (+)
                bool bForceNewCharts = true;
                if (oldTable != null)
                {
                    // The old table is removed first so its charts go away. In that case charts
                    // are not forced to be recreated.
                    oldTable.Remove();
                    bForceNewCharts = false;
                }
                // Formats, merges, conditional formats and comments are cleared before the new
                // content is written.
                ClearRng(r);

                // Starting at the last index of a group makes the first row begin a new shading
                // group.
                DarkRowIx = UserPrefs.CellGroupSize - 1;                // Force the first one high
                // Exact type checks only. A further subclass of these types would get no content.
                if (GetType() == typeof(TableQuote))
                    ((TableQuote)curTableObj).UpdateTable(bForceNewCharts);
                else if (GetType() == typeof(TableHistory))
                    ((TableHistory)curTableObj).UpdateTable(bForceNewCharts);
                else if (GetType() == typeof(Charts.ChartTable))
                    ((Charts.ChartTable)curTableObj).UpdateTable(bForceNewCharts);
                else if (GetType() == typeof(TableFwdCurve))
                    ((TableFwdCurve)curTableObj).UpdateTable(bForceNewCharts);
                else if (GetType() == typeof(Fuel.FuelTable))
                    ((Fuel.FuelTable)curTableObj).UpdateTable();
                PxStyles.ApplyOffline(r);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
            finally
            {
                // Unfreeze runs in finally, so Excel is released even after an exception.
                ExcelActionControl.UnFreeze();
                timer.Stop();
                var ms = timer.Elapsed.TotalMilliseconds;
            }
            // True is returned even after a caught exception. False means only the overwrite
            // refusal.
            return true;
        }

        internal virtual int Remove()       // Return 0 if nothing was found
        {                                   //  - Method depends on class type
            return 0;
        }
        internal void CleanUp()
        {
            // The name is removed but the cell's contents stay.
            m_anchor.RemoveName();                                      // Does not delete the anchor cell name
        }
        internal void ClearRng(Range xRng = null)   // Drill into an Excel range and clear things out
        {
            // If we pass in null, we want to clear all the cells in the active table
            if (xRng == null)
            {
                // A null range means the whole extent of this table.
                xRng = GetExtent();
            }
            PxStyles.Apply(PxStyleEnum.Clear, xRng);
            xRng.FormatConditions.Delete();
            xRng.UnMerge();
            xRng.EntireRow.AutoFit();
            xRng.EntireColumn.AutoFit();
            // Added to erase all cell comments in a table range
            xRng.ClearComments();
        }
        private bool RangeIsClear(Range newRange, Range oldRange)
        {
            double dBlanksInOldRange = 0;
            Microsoft.Office.Interop.Excel.WorksheetFunction WsF = newRange.Application.WorksheetFunction;
            if (oldRange != null)
            {
                int nRow = Math.Min(newRange.Rows.Count, oldRange.Rows.Count);      // need: make these calls const
                int nCol = Math.Min(newRange.Columns.Count, oldRange.Columns.Count);
                // The overlap is taken as the top-left corner of the new range, sized to the
                // smaller of the two tables. For example, a new 5x4 range over an old 3x4 table
                // with 12 filled cells passes only if 20 - 12 = 8 cells are blank.
                Range oldRangePart = newRange.Worksheet.Range[newRange.Cells[1, 1], newRange.Cells[nRow, nCol]];
                dBlanksInOldRange = oldRangePart.Count - WsF.CountBlank(oldRangePart);    // Count gives "11" to the error table
            }
            if (WsF.CountBlank(newRange) == newRange.Count - dBlanksInOldRange)   // This technique kinda works, might even work better than the other way
                return true;
            return false;
        }
        internal virtual void Print(string prefix = "")
        {
        }
        internal void SetComment(Range cell)
        {
            if (cell == null)
            {
                Range rng = m_anchor.XlRange();
                if (rng == null)
                {
                    AppX.LogXlRange("TableObj::SetComment   XlRange returned null\n");
                    return;
                }
                // With no cell given, the comment goes on the table's top-left cell.
                cell = rng[1, 1];
            }
            // Excel refuses AddComment on a cell that already has a comment, so it is cleared
            // first.
            cell.ClearComments();
            cell.AddComment(String.Format("Double-click to modify table {0}", m_anchor.Name));
        }
    }
}
