using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using VelneDex.Utils;
using VelneDex.UserSettings;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

namespace VelneDex
{
    class TableHistory : TableObj
    {
        internal delegate void ResizedHandler(int nOldSize);
        internal event ResizedHandler Resized;

        internal static string StaticTypeName = "VelneDex.HistTable";
        /// <summary>
        /// Historical data for this table
        /// </summary>
        internal PxHistData m_data;
        /// <summary>
        /// Currently displayed data range
        /// </summary>
        internal PxInterval m_interval;
        /// <summary>
        /// Which subsets of history to fetch for each symbol
        /// </summary>
        internal PxSeason m_season;
        /// <summary>
        /// Flag: Add average values
        /// </summary>
        internal bool m_bShowAvg;
        /// <summary>
        /// Flag: Add standard deviation values
        /// </summary>
        internal bool m_bShowStdDev;
        /// <summary>
        /// Code indicating how to supply blanks
        /// </summary>
        internal string m_sBlankCode;
        /// <summary>
        /// Holds the start and end dates for our pending data request, if any
        /// </summary>
        protected Tuple<string, string> m_HistDatesReq;
        /// <summary>
        /// Flag indicating whether market is closed (used only for expanding to market close)
        /// </summary>
        protected bool m_bMarketClosed;

        /// <summary>
        /// The PrecisionSpecs wrap three lists that override the default column formatting
        /// </summary>
        protected List<string> m_FormatOverrides = new List<string>();
        protected List<string> m_AvgFormatOverrides = new List<string>();
        protected List<string> m_StdDevFormatOverrides = new List<string>();

        internal Tuple<List<string>, List<string>, List<string>> PrecisionSpecs
        {
            get { return new Tuple<List<string>, List<string>, List<string>>(m_FormatOverrides, m_AvgFormatOverrides, m_StdDevFormatOverrides); }
            // Stores the three lists by reference. The caller's lists become this table's override
            // lists.
            set { m_FormatOverrides = value.Item1; m_AvgFormatOverrides = value.Item2; m_StdDevFormatOverrides = value.Item3; }
        }

        /// <summary>
        /// Construct a blank table
        /// </summary>
        internal TableHistory()
        {
            HistTableClear();
        }

        /// <summary>
        /// Empty table paste to a particular location.
        /// </summary>
        internal TableHistory(string sC, String sI)
        {
            HistTableClear();
            m_interval.m_sComp = sC;
            m_interval.m_sItvl = sI;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        internal TableHistory(TableHistory hOrig)
        {
            HistTableClear();
            if (hOrig == null)
            {
                return;
            }
            // The copy is anchored at the same sheet range under a new name. When the anchor
            // cannot be resolved, the cleared defaults are kept.
            Range xlOldRange = hOrig.m_anchor.XlRange();
            if (xlOldRange == null)
            {
                AppX.LogXlRange("TableHistory::TableHistory   XlRange returned null\n");
                return;
            }
            m_anchor = new EvvorioRange();
            m_anchor.SetName(this, xlOldRange);
            m_data = hOrig.m_data;
            m_nDesc = hOrig.m_nDesc;
            m_interval = hOrig.m_interval;
            m_season = hOrig.m_season;
            m_bShowAvg = hOrig.m_bShowAvg;
            m_bShowStdDev = hOrig.m_bShowStdDev;
            m_sBlankCode = hOrig.m_sBlankCode;
            // The format lists are copied, so a Clear in GetColumnFormats on one table leaves the
            // other's lists alone.
            m_FormatOverrides = new List<string>(hOrig.m_FormatOverrides);
            m_AvgFormatOverrides = new List<string>(hOrig.m_AvgFormatOverrides);
            m_StdDevFormatOverrides = new List<string>(hOrig.m_StdDevFormatOverrides);
        }
        internal override void Copy(TableObj obj, Range newrange = null)
        {
            base.Copy(obj, newrange);
            if (obj is TableHistory)
            {
                TableHistory pTable = obj as TableHistory;
                m_data = pTable.m_data;
                m_interval = pTable.m_interval;
                m_season = pTable.m_season;
                m_bShowAvg = pTable.m_bShowAvg;
                m_bShowStdDev = pTable.m_bShowStdDev;
                m_sBlankCode = pTable.m_sBlankCode;
                m_FormatOverrides = new List<string>(pTable.m_FormatOverrides);
                m_AvgFormatOverrides = new List<string>(pTable.m_AvgFormatOverrides);
                m_StdDevFormatOverrides = new List<string>(pTable.m_StdDevFormatOverrides);
            }
        }

        internal override TableObj Clone(Microsoft.Office.Interop.Excel.Range range = null)
        {
            TableHistory newHist = new TableHistory();
            newHist.Copy(this, range);
            // When the copy could not be anchored, null is returned instead of a table with no
            // position.
            if (newHist.m_anchor == null)
            {
                newHist = null;
            }
            return newHist;
        }
        internal override string TypeName()
        {
            return StaticTypeName;
        }

        /// <summary>
        /// Initialize a new Table with screen geometry and RTDHIST desc and season settings
        /// </summary>
        internal TableHistory(Range range, int nDesc = 0, PxSeason season = null)
            : base(range)
        {
            HistTableClear();
            m_nDesc = nDesc;
            m_data = null;
            m_interval = null;
            if (season != null)
            {
                m_season = season;
            }
            // 0 - other is not an empty data range
            m_nStat = 0;
        }

        /// <summary>
        /// Set members to safe values
        /// </summary>
        internal void HistTableClear()
        {
            m_nStat = -1;
            m_data = new PxHistData();
            m_interval = new PxInterval();
            m_nDesc = 0; // 'None' is default for history tables
            m_season = null;
            m_bShowAvg = false;
            m_bShowStdDev = false;
            m_sBlankCode = "0";
            m_bMarketClosed = false;
        }

        /// <summary>
        /// Count number of history table rows = Periods + Desc + Dates + AvgRow + StdDevRow
        /// </summary>
        internal override int TotRows()
        {
            // The constant 2 covers the symbol row and the field or date header row, and m_nDesc
            // adds the description row. For example, 10 periods with a description and an average
            // give 10 + 1 + 2 + 1 = 14 rows.
            return (m_interval.m_nPeriods + m_nDesc + 2 + (m_bShowAvg ? 1 : 0) + (m_bShowStdDev ? 1 : 0));
        }

        /// <summary>
        /// Count the number of history table columns
        /// </summary>
        internal override int TotCols()
        {
            // The extra column is the date column at index 0.
            return m_data.TotCnt() + 1;
        }

        /// <summary>
        /// Construct a PxSYm object for each history symbol and populate the settings
        /// </summary>
        internal override void ReadFromSheet()
        {
            PxSym pxSym;
            PxField pxFld;
            Range cell;
            string sDesc;
            int c = 1;

            int nOff;
            int nSym = HSymCnt();
            for (int i = 0; i < nSym; i++)
            {
                pxSym = m_data.m_Syms[i];
                cell = GetCell(0, c);
                pxSym.Symbol = cell.Text; // get the symbol name
                CurrencyConversion.UpdBCN(pxSym); //parse the AnchorStub symbol
                if (m_nDesc > 0)
                {
                    cell = GetCell(1, c);
                    sDesc = cell.Text;
                    // A description that contains "->" ends in a conversion suffix in parentheses.
                    // Removing it from one character before the last '(' also drops the space in
                    // front of it.
                    if (sDesc.IndexOf("->") >= 0) // need to recompute
                    {
                        nOff = sDesc.LastIndexOf('(');
                        if (nOff > 0) // just remove the parens
                        {
                            sDesc = sDesc.Remove(nOff - 1);
                        }
                    }
                    m_data.m_Syms[i].sDescription = sDesc;
                }
                nOff = pxSym.FieldCnt();
                for (int f = 0; f < nOff; f++)
                {
                    pxFld = pxSym.m_Fields[f];
                    cell = GetCell(1 + m_nDesc, c + f);
                    if (pxFld.IsFid())
                    {
                        pxFld.FidName = cell.Text;
                    }
                    else if (pxFld.IsFun())
                    {
                        pxFld.ParseFun(cell.Formula);
                    }
                }
                c = c + pxSym.FieldCnt();
            }

            GetColumnFormats();
        }

        /// <summary>
        /// Rebuild a history table from just the anchor pedals in the sheet
        /// </summary>
        internal void Rebuild(Range xRng)
        {
            Layout = FindLayout(xRng);
            m_anchor = new EvvorioRange();
            m_anchor.SetName(this, xRng);
            FindSymbols();
            FindDates();
            FindBlankFill();
            FindConv();
        }

        /// <summary>
        /// Find out which layout this table is using by scanning the anchor.
        /// A Description at (1,2) means vertical, at (2,1) horizontal; without descriptions a Date at (1,2) means vertical.
        /// </summary>
        /// <param name="xRng">The anchor range</param>
        /// <returns>New setting for hstTable.Layout</returns>
        internal string FindLayout(Range xRng)
        {
            // Set to 1 before the description checks, because FindSymbols and FindDates rely on
            // m_nDesc to find the field and date rows. It is reset to 0 when neither position
            // holds "Description".
            m_nDesc = 1;
            string sVert = xRng.get__Default(1, 2).Formula;
            if (sVert.Equals("Description"))
            {
                return "V";
            }
            string sHorz = xRng.get__Default(2, 1).Formula;
            if (sHorz.Equals("Description"))
            {
                return "H";
            }
            m_nDesc = 0;
            if (sVert.Equals("Date"))
            {
                return "V";
            }
            return "H";
        }

        /// <summary>
        /// Pull symbols and fields from a loaded history xml section
        /// </summary>
        internal void FindSymbols()
        {
            PxSym pxSym = null;
            string sS; // current symbol itself
            string sF; // current field data in the V
            int c = 1;
            bool bMore = true;
            try
            {
                while (bMore)
                {
                    sS = GetCell(0, c).Formula;
                    sF = GetCell(1 + m_nDesc, c).Formula;
                    // Scanning stops at the first empty or unrecognised field header, or at a Date
                    // or Description header or an RTD formula in the symbol row.
                    if (!ValidSymFld(sS, ref sF, c))
                    {
                        bMore = false;
                    }
                    else
                    {
                        // In the vertical layout the symbol is merged across its fields, so an
                        // empty symbol cell means another field of the previous symbol.
                        if (sS != "") // Grab symbols only from 1st field
                        {
                            pxSym = new PxSym(sS);
                            m_data.m_Syms.Add(pxSym);
                        }
                        if (pxSym != null)
                        {
                            pxSym.m_Fields.Add(FldFromString(sF));
                        }
                        c++;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Log("Error:   TableHistory.FindSymbols exception > " + e.ToString(), Logging.Level.Information);
            }
        }

        /// <summary>
        /// Could be a symbol or a function
        /// </summary>
        internal bool ValidSymFld(string sSym, ref string sFld, int c)
        {
            try
            {
                if (sFld == "") // end of symbols
                {
                    return false;
                }
                if (!AppX.ValidHFld(sFld))
                {
                    if (!ValidFunc(sFld))
                    {
                        return false;
                    }
                }
                if (sSym == "")
                {
                    return true;
                }
                if (sSym == "Date" || sSym == "Description")  // those are for auto recall defs
                {
                    return false;
                }
                if (sSym.IndexOf("IFERROR(RTD(") > -1)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logging.Log("Error:   TableHistory.ValidSymFld exception > " + e.ToString(), Logging.Level.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses field data from the given form and creates a suitable PxField object.
        /// </summary>
        /// <param name="sStr"></param>
        /// <returns></returns>
        public PxField FldFromString(string sStr)
        {
            PxField pxFld;

            if (ValidFunc(sStr))
            {
                string sBeg = "";
                string sEnd = "";
                SplitFunc(sStr, ref sBeg, ref sEnd);
                pxFld = new PxField("", sBeg, sEnd, PxField.FieldTypes.Price.ToString());
            }
            else
            {
                pxFld = new PxField(sStr, "", "");
                if (FormHistoryFids.FidTypes.ContainsKey(sStr))
                {
                    pxFld.DataType = FormHistoryFids.FidTypes[sStr].ToString();
                }
                else
                {
                    pxFld.DataType = PxField.FieldTypes.Price.ToString();
                }
            }
            return pxFld;
        }

        /// <summary>
        ///  Does this functional string have the right form?
        /// </summary>
        internal bool ValidFunc(string sFld)
        {
            if (sFld.IndexOf("=\"") != 0)
            {
                return false;
            }
            int i = sFld.IndexOf("(");
            if (i == -1)
            {
                return false;
            }
            // The name runs from after the leading =" up to the first '('.
            return AppX.ValidFunc(sFld.Substring(2, i - 2));
        }

        /// <summary>
        /// Split a functional string into begin and ending
        /// </summary>
        public bool SplitFunc(string sStr, ref string sBeg, ref string sEnd)
        {
            if (sStr.IndexOf("=\"") != 0)
            {
                return false;
            }
            char[] delim = new char[] { '=', '"' };
            List<string> strs = new List<string>(sStr.Split(delim, StringSplitOptions.RemoveEmptyEntries));
            // Splitting on '=' and '"' gives [begin, "&ref&", end], so items 0 and 2 are the parts
            // around the symbol reference. A part that is empty is removed, which shifts the
            // indices.
            sBeg = strs[0];
            sEnd = strs[2];
            return true;
        }

        /// <summary>
        /// This should establish the time range of the history table from its anchor
        /// </summary>
        internal void FindDates()
        {
            string sD = GetCell(2 + m_nDesc, 0).Formula;
            if (IsMostRecent(sD))
            {
                FindMostRecent();
            }
            else
            {
                FindFixedRange();
            }
        }

        /// <summary>
        /// A first date that is a number marks a fixed range; anything else marks a most recent range.
        /// The kind of days is set from the formula: RTD formulas and strictly weekly, monthly or minute
        /// intervals mean trading days, a workday function means weekdays, anything else calendar days.
        /// </summary>
        /// <param name="sD">Date of the most recent datum</param>
        /// <returns>False when the date is a number, true otherwise</returns>
        internal bool IsMostRecent(string sD)
        {
            double x = 0.0;
            bool bMostRecent = true;
            bool bStrictlyWeekly = m_interval.m_sItvl == "WEEKLY" || m_interval.m_sItvl == "MONTHLY" || m_interval.m_sItvl == "MINUTE";
            // A plain numeric first date marks a fixed range of static dates.
            if (Double.TryParse(sD, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
            {
                bMostRecent = false;
                m_interval.m_days = PxInterval.DayEnum.TradingDays;
            }
            else if (sD.IndexOf("=IFERROR(RTD(") > -1 || bStrictlyWeekly)
            {
                m_interval.m_days = PxInterval.DayEnum.TradingDays;
            }
            else if (sD.IndexOf("WORKDAY(") > -1)
            {
                m_interval.m_days = PxInterval.DayEnum.WeekDays;
            }
            else
            {
                m_interval.m_days = PxInterval.DayEnum.CalendarDays;
            }
            return bMostRecent;
        }

        /// <summary>
        /// Try to find the most recently elapsed [count] days or business days or weeks that were actual reporting days
        /// We can use the existing refs as the reference when present.
        /// </summary>
        internal void FindMostRecent()
        {
            string sD = "";
            DateTime dD;
            bool bMore = true;
            int r = 2 + m_nDesc;
            List<double> dDates = new List<double>();
            m_interval.m_RangeSelection = RangeEnum.MostRecent;
            try
            {
                while (bMore)
                {
                    sD = GetCell(r, 0).Formula;
                    if (!ValidDay(sD))
                    {
                        bMore = false;
                    }
                    else
                    {
                        dD = GetCell(r, 0).Value;
                        dDates.Add(dD.ToOADate());
                        r++;
                    }
                }
                FindAvgStdDev(sD, r);
                var count = dDates.Count;
                // An empty list throws here, and the catch leaves m_interval as it was. The first
                // entry being greater than the last marks a newest-first table.
                m_interval.m_bNewest = dDates[0] > dDates[count - 1];
                m_interval.m_dDateList = dDates;
                m_interval.m_nPeriods = count;
            }
            catch (Exception e)
            {
                Logging.Log("Error:   TableHistory.FindMostRecent exception > " + e.ToString(), Logging.Level.Information);
            }
        }

        /// <summary>
        /// Valid if [sD] is consistent with the nature of date entries for the table's kind of days. For trading days
        /// that means an RTD formula, for weekdays a WORKDAY formula; any non-empty entry is valid for calendar days.
        /// </summary>
        internal bool ValidDay(string sD)
        {
            bool bValidDay = false;
            if (sD != "")
            {
                if (m_interval.m_days == PxInterval.DayEnum.TradingDays)
                {
                    bValidDay = sD.IndexOf("=IFERROR(RTD(") > -1;
                }
                else if (m_interval.m_days == PxInterval.DayEnum.WeekDays)
                {
                    bValidDay = sD.IndexOf("WORKDAY(") > -1;
                }
                else if (m_interval.m_days == PxInterval.DayEnum.CalendarDays)
                {
                    bValidDay = true;
                }
            }
            return bValidDay;
        }

        internal void FindFixedRange()
        {
            string sD = "";
            bool bMore = true;
            double x = 0.0;
            int r = 2 + m_nDesc;
            List<double> dDates = new List<double>();
            m_interval.m_RangeSelection = RangeEnum.FixedRange;
            try
            {
                while (bMore)
                {
                    sD = GetCell(r, 0).Formula;
                    if (sD == "" || !Double.TryParse(sD, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                    {
                        bMore = false;
                    }
                    else
                    {
                        dDates.Add(x);
                        r++;
                    }
                }
                FindAvgStdDev(sD, r);
                var count = dDates.Count;
                m_interval.m_bNewest = dDates[0] > dDates[count - 1];
                m_interval.m_dDateList = dDates;
                m_interval.m_nPeriods = count;
            }
            catch (Exception e)
            {
                Logging.Log("Error:   TableHistory.FindFixedRange exception > " + e.ToString(), Logging.Level.Information);
            }
        }

        /// <summary>
        /// The average row, when present, comes before the std dev row, so the std dev label is
        /// checked one row further down.
        /// </summary>
        internal void FindAvgStdDev(string sD, int r)
        {
            if (sD.Equals("Average"))
            {
                m_bShowAvg = true;
                sD = GetCell(r + 1, 0).Formula;
            }
            if (sD.Equals("Std Dev"))
            {
                m_bShowStdDev = true;
            }
        }

        /// <summary>
        /// Dig inside the first raw history fid cell to find blank fill.
        /// </summary>
        internal void FindBlankFill()
        {
            try
            {
                char[] delim = new char[] { ' ', '"', ')' };
                string sFid = GetCell(2 + m_nDesc, 1).Formula;
                bool bWrapped = sFid.IndexOf("=IFERROR(IFERROR") > -1;

                if (bWrapped)
                {
                    // Strips the outer IFERROR so the parsing below sees the same shape as an
                    // unwrapped cell.
                    sFid = AppX.SplitParams(AppX.SplitFunc(sFid, "IFERROR")[1], ',')[0];
                }
                // The blank code is the tenth parameter, at index 9, of the RTD call inside the
                // first IFERROR. Fewer parameters throw, and the catch falls back to "XD".
                string sCode = AppX.SplitParams(AppX.SplitFunc(AppX.SplitParams(AppX.SplitFunc(sFid, "IFERROR")[1], ',')[0], "RTD")[1], ',')[9].Trim(delim);
                // Needs at least two characters. A shorter code throws and ends in the "XD"
                // fallback.
                char c0 = sCode[0];
                char c1 = sCode[1];
                if (bWrapped)
                {
                    // With the outer NA() wrap the stored code reads as 'N', which matches what
                    // HistRtdWrap turns back into 'D' and re-wraps.
                    c1 = 'N'; // overrides blank period handling, which happens inside the wrap
                }
                m_sBlankCode = String.Format("{0}{1}", c0, c1);
            }
            catch (Exception e)
            {
                Logging.Log("Error:   TableHistory.FindBlankFill exception > " + e.ToString(), Logging.Level.Information);
                m_sBlankCode = "XD";
            }
        }

        /// <summary>
        /// Find the currency and unit conversions of each symbol from its description
        /// </summary>
        internal void FindConv()
        {
            if (m_nDesc == 0)
            {
                return;
            }
            string sDesc;
            int col = 1;
            foreach (PxSym pxSym in m_data.m_Syms)
            {
                sDesc = GetCell(1, col).Formula;
                ParseDesc(sDesc, pxSym);
                col += pxSym.FieldCnt();
            }
        }

        internal void ParseDesc(string sDesc, PxSym pxSym)
        {
            try
            {
                // Conversion text starts after the &" ( that joins it to the RTD description. The
                // first two tokens are currencies when they are valid, and any remaining pair are
                // units.
                int nPos = sDesc.IndexOf("&\" (");
                if (nPos == -1)
                {
                    return;
                }
                sDesc = sDesc.Substring(nPos + 3); // truncate symbol parts
                char[] delim = new char[] { '(', ')', ' ', '-', '>', '"' };
                List<string> strs = new List<string>(sDesc.Split(delim, StringSplitOptions.RemoveEmptyEntries));
                if (CurrencyConversion.IsValidCurr(strs[0], strs[1]))
                {
                    pxSym.SetCurrency(strs[0], strs[1]);
                    strs.RemoveRange(0, 2);
                }
                if (strs.Count == 2)
                {
                    pxSym.SetUnits(0, strs[0], strs[1]);
                }
            }
            catch (Exception e)
            {
                Logging.Log("Error:   TableHistory.ParseDesc exception > " + e.ToString(), Logging.Level.Information);
            }
        }

        // Creates 3 parallel lists of this history table's column formats
        // These lists are used later when writing or expanding tables.
        protected void GetColumnFormats()
        {
            m_FormatOverrides.Clear();
            m_AvgFormatOverrides.Clear();
            m_StdDevFormatOverrides.Clear();
            int column = 1;
            for (int syms = HSymCnt(), s = 0; s < syms; s++)
            {
                PxSym pxSym = m_data.m_Syms[s];
                for (int fields = pxSym.FieldCnt(), f = 0; f < fields; f++)
                {
                    PxField field = pxSym.m_Fields[f];

                    // Formats matching the default column precision are stored as "" so that
                    // they follow later changes of the default.
                    string fmt = ExistingCellFormat(m_nDesc + 1 + 1, column + f, field.DataType, pxSym.Fraction);
                    m_FormatOverrides.Add(fmt);

                    int row = 1 + m_nDesc + 1 + m_interval.m_nPeriods;
                    if (m_bShowAvg)
                    {
                        // Passing fmt as the default stores "" for a summary cell that matches its
                        // data column, so the summary follows the column format.
                        string avgfmt = ExistingCellFormat(row, column + f, field.DataType, pxSym.Fraction, fmt);
                        m_AvgFormatOverrides.Add(avgfmt);
                        row++;
                    }
                    if (m_bShowStdDev)
                    {
                        string stdfmt = ExistingCellFormat(row, column + f, field.DataType, pxSym.Fraction, fmt);
                        m_StdDevFormatOverrides.Add(stdfmt);
                        row++;
                    }
                }
                column += pxSym.FieldCnt();
            }
        }

        /// <summary>
        /// Delete all data fields from this table
        /// </summary>
        internal override void UpdErrVal()
        {
            if (GetCell(0, 0) == null)
            {
                return;
            }
            PxSym pxSym;
            int f;

            int nSym = HSymCnt();
            int column = 1;
            int periods = m_interval.m_nPeriods;
            for (int r = 0; r < periods; r++) // each History data row
            {
                // Data rows start at m_nDesc + 2, below the symbol, description and header rows.
                SetErrVal(GetCell(r + m_nDesc + 1 + 1, 0), 0.0, false); // clear the date
            }
            for (int s = 0; s < nSym; s++)
            {
                if (m_nDesc > 0)
                {
                    SetErrVal(GetCell(1, column), 0.0, false); // clear the Description field for each symbol
                }
                pxSym = m_data.m_Syms[s];
                f = pxSym.m_Fields.Count;
                for (int r = 0; r < periods; r++) // each History data row
                {
                    for (int c = 0; c < f; c++) // Each data column for this symbol
                    {
                        SetErrVal(GetCell(r + 1 + m_nDesc + 1, c + column), 0.0, false);
                    }
                }
                column = column + pxSym.FieldCnt(); // Account for the data columns just set
            }
        }

        /// <summary>
        /// Build up this history object from a file
        /// </summary>
        internal override void LoadXml(XmlNode node)
        {
            XmlNode nodeHistTable = node["HistTable"];
            m_data.LoadXml(nodeHistTable);
            m_interval.LoadXml(nodeHistTable);
            base.LoadXml(nodeHistTable);
            XmlX.GetVal(nodeHistTable, "ShowAvg", ref m_bShowAvg);
            XmlX.GetVal(nodeHistTable, "ShowStdDev", ref m_bShowStdDev);
            XmlX.GetVal(nodeHistTable, "BlankCode", ref m_sBlankCode);

            LoadDates();
        }

        /// <summary>
        /// Restore the UTC datenumber values for each history row
        /// </summary>
        internal void LoadDates()
        {
            // Only the middle dates are refreshed from the sheet, and only when the first and last
            // cells match the saved endpoints in either order. That match shows the sheet still
            // holds the table as saved.
            if (m_interval.m_dDateList.Count > 2)
            {
                Range r0 = GetCell(1 + m_nDesc + 1, 0); // first date cell
                int cut = m_interval.m_dDateList.Count - 1;
                Range r1 = GetCell(1 + m_nDesc + 1 + cut, 0); // last date cell
                var d0 = GetExcelDateTime(r0);
                var d1 = GetExcelDateTime(r1);
                m_interval.m_dDateList[0] = NearestMinute(m_interval.m_dDateList[0]);
                m_interval.m_dDateList[cut] = NearestMinute(m_interval.m_dDateList[cut]);
                bool bNew = (d0 == m_interval.m_dDateList[cut] && d1 == m_interval.m_dDateList[0]); // New > old
                if (bNew || d0 == m_interval.m_dDateList[0] && d1 == m_interval.m_dDateList[cut])
                {
                    for (int i = 1; i < cut; i++)
                    {
                        // For a table stored in reverse order the sheet rows map to list indices
                        // from the end.
                        int j = bNew ? cut - i : i;
                        double d = GetExcelDateTime(GetCell(1 + m_nDesc + 1 + i, 0));
                        // A cell that holds no number or date is skipped, which keeps the saved
                        // value.
                        if (d != 0)
                        {
                            m_interval.m_dDateList[j] = d;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write the DateList to the xml
        /// </summary>
        internal override void StoreXml(XmlNode node)
        {
            try
            {
                XmlNode nodeHistTable = XmlX.InsTag(node, "HistTable");
                m_data.StoreXml(nodeHistTable);
                m_interval.StoreXml(nodeHistTable);
                base.StoreXml(nodeHistTable);
                XmlX.InsVal(nodeHistTable, "ShowAvg", m_bShowAvg);
                XmlX.InsVal(nodeHistTable, "ShowStdDev", m_bShowStdDev);
                XmlX.InsVal(nodeHistTable, "BlankCode", m_sBlankCode);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Number of symbols represented in the history table
        /// </summary>
        internal int HSymCnt()
        {
            return m_data.m_Syms.Count;
        }

        /// <summary>
        /// Wrap the historical RTD function with header to set blanks to zero. Add optional default
        /// </summary>
        internal string HistRtdWrap(string sSymRef, string sDateRef, string sOff, string sFidRef, string sDef, bool bWrapNA)
        {
            string sBlanks = m_sBlankCode;
            // Only a code ending in 'N' may be wrapped with NA(). The 'N' is replaced by 'D'
            // inside the RTD call, and the outer IFERROR(...+0, NA()) then turns blanks into #N/A.
            // Any other code turns bWrapNA off.
            if (sBlanks.Length == 2 && sBlanks[1] == 'N') // Make sure not to put out NoValue blanks
            {
                sBlanks = sBlanks.Substring(0, 1) + "D";
            }
            else
            {
                bWrapNA = false; // Don't allow this wrap with functional data fields
            }
            string s = "RTD(" + AQS("ProphetX.RtdServer") + AQS("") + AQS("AIHIST");
            s = s + AS(sSymRef) + AQS(m_interval.m_sItvl) + AQS(m_interval.m_sComp);
            s = s + AS(sDateRef) + AQS(sOff) + AS(sFidRef) + QT(sBlanks) + ")";
            if (sDef != null)
            {
                // An sDef of null adds no fallback. An empty string still adds an IFERROR wrap
                // whose fallback is empty.
                s = "IFERROR(" + s + UserPrefs.Comma + sDef + ")";
            }
            if (bWrapNA)
            {
                // Adding +0 forces a numeric result, so any text or error becomes #N/A.
                s = "IFERROR(" + s + "+0" + UserPrefs.Comma + "NA())";
            }
            s = "=" + s;
            return s;
        }

        /// <summary>
        /// Rebuild the contents below the header row.
        /// </summary>
        internal void UpdateTable(bool bNew)
        {
            Range cell;

            cell = GetCell(0, 0);
            string itvl = m_interval.GetItvlText();
            string offlineForm = String.Format(_offlineForm, itvl);
            cell.Value = offlineForm;
            PxStyles.Apply(PxStyleEnum.Anchor, cell);
            SetComment(cell);
            if (m_nDesc > 0)
            {
                cell = GetCell(1, 0);
                cell.Value = "Description";
                PxStyles.Apply(PxStyleEnum.Title, cell);
            }
            PxSym pxSym;
            int nSym = HSymCnt();
            // write each symbol header
            int column = 0;
            int r;
            for (int s = 0; s < nSym; s++)
            {
                pxSym = m_data.m_Syms[s];
                WriteSym(pxSym, 0, column + 1);
                column = column + pxSym.FieldCnt();
            }
            WriteDate(0);
            column = 0;
            r = 1; // the first symbol's fields start in the second column
            for (int s = 0; s < nSym; s++)
            {
                pxSym = m_data.m_Syms[s];
                WriteFid(pxSym, 0, r);
                r = r + pxSym.FieldCnt();
            }
            WriteFormulas();
            var fmt = new TableFormat(this);
            fmt.Adjust();
            MonitorInterval();
            MonitorClose();
        }

        protected void WriteFormulas()
        {
            int fromRow = 1 + m_nDesc + 1; // first HR
            int outerRow = fromRow + m_interval.m_nPeriods - 1; // last HR
            Range range;
            int nSym = HSymCnt();
            PxSym pxSym;
            int column = 1;
            for (int s = 0; s < nSym; s++)
            {
                pxSym = m_data.m_Syms[s];
                int row = outerRow + 1; // These will track the location for the next row.
                if (m_bShowAvg)
                {
                    // The label is written in column 0 for every symbol, so it is simply rewritten
                    // each time.
                    range = GetCell(row, 0); // assumes one symbol
                    range.Formula = "Average";
                    PxStyles.Apply(PxStyleEnum.Title, range);
                    for (int fields = pxSym.FieldCnt(), f = 0; f < fields; f++)
                    {
                        WriteColFormula("AVERAGE", row, column + f, fromRow, outerRow, pxSym.m_Fields[f].DataType, pxSym.Fraction, m_AvgFormatOverrides);
                    }
                    row++;
                }
                if (m_bShowStdDev)
                {
                    range = GetCell(row, 0); // assumes one symbol
                    range.Formula = "Std Dev";
                    PxStyles.Apply(PxStyleEnum.Title, range);
                    for (int fields = pxSym.FieldCnt(), f = 0; f < fields; f++)
                    {
                        WriteColFormula("STDEV", row, column + f, fromRow, outerRow, pxSym.m_Fields[f].DataType, pxSym.Fraction, m_StdDevFormatOverrides);
                    }
                    row++;
                }
                column += pxSym.FieldCnt();
            }
        }

        /// <summary>
        /// Enter the array of date/times that's suitable for RTDHIST
        /// </summary>
        internal int WriteDate(int nStartRow = 0)
        {
            string sRef = GetAddress(0, 1, UserPrefs.MixedReference, false);
            int row = 1 + m_nDesc;
            Range cell;
            string sDataType = m_interval.GetDTText();

            // The header formula and style only need to be applied once
            if (nStartRow == 0)
            {
                cell = GetCell(row, 0);
                cell.Formula = sDataType;
                PxStyles.Apply(PxStyleEnum.Title, cell);
            }

            var sDTRef = GetAddress(row, 0, UserPrefs.MixedReference, false);
            // Fixed, single-date and expand-on-close tables, and expanding tables ordered
            // oldest-first, write the stored date list as values. All other tables write live
            // formulas.
            bool bUseStaticDate = (m_interval.m_dDateList.Count != 0) &&
                                  (m_interval.m_RangeSelection == RangeEnum.FixedRange ||
                                   m_interval.m_RangeSelection == RangeEnum.SingleDate ||
                                   m_interval.m_RangeSelection == RangeEnum.ExpandingRange && !m_interval.m_bNewest ||
                                   m_interval.m_RangeSelection == RangeEnum.ExpandOnClose);
            // When true, date r is written upward from the bottom row, so row m_nPeriods holds r =
            // 0. For example with 5 periods, r = 0 goes to row offset 5 and r = 4 goes to offset
            // 1.
            bool bSingleUseLatestDateFirst = m_interval.m_RangeSelection == RangeEnum.MostRecent && !m_interval.m_bNewest ||
                                              m_interval.m_RangeSelection == RangeEnum.ExpandOnClose && m_interval.m_bNewest;
            var rel = bSingleUseLatestDateFirst ? m_interval.m_nPeriods : 1;
            var sPreDate = GetAddress(row + rel, 0, UserPrefs.MixedReference, false);
            // With bottom-up placement the existing rows shift when periods are added, so the
            // whole list is rewritten instead of only the new rows.
            if (bUseStaticDate && bSingleUseLatestDateFirst)
            {
                nStartRow = 0; // write the entire date list on resize
            }
            for (int r = nStartRow; r < m_interval.m_nPeriods; r++) // for each row
            {
                rel = bSingleUseLatestDateFirst ? m_interval.m_nPeriods - r : r + 1;
                cell = GetCell(row + rel, 0);
                if (bUseStaticDate)  // The history has been built with our target periods set - not on refresh
                {
                    cell.Value = m_interval.m_dDateList[r];
                }
                else if (m_interval.m_days == PxInterval.DayEnum.TradingDays)
                {
                    // The offset -r asks the history server for the date r periods back, so
                    // trading-day tables follow the server's calendar.
                    string sFmla = HistRtdWrap(sRef, QT(""), (-r).ToString(), sDTRef, "0", false);
                    cell.Formula = sFmla;
                }
                else
                {
                    string sFmla;
                    if (r == 0)
                    {
                        // The first date falls back to today (or the last weekday) when the history date is unavailable.
                        var t0 = DateTime.Today;
                        if (m_interval.m_days == PxInterval.DayEnum.WeekDays)
                        {
                            // Backs up to the last weekday so the fallback date is a working day.
                            while (t0.DayOfWeek == DayOfWeek.Saturday || t0.DayOfWeek == DayOfWeek.Sunday) // Backup to last weekday
                            {
                                t0 = t0.AddDays(-1);
                            }
                        }
                        // The first date falls back to TODAY() or the last workday when the
                        // history lookup fails. Later rows count back from the cell at sPreDate.
                        sFmla = HistRtdWrap(sRef, QT(""), "0", sDTRef, null, false)
                            .Insert(1, "IF(ISERROR(");
                        sFmla += ")" + UserPrefs.Comma + t0.ToOADate() + UserPrefs.Comma;
                        sFmla += m_interval.m_days == PxInterval.DayEnum.CalendarDays ? "TODAY())" : "WORKDAY(TODAY()+1" + UserPrefs.Comma + "-1))";
                    } else if (m_interval.m_days == PxInterval.DayEnum.CalendarDays) 
                    {
                        // Calendar days count back one day per row from the first date cell. For
                        // example, row 3 is the first date minus 3.
                        sFmla = String.Format("={0}-{1}", sPreDate, r);
                    }
                    else {
                        sFmla = String.Format("=WORKDAY({0}{1}-{2})", sPreDate, UserPrefs.Comma, r);
                    }
                    cell.Formula = sFmla;
                }
                PxStyles.Apply(PxStyleEnum.Title, cell, sDataType);
            }
            return 1;
        }

        /// <summary>
        ///  sym name is centered over all the data cells for that sym (expands on horiz), or stretched vertical
        /// </summary>
        internal int WriteSym(PxSym pxSym, int nRow, int nCol)
        {
            Range cellStart;
            Range cellEnd;

            cellStart = GetCell(nRow, nCol);
            string s = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);

            // Sym above first data cell
            string sSymbol = pxSym.Symbol;
            // Excel drops the first apostrophe of a cell entry, so doubling it keeps a symbol that
            // starts with an apostrophe.
            if (sSymbol.StartsWith("'")) // keep a leading apostrophe as part of the symbol
            {
                sSymbol = "'" + sSymbol;
            }
            cellStart.Formula = sSymbol;
            int w = pxSym.FieldCnt();
            cellEnd = GetCell(nRow, nCol + w - 1);
            Range range = cellStart.Worksheet.Range[cellStart, cellEnd];
            if (!IsHorz())
            {
                // Cells are merged only in the vertical layout. The horizontal layout centers
                // across the selection, presumably because merged cells would get in the way when
                // the table is transposed.
                range.Merge(false);
            }
            PxStyles.Apply(PxStyleEnum.SymName, range);
            range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenterAcrossSelection;
            if (m_nDesc > 0)
            {
                int nCol2 = nCol + w - 1;
                cellStart = GetCell(nRow + 1, nCol); // begin at symbol, go right
                cellEnd = GetCell(nRow + 1, nCol2);	// left edge plus width minus 1

                sSymbol = HistRtdWrap(s, QT(""), "0", QT("Description"), "", false);
                string sExtra = "";
                if (!string.IsNullOrEmpty(pxSym.sCnvrtText))
                {
                    sExtra = sExtra + " (" + pxSym.sCnvrtText + ")";
                }

                if (pxSym.dUnitMult != 0.0)
                {
                    sExtra = sExtra + " (" + pxSym.sUnitText + ")";
                }
                if (sExtra != "")
                {
                    sSymbol = sSymbol + "&" + QT(sExtra);
                }
                cellStart.Formula = sSymbol;
                range = cellStart.Worksheet.Range[cellStart, cellEnd];
                if (!IsHorz())
                {
                    range.Merge(false);
                }
                PxStyles.Apply(PxStyleEnum.SymDesc, range);
                range.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignCenterAcrossSelection;
            }
            return 1;
        }

        /// <summary>
        /// Write all fields for the symbol starting at the supplied cell.
        /// </summary>
        internal void WriteFid(PxSym pxSym, int nRow, int nCol, int nStartRow = 0)
        {
            string s = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
            for (int fields = pxSym.FieldCnt(), f = 0; f < fields; f++)
            {
                WriteFid(s, pxSym, f, nRow + 1 + m_nDesc, nCol + f, nStartRow);
            }
        }

        /// <summary>
        ///  The workhorse historical field entry into the table.
        /// </summary>
        internal int WriteFid(string sSymRef, PxSym pxSym, int i, int nRow, int nCol, int nStartRow)
        {
            string sFidRef = QT("Price");
            Range cell = GetCell(nRow, nCol);

            PxField pxFld = pxSym.m_Fields[i];
            string NumberFormat = GetFormatOverride(nCol - 1);

            // This bit is done only once, on first data row
            if (nStartRow == 0) // Create the Fid Name header
            {
                if (pxFld.IsFid())
                {
                    cell.Formula = pxFld.FidName;
                }
                else if (pxFld.IsFun())
                {
                    string sFmla = "=" + QT(pxFld.sBegFun) + "&" + sSymRef + "&" + QT(pxFld.sEndFun);
                    cell.Formula = sFmla;
                }
                PxStyles.Apply(PxStyleEnum.Title, cell);
            }

            if (pxFld.IsFid())
            {
                sFidRef = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
            }
            else if (pxFld.IsFun())
            {
                // Function fields take their symbol from their own header cell, which holds the
                // built function text, while FID fields take it from their header name.
                sSymRef = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
            }
            for (int r = nStartRow; r < m_interval.m_nPeriods; r++)
            {
                int nHRow = nRow + 1 + r;
                string sHistRef = GetAddress(nHRow, 0, false, UserPrefs.MixedReference);
                cell = GetCell(nHRow, nCol);
                string s = sSymRef;
                string sCurr = "";
                double mult = 1.0;
                // The unit multiplier and currency conversion apply only to Price fields. Volume
                // and other fields pass through unchanged.
                if (pxSym.dUnitMult > 0.0 && pxFld.DataType == "Price")
                {
                    mult = pxSym.dUnitMult;
                }
                if (pxSym.CnvrtCur() && pxFld.DataType == "Price")
                {
                    double v = CurrencyConversion.ConstantFactor(pxSym.sCnvrtSym);
                    // A constant currency factor is folded into the multiplier. A rate of zero
                    // means the conversion must be done live, so the CURR() wrap is used instead.
                    if (v != 0.0)
                    {
                        mult *= v;
                    }
                    else
                    {
                        sCurr = pxSym.sCnvrtSym;
                    }
                }
                if (mult != 1.0)
                {
                    if (sCurr == "")
                    {
                        s = QT("MULT(") + "&" + s + "&" + QT("," + Numeric.SimpleNumber(mult, CultureInfo.InvariantCulture, 10) + ")");
                    }
                    else
                    {
                        s = QT("CURR(MULT(") + "&" + s + "&" + QT("," + Numeric.SimpleNumber(mult, CultureInfo.InvariantCulture, 10) + ")," + sCurr + ")");
                    }
                }
                else
                {
                    if (sCurr != "")
                    {
                        // Uses sSymRef rather than s. The two are equal here because no MULT wrap
                        // was applied.
                        s = QT("CURR(") + "&" + sSymRef + "&" + QT("," + sCurr + ")");
                    }
                }
                string sFmla = HistRtdWrap(s, sHistRef, "", sFidRef, "0", true);
                cell.Formula = sFmla;
                // Every UserPrefs.CellGroupSize rows, the row whose index matches DarkRowIx gets
                // the even style. For example, a group size of 3 and DarkRowIx 0 shade rows 0, 3,
                // 6 and so on.
                if (r % UserPrefs.CellGroupSize == DarkRowIx)
                {
                    PxStyles.Apply(PxStyleEnum.DatEven, cell, pxFld.DataType, pxSym.Fraction);
                }
                else
                {
                    PxStyles.Apply(PxStyleEnum.DatOdd, cell, pxFld.DataType, pxSym.Fraction);
                }
                if (NumberFormat != "")
                {
                    cell.NumberFormat = NumberFormat;
                }
            }
            return 1;
        }

        internal void WriteColFormula(string sFunc, int nRow, int nCol, int nStartRow, int nEndRow, string sDataType, string sFraction, List<string> formats)
        {
            Range cell = GetCell(nRow, nCol);
            // The summary references the data rows of its own column from the first to the last
            // period.
            string sLoc1 = GetAddress(nStartRow, nCol, UserPrefs.MixedReference, false);
            string sLoc2 = GetAddress(nEndRow, nCol, UserPrefs.MixedReference, false);
            var s = String.Format("={0}({1}:{2})", sFunc, sLoc1, sLoc2);
            cell.Formula = s;
            PxStyles.Apply(PxStyleEnum.DatEven, cell, sDataType, sFraction);
            string NumberFormat = GetFormatOverride(nCol - 1, formats);
            if (NumberFormat != "")
            {
                cell.NumberFormat = NumberFormat;
            }
        }

        /// <summary>
        /// Delete this table from sheet and supporting form
        /// </summary>
        internal override int Remove()
        {
            // The sheet range is cleared before the watches are stopped, and the table is removed
            // from the add-in last.
            ClearRng();
            KillWatches();
            AppX.RemTable(this);
            return 0;
        }

        /// <summary>
        /// Stop all RTD feeds that are ongoing and associated with this history
        /// </summary>
        protected void KillWatches()
        {
            // Watches and status handlers exist only for expanding tables, so other range
            // selections have nothing to stop. The argument arrays must match those used in
            // MonitorInterval, MonitorClose and RequestExpansion for the watches to be found.
            if (m_interval.m_RangeSelection == RangeEnum.ExpandingRange || m_interval.m_RangeSelection == RangeEnum.ExpandOnClose)
            {
                RtdClient.Instance.KillWatch(OnTopicChangeInterval, new object[] { "AIHIST", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "XD" });
                RtdClient.Instance.KillWatch(OnTopicMarketCondition, new object[] { "QUOTE", m_data.m_Syms[0].Symbol, "Market Condition" });
                if (m_HistDatesReq != null)
                {
                    RtdClient.Instance.KillWatch(OnTopicChangeList, new object[] { "INFO", "HISTDATES", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, m_HistDatesReq.Item1, m_HistDatesReq.Item2, (UCInterval.PeriodLimit + 1).ToString(), m_interval.m_RangeSelection == RangeEnum.ExpandOnClose ? "1" : "0" });
                    m_HistDatesReq = null;
                }
                RtdClient.Instance.StatusMonitor -= MonitorInterval;
                RtdClient.Instance.StatusMonitor -= MonitorClose;
            }
        }

        /// <summary>
        /// Get number format from one raw HIST table cell - avoid saving the General and Primary formats
        /// The sDefault will be the same as the column precision format in nearly all cases.
        /// </summary>
        protected string ExistingCellFormat(int nRow, int nCol, string sDataType, string sFraction, string sDefault = null)
        {
            Range cell = GetCell(nRow, nCol);
            string s = cell.NumberFormat;
            if (sDefault == null)
            {
                sDefault = PxStyles.GetCellFormat(sDataType, sFraction);
            }
            // "General" and the default precision format are treated as no override.
            if (s == "General" || s == sDefault)
            {
                return "";
            }
            return s;
        }

        protected string GetFormatOverride(int nCol, List<string> primary = null)
        {
            // A per-row override list takes priority when it holds a format. Otherwise the data
            // column's format is used.
            if (primary != null && primary.Count > nCol  && primary[nCol] != "")
            {
                return primary[nCol];
            }
            if (m_FormatOverrides.Count > nCol)
            {
                return m_FormatOverrides[nCol];
            }
            return ""; // format will not be changed
        }

        /// <summary>
        /// Look for events that should happen only for an expanding interval table
        /// </summary>
        internal void MonitorInterval()
        {
            if (m_interval.m_RangeSelection != RangeEnum.ExpandingRange)
            {
                return;
            }
            // Unsubscribe first so this handler is attached only once. The StatusMonitor event may
            // fire again and call this method again.
            RtdClient.Instance.StatusMonitor -= MonitorInterval; // MonitorInterval can call Connect again
            if (RtdClient.Instance.IsAllRight)
            {
                RtdClient.Instance.KillWatch(OnTopicChangeInterval, new object[] { "AIHIST", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "XD" });
                // A "Wait" or null answer is skipped here. The value arrives later through the
                // OnTopicChangeInterval callback.
                object ans = RtdClient.Instance.GetValue(OnTopicChangeInterval, true, new object[] { "AIHIST", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "XD" });
                if (ans != null && ans.ToString() != "Wait")
                {
                    OnTopicChangeInterval(null, ans);
                }
            }
            else
            {
                // While the connection is not ready, the handler re-registered below runs this
                // setup again on the next status change.
                RtdClient.Instance.StartConnection();
            }
            RtdClient.Instance.StatusMonitor += MonitorInterval;
        }

        /// <summary>
        /// Detect when the market closes for applicable expanding intervals
        /// </summary>
        internal void MonitorClose()
        {
            if (m_interval.m_RangeSelection != RangeEnum.ExpandOnClose)
            {
                return;
            }
            RtdClient.Instance.StatusMonitor -= MonitorClose; // MonitorClose can call Connect again
            if (RtdClient.Instance.IsAllRight)
            {
                RtdClient.Instance.KillWatch(OnTopicMarketCondition, new object[] {"QUOTE", m_data.m_Syms[0].Symbol, "Market Condition"});
                RtdClient.Instance.Watch(OnTopicMarketCondition, true, new object[] {"QUOTE", m_data.m_Syms[0].Symbol, "Market Condition"});
            }
            else
            {
                RtdClient.Instance.StartConnection();
            }
            RtdClient.Instance.StatusMonitor += MonitorClose;
        }

        private void OnTopicChangeInterval(string topicKey, object topicValue)
        {
            if (topicValue is double)
            {
                DateTime dtEnd = DateTime.FromOADate((double)topicValue);
                RequestExpansion(dtEnd);
            }
        }
        
        private void OnTopicMarketCondition(string topicKey, object topicValue)
        {
            if (topicValue is double)
            {
                // The market counts as closed only when bit 0x4000 of the numeric market condition
                // is set. Any value that is not a double resets the flag to open.
                m_bMarketClosed =((int)((double) topicValue) & 0x4000) != 0; // Trading suspended?
            }
            else
            {
                m_bMarketClosed = false;
            }
            // Each market condition update starts a watch on the interval topic, so
            // OnTopicChangeInterval can then request the new dates.
            RtdClient.Instance.Watch(OnTopicChangeInterval, false, new object[] { "AIHIST", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "XD" });
        }

        private void RequestExpansion(DateTime dtEnd)
        {
            try
            {
                // See if we have a pending request to kill...
                if (m_HistDatesReq != null)
                {
                    RtdClient.Instance.KillWatch(OnTopicChangeList, new object[] { "INFO", "HISTDATES", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, m_HistDatesReq.Item1, m_HistDatesReq.Item2, (UCInterval.PeriodLimit + 1).ToString(), m_interval.m_RangeSelection == RangeEnum.ExpandOnClose ? "1" : "0" });
                    m_HistDatesReq = null;
                }

                // Get the last reported date in our table
                var count = m_interval.m_dDateList.Count;
                // Takes the last element as the newest reported date. That holds only when the
                // list is ascending.
                DateTime dtStart = DateTime.FromOADate(m_interval.m_dDateList[count - 1]);
                // Use minute-granularity date/times for minutes, date-only for all others
                string s = m_interval.m_sItvl.Equals("MINUTE", StringComparison.InvariantCultureIgnoreCase) ? "yyyy-M-d H:mm" : "yyyy-M-d";
                string enddate = dtEnd.ToString(s);
                string begdate = dtStart.ToString(s);
                object ans = RtdClient.Instance.GetValue(OnTopicChangeList, false,
                   new object[] { "INFO", "HISTDATES", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp,
                       begdate, enddate, (UCInterval.PeriodLimit + 1).ToString(), m_interval.m_RangeSelection == RangeEnum.ExpandOnClose ? "1" : "0"});

                // Handle a success right away or note the request to cancel if no longer useful after things settle.
                if (ans != null && ans.ToString() != "Wait")
                {
                    Tuple<TableHistory, string> tup = new Tuple<TableHistory, string>(this, ans.ToString());
                    EvvorioEvents.WaitingToExpand.Enqueue(tup);
                    m_HistDatesReq = null;
                }
                else
                {
                    m_HistDatesReq = new Tuple<string, string>(begdate, enddate);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnTopicChangeList(string topicKey, object topicValue)
        {
            // Clearing the pending request here stops KillWatches and RequestExpansion from trying
            // to cancel a request that has already been answered.
            m_HistDatesReq = null;
            Tuple<TableHistory, string> tup = new Tuple<TableHistory, string>(this, topicValue.ToString());
            EvvorioEvents.WaitingToExpand.Enqueue(tup);
        }

        /// <summary>
        /// Called from PxEvents, not directly
        /// </summary>
        internal virtual void ExpandTable(string sNewDates)
        {
            try
            {
                object expand;
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\MINOZO\\VelneDex"))
                    expand = key.GetValue("ExpandTable");
                // Expansion is off only when the registry value is the integer 0. A missing key or
                // value makes OpenSubKey or GetValue fail or return null, and the outer catch ends
                // the expansion.
                if (expand is int && ((int)expand) == 0)
                {
                    return;
                }
                // Takes the later end of the date list whether it runs newest-first or
                // oldest-first. Only dates after this minute-rounded high value count as new rows.
                double dCurrent = NearestMinute(Math.Max(m_interval.m_dDateList[0], m_interval.m_dDateList[m_interval.m_dDateList.Count - 1])); // High value of date
                List<double> dDates = new List<double>();
                foreach (string s in sNewDates.Split(new char[] { ',' }))
                {
                    double x;
                    // Parsed with the invariant culture because the feed sends a comma-separated
                    // list, so a comma decimal separator could not be told apart from a list
                    // separator.
                    if (Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
                    {
                        x = NearestMinute(x);
                        if (x > dCurrent)
                        {
                            dDates.Add(x);
                        }
                    }
                }
                if (dDates.Count == 0)
                {
                    return;
                }
                // Captures the current number formats before any rows are written, so new rows and
                // the moved summary rows keep formats the user applied by hand.
                GetColumnFormats(); // Make a note of the existing column formats, use them as an overlay for filling in next rtdhist block

                var countBefore = m_interval.m_nPeriods;
                // New dates are appended in ascending order after the existing list, which assumes
                // the list runs oldest-first when it is expanded.
                dDates.Sort();
                m_interval.m_dDateList.AddRange(dDates);
                // Holds the period count before m_nPeriods is raised. WriteDate and WriteFid then
                // start at this row and write only the new rows, leaving the existing ones alone.
                int nNewStart = m_interval.m_nPeriods;
                // Must be set before WriteDate, WriteFid and WriteFormulas, since all of them loop
                // up to m_nPeriods and place the average and std dev rows after it.
                m_interval.m_nPeriods = m_interval.m_dDateList.Count;
                WriteDate(nNewStart);

                int nSym = HSymCnt();
                PxSym pxSym;
                int column = 1;
                for (int s = 0; s < nSym; s++)
                {
                    pxSym = m_data.m_Syms[s];
                    WriteFid(pxSym, 0, column, nNewStart);
                    column = column + pxSym.FieldCnt();
                }
                WriteFormulas();
                if (Resized != null)
                {
                    // Receives the period count from before the expansion so listeners can tell
                    // how many rows were added.
                    Resized(countBefore);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Round a date value to the nearest minute
        /// </summary>
        /// <param name="dDateTime">Arbitrary date time</param>
        /// <returns>Date time rounded to the nearest minute</returns>
        internal static double NearestMinute(double dDateTime)
        {
            // Rounds to a whole minute in OADate days, where one day is 1440 minutes. For example
            // 45000.50035 days is 64800504.5 minutes, which rounds to 64800504 and gives 45000.5.
            // Dates read back from cells or parsed from the feed then compare equal despite
            // floating noise.
            return Math.Round(dDateTime * 24.0 * 60.0) / 1440.0;
        }

        internal static double GetExcelDateTime(Range cell)
        {
            object val = cell.Value;
            double? d = val as double?;
            if (d != null)
            {
                return NearestMinute(d.Value);
            }
            DateTime? t = val as DateTime?;
            if (t != null)
            {
                return NearestMinute(t.Value.ToOADate());
            }
            return 0.0;
        }
    }
}
