/*
 * Writes fake USB device instances under Enum\USB, plus a service's Enum list, then checks what
 * ralviVo.Devices' Serial finds in them. xUnit makes a new instance for each test and calls
 * Dispose after it. Dispose deletes every id in Ids and the testser service, so no test sees
 * another test's keys.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using ralviVo.Devices;
using Xunit;

namespace MFConfigurator.Tests
{
	// ralviVo.Devices on registry entries of the tests' own (Mono's registry stands in for Windows').
	public class DevicesTests : IDisposable
	{
		private const string Enum = @"SYSTEM\CurrentControlSet\Enum\USB\";
		/// <summary>
		/// Dispose removes only these ids, so any id a test writes must be listed here. The fifth
		/// id carries a "+ralviVo-Oxymeter0" tag, which is where the Oxymeter name is expected to
		/// come from.
		/// </summary>
		private static readonly string[] Ids = { "VID_230E&PID_7701", "VID_230E&PID_7702", "VID_230E&PID_7703", "VID_0403&PID_7704", "VID_0403&PID_7705+ralviVo-Oxymeter0",
			"VID_1234&PID_7706", "VID_1234&PID_7707", "VID_1234&PID_7708", "VID_1234&PID_7709", "VID_1234&PID_7710" };

		/// <summary>
		/// Writes the instance as Enum\USB\id\Inst with a Device Parameters subkey. A null port
		/// leaves PortName out, and a null configFlags leaves ConfigFlags out.
		/// </summary>
		private static void Device( string id, string service, string port, string friendly = "", string mfg = "", string desc = "", int? configFlags = 0 )
		{
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey( Enum + id + @"\Inst" )) {
				k.SetValue( "Service", service );
				k.SetValue( "FriendlyName", friendly );
				k.SetValue( "Mfg", mfg );
				k.SetValue( "DeviceDesc", desc );
				if (configFlags != null)
					k.SetValue( "ConfigFlags", configFlags );
				using (RegistryKey p = k.CreateSubKey( "Device Parameters" ))
					if (port != null)
						p.SetValue( "PortName", port );
			}
		}

		/// <summary>
		/// Count holds the number of entries, and the values "0", "1" and so on each hold the
		/// instance path that Device wrote.
		/// </summary>
		private static void ServiceList( string service, params string[] ids )
		{
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey( @"SYSTEM\CurrentControlSet\services\" + service + @"\Enum" )) {
				k.SetValue( "Count", ids.Length );
				for (int i = 0; i < ids.Length; i++)
					k.SetValue( i.ToString(), @"USB\" + ids[i] + @"\Inst" );
				k.Flush();
			}
		}

		public void Dispose()
		{
			foreach (string id in Ids)
				Registry.LocalMachine.DeleteSubKeyTree( Enum + id, false );
			Registry.LocalMachine.DeleteSubKeyTree( @"SYSTEM\CurrentControlSet\services\testser", false );
		}

		[Fact]
		public void FindsSerialDevicesByVidPidInAnyCase()
		{
			Device( Ids[0], "usbser", "COM7", "ralviVo Bioprocessor (COM7)" );
			Device( Ids[1], "HidUsb", "COM8", "ralviVo Keypad (COM8)" );
			Device( Ids[5], "usbser", "COM9" );

			// Matching ignores case, so "vid_230e&PID_77" finds Ids[0]. Ids[1] matches the text
			// too, but it sits under HidUsb and is never listed. Ids[5] has another vendor id.
			Serial.FoundDevice d = Assert.Single( Serial.FindSerialDevices( "vid_230e&PID_77" ) );
			Assert.Equal( "COM7", d.PortName );
			Assert.True( d.IsSerial && d.IsPIC32USBSerial && d.IseDAQDevice );
			Assert.Contains( Serial.FindSerialDevices(), f => f.PortName == "COM9" );
			Assert.DoesNotContain( Serial.FindSerialDevices(), f => f.PortName == "COM8" );
		}

		[Fact]
		public void NamesEachKindOfralviVoDevice()
		{
			Device( Ids[0], "usbser", "COM7", "ralviVo Bioprocessor (COM7)" );
			Device( Ids[2], "usbser", "COM10", "ralviVo MacLab USB PIC32" );
			Device( Ids[3], "FTSER2K", "COM11", "USB Serial Port (COM11)", "ralviVo", "ralviVo Pod" );
			Device( Ids[4], "FTSER2K", "COM12", "USB Serial Port (COM12)", "FTDI", "USB Serial Port" );

			// The expected names follow the inputs. COM7 and COM10 come from the friendly name
			// without "ralviVo " or the port suffix, and COM11 from DeviceDesc when Mfg is
			// ralviVo. COM12, whose Mfg is FTDI, takes its name from the id's tag.
			var found = Serial.FindSerialDevices().ToDictionary( f => f.PortName );
			Assert.Equal( "Bioprocessor", found["COM7"].ralviVoWhat );
			Assert.Equal( "MacLab USB PIC32", found["COM10"].ralviVoWhat );
			Assert.Equal( "Pod", found["COM11"].ralviVoWhat );
			Assert.True( found["COM12"].IseDAQDevice );
			// Mono keeps key names in lower case, so the name from the tag comes in lower case here.
			Assert.Equal( "Oxymeter", found["COM12"].ralviVoWhat, ignoreCase: true );
		}

		[Fact]
		public void AllPortsListsEnabledCOMPortsOfTheirService()
		{
			Device( Ids[5], "testser", "COM21" );
			Device( Ids[6], "testser", "COM22", configFlags: 1 );
			Device( Ids[7], "testser", "/dev/ttyUSB9" );
			Device( Ids[8], "testser", "COM23" );
			Device( Ids[9], "testser", "COM24", configFlags: null );
			// Only listed instances count, so COM23 is missing. ConfigFlags 1 drops COM22, a
			// missing ConfigFlags still counts (COM24), and a name not in COM form is left out.
			ServiceList( "testser", Ids[5], Ids[6], Ids[7], Ids[9] );

			string[] ports = Serial.AllPorts();
			Assert.Contains( "COM21", ports );
			Assert.DoesNotContain( "COM22", ports );
			Assert.DoesNotContain( "/dev/ttyUSB9", ports );
			Assert.DoesNotContain( "COM23", ports );
			Assert.Contains( "COM24", ports );
		}

		[Fact]
		public void UsbserListsThePortsOfItsDevices()
		{
			const string key = @"SYSTEM\CurrentControlSet\services\usbser\Enum";
			RegistryKey old = Registry.LocalMachine.OpenSubKey( key );
			var kept = old == null ? null : old.GetValueNames().ToDictionary( n => n, n => old.GetValue( n ) );
			try {
				Device( Ids[0], "usbser", "COM7" );
				Device( Ids[2], "usbser", "COM10" );
				// Ids[1] has no PortName, so only two ports come back, and they come in list
				// order.
				Device( Ids[1], "usbser", null );
				ServiceList( "usbser", Ids[0], Ids[2], Ids[1] );
				Assert.Equal( new[] { "COM7", "COM10" }, Serial.usbser.GetPortNames() );
			} finally {
				if (kept == null)
					Registry.LocalMachine.DeleteSubKeyTree( key, false );
				else
					using (RegistryKey k = Registry.LocalMachine.CreateSubKey( key ))
						foreach (var v in kept)
							k.SetValue( v.Key, v.Value );
			}
		}
	}
}
