/*
 * Calls Form1's FunctionChanged and LineReceived by name with no device attached, and reads the
 * EPU452's SendQueue to see what the panels ask or set. Choosing decimal places queues a single
 * set command. A dp line from the device moves the box without sending anything back, and a line
 * for another channel leaves the box as it is.
 */
using System;
using System.Windows.Forms;
using QuadSensor_Configurator;
using QuadSensor_Configurator.Function;
using Xunit;
using static MFConfigurator.Tests.TestSupport;

namespace MFConfigurator.Tests
{
	// The channel panels as Form1 builds them when the device reports a channel's function.
	public class PanelTests
	{
		private static Form1 NewForm()
		{
			Form1 f = new Form1();
			// The handle has to exist before the form's invoked updates can run, and the waits
			// below depend on those updates.
			IntPtr unused = f.Handle;
			return f;
		}

		[Fact]
		public void DecimalPlacesGoToTheDeviceAndComeBack()
		{
			using (Form1 f = NewForm()) {
				EPU452 epu = Get<EPU452>( f, "Serial" );
				Call( f, "FunctionChanged", 2, "pH&ISE" );
				FunctionPanel[] panels = Get<FunctionPanel[]>( f, "Panel" );
				Assert.True( WaitFor( () => panels[1] != null && epu.SendQueue.Contains( "get channel 2 dp" ) ) );
				Assert.IsType<pH>( panels[1] );

				epu.SendQueue.Clear();
				ComboBox dp = Get<ComboBox>( panels[1], "cbDP" );
				// Index 0 is auto and each index n above it means n - 1 places, so index 3 sends
				// "dp 2".
				dp.SelectedIndex = 3;
				Assert.Equal( new[] { "set channel 2 dp 2" }, epu.SendQueue.ToArray() );

				epu.SendQueue.Clear();
				Call( f, "LineReceived", "Channel 2 dp auto" );
				Assert.True( WaitFor( () => dp.SelectedIndex == 0 ) );
				// A value that came from the device is not echoed back as a set command.
				Assert.Empty( epu.SendQueue );

				Call( f, "LineReceived", "Channel 3 dp 4" );
				WaitFor( () => false, 300 );
				Assert.Equal( 0, dp.SelectedIndex );
			}
		}

		[Fact]
		public void OffPanelAsksTheDeviceNothing()
		{
			using (Form1 f = NewForm()) {
				EPU452 epu = Get<EPU452>( f, "Serial" );
				Call( f, "FunctionChanged", 1, "Off" );
				FunctionPanel[] panels = Get<FunctionPanel[]>( f, "Panel" );
				Assert.True( WaitFor( () => panels[0] != null ) );
				WaitFor( () => false, 300 );
				Assert.IsType<Off>( panels[0] );
				Assert.DoesNotContain( epu.SendQueue, s => s.StartsWith( "get channel 1" ) );
			}
		}

		[Fact]
		public void NamesOutsideTheListsGetTheTabOfTheirPanel()
		{
			using (Form1 f = NewForm()) {
				// "pH-ISE" is not a listed name but still builds the pH panel, and "Calibrate"
				// falls back to Off. Each tab takes its panel's own name.
				Call( f, "FunctionChanged", 1, "pH-ISE" );
				Call( f, "FunctionChanged", 2, "Calibrate" );
				FunctionPanel[] panels = Get<FunctionPanel[]>( f, "Panel" );
				TabPage[] tabs = Get<TabPage[]>( f, "Tab" );
				Assert.True( WaitFor( () => panels[0] is pH && panels[1] is Off ) );
				Assert.Equal( "1: pH&ISE", tabs[0].Text );
				Assert.Equal( "2: Off", tabs[1].Text );
			}
		}
	}
}
