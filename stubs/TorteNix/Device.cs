// Stand-in for the vendor's TorteNix base station SDK, not the SDK itself: a plain simulated device.
// Bases come from TORTENIX_BASES ("ID:Model,...", Model the hex model code, e.g. "1:B1,2:B9"; unset: "1:B1")
// and keep what they are set to for the run. Keypad presses are the lines appended to the file named by
// TORTENIX_KEYPADS ("KeyID,KeySN,Key[,Voltage]"); Device.Press takes one such line. Answers are raised
// as events on the UI thread by a WinForms timer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TorteNix
{
    /// <summary>One simulated base station and its settings.</summary>
    public class SimBase
    {
        public int ID, Model, Channel, KeyIDMin = 1, KeyIDMax = 4000, RFPower = 1;
        public int KeyReportMode, KeyOffTime, BackLightMode, BuzzerMode, CommitMode = 1, Homework;
        public int MatchMode = 1, ChannelNumber = 1, Channel1, Channel2, Channel3, Channel4;
        public bool EnabledRelay, EnabledKeypadApplyRelay;
        public string HSerial, HVer = "1.0", SVer = "1.0", MatchCode, BaseName = "", RouterName = "", RouterPwd = "";
        public string TcpIPAddress, TcpSubnetMask = "255.255.255.0", TcpGatewayAddress, TcpMACAddress;
        public bool Online;

        public SimBase(int id, int model)
        {
            ID = id; Model = model; Channel = Channel1 = id;
            HSerial = model.ToString("X2") + (11100000 + id).ToString("D8");
            MatchCode = HSerial.Substring(HSerial.Length - 8);
            TcpIPAddress = "127.0.0." + (10 + id); TcpGatewayAddress = "127.0.0.1";
            TcpMACAddress = "1E-30-6E-00-00-" + id.ToString("X2");
        }
    }

    /// <summary>One simulated keypad, known by its serial.</summary>
    public class SimKeypad
    {
        public int ID, OffTime, HModel = 0x52;
        public string SN, HVer = "2.0", SVer = "2.1", KeypadType = "M52Plus";
        public double Voltage = 3;
        public bool IsOff;
    }

    public static class Device
    {
        public static Dictionary<int, SimBase> Bases = ParseBases(Environment.GetEnvironmentVariable("TORTENIX_BASES"));
        public static Dictionary<string, SimKeypad> Keypads = new Dictionary<string, SimKeypad>();
        /// <summary>What the bases are doing: a running vote, KeypadManage (ID writing/info reading), BaseManage (pairing), HardwareTest.</summary>
        public static object Active;
        static readonly Queue<Action> Answers = new Queue<Action>();
        static System.Windows.Forms.Timer Tmr;
        static long FilePos = -1;

        public static Dictionary<int, SimBase> ParseBases(string list)
        {
            Dictionary<int, SimBase> dic = new Dictionary<int, SimBase>();
            foreach (string item in (string.IsNullOrEmpty(list) ? "1:B1" : list).Split(','))
            {
                string[] p = item.Split(':');
                dic[int.Parse(p[0])] = new SimBase(int.Parse(p[0]), p.Length > 1 ? int.Parse(p[1], NumberStyles.HexNumber) : 0xB1);
            }
            return dic;
        }

        public static List<SimBase> Online { get { return Bases.Values.Where(b => b.Online).OrderBy(b => b.ID).ToList(); } }

        public static SimBase Find(int id)
        {
            SimBase b;
            return Bases.TryGetValue(id, out b) && b.Online ? b : null;
        }

        /// <summary>Queues an answer; it is raised on the UI thread.</summary>
        public static void Post(Action answer)
        {
            if (Tmr == null)
            {
                Tmr = new System.Windows.Forms.Timer { Interval = 20 };
                Tmr.Tick += (s, e) => Tick();
                Tmr.Start();
            }
            Answers.Enqueue(answer);
        }

        static void Tick()
        {
            ReadKeypadFile();
            while (Answers.Count > 0) Answers.Dequeue()();
        }

        static void ReadKeypadFile()
        {
            string file = Environment.GetEnvironmentVariable("TORTENIX_KEYPADS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (FilePos < 0 || FilePos > fs.Length) FilePos = fs.Length;
                fs.Position = FilePos;
                string text = new StreamReader(fs).ReadToEnd();
                int end = text.LastIndexOf('\n') + 1;
                FilePos += System.Text.Encoding.UTF8.GetByteCount(text.Substring(0, end));
                foreach (string line in text.Substring(0, end).Split('\n')) if (line.Trim().Length > 0) Press(line.Trim());
            }
        }

        /// <summary>One keypad press "KeyID,KeySN,Key[,Voltage]": what it does depends on what the base is doing.</summary>
        public static void Press(string line)
        {
            string[] p = line.Split(',');
            SimKeypad k;
            if (!Keypads.TryGetValue(p[1], out k)) Keypads[p[1]] = k = new SimKeypad { ID = int.Parse(p[0]), SN = p[1] };
            if (p.Length > 3) k.Voltage = double.Parse(p[3], CultureInfo.InvariantCulture);
            SimBase b = Online.FirstOrDefault();
            if (b == null) return;
            if (k.IsOff)
            {
                k.IsOff = false;   // the press powers it on
                return;
            }
            string key = p[2];
            if (key == "Request" && Request.Current != null && Request.Current.Enabled) Request.Current.Press(b, k);
            else if (Active is KeyPress) ((KeyPress)Active).Press(b, k, key);
        }
    }

    /// <summary>What reacts to keypad presses while it is active.</summary>
    public abstract class KeyPress
    {
        public abstract void Press(SimBase b, SimKeypad k, string key);
    }
}
