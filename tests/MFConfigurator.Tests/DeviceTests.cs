using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using QuadSensor_Configurator;
using QuadSensor_Configurator.Function;
using Xunit;
using static MFConfigurator.Tests.TestSupport;

namespace MFConfigurator.Tests
{
	// Form1 against the device stand-in, started as the program starts it.
	public class DeviceTests
	{
		/// <summary>
		/// Panels are indexed from 0: index 3 is channel 4, as Tab's "4: " caption shows.
		/// </summary>
		private static FunctionPanel[] Panels( Form1 f ) { return Get<FunctionPanel[]>( f, "Panel" ); }

		/// <summary>
		/// A tab's caption is the channel number, a colon and the function name, for example "4:
		/// Off".
		/// </summary>
		private static string Tab( Form1 f, int n ) { return Get<TabPage[]>( f, "Tab" )[n].Text; }

		[Fact]
		public void ConnectsAndShowsTheDeviceStateAndReadings()
		{
			using (Device d = new Device())
			using (Form1 f = d.Connected()) {
				Assert.Equal( "EPU452-0001", Get<Label>( f, "lbSerial" ).Text );
				Assert.Equal( "IsoPod", Get<TextBox>( f, "txtName" ).Text );
				Assert.Equal( "1.0", Get<ComboBox>( f, "cbIntPer" ).Text );
				Assert.Equal( new[] { "1: Voltmeter", "2: pH&ISE", "3: Thermistor", "4: Off" }, Enumerable.Range( 0, 4 ).Select( n => Tab( f, n ) ) );
				Assert.IsType<Off>( Panels( f )[3] );
				DataGridView grid = Get<DataGridView>( f, "dgvReadings" );
				Assert.True( double.TryParse( (string) grid.Rows[0].Cells[2].Value, out double v ) );
				Assert.Equal( "mV", grid.Rows[0].Cells[3].Value );
				// Channel 4 starts Off, so its reading cell holds "-" instead of a number.
				Assert.Equal( "-", grid.Rows[3].Cells[2].Value );
				Assert.Contains( "MF Configurator", f.Text );
				Assert.Contains( "EPU452-0001", f.Text );
			}
		}

		[Fact]
		public void ChoosingAFunctionRebuildsTheChannel()
		{
			using (Device d = new Device())
			using (Form1 f = d.Connected()) {
				DataGridView grid = Get<DataGridView>( f, "dgvReadings" );
				// Each name maps to the panel type at the same index, so dO2 and Biosensor both
				// build an Amperometric panel.
				var panels = new[] { typeof( Off ), typeof( mV ), typeof( pH ), typeof( Conductivity ), typeof( RTD ), typeof( Thermistor ), typeof( Amperometric ), typeof( Amperometric ) };
				string[] names = { "Off", "Voltmeter", "pH&ISE", "Conductivity", "RTD", "Thermistor", "dO2", "Biosensor" };
				// Going from last to first makes every step a change from the Off that channel 4
				// starts with: Biosensor comes first and Off comes last.
				for (int i = names.Length - 1; i >= 0; i--) {
					grid.Rows[3].Cells[1].Value = names[i];
					// names[i] becomes the failure message if the wait times out.
					Assert.True( WaitFor( () => Tab( f, 3 ) == "4: " + names[i] && Panels( f )[3].GetType() == panels[i] ), names[i] );
				}
				grid.Rows[0].Cells[1].Value = "Conductivity";
				// Conductivity shows µS/cm as its unit, and the wait also needs the grid enabled
				// before it passes.
				Assert.True( WaitFor( () => (string) grid.Rows[0].Cells[3].Value == "\u00b5S/cm" && grid.Enabled ) );
			}
		}

		[Fact]
		public void SettingsReachTheDeviceAndComeBackOnAReconnect()
		{
			using (Device d = new Device()) {
				using (Form1 f = d.Connected()) {
					// The indices set here match the texts checked after the reconnect: cbRange 1
					// shows "75 °C", cbDP 3 shows "2", cbDP 1 shows "0", and averaging 4 shows
					// "0.5".
					Get<ComboBox>( Panels( f )[2], "cbRange" ).SelectedIndex = 1;
					Get<ComboBox>( Panels( f )[2], "cbDP" ).SelectedIndex = 3;
					Get<ComboBox>( Panels( f )[0], "cbDP" ).SelectedIndex = 1;
					Get<ComboBox>( f, "cbIntPer" ).SelectedIndex = 4;
					EPU452 epu = Get<EPU452>( f, "Serial" );
					// Waits until every queued command has left and the averaging box is enabled,
					// so that the settings are sent before Exit closes the port.
					Assert.True( WaitFor( () => epu.QueueEmpty && Get<ComboBox>( f, "cbIntPer" ).Enabled ) );
					Click( f, "exitToolStripMenuItem_Click" );
				}
				using (Form1 f = d.Connected()) {
					Assert.True( WaitFor( () => Get<ComboBox>( Panels( f )[2], "cbRange" ).Text == "75 \u00b0C" ) );
					Assert.True( WaitFor( () => Get<ComboBox>( Panels( f )[2], "cbDP" ).Text == "2" ) );
					Assert.True( WaitFor( () => Get<ComboBox>( Panels( f )[0], "cbDP" ).Text == "0" ) );
					Assert.Equal( "0.5", Get<ComboBox>( f, "cbIntPer" ).Text );
				}
			}
		}

		[Fact]
		public void AveragingKeepsItsValueUnderACommaDecimalLocale()
		{
			// The device writes and reads its averaging with a dot, whatever the user's locale.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Under de-DE the comma is the decimal separator, so 0.5 formatted by this culture
			// would read "0,5".
			Thread.CurrentThread.CurrentCulture = new CultureInfo( "de-DE" );
			try {
				using (Device d = new Device())
				using (Form1 f = d.Connected()) {
					ComboBox averaging = Get<ComboBox>( f, "cbIntPer" );
					// Index 9 is the starting averaging, which the first test sees as "1.0".
					Assert.Equal( 9, averaging.SelectedIndex );
					averaging.SelectedIndex = 4;
					Assert.True( WaitFor( () => d.Log.Contains( "> EPU452 Averaging 0.5 s" ) ) );
					// This condition never holds, so the call only waits 500 ms. That gives a
					// misread echo time to move the box or send a second set command, and the two
					// assertions below rule both out.
					WaitFor( () => false, 500 );
					Assert.Equal( 4, averaging.SelectedIndex );
					Assert.Equal( new[] { "< set averaging 0.5" }, d.Log.Split( '\n' ).Where( l => l.Contains( "< set averaging" ) ).Select( l => l.Substring( l.IndexOf( '<' ) ).Trim() ) );
				}
			} finally {
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void NameIsSetOrRestored()
		{
			using (Device d = new Device())
			using (Form1 f = d.Connected()) {
				TextBox name = Get<TextBox>( f, "txtName" );
				Button set = Get<Button>( f, "bnNameSet" ), cancel = Get<Button>( f, "bnNameCancel" );
				name.Text = "Bench 2";
				Assert.True( set.Visible && set.Enabled && cancel.Visible );
				Click( f, "bnNameSet_Click" );
				Assert.True( WaitFor( () => f.Text.EndsWith( " - Bench 2" ) && !set.Visible ) );

				name.Text = "Other";
				Click( f, "bnNameCancel_Click" );
				// Cancel puts back the last name that was set, "Bench 2", not the starting
				// "IsoPod".
				Assert.True( WaitFor( () => name.Text == "Bench 2" && !cancel.Visible ) );
			}
		}

		[Fact]
		public void ConfigurationIsSavedLoadedAndRemembered()
		{
			// A GUID in the name keeps each run's file apart from any other.
			string file = Path.Combine( Path.GetTempPath(), "mfconf-test-" + Guid.NewGuid().ToString( "N" ) + ".mfconf" );
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers( "Save", file )) {
				Click( f, "saveAsToolStripMenuItem_Click" );
				// The wait needs the END line as well as the file itself, so that a partly written
				// file is not read.
				Assert.True( WaitFor( () => File.Exists( file ) && File.ReadAllText( file ).Contains( "END" ) ) );
				string[] lines = File.ReadAllLines( file );
				Assert.StartsWith( "# Configuration saved: ", lines[0] );
				Assert.Equal( new[] { "# Device serial: EPU452-0001", "# Device name: IsoPod", "START CONFIG" }, lines.Skip( 1 ).Take( 3 ) );
				Assert.Equal( "END", lines.Last() );

				DataGridView grid = Get<DataGridView>( f, "dgvReadings" );
				// Moving channel 1 to RTD first makes the load visible: the load is proven when
				// channel 1 returns to mV.
				grid.Rows[0].Cells[1].Value = "RTD";
				Assert.True( WaitFor( () => Panels( f )[0] is RTD ) );
				answers.Add( "Open", file );
				Click( f, "openToolStripMenuItem_Click" );
				Assert.True( WaitFor( () => Panels( f )[0] is mV, 20000 ) );

				ToolStripMenuItem recent = Get<ToolStripMenuItem>( f, "recentFilesToolStripMenuItem" );
				// Opening the file put it first in the recent list. Its text is "&1 " plus the
				// file name, and the ampersand makes 1 the item's access key.
				Assert.Equal( "&1 " + Path.GetFileName( file ), recent.DropDownItems[0].Text );
				grid.Rows[0].Cells[1].Value = "RTD";
				Assert.True( WaitFor( () => Panels( f )[0] is RTD ) );
				// Loading from the recent list asks for confirmation first, and OK answers that
				// prompt.
				answers.Add( "OK" );
				recent.DropDownItems[0].PerformClick();
				Assert.True( WaitFor( () => Panels( f )[0] is mV, 20000 ) );
				Assert.Equal( "Load configuration from " + Path.GetFileName( file ) + "?", answers.Seen.Last() );

				answers.Add( "OK" );
				// A file that does not exist produces an error prompt, answered with OK, rather
				// than an exception out of OpenFile.
				Call( f, "OpenFile", file + ".missing" );
				Assert.StartsWith( "Error opening configuration file: ", answers.Seen.Last() );

				// A new Form1 shows the same first recent entry, so the list outlives the form
				// that made it.
				using (Form1 restarted = new Form1())
					Assert.Equal( recent.DropDownItems[0].Text, Get<ToolStripMenuItem>( restarted, "recentFilesToolStripMenuItem" ).DropDownItems[0].Text );
			}
		}

		[Fact]
		public void ResetToDefaultsAsksAndShowsTheDefaults()
		{
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers()) {
				// Channel 2 moves to dO2 and the name changes, so the reset has something to undo.
				// The defaults are pH for channel 2 and the name IsoPod.
				Get<DataGridView>( f, "dgvReadings" ).Rows[1].Cells[1].Value = "dO2";
				Get<TextBox>( f, "txtName" ).Text = "Changed";
				Click( f, "bnNameSet_Click" );
				Assert.True( WaitFor( () => Panels( f )[1] is Amperometric && Get<string>( f, "HWName" ) == "Changed" ) );

				answers.Add( "OK" );
				Click( f, "resetToDefaultsToolStripMenuItem_Click" );
				Assert.True( WaitFor( () => Panels( f )[1] is pH && Get<TextBox>( f, "txtName" ).Text == "IsoPod" ) );
				Assert.Equal( "Reset hardware to factory default settings?", answers.Seen[0] );
			}
		}

		[Fact]
		public void DeviceErrorIsShown()
		{
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers( "OK" )) {
				Get<EPU452>( f, "Serial" ).SendLine( "set channel 9 dp 2" );
				Assert.True( WaitFor( () => answers.Done ) );
				Assert.StartsWith( "ERROR ", answers.Seen[0] );
			}
		}

		[Fact]
		public void ClearEmptiesTheChartsAndExitEnds()
		{
			using (Device d = new Device()) {
				// No using block here: Exit disposes the form, as the assertions below check.
				Form1 f = d.Connected();
				var chart = Get<System.Windows.Forms.DataVisualization.Charting.Chart>( f, "chart1" );
				Assert.True( WaitFor( () => chart.Series[0].Points.Any( p => !p.IsEmpty ) ) );
				Click( f, "bnClear_Click" );
				Assert.All( chart.Series.Take( 4 ), s => Assert.True( s.Points.All( p => p.IsEmpty ) ) );
				Click( f, "exitToolStripMenuItem_Click" );
				Assert.False( Get<EPU452>( f, "Serial" ).IsOpen );
				Assert.True( f.IsDisposed );

				// Closing the window, not Exit, frees the port too.
				f = d.Connected();
				f.Close();
				Assert.False( Get<EPU452>( f, "Serial" ).IsOpen );
			}
		}
	}
}
