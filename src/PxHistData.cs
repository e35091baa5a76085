/*
 * Keeps a list of PxSym symbols, loads and saves them as PxSym children of a HistData element,
 * sums their field counts, and runs currency or unit conversion over them.
 */
using System.Xml;
using System.Collections.Generic;

//Major History Data Structure Managment

namespace VelneDex
{
    internal class PxHistData
    { // History Data
        internal List<PxSym> m_Syms = new List<PxSym>(); // have for each symbol

        internal PxHistData() { }
        /// <summary>
        /// Stores the caller's list itself, not a copy.
        /// </summary>
        internal PxHistData(List<PxSym> Syms) { m_Syms = Syms; }

        internal void LoadXml(XmlNode node)
        {
            PxSym Sym;
            // Appends to m_Syms without clearing it, so call Clear first to avoid duplicates; a
            // missing HistData child makes the indexer return null.
            foreach(XmlNode n in node["HistData"].SelectNodes("PxSym"))
            {
                Sym = new PxSym("", null, null, null, null, null, null, null, null, null, 0, null);
                Sym.LoadXml(n);
                m_Syms.Add(Sym);
            }
        }
        internal void StoreXml(XmlNode node)
        {
            XmlElement histData = XmlX.InsTag(node,"HistData");
            foreach(PxSym s in m_Syms)
            {
                s.StoreXml(histData);
            }
        }
        internal int TotCnt()
        { // total count of fields in all Symbols
            int Sz=0;
            foreach(PxSym S in m_Syms) Sz += S.FieldCnt();
            return Sz;
        }
        internal bool CnvrtCur()
        { // convert the currency
            foreach (PxSym S in m_Syms)
                if (S.CnvrtCur()) return true;
            return false;
        } //() CnvrtCur
        internal bool CnvrtUnit()
        { // convert the units
            foreach (PxSym S in m_Syms)
                if (S.CnvrtUnit()) return true;
            return false;
        }
        internal void Clear() { m_Syms.Clear(); }
    }
}
