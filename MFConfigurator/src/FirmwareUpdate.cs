/*
 * Flashes firmware to a serial-connected device and, once the master succeeds, updates its slave
 * channels one by one. The FirmwareUpdate form picks the built-in or a browsed HEX image. For the
 * master it frees the shared EPU452 connection and runs an Updater on a worker thread. The Updater
 * parses Intel HEX records into a HEXProgram, builds one image and streams it in acknowledged
 * blocks, reporting percent back through the form's delegates. After that the form reopens the
 * connection and drives slaves 1 to 4 with text commands, tracking progress and completion from
 * the lines the device sends back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using QuadSensor_Configurator.Firmware_Update;

namespace QuadSensor_Configurator
{
    /// <summary>
    /// Used once per master update: Go parses, builds the image and sends it, leaving the outcome
    /// in TheMessage and IsError for the form to show.
    /// </summary>
    internal class Updater
    {
        /// <summary>
        /// Created by ProcessHex, so Go must parse before CreateImage or the send reads Prog.Image.
        /// </summary>
        private HEXProgram Prog;
        private readonly SerialPort SerialPort;
        private readonly string COMPort;
        private readonly byte[] Data;
        private readonly uint Signature;
        private readonly FirmwareUpdate Parent;
        /// <summary>
        /// Polled by the parse, send and wait loops; when set, WaitFor leaves its loop and reports
        /// a timeout error.
        /// </summary>
        public bool Stop;
        public string TheMessage;
        public bool IsError;

        private void Message(string m, bool isError)
        {
            TheMessage = m;
            IsError = isError;
        }

        /// <summary>
        /// Only configures the port as 115200 baud, 8N1; it is opened later in SendViaSerial with
        /// the name given here.
        /// </summary>
        public Updater(FirmwareUpdate parent, string comPort, byte[] data, uint signature)
        {
            Parent = parent;
            SerialPort = new SerialPort {BaudRate = 115200, Parity = Parity.None, DataBits = 8, StopBits = StopBits.One};
            COMPort = comPort;
            Data = data;
            Signature = signature;
        }

        /// <summary>
        /// Clears the previous outcome first, so a stale error from an earlier run cannot leak into
        /// this one's message box.
        /// </summary>
        public bool Go()
        {
            TheMessage = "";
            IsError = false;
            ProcessHex(Signature, Data);
            DumpBlocks();
            Prog.CreateImage();
            return SendViaSerial(COMPort);
        }

        /// <summary>
        /// Whether the send succeeds or throws, the port is closed at the end, which lets the form
        /// reopen the same port afterwards.
        /// </summary>
        private bool SendViaSerial(string port)
        {
            if (SerialPort.IsOpen)
                SerialPort.Close();
            SerialPort.PortName = port;
            try
            {
                SerialPort.Open();
            }
            catch (Exception ee)
            {
                Message("Failed: Opening serial port\n" + ee.Message + "\n" + ee.StackTrace, true);
                return false;
            }

            var result = false;
            try
            {
                result = DoSerialSend();
            }
            catch (Exception ee)
            {
                Message("Failed: Sending update data\n" + ee.Message + "\n" + ee.StackTrace, true);
            }
            SerialPort.Close();
            return result;
        }

        private enum WaitResult
        {
            OK,
            Error,
            TimeoutFromDevice
        }

        /// <summary>
        /// Counts down across every read of this Updater; on the 51st pass one extra byte is read
        /// and discarded, and after that the counter stays at zero and never skips again.
        /// </summary>
        private int ReadsBeforeSkip = 51;

        /// <summary>
        /// Reads bytes until c arrives, skipping unrelated ones. ReadTimeout bounds each read at 10
        /// s, and the loop gives up after 15 s overall. A read timeout throws and is reported as
        /// Error, not TimeoutFromDevice, which only comes from the device's 'T'. Diagnostic lines
        /// are stored as the message and the wait goes on.
        /// </summary>
        private WaitResult WaitFor(char c)
        {
            var t0 = DateTime.Now;
            SerialPort.ReadTimeout = 10000;
            while ((DateTime.Now.Subtract(t0).TotalSeconds < 15) && !Stop)
            {
                try
                {
                    // Seems to work but I don't know why...
                    if (ReadsBeforeSkip > 0)
                        if (--ReadsBeforeSkip == 0)
                            SerialPort.ReadByte();
                    
                    var res = SerialPort.ReadByte();
                    if (res == -1) //  Nothing to read
                    {
                        Message("Failed: Stream ended", true);
                        return WaitResult.Error;
                    }
                    
                    var ch = (char)res;
                    if (ch == '!') // Error
                    {
                        var what = SerialPort.ReadLine();
                        Message("Failed: Device error: " + what, true);
                        return WaitResult.Error;
                    }
                    if (ch == '*') // Show text
                    {
                        var text = SerialPort.ReadLine();
                        Message("Diagnostic: " + text, true);
                    }
                    if (ch == 'T')
                        // Timeout while waiting for data; not really an error as an empty block can be sent to re-synchtonize
                        return WaitResult.TimeoutFromDevice;
                    if (ch == c)
                        return WaitResult.OK;
                }
                catch (Exception ee)
                {
                    Message("Failed: Waiting for response \"" + c + "\"\n" + ee.Message + "\n" + ee.StackTrace, true);
                    return WaitResult.Error;
                }
            }
            Message("Failed: Timed out", true);
            return WaitResult.Error;
        }

        public class VersionInfo
        {
            public int Firmware;
            public string Hardware;
        }

        /// <summary>
        /// Protocol: send the command, wait for '^', then read a two-byte big-endian block size,
        /// capped at 512 (bytes 0x01 0x00 give 256). Each block is a three-byte header [1, hi, lo],
        /// an ack '%', the data and an ack '@'. A terminator byte 2 is then answered by '$'.
        /// </summary>
        private bool DoSerialSend()
        {
            SendLine("_firmware32");
            if (WaitFor('^') != WaitResult.OK)
                return false;

            var l = (SerialPort.ReadByte() << 8) | SerialPort.ReadByte();
            if (l > 512)
                l = 512;
            var total = Prog.Image.Length;
            var ptr = 0;

            // On a device 'T' the loop continues without moving ptr, so the same block is offered
            // again.
            while ((total > 0) && !Stop)
            {
                var n = Math.Min(l, total);
                if (n > 4096)
                    n = 4096;
                var bdata = new[] {(byte) 1, (byte) (n >> 8), (byte) (n & 0xff)};
                SerialPort.Write(bdata, 0, 3);
                var response = WaitFor('%');
                
                if (response == WaitResult.TimeoutFromDevice) // Retry (the next block might start working)
                    continue;
                if (response != WaitResult.OK)
                    return false;

                SerialPort.Write(Prog.Image, ptr, n);
                var resp = WaitFor('@');
                if (resp == WaitResult.TimeoutFromDevice) // Retry (the next block might start working)
                    continue;
                if (resp != WaitResult.OK) // Note: Not OK: Do not continue; that would give the impression that the data was accepted
                    return false;

                ptr += n;
                total -= n;
                // Example: 256 of 1000 bytes sent gives 25; Invoke runs the update on the UI
                // thread and waits for it.
                var pct = (100*ptr)/Prog.Image.Length;
                if (pct > 100)
                    pct = 100;
                Parent.Invoke(Parent.UpdatePercent,pct);
            }
            Parent.Invoke(Parent.UpdatePercent, 100);
            // Terminator
            var tdata = new[] {(byte) 2};
            SerialPort.Write(tdata, 0, 1);
            if (WaitFor('$') != WaitResult.OK)
                return false;

            Message("Update data sent.  Please wait 10 seconds for the Quad Sensor CALRIRO isoPod to reprogram and restart itself.", false);
            return true;
        }

        private void SendLine(string text)
        {
            SerialPort.WriteLine(text);
        }

        /// <summary>
        /// Each record is ':' LL AAAA TT data CC; the data substring drops the first nine
        /// characters and the two checksum characters. A type 4 record sets the upper 16 address
        /// bits, so "0001" followed by a data record at 0x0100 places its bytes at 0x00010100.
        /// Reading stops at the type 1 record.
        /// </summary>
        private void ProcessHex(uint sig, byte[] rawdata)
        {
            Prog = new HEXProgram(sig);
            var sr = new StreamReader(new MemoryStream(rawdata));
            string line;
            ushort segm = 0;
            var done = false;
            while (!done && ((line = sr.ReadLine()) != null) && !Stop)
            {
                // Lines not starting with ':' are skipped as non-records.
                if (line[0] != ':')
                    continue;
                int.Parse(line.Substring(1, 2), NumberStyles.AllowHexSpecifier);
                var offset = uint.Parse(line.Substring(3, 4), NumberStyles.AllowHexSpecifier);
                var recordType = int.Parse(line.Substring(7, 2), NumberStyles.AllowHexSpecifier);
                var data = line.Substring(9, line.Length - 11);
                switch (recordType)
                {
                    case 0: // Normal data
                        offset |= (uint) (segm << 16);
                        var bdata = new byte[data.Length/2];
                        uint pos = 0;
                        for (var i = 0; i < data.Length; i += 2)
                            bdata[pos++] = byte.Parse(data.Substring(i, 2), NumberStyles.AllowHexSpecifier);
                        Prog.AddBlock(offset, bdata);
                        break;

                    case 1: // End file
                        done = true;
                        break;
                    case 2: // Extended segment address; shouldn't come up as we're not using more than 64KB in this file
                        break;
                    case 3: // Start segment address; shouldn't come up as we're not using more than 64KB in this file
                        break;
                    case 4: // Extended linear address
                        segm = ushort.Parse(data, NumberStyles.AllowHexSpecifier);
                        break;
                    case 5:
                        break;
                }
            }
            sr.Close();
        }

        private void DumpBlocks()
        {
            var total = 0;
            foreach (var mb in Prog.Blocks)
                total += mb.Data.Length;
        }
    }

    /// <summary>
    /// Dialog that chooses the image, starts master or single-slave updates and shows five progress
    /// bars plus their average.
    /// </summary>
    public class FirmwareUpdate : Form
    {
        private const int NBars = 5;
        private IContainer components;
        private Label label1;
        private Button bnUpdate;
        private Button button2;
        private ProgressBar pbMaster;
        private ProgressBar pbS1;
        private ProgressBar pbS2;
        private ProgressBar pbS3;
        private ProgressBar pbS4;
        private ProgressBar pbTotal;
        private Label txtCurrentVersion;
        private Button bnU1;
        private Button bnU2;
        private Button bnU3;
        private Button bnU4;
        private RadioButton rbBuiltIn;
        private RadioButton rbLoaded;
        private Button bnBrowse;
        private OpenFileDialog openFileDialog1;
        /// <summary>
        /// Shared device connection used for version queries and slave commands; it is closed while
        /// the Updater owns the port.
        /// </summary>
        private readonly EPU452 SP;
        public delegate void UpdatePercentDel(int pct);
        public UpdatePercentDel UpdatePercent;
        public delegate void UpdateMainDoneDel();
        public UpdateMainDoneDel UpdateMainDone;
        private Updater TheUpdater;
        private Thread UpdateThread;
        /// <summary>
        /// 0 means the master; 1 to 4 are slave channels, and this picks the bar that incoming
        /// progress lines update.
        /// </summary>
        private int UpdatingChannel;
        /// <summary>
        /// Next slave index to start in a chain; kept at zero after a single slave button so that
        /// update does not chain.
        /// </summary>
        private int SlaveCount;
        private string LoadedFileName;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls; the master button and all four slave buttons share
        /// UpdateButton_Click, which tells them apart by sender.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            bnUpdate = new Button();
            button2 = new Button();
            pbMaster = new ProgressBar();
            pbS1 = new ProgressBar();
            pbS2 = new ProgressBar();
            pbS3 = new ProgressBar();
            pbS4 = new ProgressBar();
            pbTotal = new ProgressBar();
            txtCurrentVersion = new Label();
            bnU1 = new Button();
            bnU2 = new Button();
            bnU3 = new Button();
            bnU4 = new Button();
            rbBuiltIn = new RadioButton();
            rbLoaded = new RadioButton();
            bnBrowse = new Button();
            openFileDialog1 = new OpenFileDialog();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Size = new Size(81, 13);
            label1.TabIndex = 6;
            label1.Text = "Current version:";
            // 
            // bnUpdate
            // 
            bnUpdate.Location = new Point(12, 79);
            bnUpdate.Name = "bnUpdate";
            bnUpdate.Size = new Size(75, 23);
            bnUpdate.TabIndex = 0;
            bnUpdate.Text = "&Master";
            bnUpdate.UseVisualStyleBackColor = true;
            bnUpdate.Click += UpdateButton_Click;
            // 
            // button2
            // 
            button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button2.Location = new Point(499, 298);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 5;
            button2.Text = "&Close";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // pbMaster
            // 
            pbMaster.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbMaster.Location = new Point(15, 118);
            pbMaster.Name = "pbMaster";
            pbMaster.Size = new Size(559, 23);
            pbMaster.TabIndex = 10;
            // 
            // pbS1
            // 
            pbS1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbS1.Location = new Point(15, 147);
            pbS1.Name = "pbS1";
            pbS1.Size = new Size(559, 23);
            pbS1.TabIndex = 11;
            // 
            // pbS2
            // 
            pbS2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbS2.Location = new Point(15, 176);
            pbS2.Name = "pbS2";
            pbS2.Size = new Size(559, 23);
            pbS2.TabIndex = 12;
            // 
            // pbS3
            // 
            pbS3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbS3.Location = new Point(15, 205);
            pbS3.Name = "pbS3";
            pbS3.Size = new Size(559, 23);
            pbS3.TabIndex = 13;
            // 
            // pbS4
            // 
            pbS4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbS4.Location = new Point(15, 234);
            pbS4.Name = "pbS4";
            pbS4.Size = new Size(559, 23);
            pbS4.TabIndex = 14;
            // 
            // pbTotal
            // 
            pbTotal.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            pbTotal.Location = new Point(15, 263);
            pbTotal.Name = "pbTotal";
            pbTotal.Size = new Size(559, 23);
            pbTotal.TabIndex = 15;
            // 
            // txtCurrentVersion
            // 
            txtCurrentVersion.AutoSize = true;
            txtCurrentVersion.Location = new Point(99, 9);
            txtCurrentVersion.Name = "txtCurrentVersion";
            txtCurrentVersion.Size = new Size(16, 13);
            txtCurrentVersion.TabIndex = 8;
            txtCurrentVersion.Text = "---";
            // 
            // bnU1
            // 
            bnU1.Location = new Point(93, 79);
            bnU1.Name = "bnU1";
            bnU1.Size = new Size(28, 23);
            bnU1.TabIndex = 1;
            bnU1.Text = "1";
            bnU1.UseVisualStyleBackColor = true;
            bnU1.Click += UpdateButton_Click;
            // 
            // bnU2
            // 
            bnU2.Location = new Point(127, 79);
            bnU2.Name = "bnU2";
            bnU2.Size = new Size(28, 23);
            bnU2.TabIndex = 2;
            bnU2.Text = "2";
            bnU2.UseVisualStyleBackColor = true;
            bnU2.Click += UpdateButton_Click;
            // 
            // bnU3
            // 
            bnU3.Location = new Point(161, 79);
            bnU3.Name = "bnU3";
            bnU3.Size = new Size(28, 23);
            bnU3.TabIndex = 3;
            bnU3.Text = "3";
            bnU3.UseVisualStyleBackColor = true;
            bnU3.Click += UpdateButton_Click;
            // 
            // bnU4
            // 
            bnU4.Location = new Point(195, 79);
            bnU4.Name = "bnU4";
            bnU4.Size = new Size(28, 23);
            bnU4.TabIndex = 4;
            bnU4.Text = "4";
            bnU4.UseVisualStyleBackColor = true;
            bnU4.Click += UpdateButton_Click;
            // 
            // rbBuiltIn
            // 
            rbBuiltIn.AutoSize = true;
            rbBuiltIn.Checked = true;
            rbBuiltIn.Location = new Point(15, 28);
            rbBuiltIn.Name = "rbBuiltIn";
            rbBuiltIn.Size = new Size(56, 17);
            rbBuiltIn.TabIndex = 16;
            rbBuiltIn.TabStop = true;
            rbBuiltIn.Text = "&Built-in";
            rbBuiltIn.UseVisualStyleBackColor = true;
            // 
            // rbLoaded
            // 
            rbLoaded.AutoSize = true;
            rbLoaded.Enabled = false;
            rbLoaded.Location = new Point(15, 51);
            rbLoaded.Name = "rbLoaded";
            rbLoaded.Size = new Size(61, 17);
            rbLoaded.TabIndex = 16;
            rbLoaded.Text = "&Loaded";
            rbLoaded.UseVisualStyleBackColor = true;
            // 
            // bnBrowse
            // 
            bnBrowse.Location = new Point(82, 48);
            bnBrowse.Name = "bnBrowse";
            bnBrowse.Size = new Size(75, 23);
            bnBrowse.TabIndex = 17;
            bnBrowse.Text = "B&rowse...";
            bnBrowse.UseVisualStyleBackColor = true;
            bnBrowse.Click += bnBrowse_Click;
            // 
            // openFileDialog1
            // 
            openFileDialog1.FileName = "openFileDialog1";
            openFileDialog1.Filter = "HEX files (*.hex)|*.hex";
            // 
            // FirmwareUpdate
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(586, 333);
            Controls.Add(bnBrowse);
            Controls.Add(rbLoaded);
            Controls.Add(rbBuiltIn);
            Controls.Add(pbTotal);
            Controls.Add(pbS4);
            Controls.Add(pbS3);
            Controls.Add(pbS2);
            Controls.Add(pbS1);
            Controls.Add(pbMaster);
            Controls.Add(button2);
            Controls.Add(bnU4);
            Controls.Add(bnU3);
            Controls.Add(bnU2);
            Controls.Add(bnU1);
            Controls.Add(bnUpdate);
            Controls.Add(txtCurrentVersion);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "FirmwareUpdate";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Firmware Update";
            FormClosing += FirmwareUpdate_FormClosing;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Last percentage per bar: index 0 is the master, 1 to 4 the slaves.
        /// </summary>
        private readonly int[] Progress = new int[NBars];

        /// <summary>
        /// The handlers are attached before Open and GetVersion so the version reply is not missed.
        /// The delegates are set so the Updater can reach them through Invoke.
        /// </summary>
        public FirmwareUpdate(EPU452 sp)
        {
            SP = sp;
            InitializeComponent();
            for (var i = 0; i < Progress.Length; i++)
                Progress[i] = 0;
            SP.LineReceived += LineReceived;
            SP.DeviceVersion += DeviceVersion;
            SP.Open();
            SP.GetVersion();
            UpdateMainDone += UpdateMainDoneFunc;
            UpdatePercent += UpdatePercentFunc;
        }

        private void DeviceVersion(int n, string hw)
        {
            // BeginInvoke runs the label change on the form's thread, so this handler can be
            // raised from any thread.
            BeginInvoke((MethodInvoker) (() => txtCurrentVersion.Text = n + " (" + hw + ")"));
        }

        /// <summary>
        /// The total is the plain average of all five bars: master 100, slave 1 at 50 and the rest
        /// at 0 give 150 / 5 = 30.
        /// </summary>
        private void SetProgress(int n, int pct)
        {
            Progress[n] = pct;
            var total = 0;
            var bars = new[] {pbMaster, pbS1, pbS2, pbS3, pbS4};
            for (var i = 0; i < NBars; i++)
            {
                bars[i].Value = Progress[i];
                total += Progress[i];
            }
            pbTotal.Value = (int)(total / (double)NBars);
        }

        private void UpdatePercentFunc(int pct)
        {
            SetProgress(0, pct);
        }

        /// <summary>
        /// The line is split before queuing, so ProcessLine runs on the UI thread with the tokens
        /// only.
        /// </summary>
        private void LineReceived(string line)
        {
            var split = line.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            BeginInvoke((MethodInvoker) (() => ProcessLine(split)));
        }

        private void ProcessLine(string[] split)
        {
            if (split.Length < 3)
                return;
            // Matches progress lines such as "Update 40% done"; the '%' is trimmed before parsing,
            // and unparsable values are ignored.
            if ((split[0] == "Update") && (split[2] == "done"))
            {
                int pct;
                if (int.TryParse(split[1].TrimEnd('%'), NumberStyles.Integer, CultureInfo.InvariantCulture, out pct))
                    SetProgress(UpdatingChannel, pct);
                return;
            }
            if (split.Length < 5)
                return;
            // A channel-done line ends the current slave; its own channel token is not read, and
            // UpdatingChannel is used instead.
            if ((split[0] == "EPU452") && (split[1] == "Channel") && (split[3] == "update") && (split[4] == "done"))
                UpdateChannelDone(UpdatingChannel);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            // Reset so a single slave update stops after that slave instead of continuing the
            // chain.
            SlaveCount = 0;
            if (sender == bnUpdate) // Master
                StartUpdate();
            var ub = new[] {bnU1, bnU2, bnU3, bnU4};
            // Buttons 1 to 4 map to indexes 0 to 3, which StartUpdateSlave turns into channels 1
            // to 4.
            for (var i = 0; i < ub.Length; i++)
                if (sender == ub[i])
                {
                    StartUpdateSlave(i);
                    break;
                }
        }

        private void StartUpdateSlave(int n)
        {
            UpdatingChannel = n + 1;
            SP.SendLine("_updateslave " + (n + 1).ToString(CultureInfo.InvariantCulture));
        }

        private void StartUpdate()
        {
            UpdatingChannel = 0; // Nonexistent slave and we are not doing a slave update; Means "update master"
            // The Updater opens the same port by name, so this connection must release it first.
            if (SP.IsOpen)
                SP.Close();

            // The Loaded option is only enabled after a file is browsed, so LoadedFileName is set
            // whenever it can be chosen.
            var data = rbBuiltIn.Checked ? Data.FW11_D : File.ReadAllBytes(LoadedFileName);
            TheUpdater = new Updater(this, SP.PortName, data, 72482817u);
            UpdateThread = new Thread(UpdateWork) {Name = "Firmware Update"};
            UpdateThread.Start();
        }

        /// <summary>
        /// Runs on the worker thread; the blocking transfer stays off the UI, and the result is
        /// handed back with BeginInvoke.
        /// </summary>
        private void UpdateWork()
        {
            var ok = TheUpdater.Go();
            BeginInvoke((MethodInvoker) (() =>
            {
                SP.Open(); // The Updater had the port: the channel updates go through it again.
                MessageBox.Show(TheUpdater.TheMessage, Text, MessageBoxButtons.OK, TheUpdater.IsError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
                if (ok)
                    UpdateMainDone();
            }));
        }

        /// <summary>
        /// Starts the chain at slave index 0 (channel 1) and leaves SlaveCount at 1 for
        /// UpdateChannelDone.
        /// </summary>
        private void UpdateMainDoneFunc()
        {
            SlaveCount = 0;
            StartUpdateSlave(SlaveCount++);
        }

        /// <summary>
        /// Tells the device to reconfigure the finished channel, then continues the chain.
        /// SlaveCount 1, 2 and 3 start channels 2, 3 and 4. At 4, or at 0 after a single slave, the
        /// chain ends with "Update done".
        /// </summary>
        private void UpdateChannelDone(int updatingChannel)
        {
            SP.SendLine("_reconfigure " + updatingChannel);
            if ((SlaveCount != 0) && (SlaveCount < 4))
            {
                StartUpdateSlave(SlaveCount++);
                return;
            }
            MessageBox.Show("Update done", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void FirmwareUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detached so the shared connection stops calling into a closed form.
            SP.LineReceived -= LineReceived;
            SP.DeviceVersion -= DeviceVersion;
        }

        private void bnBrowse_Click(object sender, EventArgs e)
        {
            // Cleared so the dialog does not prefill its designer placeholder name.
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() != DialogResult.OK)
                return;
            LoadedFileName = openFileDialog1.FileName;
            rbLoaded.Enabled = true;
        }
    }
}
