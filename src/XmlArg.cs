/*
 * Models the typed arguments of functions described in XML and turns a function plus caller values
 * into a quoted Excel call string. XmlArgEnum holds an ordered choice list that FunArgIntEnum uses
 * to map names to indices. Each FunArg subclass supplies a default text and a Validate that clamps
 * or substitutes values. XmlFunction keeps the arguments in call order, and RtdSymbolGet fills
 * them from a symbol, caller values, a band index and defaults. EscapeCellRefs rewrites bare cell
 * references as "&ref&" so that, inside the quoted call, Excel splices in the cell's value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;
// Funcs are loaded from Xml which was originally Tcl, see FuncsXml.cs

namespace VelneDex
{
    //	<enum name="MktDepth" type="Int" >
    //	<elt>Level1</elt>
    //	<elt>Level2</elt>
    //</enum>
    class XmlArgEnum
	{
		internal string m_strName;
		internal string m_strType;
        /// <summary>
        /// Choices are kept in declaration order; a choice's position is the integer value that
        /// FunArgIntEnum stores and validates against.
        /// </summary>
        internal List<String> m_listChoices;
        internal XmlArgEnum(string Name, string Type="Int")
		{
			m_strName = Name;
			m_strType = Type;
			m_listChoices = new List<string>();
		}
		internal void Add(string Choice)
		{
			m_listChoices.Add(Choice);
		}
		internal string [] GetChoicesStrArray()
		{
			// Returns a new array, so changes to it do not touch the choice list.
			string[] strs = new string[m_listChoices.Count];
			int i = 0;
			foreach(string s in m_listChoices)
			{
				strs[i] = s;
                i++;
            }
			return strs;
		}
        internal string GetChoicesAsCsv(bool addSpace = true)
        {
            // Joins choices with ", " or "," and adds no trailing separator, e.g. Level1 and
            // Level2 give "Level1, Level2" when addSpace is true.
            string csv = "";
            try
            {
                bool isFirst = true;
                foreach(string e in m_listChoices)
                {
                    if (isFirst)
                        isFirst = false;
                    else if (addSpace)
                        csv += ", ";
                    else
                        csv += ",";
                    csv += e;
                }
            }
            catch (Exception ){csv += " *** FAILED ***"; }
            return csv;
        }
        /// <summary>
        /// Given an enumerate name, determine its ordered position in the m_listChoices list
        /// </summary>
        /// <param name="choiceName"></param>
        /// <returns>The index</returns>
        internal int GetIndex(string choiceName)
        {
            // Uses an exact, case-sensitive match and returns the first position found, or -1 for
            // null or an unknown name.
            if (null == choiceName)
                return -1;
            int N = m_listChoices.Count;
            for(int i=0;i< N;i++)
            {
                if (choiceName == m_listChoices[i])
                   return i;
            }
            return -1;
        }
        internal void Print(StreamWriter fp, uint fmt = 0)
        {
            try {
                string ostr = "ENUM: " + m_strName + "<" + m_strType + ">[";
                bool isFirst = true;
                foreach (string e in m_listChoices) {
                    if (isFirst) {
                        isFirst = false;
                    } else {
                        ostr += ",";
                    }
                    // Once the line passes 80 characters it is flushed, and the next choice starts
                    // on an indented continuation line, so the comma stays at the end of the
                    // previous line.
                    if (ostr.Length > 80) {
                        fp.WriteLine(ostr);
                        ostr = "               ";
                    }
                    ostr += (" " + e);
                }
                ostr += " ]";
                fp.WriteLine(ostr);
            } catch (Exception ) {}
        }
    }
	class FunArg
	{
		public enum ArgType
		{
			None,
			Int,
			IntEnum,
			Real,
			Bool,
			Str,
		}
		internal ArgType m_argType;
		internal string m_strName;
		internal uint m_uiFlags;
		internal FunArg(ArgType argType, string Name,uint flags=0)
		{
			m_argType = argType;
			m_strName = Name;
            m_uiFlags = flags;
		}
		internal virtual void Print(StreamWriter fp, uint fmt=0)
        {
            try {
                fp.WriteLine("         {0,-20} {1,-10} x{2,-4:X}", m_strName,m_argType.ToString(),m_uiFlags);
            } catch (Exception ) { }
		}

        /// <summary>
        /// These are the flag bits checked by IsHidden: an argument is hidden when either bit is
        /// set in m_uiFlags, e.g. flags 1, 64 or 65 are hidden and 2 is not.
        /// </summary>
        static int eATTR_PARAM_HIDDEN = 1;
        static int eATTR_PARAM_NOTEXCEL = 64;
        internal bool IsHidden() {
            return ((0 != (m_uiFlags & eATTR_PARAM_HIDDEN)) || (0 != (m_uiFlags & eATTR_PARAM_NOTEXCEL)));
        }

		// Flesh out these values in derived classes, base just asks m_argtype
		// These convert all the way to strings, but validate allows keeping the int/double types.
		internal virtual string DefaultString()
		{
			return "";
		}
		/// <summary>
		/// The base Validate passes the value through unchanged, and subclasses override it to
		/// clamp or substitute. hasRef means the text holds escaped cell references whose value
		/// only Excel knows, so that text is returned untouched.
		/// </summary>
		internal virtual string Validate(string value, bool hasRef, bool nullOnInvalid=false)
		{
			return value;
		}

        /// <summary>
        /// Convert an Excel value to user (.net application view of it)
        /// e.g. just need to show decimals correctly for doubles. Strings are direct
        /// </summary>
        /// <param name="value">value to transform</param>
        /// <returns>transformed value</returns>
        internal virtual string ToUserFormat(string value)
        {
            return value;
        }

        /// <summary>
        /// Convert user value back to Excel
        /// </summary>
        /// <param name="value">edited value as string from user view</param>
        /// <returns>transformed value for Excel</returns>
        internal virtual string FromUserFormat(string value)
        {
            return value;
        }

	}
	class FunArgInt : FunArg
	{
		internal int m_dfltVal;
		internal int m_minVal;
		internal int m_maxVal;
		internal FunArgInt(string Name, int dfltVal, int minVal, int maxVal, uint flags=0)
			: base(FunArg.ArgType.Int, Name, flags)
		{
			m_dfltVal = dfltVal;
			m_minVal = minVal;
			m_maxVal = maxVal;
		}
		internal FunArgInt(string Name, string dfltVal, string minVal, string maxVal,string flags="0")
			: base(FunArg.ArgType.Int, Name,Convert.ToUInt32(flags))
		{
			// Empty text makes the default 0 and widens the range to the full int span;
			// non-numeric text makes Convert throw, as does non-numeric flags text.
			m_dfltVal = String.IsNullOrEmpty(dfltVal) ? 0 : Convert.ToInt32(dfltVal);
			m_minVal = String.IsNullOrEmpty(minVal) ? int.MinValue : Convert.ToInt32(minVal);
			m_maxVal = String.IsNullOrEmpty(maxVal) ? int.MaxValue : Convert.ToInt32(maxVal);
								
		}
		internal override void Print(StreamWriter fp, uint fmt=0)
        {
            try {
			    fp.WriteLine("         {0,-20} {1,-10} x{2,-4:X}   {3,-15:D} {4,10:D} - {5,-10:D}", 
			        m_strName,m_argType.ToString(),m_uiFlags,
				    m_dfltVal, m_minVal, m_maxVal);
            } catch (Exception ) { }
		}
		internal override string DefaultString()
		{
			return m_dfltVal.ToString();
		}
		internal override string Validate(string value, bool hasRef, bool nullOnInvalid=false)
		{
			if(hasRef) return value;	// Already validated
			
			try
			{
				// Out-of-range values are clamped to the nearest bound, e.g. min 1 and max 10 turn
				// "25" into "10", and unparsable text such as "abc" gives the default. With
				// nullOnInvalid, each of these cases returns null instead.
				int iVal = int.Parse(value);
				if (iVal < m_minVal)
				{
					if (nullOnInvalid)
						return null;
					return m_minVal.ToString();
				}
				if (iVal > m_maxVal)
				{
					if (nullOnInvalid)
						return null;
					return m_maxVal.ToString();
				}
				return iVal.ToString();
			}
			catch( Exception )
			{
				if (nullOnInvalid)
					return null;
				return m_dfltVal.ToString();
			}
		}
	}
	class FunArgIntEnum : FunArg
	{
		internal int m_dfltVal;
		internal XmlArgEnum m_enum;
		internal FunArgIntEnum(string Name, string dfltVal, XmlArgEnum enumArg, string flags="0")
			: base(FunArg.ArgType.IntEnum, Name, Convert.ToUInt32(flags))
		{
			m_enum = enumArg;
			m_dfltVal = 0;
			// The default is stored as the index of the matching choice name; a name not in the
			// list leaves index 0.
			for(int i=0;i<enumArg.m_listChoices.Count;i++)
			{
				if (enumArg.m_listChoices[i] == dfltVal)
				{
					m_dfltVal = i;
					break;
				}
			}
		}
		internal override void Print(StreamWriter fp, uint fmt=0)
		{
            try {
                string s = string.Format("         {0,-20} {1,-10} x{2,-4:X}   {3,-15}   ChoiceList: {4,5}",
                    m_strName, m_argType.ToString(), m_uiFlags,
                    m_enum.m_listChoices[m_dfltVal], m_enum.m_strName);
                if (fmt==0)
                {
                    fp.WriteLine("{0}", s);
                }
                else
                {
                    // With a non-zero fmt the choice list is appended, and it moves to its own
                    // indented line when it is longer than 20 characters.
                    string csv = m_enum.GetChoicesAsCsv(true);
                    if (csv.Length> 20)
                        fp.WriteLine("{0}\n             [ {1} ]", s, csv);
                    else
                        fp.WriteLine("{0} [ {1} ]", s, csv); 
                }
            } catch (Exception ) { }
		}
		internal override string DefaultString()
		{
			return m_dfltVal.ToString();
		}
		internal override string Validate(string value, bool hasRef, bool nullOnInvalid=false)
		{
			if(hasRef) return value;	// Already validated

			try
			{
				int iVal;
				// Numeric text is taken as an index and must lie within 0..Count-1; other text is
				// looked up by name. With choices Level1 and Level2, "1" and "Level2" both give
				// "1", while "5" or "Level3" give the default index, or null with nullOnInvalid.
				if (int.TryParse(value, out iVal))
				{
					if ((iVal < 0) || (iVal >= m_enum.m_listChoices.Count))
					{
						if (nullOnInvalid)
							return null;
						return m_dfltVal.ToString();
					}
					return iVal.ToString();
				}
				else
				{
					int i = m_enum.GetIndex(value);
					if (i < 0)
					{
						if(nullOnInvalid)
							return null;
						return m_dfltVal.ToString();
					}
					return i.ToString();
				}
			}
			catch( Exception )
			{
				// An exception here returns the default index even when nullOnInvalid is set.
				return m_dfltVal.ToString();
			}

		}
	}
	class FunArgReal : FunArg
	{
		internal Double m_dfltVal;
		internal Double m_minVal;
		internal Double m_maxVal;
		internal FunArgReal(string Name, Double dfltVal, Double minVal, Double maxVal, uint flags=0)
			: base(FunArg.ArgType.Real, Name, flags)
		{
			m_dfltVal = dfltVal;
			m_minVal = minVal;
			m_maxVal = maxVal;
		}
		internal FunArgReal(string Name, string dfltVal, string minVal, string maxVal,string flags="0") : 
			base(FunArg.ArgType.Real, Name, Convert.ToUInt32(flags))
		{
			// The default and bounds are read in invariant culture, so decimals in the XML use a
			// point; empty bounds widen to the full double range.
			m_dfltVal = String.IsNullOrEmpty(dfltVal) ? 0 : Convert.ToDouble(dfltVal, System.Globalization.CultureInfo.InvariantCulture);
			m_minVal = String.IsNullOrEmpty(minVal) ? Double.MinValue : Convert.ToDouble(minVal, System.Globalization.CultureInfo.InvariantCulture);
			m_maxVal = String.IsNullOrEmpty(maxVal) ? Double.MaxValue : Convert.ToDouble(maxVal, System.Globalization.CultureInfo.InvariantCulture);
								
		}
        internal override void Print(StreamWriter fp, uint fmt=0)
        {
            try {
                fp.WriteLine("         {0,-20} {1,-10} x{2,-4:X}   {3,-15:G} {4,10:G} - {5,-10:G}",
                    m_strName, m_argType.ToString(), m_uiFlags,
                    m_dfltVal, m_minVal, m_maxVal);
            } catch (Exception ) { }
		}
		internal override string DefaultString()
		{
			return m_dfltVal.ToString(CultureInfo.InvariantCulture);
		}
		internal override string Validate(string value, bool hasRef, bool nullOnInvalid=false)
		{
			if(hasRef) return value;	// Already validated
			
			try
			{
                // The value comes, and goes back, in the invariant form that DefaultString uses.
                Double dVal = Double.Parse(value, CultureInfo.InvariantCulture);
				// Clamping works as in FunArgInt, e.g. a max of 1.5 turns "2.25" into "1.5".
				if (dVal < m_minVal)
				{
					if (nullOnInvalid)
						return null;
					return m_minVal.ToString(CultureInfo.InvariantCulture);
				}
				if (dVal > m_maxVal)
				{
					if (nullOnInvalid)
						return null;
					return m_maxVal.ToString(CultureInfo.InvariantCulture);
				}
				return dVal.ToString(CultureInfo.InvariantCulture);
			}
			catch( Exception )
			{
				if (nullOnInvalid)
					return null;
				return m_dfltVal.ToString(CultureInfo.InvariantCulture);
			}			
		}
        internal override string ToUserFormat(string value)
        {
            Double d = 0.0;
            // Reads the invariant text that Excel uses and rewrites it in the current culture,
            // e.g. "1.5" becomes "1,5" where the comma is the decimal separator; FromUserFormat
            // reverses this.
            if( !Double.TryParse(value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                return value;   // Invalid is left as is
            return d.ToString(CultureInfo.CurrentCulture);
        }
        internal override string FromUserFormat(string value)
        {
            Double d = 0.0;
            if( !Double.TryParse(value, System.Globalization.NumberStyles.Any, CultureInfo.CurrentCulture, out d))
                return value;   // Invalid is left as is
            return d.ToString(CultureInfo.InvariantCulture);
        }
	}
	class FunArgBool : FunArg
	{
		internal Boolean m_dfltVal;
		internal FunArgBool(string Name, string dfltVal,string flags="0")
			: base(FunArg.ArgType.Bool, Name, Convert.ToUInt32(flags))
		{
			// Convert.ToBoolean accepts true or false text in any letter case and makes a null
			// default false; other text, such as "1", throws.
			m_dfltVal = Convert.ToBoolean(dfltVal);
		}
		internal override void Print(StreamWriter fp, uint fmt=0)
        {
            try {
                fp.WriteLine("         {0,-20} {1,-10} x{2,-4:X}   {3}", m_strName,
                    m_argType.ToString(), m_uiFlags, m_dfltVal.ToString());
            } catch (Exception ) { }
        }
        /// <summary>
        /// Convert from a .NET bool to an Excel true/false ( 1 / 0) to avoid noconvert error
        /// </summary>
        /// <param name="value">.NET bool</param>
        /// <returns>integer 1 or 0</returns>
        static internal int ToInt(bool value) {
            if (value)
                return 1;
            return 0;
        }
        /// <summary>
        /// Convert from a .NET bool to an Excel true/false ( 1 or 0) to avoid noconvert error
        /// </summary>
        /// <param name="value">string bool</param>
        /// <returns>"1" or "0"</returns>
        static internal string ToIntStr(bool value) {
            if (value)
                return "1";
            return "0";
        }
        internal override string DefaultString()
		{
            return ToIntStr(m_dfltVal);
		}
		internal override string Validate(string value, bool hasRef, bool nullOnInvalid=false)
		{
			if (hasRef) return value;	// Already validated
			
			try
			{
				bool boolVal;
				// bool.TryParse accepts only true or false text, so "1" or "yes" fall back to the
				// default. A parsed value or the default is returned as "1" or "0", not "True" or
				// "False".
				if (bool.TryParse(value, out boolVal))
                    return ToIntStr(boolVal);
				else {
                    if (nullOnInvalid)
                        return null;
                    return ToIntStr(m_dfltVal);	// To avoid Excel noconvert error
                }
            }
			catch( Exception )
			{
                if (nullOnInvalid)
                    return null;
                return ToIntStr(m_dfltVal);
            }
		}
	}
    class FunArgStr : FunArg
    {
        internal String m_dfltVal;
        internal FunArgStr(string Name, string dfltVal,string flags="0")
            : base(FunArg.ArgType.Str, Name, Convert.ToUInt32(flags))
        {
            m_dfltVal = dfltVal;
        }
        internal override void Print(StreamWriter fp, uint fmt=0)
        {
            try {
                fp.WriteLine("         {0,-20} {1,-10} x{2,-4:X}   {3}", m_strName,
                    m_argType.ToString(), m_uiFlags, m_dfltVal);
            } catch (Exception ) { }
        }
        internal override string DefaultString()
        {
            return m_dfltVal;
        }
        internal override string Validate(string value, bool hasRef, bool nullOnInvalid=false)
        {
            return value;	// No validation of strings
        }
    }

	class XmlFunction
	{
		internal string m_strName;
		internal string m_strMnemonic;
		internal uint m_uiFlags;
        /// <summary>
        /// Band count: RtdSymbolGet rejects a non-zero band index that is not below it. When the
        /// count is non-zero, RtdSymbolGet also fills the Band slot even if no caller value reaches
        /// it.
        /// </summary>
        internal uint m_uiNBands;
        internal bool m_bIsStudy;
        internal List<FunArg> m_listArgs;
		internal XmlFunction(string Name, string Mnemonic, string Attribs, bool IsStudy)
		{
			m_strName = Name;
			m_strMnemonic = Mnemonic;
			// Attribs must be numeric text, or Convert.ToUInt32 throws.
			m_uiFlags = Convert.ToUInt32(Attribs);
            m_uiNBands = 0;
            m_bIsStudy = IsStudy;
            m_listArgs = new List<FunArg>();
		}

        internal void ArgAddSymbol(FunArg funArg = null)
        {
            // Only study functions get a leading Symbol argument. When the list is still empty and
            // the first argument added does not start with "Symbol" (any case), a string Symbol
            // with default "CL@1" is inserted ahead of it. RtdSymbolGet places the symbol only
            // into a first argument named Symbol.
            if (!m_bIsStudy)
                return;
            if ((m_listArgs.Count < 1) &&
                 ((funArg == null) || !funArg.m_strName.StartsWith("Symbol", StringComparison.OrdinalIgnoreCase)))
                ArgAdd(new FunArgStr("Symbol", "CL@1","0"));
        }

		internal void ArgAdd(FunArg funArg)
		{
            if (null == funArg)
                return;

            // This must run before the Add, so the inserted Symbol lands ahead of this argument.
            ArgAddSymbol(funArg);
			m_listArgs.Add(funArg);
		}

        internal void Print(StreamWriter fp, uint fmt=0)
        {
            string s = "\nFUN: " + m_strName + " " + m_strMnemonic + " " + m_uiFlags.ToString();
            fp.WriteLine(s);
			foreach (FunArg a in m_listArgs)
			{
				a.Print(fp,fmt);
			}
		}

        internal enum FunStudyParam
        {
            eATTR_STUDY_DDE = 0x20,
            eATTR_STUDY_SEASONAL = 0x40,
            eATTR_STUDY_LINESTUDY = 0x80,
            eATTR_STUDY_LSIDMASK = 0xFF00
        }

        internal bool IsStudy() { return m_bIsStudy; }
        internal uint BandCount() {return m_uiNBands; }
        /// <summary>
        /// Looks for an argument named exactly Band and casts it to FunArgIntEnum, so a Band
        /// argument of another type throws InvalidCastException.
        /// </summary>
        internal FunArgIntEnum BandArgFind() {
            foreach (FunArg a in m_listArgs)
            {
                if (a.m_strName == "Band")
                    return (FunArgIntEnum)a;
            }
            return null;
        }
        internal int BandArgNum() {
            for (int i = 0; i < m_listArgs.Count; i++)
            {
                if (m_listArgs[i].m_strName == "Band")
                    return i;
            }
            return -1;
        }
        internal string[] BandList() {
            FunArgIntEnum a = BandArgFind();
            if (null == a) return null;
            return a.m_enum.GetChoicesStrArray();
        }

		// Escape cell references with no worksheet.
        // Also, validate name resolution $<row-label><col-label> only nRows allowed.
		// Return null if there were no cell references
		// Returns string with potential escapsing
		// Sets ref with escapes if any are found.
		// Escaped if $.. is following a quote or any # of digits
		static internal string EscapeCellRefs(string arg, out bool hasRefs)
		{
			// Returns null for null or empty input. Otherwise it returns a copy in which each
			// reference found is wrapped, quote characters included, e.g. A$1 becomes "&A$1&" and
			// $B$2 becomes "&$B$2&".
			hasRefs = false;
			if((arg==null) || (arg=="")) return null;

            const int maxRow = 1048576;

			int alen = arg.Length;
			// Assume no more than 100 extra chars (should be ample)
			// NB: "I DID NOT HAVE ENOUGH MEMORY or I threw the _DoNotUse stuff something when I ran this.
            // Bumping from 100 to 200
			char []newarg = new char[alen+200];
			int j=0;
			// This is the index of the last input character already handled around a $, so the
			// backward letter scan never reclaims text that an earlier match or rejection
			// consumed.
			int maxCopied = -1;
			int row = -1;
			for(int i=0;i<alen;i++)
			{
				if(arg[i] == '$')
				{
					int start=0,end=0;
                    // Escape if we find a previous $ before we find a digit
                    int colStart = i;
                    // Counts the letters directly before and after the $. A usable reference has
                    // letters on exactly one side and at most three of them, the Excel column
                    // width, so "ABCD$1", "A$B" and a lone "$" are copied as ordinary text.
                    while ((colStart-1 > maxCopied) &&
                            Char.IsLetter(arg[colStart-1]))
                        colStart--;
                    int colPrefix = i - colStart;
                    int colEnd = i;
                    while ((colEnd+1 < alen) && Char.IsLetter(arg[colEnd+1]))
                        colEnd++;
                    int colSuffix = colEnd - i;

                    if((colPrefix > 3) || (colSuffix > 3) ||
                       (colPrefix > 0 && colSuffix > 0) ||
                       (colPrefix <= 0 && colSuffix <= 0))
					{
                        // No Match to $ an rN or cA or rNcB style Excel cell reference
                        // Copy & Ignore it.
						newarg[j++] = arg[i];
						maxCopied = i;
						continue;
					}
                    // When letters come before the $, they form the column (A$1 style). Then 1 to
                    // 7 digits must follow and give a row below 1048576, Excel's row count;
                    // otherwise only the $ is copied.
                    if(colPrefix > 0)
					{
                        // The (Maybe) matching values are to the right of the $. Left is Col, Right is Row
                        int rEnd = i;
                        while ((rEnd+1 < alen) && Char.IsDigit(arg[rEnd+1]))
                            rEnd++;
                        int rSuffix = rEnd - i;
                        if((rSuffix < 1) || (rSuffix > 7) || !int.TryParse( arg.Substring(i+1,rSuffix), out row) || (row < 0) || (row >= maxRow)) {
                            // No match
						    newarg[j++] = arg[i];
						    maxCopied = i;
						    continue;
                        }
						start = colStart;
						end = rEnd;
					}
					else
					{
                        // The column letters follow the $, then the row digits. i is Col, start is row
                        int rStart = colEnd + 1;
                        // When letters come after the $, they form the column ($A1 or $A$1 style),
                        // and an optional second $ is skipped before the row digits. Missing or
                        // over-long digits copy the whole scanned run, e.g. "$AB" is copied as is.
                        int rPos = rStart;
						if ((rPos < alen) && (arg[rPos] == '$'))
                        {
                            rStart++;
                            rPos++;
                        }
						while ((rPos < alen) && Char.IsDigit(arg[rPos]))
                            rPos++;

						int rLen = rPos - rStart;
						if((rLen < 1) || (rLen > 7)) {
                            // No match, copy what was scanned
                            while (true) {
						        newarg[j++] = arg[i];
                                if (i >= rPos - 1)
                                    break;
                                i++;
                            }
						    maxCopied = i;
						    continue;
                        }
						if(!int.TryParse( arg.Substring(rStart,rLen), out row) || (row < 0) || (row >= maxRow)) {
                            // No match
						    newarg[j++] = arg[i];
						    maxCopied = i;
						    continue;
                        }
						start = i;	// Replace col only
						end = rPos-1;
					}
					if(end-start+1 < 3)
					{
                        // Match too little to escape
                        while (true) {
						    newarg[j++] = arg[i];
                            if (i >= end )
                                break;
                            i++;
                        }
						maxCopied = i;
						continue;
					}
					// A reference already sitting between "& and &" is copied along with its
					// closing &" untouched, so it is not wrapped twice; it still counts as a
					// reference.
					if( (start>=2) && (arg[start-2]=='"') &&
						(arg[start-1]=='&') &&
						(end < alen-2) && (arg[end+2] == '"') && (arg[end+1] == '&'))
					{
						// Already escaped
                        hasRefs = true;
                        end += 2;
                        while (true)
                        {
						    newarg[j++] = arg[i];
                            if (i >= end )
                                break;
                            i++;
                        }
						maxCopied = i;
						continue;
					}
                    hasRefs = true;
                    // In A$1 style the column letters were already copied, so j is rewound by
                    // their count and i is reset to the column start before "& and the reference
                    // are written.
                    int shift_len = i - start;
					j = j - shift_len;
					i = start;
					newarg[j++] = '"';
					newarg[j++] = '&';
                    while (true)
                    {
						newarg[j++] = arg[i];
                        if (i >= end )
                            break;
                        i++;
                    }
					newarg[j++] = '&';
					newarg[j++] = '"';
					maxCopied = i;
				}
				else
				{
					newarg[j++] = arg[i];
				} 
			}
			return new string(newarg,0,j);
		}

		internal string RtdSymbolGet(string symExp, string[] args, uint bandIdx=0)
		{
			// Validate arguments are okay, return null if not
			if ((symExp != null) && (symExp == ""))
				symExp = null;
			// An empty symbol was just turned into null. Study functions need a symbol and others
			// must have none; a non-zero band index must be below the band count; and there can be
			// no more caller values than arguments. Any failure returns null.
			if (((null == symExp) && m_bIsStudy) ||
				((symExp != null) && (!m_bIsStudy)))
				return null;
			if (args == null)
				args = new string[0];
			if ((bandIdx > 0) && (bandIdx >= m_uiNBands))
				return null;
			if (args.Length > m_listArgs.Count)
				return null;
			
			// Copy in values we know (symbol and all the arguments)
			// Set bool for each that has cell refs.
			int j = 0;
			string[] argvals = new string[m_listArgs.Count];
			bool[] hasref = new bool[m_listArgs.Count];
			string escaped = null;
			bool symHasRefs = false;
			if(null != symExp)
				escaped = EscapeCellRefs(symExp, out symHasRefs);
			// The symbol fills slot 0 only when that argument is named Symbol, so without a
			// symbol, a function whose first argument is Symbol returns null.
			if(m_listArgs.Count > 0 && m_listArgs[j].m_strName == "Symbol")
			{
				if (null == escaped)
					return null;
				argvals[j] = escaped;
				hasref[j] = symHasRefs;
				j++;
			}
			bool bandSet=false;
			for (int i = 0; i < args.Length; i++)
			{
				// Caller values fill the remaining slots in order. A Band slot met before a value
				// is filled with bandIdx and skipped, because the band comes from bandIdx and
				// never from args.
				if (j < m_listArgs.Count && m_listArgs[j].m_strName == "Band")
				{
					argvals[j] = bandIdx.ToString();
					hasref[j] = false;
					bandSet = true;
					j++;
				}
				// More caller arguments than the slots left after Symbol and Band.
				if (j >= m_listArgs.Count)
					return null;
				// Each value is escaped first, so Validate sees hasRef and leaves a value holding
				// cell references for Excel to resolve.
				string ref_free_arg = EscapeCellRefs(args[i], out hasref[j]);
				argvals[j]= m_listArgs[j].Validate(ref_free_arg, hasref[j]);
				j++;
			}
			// If the Band slot lies after the last caller value, the slots up to it get defaults
			// and the Band slot gets bandIdx; every slot left after that takes its default.
			if ((m_uiNBands > 0) && (!bandSet))
			{
				for (;j < m_listArgs.Count;j++)
				{
					if (m_listArgs[j].m_strName == "Band")
					{
						argvals[j++] = bandIdx.ToString();
						break;
					}
					argvals[j] = m_listArgs[j].DefaultString();
				}
			}
			for (; j < m_listArgs.Count;j++)
			{
				argvals[j] = m_listArgs[j].DefaultString();
			}
			// Concatinate the Excel function call string
			string outStr = "\"" + m_strMnemonic + "(";
			bool isFirst = true;
			for (int i = 0; i < j;i++ )
			{
				if (isFirst)
					isFirst = false;
				else
					outStr += ",";
				outStr += argvals[i];
			}
			outStr += ")\"";
			return outStr;
		}
		internal string RtdSymbolGet(string symExp, string[] args, string bandName=null)
		{
			// Maps a band name to its index in the Band argument's choices; an unknown name, a
			// null name or no Band argument gives band 0.
			uint bandIdx = 0;
			if (null != bandName)
			{
				FunArgIntEnum band = BandArgFind();
				if (null != band)
				{
					int i = band.m_enum.GetIndex(bandName);
					if (i >= 0)
						bandIdx = (uint)i;
				}
			}
			return RtdSymbolGet(symExp, args, bandIdx);
		}
		internal string RtdSymbolGetDefault(string[] args = null, uint bandIdx = 0)
		{
			// Passes "$" as the symbol, which EscapeCellRefs copies unchanged. A non-study
			// function rejects any symbol, so for one this returns null.
			return RtdSymbolGet("$", args, bandIdx);
		}
		internal string CallArgsDesc(bool includeType=false)
		{
			// Describes the signature, e.g. "MA(Symbol,Period)", or "MA(Str Symbol,Int Period)"
			// with includeType.
			string desc = m_strMnemonic + "(";
			bool isFirst = true;
			foreach(FunArg f in m_listArgs)
			{
				if(isFirst)
					isFirst = false;
				else
					desc += ",";
				if (includeType)
					desc += f.m_argType.ToString() +" ";
				desc += f.m_strName;
			}
			desc += ")";
			return desc;
		}
	}
}
