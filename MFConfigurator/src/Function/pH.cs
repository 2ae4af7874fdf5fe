namespace QuadSensor_Configurator.Function
{
    // The pH and ion-selective electrode panel: decimal places only.
    public class pH : DecimalPlacesPanel
    {
        /// <summary>
        /// The name is printed as given, ampersand included.
        /// </summary>
        public pH(EPU452 epu, int channelNumber)
            : base(epu, channelNumber, "pH&ISE")
        {
        }
    }
}
