/*
 * Keeps a quote table on an Excel sheet in step with its in-memory symbol and field lists. Symbols
 * run across row 0 from column 1, an optional description row follows, field names run down column
 * 0, and optional Rate, Currency and Units rows sit below the fields. Rebuild recovers this
 * structure from an existing range: it detects the description row, scans symbols and fields up to
 * the first cell that fails validation, then parses the conversion rows. UpdateTable goes the
 * other way, writing labels and then per-symbol columns of RTD formulas that may be scaled by a
 * rate cell and a unit factor. The offsets 1 + m_nDesc and 1 + m_nDesc + FidCnt() recur in the
 * readers and writers, so a layout change must touch them together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;


namespace VelneDex
{
  internal class TableQuote : TableObj
  {
    /// <summary>
    /// Name returned by TypeName; it differs from the "TableQuote" XML tag that StoreXml writes.
    /// </summary>
    internal static string StaticTypeName = "VelneDex.QuoteTable";

    /// <summary>
    /// Holds the symbols (columns) and fields (rows); the counts taken from it drive TotRows,
    /// TotCols and every cell loop.
    /// </summary>
    internal PxQuoteData m_data;

    internal TableQuote() : base()
    {
      TableQuoteClear();
    }

    /// <summary>
    /// Base state comes through Copy; the description-row flag is copied explicitly because Copy
    /// does not set m_nDesc.
    /// </summary>
    internal TableQuote(TableQuote qOrig) : base()
    {
      TableQuoteClear();
      Copy(qOrig);

      m_data = qOrig.m_data;
      m_nDesc = qOrig.m_nDesc;
    }

    internal override void Copy (TableObj obj, Excel.Range newrange=null)
    {
      base.Copy(obj, newrange);
      TableQuote qCopy = obj as TableQuote;
      if (qCopy != null)
      {
        m_data = qCopy.m_data;
      }
    }
    /// <summary>
    /// If the copy ends up without an anchor, the clone is dropped and null is returned, so callers
    /// must check the result.
    /// </summary>
    internal override TableObj Clone(Excel.Range range=null)
    {
      TableQuote qClone = new TableQuote();
      qClone.Copy(this, range);
      if (qClone.m_anchor == null)
      {
        qClone = null;
      }
      return qClone;
    }
    internal override string TypeName()
    {
      return TableQuote.StaticTypeName;
    }

    /// <summary>
    /// m_nStat becomes 0 rather than the -1 set by TableQuoteClear, and m_data stays null, so it
    /// must be assigned before FidCnt, SymCnt or TotRows run.
    /// </summary>
    internal TableQuote(Excel.Range range, int nDesc=0) : base(range)
    {
      TableQuoteClear();

      m_data = null; // don't copy from base 
      m_nDesc = nDesc;
      m_nStat = 0;
    }
    /// <summary>
    /// Resets to the empty state: status -1, a fresh data object and no description row.
    /// </summary>
    internal void TableQuoteClear()
    {
      m_nStat = -1;
      m_data = new PxQuoteData();
      m_nDesc = 0;
    }
  
    //===============================================================
    internal override int TotRows()
    {
      // One symbol row, plus 0 or 1 description row, plus one row per field; 4 fields with a
      // description row give 6. Conversion rows below the fields are not counted.
      int nRows = m_data.TotCnt() + m_nDesc + 1;
      return nRows;
    }
    internal override int TotCols()
    {
      // Column 0 holds the labels, so 3 symbols need 4 columns.
      int nCols = SymCnt() + 1;
      return nCols;
    }
    //===============================================================
    internal override void ReadFromSheet()
    {
      PxSym pxSym;
      Excel.Range rng;
      int nFids = FidCnt();
      int nSyms = SymCnt();
      // nDesc is 0 or 1 desc rows, not rows of descriptions
      int nDataRow = 1 + m_nDesc;

      // Overwrites the existing PxSym objects in place; the loop counts come from the data, not
      // from the sheet, so the sheet is assumed to still match them.
      for (int i = 0; i < nSyms; i++)
      {
        pxSym = m_data.m_Syms[i];

        rng = GetCell(0, 1 + i);
        pxSym.Symbol = rng.Text;
        Utils.CurrencyConversion.UpdBCN(pxSym);

        if (m_nDesc > 0)
        {
          rng = GetCell(1, 1 + i);
          pxSym.sDescription = rng.Text;

        }
      }

      // Field names are read from column 0 starting at the first data row, below the symbol row
      // and any description row.
      for (int iFid = 0; iFid < nFids; iFid++)
      {
        rng = GetCell(nDataRow + iFid, 0);
        PxField fld = m_data.m_Fields[iFid];
        fld.FidName = rng.Text;
      }
    }
    //===============================================================
    internal void Rebuild(Excel.Range xRng)
    {
      // The layout must be found first because it sets m_nDesc, which every later scan uses as its
      // row offset; FindConv runs last because it needs FidCnt and SymCnt.
      Layout = FindLayout(xRng);
      m_anchor = new EvvorioRange();
      m_anchor.SetName(this, xRng);

      FindSymbols();
      FindFlds();
      FindConv();
    }
    internal string FindLayout(Excel.Range xRng)
    {
      m_nDesc = 1;
      // get__Default uses Excel's 1-based indexes, so (1,2) is the cell right of the corner and
      // (2,1) the cell below it. Either "Description" keeps m_nDesc at 1; with neither, the layout
      // is "H" with no description row.
      if (xRng.get__Default(1, 2).Formula.Equals("Description"))
      {
        return "V";
      }
      else if (xRng.get__Default(2, 1).Formula.Equals("Description"))
      {
        return "H";
      }
      m_nDesc = 0;
      return "H";
    }
    //===============================================================
    internal void FindSymbols()
    {
      string sVal;
      List<PxSym> SymList = new List<PxSym>();
      int nCol = 1;
      bool bMore = true;
      try
      {   
        // Scans right from column 1 and stops at the first column that fails ValidSym, so a gap
        // ends the symbol list.
        while (bMore) 
        {
          sVal = (string)(GetCell(0, nCol).Formula);
          if (ValidSym(sVal, nCol))
          {
            SymList.Add(new PxSym(sVal, null, null, null, null, null, null, null, null, null, 0.0, null));
            nCol++;
          }
          else
          {
            bMore = false;
          }
        }
        // m_Syms is replaced only after a scan without exceptions; otherwise the old list stays
        // and the error is only logged.
        m_data.m_Syms = SymList;
      }
      catch (Exception e)
      {
        Logging.Log(String.Format("Error:   TableQuote.FindSyms exception > {0}", e.ToString()), Logging.Level.Information);
      }
    }
    //===============================================================
    internal bool ValidSym(string sSym, int c)
    {
      // A column counts as a symbol when its header is non-empty, is not a field name, has no
      // IFERROR(RTD( formula itself, and the first data cell below it (row 1 + m_nDesc) does
      // contain one. A plain text header over such a formula passes; an empty header fails.
      if (sSym == "")
      {
        return false;
      }
      else if (ValidFld(sSym))
      {
        return false;
      }
      
      string sDescr = (string)(GetCell(1 + m_nDesc, c).Formula);
      int n = sSym.IndexOf("IFERROR(RTD(");
      int m = sDescr.IndexOf("IFERROR(RTD(");
      if (n > -1 || m == -1)
      {
        return false;
      }
      else
      {
        return true;
      }
    }
    //===============================================================
    internal void FindFlds()
    {
      string sVal = "";
      bool bMore = true;
      int nRow = 1 + m_nDesc;
      List<PxField> FldList = new List<PxField>();
      try
      {
        // Scans down column 0 from the first data row until a cell is not a valid quote field
        // name.
        while (bMore) 
        {
          sVal = (string)(GetCell(nRow, 0).Formula);
          if (ValidFld(sVal))
          {
            FldList.Add(FldFromString(sVal));
            nRow++;
          }
          else
          {
            bMore = false;
          }
        }
        // As with symbols, the field list is replaced only after a scan without exceptions.
        m_data.m_Fields = FldList;
      }
      catch (Exception e)
      {
        Logging.Log(String.Format("Error:   TableQuote.FindFlds exception > {0}", e.ToString()), Logging.Level.Information);
      }
    }
    //===============================================================
    public PxField FldFromString(string strName)
    {
      // The data type from the field info store wins when it knows the name; otherwise the value
      // PxField set stays.
      PxField pField = new PxField(strName);
      string dType = Utils.FidInfoStore.Instance.GetTypeString(pField.FidName);
      if (dType != null)
      {
        pField.DataType = dType;
      }
      return pField;
    }
    internal bool ValidFld(string sFld)
    {
      return AppX.ValidQFld(sFld);
    }
    //===============================================================
    internal void FindConv()
    {
      PxSym pxSym;
      // Labels are checked in the order Rate, Currency, Units, starting right after the last field
      // row; each is optional and nRow only moves past a label that matched. With one description
      // row and 3 fields, nRow starts at 5, so Rate is row 5, Currency row 6 and Units row 7.
      int nRow = 1 + m_nDesc + FidCnt();

      string sType = (string)(GetCell(nRow, 0).Formula);
      if (sType == "Rate")
      {
        sType = (string)(GetCell(++nRow, 0).Formula);
      }
      if (sType == "Currency")
      {
        // Each symbol's currency text is in its own column of the Currency row; empty cells are
        // skipped.
        for (int i = 0; i < SymCnt(); i++)
        {
          sType = (string)(GetCell(nRow, 1 + i).Formula);
          if (sType != "")
          {
            pxSym = m_data.m_Syms[i];
            Utils.CurrencyConversion.ParseCurrStr(sType, pxSym);
          }
        }
        // The Units label is looked for on the row right after Currency.
        sType = (string)(GetCell(++nRow, 0).Formula);
      }
      if (sType == "Units")
      {
        for (int i = 0; i < SymCnt(); i++)
        {
          sType = (string)(GetCell(nRow, 1 + i).Formula);
          if (sType != "")
          {
            pxSym = m_data.m_Syms[i];
            // Units are cleared before parsing, so text without "->" leaves no units rather than
            // stale ones.
            pxSym.SetUnits(0.0, "", "");
            ParseUnitStr(sType, pxSym);
          }
        }
      }
    }

    internal void ParseUnitStr(string sVal, PxSym pxSym)
    {
      // Should be e.g. "K->M"
      string[] sKeys = {"->"};
      // "K->M" splits into base "K" and target "M"; an input with no "->" yields one part and
      // leaves the symbol without units.
      List<string> sParts = new List<string>(sVal.Split(sKeys, StringSplitOptions.RemoveEmptyEntries));
      if (sParts.Count < 2)
        return;
      // Extra parts are ignored: "K->M->G" gives base K and target M, while "->M" gives a single
      // part and returns early.
      string sBaseU = sParts[0];
      string sTargU = sParts[1];

      // The multiplier passed is 0.0; WriteRtd appends a unit factor only when dUnitMult is
      // positive.
      pxSym.SetUnits(0.0, sBaseU, sTargU);
    }
    //===============================================================
    internal override void UpdErrVal()
    {
      Excel.Range rng;
      PxSym pxSym;
      // Nothing is done when the anchor cell is null. Price (except Strike) and Change cells get
      // the symbol's unit multiplier and currency flag; description and other field cells get a
      // zero factor and no flag.
      if (GetCell(0, 0) != null)
      {
        int nFids = FidCnt();
        int nSyms = SymCnt();
        int nDataRow = 1 + m_nDesc; // m_nDesc 0 or 1
        for (int i = 0; i < nSyms; i++)
        {
          if (m_nDesc > 0)
          {
            rng = GetCell(1, i + 1);
            SetErrVal(rng, 0.0, false);
          }
          pxSym = m_data.m_Syms[i];
          for (int iFid = 0; iFid < nFids; iFid++)
          {
            if (CvrtType(m_data.m_Fields[iFid]))
            {
              rng = GetCell(iFid + nDataRow, i + 1);
              SetErrVal(rng, pxSym.dUnitMult, pxSym.CnvrtCur());
            }
            else
            {
              rng = GetCell(iFid + nDataRow, i + 1);
              SetErrVal(rng, 0.0, false);
            }
          }
          // The first row below the fields, where the rate cell sits, also gets a zero factor.
          rng = GetCell(nFids + nDataRow, i + 1);
          SetErrVal(rng, 0.0, false);
        }

      }
    }
    //===============================================================
    internal override void LoadXml(XmlNode node)
    {
      // Either tag name is accepted, while StoreXml writes "TableQuote"; the data loads before the
      // base state from the same node.
      XmlNode qTable = node["QuoteTable"];
      if (qTable == null)
      {
        qTable = node["TableQuote"];
      }

      m_data.LoadXml(qTable);

      base.LoadXml(qTable);
    }
    internal override void StoreXml(XmlNode node)
    {
      try
      {
        // Exceptions while storing are caught and ignored, so a failure gives no sign to the
        // caller.
        XmlNode qTable = node.InsTag("TableQuote");

        m_data.StoreXml(qTable);
        base.StoreXml(qTable);
      }
      catch (Exception)
      {
      }
    }
    //===============================================================
    internal bool CvrtType(PxField pxFid)
    {
      bool bTyCvrt = false;
      // Only fields typed Price (other than Strike) or Change get currency and unit scaling; every
      // other type keeps the raw RTD value.
      if ((pxFid.DataType == "Price") && (pxFid.FidName != "Strike"))
      {
        bTyCvrt = true;
      }
      else if (pxFid.DataType == "Change")
      {
        bTyCvrt = true;
      }
      return bTyCvrt;
    }
    //===============================================================
    internal int FidCnt()
    {
      return m_data.m_Fields.Count;
    }
    internal int SymCnt()
    {
      return m_data.m_Syms.Count;
    }
    //===============================================================
    internal void UpdateTable(bool bNew)
    {
      Excel.Range rng;
      rng = GetCell(0,0);

      // The anchor cell gets the offline formula with "Quotes" as its argument; labels and symbol
      // columns are all written before the format adjustment runs.
      rng.Formula = String.Format(_offlineForm, "Quotes");

      UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.Anchor, rng, null, null);
      SetComment(rng);

      WriteFids();

      int nSyms = SymCnt();

      for (int i = 0; i < nSyms; i++)
      {
        // Symbol i fills column i + 1, starting at row 0.
        WriteSyms(i, 0, i+1);
      }

      UserSettings.TableFormat dStyle = new UserSettings.TableFormat(this);
      dStyle.Adjust();
    }
    //===============================================================
    internal void WriteFids()
    {
      Excel.Range rng;

      if (m_nDesc > 0)
      {
        rng = GetCell(1,0);
        rng.Formula = "Description";
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.Title, rng, null, null);
      }
      int nFids = FidCnt();
      for (int i = 0; i < nFids; i++)
      {
        // Field names start below the symbol row and any description row, as FindFlds reads them.
        rng = GetCell(i + 1 + m_nDesc, 0);
        rng.Formula = m_data.m_Fields[i].FidName;
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.Title, rng, null, null);
      }

      int n = 0;
      // Rate and Currency labels appear when the data reports currency conversion, and the Units
      // label then moves down by 2. With 3 fields and a description row, this gives Rate at row 5,
      // Currency at 6 and Units at 7, which are the rows FindConv reads back.
      if (m_data.CnvrtCur())
      {
        rng = GetCell(nFids + 1 + m_nDesc, 0);
        rng.Formula = "Rate";
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.Title, rng, null, null);
        rng = GetCell(nFids + 2 + m_nDesc, 0);
        rng.Formula = "Currency";
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.Title, rng, null, null);
        n = 2;
      }
      if (m_data.CnvrtUnit())
      {
        rng = GetCell(nFids + 1 + m_nDesc + n, 0);
        rng.Formula = "Units";
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.Title, rng, null, null);
      }

    }
    //===============================================================
    internal void WriteSyms(int nS, int nRow, int nCol)
    {
      PxSym pxSym = m_data.m_Syms[nS];
      Excel.Range rng = GetCell(nRow, nCol);

      string sSym = pxSym.Symbol;
      // If the symbol begins with a ' the formula would be 
      // interpreted as-is and the leading ' would be
      // translated into the prefix mark. We want the 
      // symbol as-is. So two '.

      if (sSym.StartsWith("'"))
        sSym = "'" + sSym;

      rng.Formula = sSym;
      UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.SymName, rng, null, null);

      // Description and field formulas refer to the symbol through this cell address rather than
      // its text.
      string sSymRef = GetAddress(nRow, nCol, UserSettings.UserPrefs.MixedReference);
      if (m_nDesc > 0)
      {
        // nRow advances here, so field and conversion rows are counted from the description row
        // when there is one.
        rng = GetCell(++nRow, nCol);
        rng.Formula = QuoteRtdWrap(sSymRef, QT("Description"), QT("-"), false);
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.SymDesc, rng, null, null);

      }

      int nFids = FidCnt();
      for (int i = 0; i < nFids; i++)
      {
        WriteRtd(pxSym, sSymRef, i, nS, nRow, nCol);
      }

      // Conversion rows start right after the field rows: with nRow 0, one desc row and 3 fields,
      // the rate cell is row 5 and the currency text row 6.
      WriteCnvrt(pxSym, nS, nRow + nFids + 1, nCol);
    }
    //===============================================================
    internal void WriteRtd(PxSym pxSym, string sSymRef, int n, int nS, int nRow, int nCol)
    {
      Excel.Range rng;
      PxField pxFid = m_data.m_Fields[n];
      // The field is referenced by the address of its label cell in column 0; for a "Market"
      // field, true is passed as QuoteRtdWrap's last argument.
      string sFldRef = GetAddress(nRow + n + 1, 0, false, UserSettings.UserPrefs.MixedReference);
      string sVal = QuoteRtdWrap(sSymRef, sFldRef, "0", (pxFid.FidName == "Market"));

      rng = GetCell(nRow + n + 1, nCol);

      // Multiply with the exchange rate result to convert price to target currency
      if((pxSym.CnvrtCur()) && (CvrtType(pxFid)))
      {
        // The rate cell is one row below the last field, at nRow + FidCnt() + 1, which is the cell
        // WriteCnvrt fills.
        sVal = sVal + " * " + GetAddress(nRow + FidCnt() + 1, nCol, false, UserSettings.UserPrefs.MixedReference);
      }

      if ((pxSym.dUnitMult > 0) && (CvrtType(pxFid)))
      {
        // The invariant culture keeps a dot as the decimal separator in the formula text, whatever
        // the user's locale.
        sVal = sVal + " * " + Utils.Numeric.SimpleNumber(pxSym.dUnitMult, CultureInfo.InvariantCulture, 10);
      }

      rng.Formula = sVal;
      UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.Title, rng, null, null);

      // The banded style overrides the title style just applied: with a group size of 3 and
      // DarkRowIx 0, symbols 0, 3 and 6 get DatEven.
      if (nS%UserSettings.UserPrefs.CellGroupSize == DarkRowIx)
      {
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatEven, rng, pxFid.DataType, pxSym.Fraction);
      }
      else
      {
        UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatOdd, rng, pxFid.DataType, pxSym.Fraction);
      }
    }
    //===============================================================
    internal void WriteCnvrt(PxSym pxSym, int nS, int nRow, int nCol)
    {
      Excel.Range rng;
      Excel.Range cRng;
      
      int nOff = 0;
      if (m_data.CnvrtCur())
      {
        // Both the rate and currency cells are styled for every symbol, so banding stays unbroken;
        // formulas go only into columns whose symbol converts currency.
        rng = GetCell(nRow, nCol);
        cRng = GetCell(nRow + 1, nCol);

        // Add the conversion symbol text to a cell
        if (pxSym.CnvrtCur())
        {
          cRng.Formula = pxSym.sCnvrtSym;
          string sCnvRef = GetAddress(nRow + 1, nCol, false, UserSettings.UserPrefs.MixedReference);
          // Convert the symbol text into a formula and insert it into another cell
          if(Utils.CurrencyConversion.ConstantFactor(pxSym.sCnvrtSym) != 0)
          {
            rng.Formula = String.Format(_currencyForm, sCnvRef);
          }
          else if(pxSym.sCnvrtSym.Contains("("))
          {
            rng.Formula = QuoteRtdWrapFunc(sCnvRef, "0");
          }
          else
          {
            rng.Formula = QuoteRtdWrap(sCnvRef, QT("Last"), "0", false);
          }
        }

        if(nS % UserSettings.UserPrefs.CellGroupSize == DarkRowIx)
        {
          UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatEven, rng, null, null);
        }
        else
        {
          UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatOdd, rng, null, null);
        }

        if(nS % UserSettings.UserPrefs.CellGroupSize == DarkRowIx)
        {
          UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatEven, cRng, null, null);
        }
        else
        {
          UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatOdd, cRng, null, null);
        }
        nOff = 2;
      }
    
      if (m_data.CnvrtUnit())
      {
        // The Units cell is at nRow + 2 when currency rows exist and at nRow otherwise; it holds
        // the symbol's unit text.
        rng = GetCell(nRow + nOff, nCol);

        if (pxSym.CnvrtUnit())
        {
          rng.Formula = pxSym.sUnitText;
        }

        if (nS % UserSettings.UserPrefs.CellGroupSize == DarkRowIx)
        {
          UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatEven, rng, null, null);
        }
        else
        {
          UserSettings.PxStyles.Apply(UserSettings.PxStyleEnum.DatOdd, rng, null, null);
        }
      }
    }
    //===============================================================
    internal override int Remove()
    {
      // The cells are cleared before the table is removed through AppX.RemTable; the result is
      // always 0.
      ClearRng();
      AppX.RemTable(this);
      return 0;
    }
  }
}
