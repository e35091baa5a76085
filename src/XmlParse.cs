/*
 * Builds lists of enums and functions from an XML tree, and a test class dumps that tree. XmlParse
 * walks the tree recursively in document order. Each Formats node adds enums whose choices come
 * from "value" attributes. Each Function node flagged for script or RTD use becomes an XmlFunction
 * with typed arguments and an optional band enum. An argument whose type names an enum resolves it
 * only through enums already added, so a Formats node must come before the functions that use it.
 * DumpXml loads a file, prints the parse and exercises one function's symbol building.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace VelneDex
{
	class XmlParse
	{
		internal System.Xml.XmlNode m_root=null;
		/// <summary>
		/// Passed to every XmlFunction this parser creates.
		/// </summary>
		internal bool m_bIsStudy=false;

		internal List<XmlFunction> m_listFuns = null;
		internal List<XmlArgEnum>  m_listEnums = null;


		/// <summary>
		/// Parsing runs at once, so both lists are complete when the constructor returns.
		/// </summary>
		internal XmlParse(System.Xml.XmlNode root,bool IsStudy)
		{
			m_root = root;
			m_bIsStudy = IsStudy;
			m_listFuns = new List<XmlFunction>();
			m_listEnums = new List<XmlArgEnum>();
			ParseNode(root,IsStudy);
		}


		/// <summary>
		/// Linear search that returns the first enum with an exact name match, or null if none
		/// matches.
		/// </summary>
		internal XmlArgEnum GetEnum(string enumName)
		{
			foreach(XmlArgEnum en in m_listEnums)
			{
				if(en.m_strName==enumName)
				{
					return en;
				}
			}
			return null;
		}

		/// <summary>
		/// Each child of the Formats node becomes one enum, named after that child's element name
		/// and typed "Int". Its choices are the "value" attributes of the child's own children, in
		/// order.
		/// </summary>
		private void ParseFormats(System.Xml.XmlNode node)
		{
			if(node==null)
			{
				return;
			}

			// An exception ends the loop, but enums already added stay in the list.
			try
			{
				for (System.Xml.XmlNode cNode = node.FirstChild; cNode != null; cNode = cNode.NextSibling)
				{
					XmlArgEnum xEnum = new XmlArgEnum(cNode.Name,"Int");
					for (System.Xml.XmlNode valueNode = cNode.FirstChild; valueNode != null; valueNode = valueNode.NextSibling)
					{
						// A comment or text node has no attributes.
						if (valueNode.Attributes == null)
							continue;
						foreach (System.Xml.XmlAttribute attrib in valueNode.Attributes)
						{
							if(attrib.Name=="value")
							{
								xEnum.Add(attrib.Value);
							}
						}
					}
					m_listEnums.Add(xEnum);
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// An Arg element is kept only if it has value, name and type attributes; attribMask
		/// defaults to "0". A type other than the four built-in names is looked up as an enum. If
		/// no enum has that name, the argument is dropped.
		/// </summary>
		private void ParseArgList(System.Xml.XmlNode node,XmlFunction fun)
		{
			if(node==null)
			{
				return;
			}
			try
			{
				for (System.Xml.XmlNode cNode = node.FirstChild; cNode != null; cNode = cNode.NextSibling)
				{
					if(cNode.Name=="Arg")
					{
						string dVal=null;
						string Name=null;
						string min=null;
						string max=null;
						string type=null;
						string attr=null;
						attr = "0";
						foreach (System.Xml.XmlAttribute aNode in cNode.Attributes)
						{
							switch(aNode.Name)
							{
								case "value":dVal=aNode.Value;break;
								case "name":Name=aNode.Value;break;
								case "min":min=aNode.Value;break;
								case "max":max=aNode.Value;break;
								case "type":type=aNode.Value;break;
								case "attribMask":attr=aNode.Value;break;
							}
						}
						if(dVal!=null && Name!=null && type!=null)
						{
							switch(type)
							{
							case "Integer":
								{
									FunArgInt arg = new FunArgInt(Name, dVal, min, max,attr);
									fun.ArgAdd(arg);
								}
								break;
							case "Real":
								{
									FunArgReal arg = new FunArgReal(Name, dVal, min, max,attr);
									fun.ArgAdd(arg);
								}
								break;
							case "Boolean":
								{
									FunArgBool arg = new FunArgBool(Name, dVal,attr);
									fun.ArgAdd(arg);
								}
								break;
							case "Text":
								{
									FunArgStr arg = new FunArgStr(Name, dVal,attr);
									fun.ArgAdd(arg);
								}
								break;
							

							default:
								{
									XmlArgEnum xEnum = GetEnum(type);
									if(xEnum!=null)
									{
										FunArgIntEnum argE = new FunArgIntEnum(Name, dVal,xEnum,attr);
										fun.ArgAdd(argE);
									}
								}
								break;
							}

						}
					}
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Collects the Name attributes of Band elements into an enum named after the mnemonic plus
		/// "_Band". For example, mnemonic BOLL with two named bands gives "BOLL_Band" with two
		/// choices and m_uiNBands = 2. With no named bands nothing changes.
		/// </summary>
		private void ParseBandList(System.Xml.XmlNode node,XmlFunction fun)
		{
			if(node==null)
			{
				return;
			}
			try
			{
				XmlArgEnum bEnum = new XmlArgEnum(fun.m_strMnemonic + "_Band", "Int");
				for (System.Xml.XmlNode cNode = node.FirstChild; cNode != null; cNode = cNode.NextSibling)
				{
					if(cNode.Name=="Band")
					{
						string Name=null;

						foreach (System.Xml.XmlAttribute aNode in cNode.Attributes)
						{
							if(aNode.Name=="Name")
							{
								Name=aNode.Value;
							}
						}
						if(Name!=null)
						{
							bEnum.Add(Name);
						}
					}
				}
				if (bEnum.m_listChoices.Count > 0)
				{
					m_listEnums.Add(bEnum);
					FunArgInt AArg = null;
					int ii;
					// Only arguments already added are searched, so an ArgList must come before
					// the BandList for its Band argument to be found. After a break, ii holds the
					// match; otherwise it equals Count.
					for(ii=0;ii<fun.m_listArgs.Count;ii++)
					{
						FunArg arg=fun.m_listArgs[ii];
						if(arg.m_strName=="Band")
						{
							AArg = (FunArgInt)arg;
							break;
						}
					}
					string Dflt;
					if(AArg==null)
						Dflt="0";
					else
						Dflt=AArg.m_dfltVal.ToString();
					// Keeps the existing Band argument's default and position by replacing it in
					// place. Without one, the argument is appended with default "0".
					FunArgIntEnum linksArg = new FunArgIntEnum("Band", Dflt,bEnum,"1");
					if (AArg == null)
						fun.ArgAdd(linksArg);
					else
						fun.m_listArgs[ii]=linksArg;
					fun.m_uiNBands = (uint)bEnum.m_listChoices.Count;
				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// The StudyID, Version, DockFlags, MasterFlags and Flags attributes are read but ignored.
		/// </summary>
		private void ParseFunction(System.Xml.XmlNode node,bool IsStudy)
		{
			if (node == null)
			{
				return;
			}
			try
			{
				string name = null;
				string mnemonic = null;
				string attribs="0";

				foreach (System.Xml.XmlAttribute aNode in node.Attributes)
				{
					switch (aNode.Name)
					{
						case "name":name=aNode.Value; break;
						case "mnemonic": mnemonic=aNode.Value; break;
						case "attribs": attribs=aNode.Value; break;
						case "StudyID": break;
						case "Version": break;
						case "DockFlags": break;
						case "MasterFlags": break;
						case "Flags": break;
					}
				}
				if (name == null || mnemonic == null || attribs == null)
				{
					return;
				}
				if (mnemonic == "NUMFLD") return;//Outputs num field value - not relevant

				uint attribInt;
				// Only a numeric attribs value is tested against bit 32. With attribs "33" (32+1)
				// the function is kept; with "1" it is skipped. The default "0" skips any function
				// that has no attribs attribute. A non-numeric value skips the test and keeps the
				// function.
				if (uint.TryParse(attribs, out attribInt))
				{
					//1 Thread safe
					//2 Asynchronous	
					//4 Fires event function
					//8 Volatile
					//16 Text function
					//32 Available to script/RTD
					if ((attribInt & 32) == 0) return;//Not available to RTD or Script
				}
				XmlFunction fun = new XmlFunction(name, mnemonic, attribs,IsStudy);
				// The function is listed before its children are parsed. The child parsers catch
				// their own exceptions, so a function whose ArgList fails part way stays listed
				// with the arguments added so far.
				m_listFuns.Add(fun);
				for (System.Xml.XmlNode cNode = node.FirstChild; cNode != null; cNode = cNode.NextSibling)
				{
					switch (cNode.Name)
					{
						case "Parms":break;//Ignored
						case "ArgList":ParseArgList(cNode,fun);break;
						case "BandList": ParseBandList(cNode, fun); break;
					}
				}
				fun.ArgAddSymbol(null);
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Formats and Function nodes are handled without descending into them further. Every other
		/// node is searched child by child in document order.
		/// </summary>
		private void ParseNode(System.Xml.XmlNode node,bool IsStudy)
		{
			if(node==null)
			{
				return;
			}
			try
			{
				if(node.Name=="Formats")
				{
					ParseFormats(node);
				}
				else if(node.Name=="Function")
				{
					ParseFunction(node, IsStudy);
				}
				else
				{
					for (System.Xml.XmlNode cNode = node.FirstChild; cNode != null; cNode = cNode.NextSibling)
					{
						ParseNode(cNode,IsStudy);
					}

				}
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Overwrites the file at the fixed path, writing enums first and then functions, with fmt
		/// passed to each.
		/// </summary>
		internal void Print(uint fmt=0)
		{
			StreamWriter fp = new StreamWriter("c:/VelneDex/VelneDex/parse.txt", false);
			foreach (XmlArgEnum en in m_listEnums)
			{
				en.Print(fp,fmt);
			}
			foreach (XmlFunction fun in m_listFuns)
			{
				fun.Print(fp,fmt);
			}
			fp.Close();
		}
		/// <summary>
		/// Returns the first function whose mnemonic matches exactly, or null if none does.
		/// </summary>
		internal XmlFunction FunctionFind(string mnemonic)
		{
			foreach (XmlFunction fun in m_listFuns)
			{
				if(fun.m_strMnemonic==mnemonic)
				{
					return fun;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Loads an XML file, runs the parser over it and can write an indented dump of the raw tree.
	/// </summary>
	class DumpXml
	{
		private System.Xml.XmlDocument m_doc=null;
		private System.Xml.XmlNode m_root=null;
		private XmlParse xmlParse = null;
		private string fileToLoad = @"c:/VelneDex/VelneDex/EvvorioStdFunctions.xml";

		/// <summary>
		/// Errors from Load reach the caller, because only the parser methods catch exceptions. The
		/// parser is run with IsStudy true.
		/// </summary>
		internal DumpXml(string path=null)
		{
			if(path!=null)
			{
				fileToLoad=path;
			}
			m_doc=new System.Xml.XmlDocument();
			m_doc.Load(fileToLoad);
			m_root = m_doc.DocumentElement;
			xmlParse = new XmlParse(m_root,true);
			xmlParse.Print(1);





			XmlFunction fun = xmlParse.FunctionFind("BOLL");
			if (fun != null)
			{
				string[] cmdVals = { "45", "exponential" };
				uint nBands = fun.BandCount();
				// Runs once per band index from 0 to BandCount minus 1, so no calls are made when
				// the function has no bands. The results are not kept.
				for (uint bnd = 0; bnd < nBands; bnd++)
				{
					fun.RtdSymbolGet("GOOG+$C$5+IBM", cmdVals, bnd);
					fun.RtdSymbolGet("$C$5",cmdVals, bnd);
					fun.RtdSymbolGet("C$5", cmdVals, bnd);
					fun.RtdSymbolGet("$C5", cmdVals, bnd);
					fun.RtdSymbolGet("$CAB$56789", cmdVals, bnd);
					fun.RtdSymbolGet("CAB$56789", cmdVals, bnd);
					fun.RtdSymbolGet("$CAB56789", cmdVals, bnd);
					fun.RtdSymbolGet("$CARBS$5", cmdVals, bnd);
					fun.RtdSymbolGet("CARBS$5", cmdVals, bnd);
					fun.RtdSymbolGet("$CARBS5", cmdVals, bnd);
					fun.RtdSymbolGet("$Z$5999999", cmdVals, bnd);
					fun.RtdSymbolGet("Z$5999999", cmdVals, bnd);
					fun.RtdSymbolGet("$Z5999999", cmdVals, bnd);
					fun.RtdSymbolGet("BOLL(\"&$CAB$56789&\",45,1,0,0,2)", cmdVals, bnd);//External reference inside quoted string
					fun.RtdSymbolGet("BOLL(GOOG+\"&$C$5&\"+IBM,45,1,0,2,2)", cmdVals, bnd);//For some functions External references have meaning.



					fun.RtdSymbolGetDefault(null, 0);
				}
			}
			// Every parsed function, not only BOLL, gets a default symbol and an argument
			// description.
			foreach (XmlFunction xmlFun in xmlParse.m_listFuns)
			{
				xmlFun.RtdSymbolGetDefault(null, 0);
				xmlFun.CallArgsDesc(true);
			}
		}
		/// <summary>
		/// Each attribute goes on its own line, indented eight spaces beyond the node's indent. An
		/// exception is written into the dump as text instead of being thrown.
		/// </summary>
		private void DumpAttributes(StreamWriter fp, System.Xml.XmlNode node,string indent="")
		{
			if(node==null)
			{
				return;
			}
			try
			{
				string atIndent = indent + "        ";
				foreach (System.Xml.XmlAttribute aNode in node.Attributes)
				{
					fp.WriteLine("{0}Attr {1} {2}",atIndent,aNode.Name.ToString(),aNode.Value.ToString());
				}
			}
			catch(Exception e)
			{
				fp.WriteLine(e.ToString());
			}
		}
		/// <summary>
		/// Depth-first walk that adds four spaces of indent per level, so each node's attributes
		/// are printed before its children.
		/// </summary>
		private void DumpNode(StreamWriter fp, System.Xml.XmlNode node, string indent = "")
		{
			if (node == null)
			{
				return;
			}
			try
			{
				fp.WriteLine("{0}Node {1}",indent,node.Name);
				DumpAttributes(fp, node, indent);
				string subIndent = indent + "    ";
				for (System.Xml.XmlNode cNode = node.FirstChild; cNode != null; cNode = cNode.NextSibling)
				{
					DumpNode(fp,cNode,subIndent);
				}
			}catch(Exception e)
			{
				fp.WriteLine(e.ToString());
			}
		}
		internal void Print()
		{
			StreamWriter fp=new StreamWriter("c:/VelneDex/VelneDex/dump.txt",false);
			DumpNode(fp, m_root, "");
			fp.Close();
		}

		/// <summary>
		/// Uses the default file path, then writes the raw tree dump after the parse output.
		/// </summary>
		internal static void Test()
		{
			DumpXml dp = new DumpXml();
			dp.Print();

		}
	}
	}
