using System;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;


namespace VelneDex
    {
    /// <summary>
    /// One data field of a symbol: either a plain field name, or a field wrapped in a function
    /// built as sBegFun + field + sEndFun.
    /// </summary>
    internal class PxField
        {
        internal string FidName, sBegFun, sEndFun;       // Strings added to field position: FidName or sBegFun+fid+sEndFun, or blank for a dummy symbol
        internal string DataType;                        // C#-like DataType string, or empty-string or null for default
        /// <summary>
        /// The member order must match the field type ids, since values are mapped by position.
        /// </summary>
        internal enum FieldTypes                         // FID (field data ptr) order expected from EvvorioAPI and PxQuote.BlobToValues
            {
            None,                                      // EvvorioFieldId.evvorioFldUnknown
            Int,                                         // EvvorioFieldId.evvorioFldInteger
            Int64,                                       // EvvorioFieldId.evvorioFldWideInteger
            Double,                                      // EvvorioFieldId.evvorioFldFloat 
            Price,                                       // EvvorioFieldId.evvorioFldPrice
            Date,                                        // EvvorioFieldId.evvorioFldDate
            Time,                                        // EvvorioFieldId.evvorioFldTime
            DateTime,                                    // EvvorioFieldId.evvorioFldDateTime
            Text,                                        // EvvorioFieldId.evvorioFldText
            Change,                                      // EvvorioFieldId.evvorioFldChange
            PctChange                                    // EvvorioFieldId.evvorioFldChangePct
            };

        #region Constructor

        internal PxField(string fidName="", string BegFun="", string EndFun="", string dataType=null)
            {
            FidName = fidName; sBegFun = BegFun; sEndFun = EndFun; DataType = dataType;
            }   // End of constructor

        #endregion

        #region Methods

        internal bool IsFid() { return FidName.Length > 0; }
        internal bool IsFun() { return sBegFun.Length > 0; }
        /// <summary>
        /// True when sBegFun wraps something other than a simple LAG of a price field, so no plain
        /// field name can be recovered.
        /// </summary>
        internal bool IsFunNotLag() { return (FidWithoutLag == ""); }
        internal string FidWithoutLag
            {
            get
                {
                if (sBegFun == "") return FidName;
                // Matches only a single LAG wrapper around a known price field, e.g. "LAG(Close("
                // gives "Close"; nested or other functions give "".
                Match match = Regex.Match(sBegFun, @"^LAG\((Open|High|Low|Close|Volume|OpenInt)\($", RegexOptions.IgnoreCase);
                return (match.Success) ? match.Groups[1].Value : "";
                }
            }

        // Get/set lag.   Get handles only simple lags, not nested or compound lags.  Set does so.
        // Get returns zero if lag doesn't exist, or has format other than simple LAG(FID, n).  
        internal int Lag
            {
            get
                {
                if (!sBegFun.StartsWith("LAG(", StringComparison.InvariantCultureIgnoreCase)) return 0;

                // Reads the trailing lag count, e.g. ")" + ",-3)" ending gives -3; any other
                // ending gives 0.
                Match match = Regex.Match(sEndFun, @",\s*(-?[0-9]+)\)$");
                return match.Success ? int.Parse(match.Groups[1].Value) : 0;
                }

            // Set lag.  Embed field in LAG function.
            set
                {
                // Zero means no lag, so the field is left unwrapped.
                if (value == 0) return;

                // A plain field is first turned into a function call so the LAG wrapper has
                // something to enclose, e.g. "Close" becomes "Close(" and ")".
                if (sBegFun == "")
                    { sBegFun = FidName + "("; sEndFun = ")"; FidName = ""; }

                // Add Lag(...,-n) to Begin/End func strings
                sBegFun = "LAG(" + sBegFun; sEndFun = sEndFun + "," + value.ToString() + ")";
                }
            }

        internal bool ParseFun(string sT)       // Expecting sT to be of form: FldName<fun>sBeg&FldName&sEnd<fun>.  
            {                                   // Returns true, and loads fields, or false if failed.   The "&FldName&" need not be tested for FldName.
            // Without two '&' markers, with room for the text around them, it returns false.
            int nBeg = sT.IndexOf("&");
            int nEnd = sT.IndexOf("&", nBeg + 1);
            if (nBeg < 3 || nEnd < 0 || nEnd > sT.Length - 3)
                return false;
            // Skips two leading characters and drops the one just before the first '&'.
            sBegFun = sT.Substring(2, nBeg - 3);
            sEndFun = sT.Substring(nEnd + 2, sT.Length - nEnd - 3);
            return true;
            }   // End of function ParseFun

        internal void LoadXml(XmlNode node)                                      // Load this object from XmlNode, loaded from file DataQueryProfs.prf
            {
            FidName = node.Attributes["Name"].Value;
            // Optional attributes: a missing one throws at .Value and stops reading the rest,
            // keeping earlier values.
            try
                {
                sBegFun = node.Attributes["BegFun"].Value;
                sEndFun = node.Attributes["EndFun"].Value;
                DataType = node.Attributes["DataType"].Value;
                }
            catch (NullReferenceException) { }
            }   // End of routine LoadXml

        internal void StoreXml(XmlNode node)                                     // Store this object into XmlNode of type PxSym, to be stored in DataQueryProfs.prf
            {                                                                    //  Create child element of type PXField with standard FldName
            XmlElement child = XmlX.InsTag(node, "PxField");
            child.SetAttribute("Name", FidName);
            child.SetAttribute("BegFun", sBegFun);
            child.SetAttribute("EndFun", sEndFun);
            child.SetAttribute("DataType", DataType);
            }   // End of standard function StoreXml
        #endregion

        }   // End of class PxField
    }   // End of namespace VelneDex
