using MigraDocCore.DocumentObjectModel;

namespace QuadSensor_Configurator.Function
{
    // The panel of a channel that is off: nothing to set, nothing to ask the device.
    public class Off : FunctionPanel
    {
        /// <summary>
        /// No EPU is passed, so ReadInitialState sends nothing. Initialise is never called, so the
        /// panel has no controls wired.
        /// </summary>
        public Off(int channelNumber)
            : base(null, channelNumber)
        {
        }

        /// <summary>
        /// An off channel shows only its heading in the report.
        /// </summary>
        public override void ReportGenerator(Section sec)
        {
            ChannelReportHeader(sec, "Off");
        }
    }
}
