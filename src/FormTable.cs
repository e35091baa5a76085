/*
 * Base dialog shared by the table dialogs. It builds the symbol search, the symbol list, the
 * options panel, the data preview and the buttons; subclasses add their own controls to the
 * options panel and extend LoadFromReg and SaveToReg. ShowDialogWithSearch loads the search
 * settings from the registry key before showing the dialog and saves them afterwards. The caption
 * reads Create until AddDeleteButton marks the dialog as one that modifies an existing table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VelneDex.Utils;

namespace VelneDex
{
    /// <summary>
    /// What the table dialogs share: the symbol search, the chosen symbols, the data preview,
    /// the layout, and OK / Cancel / Delete. Each dialog adds its own controls to m_panelOptions.
    /// </summary>
    internal class FormTable : ModalForm, IParForm
    {
        private readonly string m_sTitle;
        protected string m_strRegKey;
        protected RegUser m_regUser = new RegUser();

        protected UCDrilldown2 m_drilldown;
        protected UCSymList m_symList;
        protected UCFidPriceData m_preview;
        protected FlowLayoutPanel m_panelOptions;
        protected GroupBox m_groupLayout;
        private RadioButton m_radioVertical;
        private RadioButton m_radioHorizontal;
        private TableLayoutPanel m_tableMain;
        private TableLayoutPanel m_tableRight;
        private FlowLayoutPanel m_panelButtons;
        private Button m_buttonOK;
        private Button m_buttonCancel;
        private Button m_buttonDelete;

        internal FormTable(string sTitle, string strRegKey)
        {
            m_sTitle = sTitle;
            m_strRegKey = strRegKey;
            InitializeComponent();
            Text = "Create " + m_sTitle;
            // Set after InitializeComponent, because that is where the drilldown is created.
            m_drilldown.m_ParForm = this;
        }

        internal virtual List<PxSym> Symbols {
            get { return m_symList.Symbols; }
            set { m_symList.Symbols = value; }
        }

        internal LayoutOrientation Orientation {
            get { return m_radioHorizontal.Checked ? LayoutOrientation.SymbolsHorizontal : LayoutOrientation.SymbolsVertical; }
            set {
                m_radioHorizontal.Checked = value == LayoutOrientation.SymbolsHorizontal;
                m_radioVertical.Checked = !m_radioHorizontal.Checked;
            }
        }

        /// <summary>
        /// For an existing table: the dialog modifies it, and Delete removes it.
        /// </summary>
        internal void AddDeleteButton()
        {
            Text = "Modify " + m_sTitle;
            // Delete closes the dialog with DialogResult.No, so the caller can tell it apart from
            // OK and Cancel.
            m_buttonDelete.Visible = true;
        }

        internal virtual void LoadFromReg()
        {
            // A missing or unparsable value leaves the layout unchanged, which is vertical unless
            // it was already set.
            if (Enum.TryParse(m_regUser.GetString(m_strRegKey, "Layout"), out LayoutOrientation layout)) {
                Orientation = layout;
            }
        }

        internal virtual void SaveToReg()
        {
            m_regUser.SetVal(m_strRegKey, "Layout", Orientation.ToString());
        }

        internal DialogResult ShowDialogWithSearch(IWin32Window owner)
        {
            m_drilldown.RegKey = m_strRegKey;
            m_drilldown.LoadFromReg();
            SetModalFormLocation();
            DialogResult result = ShowDialog(owner);
            // Saved whatever the dialog returns, Cancel included.
            m_drilldown.SaveToReg(true);
            return result;
        }

        /// <summary>
        /// The symbols chosen in the search.
        /// </summary>
        public virtual void SymResList(List<PxSym> list)
        {
            m_symList.Add(list, true);
        }

        public void SetDataPreview(bool b)
        {
            m_preview.Visible = b;
        }

        public void SetPreviewSym(string cs)
        {
            // The symbol is dropped while the preview is hidden.
            if (m_preview.Visible) {
                m_preview.SetSymbol(cs);
            }
        }

        /// <summary>
        /// The buttons flow right to left, so Cancel sits rightmost, then OK, then Delete. The
        /// search column is fixed at 380 pixels and the preview row at 150.
        /// </summary>
        private void InitializeComponent()
        {
            m_tableMain = new TableLayoutPanel();
            m_tableRight = new TableLayoutPanel();
            m_drilldown = new UCDrilldown2();
            m_symList = new UCSymList();
            m_preview = new UCFidPriceData();
            m_panelOptions = new FlowLayoutPanel();
            m_groupLayout = new GroupBox();
            m_radioVertical = new RadioButton();
            m_radioHorizontal = new RadioButton();
            m_panelButtons = new FlowLayoutPanel();
            m_buttonOK = new Button();
            m_buttonCancel = new Button();
            m_buttonDelete = new Button();
            SuspendLayout();
            //
            // m_tableMain: the search left, the table's settings right, the buttons below
            //
            m_tableMain.ColumnCount = 2;
            m_tableMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 380F));
            m_tableMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_tableMain.RowCount = 2;
            m_tableMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            m_tableMain.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_tableMain.Controls.Add(m_drilldown, 0, 0);
            m_tableMain.Controls.Add(m_tableRight, 1, 0);
            m_tableMain.Controls.Add(m_panelButtons, 0, 1);
            m_tableMain.SetColumnSpan(m_panelButtons, 2);
            m_tableMain.Dock = DockStyle.Fill;
            m_tableMain.Name = "m_tableMain";
            //
            // m_tableRight
            //
            m_tableRight.ColumnCount = 1;
            m_tableRight.RowCount = 3;
            m_tableRight.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            m_tableRight.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            m_tableRight.RowStyles.Add(new RowStyle(SizeType.Absolute, 150F));
            m_tableRight.Controls.Add(m_symList, 0, 0);
            m_tableRight.Controls.Add(m_panelOptions, 0, 1);
            m_tableRight.Controls.Add(m_preview, 0, 2);
            m_tableRight.Dock = DockStyle.Fill;
            m_tableRight.Name = "m_tableRight";
            //
            // m_drilldown, m_symList, m_preview
            //
            m_drilldown.Dock = DockStyle.Fill;
            m_drilldown.Name = "m_drilldown";
            m_symList.Dock = DockStyle.Fill;
            m_symList.Name = "m_symList";
            m_preview.Dock = DockStyle.Fill;
            m_preview.Name = "m_preview";
            //
            // m_panelOptions
            //
            m_panelOptions.AutoSize = true;
            m_panelOptions.Dock = DockStyle.Fill;
            m_panelOptions.Name = "m_panelOptions";
            m_panelOptions.Controls.Add(m_groupLayout);
            //
            // m_groupLayout
            //
            m_groupLayout.Controls.Add(m_radioVertical);
            m_groupLayout.Controls.Add(m_radioHorizontal);
            m_groupLayout.Name = "m_groupLayout";
            m_groupLayout.Size = new Size(150, 70);
            m_groupLayout.Text = "Layout";
            m_radioVertical.Checked = true;
            m_radioVertical.Location = new Point(10, 18);
            m_radioVertical.Name = "m_radioVertical";
            m_radioVertical.Size = new Size(135, 20);
            m_radioVertical.Text = "Symbols Vertical";
            m_radioHorizontal.Location = new Point(10, 42);
            m_radioHorizontal.Name = "m_radioHorizontal";
            m_radioHorizontal.Size = new Size(135, 20);
            m_radioHorizontal.Text = "Symbols Horizontal";
            //
            // m_panelButtons
            //
            m_panelButtons.AutoSize = true;
            m_panelButtons.Dock = DockStyle.Fill;
            m_panelButtons.FlowDirection = FlowDirection.RightToLeft;
            m_panelButtons.Name = "m_panelButtons";
            m_panelButtons.Controls.Add(m_buttonCancel);
            m_panelButtons.Controls.Add(m_buttonOK);
            m_panelButtons.Controls.Add(m_buttonDelete);
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonOK.Name = "m_buttonOK";
            m_buttonOK.Size = new Size(75, 23);
            m_buttonOK.Text = "OK";
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.Size = new Size(75, 23);
            m_buttonCancel.Text = "Cancel";
            m_buttonDelete.DialogResult = DialogResult.No;
            m_buttonDelete.Name = "m_buttonDelete";
            m_buttonDelete.Size = new Size(75, 23);
            m_buttonDelete.Text = "Delete";
            m_buttonDelete.Visible = false;
            //
            // FormTable
            //
            AcceptButton = m_buttonOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_buttonCancel;
            ClientSize = new Size(900, 600);
            Controls.Add(m_tableMain);
            MinimizeBox = false;
            Name = "FormTable";
            ShowIcon = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
        }
    }
}
