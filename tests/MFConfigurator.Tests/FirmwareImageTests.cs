/*
 * Builds a firmware image from Intel HEX by running Updater.Go and then reading the image from its
 * HEXProgram. The test checks the byte layout: a 4-byte signature, then blocks made of a 4-byte
 * address, a 4-byte length and the data, all big-endian.
 */
using System.Linq;
using System.Text;
using QuadSensor_Configurator;
using QuadSensor_Configurator.Firmware_Update;
using Xunit;
using static MFConfigurator.Tests.TestSupport;

namespace MFConfigurator.Tests
{
	// The HEX file becomes the image the bootloader takes, as Updater.Go builds it
	// (the port does not exist, so nothing is sent).
	public class FirmwareImageTests
	{
		private static byte[] ImageOf( byte[] hex )
		{
			// 72482817 is 0x04520001, the signature that opens the image.
			Updater u = new Updater( null, "/nonexistent/port", hex, 72482817u );
			Assert.False( u.Go() );
			Assert.StartsWith( "Failed: Opening serial port", u.TheMessage );
			return Get<HEXProgram>( u, "Prog" ).Image;
		}

		[Fact]
		public void RecordsBecomeBlocksInAddressOrder()
		{
			// The type 04 records set the upper address to 1D00, then 1FC0, then 1D00 again. The
			// bytes at 1D000000-1D000005 join into one 6-byte block, 1D000100 holds BB and
			// 1FC00010 holds AA. Blocks come out sorted by address, and the 99 record after the
			// end record is left out.
			string hex = ":020000041D00DD\n:0400000001020304F2\n:020004000506EF\n:020000041FC01B\n:01001000AA45\n"
				+ ":020000041D00DD\n:01010000BB43\n:00000001FF\n:0100200099FF\n";
			Assert.Equal( new byte[] {
				0x04, 0x52, 0x00, 0x01,
				0x1D, 0x00, 0x00, 0x00, 0, 0, 0, 6, 1, 2, 3, 4, 5, 6,
				0x1D, 0x00, 0x01, 0x00, 0, 0, 0, 1, 0xBB,
				0x1F, 0xC0, 0x00, 0x10, 0, 0, 0, 1, 0xAA }, ImageOf( Encoding.ASCII.GetBytes( hex ) ) );
		}

		[Fact]
		public void BuiltInFirmwareLoadsAndParses()
		{
			byte[] image = ImageOf( Data.FW11_D );
			Assert.Equal( new byte[] { 0x04, 0x52, 0x00, 0x01, 0x1D, 0x00, 0x00, 0x00, 0, 0, 0, 32 }, image.Take( 12 ) );
			Assert.Equal( 4 + 8 + 32 + 8 + 8, image.Length );
		}
	}
}
