/*
 * Finds serial ports for attached units and either picks one automatically or lets the user choose
 * one in a small dialog. The constructor fills the list once without closing; when auto-select is
 * on and exactly one port qualifies, COMPort is set and NeedToShowDialog is false, so the caller
 * can skip showing the form. A timer keeps polling the system port names and refills the list
 * whenever they change, closing with OK as soon as a single port appears in auto-select mode. OK
 * copies the combo text into COMPort; Exit returns Cancel; both go through Done, which stops the
 * timer first.
 */
using System;
using System.Windows.Forms;

namespace QuadSensor_Configurator
{
    internal partial class DeviceSelect : Form
    {
        public DeviceSelect(bool autoSelect, bool autoAddCOM1IfNone)
        {
            AutoAddCOM1IfNone = autoAddCOM1IfNone;
            AutoSelect = autoSelect;
            InitializeComponent();
            // Passing false keeps a form that is not yet shown from trying to close itself; the
            // caller reads NeedToShowDialog instead.
            PortListFill(false);
            tmrCheck.Start();
        }

        public bool NeedToShowDialog { get; private set; }

        private void cbPort_DropDown(object sender, EventArgs e)
        {
            PortListFill(false);
        }

        private string[] LastPortList;

        private void PortListFill(bool closeIfFound)
        {
            // A found device is kept only if its PortName is also among the names usbser reports.
            var list = ralviVo.Devices.Serial.FindSerialDevices("VID_230E&PID_0304");
            var validComs = ralviVo.Devices.Serial.usbser.GetPortNames();
            // Stored so tmrCheck_Tick has a baseline to compare against.
            LastPortList = validComs;
            // Saved before Items.Clear so the user's current choice can be restored after the
            // refill.
            string sel = cbPort.Text;
            cbPort.Items.Clear();
            var portsList = new System.Collections.Generic.List<string>();
            foreach (var foundDevice in list)
            {
                if (Array.IndexOf(validComs, foundDevice.PortName) != -1)
                {
                    portsList.Add(foundDevice.PortName);
                }
            }

            // The COM1 fallback counts as one port, so with AutoSelect it is chosen without
            // showing the dialog.
            if (AutoAddCOM1IfNone && portsList.Count == 0)
            {
                portsList.Add("COM1");
            }

            // For example, one matching port "COM5" with AutoSelect set gives COMPort = "COM5",
            // and the combo is left untouched.
            if (portsList.Count == 1 && AutoSelect)
            {
                NeedToShowDialog = false;
                COMPort = portsList[0];
                if (closeIfFound)
                {
                    Done(DialogResult.OK);
                }

                return;
            }

            NeedToShowDialog = true;

            portsList.Sort();
            cbPort.Items.AddRange(portsList.ToArray());
            if (!string.IsNullOrEmpty(sel))
            {
                cbPort.Text = sel;
            }
            else if (cbPort.Items.Count > 0)
            {
                if (!string.IsNullOrEmpty(COMPort) && cbPort.Items.Contains(COMPort))
                {
                    cbPort.Text = COMPort;
                }
                else
                {
                    cbPort.SelectedIndex = 0;
                }
            }

            // With AutoSelect and zero ports the picker stays hidden and only the instructions and
            // buttons show.
            pnlMultiSelect.Visible = !AutoSelect || portsList.Count > 1;
            if (portsList.Count == 0)
            {
                lbInstructions.Text = "Unable to detect any Quad MF isoPod units.  Please attach one now, or Exit.";
            }
            else
            {
                lbInstructions.Text = "Please select which Quad MF isoPod you would like to use.";
            }

             // OK stays disabled until at least one port is listed, so bnOK_Click never copies an
             // empty list's text.
             bnOK.Enabled = portsList.Count > 0;
        }

        public string COMPort;

        private void Done(DialogResult res)
        {
            tmrCheck.Stop();
            DialogResult = res;
            Close();
        }

        private void bnOK_Click(object sender, EventArgs e)
        {
            COMPort = cbPort.Text;
            Done(DialogResult.OK);
        }

        private void bnExit_Click(object sender, EventArgs e)
        {
            Done(DialogResult.Cancel);
        }

        private void tmrCheck_Tick(object sender, EventArgs e)
        {
            if (LastPortList == null) return;
            var changed = false;
            var newPorts = System.IO.Ports.SerialPort.GetPortNames();
            // A different count means a change; with equal counts, any new name missing from the
            // old list does.
            if (LastPortList.Length != newPorts.Length)
            {
                changed = true;
            }
            else
            {
                foreach (var newPort in newPorts)
                {
                    if (Array.IndexOf(LastPortList, newPort) == -1)
                    {
                        changed = true;
                        break;
                    }
                }
            }

            if (changed)
            {
                // In auto-select mode a refill that finds exactly one port closes the dialog with
                // OK.
                PortListFill(AutoSelect);
            }
        }

        private bool AutoSelect;

        private bool AutoAddCOM1IfNone;
    }
}
