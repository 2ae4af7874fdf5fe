/*
 * Builds a Report from the connected main form, its first four function panels and a fixed
 * calibration section, then checks the preview's status bar before and after a zoom. It exports to
 * PDF and RTF, with each save dialog answered from the Answers queue, and looks for the same
 * expected lines in both files. Printing counts as done once the PDF queue's completed-job list
 * grows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using MigraDocCore.DocumentObjectModel;
using QuadSensor_Configurator;
using QuadSensor_Configurator.Function;
using Xunit;
using static MFConfigurator.Tests.TestSupport;

namespace MFConfigurator.Tests
{
	// File > Print Report: the report of the connected device, its preview, exports and printing.
	public class ReportTests
	{
		// A calibration section, as a channel with a calibration would write it.
		private class Calibration : Report.IReportGenerator
		{
			public void ReportGenerator( Section sec )
			{
				// The table gets its values as strings, so the test can look for them verbatim in
				// the exports.
				Report.CalTable( sec, new Report.CalData { FromUnits = "mV", ToUnits = "pH", From1 = "414.1", To1 = "0.00", From2 = "-0.5", To2 = "7.00" } );
			}
		}

		private static string Run( string command, string args )
		{
			// Output is read to the end before waiting, so a full pipe cannot block the child
			// process.
			using (Process p = Process.Start( new ProcessStartInfo( command, args ) { RedirectStandardOutput = true, UseShellExecute = false } )) {
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		[Fact]
		public void ReportShowsExportsAndPrintsTheDeviceSetup()
		{
			// GetTempFileName creates its file, so the extension makes a new, separate export
			// path.
			string pdf = Path.GetTempFileName() + ".pdf", rtf = Path.GetTempFileName() + ".rtf";
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers( "Save", pdf )) {
				FunctionPanel[] panels = Get<FunctionPanel[]>( f, "Panel" );
				Get<ComboBox>( panels[0], "cbDP" ).SelectedIndex = 3;
				Report r = new Report( new Report.IReportGenerator[] { f, panels[0], panels[1], panels[2], panels[3], new Calibration() } );
				r.Show();
				Label status = Get<Label>( r, "statusBar" );
				Assert.StartsWith( "Page 1 of 1 - Zoom: ", status.Text );
				string before = status.Text;
				Click( r, "bnZoomIn_Click" );
				Assert.NotEqual( before, status.Text );

				Click( r, "PDFToolStripMenuItem_Click" );
				// Each save dialog takes one queued answer, so the RTF answer must be queued
				// before its click.
				answers.Add( "Save", rtf );
				Click( r, "wordRTFToolStripMenuItem_Click" );
				foreach (string text in new[] { Run( "pdftotext", "-layout " + pdf + " -" ), File.ReadAllText( rtf ) }) {
					foreach (string s in new[] { "Quad MF isoPod Configuration and Calibration Report", "Serial number: EPU452-0001", "Device Name: IsoPod",
						"Channel 1 - Voltmeter", "Decimal Places: 2", "Channel 2 - pH&ISE", "Channel 3 - Thermistor", "Decimal Places: Automatic",
						"Channel 4 - Off", "414.1", "7.00", "Report generated" })
						Assert.Contains( s, text );
				}

				// This is the baseline line count, so only a new completed job can make the later
				// count larger.
				int printed = Run( "lpstat", "-W completed -o PDF" ).Split( '\n' ).Length;
				Click( r, "printToolStripMenuItem_Click" );
				Assert.True( WaitFor( () => Run( "lpstat", "-W completed -o PDF" ).Split( '\n' ).Length > printed, 20000 ) );
				r.Close();
			}
		}
	}
}
