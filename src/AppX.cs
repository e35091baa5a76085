/*
 * Keeps add-in state for the current Excel workbook and the tables it tracks, and moves that state
 * into and out of the workbook file. Tables are held per workbook name in m_WBDict, each keyed by
 * its anchor name. Most methods act on the workbook set by SetWB and look up its entry by that
 * workbook's name. LoadXmlPart reads an Evvorio custom XML part into counters and anchors and then
 * deletes the part, while StoreXmlPart writes the same state back as a new part. Validation, sheet
 * deletion and rename handling prune or rekey these tables as workbook names and ranges change,
 * and helpers split formula text, check field and function names, and show dialogs owned by the
 * Excel window.
 */
using Microsoft.Win32;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace VelneDex
{
    /// <summary>
    /// All state lives in static fields, so every caller shares the same current workbook and table
    /// registry.
    /// </summary>
    internal static class AppX
    {
        /// <summary>
        /// The workbook most methods act on. They read its Name, so SetWB must be called before
        /// them, or they throw on the null reference.
        /// </summary>
        private static Workbook m_oWB = null;
        private static Worksheet m_oWS = null;

        internal static EvvorioEvents m_PE = null;

        /// <summary>
        /// Maps a workbook name to the tables found in that workbook, each keyed by its anchor
        /// name.
        /// </summary>
        internal static Dictionary<string, TableDict> m_WBDict = new Dictionary<string, TableDict>();
        /// <summary>
        /// Holds the values written by SetPxVal and read by GetPxVal, keyed by caller-chosen
        /// strings.
        /// </summary>
        internal static Dictionary<string, string> m_Vals = new Dictionary<string, string>();
        
        /// <summary>
        /// Field names accepted in history requests. The static constructor copies them into
        /// m_HFidDict for lookup.
        /// </summary>
        internal static string[] HistFids =     { "Open","High","Low","Close","Volume","OpenInt" };
        internal static string[] QuoteFids =    { "Open","High","Low","Last","Change","Volume","Trade Date","Trade Time","% Change","52 Week High","52 Week High Date","52 Week Low","52 Week Low Date","Actual Symbol","Ask Price","Ask Date","Ask Size","Ask Time","Bid Price","Bid Date","Bid Size","Bid Time","Close","Contract Date","Contract High","Contract High Date","Contract Low","Contract Low Date","Contract Month","Coupon Rate","Cumulative Volume","Currency Code","Days to Expiration","Delta","Description","Expiration Date","First Activity","Fraction","Fraction Display","Gamma","Implied Volatility","Last Bid Ask","Last Bid Ask Change","Last Volume","Latest","Market","Maturity Date","Month","Open Interest","Previous Price","Recent Price","Rho","Settle","Settle Change","Settle Date","Strike","Theoretical Value","Theta","Ticker Symbol","Trade Count","Units","Vega" };
        internal static string[] CashGrainsFids =  { "Basis","Basis Symbol","Elevator City","Elevator County","Elevator Distance","Elevator Id","Elevator Latitude","Elevator Longitude","Elevator Name","Elevator State","Elevator Zip","FIPS Code" };
        internal static string[] RackFids =     { "Branded","EffectiveDate","EffectiveTime","ExchangePartner","GrossNetIndicator","LastMove","LastMoveDate","LastMoveTime","PmtTerms","ProductName","ProductSupplier","RackCity","RackState","Ship-to ID","Sold-to ID","TerminalLocation","TerminalOwner" };

        /// <summary>
        /// Used as a set: each key maps to itself. Lookups use the default comparer, so they are
        /// case-sensitive, and "last" fails where "Last" passes.
        /// </summary>
        internal static Dictionary<string, string> m_QFidDict = new Dictionary<string, string>();
        internal static Dictionary<string, string> m_HFidDict = new Dictionary<string, string>();

        /// <summary>
        /// Function definitions keyed by mnemonic. The field stays null until LoadFuncs first runs.
        /// </summary>
        private static Dictionary<string, XmlFunction> FuncDict = null;

        /// <summary>
        /// Title shown on every dialog from MessageBox and ErrorBox.
        /// </summary>
        internal static string EvvorioCaption = "ProphetX Excel Add-in";

        internal static Workbook GetWB() { return m_oWB; }
        internal static void SetWB(Workbook wb) { m_oWB = wb; }
        
        internal static string GetWBName() { return m_oWB.Name; }

        internal static void SetWS(Worksheet ws) { m_oWS = ws; }

        static AppX()
        {
            // Quote, cash grain and rack field names all go into one lookup, so ValidQFld accepts
            // a name from any of the three lists. Add would throw here if a name appeared twice
            // across them.
            foreach (var f in QuoteFids)
                m_QFidDict.Add(f, f);

            foreach (var f in CashGrainsFids)
                m_QFidDict.Add(f, f);


            foreach (var f in RackFids)
                m_QFidDict.Add(f, f);

            foreach (var f in HistFids)
                m_HFidDict.Add(f, f);


        }

        internal static Microsoft.Office.Interop.Excel.Application GetApp() { return Globals.ThisAddIn.Application; }

        /// <summary>
        /// Returns the first part whose root element is named Evvorio. It returns null when the
        /// workbook or its part collection is null, or when no part matches.
        /// </summary>
        internal static CustomXMLPart FindXmlPart(Workbook WB)
        {
            if (WB == null || WB.CustomXMLParts == null)
                return null;

            foreach (CustomXMLPart prt in WB.CustomXMLParts)
            {
                //	valid part must have docElmnt and have basename = Evvorio
                //	NOTE: the docElmnt would be null if the the tag < Evvorio > is more than 255 characters
                if (prt.DocumentElement != null && prt.DocumentElement.BaseName != null &&
                    prt.DocumentElement.BaseName == "Evvorio")
                {
                    return prt;
                }
            }
            return null;
        }

        internal static void LoadXmlPart()
        {
            CustomXMLPart prt = AppX.FindXmlPart(AppX.m_oWB);
            if (prt == null)
                return;

            CustomXMLNode root = prt.DocumentElement;

            XmlDocument doc = new XmlDocument();

            // The Office node's XML text is reparsed into an XmlDocument so that LoadXml can work
            // with System.Xml nodes.
            doc.LoadXml(root.XML);

            LoadXml(doc.DocumentElement);
            
            // The part is deleted once its contents are loaded; StoreXmlPart writes a fresh one,
            // so the workbook holds at most one Evvorio part after a store.
            prt.Delete();
        }

        internal static void StoreXmlPart()
        {
            // Builds a fresh Evvorio element from the counters and anchors, then swaps it in for
            // the old part. Any failure is logged, and the workbook keeps whatever part it had at
            // that point.
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode root = doc.AppendChild(doc.CreateElement("Evvorio"));

                StoreXml(root);

                // Any existing Evvorio part is deleted before adding the new one, because FindXmlPart
                // returns only the first match and a stale part could be read instead.
                CustomXMLPart prt = FindXmlPart(m_oWB);
                if (prt != null)
                    prt.Delete();

                // Type.Missing leaves the schema collection unset.
                prt = m_oWB.CustomXMLParts.Add(doc.OuterXml, Type.Missing);
            }
            catch (Exception ex)
            {
                Logging.Log(String.Format("Error:   App.StoreXmlPart() exception > {0}", ex.ToString()), Logging.Level.Information);
            }
        }

        internal static void LoadXml(XmlNode root)
        {
            // Counters are read before anchors, the same order in which StoreXml writes them.
            EvvorioRange.LoadCounters(root);

            LoadAnch(root);
        }

        internal static void StoreXml(XmlNode root)
        {
            EvvorioRange.StoreCounters(root);

            StoreAnch(root);
        }

        internal static void Validate()
        {
            try
            {
                string nm = m_oWB.Name;
                // Validation runs only when the workbook already has tracked tables. An exception
                // is logged and skips any checks not yet run.
                if(m_WBDict.ContainsKey(nm))
                {
                    TableDict WB = m_WBDict[nm];

                    ValidateNames(WB);

                    ValidateTables(WB);
                }
            }
            catch (Exception ex)
            {
                Logging.Log(String.Format("Error:   App.Validate() exception > {0}", ex.ToString()), Logging.Level.Information);
            }
        }

        internal static void ValidateNames(TableDict TD)
        {
            List<string> bads = new List<string>();

            // A name is dropped when it begins with PxH or PxQ and either has no table in TD or
            // refers to a #REF! address. Names with other prefixes are left alone.
            foreach (Microsoft.Office.Interop.Excel.Name name in GetWB().Names)
            {
                string S = name.Name;

                // only check sheetlevel Px names
                if (S.IndexOf("PxH") == 0 || S.IndexOf("PxQ") == 0 )
                {
                    if (!TD.ContainsKey(S))
                    {
                        bads.Add(S);
                    }
                    else if(!ValidRef(name.RefersTo))
                    {
                        bads.Add(S);
                    }
                }
            }

            // Deletion waits until the scan of the workbook's Names collection is over, so that
            // collection does not change while it is being walked.
            foreach(var b in bads)
            {
                Logging.Log(String.Format("ValidateNames    invalid:{0}", b), Logging.Level.Information);

                DelNameRange(b);

                TD.Remove(b);
            }
        }

        // assumes names have been validated
        internal static void ValidateTables(TableDict TD)
        {
            // Tables that fail ValidTable are gathered first and only lose their anchor name and
            // their entry after the loop.
            List<TableObj> bads = new List<TableObj>();

            foreach (var entry in TD)
            {
                TableObj to = entry.Value;
                if (!to.ValidTable())
                {
                    bads.Add(to);
                }
            }

            foreach (var b in bads)
            {
                Logging.Log(String.Format("ValidateTables    invalid:{0}", b.m_anchor.Name), Logging.Level.Information);

                b.m_anchor.RemoveName();

                TD.Remove(b.m_anchor.Name);
            }


        }

        internal static void DelNameRange(string sName)
        {
            // An empty name is ignored. A name that does not exist makes Item throw, and the empty
            // catch turns that into no action.
            if (sName == "")
                return;

            try
            {
                Object missing = Type.Missing;
                GetWB().Names.Item(sName,missing,missing).Delete();
            }
            catch { }
        }

        //////////////////////////////////////////////////////////////////////
        //  makes sure there are no '#REF!' ad the base of the name
        //  Must call at point of paste and name creation, where there actually IS a ref
        internal static bool ValidRef(string sRef)
        {
            //  name has 2 seps
            char[] seps = { '=', '!' };
    
	        // Example: "=Sheet1!$A$1" splits into "Sheet1" and "$A$1" and passes, while
	        // "=#REF!$A$1" yields "#REF" and fails. "#REF" only fails when it is a whole piece
	        // between separators.
	        List<string> list = new List<string>(sRef.Split(seps, StringSplitOptions.RemoveEmptyEntries));

	        foreach( var item in list)
            {
                if( item == "#REF" )
                    return false;
	        }
	        return true;
        }

        internal static void UpdErrVal()
        {
            string sWB = m_oWB.Name;
            if (m_WBDict.ContainsKey(sWB))
            {
                try
                {
                    // Freeze is paired with UnFreeze in the finally block, so Excel is unfrozen
                    // even when something below throws.
                    ExcelActionControl.Freeze();

                    List<string> bad = new List<string>();

                    foreach(var entry in m_WBDict[sWB])
                    {
                        try
                        {
                            entry.Value.UpdErrVal();
                        }
                        catch (Exception ex)
                        {
                            Logging.Log(String.Format("Error updating values in table {0}:\n{1}", entry.Key, ex.ToString()), Logging.Level.Information);
                            // A table whose update throws is dropped from the workbook's tables
                            // after the loop, so one failing table does not stop the others from
                            // updating.
                            bad.Add(entry.Key);
                        }
                    }

                    // Remove bad entrys
                    foreach (string b in bad)
                    {
                        m_WBDict[sWB].Remove(b);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(String.Format("Error:   App.UpdErrVal() exception > {0}", ex.ToString()), Logging.Level.Information);
                }
                finally
                {
                    ExcelActionControl.UnFreeze();
                }
            }

        }

        internal static void DeleteSheet(Worksheet ws)
        {
            string sWB = AppX.GetWBName();
            // The sheet prefix has the form "[Book.xlsx]Sheet1!", matching the start of an external
            // address once the quotes around a sheet name with spaces are dropped; a table is
            // removed only if its anchor address begins with it.
            string ssrc = "[" + sWB + "]" + ws.Name + "!";

            Logging.Log(String.Format("DeleteSheet   WS: {0}", ssrc), Logging.Level.Information);

            if(! m_WBDict.ContainsKey(sWB))
                return;

            List<TableObj> bads = new List<TableObj>();

            foreach(var entry in m_WBDict[sWB])
            {
                TableObj to = entry.Value;

                Range rng = to.m_anchor.XlRange();

                // Example: the external address "'[Book.xlsx]My Sheet'!$A$1" becomes
                // "[Book.xlsx]My Sheet!$A$1" after the leading quote is trimmed and "'!" is turned
                // into "!". That matches the prefix for sheet "My Sheet". Tables whose anchor
                // range is null are kept.
                if( rng != null && rng.Address[true, true, XlReferenceStyle.xlA1, true, Type.Missing].TrimStart('\'').Replace("'!", "!").IndexOf(ssrc) == 0 )
                    bads.Add(to);
            }

            // Remove bad entries
            foreach( var b in bads )
            {
                Logging.Log(String.Format("Deleting Table   TR: {0}", b.m_anchor.Name), Logging.Level.Information);

                // Tables are removed only after the scan over the workbook's tables has finished.
                b.Remove();
            }

            return;
        }

        internal static void AddTable(TableObj TObj)
        {
            string sWB = m_oWB.Name;

            // The per-workbook table collection is created when the first table is added.
            if(! m_WBDict.ContainsKey(sWB))
                m_WBDict[sWB] = new TableDict();


            string nm = TObj.m_anchor.Name;

            m_WBDict[sWB].Add(nm,TObj);
        }

        internal static void RemTable(TableObj TObj)
        {
            string tNm = TObj.m_anchor.Name;

            // The anchor name is removed even when the workbook has no table entry.
            TObj.m_anchor.RemoveName();

            string key = m_oWB.Name;

            if( ! m_WBDict.ContainsKey(key))
                return;

            m_WBDict[key].Remove(tNm);
        }
   
        internal static void BreakTable(Range xRng, TableObj to)
        {
            string sWB = m_oWB.Name;

            if( ! m_WBDict.ContainsKey(sWB))
                return;

            // Unlike RemTable, this leaves the anchor name in place; only the range's comments and
            // the table entry go.
            if(xRng != null)
                xRng.ClearComments();

            string nm = to.m_anchor.Name;

            m_WBDict[sWB].Remove(nm);
        }
		
 		//////////////////////////////////////////////////////////////////////
		// separates an excel expression into 3 strings,
		//		1. the function name leading up and including the requried & ending parentheses
		//		2. the param fields with quotes still intact and non trimmed
		//		3. everything else 
        internal static List<string> SplitFunc(string sStr, string sFunc)
        {
            // Example: sStr "=1+PxQ(\"A\",\"Last\")*2" with sFunc "PxQ" gives i = 3 and j = 4, so
            // the pieces are "=1+PxQ(", "\"A\",\"Last\"" and ")*2". The argument text ends at the
            // last ')' of the remaining text. The method returns null when the function name
            // followed by '(' does not occur.
            sFunc += "(";

            int i = sStr.IndexOf(sFunc);
            int j = sFunc.Length;

            if (i == -1 )
                return null;
    
	        List<string> list = new List<string>();

            list.Add(sStr.Substring(0, i+j));

            sStr = sStr.Substring(i+j);

            i = sStr.LastIndexOf(')');

            list.Add(sStr.Substring(0, i));
         
            list.Add(sStr.Substring(i));

	        return list;
        }
		
		//////////////////////////////////////////////////////////////////////
        internal static List<string> SplitParams(string sStr, char cDel)
        {
            char c;
            string f;

            // Splits on cDel only outside double quotes and parentheses: quote toggles between 0
            // and 1 at each '"', and paren tracks nesting depth. Example: "a, \"b,c\", f(1,2)"
            // with ',' gives "a", "\"b,c\"" and " f(1,2)". Every piece but the last is trimmed,
            // and an empty input gives one empty string.
            int start = 0;
            int pos = 0;
	        int end = sStr.Length;
	        int quote = 0;
	        int paren = 0;
    
	        List<string> list = new List<string>();
	        while( pos < end ) 
	        {
		        c = sStr[pos++];
		        if( c == '"' )
		        {
			        if( quote == 0 )
			        {
				        quote++;
			        }
			        else
			        {
				        quote--;
			        }
		        }
		        else if( c == '(' )
		        {
			        paren++;
		        }
		        else if( c == ')' )
		        {
			        paren--;
		        }
		        else
		        {
			        if( c == cDel && quote == 0 && paren == 0 )
			        {
				        f = sStr.Substring(start, pos-start-1).Trim();
                        list.Add(f);
				        start = pos;
			        }
		        }
	        }
            list.Add(sStr.Substring(start));
	        return list;
        }

        internal static void LoadFuncs()
        {
            // Runs once; later calls return at once because FuncDict is already set. Definitions
            // come from the STDFUNCDEFS info text, and two functions with the same mnemonic would
            // make Add throw.
            if (FuncDict != null)
                return;

            XmlDocument doc = new XmlDocument();

            string sXml = Utils.EvvorioInfo.Instance.GetInfo("STDFUNCDEFS");

            doc.LoadXml(sXml);

            XmlParse parse = new XmlParse(doc.DocumentElement, true);
            
            FuncDict = new Dictionary<string, XmlFunction>();
            foreach (var fun in parse.m_listFuns)
            {
                FuncDict.Add(fun.m_strMnemonic, fun);
            }
        }

        internal static bool ValidFunc(string sStr)
        {
            // Definitions are loaded on first use. The lookup is an exact, case-sensitive match on
            // the mnemonic.
            if (FuncDict == null)
                LoadFuncs();

            return FuncDict.ContainsKey(sStr);
        }



        internal static TableObj GetTable(Microsoft.Office.Interop.Excel.Range range)
        {
            string sWB = m_oWB.Name;

            // When the workbook has no table collection, an empty one stands in for the lookups
            // below and is not stored.
            TableDict WB = m_WBDict.ContainsKey(sWB) ? m_WBDict[sWB] : new TableDict();

            try
            {
                TableObj to = null;

                // do we have a valid comment
                Microsoft.Office.Interop.Excel.Comment cmt = range.Comment;
                // A cell comment naming a table is checked first. A match in this workbook is
                // returned as is. A match from another workbook is cloned onto this cell and
                // registered here.
                if (cmt != null)
                {
                    string cName = EvvorioRange.ExtractName(cmt.Text(Type.Missing, Type.Missing, Type.Missing));
                    if (cName != null)
                    {
                        // first check workbook object
                        if (WB.ContainsKey(cName))
                            return WB[cName];

                        // theck all workbooks
                        to = FindTable(cName);
                        if (to != null)
                        {
                            to = to.Clone(range);
                            if (to != null)
                            {
                                AppX.AddTable(to);
                            }

                            return to;
                        }
                    }
                }

                // get the range of the passed in cell
                string xlRngCalled = range.Address[true, true, XlReferenceStyle.xlA1, true, Type.Missing];

                // if we are here, either there was not a valid comment or there wasn't 
                // a matching table based on the comment.
                // We need to look trhough all of the workbook level names for a match.
                foreach (Microsoft.Office.Interop.Excel.Name n in m_oWB.Names)
                {
                    try
                    {
                        string nrm = n.Name;
                        // Names shorter than two characters make Substring throw, and so do names
                        // that have no RefersToRange. The inner catch skips both and moves to the
                        // next name.
                        if (nrm.Substring(0, 2) == "Px")
                        {
                            string xlRngCurr = n.RefersToRange.Address[true, true, XlReferenceStyle.xlA1, true, Type.Missing];
                            if (xlRngCurr == xlRngCalled && WB.ContainsKey(nrm))
                            {
                                WB.TryGetValue(nrm, out to);
                                return to;
                            }
                        }

                    }
                    catch { }
                }
                //  return null if the for() in not hit or if we arrive out of the for()
                return null;
            }
            catch
            {
                // Any other failure, such as an error while reading the comment, yields null.
                return null;
            }
        }

        internal static TableObj FindTable(string sName)
        {
            // Searches the current workbook first, then every workbook's tables in dictionary
            // order, and returns the first table with that anchor name.
            string sWB = m_oWB.Name;

            if (m_WBDict.ContainsKey(sWB))
            {
                TableDict wb = m_WBDict[sWB];

                if (wb.ContainsKey(sName))
                {
                    return wb[sName];
                }
            }


            foreach (TableDict wb in AppX.m_WBDict.Values)
            {
                if (wb.ContainsKey(sName))
                {
                    return wb[sName];
                }

            }

            return null;
        }

 
        internal static void LoadAnch(XmlNode node)
        {
            TableObj Tab = null;

            string sWB = m_oWB.Name;
            // The workbook's existing tables are dropped first, so loading replaces them. When
            // there is no Anch node, the workbook is left with no table entry.
            if (m_WBDict.ContainsKey(sWB))
                m_WBDict.Remove(sWB);

            XmlNode curr = node["Anch"];

            if (curr == null)
            {
                Logging.Log(String.Format("AppX::LoadAnch   node[Anch] returned null\n"), Logging.Level.Error);
                return;
            }

            for (XmlNode n = curr.FirstChild; n != null; n = n.NextSibling)
            {
                // Every child of Anch must carry a Type attribute. An entry of an unknown type is
                // skipped.
                string tName = n.Attributes["Type"].Value;

                if (tName == TableHistory.StaticTypeName) 
                    Tab = new TableHistory();
                else if (tName == Charts.ChartTable.StaticTypeName)
                    Tab = new Charts.ChartTable();
                else if (tName == TableFwdCurve.StaticTypeName)
                    Tab = new TableFwdCurve();
                else if (tName == TableQuote.StaticTypeName)
                    Tab = new TableQuote();
                else if (tName == Fuel.FuelTable.StaticTypeName)
                    Tab = new Fuel.FuelTable();
                else
                    continue;

                // Each child is read into a new table of the matching class, then registered under
                // the anchor name it holds after loading.
                Tab.LoadXml(n);

                AppX.AddTable(Tab);
            }
        }

        internal static void StoreAnch(System.Xml.XmlNode root)
        {
            string sWB = m_oWB.Name;

            if(! m_WBDict.ContainsKey(sWB))
                return;

            // Writes an Anch element with one child per table, named by the table's key and
            // carrying the Type that LoadAnch reads to pick the class. Nothing is written when the
            // workbook has no tables.
            XmlElement doc, nde = XmlX.InsTag(root,"Anch");

            List<string> bads = new List<string>();
            
            foreach(var entry in m_WBDict[sWB])
            {
                doc = XmlX.InsTag(nde, entry.Key);
                XmlX.SetAttr(doc,"Type",entry.Value.TypeName());

                try
                {
                    entry.Value.StoreXml(doc);
                }
                catch (Exception ex)
                {
                    Logging.Log(String.Format("Error storing achors in table {0}:\n{1}", entry.Key, ex.ToString()), Logging.Level.Information);
                    // A table that fails to store is removed from the workbook's tables after the
                    // loop. The element already inserted for it stays in the output.
                    bads.Add(entry.Key);
                }
            }
            foreach (string b in bads)
            {
                m_WBDict[sWB].Remove(b);
            }
        }

        internal static void UpdateRefs(string sNew, string sOld)
        {
            // Moves the table collection from the old workbook name to the new one. Empty or equal
            // names do nothing, and EvvorioRange.UpdateRefs runs even when no tables were tracked
            // under the old name.
            if (sNew == "" || sOld == "")
                return;
            
            if (sNew == sOld)
                return;

            if (m_WBDict.ContainsKey(sOld))
            {
                TableDict WB = m_WBDict[sOld];

                m_WBDict.Add(sNew, WB);
                m_WBDict.Remove(sOld);
            }

            EvvorioRange.UpdateRefs(sNew, sOld);
        }

        internal static void RemoveRefs(ref string sWB)
        {
            if (sWB == "")
                return;

            // State for the name is discarded only when no open workbook has that name. The
            // caller's variable is cleared either way, unless it was already empty.
            bool wbExists = false;

            foreach (Workbook WB in AppX.GetApp().Workbooks)
            {
                wbExists = (sWB == WB.Name);

                if (wbExists)
                    break;
            }

            if (wbExists == false)
            {
                m_WBDict.Remove(sWB);

                EvvorioRange.RemoveRefs(sWB);
            }

            sWB = "";
        }

        internal static void SetPxVal(string sKey, string sVal)
        {
            // Overwrites any earlier value for the key.
            m_Vals[sKey] = sVal;
        }

        internal static string GetPxVal(string sKey)
        {
            // An unknown key throws KeyNotFoundException.
            return m_Vals[sKey];
        }


  
        internal static string QuoteText(string sP)
        {
            return "\"" + sP + "\"";
        }

        internal static string AddSep(string sP)
        {
            // Appends the user's configured separator and a space, so "A" becomes "A, " when that
            // separator is a comma.
            return sP + VelneDex.UserSettings.UserPrefs.Comma + " "; 
        }
        

        internal static void LogXlRange(string sMsg)
        {
            Logging.Log(sMsg, Logging.Level.Error);

            // CreateSubKey opens the key for writing, and creates it when it does not exist yet.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\MINOZO\VelneDex");

            // The message is always logged, but the dialog appears only while the per-user
            // NoCCMsgBox value is absent. Answering Yes sets it to 1, so later calls stay silent.
            object msgBox = key.GetValue("NoCCMsgBox");
            if (msgBox == null)
            {
                if ( ErrorBox("A Critical Control Cell Error has occured.\nIn order to help us resolve this issue,\nplease report this to ProphetX Support as soon as possible.") == DialogResult.Yes)
                {
                    key.SetValue("NoCCMsgBox", 1);
                }
            }
            key.Close();
        }

        internal static bool ValidQFld(string sFld)
        {
            // Empty names are rejected; any other name must exactly match a quote, cash grain or
            // rack field name.
            if (sFld == "")
                return false;


            return m_QFidDict.ContainsKey(sFld);
        }

        internal static bool ValidHFld(string sFld)
        {
            // Runs the same check against the history field names only.
            if (sFld == "")
                return false;

            return m_HFidDict.ContainsKey(sFld);
        }

        internal static void DumpSheet(string path, bool dumpValues=true, bool dumpFormulas=true)
        {
            // Writes the active sheet's non-empty formulas and values to the file at path, one
            // line each, tagged with row and column, and overwrites any existing file.
            Worksheet wSheet = AppX.GetWB().ActiveSheet as Worksheet;

            try
            {
                // Errors while opening or writing the file are swallowed, so a failed dump can
                // leave a partly written file.
                using (StreamWriter sw = new StreamWriter(path, false))
                {
                    // Cells are read from A1 to the used range's last row and column.
                    int rows = wSheet.UsedRange.Row + wSheet.UsedRange.Rows.Count - 1;
                    int cols = wSheet.UsedRange.Column + wSheet.UsedRange.Columns.Count - 1;


                    // Example: a used range of C5:E9 gives rows = 5 + 5 - 1 = 9 and cols = 3 + 3 -
                    // 1 = 5, so the loops cover A1:E9.
                    for( int row = 1; row <= rows; row++)
                    {
                        for( int col = 1; col <= cols; col++)
                        {
                            Range range = wSheet.Cells[row,col];

                            if( dumpFormulas )
                                  if (range.Formula != null && range.Formula.ToString() != "")
                                        sw.WriteLine("[{0},{1}].formula {2}",row,col,range.Formula.ToString());

                            if (dumpValues)
                                if (range.Value != null && range.Value.ToString() != "")
                                    sw.WriteLine("[{0},{1}].value   {2}",row,col,range.Value.ToString());
                        }

                    }
                }
            }
            catch (Exception )
            {
            }
        }

        internal static void MessageBox(string str)
        {
            // Wrapping Excel's window handle in a NativeWindow makes the dialog modal to Excel.
            // ReleaseHandle detaches it afterwards without closing Excel's window.
            NativeWindow wnd = new NativeWindow();
            wnd.AssignHandle(new IntPtr(AppX.GetApp().Hwnd));

            System.Windows.Forms.MessageBox.Show(wnd, str, EvvorioCaption );

            wnd.ReleaseHandle();
        }

        internal static DialogResult ErrorBox(string str)
        {
            NativeWindow wnd = new NativeWindow();
            wnd.AssignHandle(new IntPtr(AppX.GetApp().Hwnd));

            // The question is appended to every message, and No is the default button, so pressing
            // Enter keeps the message enabled.
            str += "\n\nDisable this error msg in the future?\n";
            DialogResult result = System.Windows.Forms.MessageBox.Show(wnd, str, EvvorioCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);

            wnd.ReleaseHandle();

            return result;
        }


        // Call this method from an VSTO Add in
        internal static string Version
        {
            get
            {
                // Returns the version of the assembly this code runs in, as text.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }


        internal static void CheckWorkbookRename()
        {
            try
            {
                // Runs only when the current workbook name has no table entry. It then looks for a
                // cell comment naming a table tracked under another workbook name, and registers
                // that table collection under the current name as well, leaving the old key in
                // place. It stops at the first match, and any error is logged.
                if (m_WBDict.ContainsKey(m_oWB.Name))
                    return;

                foreach (Worksheet sht in m_oWB.Worksheets)
                {
                    foreach (Comment cmt in sht.Comments)
                    {
                        string cName = EvvorioRange.ExtractName(cmt.Text(Type.Missing, Type.Missing, Type.Missing));
                        if( cName != null )
                        {
                            foreach( var entry in m_WBDict)
                            {
                                if( entry.Value.ContainsKey(cName))
                                {
                                    m_WBDict.Add(m_oWB.Name,entry.Value);
                                    return;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logging.Log(String.Format("Error:   App.CheckWorkbookRename() exception > {0}", ex.ToString()), Logging.Level.Information);
            }
        }
    }
}
