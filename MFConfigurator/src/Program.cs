using System;
using System.Reflection;
using System.Windows.Forms;

namespace QuadSensor_Configurator
{
	/// <summary>
	/// The start of the program: runs the main window.
	/// </summary>
	internal static class Program
	{
		// The program's name, as shown in titles and on the report.
		public const string AppName = "MF Configurator";

		/// <summary>
		/// The program's version, from the assembly.
		/// </summary>
		/// <returns>Version as major.minor.build.</returns>
		public static string VerString()
		{
			Version v = Assembly.GetExecutingAssembly().GetName().Version;
			return v.Major + "." + v.Minor + "." + v.Build;
		}

		/// <summary>
		/// Windows Forms dialogs and the clipboard need a single-threaded apartment.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			// Must run before any window is created.
			Application.SetCompatibleTextRenderingDefault( false );
			Application.Run( new Form1() );
		}
	}
}
