namespace QuadSensor_Configurator
{
	partial class DeviceSelect
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.ComboBox cbPort;
		private System.Windows.Forms.Panel pnlMultiSelect;
		private System.Windows.Forms.Button bnOK;
		private System.Windows.Forms.Button bnExit;
		private System.Windows.Forms.Timer tmrCheck;
		private System.Windows.Forms.Label lbInstructions;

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

		private void InitializeComponent()
		{
		    this.components = new System.ComponentModel.Container();
		    this.label14 = new System.Windows.Forms.Label();
		    this.cbPort = new System.Windows.Forms.ComboBox();
		    this.pnlMultiSelect = new System.Windows.Forms.Panel();
		    this.bnOK = new System.Windows.Forms.Button();
		    this.bnExit = new System.Windows.Forms.Button();
		    this.tmrCheck = new System.Windows.Forms.Timer(this.components);
		    this.lbInstructions = new System.Windows.Forms.Label();
		    this.pnlMultiSelect.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // label14
		    // 
		    this.label14.AutoSize = true;
		    this.label14.Location = new System.Drawing.Point(1, 3);
		    this.label14.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		    this.label14.Name = "label14";
		    this.label14.Size = new System.Drawing.Size(26, 13);
		    this.label14.TabIndex = 0;
		    this.label14.Text = "&Port";
		    // 
		    // cbPort
		    // 
		    this.cbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    this.cbPort.FormattingEnabled = true;
		    this.cbPort.Location = new System.Drawing.Point(56, 0);
		    this.cbPort.Margin = new System.Windows.Forms.Padding(2);
		    this.cbPort.Name = "cbPort";
		    this.cbPort.Size = new System.Drawing.Size(81, 21);
		    this.cbPort.TabIndex = 1;
		    this.cbPort.DropDown += new System.EventHandler(this.cbPort_DropDown);
		    // 
		    // pnlMultiSelect
		    // 
		    this.pnlMultiSelect.AutoSize = true;
		    this.pnlMultiSelect.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		    this.pnlMultiSelect.Controls.Add(this.label14);
		    this.pnlMultiSelect.Controls.Add(this.cbPort);
		    this.pnlMultiSelect.Location = new System.Drawing.Point(7, 44);
		    this.pnlMultiSelect.Margin = new System.Windows.Forms.Padding(2);
		    this.pnlMultiSelect.Name = "pnlMultiSelect";
		    this.pnlMultiSelect.Size = new System.Drawing.Size(139, 23);
		    this.pnlMultiSelect.TabIndex = 1;
		    this.pnlMultiSelect.Visible = false;
		    // 
		    // bnOK
		    // 
		    this.bnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		    this.bnOK.Location = new System.Drawing.Point(7, 76);
		    this.bnOK.Margin = new System.Windows.Forms.Padding(2);
		    this.bnOK.Name = "bnOK";
		    this.bnOK.Size = new System.Drawing.Size(75, 23);
		    this.bnOK.TabIndex = 2;
		    this.bnOK.Text = "OK";
		    this.bnOK.UseVisualStyleBackColor = true;
		    this.bnOK.Click += new System.EventHandler(this.bnOK_Click);
		    // 
		    // bnExit
		    // 
		    this.bnExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		    this.bnExit.Location = new System.Drawing.Point(86, 76);
		    this.bnExit.Margin = new System.Windows.Forms.Padding(2);
		    this.bnExit.Name = "bnExit";
		    this.bnExit.Size = new System.Drawing.Size(75, 23);
		    this.bnExit.TabIndex = 4;
		    this.bnExit.Text = "Exit";
		    this.bnExit.UseVisualStyleBackColor = true;
		    this.bnExit.Click += new System.EventHandler(this.bnExit_Click);
		    // 
		    // tmrCheck
		    // 
		    this.tmrCheck.Interval = 500;
		    this.tmrCheck.Tick += new System.EventHandler(this.tmrCheck_Tick);
		    // 
		    // lbInstructions
		    // 
		    this.lbInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
		    this.lbInstructions.Location = new System.Drawing.Point(8, 7);
		    this.lbInstructions.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		    this.lbInstructions.Name = "lbInstructions";
		    this.lbInstructions.Size = new System.Drawing.Size(153, 52);
		    this.lbInstructions.TabIndex = 0;
		    this.lbInstructions.Text = "<<< Instructions Instructions Instructions Instructions >>>";
		    // 
		    // DeviceSelect
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.ClientSize = new System.Drawing.Size(172, 110);
		    this.Controls.Add(this.bnExit);
		    this.Controls.Add(this.bnOK);
		    this.Controls.Add(this.pnlMultiSelect);
		    this.Controls.Add(this.lbInstructions);
		    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		    this.Margin = new System.Windows.Forms.Padding(2);
		    this.MaximizeBox = false;
		    this.MinimizeBox = false;
		    this.Name = "DeviceSelect";
		    this.ShowInTaskbar = false;
		    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		    this.Text = "Device Selection";
		    this.pnlMultiSelect.ResumeLayout(false);
		    this.pnlMultiSelect.PerformLayout();
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
	}
}
