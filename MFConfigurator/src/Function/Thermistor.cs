/*
 * Settings panel for a channel in thermistor mode, offering a range choice and a decimal-place
 * choice, with no offset. The two range labels in cbRange correspond to the device values in
 * TheDeviceRanges. The report adds the channel's header, range and decimal places.
 */
using System.Windows.Forms;
using MigraDocCore.DocumentObjectModel;

namespace QuadSensor_Configurator.Function
{
    public partial class Thermistor : FunctionPanel
    {
        public Thermistor(EPU452 epu, int channelNumber)
            : base(epu, channelNumber)
        {
            InitializeComponent();
            Initialise();
            Updating = true;
            cbRange.Items.Add("125 °C");
            cbRange.Items.Add("75 °C");
            Updating = false;
        }

        public override bool HasOffset
        {
            get { return false; }
        }

        /// <summary>
        /// Listed in the same order as the labels added to cbRange: "125 °C" then "75 °C".
        /// </summary>
        private readonly string[] TheDeviceRanges = new[]
        {"125", "75"};

        protected override string[] DeviceRanges
        {
            get { return TheDeviceRanges; }
        }

        protected override ComboBox RangeCombo => cbRange;

        protected override ComboBox DPCombo => cbDP;

        public override void ReportGenerator(Section sec)
        {
            ChannelReportHeader(sec, "Thermistor");
            ChannelReportRange(sec);
            ChannelReportDP(sec);
        }
    }
}
