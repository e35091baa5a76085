namespace VelneDex
{
    partial class FormHistoryFids
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_listBoxFIDs = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_listBoxFIDs
            // 
            this.m_listBoxFIDs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_listBoxFIDs.FormattingEnabled = true;
            this.m_listBoxFIDs.Items.AddRange(new object[] {
            "Open",
            "High",
            "Low",
            "Close",
            "Volume",
            "OpenInt"});
            this.m_listBoxFIDs.Location = new System.Drawing.Point(3, 2);
            this.m_listBoxFIDs.Name = "m_listBoxFIDs";
            this.m_listBoxFIDs.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.m_listBoxFIDs.Size = new System.Drawing.Size(75, 82);
            this.m_listBoxFIDs.TabIndex = 0;
            this.m_listBoxFIDs.Click += new System.EventHandler(this.OnListboxClick);
            this.m_listBoxFIDs.DoubleClick += new System.EventHandler(this.OnClickAdd);
            this.m_listBoxFIDs.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnListboxKeyPress);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(3, 90);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Add";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.OnClickAdd);
            // 
            // FormHistoryFids
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(116, 119);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.m_listBoxFIDs);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(16, 38);
            this.Name = "FormHistoryFids";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Fields";
            this.Deactivate += new System.EventHandler(this.OnFormDeactivate);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox m_listBoxFIDs;
        private System.Windows.Forms.Button button1;
    }
}
