/*
 * Feeds readings straight into the form's EPU452 through NewValues and checks how the chart keeps
 * and scales them. 310 readings overfill a window of 301 points, so the first channel ends up
 * showing values 9 to 309. A later change of unit on that channel restarts its history, while the
 * other channels keep theirs.
 */
using System;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using QuadSensor_Configurator;
using Xunit;
using static MFConfigurator.Tests.TestSupport;

namespace MFConfigurator.Tests
{
	// Form1's reading path into the charts.
	public class ChartTests
	{
		[Fact]
		public void ReadingsFillTheChartsAndScaleThem()
		{
			using (Form1 f = new Form1()) {
				// Reading Handle creates the window handle, which Control.BeginInvoke needs before
				// any reading can reach the chart.
				IntPtr unused = f.Handle;
				EPU452 epu = Get<EPU452>( f, "Serial" );
				Chart chart = Get<Chart>( f, "chart1" );
				// One reading at a time, as the device sends them: Mono may run a flood of BeginInvokes out of order.
				for (int i = 0; i < 310; i++) {
					epu.NewValues( new[] { i.ToString(), "Off", "-Over", "5" }, new[] { "mV", "Off", "pH", "pH" } );
					Assert.True( WaitFor( () => chart.Series[0].Points.Count( p => !p.IsEmpty ) == Math.Min( i + 1, 301 ) ) );
				}
				// 309 is the newest reading. The minimum asserted below, 9, is the oldest of the
				// 301 points kept (309 - 300).
				Assert.True( WaitFor( () => chart.ChartAreas[0].AxisY.Maximum == 309 ) );

				Assert.All( chart.Series, s => Assert.Equal( 301, s.Points.Count ) );
				Assert.Equal( 301, chart.Series[0].Points.Count( p => !p.IsEmpty ) );
				Assert.Equal( 9, chart.ChartAreas[0].AxisY.Minimum );
				// The values "Off" and "-Over" leave their channels' points empty instead of
				// plotted.
				Assert.All( chart.Series[1].Points, p => Assert.True( p.IsEmpty ) );
				Assert.All( chart.Series[2].Points, p => Assert.True( p.IsEmpty ) );
				// A constant 5 still gets a span: its axis runs from 5 to 6.
				Assert.Equal( 5, chart.ChartAreas[3].AxisY.Minimum );
				Assert.Equal( 6, chart.ChartAreas[3].AxisY.Maximum );

				epu.NewValues( new[] { "1.5", "Off", "-Over", "5" }, new[] { "V", "Off", "pH", "pH" } );
				// Changing the unit from mV to V cuts the first channel back to one point, the 1.5
				// just sent. Channel 4's unit did not change, so it keeps all 301 points.
				Assert.True( WaitFor( () => chart.Series[0].Points.Count( p => !p.IsEmpty ) == 1 ) );
				Assert.Equal( 1.5, chart.ChartAreas[0].AxisY.Minimum );
				Assert.Equal( 301, chart.Series[3].Points.Count( p => !p.IsEmpty ) );
			}
		}
	}
}
