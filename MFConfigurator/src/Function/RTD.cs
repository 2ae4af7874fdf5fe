namespace QuadSensor_Configurator.Function
{
    // The RTD thermometer panel: decimal places only.
    public class RTD : DecimalPlacesPanel
    {
        /// <summary>
        /// "RTD" is the heading in the report.
        /// </summary>
        public RTD(EPU452 epu, int channelNumber)
            : base(epu, channelNumber, "RTD")
        {
        }
    }
}
