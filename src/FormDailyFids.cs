/*
 * Fixed list of eight daily fields with OK and Cancel. OK, Enter or a double-click on an item
 * closes the dialog with OK, and Cancel or Escape closes it with Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VelneDex
{
    /// <summary>
    /// Picks one daily field; PopupDailyFids reads the choice from listBox1.
    /// </summary>
    internal class FormDailyFids : Form
    {
        internal ListBox listBox1;
        private Button m_buttonOK;
        private Button m_buttonCancel;

        internal FormDailyFids()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A double-click with no item selected leaves the dialog open.
        /// </summary>
        private void OnListDoubleClick(object sender, System.EventArgs e)
        {
            if (listBox1.SelectedIndex >= 0) {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void InitializeComponent()
        {
            listBox1 = new ListBox();
            m_buttonOK = new Button();
            m_buttonCancel = new Button();
            SuspendLayout();
            //
            // listBox1
            //
            listBox1.FormattingEnabled = true;
            listBox1.Items.AddRange(new object[] {
            "Date",
            "DateTime",
            "Open",
            "High",
            "Low",
            "Close",
            "Volume",
            "OpenInt"});
            listBox1.Location = new Point(3, 3);
            listBox1.Name = "listBox1";
            listBox1.Size = new Size(120, 108);
            listBox1.TabIndex = 0;
            listBox1.DoubleClick += new System.EventHandler(OnListDoubleClick);
            //
            // m_buttonOK
            //
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonOK.Location = new Point(3, 117);
            m_buttonOK.Name = "m_buttonOK";
            m_buttonOK.Size = new Size(58, 23);
            m_buttonOK.TabIndex = 1;
            m_buttonOK.Text = "OK";
            m_buttonOK.UseVisualStyleBackColor = true;
            //
            // m_buttonCancel
            //
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.Location = new Point(65, 117);
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.Size = new Size(58, 23);
            m_buttonCancel.TabIndex = 2;
            m_buttonCancel.Text = "Cancel";
            m_buttonCancel.UseVisualStyleBackColor = true;
            //
            // FormDailyFids
            //
            AcceptButton = m_buttonOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_buttonCancel;
            ClientSize = new Size(126, 143);
            Controls.Add(listBox1);
            Controls.Add(m_buttonOK);
            Controls.Add(m_buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "FormDailyFids";
            ShowInTaskbar = false;
            Text = "Field";
            ResumeLayout(false);
        }
    }
}
