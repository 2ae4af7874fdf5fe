namespace QuadSensor_Configurator
{
	partial class About
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lbProgram;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lbHardware;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lbSerial;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lbName;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lbPort;
		private System.Windows.Forms.Button bnOK;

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
		    this.lbProgram = new System.Windows.Forms.Label();
		    this.label1 = new System.Windows.Forms.Label();
		    this.lbHardware = new System.Windows.Forms.Label();
		    this.label2 = new System.Windows.Forms.Label();
		    this.lbSerial = new System.Windows.Forms.Label();
		    this.label3 = new System.Windows.Forms.Label();
		    this.lbName = new System.Windows.Forms.Label();
		    this.label4 = new System.Windows.Forms.Label();
		    this.lbPort = new System.Windows.Forms.Label();
		    this.bnOK = new System.Windows.Forms.Button();
		    this.SuspendLayout();
		    // 
		    // lbProgram
		    // 
		    this.lbProgram.AutoSize = true;
		    this.lbProgram.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
		    this.lbProgram.Location = new System.Drawing.Point(12, 9);
		    this.lbProgram.Name = "lbProgram";
		    this.lbProgram.TabIndex = 0;
		    this.lbProgram.UseMnemonic = false;
		    // 
		    // label1
		    // 
		    this.label1.AutoSize = true;
		    this.label1.Location = new System.Drawing.Point(12, 37);
		    this.label1.Name = "label1";
		    this.label1.TabIndex = 1;
		    this.label1.Text = "Hardware version:";
		    // 
		    // lbHardware
		    // 
		    this.lbHardware.AutoSize = true;
		    this.lbHardware.Location = new System.Drawing.Point(110, 37);
		    this.lbHardware.Name = "lbHardware";
		    this.lbHardware.TabIndex = 2;
		    this.lbHardware.UseMnemonic = false;
		    // 
		    // label2
		    // 
		    this.label2.AutoSize = true;
		    this.label2.Location = new System.Drawing.Point(12, 59);
		    this.label2.Name = "label2";
		    this.label2.TabIndex = 3;
		    this.label2.Text = "Serial:";
		    // 
		    // lbSerial
		    // 
		    this.lbSerial.AutoSize = true;
		    this.lbSerial.Location = new System.Drawing.Point(110, 59);
		    this.lbSerial.Name = "lbSerial";
		    this.lbSerial.TabIndex = 4;
		    this.lbSerial.UseMnemonic = false;
		    // 
		    // label3
		    // 
		    this.label3.AutoSize = true;
		    this.label3.Location = new System.Drawing.Point(12, 81);
		    this.label3.Name = "label3";
		    this.label3.TabIndex = 5;
		    this.label3.Text = "Name:";
		    // 
		    // lbName
		    // 
		    this.lbName.AutoSize = true;
		    this.lbName.Location = new System.Drawing.Point(110, 81);
		    this.lbName.Name = "lbName";
		    this.lbName.TabIndex = 6;
		    this.lbName.UseMnemonic = false;
		    // 
		    // label4
		    // 
		    this.label4.AutoSize = true;
		    this.label4.Location = new System.Drawing.Point(12, 103);
		    this.label4.Name = "label4";
		    this.label4.TabIndex = 7;
		    this.label4.Text = "Port:";
		    // 
		    // lbPort
		    // 
		    this.lbPort.AutoSize = true;
		    this.lbPort.Location = new System.Drawing.Point(110, 103);
		    this.lbPort.Name = "lbPort";
		    this.lbPort.TabIndex = 8;
		    this.lbPort.UseMnemonic = false;
		    // 
		    // bnOK
		    // 
		    this.bnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		    this.bnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		    this.bnOK.Location = new System.Drawing.Point(293, 133);
		    this.bnOK.Name = "bnOK";
		    this.bnOK.Size = new System.Drawing.Size(75, 23);
		    this.bnOK.TabIndex = 9;
		    this.bnOK.Text = "OK";
		    this.bnOK.UseVisualStyleBackColor = true;
		    // 
		    // About
		    // 
		    this.AcceptButton = this.bnOK;
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.CancelButton = this.bnOK;
		    this.ClientSize = new System.Drawing.Size(380, 168);
		    this.Controls.Add(this.bnOK);
		    this.Controls.Add(this.lbHardware);
		    this.Controls.Add(this.label1);
		    this.Controls.Add(this.lbSerial);
		    this.Controls.Add(this.label2);
		    this.Controls.Add(this.lbName);
		    this.Controls.Add(this.label3);
		    this.Controls.Add(this.lbPort);
		    this.Controls.Add(this.label4);
		    this.Controls.Add(this.lbProgram);
		    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		    this.MaximizeBox = false;
		    this.MinimizeBox = false;
		    this.Name = "About";
		    this.ShowInTaskbar = false;
		    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		    this.Text = "About";
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
	}
}
