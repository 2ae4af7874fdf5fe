namespace QuadSensor_Configurator.Function
{
	partial class DecimalPlacesPanel
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox cbDP;
		private System.Windows.Forms.Label label1;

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

		void InitializeComponent()
		{
		    this.cbDP = new System.Windows.Forms.ComboBox();
		    this.label1 = new System.Windows.Forms.Label();
		    this.SuspendLayout();
		    // 
		    // cbDP
		    // 
		    this.cbDP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    this.cbDP.FormattingEnabled = true;
		    this.cbDP.Location = new System.Drawing.Point(90, 4);
		    this.cbDP.Margin = new System.Windows.Forms.Padding(2);
		    this.cbDP.Name = "cbDP";
		    this.cbDP.Size = new System.Drawing.Size(92, 21);
		    this.cbDP.TabIndex = 30;
		    // 
		    // label1
		    // 
		    this.label1.AutoSize = true;
		    this.label1.Location = new System.Drawing.Point(3, 7);
		    this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		    this.label1.Name = "label1";
		    this.label1.Size = new System.Drawing.Size(83, 13);
		    this.label1.TabIndex = 29;
		    this.label1.Text = "&Decimal Places:";
		    // 
		    // DecimalPlacesPanel
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.Controls.Add(this.cbDP);
		    this.Controls.Add(this.label1);
		    this.Margin = new System.Windows.Forms.Padding(2);
		    this.Name = "DecimalPlacesPanel";
		    this.Size = new System.Drawing.Size(274, 317);
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
	}
}
