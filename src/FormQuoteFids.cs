/*
 * Picker for quote fields, opened from a field list. It stores the caller's callback and shows
 * itself modally. Add or a double-click turns each selected name into a field through a new
 * TableQuote, passes each field to the callback, then closes with OK.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VelneDex
{
    /// <summary>
    /// The picker for quote fields: the quote, cash grains and rack fields that AppX.ValidQFld
    /// accepts. A double-click or Add hands each selected field to the callback.
    /// </summary>
    internal class FormQuoteFids : Form, IFidForm
    {
        private ListBox m_listBoxFIDs;
        private Button m_buttonAdd;
        private IFidCallback m_FidCallback;

        internal FormQuoteFids()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows a new instance rather than this one. With bAlignRight the form's right edge, not
        /// its left, sits at position.X.
        /// </summary>
        public void ShowAsDropdown(Control parent, Point position, IFidCallback callback, bool bAlignRight = false)
        {
            FormQuoteFids form = new FormQuoteFids();
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(position.X - (bAlignRight ? form.Width : 0), position.Y);
            form.ShowAsPopup(parent, callback);
        }

        public void ShowAsPopup(Control parent, IFidCallback callback)
        {
            m_FidCallback = callback;
            ShowDialog(parent);
        }

        public PxField FromString(string strName)
        {
            return new TableQuote().FldFromString(strName);
        }

        public bool ValidateFidName(string strName)
        {
            return AppX.ValidQFld(strName);
        }

        /// <summary>
        /// With nothing selected, no field is passed, but the form still closes with OK.
        /// </summary>
        private void OnClickAdd(object sender, EventArgs e)
        {
            foreach (object item in m_listBoxFIDs.SelectedItems) {
                m_FidCallback.OnNewFid(FromString(item.ToString()));
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            m_listBoxFIDs = new ListBox();
            m_buttonAdd = new Button();
            SuspendLayout();
            //
            // m_listBoxFIDs
            //
            m_listBoxFIDs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_listBoxFIDs.Items.AddRange(AppX.QuoteFids.Concat(AppX.CashGrainsFids).Concat(AppX.RackFids).ToArray<object>());
            m_listBoxFIDs.Location = new Point(3, 3);
            m_listBoxFIDs.Name = "m_listBoxFIDs";
            m_listBoxFIDs.SelectionMode = SelectionMode.MultiExtended;
            m_listBoxFIDs.Size = new Size(160, 264);
            m_listBoxFIDs.TabIndex = 0;
            m_listBoxFIDs.DoubleClick += new EventHandler(OnClickAdd);
            //
            // m_buttonAdd
            //
            m_buttonAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            m_buttonAdd.Location = new Point(3, 273);
            m_buttonAdd.Name = "m_buttonAdd";
            m_buttonAdd.Size = new Size(75, 23);
            m_buttonAdd.TabIndex = 1;
            m_buttonAdd.Text = "Add";
            m_buttonAdd.UseVisualStyleBackColor = true;
            m_buttonAdd.Click += new EventHandler(OnClickAdd);
            //
            // FormQuoteFids
            //
            AcceptButton = m_buttonAdd;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(166, 299);
            Controls.Add(m_listBoxFIDs);
            Controls.Add(m_buttonAdd);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormQuoteFids";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Fields";
            ResumeLayout(false);
        }
    }
}
