using System.Collections.Generic;
using System.Linq;
using System.Xml;
using VelneDex.Utils;

namespace VelneDex
    {
    /// <summary>
    /// A symbol row with optional currency and unit conversion and its list of data fields.
    /// </summary>
    public class PxSym
        {
        internal string Symbol;
        internal string sDescription;
        internal string sCnvrtSym;       // SymbolCountryToken of Currency for conversions
        internal string sCnvrtText;      // Conversion from country to country
        internal double dUnitMult;       // Unit multiplier for conversion from one unit of measure to another
        internal string sUnitText;       // Conversion from one unit of measure to another
        internal string CurrencySrc;     // Source Currency, i.e. 2 character ISO currency code
        internal string CurrencyDst;     // Destination Currency, i.e. 2 character ISO currency code
        internal string UnitsSrc;        // Source Units, i.e. 2 character ISO units code
        internal string UnitsDst;        // Destination Units, i.e. 2 character ISO units code
        internal string Fraction;        // Fraction, for LAS dataset
        internal string UserLabel;       // Label, for LAS dataset

        internal List<PxField> m_Fields = new List<PxField>();      // List of data fields applicable to this symbol

        #region Constructor

        internal PxSym(string symbol, string fraction=null, string userLabel=null, string currencySrc = null, string currencyDst = null, 
                string unitsSrc = null, string unitsDst = null, string description = null, string cnvrtSym = null, string cnvrtText = null,
                double unitMult = 0, string unitText = null)
            {
            // An empty symbol leaves every member at its default, including a null Symbol.
            if (symbol == null || symbol == "") return;
            Symbol = symbol; Fraction = fraction; UserLabel = userLabel;
            CurrencySrc = currencySrc; CurrencyDst = currencyDst;
            UnitsSrc = unitsSrc; UnitsDst = unitsDst;
            sDescription = description;
            sCnvrtSym = cnvrtSym;
            dUnitMult = unitMult;
            sUnitText = unitText;
            sCnvrtText = cnvrtText;
            }   // End of constructor

        #endregion

        #region Methods
        internal int FieldCnt() { return m_Fields.Count; }
        internal int TotCnt()
            {                                           // Return total count of GalvavikModel row, including Symbol plus fields
            // A currency conversion adds one row beyond the fields.
            int extra = CnvrtCur() ? 1 : 0;             // Row acount including one extra row for currency conversion
            return m_Fields.Count + extra;
            }
        internal bool CnvrtCur() { return !string.IsNullOrEmpty(sCnvrtSym); }
        internal bool CnvrtUnit() { return !string.IsNullOrEmpty(sUnitText); }
        internal void SetCurrency(string sSrc = "", string sDst = "")       // Load currency conversion data into sDescr and sCnvrtSym
            {
            // Both codes are needed; otherwise all currency data is cleared to empty strings
            // rather than null.
            if (sSrc != null && sDst != null && sSrc.Length > 0 && sDst.Length > 0)
                {
                // Derived text, e.g. "US" and "GB" give sCnvrtText "US->GB".
                sCnvrtSym = CurrencyConversion.Symbol(sSrc, sDst);
                CurrencySrc = sSrc; CurrencyDst = sDst;
                sCnvrtText = sSrc + "->" + sDst;
                }
            else
                { sCnvrtSym = ""; CurrencySrc = ""; CurrencyDst = ""; sCnvrtText = ""; }
            }   // End of SetCurrency

        internal void SetUnits(double dFactor = 0, string sSrc = "", string sDst = "")      // Define units for unit conversion
            {
            dUnitMult = dFactor;
            // Throws if either code is null, unlike SetCurrency.
            if (sSrc.Length > 0 && sDst.Length > 0)
                {
                sUnitText = sSrc + "->" + sDst;
                UnitsSrc = sSrc; UnitsDst = sDst;
                }
            else { sUnitText = ""; UnitsSrc = ""; UnitsDst = ""; }
            }

        internal PxSym Clone()          // Clone this object
            {
            // The field list is not passed, so the copy starts with no fields.
            return new PxSym(Symbol, Fraction, UserLabel, CurrencySrc, CurrencyDst, UnitsSrc, UnitsDst, 
                sDescription, sCnvrtSym, sCnvrtText, dUnitMult, sUnitText);
            }   // End of standard function Clone


        internal void LoadXml(XmlNode node)                                     // Load this object from XmlNode, loaded from file DataQueryProfs.prf
            {
            XmlElement child = (XmlElement)node;
            XmlX.GetAttr(child, "Name", ref Symbol);
            XmlX.GetAttr(child, "Description", ref sDescription);
            XmlX.GetAttr(child, "Fraction", ref Fraction);
            XmlX.GetAttr(child, "Label", ref UserLabel);
            XmlX.GetAttr(child, "CurSrc", ref CurrencySrc);
            XmlX.GetAttr(child, "CurDst", ref CurrencyDst);
            // Rebuilds the conversion symbol and text from the source and destination codes; the
            // stored CurSym attribute is not read back.
            SetCurrency(CurrencySrc, CurrencyDst);
            XmlX.GetAttr(child, "UnitSrc", ref UnitsSrc);
            XmlX.GetAttr(child, "UnitDst", ref UnitsDst);
            XmlX.GetAttr(child, "UnitText", ref sUnitText);
            XmlX.GetAttr(child, "UnitMult", ref dUnitMult);
            // Fields are appended, so loading twice into one object doubles the list.
            foreach (XmlNode FdNode in node.SelectNodes("PxField"))            // Load any PxField objects for this PxSym
                {
                PxField fld = new PxField("", "", "");
                fld.LoadXml(FdNode);
                m_Fields.Add(fld);
                }   // End of foreach PxField child
            }   // End of standard function LoadXml

        internal void StoreXml(XmlNode node)                                     // Store this object into XmlNode of type PxSym, to be stored in DataQueryProfs.prf
            {                                                                    //  Create child element of type PXSym with attributes
            XmlElement child = XmlX.InsTag(node, "PxSym");
            XmlX.SetAttr(child, "Name", Symbol);
            XmlX.SetAttr(child, "Description", sDescription);
            XmlX.SetAttr(child, "Fraction", Fraction);
            XmlX.SetAttr(child, "Label", UserLabel);
            XmlX.SetAttr(child, "CurSrc", CurrencySrc);
            XmlX.SetAttr(child, "CurDst", CurrencyDst);
            XmlX.SetAttr(child, "CurSym", sCnvrtSym);
            XmlX.SetAttr(child, "UnitSrc", UnitsSrc);
            XmlX.SetAttr(child, "UnitDst", UnitsDst);
            XmlX.SetAttr(child, "UnitText", sUnitText);
            XmlX.SetAttr(child, "UnitMult", dUnitMult);

            foreach (PxField fld in m_Fields) fld.StoreXml(child);              // Call child objects' StoreXml routines to save row order, source, conversion

            }   // End of standard function StoreXml
        #endregion
        }   // End of class PxSym
    }   // End of namespace VelneDex
