using System.IO;
using System.Linq;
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
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers( "Master" )) {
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
		public void RefusedImageShowsTheDeviceError()
		{
			string hex = Path.GetTempFileName() + ".hex";
			File.WriteAllText( hex, ":020000041D00DD\n:00000001FF\n" );
			using (Device d = new Device())
			using (Form1 f = d.Connected())
			using (Answers answers = new Answers( "Browse..." )) {
				answers.Add( "Open", hex );
				answers.Add( "Loaded" );
				answers.Add( "Master" );
				answers.Add( "OK" );
				answers.Add( "Close" );
				Click( f, "firmwareUpdateToolStripMenuItem_Click" );

				Assert.Equal( "Failed: Device error: No blocks", answers.Seen[4] );
				Assert.DoesNotContain( "_updateslave", d.Log );
			}
		}
	}
}
