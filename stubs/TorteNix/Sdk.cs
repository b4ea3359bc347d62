// Stand-in for the vendor's TorteNix base station SDK, not the SDK itself: the classes that ToolKit's
// MySDK, FrmMain and FrmKeypadTest use, with only the members they call or subscribe, working on the
// simulated device of Device.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorteNix
{
    /// <summary>基座连接</summary>
    public class BaseConnection
    {
        public static BaseConnection Current;
        /// <summary>BaseID, BaseState: 1 online, -1 not found, -3 closed</summary>
        public event Action<int, int> BaseOnLine;
        /// <summary>BaseTag, BaseCmd, State (1 done)</summary>
        public event Action<string, int, int> BaseCmdStatus;
        public string BaseIP { get; set; }
        public string BaseUsedByApp { get; set; }
        public bool WatchData { get; set; }
        public bool IsWriteErrorLog { get; set; }
        public bool WriteDebugLog { get; set; }

        public BaseConnection()
        {
            BaseIP = ""; BaseUsedByApp = "";
            Current = this;
        }

        /// <summary>mode 1 USB, 2 TCP; ids "0" (the one base there is), "1,2" or "1-32"</summary>
        public void Open(int mode, string ids)
        {
            if (Device.Online.Count > 0) Close();   // a new connection closes the one before
            foreach (SimBase b in Device.Bases.Values) b.Online = false;
            List<int> lst = new List<int>();
            foreach (string item in ids.Split(','))
            {
                string[] r = item.Split('-');
                int k1, k2;
                if (!int.TryParse(r[0], out k1) || !int.TryParse(r[r.Length - 1], out k2)) continue;
                for (int i = k1; i <= k2; i++) lst.Add(i == 0 && Device.Bases.Count > 0 ? Device.Bases.Keys.Min() : i);
            }
            foreach (int id in lst)
            {
                SimBase b;
                int state = Device.Bases.TryGetValue(id, out b) ? 1 : -1;
                if (b != null) b.Online = true;
                Device.Post(() => { if (BaseOnLine != null) BaseOnLine(id, state); });
            }
        }

        public void Close()
        {
            foreach (SimBase b in Device.Bases.Values) b.Online = false;
            Device.Active = null;
            Device.Post(() => { if (BaseOnLine != null) BaseOnLine(0, -3); });
        }

        internal static void CmdStatus(int baseID, int cmd, int state)
        {
            BaseConnection c = Current;
            Device.Post(() => { if (c != null && c.BaseCmdStatus != null) c.BaseCmdStatus(baseID.ToString(), cmd, state); });
        }
    }

    /// <summary>基座管理: every Set changes what later Gets report and is answered like a Get.</summary>
    public class BaseManage : KeyPress
    {
        public event Action<int, int, int, int, string> MatchStatus;
        public event Action<int, int, string, string, string> MatchStatusEx;
        public event Action<string, int, string, string, string> MatchStatusPwd;
        /// <summary>BaseTag, BaseID, BaseChannel, KeyIDMin, KeyIDMax, RFPower</summary>
        public event Action<string, int, int, int, int, int> ConfigStatus;
        /// <summary>BaseTag, KeyReportMode, KeyOffTime, BackLightMode, BuzzerMode, CommitMode</summary>
        public event Action<string, int, int, int, int, int> BasicFeatureStatus;
        /// <summary>BaseTag, HModel, HVer, SVer, HSerial</summary>
        public event Action<string, int, string, string, string> ModelInfoStatus;
        /// <summary>BaseTag, MatchCode</summary>
        public event Action<string, string> BaseMatchCodeStatus;
        /// <summary>BaseTag, MatchMode, BaseName, TcpIPAddress, TcpSubnetMask, TcpGatewayAddress, TcpMACAddress</summary>
        public event Action<string, int, string, string, string, string, string> AddConfigStatus;
        /// <summary>BaseTag, RouterName, RouterPwd</summary>
        public event Action<string, string, string> WiFiStatus;
        /// <summary>BaseTag, EnabledRelay, EnabledKeypadApplyRelay, ChannelNumber, Channel1-4</summary>
        public event Action<string, bool, bool, int, int, int, int, int> MultichannelStatus;
        /// <summary>BaseTag, BaseChannel: another online base uses the base's channel</summary>
        public event Action<string, int> BaseChannelSame;
        /// <summary>BaseTag, Homework</summary>
        public event Action<string, int> EnabledHomeworkStatus;
        public int MatchMode { get; set; }
        public int MatchBeginKeyID { get; set; }

        void Answer(int baseID, Action<string, SimBase> raise)
        {
            SimBase b = Device.Find(baseID);
            if (b != null) Device.Post(() => raise(baseID.ToString(), b));
        }
        void Set(int baseID, int cmd, Action<SimBase> change, Action<int> get)
        {
            SimBase b = Device.Find(baseID);
            BaseConnection.CmdStatus(baseID, cmd, b != null ? 1 : -1);
            if (b == null) return;
            get(baseID);    // answered under the ID it was asked by, with the values it is set to
            change(b);
        }

        public void GetConfig(int baseID)
        {
            Answer(baseID, (t, b) =>
            {
                if (ConfigStatus != null) ConfigStatus(t, b.ID, b.Channel, b.KeyIDMin, b.KeyIDMax, b.RFPower);
                if (BaseChannelSame != null && Device.Online.Any(o => o != b && o.Channel == b.Channel)) BaseChannelSame(t, b.Channel);
            });
        }
        public void GetBasicFeature(int baseID) { Answer(baseID, (t, b) => { if (BasicFeatureStatus != null) BasicFeatureStatus(t, b.KeyReportMode, b.KeyOffTime, b.BackLightMode, b.BuzzerMode, b.CommitMode); }); }
        public void GetModelInfo(int baseID) { Answer(baseID, (t, b) => { if (ModelInfoStatus != null) ModelInfoStatus(t, b.Model, b.HVer, b.SVer, b.HSerial); }); }
        public void GetBaseMatchCode(int baseID) { Answer(baseID, (t, b) => { if (BaseMatchCodeStatus != null) BaseMatchCodeStatus(t, b.MatchCode); }); }
        public void GetAddConfig(int baseID)
        {
            Answer(baseID, (t, b) =>
            {
                if (AddConfigStatus != null) AddConfigStatus(t, b.MatchMode, b.BaseName, b.TcpIPAddress, b.TcpSubnetMask, b.TcpGatewayAddress, b.TcpMACAddress);
                if (WiFiStatus != null) WiFiStatus(t, b.RouterName, b.RouterPwd);
                if (MultichannelStatus != null) MultichannelStatus(t, b.EnabledRelay, b.EnabledKeypadApplyRelay, b.ChannelNumber, b.Channel1, b.Channel2, b.Channel3, b.Channel4);
            });
        }
        public void GetEnabledHomework(int baseID) { Answer(baseID, (t, b) => { if (EnabledHomeworkStatus != null) EnabledHomeworkStatus(t, b.Homework); }); }

        public void SetConfig(int baseID, int newBaseID, int channel, int keyIDMin, int keyIDMax, int rfPower)
        {
            Set(baseID, 1, b =>
            {
                Device.Bases.Remove(b.ID);
                b.ID = newBaseID; b.Channel = channel; b.KeyIDMin = keyIDMin; b.KeyIDMax = keyIDMax; b.RFPower = rfPower;
                Device.Bases[b.ID] = b;
            }, GetConfig);
        }
        public void SetBasicFeature(int baseID, int keyReportMode, int keyOffTime, int backLightMode, int buzzerMode, int commitMode)
        {
            Set(baseID, 2, b => { b.KeyReportMode = keyReportMode; b.KeyOffTime = keyOffTime; b.BackLightMode = backLightMode; b.BuzzerMode = buzzerMode; b.CommitMode = commitMode; }, GetBasicFeature);
        }
        public void SetAddConfig(int baseID, int matchMode, string baseName) { Set(baseID, 3, b => { b.MatchMode = matchMode; b.BaseName = baseName; }, GetAddConfig); }
        public void SetBaseMatchCode(int baseID, string matchCode) { Set(baseID, 4, b => b.MatchCode = matchCode, GetBaseMatchCode); }
        public void SetIPAddress(int baseID, string ip) { Set(baseID, 5, b => b.TcpIPAddress = ip, GetAddConfig); }
        public void SetSubnetMask(int baseID, string mask) { Set(baseID, 6, b => b.TcpSubnetMask = mask, GetAddConfig); }
        public void SetGatewayAddress(int baseID, string gateway) { Set(baseID, 7, b => b.TcpGatewayAddress = gateway, GetAddConfig); }
        public void SetWiFi(int baseID, string routerName, string routerPwd) { Set(baseID, 13, b => { b.RouterName = routerName; b.RouterPwd = routerPwd; }, GetAddConfig); }
        public void SetEnabledHomework(int baseID, int homework) { Set(baseID, 8, b => b.Homework = homework, GetEnabledHomework); }
        public void SetMultichannel(int baseID, bool enabledRelay, bool enabledKeypadApplyRelay, int channelNumber, int channel1, int channel2, int channel3, int channel4)
        {
            Set(baseID, 9, b =>
            {
                b.EnabledRelay = enabledRelay; b.EnabledKeypadApplyRelay = enabledKeypadApplyRelay; b.ChannelNumber = channelNumber;
                b.Channel1 = channel1; b.Channel2 = channel2; b.Channel3 = channel3; b.Channel4 = channel4;
            }, GetAddConfig);
        }

        /// <summary>配对: keypads that press a key while it runs are paired</summary>
        public void StartMatch(int baseID)
        {
            Device.Active = this;
            BaseConnection.CmdStatus(baseID, 10, Device.Find(baseID) != null ? 1 : -1);
        }
        public void StopMatch()
        {
            if (Device.Active == this) Device.Active = null;
        }
        public override void Press(SimBase b, SimKeypad k, string key)
        {
            if (MatchMode == 1) { if (MatchStatusPwd != null) MatchStatusPwd(k.SN, k.HModel, k.HVer, k.SVer, b.MatchCode); }
            else if (MatchStatusEx != null) MatchStatusEx(k.ID, k.HModel, k.HVer, k.SVer, k.SN);
        }
    }

    /// <summary>遥控器管理: ID writing and info reading answer the keypad that presses OK while they are re-sent.</summary>
    public class KeypadManage : KeyPress
    {
        /// <summary>BaseTag, KeyID, OffTime: the ID written, or the config read</summary>
        public event Action<string, int, int> ConfigStatus;
        /// <summary>BaseTag, KeyID, HModel, HVer, SVer, HSerial</summary>
        public event Action<string, int, int, string, string, string> ModelInfoStatus;
        int WriteID = -1, WriteOffTime;
        DateTime Until;

        void Arm(int writeID, int offTime)
        {
            Device.Active = this;
            WriteID = writeID; WriteOffTime = offTime;
            Until = DateTime.Now.AddSeconds(1);
        }
        public void SetConfig(int keyID, int offTime) { Arm(keyID, offTime); }
        public void GetModelInfo() { Arm(-1, 0); }
        public void GetConfig() { Arm(-1, 0); }

        /// <summary>关机: keyID 0 turns every keypad off</summary>
        public void RemoteOff(int keyID)
        {
            foreach (SimKeypad k in Device.Keypads.Values) if (keyID == 0 || k.ID == keyID) k.IsOff = true;
            SimBase b = Device.Online.FirstOrDefault();
            BaseConnection.CmdStatus(b != null ? b.ID : 0, 12, b != null ? 1 : -1);
        }

        public override void Press(SimBase b, SimKeypad k, string key)
        {
            if (key != "OK" || DateTime.Now > Until) return;
            string tag = b.ID.ToString();
            if (WriteID >= 0)
            {
                k.ID = WriteID; k.OffTime = WriteOffTime;
                Until = DateTime.MinValue;
            }
            else if (ModelInfoStatus != null) ModelInfoStatus(tag, k.ID, k.HModel, k.HVer, k.SVer, k.SN);
            if (ConfigStatus != null) ConfigStatus(tag, k.ID, k.OffTime);
        }
    }

    /// <summary>硬件测试: each keypad that presses a key while it runs reports its voltage.</summary>
    public class HardwareTest : KeyPress
    {
        /// <summary>BaseTag, KeyID, KeySN, KeypadType, BatteryVoltage</summary>
        public event Action<string, int, string, string, double> KeyStatus;
        public void Start() { Device.Active = this; }
        public void Stop() { if (Device.Active == this) Device.Active = null; }
        public override void Press(SimBase b, SimKeypad k, string key)
        {
            if (KeyStatus != null) KeyStatus(b.ID.ToString(), k.ID, k.SN, k.KeypadType, k.Voltage);
        }
    }

    /// <summary>A vote: while it runs, each press is raised by keypad ID, or by serial when the base's match mode is an SN one (4-6).</summary>
    public abstract class VoteBase : KeyPress
    {
        public int StartMode { get; set; }
        public int ModifyMode { get; set; }
        public int SecrecyMode { get; set; }
        DateTime Started;
        public void Start() { Started = DateTime.Now; Device.Active = this; }
        public void Stop() { if (Device.Active == this) Device.Active = null; }
        public override void Press(SimBase b, SimKeypad k, string key)
        {
            Raise(b.ID.ToString(), k, key, Math.Round((DateTime.Now - Started).TotalSeconds, 3), b.MatchMode > 3);
        }
        protected abstract void Raise(string tag, SimKeypad k, string key, double time, bool bySN);
    }

    /// <summary>The votes whose presses carry a value and a time.</summary>
    public abstract class TimedVote : VoteBase
    {
        public event Action<string, string, string, double> KeyStatusSN;
        public event Action<string, int, string, double> KeyStatus;
        protected override void Raise(string tag, SimKeypad k, string key, double time, bool bySN)
        {
            if (bySN) { if (KeyStatusSN != null) KeyStatusSN(tag, k.SN, key, time); }
            else if (KeyStatus != null) KeyStatus(tag, k.ID, key, time);
        }
    }

    public class SignIn : VoteBase
    {
        public event Action<string, string, int, string, double> KeyStatusSN;
        public event Action<string, int, int, string> KeyStatus;
        public event Action<string, string, string, double, double> KeyStatusUID;
        public event Action<string, int, string, double, double, int, string> KeyStatusUID2;
        public event Action<string, int, string, double> KeyPressStatus;
        public int Mode { get; set; }
        /// <summary>Stops a sign-in that runs on its own.</summary>
        public void StopBackgroundSignIn() { Stop(); }
        protected override void Raise(string tag, SimKeypad k, string key, double time, bool bySN)
        {
            if (bySN) { if (KeyStatusSN != null) KeyStatusSN(tag, k.SN, 0, key, time); }
            else if (KeyStatus != null) KeyStatus(tag, k.ID, 0, key);
        }
    }

    public class Vote : VoteBase
    {
        public event Action<string, string, string, double> KeyStatusSN;
        public event Action<string, int, string> KeyStatus;
        public int Mode { get; set; }
        protected override void Raise(string tag, SimKeypad k, string key, double time, bool bySN)
        {
            if (bySN) { if (KeyStatusSN != null) KeyStatusSN(tag, k.SN, key, time); }
            else if (KeyStatus != null) KeyStatus(tag, k.ID, key);
        }
    }

    public class Election : VoteBase
    {
        public event Action<string, string, int, string> KeyStatusSN;
        public event Action<string, int, int, string> KeyStatus;
        public int UIMode { get; set; }
        public int NumberOptions { get; set; }
        public int Selects { get; set; }
        protected override void Raise(string tag, SimKeypad k, string key, double time, bool bySN)
        {
            if (bySN) { if (KeyStatusSN != null) KeyStatusSN(tag, k.SN, 1, key); }
            else if (KeyStatus != null) KeyStatus(tag, k.ID, 1, key);
        }
    }

    public class Choices : TimedVote
    {
        public int Options { get; set; }
        public int OptionalN { get; set; }
        public int OptionsMode { get; set; }
        public int LessEnabled { get; set; }
    }

    public class TrueFalse : TimedVote
    {
        public int Mode { get; set; }
    }

    public class Sequence : TimedVote
    {
        public int OptionalCount { get; set; }
        public int OptionalN { get; set; }
        public int OptionsMode { get; set; }
        public int LessEnabled { get; set; }
    }

    public class Number : TimedVote
    {
        public int Mode { get; set; }
    }

    public class Cloze : TimedVote
    {
        public int ClozeType { get; set; }
        public int MaxLength { get; set; }
        public int PromptMode { get; set; }
        public string CorrectAnswer { get; set; }
    }

    public class RushAnswer : TimedVote
    {
    }

    /// <summary>无线举手: while enabled, a press of the "Request" key is raised, whatever else runs.</summary>
    public class Request
    {
        public static Request Current;
        public event Action<string, string, int, string> ChairControlSN;
        public event Action<string, int, int, string> ChairControl;
        public bool Enabled { get; set; }
        public Request() { Current = this; }
        internal void Press(SimBase b, SimKeypad k)
        {
            if (b.MatchMode > 3) { if (ChairControlSN != null) ChairControlSN(b.ID.ToString(), k.SN, 1, "Request"); }
            else if (ChairControl != null) ChairControl(b.ID.ToString(), k.ID, 1, "Request");
        }
    }
}
