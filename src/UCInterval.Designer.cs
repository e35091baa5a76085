namespace VelneDex
{
    partial class UCInterval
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
            this.components = new System.ComponentModel.Container();
            this.m_groupBox1 = new System.Windows.Forms.GroupBox();
            this.m_labelDays = new System.Windows.Forms.Label();
            this.m_comboDays = new System.Windows.Forms.ComboBox();
            this.m_labelRange = new System.Windows.Forms.Label();
            this.m_comboFill = new System.Windows.Forms.ComboBox();
            this.m_labelFill = new System.Windows.Forms.Label();
            this.m_comboBlanks = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_timeEnd = new System.Windows.Forms.DateTimePicker();
            this.m_dateEnd = new System.Windows.Forms.DateTimePicker();
            this.m_labelEnd = new System.Windows.Forms.Label();
            this.m_timeStart = new System.Windows.Forms.DateTimePicker();
            this.m_dateStart = new System.Windows.Forms.DateTimePicker();
            this.m_labelStart = new System.Windows.Forms.Label();
            this.m_comboOrder = new System.Windows.Forms.ComboBox();
            this.m_labelOrder = new System.Windows.Forms.Label();
            this.m_textPeriods = new System.Windows.Forms.TextBox();
            this.m_labelPeriods = new System.Windows.Forms.Label();
            this.m_comboRange = new System.Windows.Forms.ComboBox();
            this.m_comboInterval = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_groupBox1
            // 
            this.m_groupBox1.Controls.Add(this.m_labelDays);
            this.m_groupBox1.Controls.Add(this.m_comboDays);
            this.m_groupBox1.Controls.Add(this.m_labelRange);
            this.m_groupBox1.Controls.Add(this.m_comboFill);
            this.m_groupBox1.Controls.Add(this.m_labelFill);
            this.m_groupBox1.Controls.Add(this.m_comboBlanks);
            this.m_groupBox1.Controls.Add(this.label2);
            this.m_groupBox1.Controls.Add(this.m_timeEnd);
            this.m_groupBox1.Controls.Add(this.m_dateEnd);
            this.m_groupBox1.Controls.Add(this.m_labelEnd);
            this.m_groupBox1.Controls.Add(this.m_timeStart);
            this.m_groupBox1.Controls.Add(this.m_dateStart);
            this.m_groupBox1.Controls.Add(this.m_labelStart);
            this.m_groupBox1.Controls.Add(this.m_comboOrder);
            this.m_groupBox1.Controls.Add(this.m_labelOrder);
            this.m_groupBox1.Controls.Add(this.m_textPeriods);
            this.m_groupBox1.Controls.Add(this.m_labelPeriods);
            this.m_groupBox1.Controls.Add(this.m_comboRange);
            this.m_groupBox1.Controls.Add(this.m_comboInterval);
            this.m_groupBox1.Controls.Add(this.label1);
            this.m_groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_groupBox1.Location = new System.Drawing.Point(0, 0);
            this.m_groupBox1.Name = "m_groupBox1";
            this.m_groupBox1.Size = new System.Drawing.Size(243, 224);
            this.m_groupBox1.TabIndex = 0;
            this.m_groupBox1.TabStop = false;
            this.m_groupBox1.Text = "Time";
            // 
            // m_labelDays
            // 
            this.m_labelDays.AutoSize = true;
            this.m_labelDays.Location = new System.Drawing.Point(6, 190);
            this.m_labelDays.Name = "m_labelDays";
            this.m_labelDays.Size = new System.Drawing.Size(34, 13);
            this.m_labelDays.TabIndex = 19;
            this.m_labelDays.Text = "Days:";
            this.m_labelDays.Visible = false;
            // 
            // m_comboDays
            // 
            this.m_comboDays.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboDays.FormattingEnabled = true;
            this.m_comboDays.Items.AddRange(new object[] {
            "Trading Days",
            "Weekdays With Holidays",
            "Calendar Days (7-day)"});
            this.m_comboDays.Location = new System.Drawing.Point(57, 187);
            this.m_comboDays.Name = "m_comboDays";
            this.m_comboDays.Size = new System.Drawing.Size(174, 21);
            this.m_comboDays.TabIndex = 18;
            this.m_comboDays.Visible = false;
            this.m_comboDays.SelectedIndexChanged += new System.EventHandler(this.OnDaysChange);
            // 
            // m_labelRange
            // 
            this.m_labelRange.AutoSize = true;
            this.m_labelRange.Location = new System.Drawing.Point(6, 47);
            this.m_labelRange.Name = "m_labelRange";
            this.m_labelRange.Size = new System.Drawing.Size(42, 13);
            this.m_labelRange.TabIndex = 17;
            this.m_labelRange.Text = "Range:";
            // 
            // m_comboFill
            // 
            this.m_comboFill.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboFill.FormattingEnabled = true;
            this.m_comboFill.Location = new System.Drawing.Point(57, 158);
            this.m_comboFill.Name = "m_comboFill";
            this.m_comboFill.Size = new System.Drawing.Size(174, 21);
            this.m_comboFill.TabIndex = 16;
            // 
            // m_labelFill
            // 
            this.m_labelFill.AutoSize = true;
            this.m_labelFill.Location = new System.Drawing.Point(6, 161);
            this.m_labelFill.Name = "m_labelFill";
            this.m_labelFill.Size = new System.Drawing.Size(22, 13);
            this.m_labelFill.TabIndex = 15;
            this.m_labelFill.Text = "Fill:";
            // 
            // m_comboBlanks
            // 
            this.m_comboBlanks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboBlanks.FormattingEnabled = true;
            this.m_comboBlanks.Location = new System.Drawing.Point(57, 129);
            this.m_comboBlanks.Name = "m_comboBlanks";
            this.m_comboBlanks.Size = new System.Drawing.Size(174, 21);
            this.m_comboBlanks.TabIndex = 14;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 132);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "Blanks:";
            // 
            // m_timeEnd
            // 
            this.m_timeEnd.CustomFormat = "hh:mm tt";
            this.m_timeEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_timeEnd.Location = new System.Drawing.Point(162, 101);
            this.m_timeEnd.Name = "m_timeEnd";
            this.m_timeEnd.ShowUpDown = true;
            this.m_timeEnd.Size = new System.Drawing.Size(70, 20);
            this.m_timeEnd.TabIndex = 10;
            // 
            // m_dateEnd
            // 
            this.m_dateEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_dateEnd.Location = new System.Drawing.Point(57, 101);
            this.m_dateEnd.Name = "m_dateEnd";
            this.m_dateEnd.Size = new System.Drawing.Size(103, 20);
            this.m_dateEnd.TabIndex = 9;
            // 
            // m_labelEnd
            // 
            this.m_labelEnd.AutoSize = true;
            this.m_labelEnd.Location = new System.Drawing.Point(6, 104);
            this.m_labelEnd.Name = "m_labelEnd";
            this.m_labelEnd.Size = new System.Drawing.Size(29, 13);
            this.m_labelEnd.TabIndex = 8;
            this.m_labelEnd.Text = "End:";
            // 
            // m_timeStart
            // 
            this.m_timeStart.CustomFormat = "hh:mm tt";
            this.m_timeStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_timeStart.Location = new System.Drawing.Point(162, 73);
            this.m_timeStart.Name = "m_timeStart";
            this.m_timeStart.ShowUpDown = true;
            this.m_timeStart.Size = new System.Drawing.Size(70, 20);
            this.m_timeStart.TabIndex = 7;
            this.m_timeStart.Value = new System.DateTime(2023, 12, 22, 10, 32, 0, 0);
            // 
            // m_dateStart
            // 
            this.m_dateStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_dateStart.Location = new System.Drawing.Point(57, 73);
            this.m_dateStart.Name = "m_dateStart";
            this.m_dateStart.Size = new System.Drawing.Size(103, 20);
            this.m_dateStart.TabIndex = 6;
            // 
            // m_labelStart
            // 
            this.m_labelStart.AutoSize = true;
            this.m_labelStart.Location = new System.Drawing.Point(6, 76);
            this.m_labelStart.Name = "m_labelStart";
            this.m_labelStart.Size = new System.Drawing.Size(32, 13);
            this.m_labelStart.TabIndex = 5;
            this.m_labelStart.Text = "Start:";
            // 
            // m_comboOrder
            // 
            this.m_comboOrder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboOrder.FormattingEnabled = true;
            this.m_comboOrder.Items.AddRange(new object[] {
            "Newest First",
            "Oldest First"});
            this.m_comboOrder.Location = new System.Drawing.Point(57, 107);
            this.m_comboOrder.Name = "m_comboOrder";
            this.m_comboOrder.Size = new System.Drawing.Size(174, 21);
            this.m_comboOrder.TabIndex = 12;
            // 
            // m_labelOrder
            // 
            this.m_labelOrder.AutoSize = true;
            this.m_labelOrder.Location = new System.Drawing.Point(6, 110);
            this.m_labelOrder.Name = "m_labelOrder";
            this.m_labelOrder.Size = new System.Drawing.Size(36, 13);
            this.m_labelOrder.TabIndex = 11;
            this.m_labelOrder.Text = "Order:";
            // 
            // m_textPeriods
            // 
            this.m_textPeriods.Location = new System.Drawing.Point(85, 83);
            this.m_textPeriods.Name = "m_textPeriods";
            this.m_textPeriods.Size = new System.Drawing.Size(146, 20);
            this.m_textPeriods.TabIndex = 4;
            this.m_textPeriods.Text = "1";
            this.m_textPeriods.Validating += new System.ComponentModel.CancelEventHandler(this.OnPeriodsValidating);
            this.m_textPeriods.Validated += new System.EventHandler(this.OnPeriodsValidated);
            // 
            // m_labelPeriods
            // 
            this.m_labelPeriods.AutoSize = true;
            this.m_labelPeriods.Location = new System.Drawing.Point(6, 86);
            this.m_labelPeriods.Name = "m_labelPeriods";
            this.m_labelPeriods.Size = new System.Drawing.Size(73, 13);
            this.m_labelPeriods.TabIndex = 3;
            this.m_labelPeriods.Text = "Periods Back:";
            // 
            // m_comboRange
            // 
            this.m_comboRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_comboRange.FormattingEnabled = true;
            this.m_comboRange.Items.AddRange(new object[] {
            "Most Recent",
            "Fixed Range",
            "Expanding Range",
            "Expand on Close"});
            this.m_comboRange.Location = new System.Drawing.Point(57, 44);
            this.m_comboRange.Name = "m_comboRange";
            this.m_comboRange.Size = new System.Drawing.Size(174, 21);
            this.m_comboRange.TabIndex = 2;
            this.m_comboRange.SelectedIndexChanged += new System.EventHandler(this.OnRangeChange);
            // 
            // m_comboInterval
            // 
            this.m_comboInterval.FormattingEnabled = true;
            this.m_comboInterval.Items.AddRange(new object[] {
            "1 Minute",
            "5 Minute",
            "10 Minute",
            "15 Minute",
            "30 Minute",
            "60 Minute",
            "1 Day",
            "1 Week",
            "1 Month"});
            this.m_comboInterval.Location = new System.Drawing.Point(57, 15);
            this.m_comboInterval.Name = "m_comboInterval";
            this.m_comboInterval.Size = new System.Drawing.Size(174, 21);
            this.m_comboInterval.TabIndex = 1;
            this.m_comboInterval.SelectedIndexChanged += new System.EventHandler(this.OnIntervalTextUpdate);
            this.m_comboInterval.TextUpdate += new System.EventHandler(this.OnIntervalTextUpdate);
            this.m_comboInterval.Validating += new System.ComponentModel.CancelEventHandler(this.OnIntervalValidating);
            this.m_comboInterval.Validated += new System.EventHandler(this.OnIntervalValidated);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Interval:";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // UCInterval
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_groupBox1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinimumSize = new System.Drawing.Size(243, 224);
            this.Name = "UCInterval";
            this.Size = new System.Drawing.Size(243, 224);
            this.m_groupBox1.ResumeLayout(false);
            this.m_groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox m_groupBox1;
        private System.Windows.Forms.DateTimePicker m_timeStart;
        private System.Windows.Forms.DateTimePicker m_dateStart;
        private System.Windows.Forms.Label m_labelStart;
        private System.Windows.Forms.TextBox m_textPeriods;
        private System.Windows.Forms.Label m_labelPeriods;
        private System.Windows.Forms.ComboBox m_comboRange;
        private System.Windows.Forms.ComboBox m_comboInterval;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox m_comboOrder;
        private System.Windows.Forms.Label m_labelOrder;
        private System.Windows.Forms.DateTimePicker m_timeEnd;
        private System.Windows.Forms.DateTimePicker m_dateEnd;
        private System.Windows.Forms.Label m_labelEnd;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.ComboBox m_comboBlanks;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox m_comboFill;
        private System.Windows.Forms.Label m_labelFill;
        private System.Windows.Forms.Label m_labelRange;
        private System.Windows.Forms.Label m_labelDays;
        private System.Windows.Forms.ComboBox m_comboDays;
    }
}
