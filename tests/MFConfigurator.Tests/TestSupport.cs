using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using QuadSensor_Configurator;
using QuadSensor_Configurator.Function;
using Xunit;

namespace MFConfigurator.Tests
{
	// What the tests share: waiting while the message loop runs, reaching the program's
	// private parts as its own code does, answering modal dialogs, and the device stand-in.
	internal static class TestSupport
	{
		public static string RepoRoot {
			get {
				string d = AppDomain.CurrentDomain.BaseDirectory;
				while (!Directory.Exists( Path.Combine( d, "stubs" ) ))
					d = Path.GetDirectoryName( d.TrimEnd( '/' ) );
				return d;
			}
		}

		// Runs the message loop until cond holds or the time is up.
		public static bool WaitFor( Func<bool> cond, int ms = 10000 )
		{
			// WaitFor( () => false, ms ) just pumps messages for ms milliseconds.
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms) {
				Application.DoEvents();
				if (cond())
					return true;
				Thread.Sleep( 20 );
			}
			// One last check catches a condition that came true during the final sleep.
			return cond();
		}

		public static T Get<T>( object o, string name )
		{
			Type t = o.GetType();
			// GetField does not return private fields of base classes, so base types are searched
			// in turn; a name no type has ends in a NullReferenceException.
			while (t.GetField( name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance ) == null)
				t = t.BaseType;
			return (T) t.GetField( name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance ).GetValue( o );
		}

		public static object Call( object o, string name, params object[] args )
		{
			return o.GetType().GetMethod( name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance ).Invoke( o, args );
		}

		public static void Click( object o, string handler )
		{
			// Event handlers are called with a null sender and EventArgs.Empty.
			Call( o, handler, null, EventArgs.Empty );
		}

		private static IEnumerable<Control> All( Control c )
		{
			// Depth first, each control before its children.
			foreach (Control x in c.Controls) {
				yield return x;
				foreach (Control y in All( x ))
					yield return y;
			}
		}

		// Answers each modal dialog that opens, in turn: types the text (if any) into its
		// file-name box and clicks the named button (or checks the named radio button). The texts of message boxes are kept.
		public class Answers : IDisposable
		{
			/// <summary>
			/// A Forms timer ticks on the UI thread, so answers come only while a message loop
			/// runs: a modal dialog's own or WaitFor's.
			/// </summary>
			private readonly System.Windows.Forms.Timer Timer = new System.Windows.Forms.Timer { Interval = 100 };
			private readonly Queue<string[]> Queue = new Queue<string[]>();
			public readonly List<string> Seen = new List<string>();

			public Answers( params string[] buttonThenText )
			{
				Add( buttonThenText );
				Timer.Tick += Tick;
				Timer.Start();
			}

			public void Add( params string[] buttonThenText )
			{
				// An empty call adds nothing, so new Answers() starts with no answer queued.
				if (buttonThenText.Length > 0)
					Queue.Enqueue( buttonThenText );
			}

			public bool Done { get { return Queue.Count == 0; } }

			private void Tick( object sender, EventArgs e )
			{
				// The last modal form open is the dialog in front.
				Form m = Application.OpenForms.Cast<Form>().LastOrDefault( f => f.Modal );
				if (m == null || Queue.Count == 0)
					return;
				string[] a = Queue.Peek();
				// Mnemonic '&' signs are ignored; while the button is missing or disabled the
				// answer stays queued for a later tick.
				ButtonBase b = All( m ).OfType<ButtonBase>().FirstOrDefault( x => x.Text.Replace( "&", "" ) == a[0] && x.Enabled );
				if (b == null)
					return;
				Queue.Dequeue();
				// A dialog with a msgbox_text field has its message kept; any other has its title
				// kept.
				FieldInfo text = m.GetType().GetField( "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance );
				Seen.Add( text != null ? (string) text.GetValue( m ) : m.Text );
				// Clicked from the message loop, not in this tick: a dialog it opens must not hold up the timer.
				m.BeginInvoke( (MethodInvoker) delegate {
					if (a.Length > 1)
						All( m ).OfType<ComboBox>().First( c => c.DropDownStyle != ComboBoxStyle.DropDownList ).Text = a[1];
					if (b is RadioButton r)
						r.Checked = true;
					else
						((Button) b).PerformClick();
				} );
			}

			public void Dispose()
			{
				Timer.Dispose();
			}
		}

		// The device stand-in (stubs/isopod), started afresh with its factory state.
		public sealed class Device : IDisposable
		{
			public readonly string Port;

			public Device()
			{
				Port = Run( "start" ).Trim().Split( '\n' ).Last();
			}

			public string Log { get { return File.ReadAllText( Path.Combine( Path.GetDirectoryName( Port ), "isopod.log" ) ); } }

			private readonly List<Form1> Forms = new List<Form1>();

			// Form1 as the program starts it (Device Selection picks the one device), once it
			// has heard the device's state and a first reading.
			public Form1 Connected()
			{
				Form1 f = new Form1();
				Forms.Add( f );
				f.Show();
				// Up to 20 s for the device's state and a first reading.
				Assert.True( WaitFor( () => Ready( f ), 20000 ), "Form1 did not hear the device" );
				return f;
			}

			// Closes what the tests left open, then stops the device.
			public void Dispose()
			{
				foreach (Form1 f in Forms) {
					EPU452 serial = Get<EPU452>( f, "Serial" );
					if (serial.IsOpen)
						serial.Close();
					f.Dispose();
				}
				Run( "stop" );
			}

			private static string Run( string what )
			{
				ProcessStartInfo psi = new ProcessStartInfo( "bash", "stubs/isopod/device " + what ) {
					WorkingDirectory = RepoRoot, RedirectStandardOutput = true, UseShellExecute = false };
				using (Process p = Process.Start( psi )) {
					string output = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					// A failing start or stop fails the test.
					Assert.Equal( 0, p.ExitCode );
					return output;
				}
			}
		}

		public static bool Ready( Form1 f )
		{
			DataGridView grid = Get<DataGridView>( f, "dgvReadings" );
			// Ready means: all four panels built, serial heard, an averaging selected, and a
			// reading for channel 1.
			return Get<FunctionPanel[]>( f, "Panel" ).All( p => p != null ) && Get<string>( f, "HWSerial" ) != ""
				&& Get<ComboBox>( f, "cbIntPer" ).SelectedIndex >= 0 && grid.Rows[0].Cells[2].Value is string v && v != "-";
		}
	}
}
