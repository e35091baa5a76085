/*
 * Lays out a block of Excel cells for a set of symbols and fields: symbol names go across row 0,
 * field names down column 0, and each data cell gets a quote formula built from the symbol and
 * field cells. The table data lives in m_data, which also supplies the field and symbol counts
 * behind every row and column index. UpdateTable writes the anchor, then WriteFids writes the
 * labels, and WriteSyms fills each symbol column through WriteRtd and WriteCnvrt. ReadFromSheet
 * and UpdErrVal reuse the same row arithmetic: data starts at row 1 + m_nDesc, and the conversion
 * rows follow the last field.
 */
namespace VelneDex.Fuel
{
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Xml;

    using UserSettings;
    using Utils;

    class FuelTable : TableObj
    {
        /// <summary>
        /// Returned by TypeName as this table kind's identifier.
        /// </summary>
        internal static string StaticTypeName = "VelneDex.FuelTable";

        internal override string TypeName()
        {
            return StaticTypeName;
        }

        internal FuelTable()
        {
            FuelTableClear();
        }
        /// <summary>
        /// m_data is assigned by reference, so the copy and qOrig share one PxQuoteData. m_nDesc is
        /// copied here because Copy does not carry it.
        /// </summary>
        internal FuelTable(FuelTable qOrig)
        {
            FuelTableClear();
            Copy(qOrig);
            m_data = qOrig.m_data;
            m_nDesc = qOrig.m_nDesc;
        }
        
        internal override void Copy(TableObj obj, Range newrange = null)
        {
            base.Copy(obj, newrange);
            FuelTable table = obj as FuelTable;
            if (table != null)
            {
                m_data = table.m_data;
            }
        }
        
        /// <summary>
        /// Returns null when copying onto range leaves no anchor cell. Callers must handle a null
        /// clone.
        /// </summary>
        internal override TableObj Clone(Range range = null)
        {
            var p = new FuelTable();
            p.Copy(this, range);
            if (p.m_anchor == null)
            {
                p = null;
            }
            return p;
        }
        
        internal FuelTable(Range range, int nDesc=0)
            : base(range)
        {
            FuelTableClear();
            // m_data is left null and must be assigned before TotRows, FidCnt or SymCnt are
            // called.
            m_data = null;
            m_nDesc = nDesc;
            m_nStat = 0;
            Layout = "H";       // symbols across the top, fields down column 0
        }
        
        internal void FuelTableClear()
        {
            m_nStat = -1;
            m_data = new PxQuoteData();
            m_nDesc = 0;
        }
        
        /// <summary>
        /// Adds one header row for symbols and m_nDesc description rows to the data's own row
        /// count.
        /// </summary>
        internal override int TotRows()
        {
            return m_data.TotCnt() + m_nDesc + 1;
        }
        
        internal override int TotCols()
        {
            // The extra column is column 0, which holds the field labels.
            return SymCnt() + 1;
        }
        
        /// <summary>
        /// Overwrites the text of existing m_Syms and m_Fields entries in place. The lists must
        /// already be as long as the sheet's symbol and field counts, because no entries are added.
        /// </summary>
        internal override void ReadFromSheet()
        {
            Range range;
            int nFids = FidCnt();
            int nSyms = SymCnt();
            int nDataRow = 1 + m_nDesc;
            for (int i = 0; i < nSyms; i++)
            {
                range = GetCell(0, 1 + i);
                m_data.m_Syms[i].Symbol = range.Text;
                if (m_nDesc > 0)
                {
                    range = GetCell(1, 1 + i);
                    m_data.m_Syms[i].sDescription = range.Text;
                }
            }
            for (int j = 0; j < nFids; j++)
            {
                range = GetCell(nDataRow + j, 0);
                
                m_data.m_Fields[j].FidName = range.Text;
            }
        }
        
        internal override void UpdErrVal()
        {
            int nFids = FidCnt();
            int nSyms = SymCnt();
            int nDataRow = 1 + m_nDesc;
            for (int i = 0; i < nSyms; i++)
            {
                if (m_nDesc > 0)
                {
                    // Description cells never get conversion settings.
                    SetErrVal(GetCell(1, 1 + i), 0.0, false);
                }
                PxSym sym = m_data.m_Syms[i];
                for (int j = 0; j < nFids; j++)
                {
                    // Only convertible fields receive the symbol's unit multiplier and currency
                    // flag. Every other cell gets 0.0 and false.
                    if (CvrtType(m_data.m_Fields[j]))
                    {
                        SetErrVal(GetCell(nDataRow + j, 1 + i), sym.dUnitMult, sym.CnvrtCur());
                    }
                    else
                    {
                        SetErrVal(GetCell(nDataRow + j, 1 + i), 0.0, false);
                    }
                }
                // Row nFids + nDataRow is the first row after the fields, which holds the Rate
                // cell or the Units cell.
                SetErrVal(GetCell(nFids + nDataRow, 1 + i), 0.0, false);
            }
        }
        
        internal override void LoadXml(XmlNode node)
        {
            // Data is read before base state, the same order StoreXml writes them in.
            XmlNode fTable = node["FuelTable"];
            m_data.LoadXml(fTable);
            base.LoadXml(fTable);
        }
        
        internal override void StoreXml(XmlNode node)
        {
            // Any exception while writing is caught and dropped, so callers never see a failure
            // from this method.
            try
            {
                XmlNode fTable = XmlX.InsTag(node, "FuelTable");
                m_data.StoreXml(fTable);
                base.StoreXml(fTable);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Price fields other than Strike, and every Change field, are scaled by the currency rate
        /// and unit multiplier. All other fields are left as quoted.
        /// </summary>
        internal bool CvrtType(PxField pxFid)
        {
            bool bTyCvrt = false;
            if (pxFid.DataType == "Price" && pxFid.FidName != "Strike")
            {
                bTyCvrt = true;
            }
            else if (pxFid.DataType == "Change")
            {
                bTyCvrt = true;
            }
            return bTyCvrt;
        }
        
        internal int FidCnt()
        {
            return m_data.m_Fields.Count;
        }
        
        internal int SymCnt()
        {
            return m_data.m_Syms.Count;
        }
        
        internal void UpdateTable()
        {
            Range cell = GetCell(0, 0);
            cell.Formula = string.Format(_offlineForm, "Fuel");
            PxStyles.Apply(PxStyleEnum.Anchor, cell, null, null);
            SetComment(cell);
            WriteFids();
            int nSyms = SymCnt();
            for (int i = 0; i < nSyms; i++)
            {
                // Symbol i goes in column i + 1 of row 0, because column 0 is taken by the labels.
                WriteSyms(i, 0, i + 1);
            }
            TableFormat format = new TableFormat(this);
            format.Adjust();
        }
        
        /// <summary>
        /// Label rows: with 3 fields and m_nDesc = 1, the fields sit in rows 2–4, Rate in row 5,
        /// Currency in row 6, and Units in row 7. Without currency conversion, Units moves up to
        /// row 5.
        /// </summary>
        internal void WriteFids()
        {
            Range cell;
            if (m_nDesc > 0)
            {
                cell = GetCell(1, 0);
                cell.Formula = "Description";
                PxStyles.Apply(PxStyleEnum.Title, cell, null, null);
            }
            int nFids = FidCnt();
            for (int i = 0; i < nFids; i++)
            {
                cell = GetCell(i + 1 + m_nDesc, 0);
                cell.Formula = m_data.m_Fields[i].FidName;
                PxStyles.Apply(PxStyleEnum.Title, cell, null, null);
            }
            int col = 0;
            if (m_data.CnvrtCur())
            {
                cell = GetCell(nFids + 1 + m_nDesc, 0);
                cell.Formula = "Rate";
                PxStyles.Apply(PxStyleEnum.Title, cell, null, null);
                cell = GetCell(nFids + 2 + m_nDesc, 0);
                cell.Formula = "Currency";
                PxStyles.Apply(PxStyleEnum.Title, cell, null, null);
                col = 2;
            }
            if (m_data.CnvrtUnit())
            {
                cell = GetCell(nFids + 1 + m_nDesc + col, 0);
                cell.Formula = "Units";
                PxStyles.Apply(PxStyleEnum.Title, cell, null, null);
            }
        }
        
        internal void WriteSyms(int nS, int nRow, int nCol)
        {
            Range cell;
            PxSym pxSym = m_data.m_Syms[nS];
            cell = GetCell(nRow, nCol);
            string sSym = pxSym.Symbol;
            // Excel treats a leading apostrophe as a text marker and hides it, so it is doubled to
            // keep it visible in the symbol.
            if (sSym.StartsWith("'"))
            {
                sSym = "'" + sSym;
            }
            cell.Formula = sSym;
            PxStyles.Apply(PxStyleEnum.SymName, cell, null, null);
            // Field and conversion formulas reference this symbol cell's address rather than a
            // literal symbol.
            string sSymRef = GetAddress(nRow, nCol, UserPrefs.MixedReference, false);
            if (m_nDesc > 0)
            {
                // nRow is incremented here, so the field rows and conversion rows computed below
                // start after the description row.
                cell = GetCell(nRow += 1, nCol);
                cell.Formula = QuoteRtdWrap(sSymRef, QT("Description"), QT("-"), false);
                PxStyles.Apply(PxStyleEnum.SymDesc, cell, null, null);
            }
            int nFids = FidCnt();
            for (int i = 0; i < nFids; i++)
            {
                WriteRtd(pxSym, sSymRef, i, nS, nRow, nCol);
            }
            WriteCnvrt(pxSym, nS, nRow + nFids + 1, nCol);
        }
        
        internal void WriteRtd(PxSym pxSym, string sSymRef, int n, int nS, int nRow, int nCol)
        {
            PxField pxFid = m_data.m_Fields[n];
            // The formula points at the field's label cell in column 0 of the same row, so it
            // reads the field name from the sheet.
            string location = GetAddress(nRow + n + 1, 0, false, UserPrefs.MixedReference);
            string arg = QuoteRtdWrap(sSymRef, location, "0", pxFid.FidName == "Market");
            Range cell = GetCell(nRow + n + 1, nCol);
            if (pxSym.CnvrtCur() && CvrtType(pxFid))
            {
                // Multiplies by this column's Rate cell, which sits just past the last field row.
                // Example: nRow 0 with 3 fields puts field 1 at row 2 and the rate at row 4.
                arg = arg + " * " + GetAddress(nRow + FidCnt() + 1, nCol, false, UserPrefs.MixedReference);
            }
            if (pxSym.dUnitMult > 0 && CvrtType(pxFid))
            {
                // Invariant culture keeps the decimal separator valid in a formula whatever the
                // user's locale.
                arg = arg + " * " +
                    Numeric.SimpleNumber(pxSym.dUnitMult, System.Globalization.CultureInfo.InvariantCulture, 10);
            }
            cell.Formula = arg;
            PxStyles.Apply(PxStyleEnum.Title, cell, null, null);
            // The banding style depends only on the symbol index modulo CellGroupSize, so every
            // cell in a symbol's column shares a band.
            if (nS % UserPrefs.CellGroupSize == DarkRowIx)
            {
                PxStyles.Apply(PxStyleEnum.DatEven, cell, pxFid.DataType, pxSym.Fraction);
            }
            else
            {
                PxStyles.Apply(PxStyleEnum.DatOdd, cell, pxFid.DataType, pxSym.Fraction);
            }
        }
        
        internal void WriteCnvrt(PxSym pxSym, int nS, int nRow, int nCol)
        {
            Range range;
            Range cRange;
            int nOff = 0;
            // nRow is the Rate row, and cRange, one below it, holds the conversion symbol that the
            // rate formula references.
            if (m_data.CnvrtCur())
            {
                range = GetCell(nRow, nCol);
                cRange = GetCell(nRow + 1, nCol);
                if (pxSym.CnvrtCur())
                {
                    cRange.Formula = pxSym.sCnvrtSym;
                    string sCnvRef = GetAddress(nRow + 1, nCol, false, UserPrefs.MixedReference);
                    // The conversion symbol picks the rate source. A nonzero constant factor uses
                    // _currencyForm, text containing "(" is wrapped as a function, and any other
                    // symbol quotes its Last field.
                    if (CurrencyConversion.ConstantFactor(pxSym.sCnvrtSym) != 0.0)
                    {
                        range.Formula = string.Format(_currencyForm, sCnvRef);
                    }
                    else if (pxSym.sCnvrtSym.Contains("("))
                    {
                        range.Formula = QuoteRtdWrapFunc(sCnvRef, "0");
                    }
                    else
                    {
                        range.Formula = QuoteRtdWrap(sCnvRef, QT("Last"),
                            "0", false);
                    }
                }
                // Both cells are styled even when this symbol does not convert, so the band stays
                // continuous across the row.
                if (nS % UserPrefs.CellGroupSize == DarkRowIx)
                {
                    PxStyles.Apply(PxStyleEnum.DatEven, range, null, null);
                }
                else
                {
                    PxStyles.Apply(PxStyleEnum.DatOdd, range, null, null);
                }
                if (nS % UserPrefs.CellGroupSize == DarkRowIx)
                {
                    PxStyles.Apply(PxStyleEnum.DatEven, cRange, null, null);
                }
                else
                {
                    PxStyles.Apply(PxStyleEnum.DatOdd, cRange, null, null);
                }
                // The two currency rows push Units down by two, matching the label offset in
                // WriteFids.
                nOff = 2;
            }
            if (m_data.CnvrtUnit())
            {
                range = GetCell(nRow + nOff, nCol);
                if (pxSym.CnvrtUnit())
                {
                    range.Formula = pxSym.sUnitText;
                }
                if (nS % UserPrefs.CellGroupSize == DarkRowIx)
                {
                    PxStyles.Apply(PxStyleEnum.DatEven, range, null, null);
                    // The return only skips the odd-band style, since nothing follows it.
                    return;
                }
                PxStyles.Apply(PxStyleEnum.DatOdd, range, null, null);
            }
        }
        
        internal override int Remove()
        {
            // The cells are cleared first, then the table is unregistered.
            ClearRng(null);
            AppX.RemTable(this);
            return 0;
        }

        internal PxQuoteData m_data;

        internal int ByType { get; set; }
    }
}
