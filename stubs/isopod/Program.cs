// Stand-in for a Quad MF isoPod (EPU452) on a USB serial port: talks over stdin/stdout (socat joins them to a pty),
// runs the firmware loader, and writes or removes the registry keys Windows' usbser driver keeps for it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace IsoPodStandIn
{
    internal static class Program
    {
        private const string Instance = @"USB\VID_230E&PID_0304\ISOPOD0001";
        private const string EnumKey = @"SYSTEM\CurrentControlSet\Enum";
        private const string UsbserKey = @"SYSTEM\CurrentControlSet\services\usbser";
        private const int BlockSize = 256;
        private static readonly Encoding Win1252 = Encoding.GetEncoding(1252);
        private static readonly BlockingCollection<byte> In = new BlockingCollection<byte>();
        private static Stream Out;

        private static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--register")
            {
                Register(args[1]);
                return 0;
            }
            if (args.Length == 1 && args[0] == "--unregister")
            {
                Unregister();
                return 0;
            }

            Out = Console.OpenStandardOutput();
            new Thread(ReadInput) { IsBackground = true }.Start();
            var device = new Device();
            var line = new List<byte>();
            Log("ready");
            while (true)
            {
                byte b = In.Take();
                if (b == 0x1b)
                {
                    Log("< ESC");
                    line.Clear();
                }
                else if (b != '\n')
                {
                    if (b != '\r')
                        line.Add(b);
                }
                else
                {
                    string cmd = Win1252.GetString(line.ToArray());
                    line.Clear();
                    Log("< " + cmd);
                    if (cmd.Trim() == "_firmware32")
                        Bootloader();
                    else
                        foreach (string r in device.Command(cmd))
                            Send(r);
                }
            }
        }

        private static void ReadInput()
        {
            Stream stdin = Console.OpenStandardInput();
            var buf = new byte[4096];
            int n;
            while ((n = stdin.Read(buf, 0, buf.Length)) > 0)
                for (int i = 0; i < n; i++)
                    In.Add(buf[i]);
            Log("input closed");
            Environment.Exit(0);
        }

        private static int Read(int timeoutMs)
        {
            byte b;
            return In.TryTake(out b, timeoutMs) ? b : -1;
        }

        private static void Write(string s)
        {
            byte[] data = Win1252.GetBytes(s);
            Out.Write(data, 0, data.Length);
            Out.Flush();
        }

        private static void Send(string line)
        {
            Log("> " + line);
            Write(line + "\r\n");
        }

        private static void Log(string s)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + s);
        }

        // The firmware loader: '^' and the block size, then blocks (1, length, bytes), then 2 to check the image.
        // '%', '@' and '$' go twice: the program's reader skips a byte it does not wait for, and drops one extra
        // byte (once, on its 51st read), so either copy answers it.
        private static void Bootloader()
        {
            var image = new List<byte>();
            Out.Write(new byte[] { (byte)'^', BlockSize >> 8, BlockSize & 0xff }, 0, 3);
            Out.Flush();
            while (true)
            {
                int b = Read(20000);
                if (b == 1)
                {
                    int hi = Read(2000), lo = Read(2000), n = hi << 8 | lo, got = 0;
                    if (lo < 0 || hi < 0 || n > BlockSize)
                    {
                        Write("!Bad block size\n");
                        break;
                    }
                    Write("%%");
                    var block = new byte[n];
                    while (got < n && (b = Read(2000)) >= 0)
                        block[got++] = (byte)b;
                    if (got < n)
                    {
                        Log("block timed out");
                        Write("T");
                        continue;
                    }
                    image.AddRange(block);
                    Write("@@");
                }
                else if (b == 2)
                {
                    string error = CheckImage(image.ToArray());
                    Log(error ?? "firmware image of " + image.Count + " bytes accepted");
                    Write(error == null ? "$$" : "!" + error + "\n");
                    break;
                }
                else
                {
                    if (b >= 0)
                        Write("!Bad loader command\n");
                    break;
                }
            }
            Log("loader done");
        }

        // The image: signature 0x04520001, then blocks of address, length, bytes (big-endian) filling it exactly.
        private static string CheckImage(byte[] img)
        {
            if (img.Length < 4 || BigEndian(img, 0) != 0x04520001u)
                return "Bad signature";
            int p = 4, blocks = 0;
            while (p < img.Length)
            {
                if (img.Length - p < 8 || BigEndian(img, p + 4) > img.Length - p - 8)
                    return "Bad block length";
                p += 8 + (int)BigEndian(img, p + 4);
                blocks++;
            }
            return blocks == 0 ? "No blocks" : null;
        }

        private static uint BigEndian(byte[] b, int p)
        {
            return (uint)(b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3]);
        }

        private static void Register(string port)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(EnumKey + "\\" + Instance))
            {
                k.SetValue("Service", "usbser");
                k.SetValue("FriendlyName", "ralviVo Quad MF isoPod (" + port + ")");
                k.SetValue("Mfg", "ralviVo");
                k.SetValue("DeviceDesc", "ralviVo Quad MF isoPod");
                k.SetValue("ConfigFlags", 0, RegistryValueKind.DWord);
                k.Flush();
                using (RegistryKey p = k.CreateSubKey("Device Parameters"))
                {
                    p.SetValue("PortName", port);
                    p.Flush();
                }
            }
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(UsbserKey + @"\Enum"))
            {
                k.SetValue("Count", 1, RegistryValueKind.DWord);
                k.SetValue("0", Instance);
                k.Flush();
            }
        }

        // Removes the keys; SYSTEM\CurrentControlSet\Enum stays (and is made if missing), as on every Windows.
        private static void Unregister()
        {
            Registry.LocalMachine.CreateSubKey(EnumKey + @"\USB").Close();
            Registry.LocalMachine.DeleteSubKeyTree(EnumKey + @"\USB\VID_230E&PID_0304", false);
            Registry.LocalMachine.DeleteSubKeyTree(UsbserKey, false);
        }
    }
}
