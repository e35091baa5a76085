/*
 * Two UI contracts: one asks the user for a FID and parses FID names, the other receives symbol
 * results and controls the data preview.
 */
namespace VelneDex
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using VelneDex.Utils;

    //--------------------------------------------------
    // form shell: ask user for a FID
    //--------------------------------------------------
    internal interface IFidForm
    {
        /// <summary>
        /// The callback receives the chosen FID; bAlignRight defaults to false when omitted.
        /// </summary>
        void ShowAsDropdown(Control parent, Point position, IFidCallback callback, bool bAlignRight = false);
        void ShowAsPopup(Control parent, IFidCallback callback);

        PxField FromString(string strName);
        bool ValidateFidName(string strName);
    }

    internal interface IParForm
    {
        void SymResList(List<PxSym> list);
        void SetDataPreview(bool b);
        void SetPreviewSym(string cs);
    }
}
