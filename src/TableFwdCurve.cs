/*
 * Builds and maintains a forward-curve table on an Excel sheet. Column 0 holds dates and row 0
 * holds symbols, followed by an optional description row, a field-name row, one row of RTD history
 * formulas per period, and optional Average and Std Dev rows. UpdateTable writes the whole layout
 * through WriteSym, WriteDate, WriteFid and WriteFormulas, while ReadFromSheet and
 * LoadXml/LoadDates rebuild the in-memory state from the sheet and the saved XML. In the expanding
 * range modes, MonitorInterval or MonitorClose register RTD watches whose callbacks reach
 * RequestExpansion; it queues new dates on EvvorioEvents.WaitingToExpandCurve, and ExpandTable
 * later appends those rows.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using VelneDex.Utils;
using VelneDex.UserSettings;

namespace VelneDex
{
    internal class TableFwdCurve : TableObj
    {
        /// <summary>
        /// Returned by TypeName, so every instance reports this same type string.
        /// </summary>
        internal static string StaticTypeName = "VelneDex.TableFwdCurve";
        internal PxFwdData m_data;
		internal PxInterval m_interval;
		internal PxSeason m_season;
		internal bool m_bShowAvg;
		internal bool m_bShowStdDev;
		internal string m_sBlankCode;
		/// <summary>
		/// Start and end date strings of a RAWHISTDATES request still waiting for its answer, or
		/// null when none is pending. They are kept because KillWatch must be given the same
		/// arguments that opened the watch.
		/// </summary>
		protected Tuple<string, string> m_HistDatesReq;
		/// <summary>
		/// Set by OnTopicMarketCondition from the market condition quote and cleared by
		/// TableFwdCurveClear.
		/// </summary>
		protected bool m_bMarketClosed;
		/// <summary>
		/// One entry per field column in sheet order (sheet column minus 1). Each entry is the
		/// number format read from the first data row, or "" when that cell shows General or the
		/// style's default, meaning no override.
		/// </summary>
		protected List<string> m_FormatOverrides = new List<string>();
		/// <summary>
		/// Indexed like m_FormatOverrides but for the Average row; it is filled only while that row
		/// is shown, so it may be empty.
		/// </summary>
		protected List<string> m_AvgFormatOverrides = new List<string>();
		/// <summary>
		/// Same as the Average list but for the Std Dev row.
		/// </summary>
		protected List<string> m_StdDevFormatOverrides = new List<string>();
		internal delegate void ResizedHandler(int nOldSize);
		/// <summary>
		/// Raised by ExpandTable after rows are appended, with the period count from before the
		/// expansion.
		/// </summary>
		internal event ResizedHandler Resized;
		/// <summary>
		/// The getter hands out the live lists, so a caller that edits them changes this table's
		/// formats. The setter replaces all three lists at once.
		/// </summary>
		internal Tuple<List<string>, List<string>, List<string>> PrecisionSpecs
		{
			get { return new Tuple<List<string>, List<string>, List<string>>(m_FormatOverrides, m_AvgFormatOverrides, m_StdDevFormatOverrides); }
			set { m_FormatOverrides = value.Item1; m_AvgFormatOverrides = value.Item2; m_StdDevFormatOverrides = value.Item3; }
		}
		internal TableFwdCurve()
		{
			TableFwdCurveClear();
		}
		/// <summary>
		/// Builds a fresh anchor over the original's Excel range. If that range cannot be resolved,
		/// it logs and leaves the table in its cleared state.
		/// </summary>
		internal TableFwdCurve(TableFwdCurve hOrig)
		{
			TableFwdCurveClear();
			if (hOrig == null)
				return;
			Range xlPxRange = hOrig.m_anchor.XlRange();
			if (xlPxRange == null)
			{
				AppX.LogXlRange("TableFwdCurve::TableFwdCurve   XlRange returned null\n");
				return;
			}
			m_anchor = new EvvorioRange();
			m_anchor.SetName(this, xlPxRange);
			m_data = hOrig.m_data;
			m_nDesc = hOrig.m_nDesc;
			m_interval = hOrig.m_interval;
			m_season = hOrig.m_season;
			m_bShowAvg = hOrig.m_bShowAvg;
			m_bShowStdDev = hOrig.m_bShowStdDev;
			m_sBlankCode = hOrig.m_sBlankCode;
			// The override lists are copied, so changes to one table's lists do not show in the
			// other.
			m_FormatOverrides = new List<string>(hOrig.m_FormatOverrides);
			m_AvgFormatOverrides = new List<string>(hOrig.m_AvgFormatOverrides);
			m_StdDevFormatOverrides = new List<string>(hOrig.m_StdDevFormatOverrides);
		}
		/// <summary>
		/// Base Copy runs first and sets the anchor. The curve settings are taken only when obj
		/// really is a TableFwdCurve; otherwise they stay as they were.
		/// </summary>
		internal override void Copy(TableObj obj, Range newrange = null)
		{
			base.Copy(obj, newrange);
			TableFwdCurve copyTable = obj as TableFwdCurve;
			if (copyTable != null)
			{
				m_data = copyTable.m_data;
				m_interval = copyTable.m_interval;
				m_season = copyTable.m_season;
				m_bShowAvg = copyTable.m_bShowAvg;
				m_bShowStdDev = copyTable.m_bShowStdDev;
				m_sBlankCode = copyTable.m_sBlankCode;
				m_FormatOverrides = new List<string>(copyTable.m_FormatOverrides);
				m_AvgFormatOverrides = new List<string>(copyTable.m_AvgFormatOverrides);
				m_StdDevFormatOverrides = new List<string>(copyTable.m_StdDevFormatOverrides);
			}
		}
		internal override string TypeName()
		{
			return StaticTypeName;
		}
		internal override TableObj Clone(Range range = null)
		{
			TableFwdCurve hClone = new TableFwdCurve();
			hClone.Copy(this, range);
			// Clone becomes invalid if range is invalid
			if (hClone.m_anchor == null)
				hClone = null;
			return hClone;
		}
		/// <summary>
		/// season replaces the null set by TableFwdCurveClear only when one is given.
		/// </summary>
		internal TableFwdCurve(Range range, int nDesc = 0, PxSeason season = null)
			: base(range)
		{
			TableFwdCurveClear();
			m_nDesc = nDesc;
			if (season != null)
				m_season = season;
		}
		/// <summary>
		/// Resets to defaults: blank code "0", no stat rows, new empty data and interval objects,
		/// and no stat value (-1).
		/// </summary>
		internal void TableFwdCurveClear()
		{
			m_nStat = -1;
			m_data = new PxFwdData();
			m_interval = new PxInterval();
			m_nDesc = 0;
			m_season = null;
			m_bShowAvg = false;
			m_bShowStdDev = false;
			m_sBlankCode = "0";
			m_bMarketClosed = false;
		}
		/// <summary>
		/// Counts one symbol row, one field/date header row, m_nDesc description rows, one row per
		/// period, and one row each for Average and Std Dev. Example: 10 periods, m_nDesc 1 and
		/// Average shown gives 10 + 1 + 2 + 1 = 14.
		/// </summary>
		internal override int TotRows()
		{
			return m_interval.m_nPeriods + m_nDesc + 2
				+ ((m_bShowAvg) ? 1 : 0)
				+ ((m_bShowStdDev) ? 1 : 0);
		}
		/// <summary>
		/// The extra column is the date column 0.
		/// </summary>
		internal override int TotCols()
		{
			return m_data.TotCnt() + 1;
		}
		/// <summary>
		/// Mirrors UpdateTable's header writing. It reads symbols from row 0, descriptions from row
		/// 1, and field names or function formulas from the header row, moving nCol on by each
		/// symbol's field count, and finishes by reading the column formats.
		/// </summary>
		internal override void ReadFromSheet()
		{
			PxSym			pxSym;
			PxField			pxField;
			Range			cell;
			string			sCellText;
			int				n;
			int				nCol = 1;
			int				nSym = HSymCnt();
			int				nFields;
			for (int iSym = 0; iSym < nSym; iSym++)
			{
				pxSym = m_data.m_Syms[iSym];
				cell = GetCell(0, nCol);
				pxSym.Symbol = cell.Text;
				if (m_nDesc > 0)
				{
					cell = GetCell(1, nCol);
					sCellText = cell.Text;
					// Strip off (Quote) on description set by AQ
					if (sCellText.IndexOf("->") >= 0)
					{
						// Remove(n - 1) also drops the character before the parenthesis, so "A->B
						// (Quote)" becomes "A->B". The n > 0 test leaves a '(' at position 0
						// alone.
						if ((n = sCellText.LastIndexOf('(')) > 0)
							sCellText = sCellText.Remove(n - 1);
					}
					m_data.m_Syms[iSym].sDescription = sCellText;
				}
				for (nFields = pxSym.FieldCnt(), n = 0; n < nFields; n++)
				{
					pxField = pxSym.m_Fields[n];
					cell = GetCell(1 + m_nDesc, nCol + n);
					// Fid fields keep the header text. Function fields are rebuilt from the header
					// formula, which WriteFid writes as the function text wrapped around the
					// symbol reference.
					if (pxField.IsFid())
						pxField.FidName = cell.Text;
					else if (pxField.IsFun())
						pxField.ParseFun(cell.Formula);
				}
				nCol += pxSym.FieldCnt();
			}
			GetColumnFormats();
		}
		protected void GetColumnFormats()
		{
			m_FormatOverrides.Clear();
			m_AvgFormatOverrides.Clear();
			m_StdDevFormatOverrides.Clear();
			int nTotSyms = HSymCnt();
			int nCol = 1;													// start columns here
			for (int nCurSym = 0; nCurSym < nTotSyms; nCurSym++)
			{
				PxSym pxSym = m_data.m_Syms[nCurSym];
				int nTotFields = pxSym.FieldCnt();
				for (int nCurField = 0; nCurField < nTotFields; nCurField++)
				{
					PxField pxField = pxSym.m_Fields[nCurField];
					// The first data row's format stands for the whole column.
					string nf = ExistingCellFormat(2 + m_nDesc, nCol + nCurField, pxField.DataType, pxSym.Fraction);
					m_FormatOverrides.Add(nf);
					// Stat rows start right after the last data row; Std Dev moves down one row
					// when Average is shown.
					int nFormatRow = 2 + m_nDesc + m_interval.m_nPeriods;
					if (m_bShowAvg)
					{
						// Passing nf as the default means a stat cell counts as an override only
						// when it differs from the data column's override and is not General. When
						// nf is "", any non-General format is kept.
						string avgf = ExistingCellFormat(nFormatRow, nCol + nCurField, pxField.DataType, pxSym.Fraction, nf);
						m_AvgFormatOverrides.Add(avgf);
						nFormatRow++;
					}
					if (m_bShowStdDev)
					{
						string sdf = ExistingCellFormat(nFormatRow, nCol + nCurField, pxField.DataType, pxSym.Fraction, nf);
						m_StdDevFormatOverrides.Add(sdf);
						nFormatRow++;
					}
				}
				nCol += pxSym.FieldCnt();
			}
		}
		/// <summary>
		/// Returns "" when the cell is General or matches the default, otherwise the cell's own
		/// format. With no default given, the style format for the data type and fraction is used.
		/// </summary>
		protected string ExistingCellFormat(int nRow, int nCol, string sDataType, string sFraction, string sDefault=null)
		{
			Range hCell = GetCell(nRow, nCol);
			string nf = hCell.NumberFormat;
			if (sDefault == null)
				sDefault = PxStyles.GetCellFormat(sDataType, sFraction);
			if (nf == "General" || nf == sDefault)
				return "";
			return nf;
		}
		/// <summary>
		/// Uses the stat-row entry when it exists and is not empty, then falls back to the data-row
		/// entry, then to "". nCol is zero-based over the field columns.
		/// </summary>
		protected string GetFormatOverride(int nCol, List<string> primary = null)
		{
			if (primary != null && primary.Count > nCol && primary[nCol] != "")
				return primary[nCol];
			else if (m_FormatOverrides.Count > nCol)
				return m_FormatOverrides[nCol];
			else
				return "";
		}
		/// <summary>
		/// Calls SetErrVal with 0d and false on each date cell, on each symbol's description cell
		/// when descriptions are shown, and on every data cell of every period.
		/// </summary>
		internal override void UpdErrVal()
		{
			int nTotSyms = HSymCnt();
			int nCol = 1;													// start columns here
			int nTotPer = m_interval.m_nPeriods;
			for (int nCurPer = 0; nCurPer < nTotPer; nCurPer++)
				SetErrVal(GetCell(nCurPer + m_nDesc + 2, 0), 0d, false);
			for (int nCurSym = 0; nCurSym < nTotSyms; nCurSym++)
			{
				if (m_nDesc > 0)
					SetErrVal(GetCell(1, nCol), 0d, false);
				PxSym pxSym = m_data.m_Syms[nCurSym];
				int nTotFields = pxSym.m_Fields.Count;
				for (int nCurPer = 0; nCurPer < nTotPer; ++nCurPer)
					for (int nCurField = 0; nCurField < nTotFields; nCurField++)
						SetErrVal(GetCell(nCurPer + m_nDesc + 2, nCurField + nCol), 0d, false);
				nCol += pxSym.FieldCnt();
			}
		}
		/// <summary>
		/// Reads the "TableFwdCurve" child that StoreXml writes. LoadDates runs last because it
		/// needs the loaded interval and description count to find the date cells.
		/// </summary>
		internal override void LoadXml(XmlNode node)
		{
			XmlNode xn = node["TableFwdCurve"];
			m_data.LoadXml(xn);
			m_interval.LoadXml(xn);
			base.LoadXml(xn);
			XmlX.GetVal(xn, "ShowAvg", ref m_bShowAvg);
			XmlX.GetVal(xn, "ShowStdDev", ref m_bShowStdDev);
			XmlX.GetVal(xn, "BlankCode", ref m_sBlankCode);
			LoadDates();
		}
		/// <summary>
		/// Runs only when more than two dates are stored. The stored endpoints are rounded to the
		/// minute so that exact comparison with the rounded sheet values can succeed.
		/// </summary>
		internal void LoadDates()
		{
			if (m_interval.m_dDateList.Count > 2)
			{
				int ixmax = m_interval.m_dDateList.Count - 1;
				double firstDate = GetExcelDateTime(GetCell(2 + m_nDesc, 0));
				double lastDate = GetExcelDateTime(GetCell(2 + m_nDesc + ixmax, 0));
				m_interval.m_dDateList[0] = NearestMinute(m_interval.m_dDateList[0]);
				m_interval.m_dDateList[ixmax] = NearestMinute(m_interval.m_dDateList[ixmax]);
				// bReversed means the sheet shows the stored date list in reverse order (newest
				// first). In that case, sheet row ix maps to list index ixmax - ix.
				bool bReversed = (firstDate == m_interval.m_dDateList[ixmax] && lastDate == m_interval.m_dDateList[0]);
				// If the sheet's first and last dates match the list in neither order, the list is
				// kept as it is.
				if (bReversed || (firstDate == m_interval.m_dDateList[0] && lastDate == m_interval.m_dDateList[ixmax]))
				{
					// Endpoints are never overwritten. Interior cells that read as 0 (empty or not
					// a date) keep the stored value.
					for (int ix = 1; ix < ixmax; ++ix)
					{
						int newix = bReversed ? ixmax - ix : ix;
						double value = GetExcelDateTime(GetCell(2 + m_nDesc + ix, 0));
						if (value != 0.0)
							m_interval.m_dDateList[newix] = value;
					}
				}
			}
		}
		/// <summary>
		/// Any exception while writing is swallowed, which can leave a partly written node.
		/// </summary>
		internal override void StoreXml(XmlNode node)
		{
			try
			{
				XmlNode xn = XmlX.InsTag(node, "TableFwdCurve");
				m_data.StoreXml(xn);
				m_interval.StoreXml(xn);
				base.StoreXml(xn);
				XmlX.InsVal(xn, "ShowAvg", m_bShowAvg);
				XmlX.InsVal(xn, "ShowStdDev", m_bShowStdDev);
				XmlX.InsVal(xn, "BlankCode", m_sBlankCode);
			}
			catch (Exception) { }
		}
		internal int HSymCnt()
		{
			return m_data.m_Syms.Count;
		}
		/// <summary>
		/// Builds the text of an RTD RAWHIST formula, starting with "=". A two-character blank code
		/// ending in 'N' is sent with 'D' instead ("0N" becomes "0D"), and only in that case may
		/// the NA wrap apply. A non-null sDef first wraps the call as IFERROR(call, sDef), and
		/// bWrapNA then wraps that as IFERROR(…+0, NA()).
		/// </summary>
		internal string HistRtdWrap(string sSymRef, string sDateRef,
			string sOff, string sFidRef, string sDef, bool bWrapNA)
		{
			string sBlk = m_sBlankCode;
			if (sBlk.Length == 2 && sBlk[1] == 'N')
				sBlk = sBlk.Substring(0, 1) + "D";
			else
				bWrapNA = false; // Only makes sense for -N, 0N, 1N, 2N
			string sFml = "RTD(" + AQS("ProphetX.RtdServer");
			sFml += AQS("") + AQS("RAWHIST");
			sFml += AS(sSymRef) + AQS(m_interval.m_sItvl) + AQS(m_interval.m_sComp);
			sFml += AS(sDateRef) + AQS(sOff) + AS(sFidRef) + QT(sBlk) + ")";
			if (sDef != null)
				sFml = "IFERROR(" + sFml + UserPrefs.Comma + sDef + ")";
			if (bWrapNA)
				sFml = "IFERROR(" + sFml + "+0" + UserPrefs.Comma + "NA())";
			sFml = "=" + sFml;
			return sFml;
		}
		/// <summary>
		/// Rewrites the whole table. Its last step starts the monitors, which return at once unless
		/// the interval is in an expanding mode.
		/// </summary>
		internal void UpdateTable(bool bNew)
		{
			Range range;
			int nSym;
			int nCol = 0;
			int nIx;
			string sVal;
			PxSym pxSym;
			range = GetCell(0, 0);
			sVal = m_interval.GetItvlText();
			range.Value2 = String.Format(_offlineForm, sVal);
			PxStyles.Apply(PxStyleEnum.Anchor, range);
			 // Add watermark
			SetComment(range);
			if (m_nDesc > 0)
			{
				range = GetCell(1, 0);
				range.Value2 = "Description";
				PxStyles.Apply(PxStyleEnum.Title, range);
			}
			nSym = HSymCnt();
			for (int i = 0; i < nSym; i++)
			{
				pxSym = m_data.m_Syms[i];
				// With bNew, the interval's current-date index is reset to -1 before each symbol
				// is written.
				if (bNew)
					m_interval.m_nCurDate = -1;
				WriteSym(pxSym, 0, 1 + nCol);
				nCol += pxSym.FieldCnt();
			}
			// The date formulas refer to the first symbol cell, which is written just above.
			WriteDate(0);
			// Write List of Fields
			nCol = 0;
			for (int i = 0; i < nSym; i++)
			{
				pxSym = m_data.m_Syms[i];
				WriteFid(pxSym, 0, 1 + nCol, 0);
				nCol += pxSym.FieldCnt();
			}
			// Data and stat formulas are written before TableFormat adjusts the finished layout.
			WriteFormulas();
			new TableFormat(this).Adjust();
			MonitorInterval();
			MonitorClose();
		}
		protected void WriteFormulas()
		{
			int nStartRow = 1 + m_nDesc + 1;
			int nEndRow = nStartRow + m_interval.m_nPeriods - 1;
			Range cell;
			int nTotSyms = HSymCnt();
			int nCol = 1;
			for (int iSym = 0; iSym < nTotSyms; iSym++)
			{
				PxSym pxSym = m_data.m_Syms[iSym];
				int nRow = nEndRow + 1;
				if (m_bShowAvg)
				{
					cell = GetCell(nRow, 0);
					cell.Formula = "Average";
					PxStyles.Apply(PxStyleEnum.Title, cell);
					int nTotFields = pxSym.FieldCnt();
					for (int iField = 0; iField < nTotFields; iField++)
					{
						WriteColFormula("AVERAGE", nRow, nCol + iField, nStartRow, nEndRow,
							pxSym.m_Fields[iField].DataType, pxSym.Fraction, m_AvgFormatOverrides);
					}
					nRow++;
				}
				if (m_bShowStdDev)
				{
					cell = GetCell(nRow, 0);
					cell.Formula = "Std Dev";
					PxStyles.Apply(PxStyleEnum.Title, cell);
					int nTotFields = pxSym.FieldCnt();
					for (int iField = 0; iField < nTotFields; iField++)
					{
						WriteColFormula("STDEV", nRow, nCol + iField, nStartRow, nEndRow,
							pxSym.m_Fields[iField].DataType, pxSym.Fraction, m_StdDevFormatOverrides);
					}
					nRow++;
				}
				nCol += pxSym.FieldCnt();
			}
		}
		/// <summary>
		/// Fills the date column from period nStartRow on. The return value is always 1.
		/// </summary>
		internal int WriteDate(int nStartRow = 0)
		{
			string sRef = GetAddress(0, 1, UserPrefs.MixedReference, false);
			int nFirstDateRow = 1 + m_nDesc;
			int nRow = nFirstDateRow;
			Range cell;
			string sDTFormat;
			sDTFormat = m_interval.GetDTText();
			if (nStartRow == 0)
			{
				cell = GetCell(nRow, 0);
				cell.Formula = sDTFormat;
				PxStyles.Apply(PxStyleEnum.Title, cell);
			}
			string sDTRef = GetAddress(nRow, 0, UserPrefs.MixedReference, false);
			// Stored dates are written as plain values only when the list is not empty and the
			// mode is FixedRange, SingleDate, ExpandOnClose, or ExpandingRange not set to newest.
			// Otherwise each date cell gets a formula.
			bool isExpanding = m_interval.m_dDateList.Count != 0 &&
				(m_interval.m_RangeSelection == RangeEnum.FixedRange ||
				m_interval.m_RangeSelection == RangeEnum.SingleDate ||
				(m_interval.m_RangeSelection == RangeEnum.ExpandingRange && !m_interval.m_bNewest) ||
				m_interval.m_RangeSelection == RangeEnum.ExpandOnClose);
			// && binds tighter than ||, so this reads as (ExpandingRange and not newest) or
			// (ExpandOnClose and newest).
			bool isForward = m_interval.m_RangeSelection == RangeEnum.ExpandingRange &&
				!m_interval.m_bNewest || m_interval.m_RangeSelection == RangeEnum.ExpandOnClose && m_interval.m_bNewest;
			// sPreDate is the cell where period 0 lands: the last data row in forward layouts and
			// the first data row otherwise. Later formula dates count back from it.
			int nOffset = isForward ? m_interval.m_nPeriods : 1;
			string sPreDate = GetAddress(nFirstDateRow + nOffset, 0, UserPrefs.MixedReference, false);
			// Wasteful, but needed while old files load
			if (isExpanding && isForward)
				nStartRow = 0;
			// Forward rows sit at m_nPeriods - i, so a larger period count moves every date, which
			// is why the start is reset to 0 above. Example with 5 periods: forward puts i = 0 at
			// nFirstDateRow + 5 and i = 4 at nFirstDateRow + 1, while the other order puts i = 0
			// at nFirstDateRow + 1.
			for (int i = nStartRow; i < m_interval.m_nPeriods; i++)
			{
				if (isForward)
					nOffset = m_interval.m_nPeriods - i;
				else
					nOffset = i + 1;
				cell = GetCell(nFirstDateRow + nOffset, 0);
				if (isExpanding)
					cell.Value2 = m_interval.m_dDateList[i];
				else if (m_interval.m_days == PxInterval.DayEnum.CalendarDays)
				{
					// Each row asks RAWHIST for the date at offset -i, with 0 when the call
					// errors.
					string sFml = HistRtdWrap(sRef, QT(""), (-i).ToString(), sDTRef, "0", false);
					cell.Formula = sFml;
				}
				else
				{
					string sFml;
					if (i == 0)
					{
						// For weekdays, today is stepped back to Friday when it falls on a
						// weekend.
						DateTime dt = DateTime.Today;
						while (m_interval.m_days == PxInterval.DayEnum.WeekDays && (dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday))
							dt = dt.AddDays(-1);
						// The finished formula has the shape =IF(ISERROR(RTD(...)), date computed
						// here, WORKDAY(TODAY()+1, -1)), with separators taken from
						// UserPrefs.Comma.
						sFml = HistRtdWrap(sRef, QT(""), "0", sDTRef, null, false).Insert(1, "IF(ISERROR(");
						sFml += ")" + UserPrefs.Comma + dt.ToOADate().ToString() + UserPrefs.Comma;
						sFml +=	(m_interval.m_days == PxInterval.DayEnum.CalendarDays) ? "TODAY())":
							"WORKDAY(TODAY()+1" + UserPrefs.Comma + "-1))";
					}
					else
					{
						// Later rows count back i days, or i working days through WORKDAY, from
						// the period-0 cell.
						if (m_interval.m_days == PxInterval.DayEnum.CalendarDays)
							sFml = String.Format("={0}-{1}", sPreDate, i);
						else
							sFml = String.Format("=WORKDAY({0}{1}-{2})", sPreDate, UserPrefs.Comma, i);
					}
					cell.Formula = sFml;
				}
				PxStyles.Apply(PxStyleEnum.Title, cell, sDTFormat);
			}
			return 1;
		}
		/// <summary>
		/// Writes the symbol across its field columns, merging them unless the table is horizontal.
		/// When descriptions are shown, it writes a description formula in the row below. It
		/// returns 1.
		/// </summary>
		internal int WriteSym(PxSym pxSym, int nRow, int nCol)
		{
			Range cell;
			Range rng;
			cell = GetCell(nRow, nCol);
			string sRef = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
			string sSymbol = pxSym.Symbol;
			// Excel takes a leading apostrophe as a text prefix and hides it, so a second one
			// keeps the symbol's own apostrophe visible.
			if (sSymbol.StartsWith("'"))
				sSymbol = "'" + sSymbol;
			cell.Formula = sSymbol; 
			int nFields, iCol;
			nFields = pxSym.FieldCnt();
			iCol = nCol + nFields - 1;
			rng = cell.Worksheet.get_Range(cell, GetCell(nRow, iCol));
			if (!IsHorz())
				rng.Merge(false);
			PxStyles.Apply(PxStyleEnum.SymName, rng);
			rng.HorizontalAlignment = XlHAlign.xlHAlignCenterAcrossSelection;
			if (m_nDesc > 0)
			{
				iCol = nCol + nFields - 1;
				cell = GetCell(nRow + 1, nCol);
				rng = GetCell(nRow + 1, iCol);
				// The description comes from RAWHIST's "Description" field, with "" on error.
				// Conversion and unit texts are appended in parentheses with &.
				sSymbol = HistRtdWrap(sRef, QT(""), "0", QT("Description"), "", false);
				string sAll = "";
				if (!string.IsNullOrEmpty(pxSym.sCnvrtText))
					sAll += " (" + pxSym.sCnvrtText + ")";
				if (pxSym.dUnitMult != 0)
					sAll += " (" + pxSym.sUnitText + ")";
				if (sAll != "")
					sSymbol += "&" + QT(sAll);
				cell.Formula = sSymbol;
				rng = cell.Worksheet.get_Range(cell, rng);
				if (!IsHorz())
					rng.Merge(false);
				PxStyles.Apply(PxStyleEnum.SymDesc, rng);
				rng.HorizontalAlignment = XlHAlign.xlHAlignCenterAcrossSelection;
			}
			return 1;
		}
		/// <summary>
		/// The header row for the fields sits 1 + m_nDesc rows below nRow.
		/// </summary>
		internal void WriteFid(PxSym pxSym, int nRow, int nCol, int nStartRow=0)
		{
			int nField;
			int nFields;
			string sRef = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
			nFields = pxSym.FieldCnt();
			for (nField = 0; nField < nFields; nField++)
			{
				WriteFid(sRef, pxSym, nField, nRow + 1 + m_nDesc, nCol + nField, nStartRow);
			}
		}
		/// <summary>
		/// Writes one field's header, only when nStartRow is 0, and its data formulas for periods
		/// nStartRow onward. preset uses nCol - 1 because column 0 holds dates.
		/// </summary>
		internal int WriteFid(string sSymRef, PxSym pxSym, int i,
			int nRow, int nCol, int nStartRow)
		{
			string sFml;
			string sLink = QT("Price");
			Range cell = GetCell(nRow, nCol);
			PxField pxField = pxSym.m_Fields[i];
			string preset = GetFormatOverride(nCol-1);
			if (nStartRow == 0)
			{
				if (pxField.IsFid())
					cell.Formula = pxField.FidName;
				else if (pxField.IsFun())
				{
					sFml = "=" + QT(pxField.sBegFun) + "&" + sSymRef + "&" + QT(pxField.sEndFun);
					cell.Formula = sFml;
				}
				PxStyles.Apply(PxStyleEnum.Title, cell);
			}
			// A fid field's formulas name the field through its header cell. A function field
			// instead passes its header cell, which holds the function text around the symbol, as
			// the symbol argument.
			if (pxField.IsFid())
			{
				sLink = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
			}
			else if (pxField.IsFun())
			{
				// Function refers to nRow cell, not nRow+1
				sSymRef = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
			}
			for (int nRowTotal = nStartRow; nRowTotal < m_interval.m_nPeriods; nRowTotal++)
			{
				// Data rows start right under the header row, and sRow points at this row's date
				// cell in column 0.
				int nCurSymRow = nRow + 1 + nRowTotal;
				string sRow = GetAddress(nCurSymRow, 0, false, UserPrefs.MixedReference);
				cell = GetCell(nCurSymRow, nCol);
				string sFirstArg = sSymRef;
				string sSuffix = "";
				// The multiplier applies only to Price fields: a positive unit multiplier, times
				// any non-zero currency factor.
				double dMult = 1.0;
				// Check for unit conversion
				if (pxSym.dUnitMult > 0.0 && pxField.DataType == "Price")
					dMult = pxSym.dUnitMult;
				// Check for currency conversion
				if (pxSym.CnvrtCur() && pxField.DataType == "Price")
				{
					// A non-zero constant factor folds into the multiplier. A zero factor sends
					// the conversion through CURR with the conversion symbol instead.
					double dCnv = CurrencyConversion.ConstantFactor(pxSym.sCnvrtSym);
					if (dCnv != 0)
						dMult *= dCnv;
					else
						sSuffix = pxSym.sCnvrtSym;
				}
				// Example: a unit multiplier of 10 and no currency gives a first argument that
				// builds the text MULT(symbol,10) around the symbol cell. With a suffix, that text
				// is wrapped as CURR(…,suffix).
				if (dMult != 1.0)
				{
					if (sSuffix == "")
						sFirstArg = QT("MULT(") + "&" + sFirstArg + "&" + QT("," + Utils.Numeric.SimpleNumber(dMult, CultureInfo.InvariantCulture, 10) + ")");
					else
						sFirstArg = QT("CURR(MULT(") + "&" + sFirstArg + "&" +
							QT("," + Utils.Numeric.SimpleNumber(dMult, CultureInfo.InvariantCulture, 10) + ")," + sSuffix + ")");
				}
				else if (sSuffix != "")
				{
					sFirstArg = QT("CURR(") + "&" + sSymRef + "&" + QT("," + sSuffix + ")");
				}
				// Uses default "0" on error, plus the NA wrap, which HistRtdWrap keeps only for
				// blank codes ending in 'N'.
				sFml = HistRtdWrap(sFirstArg, sRow, "", sLink, "0", true);
				cell.Formula = sFml;
				// Rows are banded by comparing the row's position within each
				// UserPrefs.CellGroupSize group with DarkRowIx.
				if (nRowTotal % UserPrefs.CellGroupSize == DarkRowIx)
					PxStyles.Apply(PxStyleEnum.DatEven, cell, pxField.DataType,
						pxSym.Fraction);
				else
					PxStyles.Apply(PxStyleEnum.DatOdd, cell, pxField.DataType,
						pxSym.Fraction);
				// A stored column format wins over the band style's format.
				if (preset != "")
					cell.NumberFormat = preset;
			}
			return 1;
		}
		/// <summary>
		/// Writes =sFunc(first:last) over rows nStartRow to nEndRow of one column, styled as an
		/// even row. It then applies the stat row's format override, falling back to the data
		/// column's.
		/// </summary>
		internal void WriteColFormula(string sFunc, int nRow, int nCol, int nStartRow, int nEndRow,
			string sDataType, string sFraction, List<string> formats)
		{
			Range cell = GetCell(nRow, nCol);
			string sFirstCell = GetAddress(nStartRow, nCol, UserPrefs.MixedReference, false);
			string sLastCell = GetAddress(nEndRow, nCol, UserPrefs.MixedReference, false);
			string sFml = String.Format("={0}({1}:{2})", sFunc, sFirstCell, sLastCell);
			cell.Formula = sFml;
			PxStyles.Apply(PxStyleEnum.DatEven, cell, sDataType, sFraction);
			string f = GetFormatOverride(nCol - 1, formats);
			if (f != "")
				cell.NumberFormat = f;
		}
		/// <summary>
		/// Clears the sheet range, drops RTD watches and handlers, then removes the table from the
		/// application. It always returns 0.
		/// </summary>
		internal override int Remove()
		{
			ClearRng(null);
			KillWatches();
			AppX.RemTable(this);
			return 0;
		}
		/// <summary>
		/// Clearing m_HistDatesReq stops a later RequestExpansion from killing the same pending
		/// watch again.
		/// </summary>
		protected void KillWatches()
		{
			if (m_interval.m_RangeSelection == RangeEnum.ExpandingRange ||
					m_interval.m_RangeSelection == RangeEnum.ExpandOnClose)
			{
				// Watches and status handlers can only exist for the expanding modes, and the
				// watches' keys must match the ones used in MonitorInterval, MonitorClose and
				// RequestExpansion, or they stay registered.
				RtdClient.Instance.KillWatch(OnTopicChangeInterval,
					new object[] { "RAWHIST", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "" });
				RtdClient.Instance.KillWatch(OnTopicMarketCondition,
					new object[] { "QUOTE", m_data.m_Syms[0].Symbol, "Market Condition" });
				if (m_HistDatesReq != null)
				{
					RtdClient.Instance.KillWatch(OnTopicChangeList,
						new object[] { "INFO", "RAWHISTDATES", m_data.m_Syms[0].Symbol, m_interval.m_sItvl,
							m_interval.m_sComp, m_HistDatesReq.Item1, m_HistDatesReq.Item2,
							(UCInterval.PeriodLimit+1).ToString(),
							m_interval.m_RangeSelection == RangeEnum.ExpandOnClose ? "1":"0"});
					m_HistDatesReq = null;
				}
				RtdClient.Instance.StatusMonitor -= new SimpleCallback(MonitorInterval);
				RtdClient.Instance.StatusMonitor -= new SimpleCallback(MonitorClose);
			}
		}
		/// <summary>
		/// Runs only for ExpandingRange. Removing the handler before adding it keeps a single
		/// StatusMonitor subscription however often this runs. When connected, it kills the old
		/// bar-time watch and fetches the value again; a value other than "Wait" is handled at
		/// once. Otherwise it starts a connection and runs again on the next status change.
		/// </summary>
		internal void MonitorInterval()
		{
			if (m_interval.m_RangeSelection != RangeEnum.ExpandingRange)
				return;
			RtdClient.Instance.StatusMonitor -= new SimpleCallback(MonitorInterval);
			if (RtdClient.Instance.IsAllRight)
			{
				RtdClient.Instance.KillWatch(OnTopicChangeInterval,
					new object[] { "RAWHIST", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "" });
				object o = RtdClient.Instance.GetValue(OnTopicChangeInterval, true,
					new object[] { "RAWHIST", m_data.m_Syms[0].Symbol, m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "" });
				if (o != null && o.ToString() != "Wait")
					OnTopicChangeInterval(null, o);
			}
			else
				RtdClient.Instance.StartConnection();
			RtdClient.Instance.StatusMonitor += new SimpleCallback(MonitorInterval);
		}
		/// <summary>
		/// Follows the MonitorInterval pattern for ExpandOnClose, but watches the first symbol's
		/// Market Condition quote instead of the bar time.
		/// </summary>
		internal void MonitorClose()
		{
			if (m_interval.m_RangeSelection != RangeEnum.ExpandOnClose)
				return;
			RtdClient.Instance.StatusMonitor -= new SimpleCallback(MonitorClose);
			if (RtdClient.Instance.IsAllRight)
			{
				RtdClient.Instance.KillWatch(OnTopicMarketCondition,
					new object[] { "QUOTE", m_data.m_Syms[0].Symbol, "Market Condition" });
				RtdClient.Instance.Watch(OnTopicMarketCondition, true,
					new object[] { "QUOTE", m_data.m_Syms[0].Symbol, "Market Condition" });
			}
			else
				RtdClient.Instance.StartConnection();
			RtdClient.Instance.StatusMonitor += new SimpleCallback(MonitorClose);
		}
		/// <summary>
		/// Non-double values, such as "Wait" text, are ignored. A double is read as an OLE
		/// Automation date and becomes the end of the expansion request.
		/// </summary>
		void OnTopicChangeInterval(string topicKey, object topicValue)
		{
			double? value = topicValue as double?;
			if (value != null)
			{
				DateTime dt = DateTime.FromOADate(value.Value);
				RequestExpansion(dt);
			}
		}
		/// <summary>
		/// Each update sets m_bMarketClosed from the bit tested here (false for non-double values),
		/// then watches the bar time, whose updates reach RequestExpansion.
		/// </summary>
		void OnTopicMarketCondition(string topicKey, object topicValue)
		{
			double? value = topicValue as double?;
			m_bMarketClosed = (value != null && (((int)value.Value) & 0x4000) != 0);
			// For md update time
			RtdClient.Instance.Watch(OnTopicChangeInterval, false,
					new object[] { "RAWHIST", m_data.m_Syms[0].Symbol,
					m_interval.m_sItvl, m_interval.m_sComp, "", "0", "DATETIME", "" });
		}
		/// <summary>
		/// Asks for the dates between the last stored date and dtEnd. A pending earlier request is
		/// killed first, using its saved strings so the key matches. An immediate answer is queued;
		/// otherwise the strings are saved and OnTopicChangeList queues the answer later.
		/// Exceptions, such as an empty date list, end the request quietly.
		/// </summary>
		void RequestExpansion(DateTime dtEnd)
		{
			try
			{
				if (m_HistDatesReq != null)
				{
					RtdClient.Instance.KillWatch(OnTopicChangeList,
						new object[] { "INFO", "RAWHISTDATES", m_data.m_Syms[0].Symbol, m_interval.m_sItvl,
							m_interval.m_sComp, m_HistDatesReq.Item1, m_HistDatesReq.Item2,
							(UCInterval.PeriodLimit+1).ToString(),
							m_interval.m_RangeSelection == RangeEnum.ExpandOnClose ? "1":"0"});
					m_HistDatesReq = null;
				}
				DateTime dtStart = DateTime.FromOADate(m_interval.m_dDateList[m_interval.m_dDateList.Count - 1]);
				// MINUTE intervals (any case) send the time to the minute; other intervals send
				// only the date.
				string sFmt = m_interval.m_sItvl.Equals("MINUTE", StringComparison.InvariantCultureIgnoreCase) ?
					"yyyy-M-d H:mm" : "yyyy-M-d";
				string sDtEnd = dtEnd.ToString(sFmt);
				string sDtStart = dtStart.ToString(sFmt);
				object o = RtdClient.Instance.GetValue(OnTopicChangeList, false,
					new object[] { "INFO", "RAWHISTDATES", m_data.m_Syms[0].Symbol,
					m_interval.m_sItvl, m_interval.m_sComp, sDtStart, sDtEnd,
					(UCInterval.PeriodLimit + 1).ToString(),
					m_interval.m_RangeSelection == RangeEnum.ExpandOnClose ? "1":"0"});
				if (o != null && o.ToString() != "Wait")
				{
					// The dates in o wait for the expansion timer, like a history table's.
					EvvorioEvents.WaitingToExpandCurve.Enqueue(new Tuple<TableFwdCurve, string>(this, o.ToString()));
					m_HistDatesReq = null;
				}
				else
					m_HistDatesReq = new Tuple<string, string>(sDtStart, sDtEnd);
			}
			catch (Exception) { }
		}
		/// <summary>
		/// Clears the pending request, since it has now been answered, and queues the dates for
		/// ExpandTable.
		/// </summary>
		void OnTopicChangeList(string topicKey, object topicValue)
		{
			m_HistDatesReq = null;
			EvvorioEvents.WaitingToExpandCurve.Enqueue(new Tuple<TableFwdCurve, string>(this, topicValue.ToString()));
		}
		/// <summary>
		/// Appends rows for dates later than the newest stored one. sNewDates is a comma-separated
		/// list of OA date numbers in invariant culture, and entries that fail to parse are
		/// skipped. Example: with 100 and 101 stored, "101,102,x" adds only 102, one new period.
		/// With nothing new, it returns without touching the sheet, and any exception is swallowed.
		/// </summary>
		internal virtual void ExpandTable(string sNewDates)
		{
			try
			{
				double dt, dtMax;
				string[] dates;
				List<double> dtList = new List<double>();
				int nOldSize;
				int nNewStart;
				int nSym;
				// Taking the larger end works whether the list is stored oldest first or newest
				// first.
				dtMax = NearestMinute(Math.Max(m_interval.m_dDateList[0],
					m_interval.m_dDateList[m_interval.m_dDateList.Count - 1]));
				dates = sNewDates.Split(',');
				foreach (string sDate in dates)
				{
					if (double.TryParse(sDate, NumberStyles.Float, CultureInfo.InvariantCulture, out dt))
					{
						dt = NearestMinute(dt);
						if (dt > dtMax)
							dtList.Add(dt);
					}
				}
				if (dtList.Count == 0)
					return;
				// Formats are read from the sheet before any rows are written, so the new rows
				// copy the existing column formats.
				GetColumnFormats();
				nOldSize = m_interval.m_nPeriods;
				dtList.Sort();
				m_interval.m_dDateList.AddRange(dtList);
				// nNewStart is the old period count, so only the new periods are written, except
				// that WriteDate rewrites every date in forward layouts.
				nNewStart = m_interval.m_nPeriods;
				m_interval.m_nPeriods = m_interval.m_dDateList.Count;
				WriteDate(nNewStart);
				nSym = HSymCnt();
				for (int i = 0, nCol = 0; i < nSym; i++)
				{
					PxSym pxSym = m_data.m_Syms[i];
					WriteFid(pxSym, 0, 1 + nCol, nNewStart);
					nCol += pxSym.FieldCnt();
				}
				// Stat rows are rewritten because their position and their formula range moved
				// with the new rows.
				WriteFormulas();
				if (Resized != null)
					Resized(nOldSize);
			}
			catch (Exception) { }
		}
		/// <summary>
		/// An OA date counts days and a day has 1440 minutes. Example: 0.50023 (noon plus 20
		/// seconds) × 1440 = 720.33, which rounds to 720 and gives 0.5.
		/// </summary>
		internal static double NearestMinute(double dDateTime)
		{
			return Math.Round(dDateTime * 1440.0) / 1440.0;
		}
		/// <summary>
		/// Accepts a number or a DateTime in Value2, rounded to the minute. Anything else,
		/// including an empty cell, gives 0.0.
		/// </summary>
		internal static double GetExcelDateTime(Range cell)
		{
			object date = cell.Value2;
			double? dt = date as double?;
			if (dt != null)
				return NearestMinute(dt.Value);
			DateTime? d = date as DateTime?;
			if (d != null)
				return NearestMinute(d.Value.ToOADate());
			return 0.0;
		}
	}
}
