using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VelneDex
{
    /// <summary>
    /// The history table dialog: symbols, each with its own history fields, the interval
    /// settings, and the average and standard deviation rows. The field list shows the fields
    /// of the selected symbols; a change to it goes to those symbols (all of them when none is
    /// selected), and new symbols take the fields it shows.
    /// </summary>
    internal class FormHistory : FormTable, IFidConsumer
    {
        protected UCFidList m_fidList;
        protected UCInterval m_interval;
        protected CheckBox m_checkAverage;
        protected CheckBox m_checkStdDev;

        internal FormHistory(bool bShowFields) : this(bShowFields, "History", "History")
        {
        }

        protected FormHistory(bool bShowFields, string sTitle, string strRegKey) : base(sTitle, strRegKey)
        {
            m_fidList = new UCFidList { FidForm = new FormHistoryFids(), Name = "m_fidList", Size = new Size(150, 224), Visible = bShowFields };
            m_fidList.Defaults = new[] { "Close" };
            m_fidList.Consumer = this;
            m_interval = new UCInterval { Name = "m_interval" };
            m_checkAverage = new CheckBox { Name = "m_checkAverage", Text = "Show Average", Size = new Size(140, 24) };
            m_checkStdDev = new CheckBox { Name = "m_checkStdDev", Text = "Show Std Dev", Size = new Size(140, 24) };
            m_groupLayout.Controls.Add(m_checkAverage);
            m_groupLayout.Controls.Add(m_checkStdDev);
            m_checkAverage.Location = new Point(10, 66);
            m_checkStdDev.Location = new Point(10, 90);
            m_groupLayout.Height = 120;
            m_panelOptions.Controls.Add(m_fidList);
            m_panelOptions.Controls.Add(m_interval);
            m_symList.SelectionChanged += OnSymbolSelection;
            m_fidList.RegKey = strRegKey;
            m_interval.RegKey = strRegKey;
        }

        internal UCInterval.IntervalEnum IntervalUnit { get { return m_interval.IntervalUnit; } set { m_interval.IntervalUnit = value; } }
        internal int IntervalAmount { get { return m_interval.IntervalAmount; } set { m_interval.IntervalAmount = value; } }
        internal int Periods { get { return m_interval.Periods; } set { m_interval.Periods = value; } }
        internal UCInterval.OrderEnum Order { get { return m_interval.Order; } set { m_interval.Order = value; } }
        internal UCInterval.DaysEnum DaysSelection { get { return m_interval.DaysSelection; } set { m_interval.DaysSelection = value; } }
        internal RangeEnum RangeSelection { get { return m_interval.RangeSelection; } set { m_interval.RangeSelection = value; } }
        internal string BlankCode { get { return m_interval.BlankCode; } set { m_interval.BlankCode = value; } }
        internal bool ShowAverage { get { return m_checkAverage.Checked; } set { m_checkAverage.Checked = value; } }
        internal bool ShowStdDev { get { return m_checkStdDev.Checked; } set { m_checkStdDev.Checked = value; } }

        /// <summary>
        /// The range's start and, for a fixed range, its end, as OLE Automation dates; empty for
        /// the most recent periods.
        /// </summary>
        internal List<double> DateTimeList {
            get {
                return new[] { m_interval.StartDateTime, m_interval.EndDateTime }
                    .Where(d => d != default(DateTime)).Select(d => d.ToOADate()).ToList();
            }
            set {
                if (value != null && value.Count > 0) {
                    m_interval.StartDateTime = DateTime.FromOADate(value[0]);
                    m_interval.EndDateTime = DateTime.FromOADate(value[value.Count - 1]);
                }
            }
        }

        internal override List<PxSym> Symbols {
            get { return base.Symbols; }
            set {
                base.Symbols = value;
                if (value.Count > 0) {
                    ShowFieldsOf(m_symList.Items.Take(1).ToList());
                }
            }
        }

        internal void LoadFromReg(string regKey)
        {
            m_strRegKey = regKey;
            m_fidList.RegKey = regKey;
            m_interval.RegKey = regKey;
            LoadFromReg();
        }

        internal override void LoadFromReg()
        {
            base.LoadFromReg();
            m_fidList.LoadFromReg();
            m_interval.LoadFromReg();
            ShowAverage = m_regUser.GetBool(m_strRegKey, "ShowAverage", ShowAverage);
            ShowStdDev = m_regUser.GetBool(m_strRegKey, "ShowStdDev", ShowStdDev);
        }

        internal override void SaveToReg()
        {
            base.SaveToReg();
            m_fidList.SaveToReg();
            m_interval.SaveToReg();
            m_regUser.SetVal(m_strRegKey, "ShowAverage", ShowAverage);
            m_regUser.SetVal(m_strRegKey, "ShowStdDev", ShowStdDev);
        }

        /// <summary>
        /// New symbols take the fields the list shows.
        /// </summary>
        public override void SymResList(List<PxSym> list)
        {
            List<PxField> fields = m_fidList.InitialFields.Select(f => f.m_Baggage).ToList();
            foreach (PxSym sym in list) {
                sym.m_Fields = new List<PxField>(fields);
            }
            base.SymResList(list);
        }

        /// <summary>
        /// The change goes to the selected symbols, or to all of them when none is selected.
        /// </summary>
        public void FidsChanged()
        {
            List<Utils.SymListItem> items = m_symList.SelectedItems;
            foreach (Utils.SymListItem item in items.Count > 0 ? items : m_symList.Items) {
                item.m_Fields = m_fidList.ApplyChanges(item.m_Fields);
            }
        }

        private void OnSymbolSelection(object sender, EventArgs e)
        {
            List<Utils.SymListItem> selected = m_symList.SelectedItems;
            if (selected.Count > 0) {
                ShowFieldsOf(selected);
            }
        }

        /// <summary>
        /// The field list shows the given symbols' fields, dimming those they do not share.
        /// </summary>
        private void ShowFieldsOf(List<Utils.SymListItem> items)
        {
            m_fidList.Clear();
            foreach (Utils.SymListItem item in items) {
                m_fidList.Aggregate(item.m_Fields.Select(f => f.Clone()).ToList());
            }
        }
    }

    /// <summary>
    /// The forward curve dialog: the history dialog without average and standard deviation.
    /// </summary>
    internal class FormFwdCurve : FormHistory
    {
        internal FormFwdCurve(bool bShowFields) : base(bShowFields, "Forward Curve", "FwdCurve")
        {
            m_checkAverage.Visible = false;
            m_checkStdDev.Visible = false;
        }
    }
}
