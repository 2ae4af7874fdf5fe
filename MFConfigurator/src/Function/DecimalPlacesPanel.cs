using System.Windows.Forms;
using MigraDocCore.DocumentObjectModel;

namespace QuadSensor_Configurator.Function
{
    /// <summary>
    /// A channel panel whose only setting is the decimal places: the panel of the
    /// functions that have no range to choose.
    /// </summary>
    public partial class DecimalPlacesPanel : FunctionPanel
    {
        // The function's name as the report shows it.
        private readonly string FunctionName;

        /// <summary>
        /// Shared by the functions whose only setting is decimal places. Subclasses supply only the
        /// report name.
        /// </summary>
        protected DecimalPlacesPanel(EPU452 epu, int channelNumber, string functionName)
            : base(epu, channelNumber)
        {
            FunctionName = functionName;
            // Must come before Initialise: DPCombo returns cbDP, which stays null until the
            // designer code has run.
            InitializeComponent();
            Initialise();
        }

        protected override ComboBox DPCombo => cbDP;

        /// <summary>
        /// The report shows the heading and decimal places only, since these panels have no range.
        /// </summary>
        public override void ReportGenerator(Section sec)
        {
            ChannelReportHeader(sec, FunctionName);
            ChannelReportDP(sec);
        }
    }
}
