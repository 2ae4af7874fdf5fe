/*
 * Checks Form1's name box without a device. A non-empty name enables Set and leaves no error. An
 * empty name disables Set and puts an error on the box through the form's ErrorProvider.
 */
using System.Windows.Forms;
using QuadSensor_Configurator;
using Xunit;
using static MFConfigurator.Tests.TestSupport;

namespace MFConfigurator.Tests
{
	// Form1's name box, checked by Checkers.Text.
	public class NameBoxTests
	{
		[Fact]
		public void EmptyNameShowsTheErrorAndDisablesSet()
		{
			using (Form1 f = new Form1()) {
				TextBox name = Get<TextBox>( f, "txtName" );
				Button set = Get<Button>( f, "bnNameSet" );
				ErrorProvider errors = Get<ErrorProvider>( f, "errorProvider1" );

				name.Text = "Lab 1";
				Assert.True( set.Enabled );
				Assert.Equal( "", errors.GetError( name ) );

				name.Text = "";
				Assert.False( set.Enabled );
				Assert.NotEqual( "", errors.GetError( name ) );
			}
		}
	}
}
