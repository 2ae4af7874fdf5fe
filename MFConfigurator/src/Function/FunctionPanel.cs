/*
 * Base panel for one measurement channel that configures an EPU452 over text commands and mirrors
 * its replies. Subclasses supply RangeCombo, DPCombo and DeviceRanges, then call Initialise to
 * hook combo changes to "set channel N ..." commands. ReadInitialState sends "get" queries, and
 * replies passed to LineReceived update the combos. The Updating flag stops those programmatic
 * updates from being sent back as new set commands. Static helpers validate text fields by
 * colouring them, and report helpers write channel details into a MigraDoc section.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;
using MigraDocCore.DocumentObjectModel;
using IReportGenerator = QuadSensor_Configurator.Report.IReportGenerator;
using Color = System.Drawing.Color;

namespace QuadSensor_Configurator.Function
{
	public class FunctionPanel : UserControl , IReportGenerator {
		protected EPU452 EPU;
		protected int CNum;
		protected bool Updating = false;
		/// <summary>
		/// For CNum 3 this gives "channel 3"; the invariant culture keeps the number's digit format
		/// fixed in command text.
		/// </summary>
		protected string CH { get { return "channel " + CNum.ToString( CultureInfo.InvariantCulture ); } }
		[Browsable( false ) ]
		public double LatestRaw { get; set; }
		protected virtual ComboBox RangeCombo { get { return null; } }
		protected virtual ComboBox DPCombo { get { return null; } }
		public virtual void ReportGenerator( Section sec ) {}

		// Design-time
		private FunctionPanel() {}
		// Run-time
		protected FunctionPanel( EPU452 epu , int channelNumber ) :
			this() {
			this.EPU = epu;
			this.CNum = channelNumber;
		}

		protected void Initialise()
		{
			// The range handler indexes DeviceRanges, so it is wired only when both the combo and
			// the list exist.
			if ( RangeCombo!=null && DeviceRanges!=null ) {
				RangeCombo.SelectedIndexChanged += RangeSelectedIndexChanged;
			}
			if ( DPCombo!=null ) {
				// Index 0 is "Auto", so combo index i means i-1 decimal places, from 0 to 6.
				DPCombo.Items.AddRange( new object[] { "Auto" ,"0" ,"1" ,"2" ,"3" ,"4" ,"5" ,"6" } );
				DPCombo.SelectedIndexChanged += DPSelectedIndexChanged;
			}
		}

		private void DPSelectedIndexChanged( object sender , EventArgs e )
		{
			if ( Updating )
				return;
			// For example, index 3 sends "dp 2", and index 0 gives -1, which sends "auto".
			int dp = DPCombo.SelectedIndex-1;
			EPU.SendLine( "set "+CH+" dp " + ( dp==-1 ? "auto" : dp.ToString( CultureInfo.InvariantCulture ) ) );
		}

		private void RangeSelectedIndexChanged( object sender , EventArgs e )
		{
			if ( Updating )
				return;

			int n = RangeCombo.SelectedIndex;
			// Combo position n selects DeviceRanges[n], so the combo items must follow the same
			// order as DeviceRanges; RangeIn maps replies back by that order.
			string setRange = DeviceRanges[ n ];
			EPU.SendLine( "set "+CH+" range " + setRange );
		}

		public virtual void ReadInitialState()
		{
			if ( EPU==null )
				return;
			if ( DeviceRanges!=null ) {
				EPU.SendLine( "get "+CH+" range" );
			}
			EPU.SendLine( "get "+CH+" dp" );
		}

		private void RangeIn( string range )
		{
			if ( DeviceRanges==null || RangeCombo == null )
				return;			
			int index = Array.IndexOf( DeviceRanges , range );
			// A range string not found in DeviceRanges leaves the current selection unchanged.
			if ( index==-1 )
				return;
			// Raising Updating makes RangeSelectedIndexChanged return early, so showing the
			// device's value does not send a set command.
			Updating = true;
			RangeCombo.SelectedIndex = index;
			Updating = false;
		}

		protected virtual string[] DeviceRanges { get { return null; } }

		public virtual bool LineReceived( string[] parts )
		{
			// Expects tokens such as "Channel 2 dp 3". It returns false for other channels and for
			// keywords other than range and dp.
			if ( parts[0]!= "Channel" || parts[1]!=CNum.ToString( CultureInfo.InvariantCulture ) ) 
				return false;
			if ( parts[2]=="range" ) {
				RangeIn( parts[3] );
				return true;
			}
			if ( parts[2]=="dp" ) {
				var c = DPCombo;
				Updating = true;
				if ( parts[3]=="auto" ) 
					c.SelectedIndex = 0;
				else {
					int dp;
					if ( int.TryParse( parts[3] , NumberStyles.Integer , CultureInfo.InvariantCulture , out dp ) ) {
						// A reply of "dp 3" selects index 4; values past the last item are
						// ignored.
						dp+=1;
						if ( dp<c.Items.Count )
							c.SelectedIndex = dp;
					}
				}
				Updating = false;			
				return true;
			}
			return false;
		}

		public virtual void NewValue( double value , string units , bool valueOK )
		{
		}

		[Browsable( false ) ]
		public virtual bool HasOffset { get { return true; } }

		protected static bool IsEmptyField( Control c )
		{
			if ( !string.IsNullOrEmpty( c.Text ) ) {
				c.BackColor = SystemColors.Window;
				return false;
			}
			c.BackColor = Color.Salmon;
			return true;
		}

		public static bool ParseIt( Control tb , out double value )
		{
			return ParseIt( tb , double.MinValue , double.MaxValue , out value );
		}

		public static bool ParseIt( Control tb , double min , double max , out double value )
		{
			// double.TryParse here uses the current culture, and the range check is inclusive at
			// both ends.
			if ( !string.IsNullOrEmpty( tb.Text ) && double.TryParse( tb.Text , out value ) && value>=min && value<=max ) {
				tb.BackColor = SystemColors.Window;
				return true;
			}
			tb.BackColor = Color.Salmon;
			// On failure the field turns salmon, takes focus, and value is set to 0.
			tb.Focus();
			value = 0.0;
			return false;
		}

		protected void ChannelReportHeader( Section sec, string funcName )
		{
			Paragraph para = sec.AddParagraph();
			var formattedText = para.AddFormattedText(TextFormat.Bold);
			formattedText.Font.Size = 12;
			formattedText.AddText( "Channel "+CNum + " - " +funcName );
			para.AddLineBreak();
		}

		protected void ChannelReportRange( Section sec )
		{
			Paragraph para = sec.AddParagraph();
			para.AddText( "Range: " );
			para.AddText( this.RangeCombo.Text );
			para.AddLineBreak();
		}

		protected void ChannelReportDP( Section sec )
		{
			Paragraph para = sec.AddParagraph();
			para.AddText( "Decimal Places: " );
			// This uses the same offset as DPSelectedIndexChanged: index 0 is reported as
			// "Automatic".
			int dp = DPCombo.SelectedIndex - 1;
			para.AddText( dp==-1 ? "Automatic" : dp.ToString() );
			para.AddLineBreak();
		}

	}
}
