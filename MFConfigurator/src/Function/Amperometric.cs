namespace QuadSensor_Configurator.Function
{
    // The panel of the amperometric functions (dissolved oxygen, biosensor): decimal places only.
    public class Amperometric : DecimalPlacesPanel
    {
        public enum Func
        {
            dO2,
            Biosensor
        }

        /// <summary>
        /// Shares the decimal-places panel. Only the heading differs between dO2 and Biosensor.
        /// </summary>
        public Amperometric(EPU452 epu, int channelNumber, Func func)
            : base(epu, channelNumber, func.ToString())
        {
        }
    }
}
