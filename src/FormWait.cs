/*
 * Shows a fixed waiting message with one Cancel button, also bound to Escape. The control box is
 * hidden, so the title bar has no close button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VelneDex
{
    /// <summary>
    /// Modal box shown while a reply is awaited. Whoever receives the reply sets DialogResult
    /// to OK and closes it; the user's Cancel closes it with Cancel.
    /// </summary>
    internal class FormWait : Form
    {
        private Label m_label;
        private Button m_buttonCancel;

        internal FormWait()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            m_label = new Label();
            m_buttonCancel = new Button();
            SuspendLayout();
            //
            // m_label
            //
            m_label.Location = new Point(12, 15);
            m_label.Name = "m_label";
            m_label.Size = new Size(206, 20);
            m_label.Text = "Waiting for data...";
            m_label.TextAlign = ContentAlignment.MiddleCenter;
            //
            // m_buttonCancel
            //
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.Location = new Point(78, 45);
            m_buttonCancel.Name = "m_buttonCancel";
            m_buttonCancel.Size = new Size(75, 23);
            m_buttonCancel.TabIndex = 0;
            m_buttonCancel.Text = "Cancel";
            m_buttonCancel.UseVisualStyleBackColor = true;
            //
            // FormWait
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_buttonCancel;
            ClientSize = new Size(230, 80);
            ControlBox = false;
            Controls.Add(m_label);
            Controls.Add(m_buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "FormWait";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = AppX.EvvorioCaption;
            ResumeLayout(false);
        }
    }
}
