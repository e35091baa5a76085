/*
 * Quote table dialog that adds one field list to the shared dialog's options panel. The list
 * starts from four default quote fields and keeps its choices in the registry under the dialog's
 * key.
 */
using System.Collections.Generic;
using System.Drawing;

namespace VelneDex
{
    /// <summary>
    /// The quote table dialog: symbols and the quote fields shown for each of them.
    /// </summary>
    internal class FormQuote : FormTable
    {
        protected UCFidList m_fidList;

        internal FormQuote() : this("Quote", "Quote")
        {
        }

        /// <summary>
        /// Subclasses pass their own title and registry key, which set the dialog's caption and
        /// where its layout and fields are stored.
        /// </summary>
        protected FormQuote(string sTitle, string strRegKey) : base(sTitle, strRegKey)
        {
            m_fidList = new UCFidList { FidForm = new FormQuoteFids(), Name = "m_fidList", Size = new Size(200, 190) };
            m_fidList.RegKey = strRegKey;
            m_fidList.Defaults = new[] { "Last", "Change", "High", "Low" };
            m_panelOptions.Controls.Add(m_fidList);
        }

        internal List<PxField> Fids {
            get { return m_fidList.Fids; }
            set { m_fidList.Fids = value; }
        }

        internal override void LoadFromReg()
        {
            base.LoadFromReg();
            m_fidList.LoadFromReg();
        }

        internal override void SaveToReg()
        {
            base.SaveToReg();
            m_fidList.SaveToReg();
        }
    }
}
