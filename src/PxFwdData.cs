/*
 * Holds a list of PxSym symbols, reads and writes them as PxSym children of a "HistData" element,
 * totals their field counts, and reports whether any symbol's currency or unit conversion returns
 * true.
 */
using System.Collections.Generic;
using System.Xml;
using System.Runtime.CompilerServices ;


namespace VelneDex
{
	class PxFwdData
	{
		internal List<PxSym> m_Syms=new List<PxSym>() ;

		internal PxFwdData()
		{
		}
		internal PxFwdData(List<PxSym> Syms)
		{
			m_Syms = Syms;
		}

		internal void LoadXml(XmlNode node)
		{
			PxSym sym;
			XmlNodeList HisNodes = node["HistData"].SelectNodes("PxSym");
			foreach (XmlNode hNode in HisNodes)
			{
				// Each symbol is built with empty arguments and then filled from its own PxSym
				// node.
				sym = new PxSym("", null, null, null, null, null, null, null, null, null, 0.0, null);
				sym.LoadXml(hNode);
				m_Syms.Add(sym);
			}
		}
		internal void StoreXml(XmlNode node)
		{
			XmlElement hNode = XmlX.InsTag(node, "HistData");
			foreach(PxSym sym in m_Syms)
			{
				sym.StoreXml(hNode);
			}
		}
		internal int TotCnt()
		{
			int cnt = 0;
			foreach (PxSym sym in m_Syms)
			{
				cnt+=sym.FieldCnt();
			}
			return cnt;
		}
		internal bool CnvrtCur()
		{
			// Stops at the first symbol that returns true, so the symbols after it are not called.
			foreach (PxSym sym in m_Syms)
			{
				if (sym.CnvrtCur()) return true;
			}
			return false;
		}
		internal bool CnvrtUnit()
		{
			foreach (PxSym sym in m_Syms)
			{
				if (sym.CnvrtUnit()) return true;
			}
			return false;
		}
		internal void Clear()
		{
			m_Syms.Clear();
		}


  }
}
