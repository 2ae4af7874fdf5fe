using System.Windows.Forms;

namespace QuadSensor_Configurator
{
    /// <summary>
    /// Help > About: the program's name and version, and the connected device's
    /// hardware version, serial number, name and port.
    /// </summary>
    internal partial class About : Form
    {
        public About(int hwVerNum, string hwVerLetter, string serial, string name, string port)
        {
            InitializeComponent();
            Text = "About " + Program.AppName;
            lbProgram.Text = Program.AppName + " " + Program.VerString();
            // A negative number means no version is known and shows a dash. A null or empty serial
            // or name shows a dash too, but the port is shown as given.
            lbHardware.Text = hwVerNum < 0 ? "-" : hwVerNum + " (" + hwVerLetter + ")";
            lbSerial.Text = string.IsNullOrEmpty(serial) ? "-" : serial;
            lbName.Text = string.IsNullOrEmpty(name) ? "-" : name;
            lbPort.Text = port;
        }
    }
}
