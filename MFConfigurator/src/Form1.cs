using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Globalization;
using System.IO;
using System.Text;

using System.Threading;

using QuadSensor_Configurator.Function;

namespace QuadSensor_Configurator
{
	using MigraDocCore.DocumentObjectModel;
	using MigraDocCore.DocumentObjectModel.Tables;
	using PdfSharpCore.Pdf;
	using PdfSharpCore.Drawing;
	using PdfSharpCore.Drawing.Layout;
	using MigraDocCore.Rendering;

	/// <summary>
	/// This is the main window of the program. Nearly everything
	/// happens here.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form, Report.IReportGenerator
	{
		// Used when the board doesn't have a serial number yet.
		private const string kNameNotSet = "(not set)";
		/// <summary>
		/// Also shown in lbSerial before the device replies, and written to saved files when no
		/// serial is known.
		/// </summary>
		private const string kSerialNotSet = "(unassigned)";

		// Maximum number of readings to keep for each graph.
		private const int kMaxLen = 300 + 1;

		// The graphs have 'seconds' on the bottom, so this
		// sets the interval between tick-marks.
		private const int kXTickInt = 60;

		// Windows Forms Designer stuff.
		private System.ComponentModel.IContainer components;

		// This is the regular timer for getting readings.
		private System.Windows.Forms.Timer timer1;

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabCh1;
		private System.Windows.Forms.TabPage tabCh2;
		private System.Windows.Forms.TabPage tabCh3;
		private System.Windows.Forms.TabPage tabCh4;
		private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
		private System.Windows.Forms.DataGridView dgvReadings;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem firmwareUpdateToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.Button bnClear;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lbSerial;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.ToolStripMenuItem recentFilesToolStripMenuItem;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Button bnNameSet;
		private System.Windows.Forms.Button bnNameCancel;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem resetToDefaultsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem printCalibrationReportToolStripMenuItem;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private System.Windows.Forms.DataGridViewTextBoxColumn Channel;
		private System.Windows.Forms.DataGridViewComboBoxColumn Function;
		private System.Windows.Forms.DataGridViewTextBoxColumn Value;
		private System.Windows.Forms.DataGridViewTextBoxColumn ChUnits;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbIntPer;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Panel pnlIntPer;

		// The first part of any text that appears in our title bar.
		private string OriginalTitle;

		// stuff for title-setup
		private string[] LastTitle = new string[4];
		private string[] ChannelFunction = new string[4];
		private string HWSerial = "";
		private string HWName = "";

		// Internal hardware version, newer hardware has newer version numbers.
		private int HWVerNum = -1;

		// Letter indicating revision of hardware within a given version
		private string HWVerLetter = "";
		
		// Class to handle recent files list.
		private RecentFiles RecentFiles;
		
		// True while automated setup to keep events from misbehaving.
		// Set this before and reset it after setting values.
		private bool Configuring;

		// Things to do with the serial port.
		private EPU452 Serial;

		// True while we are programmatically updating controls on the device tabs
		private bool Updating;

		// These are short-hand names for the GUI tab pages.
		// Good for initiating new pages if function changes.
		private System.Windows.Forms.TabPage[] Tab;

		// These tell what the instruments are setup for
		private readonly string[] FunctionListShort = new string[] {
			"Off", "Volt", "pH&ISE", "Cond", "RTD", "Therm", "dO2", "Bio" };

		private readonly string[] FunctionListLong = new string[] {
			"Off", "Voltmeter", "pH&ISE", "Conductivity", "RTD", "Thermistor", "dO2", "Biosensor" };

		// Array of panel controls.
		private QuadSensor_Configurator.Function.FunctionPanel[] Panel = new QuadSensor_Configurator.Function.FunctionPanel[4];
		
		// this is used to determine if we're setting things from a load or have already been connected.
		private int HaveFunctionCount = 0;
		
		private bool FirmwareUpdating = false;
		
		private bool WaitingFirstResult = false;

		// IContainer stuff.
		protected override void Dispose( bool disposing )
		{
			// The serial port object belongs to this form and is disposed with it.
			if (disposing && (components != null))
				components.Dispose();
			if (disposing)
				Serial.Dispose();
			base.Dispose(disposing);
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="WinForms - Generated Code")]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea3 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea4 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea5 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
			System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
			System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();
			System.Windows.Forms.DataVisualization.Charting.Series series4 = new System.Windows.Forms.DataVisualization.Charting.Series();
			System.Windows.Forms.DataVisualization.Charting.Series series5 = new System.Windows.Forms.DataVisualization.Charting.Series();
			System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabCh1 = new System.Windows.Forms.TabPage();
			this.tabCh2 = new System.Windows.Forms.TabPage();
			this.tabCh3 = new System.Windows.Forms.TabPage();
			this.tabCh4 = new System.Windows.Forms.TabPage();
			this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
			this.dgvReadings = new System.Windows.Forms.DataGridView();
			this.Channel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Function = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ChUnits = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.recentFilesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.printCalibrationReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resetToDefaultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.firmwareUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.bnClear = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lbSerial = new System.Windows.Forms.Label();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.txtName = new System.Windows.Forms.TextBox();
			this.bnNameSet = new System.Windows.Forms.Button();
			this.bnNameCancel = new System.Windows.Forms.Button();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.label3 = new System.Windows.Forms.Label();
			this.cbIntPer = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.pnlIntPer = new System.Windows.Forms.Panel();
			this.tabControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvReadings)).BeginInit();
			this.menuStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.pnlIntPer.SuspendLayout();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Interval = 1000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabCh1);
			this.tabControl1.Controls.Add(this.tabCh2);
			this.tabControl1.Controls.Add(this.tabCh3);
			this.tabControl1.Controls.Add(this.tabCh4);
			this.tabControl1.Location = new System.Drawing.Point(11, 173);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(326, 343);
			this.tabControl1.TabIndex = 6;
			// 
			// tabCh1
			// 
			this.tabCh1.Location = new System.Drawing.Point(4, 22);
			this.tabCh1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh1.Name = "tabCh1";
			this.tabCh1.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh1.Size = new System.Drawing.Size(318, 317);
			this.tabCh1.TabIndex = 1;
			this.tabCh1.Text = "1: Loading";
			this.tabCh1.UseVisualStyleBackColor = true;
			// 
			// tabCh2
			// 
			this.tabCh2.Location = new System.Drawing.Point(4, 22);
			this.tabCh2.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh2.Name = "tabCh2";
			this.tabCh2.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh2.Size = new System.Drawing.Size(318, 317);
			this.tabCh2.TabIndex = 2;
			this.tabCh2.Text = "2: Loading";
			this.tabCh2.UseVisualStyleBackColor = true;
			// 
			// tabCh3
			// 
			this.tabCh3.Location = new System.Drawing.Point(4, 22);
			this.tabCh3.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh3.Name = "tabCh3";
			this.tabCh3.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh3.Size = new System.Drawing.Size(318, 317);
			this.tabCh3.TabIndex = 3;
			this.tabCh3.Text = "3: Loading";
			this.tabCh3.UseVisualStyleBackColor = true;
			// 
			// tabCh4
			// 
			this.tabCh4.Location = new System.Drawing.Point(4, 22);
			this.tabCh4.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh4.Name = "tabCh4";
			this.tabCh4.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tabCh4.Size = new System.Drawing.Size(318, 317);
			this.tabCh4.TabIndex = 4;
			this.tabCh4.Text = "4: Loading";
			this.tabCh4.UseVisualStyleBackColor = true;
			// 
			// chart1
			// 
			this.chart1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Left)
						| AnchorStyles.Right;
			chartArea1.Name = "ChartArea1";
			chartArea2.Name = "ChartArea2";
			chartArea3.Name = "ChartArea3";
			chartArea4.Name = "ChartArea4";
			chartArea5.AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
			chartArea5.AxisY.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
			chartArea5.AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
			chartArea5.Name = "ChartArea5";
			this.chart1.ChartAreas.Add(chartArea1);
			this.chart1.ChartAreas.Add(chartArea2);
			this.chart1.ChartAreas.Add(chartArea3);
			this.chart1.ChartAreas.Add(chartArea4);
			this.chart1.ChartAreas.Add(chartArea5);
			this.chart1.Location = new System.Drawing.Point(346, 27);
			this.chart1.Name = "chart1";
			series1.ChartArea = "ChartArea1";
			series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
			series1.Legend = "Legend1";
			series1.LegendText = "Rm 1";
			series1.Name = "Series1";
			series2.ChartArea = "ChartArea2";
			series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
			series2.Name = "Series2";
			series3.ChartArea = "ChartArea3";
			series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
			series3.Name = "Series3";
			series4.ChartArea = "ChartArea4";
			series4.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
			series4.Name = "Series4";
			series5.ChartArea = "ChartArea5";
			series5.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
			series5.Name = "dummy";
			this.chart1.Series.Add(series1);
			this.chart1.Series.Add(series2);
			this.chart1.Series.Add(series3);
			this.chart1.Series.Add(series4);
			this.chart1.Series.Add(series5);
			this.chart1.Size = new System.Drawing.Size(607, 570);
			this.chart1.TabIndex = 7;
			this.chart1.Text = "chart1";
			title1.Name = "Title1";
			title1.Position.Auto = false;
			title1.Position.Height = 5F;
			title1.Position.Width = 94F;
			title1.Position.X = 3F;
			title1.Position.Y = 95F;
			title1.Text = "Time (s)";
			this.chart1.Titles.Add(title1);
			// 
			// dgvReadings
			// 
			this.dgvReadings.AllowUserToAddRows = false;
			this.dgvReadings.AllowUserToDeleteRows = false;
			this.dgvReadings.AllowUserToResizeRows = false;
			this.dgvReadings.BackgroundColor = System.Drawing.SystemColors.Control;
			this.dgvReadings.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dgvReadings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvReadings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.Channel,
			this.Function,
			this.Value,
			this.ChUnits});
			this.dgvReadings.Location = new System.Drawing.Point(11, 27);
			this.dgvReadings.MultiSelect = false;
			this.dgvReadings.Name = "dgvReadings";
			this.dgvReadings.RowHeadersVisible = false;
			this.dgvReadings.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.dgvReadings.ShowEditingIcon = false;
			this.dgvReadings.Size = new System.Drawing.Size(326, 114);
			this.dgvReadings.TabIndex = 8;
			this.dgvReadings.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellValueChanged);
			this.dgvReadings.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellClick);
			this.dgvReadings.CurrentCellDirtyStateChanged += new System.EventHandler(this.dgv_CurrentCellDirtyStateChanged);
			// 
			// Channel
			// 
			this.Channel.HeaderText = "Channel";
			this.Channel.Name = "Channel";
			this.Channel.ReadOnly = true;
			this.Channel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.Channel.Width = 60;
			// 
			// Function
			// 
			this.Function.HeaderText = "Function";
			this.Function.Name = "Function";
			this.Function.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			// 
			// Value
			// 
			this.Value.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.Value.HeaderText = "Value";
			this.Value.Name = "Value";
			this.Value.ReadOnly = true;
			this.Value.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// ChUnits
			// 
			this.ChUnits.HeaderText = "Units";
			this.ChUnits.Name = "ChUnits";
			this.ChUnits.ReadOnly = true;
			this.ChUnits.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.ChUnits.Width = 75;
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileToolStripMenuItem,
			this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(964, 24);
			this.menuStrip1.TabIndex = 9;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.openToolStripMenuItem,
			this.saveAsToolStripMenuItem,
			this.recentFilesToolStripMenuItem,
			this.toolStripSeparator2,
			this.printCalibrationReportToolStripMenuItem,
			this.resetToDefaultsToolStripMenuItem,
			this.toolStripSeparator1,
			this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.openToolStripMenuItem.Text = "&Load Configuration";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.saveAsToolStripMenuItem.Text = "&Save Configuration";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// recentFilesToolStripMenuItem
			// 
			this.recentFilesToolStripMenuItem.Name = "recentFilesToolStripMenuItem";
			this.recentFilesToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.recentFilesToolStripMenuItem.Text = "&Recent Files";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(217, 6);
			// 
			// printCalibrationReportToolStripMenuItem
			// 
			this.printCalibrationReportToolStripMenuItem.Name = "printCalibrationReportToolStripMenuItem";
			this.printCalibrationReportToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
			this.printCalibrationReportToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.printCalibrationReportToolStripMenuItem.Text = "&Print Report";
			this.printCalibrationReportToolStripMenuItem.Click += new System.EventHandler(this.printCalibrationReportToolStripMenuItem_Click);
			// 
			// resetToDefaultsToolStripMenuItem
			// 
			this.resetToDefaultsToolStripMenuItem.Name = "resetToDefaultsToolStripMenuItem";
			this.resetToDefaultsToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.resetToDefaultsToolStripMenuItem.Text = "Reset to &Defaults";
			this.resetToDefaultsToolStripMenuItem.Click += new System.EventHandler(this.resetToDefaultsToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(217, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4)));
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.firmwareUpdateToolStripMenuItem,
			this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			this.helpToolStripMenuItem.DropDownOpening += new System.EventHandler(this.helpToolStripMenuItem_DropDownOpening);
			// 
			// firmwareUpdateToolStripMenuItem
			// 
			this.firmwareUpdateToolStripMenuItem.Enabled = false;
			this.firmwareUpdateToolStripMenuItem.Name = "firmwareUpdateToolStripMenuItem";
			this.firmwareUpdateToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.firmwareUpdateToolStripMenuItem.Text = "&Firmware Update";
			this.firmwareUpdateToolStripMenuItem.Click += new System.EventHandler(this.firmwareUpdateToolStripMenuItem_Click);
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.aboutToolStripMenuItem.Text = "&About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// bnClear
			// 
			this.bnClear.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
			this.bnClear.Location = new System.Drawing.Point(265, 574);
			this.bnClear.Name = "bnClear";
			this.bnClear.Size = new System.Drawing.Size(75, 23);
			this.bnClear.TabIndex = 10;
			this.bnClear.Text = "&Clear";
			this.bnClear.UseVisualStyleBackColor = true;
			this.bnClear.Click += new System.EventHandler(this.bnClear_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 525);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "Serial:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 548);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(38, 13);
			this.label2.TabIndex = 11;
			this.label2.Text = "Name:";
			// 
			// lbSerial
			// 
			this.lbSerial.AutoSize = true;
			this.lbSerial.Location = new System.Drawing.Point(54, 525);
			this.lbSerial.Name = "lbSerial";
			this.lbSerial.Size = new System.Drawing.Size(67, 13);
			this.lbSerial.TabIndex = 11;
			this.lbSerial.Text = kSerialNotSet;
			this.lbSerial.UseMnemonic = false;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "MF Configurator files (*.mfconf)|*.mfconf";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "MF Configurator files (*.mfconf)|*.mfconf";
			// 
			// txtName
			// 
			this.txtName.Enabled = false;
			this.txtName.Location = new System.Drawing.Point(57, 545);
			this.txtName.MaxLength = 15;
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(118, 20);
			this.txtName.TabIndex = 12;
			this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			// 
			// bnNameSet
			// 
			this.bnNameSet.Location = new System.Drawing.Point(181, 543);
			this.bnNameSet.Name = "bnNameSet";
			this.bnNameSet.Size = new System.Drawing.Size(75, 23);
			this.bnNameSet.TabIndex = 13;
			this.bnNameSet.Text = "Set";
			this.bnNameSet.UseVisualStyleBackColor = true;
			this.bnNameSet.Visible = false;
			this.bnNameSet.Click += new System.EventHandler(this.bnNameSet_Click);
			// 
			// bnNameCancel
			// 
			this.bnNameCancel.Location = new System.Drawing.Point(265, 543);
			this.bnNameCancel.Name = "bnNameCancel";
			this.bnNameCancel.Size = new System.Drawing.Size(75, 23);
			this.bnNameCancel.TabIndex = 13;
			this.bnNameCancel.Text = "Cancel";
			this.bnNameCancel.UseVisualStyleBackColor = true;
			this.bnNameCancel.Visible = false;
			this.bnNameCancel.Click += new System.EventHandler(this.bnNameCancel_Click);
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(2, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(58, 13);
			this.label3.TabIndex = 14;
			this.label3.Text = "Averaging:";
			// 
			// cbIntPer
			// 
			this.cbIntPer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbIntPer.FormattingEnabled = true;
			this.cbIntPer.Location = new System.Drawing.Point(66, 5);
			this.cbIntPer.Name = "cbIntPer";
			this.cbIntPer.Size = new System.Drawing.Size(51, 21);
			this.cbIntPer.TabIndex = 15;
			this.cbIntPer.SelectedIndexChanged += new System.EventHandler(this.cbIntPer_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(123, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(47, 13);
			this.label4.TabIndex = 14;
			this.label4.Text = "seconds";
			// 
			// pnlIntPer
			// 
			this.pnlIntPer.Controls.Add(this.cbIntPer);
			this.pnlIntPer.Controls.Add(this.label4);
			this.pnlIntPer.Controls.Add(this.label3);
			this.pnlIntPer.Enabled = false;
			this.pnlIntPer.Location = new System.Drawing.Point(10, 139);
			this.pnlIntPer.Name = "pnlIntPer";
			this.pnlIntPer.Size = new System.Drawing.Size(215, 30);
			this.pnlIntPer.TabIndex = 16;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(964, 607);
			this.Controls.Add(this.pnlIntPer);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.bnNameCancel);
			this.Controls.Add(this.bnNameSet);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lbSerial);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.bnClear);
			this.Controls.Add(this.dgvReadings);
			this.Controls.Add(this.chart1);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.MinimumSize = new System.Drawing.Size(700, 645);
			this.Name = "Form1";
			this.Text = "MF Configurator";
			this.Shown += new System.EventHandler(this.Form1_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.tabControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvReadings)).EndInit();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			this.pnlIntPer.ResumeLayout(false);
			this.pnlIntPer.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Form1()
		{
			InitializeComponent();
			OriginalTitle = Text;

			Serial = new EPU452();
			// Kept true while the grid is filled, so grid events do not send commands during
			// construction.
			Configuring = true;

			RecentFiles = new RecentFiles();

			// Fill up the Tab array
			Tab = new System.Windows.Forms.TabPage[4] {
				tabCh1, tabCh2, tabCh3, tabCh4 };

			dgvReadings.Rows.Add( 4 );	// This is Form1's DataGridView
			// Selection colours match the normal colours, so a selected cell does not look
			// highlighted.
			dgvReadings.DefaultCellStyle.SelectionBackColor = dgvReadings.DefaultCellStyle.BackColor;
			dgvReadings.DefaultCellStyle.SelectionForeColor = dgvReadings.DefaultCellStyle.ForeColor;

			for (int i = 0; i < 4; i++)
				dgvReadings.Rows[i].Cells[0].Value = (i + 1).ToString();

			// Entries "0.1" to "1.0": index i stands for (i + 1) / 10 seconds. AveragingPeriod and
			// cbIntPer_SelectedIndexChanged both rely on this mapping.
			for (int i = 1; i <= 10; i++)
				cbIntPer.Items.Add( (i/10.0).ToString("F1") );

			// Setup the charts
			SetupCharts();

			// Set up the serial port class
			Serial.FunctionChanged += FunctionChanged;
			Serial.NewValues += NewReadings;
			Serial.NewRaw += NewRaw;
			Serial.Error += DeviceError;
			Serial.LineReceived += LineReceived;
			Serial.DeviceVersion += DeviceVersion;
			Serial.DeviceSerial += DeviceSerial;
			Serial.DeviceName += DeviceName;
			Serial.ConfigDone += ConfigDone;
			Serial.Reconfigured += Reconfigured;
			Serial.AveragingPeriod += AveragingPeriod;
			Icon = Properties.Resources.app;

			// Tell the data grid view about the function list (lut).
			for (int i = 0; i < FunctionListLong.Length; i++)
				Function.Items.Add( FunctionListLong[i] );

			Configuring = false;
			FillRecentFiles();
		}

		// Recent files functions

		/// <summary>
		/// Fills the recent files menu item.
		/// </summary>
		private void FillRecentFiles()
		{
			recentFilesToolStripMenuItem.DropDownItems.Clear();

			int i = 1;
			// Do this so we can Dispose of the FileInfo that's in Tag.
			foreach (string name in RecentFiles.List) {
				FileInfo fi = new FileInfo( name );
				// The "&" prefix makes the position number (1, 2, ...) the menu accelerator. Tag
				// keeps the FileInfo for OpenRecentFile.
				ToolStripItem t = new ToolStripMenuItem( "&" + (i++) + " " + fi.Name );
				t.Tag = fi;
				t.Click += OpenRecentFile;
				recentFilesToolStripMenuItem.DropDownItems.Add( t );
			}

			recentFilesToolStripMenuItem.Enabled = recentFilesToolStripMenuItem.DropDownItems.Count > 0;
		}

		/// <summary>
		/// Opens a recent file, after confirming with the user. Used as a
		/// click event.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void OpenRecentFile( object sender, EventArgs e )
		{
			ToolStripItem item = sender as ToolStripItem;
			if (sender == null)
				return;
			
			FileInfo fi = item.Tag as FileInfo;
			if (fi == null)
				return;
			
			if (MessageBox.Show( "Load configuration from " + fi.Name + "?", OriginalTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
				return;

			OpenFile( fi.FullName );
		}

		// Functions to display relevant data.


		/// <summary>
		/// Sets the title (and the device name, which is displayed at the bottom
		/// too, because it might not originate in the GUI).
		/// </summary>
		private void SetTitle()
		{
			StringBuilder t = new StringBuilder();
			// Don't use BuildEpuVersionString because it doesn't give us
			// a chance to hide junk if we're not connected.
			t.Append( OriginalTitle );
			t.Append( " " );
			t.Append( Program.VerString() );

			if (! string.IsNullOrEmpty( Serial.PortName )) {
				t.Append( " - " );
				t.Append( Serial.PortName );
			}
			if (! string.IsNullOrEmpty( HWSerial )) {
				t.Append( " - " );
				t.Append( HWSerial );
			}
			if (! string.IsNullOrEmpty( HWName )) {
				t.Append( " - " );
				t.Append( HWName );
			}

			// Device callbacks arrive off the UI thread. The text is built here and only assigned
			// on the UI thread.
			BeginInvoke( (MethodInvoker) delegate {
				Text = t.ToString();
			});
		}

		/// <summary>
		/// Called when we hear back about the device name.
		/// </summary>
		/// <param name="name">Name.</param>
		private void DeviceName( string name )
		{
			HWName = name;
			BeginInvoke( (MethodInvoker) delegate {
				txtName.Text = string.IsNullOrEmpty( name ) ? kNameNotSet : name;
				txtName.Enabled = true;
				NameSetCancelControls();
			});
			SetTitle();
		}
		
		/// <summary>
		/// Called when we hear back about the device serial number.
		/// </summary>
		/// <param name="serial">Serial number.</param>
		private void DeviceSerial( string serial )
		{
			HWSerial = serial;
			BeginInvoke( (MethodInvoker) delegate {
				lbSerial.Text = serial;
			});
			SetTitle();
		}

		/// <summary>
		/// Called when we hear back about the averaging period.
		/// </summary>
		/// <param name="seconds">Seconds.</param>
		private void AveragingPeriod( double seconds )
		{
			BeginInvoke( (MethodInvoker) delegate {
				pnlIntPer.Enabled = true;
				// 0.5 s gives index 4 ("0.5"). The cast truncates, so a product just below a whole
				// number lands one entry lower.
				int i = ((int) (seconds * 10.0)) - 1;
				if (i >= 0 && i < cbIntPer.Items.Count) {
					Updating = true;
					cbIntPer.SelectedIndex = i;
					Updating = false;
				} else
					cbIntPer.SelectedIndex = 0;
			});
		}
		
		/// <summary>
		/// Called when we hear back about the internal hardware and bootstrap versions.
		/// </summary>
		/// <param name="n">N.</param>
		/// <param name="hw">HW.</param>
		private void DeviceVersion( int n, string hw )
		{
			// HWVerNum stays -1 until this runs, and FunctionChanged treats that as a board older
			// than version 9. The averaging panel is only enabled by a reply to this request, so
			// boards below 12 keep it disabled.
			HWVerNum = n;
			HWVerLetter = hw;
			// Fetch additional parameters that may not be supported on older
			// models
			if( HWVerNum >= 12 )
				Serial.GetAveragingPeriod();
		}
		
		// Form and serial connections

		/// <summary>
		/// Called after the form has displayed for the first time. Bring up
		/// the Device Select dialog if the serial port isn't open yet.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void Form1_Shown( object sender, EventArgs e )
		{
			bool nextAuto = true;

			// The first pass may pick a port automatically. After a port fails to open, nextAuto
			// is false for the passes that follow. Cancelling the dialog closes the main window.
			for (;;) {
				// Do this now because closing from the DeviceSelect screen makes everything okay.
				DeviceSelect dev = new DeviceSelect( nextAuto, false );
				if (dev.NeedToShowDialog) {
					DialogResult result = dev.ShowDialog();
					if (result != DialogResult.OK) {
						dev.Dispose();
						Close();
						return;
					}
				}
				Serial.PortName = dev.COMPort;
				dev.Dispose();
				
				if( ReadInitialStateFromDevice() )
					break;
				nextAuto = false;
			}
		}

		// Device data handling

		/// <summary>
		/// Called when the device reports the function of a channel. Builds the
		/// matching panel and shows it on the channel's tab.
		/// </summary>
		/// <param name="cnum">Channel number (1-based).</param>
		/// <param name="func">Function name as reported by the device.</param>
		private void FunctionChanged( int cnum, string func )
		{
			int n = cnum - 1;
			FunctionPanel con;

			// Accepts both old and new device names. Any unknown name gets an Off panel, so every
			// channel always has a panel.
			switch (func) {
			case "Off":
				con = new Off( cnum );
				break;
			case "Volt":
			case "mV":
				con = new mV( Serial, cnum );
				break;
			case "pH":
			case "pH-ISE":
			case "pH&ISE":
				con = new pH( Serial, cnum );
				break;
			case "Conductivity":
			case "Cond":
				con = new Conductivity( Serial, cnum );
				break;
			case "dO2":
				con = new Amperometric( Serial, cnum, Amperometric.Func.dO2 );
				break;
			case "Biosensor":
			case "Bio":
				con = new Amperometric( Serial, cnum, Amperometric.Func.Biosensor );
				break;
			case "RTD":
				con = new RTD( Serial, cnum );
				break;
			case "Thermistor":
			case "Therm":
				con = new Thermistor( Serial, cnum );
				break;
			default:
				con = new Off( cnum );
				break;
			}

			// The grid list only holds the new names. Old names are mapped here so IndexOf can
			// find them.
			if (HWVerNum < 9) {
				// Change old names to the new ones for older boards.
				if( func == "mV" )
					func = "Voltmeter";
				else if( func == "pH" )
					func = "pH&ISE";
			}

			// fnum indexes FunctionListLong, so both lists must keep the same order.
			int fnum = Array.IndexOf( FunctionListShort, func );
			if (fnum == -1)
				fnum = Array.IndexOf( FunctionListLong, func );
			if (fnum == -1)	// a name neither list holds: the function of the panel built for it
				fnum = con is mV ? 1 : con is pH ? 2 : 0;

			// Written on the device thread and read by NewReadings and the report, which do not
			// check it for null.
			ChannelFunction[n] = func;

			BeginInvoke( (MethodInvoker) delegate {
				// Configuring stops the grid change below from sending "set channel ... function"
				// back to the device. EndEdit first, so an open combo editor cannot overwrite the
				// new value.
				Configuring = true;
				Tab[n].Text = cnum + ": " + FunctionListLong[fnum];
				Panel[n] = con;
				dgvReadings.EndEdit();
				dgvReadings.Rows[n].Cells[1].Value = FunctionListLong[fnum];
				SetTab( Tab[n], con );
				Configuring = false;
				// Called after Configuring is cleared, so the panel's own setup is not suppressed.
				con.ReadInitialState();
			});

			// Start polling once all four channels are known.
			HaveFunctionCount++;
			if (!timer1.Enabled && HaveFunctionCount == 4) {
				BeginInvoke( (MethodInvoker) delegate {
					timer1.Start();
				});
			}

			// Panels with an offset get the device offset turned off.
			if (con.HasOffset)
				Serial.SendLine( "set channel " + cnum.ToString( CultureInfo.InvariantCulture ) + " offset off" );
		}

		/// <summary>
		/// Called with new raw readings. Hands them to the channel panels.
		/// </summary>
		/// <param name="value">Values.</param>
		/// <param name="unit">Units.</param>
		private void NewRaw( string[] value, string[] unit )
		{
			for (int i = 0; i < 4; i++) {
				// Channels that are off, or whose panel has not been built yet, keep their
				// previous raw value.
				if (value[i] == "Off" || Panel[i] == null)
					continue;

				if (value[i] == "+Over")
					Panel[i].LatestRaw = double.PositiveInfinity;
				else if (value[i] == "-Over")
					Panel[i].LatestRaw = double.NegativeInfinity;
				else {
					double v;
					// NumberStyles.Number accepts no exponent, so "1E-3" stores 0.0 here.
					// NewReadings parses with Float.
					Panel[i].LatestRaw = double.TryParse( value[i], NumberStyles.Number, CultureInfo.InvariantCulture, out v ) ? v : 0.0;
				}
			}
		}

		/// <summary>
		/// Called with new readings. Updates the grid, the panels and the charts.
		/// </summary>
		/// <param name="value">Values.</param>
		/// <param name="unit">Units.</param>
		private void NewReadings( string[] value, string[] unit )
		{
			// Set after the channel queries. The first reading afterwards enables Print Report.
			if (WaitingFirstResult) {
				WaitingFirstResult = false;
				BeginInvoke( (MethodInvoker) StateRetrievalComplete );
			}

			BeginInvoke( (MethodInvoker) delegate {
				for (int i = 0; i < 4; i++) {
					bool isOff = value[i] == "Off";
					// The title includes the unit, so a change of function or unit clears that
					// channel's history.
					string title = Environment.NewLine + (isOff ? "Off" : ChannelFunction[i] + " - " + unit[i]);
					if (LastTitle[i] != title) {
						EmptyChannel( i );
						LastTitle[i] = title;
						chart1.ChartAreas[i].AxisY.Title = title;
					}

					double v = 0.0;
					bool plot = false;
					bool valid = false;
					if (!isOff) {
						if (value[i] == "+Over") {
							v = double.PositiveInfinity;
							valid = true;
						} else if (value[i] == "-Over") {
							v = double.NegativeInfinity;
							valid = true;
						} else if (double.TryParse( value[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v )) {
							plot = true;
							valid = true;
						} else {
							v = double.NaN;
							valid = false;
						}
					}

					if (Panel[i] != null)
						Panel[i].NewValue( v, unit[i], valid );

					// Values are parsed with the invariant "." but shown with the user's decimal
					// separator.
					string shown = value[i].Replace( ".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator );
					dgvReadings.Rows[i].Cells[2].Value = valid ? shown : "-";
					dgvReadings.Rows[i].Cells[3].Value = valid ? unit[i] : "-";

					// Every reading adds exactly one point to each of the five series, empty if it
					// cannot be plotted. All series stay the same length and in step on the time
					// axis.
					if (plot)
						chart1.Series[i].Points.Add( v );
					else
						chart1.Series[i].Points.Add( new DataPoint() { IsEmpty = true } );
					ChartLengthAndScale( chart1.Series[i] );
				}

				// Keep the time axis moving along with the others.
				chart1.Series[4].Points.Add( new DataPoint() { IsEmpty = true } );
				ChartLengthAndScale( chart1.Series[4] );
				// Any new reading lifts the lockout set when a command was sent.
				ControlLockout( false );
			});
		}

		/// <summary>
		/// Trims a series to the maximum length and rescales its Y axis.
		/// </summary>
		/// <param name="ser">Series.</param>
		private void ChartLengthAndScale( Series ser )
		{
			// kMaxLen is 301 points, which fills X from 1 to 301 on the channel areas and -300 to
			// 0 on the time axis. The newest point is at 0.
			while (ser.Points.Count > kMaxLen)
				ser.Points.RemoveAt( 0 );

			ChartArea area = chart1.ChartAreas[ser.ChartArea];
			Axis y = area.AxisY;
			// NaN puts the axis back on automatic scaling before recalculating.
			y.Maximum = double.NaN;
			y.Minimum = double.NaN;
			area.RecalculateAxesScale();
			// Flat data would give a zero-height axis, so the span is forced to one unit. Readings
			// all at 7.0 give 7 to 8.
			if (Math.Abs( y.Minimum - y.Maximum ) < 1e-5)
				y.Maximum = y.Minimum + 1.0;
		}

		/// <summary>
		/// Puts a control on a tab page, replacing what was there.
		/// </summary>
		/// <param name="page">Tab page.</param>
		/// <param name="what">Control to show.</param>
		private static void SetTab( System.Windows.Forms.TabPage page, System.Windows.Forms.Control what )
		{
			page.Controls.Clear();
			if (what == null)
				return;
			page.Controls.Add( what );
			what.Dock = DockStyle.Fill;
		}

		/// <summary>
		/// Called for each line received from the device. Offers it to the panels
		/// until one of them handles it.
		/// </summary>
		/// <param name="line">Line.</param>
		private void LineReceived( string line )
		{
			// Lines are ignored while the update dialog owns the port.
			if (FirmwareUpdating)
				return;

			// Blank lines are dropped. The first panel that returns true consumes the line.
			string[] split = line.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			if (split.Length == 0)
				return;

			BeginInvoke( (MethodInvoker) delegate {
				foreach (FunctionPanel p in Panel) {
					if (p != null && p.LineReceived( split ))
						return;
				}
			});
		}

		/// <summary>
		/// Lays out the four channel charts and the shared time axis below them.
		/// </summary>
		private void SetupCharts()
		{
			float top = 0f;
			for (int i = 0; i < 5; i++) {
				bool isAxis = i == 4;
				bool isLast = i == 3;
				// Four areas of 22.5 % plus a 10 % axis strip fill 100 % of the chart height.
				float height = isAxis ? 10f : 22.5f;
				ChartArea area = chart1.ChartAreas[i];

				area.Position = new ElementPosition( 0f, top, 98f, height );
				top += height;

				area.AxisY.LabelAutoFitStyle = LabelAutoFitStyles.None;
				area.AxisX.Minimum = isAxis ? -300 : 1;
				area.AxisX.Maximum = isAxis ? 0 : kMaxLen;
				area.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
				area.AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;
				area.AxisX.MajorGrid.Interval = kXTickInt;
				area.AxisX.Interval = kXTickInt;
				area.AxisX.LabelStyle.Interval = kXTickInt;
				area.AxisX.MajorTickMark.Interval = kXTickInt;

				if (!isAxis) {
					area.AxisX.LabelStyle.Enabled = false;
					area.AlignmentStyle = AreaAlignmentStyles.PlotPosition | AreaAlignmentStyles.AxesView;
					// Each channel area aligns with the time-axis area so all plot regions line up
					// horizontally.
					area.AlignWithChartArea = chart1.ChartAreas[4].Name;
					// Only the bottom channel chart shows tick marks, just above the shared
					// labels.
					area.AxisX.MajorTickMark.Enabled = isLast;
					area.AxisX.MajorGrid.Enabled = false;
					area.AxisY.MajorGrid.Enabled = false;
				} else {
					area.AxisX.MajorTickMark.Enabled = false;
					foreach (Series s in chart1.Series) {
						if (s.ChartArea == area.Name)
							s.Color = System.Drawing.Color.Transparent;
					}
					area.AxisX.LineWidth = 0;
					// Zero height leaves only the axis labels visible. The 10 % left inset matches
					// the aligned channel plots.
					area.InnerPlotPosition = new ElementPosition( 10f, 0f, 88f, 0f );
					area.AxisX.LabelStyle.Enabled = true;
				}

				// Includes the dummy series, so all five start at kMaxLen points.
				EmptyChannel( i );
			}
		}

		/// <summary>
		/// Fills a series with empty points.
		/// </summary>
		/// <param name="i">Series index.</param>
		private void EmptyChannel( int i )
		{
			chart1.Series[i].Points.Clear();
			for (int j = 0; j < kMaxLen; j++)
				chart1.Series[i].Points.Add( new DataPoint() { IsEmpty = true } );
		}

		/// <summary>
		/// Close the serial port and cleanly drop back to an initial state.
		/// </summary>
		private void SerialClose()
		{
			// stop the timer
			timer1.Stop();
			// close the port
			if (Serial.IsOpen)
				Serial.Close();
		}
		
		/// <summary>
		/// Opens the serial port, warning and returning false if there's an error.
		/// </summary>
		/// <returns><c>true</c>, if open was serialed, <c>false</c> otherwise.</returns>
		private bool SerialOpen()
		{
			if (Serial.IsOpen)
				SerialClose();
			
			if (string.IsNullOrEmpty(Serial.PortName))
				return false;
			
			try {
				Serial.Open();
				return true;
			} catch( Exception e ) {
				MessageBox.Show( "Error opening serial port " + Serial.PortName + ".\r\n\r\n" + e.Message , OriginalTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
		}

		/// <summary>
		/// Read the initial state from the device. This is called as part of startup
		/// and also when we are re-connecting due to a Load Configuration.
		/// </summary>
		/// <returns><c>true</c>, if initial state from device was readed, <c>false</c> otherwise.</returns>
		private bool ReadInitialStateFromDevice()
		{
			BeginInvoke( (MethodInvoker) delegate {
				printCalibrationReportToolStripMenuItem.Enabled = false;
			});
			// Returns false only when the port cannot be opened. Replies arrive later through the
			// serial events.
			if( ! SerialOpen())
				return false;

			// We use this below to determine when all 4 functions have been set
			HaveFunctionCount = 0;
			
			// At this point, find out what's connected, get the version.
			Serial.ClearCommandLine();	// wait for the serial port to settle (should only take a moment)
			// Version is asked first because function names are mapped using HWVerNum.
			Serial.GetVersion();			// check for valid device
			Serial.GetName();
			Serial.GetSerial();
			Serial.SendLine( "get channel 1 function" );	// and the rest will fall into place

			// Find the functions for all 4 channels.
			Serial.SendLine( "get channel 2 function" );
			Serial.SendLine( "get channel 3 function" );
			Serial.SendLine( "get channel 4 function" );

			WaitingFirstResult = true;
			
			return true;
		}
		
		/// <summary>
		/// Called when we have device channel info from all four channels.
		/// </summary>
		private void StateRetrievalComplete()
		{
			printCalibrationReportToolStripMenuItem.Enabled = true;
		}

		/// <summary>
		/// The DeviceError method that warns the user of errors.
		/// </summary>
		/// <param name="text">Text (from the device).</param>
		private void DeviceError( string text )
		{
			MessageBox.Show( text, OriginalTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		// Channel setup stuff.

		/// <summary>
		/// Handle the timer1 timer tick.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void timer1_Tick( object sender, EventArgs e )
		{
			// Polls only when earlier commands have drained, so slow replies do not make ticks
			// pile up.
			if (Serial.QueueEmpty) {
				Serial.SendLine( "blink" );
				Serial.SendLine( "r" );
				Serial.SendLine( "adc" );
			}
		}

		/// <summary>
		/// Handles the CellValueChanged event. This lets them select the function
		/// for each channel.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void dgv_CellValueChanged( object sender, DataGridViewCellEventArgs e )
		{
			// Column 1 is Function. Configuring skips changes made by code rather than the user.
			if (e.ColumnIndex != 1 || e.RowIndex < 0 || Configuring)
				return;

			// The row is 0-based and the device channel is 1-based.
			int cnum = e.RowIndex;

			string func = dgvReadings.Rows[cnum].Cells[1].Value as string;
			if (HWVerNum < 9) {
				// Change new names to the old ones for older boards.
				if( func == "Voltmeter" )
					func = "mV";
				else if( func == "pH&ISE" )
					func = "pH";
			}
			// The grid and averaging box stay disabled until the next reading arrives.
			ControlLockout( true );
			Serial.SendLine( "set channel " + (cnum + 1) + " function " + func );
		}

		/// <summary>
		/// Handles the CurrentCellDirtyStateChanged event. This force the grid to immediately publish
		/// cell changes on a selection change. Otherwise, the row and the Function->ChannelFunction
		/// setting are seen out of sync
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void dgv_CurrentCellDirtyStateChanged( object sender, EventArgs e )
		{
			// Commits the combo choice at once, so CellValueChanged fires on selection rather than
			// when the cell loses focus.
			if (dgvReadings.IsCurrentCellDirty)
				dgvReadings.CommitEdit( DataGridViewDataErrorContexts.Commit );
		}

		/// <summary>
		/// Handles the CellClick event. This clicking a function-selector cell the combobox opens.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void dgv_CellClick( object sender, DataGridViewCellEventArgs e )
		{
			if( e.ColumnIndex != Function.Index || e.RowIndex < 0)
				return;
			// BeginEdit and DroppedDown open the list on a single click instead of needing a
			// second click.
			DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell) (dgvReadings[e.ColumnIndex, e.RowIndex]);
			dgvReadings.CurrentCell = cell;
			dgvReadings.BeginEdit( true );
			DataGridViewComboBoxEditingControl comboBox = dgvReadings.EditingControl as DataGridViewComboBoxEditingControl;
			if (comboBox != null)
				comboBox.DroppedDown = true;
		}
		
		/// <summary>
		/// Handles the Exit button.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SerialClose();
			Close();
		}

		/// <summary>
		/// Handles the Firmware Update menu item.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void firmwareUpdateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Stops polling and frees the port before the update dialog takes it. The modal dialog
			// blocks until done, then the device state is read again.
			SerialClose();
			FirmwareUpdating = true;
			new FirmwareUpdate( Serial ).ShowDialog();
			FirmwareUpdating = false;
			ReadInitialStateFromDevice();
		}

		/// <summary>
		/// Handles the Clear button.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void bnClear_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < 4; i++)
				EmptyChannel( i );
		}

		/// <summary>
		/// Handles the About menu item.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			new About( HWVerNum, HWVerLetter, HWSerial, HWName, Serial.PortName ?? "?" ).ShowDialog();
		}

		// Load and Save

		/// <summary>
		/// Handle the "Save Configuration" button being pressed
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			dgvReadings.EndEdit();		// cancel any types of ongoing editing when the file-menu is pressed

			saveFileDialog1.FileName = "";
			if (saveFileDialog1.ShowDialog() != DialogResult.OK)
				return;
			// The reply comes back through ConfigDone, which writes to saveFileDialog1.FileName.
			// That name must stay as chosen until then.
			Serial.FetchConfig();
		}

		/// <summary>
		/// We just sent all the config lines to the device and it has reloaded all its settings.
		/// Just repeat the same calls as when we re-connect.
		/// </summary>
		private void Reconfigured()
		{
			ReadInitialStateFromDevice();
		}

		/// <summary>
		/// We have all the config lines from the device. Write them to a file.
		/// </summary>
		/// <param name="configLines">Config lines (equivalent to the ones in ConfigureSensor).</param>
		private void ConfigDone( List<string> configLines)
		{
			try {
				// The header lines start with "#". The device lines follow unchanged in the order
				// received.
				using (TextWriter writer = File.CreateText( saveFileDialog1.FileName )) {
					DateTime now = DateTime.Now;
					writer.WriteLine( "# Configuration saved: " + now.ToString("yyyy-MM-dd HH:mm:ss zzz"));

					string s = !string.IsNullOrEmpty(HWSerial) ? HWSerial : kSerialNotSet;
					string n = !string.IsNullOrEmpty(HWName) ? HWName : kNameNotSet;
					writer.WriteLine( "# Device serial: " + s );
					writer.WriteLine( "# Device name: " + n );

					// Write the config lines to the file in the order they were received
					// (the device list will always be the same)
					foreach (string line in configLines)
						writer.WriteLine(line);
					writer.Close();
				}
				RecentFiles.Add( saveFileDialog1.FileName );
				FillRecentFiles();
			} catch (Exception e) {
				MessageBox.Show( "Error saving configuration file: " + e.Message, OriginalTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// Handle the "Load Configuration" button being pressed
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			dgvReadings.EndEdit();		// cancel any types of ongoing editing when the file-menu is pressed

			openFileDialog1.FileName = "";
			if (openFileDialog1.ShowDialog() != DialogResult.OK)
				return;

			OpenFile( openFileDialog1.FileName );
		}

		/// <summary>
		/// Opens the named file and sends the contents to the device. This is
		/// factored out so we can call it from either Load Configuration or
		/// from a Recent File menu item.
		/// </summary>
		/// <param name="fileName">File name.</param>
		private void OpenFile( string fileName )
		{
			try {
				// Sends the file's lines as they are. The device's Reconfigured event then
				// triggers a full re-read.
				string[] lines = File.ReadAllLines( fileName );
				Serial.SendConfig( lines );
				RecentFiles.Add( fileName );
				FillRecentFiles();
			} catch (Exception e) {
				MessageBox.Show( "Error opening configuration file: " + e.Message, OriginalTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		// Name setting

		/// <summary>
		/// Handle setting the name.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void txtName_TextChanged(object sender, EventArgs e)
		{
			NameSetCancelControls();
			Checkers.Text( txtName, errorProvider1, true );
		}
		
		/// <summary>
		/// Name sets/cancels controls. Called by pretty much anything that may change the
		/// text of the name box.
		/// </summary>
		private void NameSetCancelControls()
		{
			// The "(not set)" placeholder counts as an empty name. Set and Cancel show only while
			// the text differs from the device name.
			string name = (txtName.Text == kNameNotSet) ? "" : txtName.Text;
			
			bool canSetCancel = name != HWName;
			bnNameSet.Visible = canSetCancel;
			bnNameSet.Enabled = Checkers.Text( txtName, errorProvider1, true );
			bnNameCancel.Visible = canSetCancel;
		}
		
		/// <summary>
		/// Handle the "Set" button
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void bnNameSet_Click(object sender, EventArgs e)
		{
			Serial.SetName( txtName.Text );
			// Reading the name back goes through DeviceName, which refreshes the box and hides Set
			// and Cancel.
			Serial.GetName();
		}
		
		/// <summary>
		/// Restore everything to defaults (except calibration).
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void resetToDefaultsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if( MessageBox.Show("Reset hardware to factory default settings?", OriginalTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation ) == DialogResult.OK )
				Serial.FactoryReset();
		}
		
		private void printCalibrationReportToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Report r = new Report( new Report.IReportGenerator[] { this, Panel[0], Panel[1], Panel[2], Panel[3] } );
			r.ShowDialog();
		}
		
		/// <summary>
		/// Handle the "Cancel" button. Reset the controls to the device name.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void bnNameCancel_Click(object sender, EventArgs e)
		{
			// Re-reading the device name restores the box through DeviceName.
			Serial.GetName();
		}
		
		// From Report.IReportGenerator
		public void ReportGenerator( Section sec )
		{
			Paragraph p = sec.AddParagraph();
			FormattedText bold = p.AddFormattedText( TextFormat.Bold );
			bold.Font.Size = 12;
			bold.AddText( "Device Setup" );
			p.AddLineBreak();
			p.AddLineBreak();
			
			p.AddText( "Serial number: " + HWSerial );
			p.AddLineBreak();
			p.AddText( "Device Name: " );
			p.AddText( string.IsNullOrEmpty( HWName ) ? kNameNotSet : HWName );
			p.AddLineBreak();
			
			p = sec.AddParagraph();
			for (int i = 0; i < 4; i++) {
				if (ChannelFunction[i] != null) {
					p.AddText( "Channel " + (i + 1) + ": " );
					p.AddText( ChannelFunction[i] );
					p.AddLineBreak();
				}
			}
		}
		
		// From Form
		
		/// <summary>
		/// Allow the form to close.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void Form1_FormClosing( object sender, FormClosingEventArgs e)
		{
			e.Cancel = false;
		}
		
		/// <summary>
		/// Called before Help menu opens. Turn on firmware update if shift pressed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void helpToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			// Firmware Update is enabled only if Shift is held as the Help menu opens.
			firmwareUpdateToolStripMenuItem.Enabled = (Control.ModifierKeys == Keys.Shift);
		}

		/// <summary>
		/// Called when the Averaging combobox changes.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event data.</param>
		private void cbIntPer_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Updating is set when the device itself reported the period, so that value is not
			// sent straight back.
			if (Updating)
				return;
			ControlLockout( true );

			// Index 0 to 9 maps to 0.1 to 1.0 s, matching the list filled in the constructor.
			double v = (cbIntPer.SelectedIndex + 1) / 10.0;
			Serial.SetAveraging( v );
		}

		// Local stuff

		/// <summary>
		/// Controls the lockout. Called with True anytime there is external command traffic
		/// to the device, eg setting new values to circuitboard. Called with False
		/// by NewReadings when there is a new sample ready. "No news is good news."
		/// </summary>
		/// <param name="disable">If set to <c>true</c> disable.</param>
		private void ControlLockout( bool disable )
		{
			dgvReadings.Enabled = ! disable;
			cbIntPer.Enabled = ! disable;
		}
	}
}
