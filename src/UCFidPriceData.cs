/*
 * Shows a short daily price history for one symbol in a details list view. SetSymbol resets the
 * list and, for a real symbol, ReqFidHist posts RequestFidHist to the UI thread, which asks
 * RtdClient for the last 20 days of the fields in m_sFids. An immediate answer is parsed at once.
 * Otherwise a modal FormWait blocks until FidHistCallback stores the text in m_strDates and closes
 * the dialog. FillPriceData then adds one row per date.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using VelneDex.Utils;

namespace VelneDex
{
    using VelneDex.Win;

    internal partial class UCFidPriceData : RtdControl
    {
        private string m_strDates;  // holds return of HISTDATES & FORMAT=INFO
        /// <summary>
        /// Non-null only while the wait dialog is open; FidHistCallback closes it through this
        /// field, and RequestFidHist will not open a second one while it is set.
        /// </summary>
        private FormWait m_formWait;

        public UCFidPriceData()
        {
            InitializeComponent();
            
            m_sFids = "Close,High,Low,Mid";
            m_sHistType = "HISTDATES";
            PreviewHgt = Height;
            m_formWait = null;
        }

        private void PriceData_ItemSelChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Any selection is undone at once, so rows never stay highlighted; the list is
            // display-only.
            if (e.IsSelected)
                e.Item.Selected = false;
        }

        public void SetSymbol(string sSym)
        {
            // Repeating the same symbol keeps the current rows and sends no new request.
            if (m_sSymbol == sSym) {    // no change
                return;
            }

            m_sSymbol = sSym;
            PriceData.Columns.Clear();
            PriceData.Items.Clear();
            // "N/P" shows one message column instead of data; a null symbol leaves the list empty.
            if (sSym == "N/P") {
                SetupInfoCols();
                PriceData.Items.Add("Not Permissioned.");
                return;
            }

            if (sSym == null) {
                return;
            }

            ReqFidHist();
        }

        protected void ReqFidHist()
        {
            m_strDates = null;
            if (m_sSymbol == null) {
                return;
            }

            // Reading Handle creates the window handle that BeginInvoke needs; the request then
            // runs later on the UI thread.
            IntPtr h = Handle;  // ensure have handle  
            BeginInvoke(new Action(RequestFidHist));
        }

        // must be called from UI thread! Called by ReqFidHist().
        protected void RequestFidHist()
        {
            const string fmt = @"yyyy-M-d";
            // The range runs from 20 days before today through today, both formatted as yyyy-M-d,
            // with the end date passed before the start date.
            DateTime dt1 = DateTime.Today.AddDays(-20);
            string t2 = DateTime.Today.ToString(fmt);
            string t1 = dt1.ToString(fmt);

            string intrvl = UCInterval.IntervalEnum.Daily.ToString();
            object vEx = RtdClient.Instance.GetValue(FidHistCallback, false, "INFO", m_sHistType, m_sSymbol, intrvl, "1", t2, t1, "24", 0, m_sFids);
            if (vEx != null && vEx.ToString() != "Wait") { // data returned
                m_strDates = vEx.ToString();
            }
            else if (m_formWait == null) { // wait for topic completion
                m_formWait = new FormWait();
                // Blocks until FidHistCallback sets DialogResult to OK; closing the dialog any
                // other way, or a null result, returns without filling the list.
                m_formWait.ShowDialog(this);
                DialogResult result = m_formWait.DialogResult;
                m_formWait.Dispose();
                m_formWait = null;
                if (result != DialogResult.OK || (m_strDates == null)) {
                    return;
                }
            }

            FillPriceData(m_strDates);
        }

        private void FillPriceData(string csDates)
        {
            if (m_strDates == null || m_strDates == "") {
                SetupInfoCols();
                PriceData.Items.Add("No Data Available.");
                return;
            }

            var info = CultureInfo.InvariantCulture;
            SetupCols(m_sFids);
            // Entries are split on the invariant culture's list separator, and each entry looks
            // like "date(v1_v2_...)".
            char sep = info.TextInfo.ListSeparator[0];
            string[] rgdates = m_strDates.Split(sep);
            foreach (string str in rgdates) {
                // Dates (with) data on subsequent dates
                string[] rgdta = str.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);    // Date/Data
                char[] rgsep = { '_' };

                // The date part is parsed as an OLE Automation date number and shown as M/d/yy.
                DateTime dt = DateTime.FromOADate(StrX.GetDbl(rgdta[0]));
                var val = dt.ToString("M/d/yy");
                var item = PriceData.Items.Add(val);

                // Values become sub-items in order, so they match the field columns by position;
                // an entry without parentheses gives a date-only row.
                if (rgdta.Count() > 1) {
                    string[] fids;
                    fids = rgdta[1].Split(rgsep, StringSplitOptions.RemoveEmptyEntries);
                    for (long i = 0; i < fids.Count(); i++) {
                        item.SubItems.Add(fids[i]);
                    }
                }
            }
        }

        // Must be Here; unlike Excel objects, Controls are disposed even in Hide()
        private void SetupInfoCols()
        {
            ColumnHeader header = new ColumnHeader();
            header.Text = "Info Msg";
            header.Width = 400;
            PriceData.Columns.Add(header);
        }

        // Must be Here; unlike Excel objects, Controls are disposed even in Hide()
        private void SetupCols(string sFids)
        {
            ColumnHeader header = new ColumnHeader();
            header.Text = "Date";
            header.Width = 50;
            PriceData.Columns.Add(header);

            // The Date column is 50 wide and each field column 70 wide; the default
            // "Close,High,Low,Mid" gives five columns in all.
            var fids = sFids.Split(',');
            for (long i = 0; i < fids.Count(); i++) {
                header = new ColumnHeader();
                header.Text = fids[i];
                header.Width = 70;
                PriceData.Columns.Add(header);
            }
        }

        private void FidHistCallback(string topicKey, object topicValue)
        {
            if (RtdInvokeDone(FidHistCallback, topicKey, topicValue)) {
                return;                         // invocation, just return
            }

            // Calls not handled by RtdInvokeDone store the value and, if the wait dialog is open,
            // mark it OK and close it via BeginInvoke.
            m_strDates = topicValue.ToString(); //dates
            if (m_formWait != null) {
                m_formWait.DialogResult = DialogResult.OK;
                Action act = new Action(m_formWait.Close);
                BeginInvoke(act);
            }
        }

        protected void MessageBox(params object[] values)
        {
            string msg = string.Join(" ", values);
            // Short messages get twice their shortfall in spaces: with a 10-character caption, len
            // is 15, so a 5-character message gets 20 spaces.
            int len = AppX.EvvorioCaption.Length + 5;   // len plus some
            if (msg.Length < len) {
                msg += new String(' ', 2 * (len - msg.Length));
            }

            System.Windows.Forms.MessageBox.Show(this, msg, AppX.EvvorioCaption);
        }

        #region Properties
        internal string m_sSymbol { get; set; }

        /// <summary>
        /// Comma-separated field names; they set both the request sent to RtdClient and the list
        /// columns.
        /// </summary>
        internal string m_sFids { get; set; }
        internal string m_sHistType { get; set; }
        internal int PreviewHgt { get; set; }   // Control default height for resizes
        #endregion
    }
}
