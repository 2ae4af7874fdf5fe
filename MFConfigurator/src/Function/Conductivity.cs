namespace QuadSensor_Configurator.Function
{
    // The conductivity panel: decimal places only.
    public class Conductivity : DecimalPlacesPanel
    {
        /// <summary>
        /// "Conductivity" is the heading this channel gets in the report.
        /// </summary>
        public Conductivity(EPU452 epu, int channelNumber)
            : base(epu, channelNumber, "Conductivity")
        {
        }
    }
}
