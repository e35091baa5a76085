namespace VelneDex
{
    partial class UCFidPriceData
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox2 = new System.Windows.Forms.GroupBox();
            PriceData = new System.Windows.Forms.ListView();
            groupBox2.SuspendLayout();
            this.SuspendLayout();

            groupBox2.Controls.Add(PriceData);
            groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            groupBox2.Location = new System.Drawing.Point(12, 2);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new System.Windows.Forms.Padding(6, 0, 6, 5);
            groupBox2.Size = new System.Drawing.Size(250, 104);
            groupBox2.TabIndex = 0;
            groupBox2.TabStop = false;
            groupBox2.Text = "Data Preview";

            PriceData.Dock = System.Windows.Forms.DockStyle.Fill;
            PriceData.Location = new System.Drawing.Point(13, 16);
            PriceData.Name = "PriceData";
            PriceData.Size = new System.Drawing.Size(200, 88);
            PriceData.TabIndex = 0;
            PriceData.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.PriceData_ItemSelChanged);
            PriceData.View = System.Windows.Forms.View.Details;
            PriceData.UseCompatibleStateImageBehavior = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(groupBox2);
            this.Name = "UCFidPriceData";
            this.MinimumSize = new System.Drawing.Size(300, 0);
            this.Size = new System.Drawing.Size(300, 334);
            groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ListView PriceData;
    }
}
