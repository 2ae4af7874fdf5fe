namespace QuadSensor_Configurator.Function
{
    // The voltmeter panel: decimal places only.
    public class mV : DecimalPlacesPanel
    {
        /// <summary>
        /// The report heading is "Voltmeter", not the class name.
        /// </summary>
        public mV(EPU452 epu, int channelNumber)
            : base(epu, channelNumber, "Voltmeter")
        {
        }
    }
}
