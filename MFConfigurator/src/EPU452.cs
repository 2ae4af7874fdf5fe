/*
 * Drives one unit over a serial line using a line-based text protocol. Commands are queued, and a
 * 100 ms timer sends at most one per tick, encoded as Windows-1252 and ended with CR LF. Incoming
 * bytes are gathered into LineIn, cut at each LF, trimmed and dispatched by prefix to public
 * delegate fields. Two modes take precedence over dispatch: after "START CONFIG" is sent, every
 * line is swallowed until the low-level-done message; after "START CONFIG" is received, lines are
 * collected until "END" and handed to ConfigDone. Under .NET, SerialPort raises DataReceived on a
 * pool thread, so handlers may run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Windows.Forms;

namespace QuadSensor_Configurator
{
    public class EPU452 : Control
    {
        private SerialPort SP;

        private Timer Timer;

        public delegate void NewValuesAvailableEventHandler(string[] value, string[] unit);

        public NewValuesAvailableEventHandler NewValues;

        public NewValuesAvailableEventHandler NewRaw;

        public delegate void ChannelFunctionChangedEventHandler(int cnum, string func);

        public ChannelFunctionChangedEventHandler FunctionChanged;

        public delegate void DeviceErrorEventHandler(string text);

        public DeviceErrorEventHandler Error;

        public delegate void LineReceivedEventHandler(string line);

        public LineReceivedEventHandler LineReceived;

        public delegate void ReconfiguredEventHandler();

        public ReconfiguredEventHandler Reconfigured;

        public delegate void ConfigDoneEventHandler(List<string> configLines);

        public ConfigDoneEventHandler ConfigDone;

        public delegate void DeviceVersionEventHandler(int n, string hw);

        public DeviceVersionEventHandler DeviceVersion;

        public delegate void DeviceSerialEventHandler(string serial);

        public DeviceSerialEventHandler DeviceSerial;

        public delegate void DeviceNameEventHandler(string name);

        public DeviceNameEventHandler DeviceName;

        public delegate void AveragingPeriodHandler(double seconds);

        public AveragingPeriodHandler AveragingPeriod;

        /// <summary>
        /// Set when "START CONFIG" arrives from the device; while set, every line goes to
        /// ConfigLines instead of dispatch.
        /// </summary>
        private bool FetchingConfig;

        private List<string> ConfigLines;

        /// <summary>
        /// Set when "START CONFIG" is sent; while set, all lines are dropped until the
        /// configuration-done message.
        /// </summary>
        private bool Reconfiguring;

        /// <summary>
        /// Zero until a Version line is parsed; below 14 the averaging commands use the
        /// "integration" wording.
        /// </summary>
        private int HWVerNum;

        private string HWRev;

        /// <summary>
        /// Holds the received text not yet ended by LF, carried across reads.
        /// </summary>
        private string LineIn = "";

        // Mono never raises SerialPort.DataReceived: there the timer hands on what is waiting.
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        public EPU452()
        {
            // Settings are 115200 baud, 8 data bits, no parity, one stop bit; NewLine is what
            // WriteLine appends after each command.
            SP = new SerialPort();
            SP.NewLine = "\r\n";
            SP.BaudRate = 115200;
            SP.StopBits = StopBits.One;
            SP.DataBits = 8;
            SP.Parity = Parity.None;
            SP.DataReceived += DataReceived;

            Timer = new Timer() { Interval = 100 };
            Timer.Tick += TimerTick;
            Timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Timer.Dispose();
                SP.Dispose();
            }
            base.Dispose(disposing);
        }

        public string PortName
        {
            get { return SP.PortName; }
            set { SP.PortName = value; }
        }

        public bool IsOpen { get { return SP.IsOpen; } }
        public bool QueueEmpty { get { return SendQueue.Count == 0; } }

        public Queue<string> SendQueue = new Queue<string>();

        private void TimerTick(object sender, EventArgs e)
        {
            if (!SP.IsOpen) return;

            // Only under Mono is reading driven from here, on the UI thread.
            if (IsMono && SP.BytesToRead > 0) DataReceived(SP, null);

            if (SendQueue.Count == 0) return;

            string s = SendQueue.Dequeue();

            // The mode is entered when the command is actually written, not when queued, so
            // earlier queued commands' replies are still dispatched.
            if (s == "START CONFIG")
            {
                Reconfiguring = true;
            }
            // Windows-1252 keeps characters such as ° as single bytes, matching the decoding in
            // DataReceived.
            byte[] data = System.Text.Encoding.GetEncoding("Windows-1252").GetBytes(s);
            SP.Write(data, 0, data.Length);
            SP.WriteLine("");
        }

        public void Open()
        {
            // Clearing first stops commands queued for an earlier connection from going to the new
            // one.
            SendQueue.Clear();
            SP.Open();
        }

        public void Close()
        {
            SP.Close();
        }

        public void ClearCommandLine()
        {
            // Queues a single ESC character as a command line.
            SendQueue.Enqueue("\x1b");
        }

        public void SetAveraging(double d)
        {
            // For example, d = 2 on a version-14 unit queues "set averaging 2.0"; the invariant
            // culture keeps the decimal point regardless of locale.
            SendQueue.Enqueue((HWVerNum >= 14 ? "set averaging" : "set integration") + " " + d.ToString("F1", CultureInfo.InvariantCulture));
        }

        public void GetVersion()
        {
            SendQueue.Enqueue("version");
        }

        public void FactoryReset()
        {
            SendQueue.Enqueue("factoryreset");
        }

        public void GetName()
        {
            SendQueue.Enqueue("get name");
        }

        public void SetName(string devName)
        {
            SendQueue.Enqueue("set name " + devName);
        }

        public void GetSerial()
        {
            SendQueue.Enqueue("get serial");
        }

        public void SendLine(string s)
        {
            SendQueue.Enqueue(s);
        }

        public void FetchConfig()
        {
            SendQueue.Enqueue("get config");
        }

        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads everything currently buffered; a line may be split across calls, so text
            // accumulates in LineIn.
            byte[] data = new byte[SP.BytesToRead];
            SP.Read(data, 0, data.Length);
            // ASCII 176 is the degree symbol
            LineIn += System.Text.Encoding.GetEncoding("Windows-1252").GetString(data);
            while (true)
            {
                // Example: LineIn "ab\r\ncd" yields line "ab" (Trim drops the CR) and leaves "cd"
                // until its LF arrives.
                int eol = LineIn.IndexOf("\n");
                if (eol == -1)
                {
                    return;
                }

                string line = LineIn.Substring(0, eol).Trim();
                LineIn = LineIn.Remove(0, eol + 1);

                // The branch order matters: both mode checks come before any prefix test, so
                // readings and errors inside a config block are not dispatched.
                if (Reconfiguring)
                {
                    if (line == "EPU452 Low-level configuration done")
                    {
                        Reconfiguring = false;
                        Reconfigured?.Invoke();
                    }
                }
                else if (FetchingConfig)
                {
                    ConfigLine(line);
                }
                else if (line == "START CONFIG")
                {
                    StartConfig(line);
                }
                else if (line.StartsWith("Channel ") && line.Contains(" configured as "))
                {
                    ProcessConfigured(line);
                }
                else if (line.Contains("ERROR "))
                {
                    if (Error != null)
                    {
                        // Passes on the text from "ERROR " onward, dropping anything before it.
                        int n = line.IndexOf("ERROR ", StringComparison.Ordinal);
                        string s = line.Substring(n);
                        Error(s);
                    }
                }
                else if (line.StartsWith("EPU452 Readings "))
                {
                    ProcessReadings(line);
                }
                else if (line.StartsWith("EPU452 ADC "))
                {
                    ProcessADC(line);
                }
                else if (line.StartsWith("EPU452 Averaging "))
                {
                    ProcessAveraging(line);
                }
                else if (line.StartsWith("Version "))
                {
                    ProcessVersion(line);
                }
                else if (line.StartsWith("EPU452 Serial "))
                {
                    ProcessSerial(line);
                }
                else if (line.StartsWith("EPU452 Name "))
                {
                    ProcessName(line);
                }
                else if (line.StartsWith("EPU452 FactoryReset Done"))
                {
                    // A finished factory reset is reported through the same callback as a finished
                    // reconfiguration.
                    Reconfigured?.Invoke();
                }
                else
                {
                    LineReceived?.Invoke(line);
                }
            }
        }

        private void ProcessAveraging(string line)
        {
            string[] sa = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Expects exactly four tokens with the period as the third, e.g. "EPU452 Averaging 2.0
            // s"; AveragingPeriod must be assigned before such a line arrives.
            if (sa.Length != 4) return;
            double d;
            if (double.TryParse(sa[2], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                AveragingPeriod(d);
            }
        }

        private void StartConfig(string line)
        {
            FetchingConfig = true;
            ConfigLines = new List<string>();
            // The opening line is kept, so the list handed to ConfigDone runs from "START CONFIG"
            // to "END" inclusive.
            ConfigLines.Add(line);
        }

        private void ConfigLine(string line)
        {
            ConfigLines.Add(line);
            if (line == "END")
            {
                FetchingConfig = false;
                ConfigDone?.Invoke(ConfigLines);
            }
        }

        private void ProcessReadings(string line)
        {
            string[] sa = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Expects ten tokens: the two-word prefix, then four value-unit pairs, which are split
            // into parallel arrays indexed by channel.
            if (sa.Length != 10) return;
            string[] unit = { sa[3], sa[5], sa[7], sa[9] };
            string[] val = { sa[2], sa[4], sa[6], sa[8] };
            NewValues(val, unit);
        }

        private void ProcessVersion(string line)
        {
            if (DeviceVersion == null) return;
            string[] sa = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Expects four tokens, the third an integer version and the fourth the revision text.
            if (sa.Length != 4) return;
            int n;
            if (
                !int.TryParse(sa[2], NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out n))
            {
                return;
            }
            // Stored only when a DeviceVersion handler exists, since the method returns early
            // otherwise.
            HWVerNum = n;
            HWRev = sa[3];
            DeviceVersion(n, sa[3]);
        }

        private void ProcessSerial(string line)
        {
            if (DeviceSerial == null) return;
            // 14 is the length of "EPU452 Serial "; "not set" is reported as an empty serial.
            string serial = line.Substring(14);
            if (string.IsNullOrEmpty(serial) || (serial == "not set"))
            {
                serial = "";
            }
            DeviceSerial(serial);
        }

        private void ProcessName(string line)
        {
            if (DeviceName == null) return;
            // 12 is the length of "EPU452 Name "; "not set" is reported as an empty name.
            string name = line.Substring(12);
            if (string.IsNullOrEmpty(name) || (name == "not set"))
            {
                name = "";
            }
            DeviceName(name);
        }

        private void ProcessADC(string line)
        {
            string[] sa = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Same ten-token layout as ProcessReadings, delivered to NewRaw instead.
            if (sa.Length != 10) return;
            string[] val = { sa[2], sa[4], sa[6], sa[8] };
            string[] unit = { sa[3], sa[5], sa[7], sa[9] };
            NewRaw(val, unit);
        }

        private void ProcessConfigured(string line)
        {
            // Splitting on single spaces means exactly "Channel <n> configured as <function>" with
            // no doubled spaces gives five parts.
            string[] sa = line.Split(' ');
            if (sa.Length != 5) return;
            int cnum;
            if (
                !int.TryParse(sa[1], NumberStyles.Integer, CultureInfo.InvariantCulture,
                    out cnum))
            {
                return;
            }
            if (sa[0] != "Channel" || sa[2] != "configured" || sa[3] != "as") return;
            FunctionChanged(cnum, sa[4]);
        }

        public void SendConfig(string[] lines)
        {
            foreach (string s in lines)
            {
                // Lines starting with # are skipped; a "START CONFIG" line among the rest switches
                // on Reconfiguring when it is sent.
                if (s.StartsWith("#")) continue;
                SendQueue.Enqueue(s);
            }
        }

        public void GetAveragingPeriod()
        {
            // Uses the same version cutoff as SetAveraging, so it should follow a version reply.
            SendQueue.Enqueue(HWVerNum >= 14 ? "get averaging" : "get integration");
        }
    }
}
