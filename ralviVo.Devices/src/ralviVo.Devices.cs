/*
 * Lists devices and COM port names by reading the local machine's device registry under
 * SYSTEM\CurrentControlSet\Enum, without opening any port. Both FindSerialDevices overloads go
 * through FindDevices, which walks three levels of subkeys and builds a FoundDevice for each
 * device instance it keeps. The properties of FoundDevice then classify that record and derive a
 * short display name from its friendly name, description or id. AllPorts does its own walk of the
 * same tree, and usbser.GetPortNames reads a single driver service's Enum list. The classes hold
 * no state, so every call reads the registry afresh, and ComDB only declares native msports.dll
 * entry points.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Globalization;

namespace ralviVo.Devices
{
    // Finds ralviVo serial ports.  So instead of hard coding a specific COM port for a specific PC which may change on a different PC (eg when the user
    // purchases a new PC), you can search for any ralviVo serial ports.
    public class Serial
    {
        /// <summary>
        /// Bit tested against a device's ConfigFlags value in AllPorts; a device with this bit set
        /// is skipped as disabled.
        /// </summary>
        const int CONFIGFLAG_DISABLED = 1;		// Device disabled

        // Look for serial devices whose vendor/product id starts with vidpid.
        public static List<FoundDevice> FindSerialDevices(string vidpid)
        {
            // The match is a case-insensitive prefix test on the second-level key name, so
            // "VID_1234" accepts both "VID_1234&PID_0001" and "vid_1234&pid_0002".
            return FindDevices(true, vidpid);
        }

        // Find all serial devices, regardless of vendor id or product id.
        public static List<FoundDevice> FindSerialDevices()
        {
            // A null filter lets FindDevices scan every second-level key, but serialOnly is still
            // true, so only serial-service devices come back.
            return FindDevices(true, null);
        }

        /// <summary>
        /// One device instance found in the registry. Every string field starts as "", and
        /// FindDevices turns missing registry values into "", so the properties below can call
        /// string methods on the fields without null checks.
        /// </summary>
        public class FoundDevice
        {
            /// <summary>
            /// Searched for anywhere in ID1 by both IseDAQDevice and ralviVoWhat; it is 9
            /// characters long.
            /// </summary>
            private const string ralviVoTag = "+ralviVo-";

            public bool IsSerial = false;
            public string FriendlyName = "";
            public string Service = "";
            public string PortName = "";
            public string ID1 = "";
            public string ID2 = "";
            public string Path = "";
            public string Mfg = "";
            public string DeviceDesc = "";

            /// <summary>
            /// Ordinal, case-insensitive prefix test on the hardware id key name.
            /// </summary>
            public bool IsPIC32USBSerial { get { return ID1.StartsWith("VID_230E&PID_", StringComparison.OrdinalIgnoreCase); } }

            /// <summary>
            /// True when Mfg is exactly "ralviVo" (a case-sensitive match), when ID1 contains the
            /// tag anywhere, or when IsPIC32USBSerial holds.
            /// </summary>
            public bool IseDAQDevice
            {
                get
                {
                    if (!string.IsNullOrEmpty(this.Mfg))
                    {
                        if (this.Mfg == "ralviVo")
                            return true;
                    }
                    return ID1.IndexOf(ralviVoTag, StringComparison.OrdinalIgnoreCase) != -1 || this.IsPIC32USBSerial;
                }
            }

            /// <summary>
            /// Picks the name source in a fixed order: the trimmed friendly name for PIC32 ids,
            /// then DeviceDesc when Mfg matches, and otherwise the text that follows the tag in
            /// ID1.
            /// </summary>
            public string ralviVoWhat
            {
                get
                {
                    if (this.IsPIC32USBSerial)
                    {
                        string ret = this.FriendlyName;
                        // The FriendlyName here is like 'ralviVo Bioprocessor (COM7)'. In this case we want to make it shorter, to
                        // 'Bioprocessor'. However there are case when the end is not in a (), eg MacLab USB PIC32, where friendlyname is 'ralviVo MacLab USB PIC32',
                        // and we want this to become 'MacLab USB PIC32'.
                        // Get rid of the (COMx)
                        string ending = string.Concat(" (", PortName, ")");
                        // Worked case: FriendlyName "ralviVo Bioprocessor (COM7)" with PortName
                        // "COM7" gives the ending " (COM7)". Removing it leaves "ralviVo
                        // Bioprocessor", and dropping the prefix leaves "Bioprocessor". When
                        // PortName is empty, the ending is " ()", which normally doesn't match.
                        if (ret.EndsWith(ending))
                            ret = ret.Substring(0, ret.Length - ending.Length);

                        // Get rid of the 'ralviVo'
                        if (ret.StartsWith("ralviVo "))
                            ret = ret.Substring(8);

                        return ret;
                    }

                    if (!string.IsNullOrEmpty(this.Mfg) && this.Mfg == "ralviVo")
                    {
                        // Substring(8) removes exactly the 8 characters of "ralviVo " (including
                        // the space), as the PIC32 branch above also does.
                        if (this.DeviceDesc.StartsWith("ralviVo "))
                            return this.DeviceDesc.Substring(8);
                        else
                            return this.DeviceDesc;
                    }

                    // Device name is off the end of the tag
                    string s = ID1.Substring(0, ID1.Length - 1);
                    // The earlier branches have returned, so when IseDAQDevice is true the tag
                    // must be in ID1. Worked case: ID1 "x+ralviVo-Name+" becomes s =
                    // "x+ralviVo-Name", the tag is found at index 1, start = 1 + 9 = 10, and the
                    // result is "Name".
                    int start = s.IndexOf(ralviVoTag, StringComparison.OrdinalIgnoreCase) + ralviVoTag.Length;
                    return s.Substring(start);
                }
            }
        }


        /// <summary>
        /// Walks the Enum tree three levels deep (first-level key, hardware id, instance). A device
        /// counts as serial only when its Service value equals "FTSER2K" or "usbser" exactly.
        /// Non-serial devices are kept only when serialOnly is false, and then Mfg, DeviceDesc and
        /// PortName stay "". The method returns null when the Enum key can't be opened, and
        /// otherwise a list that may be empty.
        /// </summary>
        private static List<FoundDevice> FindDevices(bool serialOnly, string vidpid)
        {
            List<FoundDevice> ret = new List<FoundDevice>();

            using (RegistryKey rkEnum = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum"))
            {
                if (rkEnum == null)
                    return null;

                // Each first-level key gets its own try block. An exception anywhere beneath that
                // key ends the walk of that key, but devices already added stay in ret and the
                // loop moves on to the next key.
                foreach (string vid in rkEnum.GetSubKeyNames())
                {
                    try
                    {
                        using (RegistryKey rkVid = rkEnum.OpenSubKey(vid))
                        {
                            foreach (string pid in rkVid.GetSubKeyNames())
                            {
                                // Both sides are lowercased with the current culture before the
                                // prefix test; a null or empty vidpid accepts every key.
                                if (string.IsNullOrEmpty(vidpid) || pid.ToLower().StartsWith(vidpid.ToLower()))
                                {
                                    using (RegistryKey rkPid = rkVid.OpenSubKey(pid))
                                    {
                                        foreach (string sub in rkPid.GetSubKeyNames())
                                        {
                                            using (RegistryKey rkSub = rkPid.OpenSubKey(sub))
                                            {
                                                string service = rkSub.GetValue("Service") as string;
                                                // A missing Service value is treated the same as an
                                                // unrecognised one.
                                                if (string.IsNullOrEmpty(service) || (service != "FTSER2K" && service != "usbser"))
                                                {
                                                    // Not serial device. 
                                                    if (serialOnly)
                                                        continue;

                                                    ret.Add(new FoundDevice()
                                                    {
                                                        IsSerial = false,
                                                        FriendlyName = rkSub.GetValue("FriendlyName") as string ?? "",
                                                        Service = rkSub.GetValue("Service") as string ?? "",
                                                        ID1 = pid,
                                                        ID2 = sub,
                                                        Path = vid + "\\" + pid + "\\" + sub
                                                    });
                                                    continue;
                                                }

                                                // PortName comes from the instance's "Device
                                                // Parameters" subkey; if that subkey or its value is
                                                // missing, PortName is "".
                                                using (var rkDevParam = rkSub.OpenSubKey("Device Parameters"))
                                                {
                                                    ret.Add(new FoundDevice()
                                                    {
                                                        IsSerial = true,
                                                        FriendlyName = rkSub.GetValue("FriendlyName") as string ?? "",
                                                        Service = rkSub.GetValue("Service") as string ?? "",
                                                        ID1 = pid,
                                                        ID2 = sub,
                                                        Path = vid + "\\" + pid + "\\" + sub,
                                                        Mfg = rkSub.GetValue("Mfg") as string ?? "",
                                                        DeviceDesc = rkSub.GetValue("DeviceDesc") as string ?? "",
                                                        PortName = rkDevParam == null ? "" : rkDevParam.GetValue("PortName") as string ?? ""
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) {}
                }
            }
            return ret;
        }

        // Find all ports on the device, including virtual ports.
        public static string[] AllPorts()
        {
            // Keeps a port only when the device has a Service value, its ConfigFlags disabled bit
            // is clear, its Device Parameters PortName starts with "COM" in any case, and some
            // instance listed under that service's Enum key reports the same PortName. Returns
            // null if the Enum key can't be opened.
            List<string> ret = new List<string>();

            using (RegistryKey rkEnum = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum"))
            {
                if (rkEnum == null)
                    return null;

                foreach (string vid in rkEnum.GetSubKeyNames())
                {
                    try
                    {
                        using (RegistryKey rkVid = rkEnum.OpenSubKey(vid))
                        {
                            foreach (string pid in rkVid.GetSubKeyNames())
                            {
                                using (RegistryKey rkPid = rkVid.OpenSubKey(pid))
                                {
                                    foreach (string sub in rkPid.GetSubKeyNames())
                                    {
                                        using (RegistryKey rkSub = rkPid.OpenSubKey(sub))
                                        {
                                            string service = rkSub.GetValue("Service") as string;
                                            if (service == null)
                                                continue;

                                            // A missing ConfigFlags value defaults to 0, so the
                                            // device counts as enabled. A value that isn't stored
                                            // as an integer makes the cast throw, and the catch
                                            // below then skips the rest of that first-level key.
                                            int configFlags = (int)rkSub.GetValue("ConfigFlags", 0);

                                            if ((configFlags & CONFIGFLAG_DISABLED) != 0)
                                                continue;

                                            using (var rkDevParam = rkSub.OpenSubKey("Device Parameters"))
                                            {
                                                if (rkDevParam == null)
                                                    continue;

                                                string rsPortName = rkDevParam.GetValue("PortName") as string;
                                                if (rsPortName == null)
                                                    continue;

                                                if (!rsPortName.ToUpper().StartsWith("COM"))
                                                    continue;

                                                // The service's Enum key holds a "Count" value and
                                                // values named "0", "1", and so on, each holding a
                                                // device instance path relative to the Enum tree.
                                                // Cross-checking the port name against these ties
                                                // the port to an instance that the service lists.
                                                using (var rkServEnum = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + service + @"\Enum"))
                                                {
                                                    if (rkServEnum == null)
                                                        continue;

                                                    // Worked case: Count 2 means values "0" and "1" are
                                                    // read; invariant-culture "D" formatting keeps each
                                                    // name a plain decimal number.
                                                    int entryCount = (int)rkServEnum.GetValue("Count");
                                                    for (int i = 0; i < entryCount; i++)
                                                    {
                                                        // find the port name for this device
                                                        string rsThisUsbDevice = rkServEnum.GetValue(i.ToString("D", CultureInfo.InvariantCulture)) as string;
                                                        if (rsThisUsbDevice != null)
                                                        {
                                                            using (var rkComm = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + rsThisUsbDevice + @"\Device Parameters"))
                                                            {
                                                                if (rkComm != null)
                                                                {
                                                                    string rsPort2 = rkComm.GetValue("PortName") as string;
                                                                    if (rsPort2 != null)
                                                                        if (rsPortName == rsPort2)
                                                                        {
                                                                            ret.Add(rsPortName);
                                                                            // Stops at the first listed instance whose PortName
                                                                            // matches, so each device instance adds its name at
                                                                            // most once; the array keeps the order of the walk.
                                                                            break;
                                                                        }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) {}
                }
            }
            return ret.ToArray();
        }



        // Get all ports that are being used by the usbserial.sys driver.  Note - doesn't check if real serial port.
        public static class usbser
        {
            /// <summary>
            /// Reads only the usbser service's Enum list and returns each listed instance's
            /// PortName in Count order. It applies no ConfigFlags or "COM" checks, and returns an
            /// empty array when the service key is missing.
            /// </summary>
            public static string[] GetPortNames()
            {
                List<string> ret = new List<string>();

                using (RegistryKey rkServEnum = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\usbser\Enum"))
                {
                    if (rkServEnum != null)
                    {
                        int entryCount = (int)rkServEnum.GetValue("Count");
                        for (int i = 0; i < entryCount; i++)
                        {
                            // find the port name for this device
                            string rsThisUsbDevice = rkServEnum.GetValue(i.ToString("D", CultureInfo.InvariantCulture)) as string;
                            // Each numbered value is joined onto the Enum path, and the PortName
                            // is read from that instance's Device Parameters subkey.
                            using (RegistryKey rkComm = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + rsThisUsbDevice + @"\Device Parameters"))
                            {
                                if (rkComm != null)
                                {
                                    string rsPort2 = rkComm.GetValue("PortName") as string;
                                    if (rsPort2 != null)
                                        ret.Add(rsPort2);
                                }
                            }
                        }
                    }
                }

                return ret.ToArray();
            }
        }
    }


    // Wrappers for ComDB functions, which can tell if our serial ports are currently open, without having to open them
    public static class ComDB
    {
        /// <summary>
        /// Win32 error codes that the ComDB functions return; ERROR_SUCCESS (0) means the call
        /// succeeded.
        /// </summary>
        public const int ERROR_NOT_CONNECTED = 0x8CA;
        public const int ERROR_INVALID_PARAMETER = 0x57;
        public const int ERROR_CANTWRITE = 0x3F5;
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// ReportType values for ComDBGetCurrentPortUsage: bits reports one bit per port number in
        /// the buffer, and bytes reports one byte per port number.
        /// </summary>
        public const uint CDB_REPORT_BITS = 0;
        public const uint CDB_REPORT_BYTES = 0x00000001;

        /// <summary>
        /// Fills PHComDB with a database handle that the other calls take and that ComDBClose
        /// releases; the int result is one of the codes above.
        /// </summary>
        [DllImport("msports.dll")]
        public static extern int ComDBOpen(out IntPtr PHComDB);

        [DllImport("msports.dll")]
        public static extern int ComDBReleasePort(IntPtr PHComDB, int ComNumber);

        [DllImport("msports.dll")]
        public static extern int ComDBClose(IntPtr PHComDB);

        /// <summary>
        /// MaxPortsReported receives the number of port numbers the database reports; BufferSize
        /// gives the length of buffer in bytes.
        /// </summary>
        [DllImport("msports.dll")]
        public static extern int ComDBGetCurrentPortUsage(IntPtr PHComDB, byte[] buffer, int BufferSize, uint ReportType, out Int64 MaxPortsReported);
    }
}
