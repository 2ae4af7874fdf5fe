using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using QuadSensor_Configurator;
using Xunit;
using static MFConfigurator.Tests.TestSupport;

namespace MFConfigurator.Tests
{
	// Help > Firmware Update against the device stand-in, answered as a user would.
	public class FirmwareUpdateTests
	{
		[Fact]
		public void MasterThenChannelsUpdateAndTheWindowReconnects()
		{
			// As .NET does under a debugger: a control touched off its own thread throws.
			Control.CheckForIllegalCrossThreadCalls = true;
			try {
				MasterThenChannelsUpdate();
			} finally {
				// Putting false back keeps the cross-thread check to this test alone.
				Control.CheckForIllegalCrossThreadCalls = false;
			}
		}

		private static void MasterThenChannelsUpdate()
		{
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers( "Master" )) {
				// The answers go in order. Master chooses what to update, the two OKs accept
				// "Update data sent." and "Update done", and Close ends the dialog.
				answers.Add( "OK" );
				answers.Add( "OK" );
				answers.Add( "Close" );
				Click( f, "firmwareUpdateToolStripMenuItem_Click" );

				Assert.StartsWith( "Update data sent.", answers.Seen[1] );
				Assert.Equal( "Update done", answers.Seen[2] );
				Assert.Contains( "firmware image of 60 bytes accepted", d.Log );
				foreach (int n in new[] { 1, 2, 3, 4 })
					Assert.Contains( "_reconfigure " + n, d.Log );
				Get<System.Windows.Forms.DataGridView>( f, "dgvReadings" ).Rows[0].Cells[2].Value = "-";
				Assert.True( WaitFor( () => Ready( f ) ) );
			}
		}

		[Fact]
		public void DeviceSilentAfterTheLoaderStartsFailsTheUpdateAndFreesThePort()
		{
			// A device whose loader answers '^' and then sends no block length.
			string port = Path.Combine( Path.GetTempPath(), "mfconf-silent-" + Guid.NewGuid().ToString( "N" ) );
			// socat links a pseudo-terminal at port. The shell behind it waits for one line
			// containing _firmware32, prints only '^', and then stays silent for 20 seconds, so no
			// block size bytes ever follow.
			ProcessStartInfo psi = new ProcessStartInfo( "socat", "PTY,link=" + port + ",rawer,echo=0 \"SYSTEM:grep -m1 _firmware32 >/dev/null; printf ^; sleep 20\"" ) { UseShellExecute = false };
			using (Process device = Process.Start( psi ))
			using (EPU452 epu = new EPU452())
			using (Answers answers = new Answers( "Master" )) {
				// The link exists only once socat is running, so the port is opened after it
				// appears.
				Assert.True( WaitFor( () => File.Exists( port ) ) );
				epu.PortName = port;
				answers.Add( "OK" );
				answers.Add( "Close" );
				using (FirmwareUpdate update = new FirmwareUpdate( epu )) {
					update.ShowDialog();
					Assert.StartsWith( "Failed: ", answers.Seen[1] );
					// Reaches into the dialog's updater to check that the failure left its
					// SerialPort closed.
					Assert.False( Get<SerialPort>( Get<object>( update, "TheUpdater" ), "SerialPort" ).IsOpen );
				}
				// Kill ends socat before its 20-second sleep runs out.
				device.Kill();
			}
		}

		[Fact]
		public void RefusedImageShowsTheDeviceError()
		{
			string hex = Path.GetTempFileName() + ".hex";
			// An address record and the end record carry no data, so the image is the signature
			// alone and CheckImage answers "No blocks".
			File.WriteAllText( hex, ":020000041D00DD\n:00000001FF\n" );
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers( "Browse..." )) {
				// The fifth prompt seen, answered by OK, is the one that carries the device's
				// error.
				answers.Add( "Open", hex );
				answers.Add( "Loaded" );
				answers.Add( "Master" );
				answers.Add( "OK" );
				answers.Add( "Close" );
				Click( f, "firmwareUpdateToolStripMenuItem_Click" );

				Assert.Equal( "Failed: Device error: No blocks", answers.Seen[4] );
				// The refused master image stops the update before any _updateslave command is
				// sent.
				Assert.DoesNotContain( "_updateslave", d.Log );
			}
		}
	}
}
