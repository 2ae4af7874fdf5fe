using QuadSensor_Configurator;

namespace QuadSensor_Configurator.Function
{
	partial class Thermistor
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox cbRange;
		private System.Windows.Forms.Label label2;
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
		    this.cbRange = new System.Windows.Forms.ComboBox();
		    this.label2 = new System.Windows.Forms.Label();
		    this.cbDP = new System.Windows.Forms.ComboBox();
		    this.label1 = new System.Windows.Forms.Label();
		    this.SuspendLayout();
		    // 
		    // cbRange
		    // 
		    this.cbRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    this.cbRange.FormattingEnabled = true;
		    this.cbRange.Location = new System.Drawing.Point(90, 4);
		    this.cbRange.Margin = new System.Windows.Forms.Padding(2);
		    this.cbRange.Name = "cbRange";
		    this.cbRange.Size = new System.Drawing.Size(92, 21);
		    this.cbRange.TabIndex = 28;
		    // 
		    // label2
		    // 
		    this.label2.AutoSize = true;
		    this.label2.Location = new System.Drawing.Point(3, 7);
		    this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		    this.label2.Name = "label2";
		    this.label2.Size = new System.Drawing.Size(42, 13);
		    this.label2.TabIndex = 27;
		    this.label2.Text = "&Range:";
		    // 
		    // cbDP
		    // 
		    this.cbDP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    this.cbDP.FormattingEnabled = true;
		    this.cbDP.Location = new System.Drawing.Point(90, 29);
		    this.cbDP.Margin = new System.Windows.Forms.Padding(2);
		    this.cbDP.Name = "cbDP";
		    this.cbDP.Size = new System.Drawing.Size(92, 21);
		    this.cbDP.TabIndex = 30;
		    // 
		    // label1
		    // 
		    this.label1.AutoSize = true;
		    this.label1.Location = new System.Drawing.Point(3, 32);
		    this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
		    this.label1.Name = "label1";
		    this.label1.Size = new System.Drawing.Size(83, 13);
		    this.label1.TabIndex = 29;
		    this.label1.Text = "&Decimal Places:";
		    // 
		    // Thermistor
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.Controls.Add(this.cbDP);
		    this.Controls.Add(this.label1);
		    this.Controls.Add(this.cbRange);
		    this.Controls.Add(this.label2);
		    this.Margin = new System.Windows.Forms.Padding(2);
		    this.Name = "Thermistor";
		    this.Size = new System.Drawing.Size(274, 317);
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}
	}
}
