// Stand-in for a Quad MF isoPod (EPU452): its state and the text commands MF Configurator sends it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IsoPodStandIn
{
    // A function a channel can have: its names, unit, ranges and a reading that moves over time.
    internal class Function
    {
        public string Short, Long, Unit, RawUnit;
        public string[] Ranges = new string[0];
        public int AutoDp;
        public double Base, Swing, RawScale = 1, RawOffset;

        public static readonly Function[] All =
        {
            new Function { Short = "Off", Long = "Off" },
            new Function { Short = "Volt", Long = "Voltmeter", Unit = "mV", RawUnit = "mV", Ranges = new[] { "2000", "200" }, AutoDp = 1, Base = 150, Swing = 20 },
            new Function { Short = "pH&ISE", Long = "pH&ISE", Unit = "pH", RawUnit = "mV", Ranges = new[] { "14" }, AutoDp = 2, Base = 7, Swing = 0.2, RawScale = -59.16, RawOffset = 414.12 },
            new Function { Short = "Cond", Long = "Conductivity", Unit = "\u00b5S/cm", RawUnit = "\u00b5S/cm", Ranges = new[] { "20000", "2000", "200" }, AutoDp = 0, Base = 1413, Swing = 10 },
            new Function { Short = "RTD", Long = "RTD", Unit = "\u00b0C", RawUnit = "ohm", Ranges = new[] { "200", "850" }, AutoDp = 2, Base = 25, Swing = 0.5, RawScale = 0.385, RawOffset = 100 },
            new Function { Short = "Therm", Long = "Thermistor", Unit = "\u00b0C", RawUnit = "ohm", Ranges = new[] { "125", "75" }, AutoDp = 2, Base = 25, Swing = 0.5, RawScale = -440, RawOffset = 21000 },
            new Function { Short = "dO2", Long = "dO2", Unit = "%", RawUnit = "nA", Ranges = new[] { "200", "100" }, AutoDp = 1, Base = 95, Swing = 1, RawScale = 0.5 },
            new Function { Short = "Bio", Long = "Biosensor", Unit = "nA", RawUnit = "nA", Ranges = new[] { "2000", "200", "20" }, AutoDp = 2, Base = 50, Swing = 2 },
        };

        public static Function Find(string name)
        {
            return All.FirstOrDefault(f => string.Equals(f.Short, name, StringComparison.OrdinalIgnoreCase)
                                           || string.Equals(f.Long, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class Channel
    {
        public Function Func;
        public string Range;
        public string Dp = "auto";

        public void SetFunction(Function f)
        {
            Func = f;
            Range = f.Ranges.FirstOrDefault();
        }
    }

    internal class Device
    {
        public const string Serial = "EPU452-0001";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly DateTime Start = DateTime.Now;
        private string Name;
        private double Averaging;
        private readonly Channel[] Channels = new Channel[4];
        private List<string> ConfigIn;

        public Device()
        {
            FactoryReset();
        }

        private void FactoryReset()
        {
            Name = "IsoPod";
            Averaging = 1.0;
            string[] funcs = { "Volt", "pH&ISE", "Therm", "Off" };
            for (int i = 0; i < 4; i++)
            {
                Channels[i] = new Channel();
                Channels[i].SetFunction(Function.Find(funcs[i]));
            }
        }

        // Answers one command line with the lines to send back (none for some commands).
        public List<string> Command(string line)
        {
            var reply = new List<string>();
            if (ConfigIn != null)
            {
                if (line.Trim() != "END")
                {
                    ConfigIn.Add(line);
                    return reply;
                }
                foreach (string s in ConfigIn)
                    reply.AddRange(Run(s).Where(r => r.StartsWith("ERROR ")));
                ConfigIn = null;
                reply.Add("EPU452 Low-level configuration done");
                return reply;
            }
            return Run(line);
        }

        private List<string> Run(string line)
        {
            var reply = new List<string>();
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                return reply;
            string cmd = string.Join(" ", w.Take(2)).ToLowerInvariant();
            string first = w[0].ToLowerInvariant();

            if (line.Trim() == "START CONFIG")
                ConfigIn = new List<string>();
            else if (cmd == "version")
                reply.Add("Version EPU452 14 B");
            else if (cmd == "blink" || first == "_reconfigure" && w.Length == 2)
            {
                // no answer
            }
            else if (cmd == "r")
                reply.Add("EPU452 Readings " + string.Join(" ", Channels.Select((c, i) => Reading(c, i, false))));
            else if (cmd == "adc")
                reply.Add("EPU452 ADC " + string.Join(" ", Channels.Select((c, i) => Reading(c, i, true))));
            else if (cmd == "get name" && w.Length == 2)
                reply.Add("EPU452 Name " + (Name == "" ? "not set" : Name));
            else if (cmd == "set name")
            {
                string name = line.Substring(line.IndexOf(w[1], StringComparison.Ordinal) + w[1].Length).Trim();
                if (name.Length > 32)
                    reply.Add("ERROR Name too long");
                else
                {
                    Name = name;
                    reply.Add("EPU452 Name " + (Name == "" ? "not set" : Name));
                }
            }
            else if (cmd == "get serial" && w.Length == 2)
                reply.Add("EPU452 Serial " + Serial);
            else if (cmd == "get averaging" && w.Length == 2)
                reply.Add(AveragingLine());
            else if (cmd == "set averaging" && w.Length == 3)
            {
                double d;
                if (double.TryParse(w[2].Replace(',', '.'), NumberStyles.Float, Inv, out d) && d >= 0.1 && d <= 1.0)
                {
                    Averaging = Math.Round(d, 1);
                    reply.Add(AveragingLine());
                }
                else
                    reply.Add("ERROR Bad averaging " + w[2]);
            }
            else if (cmd == "get channel" && w.Length == 4 || cmd == "set channel" && w.Length == 5)
                reply.AddRange(ChannelCommand(w));
            else if (cmd == "get config" && w.Length == 2)
                reply.AddRange(Config());
            else if (cmd == "factoryreset")
            {
                FactoryReset();
                reply.Add("EPU452 FactoryReset Done");
            }
            else if (first == "_updateslave" && w.Length == 2 && ChannelNumber(w[1]) > 0)
            {
                for (int p = 25; p <= 100; p += 25)
                    reply.Add("Update " + p + "% done");
                reply.Add("EPU452 Channel " + w[1] + " update done");
            }
            else
                reply.Add("ERROR Unknown command " + line.Trim());
            return reply;
        }

        private static int ChannelNumber(string s)
        {
            int n;
            return int.TryParse(s, NumberStyles.None, Inv, out n) && n >= 1 && n <= 4 ? n : 0;
        }

        private string AveragingLine()
        {
            return "EPU452 Averaging " + Averaging.ToString("0.0", Inv) + " s";
        }

        // get/set channel N function|range|dp|offset
        private IEnumerable<string> ChannelCommand(string[] w)
        {
            int n = ChannelNumber(w[2]);
            if (n == 0)
                return new[] { "ERROR Bad channel " + w[2] };
            Channel c = Channels[n - 1];
            string what = w[3].ToLowerInvariant();
            string value = w.Length > 4 ? w[4] : null;
            string head = "Channel " + n + " ";

            if (what == "function")
            {
                if (value != null)
                {
                    Function f = Function.Find(value);
                    if (f == null)
                        return new[] { "ERROR Bad function " + value };
                    c.SetFunction(f);
                }
                return new[] { head + "configured as " + c.Func.Short };
            }
            if (what == "range")
            {
                if (c.Range == null)
                    return new[] { "ERROR No range for " + c.Func.Long };
                if (value != null)
                {
                    if (!c.Func.Ranges.Contains(value))
                        return new[] { "ERROR Bad range " + value };
                    c.Range = value;
                }
                return new[] { head + "range " + c.Range };
            }
            if (what == "dp")
            {
                if (value != null)
                {
                    value = value.ToLowerInvariant();
                    if (value != "auto" && (value.Length != 1 || value[0] < '0' || value[0] > '6'))
                        return new[] { "ERROR Bad dp " + value };
                    c.Dp = value;
                }
                return new[] { head + "dp " + c.Dp };
            }
            if (what == "offset" && value == "off")
                return new string[0];
            return new[] { "ERROR Bad channel command " + string.Join(" ", w) };
        }

        // A value and its unit for one channel: the reading or the raw signal, moving with time.
        private string Reading(Channel c, int i, bool raw)
        {
            Function f = c.Func;
            if (f.Unit == null)
                return "Off -";
            double t = (DateTime.Now - Start).TotalSeconds;
            double v = f.Base + f.Swing * Math.Sin(2 * Math.PI * t / 20 + i);
            if (raw)
                return (v * f.RawScale + f.RawOffset).ToString("F3", Inv) + " " + f.RawUnit;
            double range = double.Parse(c.Range, Inv);
            if (Math.Abs(v) > range)
                return (v > 0 ? "+Over " : "-Over ") + f.Unit;
            int dp = c.Dp == "auto" ? f.AutoDp : c.Dp[0] - '0';
            return v.ToString("F" + dp, Inv) + " " + f.Unit;
        }

        private IEnumerable<string> Config()
        {
            yield return "START CONFIG";
            yield return "set averaging " + Averaging.ToString("0.0", Inv);
            for (int n = 1; n <= 4; n++)
            {
                Channel c = Channels[n - 1];
                yield return "set channel " + n + " function " + c.Func.Long;
                if (c.Range != null)
                    yield return "set channel " + n + " range " + c.Range;
                yield return "set channel " + n + " dp " + c.Dp;
            }
            yield return "END";
        }
    }
}
