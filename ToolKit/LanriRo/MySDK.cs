/*
 * Wraps a set of device-library objects behind one class that connects to receiver bases over USB
 * or TCP, runs one keypad activity at a time and gathers the keypad answers. Every activity's key
 * events go into RaiseKeyVote, which drops back-to-back repeats, keeps the latest press per key in
 * DicKeyData and raises OnKeyVoteEvt; callers can also poll GetKeyPress, which returns only
 * presses not yet handed out. The vote type and modes must be set before VoteStart is set true,
 * because that setter copies them to the chosen activity object and starts it. Connecting goes
 * through BaseConnect or BaseConnectIPOne. BaseConn_BaseOnLine then either tracks connected bases
 * and raises OnBaseConnect, or, in search mode, notes which bases answered and schedules a second
 * connect to only the usable ones through tmrConnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using TorteNix;

namespace LanriRo
{
    /// <summary>
    /// Owns exactly one instance of each device-library object for its whole lifetime. Their events
    /// are attached once in the constructor, so replacing one of the public fields later leaves the
    /// new object without handlers.
    /// </summary>
    public class MySDK
    {
        /// <summary>
        /// 基座插拔事件，这个地方就可以获取到基座的有无状态了
        /// </summary>
        public event BaseConnectEvt OnBaseConnect;

        /// <summary>
        /// 基座插拔重连事件
        /// </summary>
        public event ReTryConnectEvt OnReTryConnectEvt;

        /// <summary>
        /// 在准备进行重连之前的事件，这个地方就可以获取到当前的基座是否正在被其他应用打开控制的状态了
        /// </summary>
        public event BeforeReTryConnectEvt OnBeforeReTryConnectEvt;

        /// <summary>
        /// 遥控器按键数据事件
        /// </summary>
        public event KeyVoteEvt OnKeyVoteEvt;

        /// <summary>
        /// Used to open and close the link, to switch the library's debug logging, to hold the
        /// comma-separated IP list for TCP, and to report BaseUsedByApp before a reconnect.
        /// </summary>
        public TorteNix.BaseConnection BaseConn;//基座连接
        public TorteNix.BaseManage BaseMng;//基座管理
        public TorteNix.KeypadManage KeyMng;//遥控器管理

        public TorteNix.HardwareTest HardTest;//硬件测试
        public TorteNix.SignIn SignIn;//签到
        public TorteNix.Choices Choices;//选择
        public TorteNix.Vote Vote;//表决
        public TorteNix.TrueFalse TrueFalse;//判断
        public TorteNix.Sequence Sequence;//排序
        public TorteNix.Number Number;//数字
        public TorteNix.RushAnswer RushAnswer;//抢答
        public TorteNix.Cloze Cloze;//完型填空
        public TorteNix.Request Request;//无线举手
        public TorteNix.Election Election;//选举投票

        /// <summary>
        /// Builds all objects first and only then attaches handlers. tmrConnect is created here but
        /// stays disabled; BaseConn_BaseOnLine sets its interval and enables it when a base search
        /// completes.
        /// </summary>
        public MySDK()
        {
            BaseConn = new TorteNix.BaseConnection();
            BaseMng = new TorteNix.BaseManage();
            KeyMng = new TorteNix.KeypadManage();
            HardTest = new TorteNix.HardwareTest();
            SignIn = new TorteNix.SignIn();
            Choices = new TorteNix.Choices();
            Vote = new TorteNix.Vote();
            TrueFalse = new TorteNix.TrueFalse();
            Sequence = new TorteNix.Sequence();
            Number = new TorteNix.Number();
            RushAnswer = new TorteNix.RushAnswer();
            Cloze = new TorteNix.Cloze();
            Request = new TorteNix.Request();
            Election = new TorteNix.Election();

            // The only source of base state for this class; every connect, disconnect and search
            // result arrives through this one handler.
            BaseConn.BaseOnLine += BaseConn_BaseOnLine;
            // Each activity reports by serial string (the SN events) and by numeric ID. Both feed
            // the two RaiseKeyVote overloads, so the stored key is either the serial or the ID
            // written as decimal text.
            SignIn.KeyStatusSN += SignIn_KeyStatusSN;
            SignIn.KeyStatus += SignIn_KeyStatus;
            SignIn.KeyStatusUID += SignIn_KeyStatusUID;
            SignIn.KeyStatusUID2 += SignIn_KeyStatusUID2;
            SignIn.KeyPressStatus += SignIn_KeyPressStatus;
            Choices.KeyStatusSN += Choices_KeyStatusSN;
            Choices.KeyStatus += Choices_KeyStatus;
            Vote.KeyStatusSN += Vote_KeyStatusSN;
            Vote.KeyStatus += Vote_KeyStatus;
            TrueFalse.KeyStatusSN += TrueFalse_KeyStatusSN;
            TrueFalse.KeyStatus += TrueFalse_KeyStatus;
            Sequence.KeyStatusSN += Sequence_KeyStatusSN;
            Sequence.KeyStatus += Sequence_KeyStatus;
            Number.KeyStatusSN += Number_KeyStatusSN;
            Number.KeyStatus += Number_KeyStatus;
            Cloze.KeyStatusSN += Cloze_KeyStatusSN;
            Cloze.KeyStatus += Cloze_KeyStatus;
            RushAnswer.KeyStatusSN += RushAnswer_KeyStatusSN;
            RushAnswer.KeyStatus += RushAnswer_KeyStatus;
            Election.KeyStatusSN += Election_KeyStatusSN;
            Election.KeyStatus += Election_KeyStatus;
            // Hand-raise events take a separate path into DicRequest and never reach DicKeyData or
            // OnKeyVoteEvt.
            Request.ChairControlSN += Request_ChairControlSN;
            Request.ChairControl += Request_ChairControl;

            // A Windows Forms timer, so its Tick runs on the UI message loop and not inside the
            // base event that enabled it.
            tmrConnect = new System.Windows.Forms.Timer();
            tmrConnect.Tick += tmrConnect_Tick;
        }

        /// <summary>
        /// Holds pending hand-raise requests keyed by keypad, each with only its latest ReqInfo.
        /// </summary>
        Dictionary<string, string> DicRequest = new Dictionary<string, string>();//无线举手数据
        /// <summary>
        /// Drain-style read: copies every pending request into a new dictionary and then empties
        /// DicRequest, so each request is returned once. With nothing pending it returns an empty
        /// dictionary, never null.
        /// </summary>
        public Dictionary<string, string> GetRequestPress()
        {
            Dictionary<string, string> Dic = new Dictionary<string, string>();
            if (DicRequest.Count > 0)
            {
                foreach (KeyValuePair<string, string> p in DicRequest) Dic.Add(p.Key, p.Value);
                DicRequest.Clear();
            }
            return Dic;
        }

        /// <summary>
        /// Upsert. A second request from the same keypad before the next GetRequestPress overwrites
        /// the first. BaseTag and ReqType are not kept.
        /// </summary>
        private void Request_ChairControlSN(string BaseTag, string KeySN, int ReqType, string ReqInfo)
        {
            if (DicRequest.ContainsKey(KeySN)) DicRequest[KeySN] = ReqInfo;
            else DicRequest.Add(KeySN, ReqInfo);
        }
        private void Request_ChairControl(string BaseTag, int KeyID, int ReqType, string ReqInfo)
        {
            // The numeric ID becomes a string, so ID 5 and serial "5" end up in the same entry.
            Request_ChairControlSN(BaseTag, KeyID.ToString(), ReqType, ReqInfo);
        }

        /// <summary>
        /// Latest accepted press per key, along with a flag that marks whether GetKeyPress has
        /// already returned it.
        /// </summary>
        Dictionary<string, KeyDataC> DicKeyData = new Dictionary<string, KeyDataC>();//按键数据
        /// <summary>
        /// Counts accepted presses since the last VoteStart = true. It is only reset there and only
        /// shown in the GetKeyPress log line.
        /// </summary>
        int GetVoteCount = 0;//投票计数
        /// <summary>
        /// Returns copies of the entries whose State is 1 and sets those entries to 0. The entries
        /// stay in DicKeyData, so a later press from the same keypad replaces its entry with State
        /// 1 and it is returned again.
        /// </summary>
        public Dictionary<string, KeyData> GetKeyPress()
        {
            // Writes to a WinForms list on the main form, so this method needs Program.FmMain to
            // exist and must be called from the UI thread.
            ToolKit.Program.FmMain.lstOprate.Items.Insert(0, DateTime.Now.ToString("HH:mm:ss.fff") + " GetKeyPress  DicKeyData=" + DicKeyData.Count + "  GetVoteCount=" + GetVoteCount);
            Dictionary<string, KeyData> Dic = new Dictionary<string, KeyData>();
            foreach (KeyValuePair<string, KeyDataC> p in DicKeyData)
            {
                if (p.Value.State == 1)
                {
                    Dic.Add(p.Key, new KeyData
                    {
                        KeyID = p.Value.Data.KeyID,
                        KeyNum = p.Value.Data.KeyNum,
                        KeyValue = p.Value.Data.KeyValue,
                        Speed = p.Value.Data.Speed
                    });
                    // Marking the entry as handled, rather than removing it, lets GetKeyPress skip
                    // it next time until the keypad sends a new press.
                    p.Value.State = 0;
                }
            }
            return Dic;
        }

        /// <summary>
        /// History of every accepted press signature since the last VoteStart = true. It is cleared
        /// only there.
        /// </summary>
        List<string> LstKeyVoteHave = new List<string>();
        /// <summary>
        /// Flags a signature as a repeat only when it equals the last accepted one. Sequence A, A:
        /// the second A is a repeat. Sequence A, B, A: the third A is not the last entry, so it is
        /// appended and accepted again. Non-repeats are appended here as a side effect.
        /// </summary>
        private bool JudgeSameKeyValue(string sKey)
        {
            bool BeSame = false;
            if (LstKeyVoteHave.Contains(sKey) && LstKeyVoteHave[LstKeyVoteHave.Count - 1] == sKey) BeSame = true;
            else LstKeyVoteHave.Add(sKey);
            return BeSame;
        }
        private void RaiseKeyVote(int KeyID, string KeyValue, double KeyTime)
        {
            // The signature joins key, value and time. Example: 5, "A", 1.25 gives "5,A,1.25".
            // Events that carry no time pass 0, so the same answer from the same keypad is dropped
            // only while it is the latest accepted press.
            string sKey = KeyID + "," + KeyValue + "," + KeyTime;
            if (JudgeSameKeyValue(sKey)) return;
            // The counter goes up only after the repeat check, so dropped repeats are not counted.
            GetVoteCount++;

            KeyData Kd = new KeyData();
            Kd.KeyID = KeyID.ToString();
            // KeyNum carries the numeric ID here. The serial overload below sets it to 0.
            Kd.KeyNum = KeyID;
            Kd.KeyValue = KeyValue;
            Kd.Speed = KeyTime;

            string DicKey = Kd.KeyID;
            // In an election each press gets a fresh GUID key and is never overwritten, so every
            // ballot a keypad sends is kept instead of only its last one.
            if (mVoteStartType == VoteType.Election) DicKey = Guid.NewGuid().ToString();
            // A new KeyDataC replaces the old entry, so an unread earlier press from the same
            // keypad is lost and only the newest one is reported.
            if (DicKeyData.ContainsKey(DicKey))
                DicKeyData[DicKey] = new KeyDataC { Data = Kd, State = 1 };
            else
                DicKeyData.Add(DicKey, new KeyDataC { Data = Kd, State = 1 });

            // Raised after the press is stored, so a handler that calls GetKeyPress already sees
            // this press.
            if (OnKeyVoteEvt != null)
            {
                OnKeyVoteEvt(Kd);
            }
        }
        /// <summary>
        /// Same flow as the ID overload, keyed by serial string, with KeyNum always 0.
        /// </summary>
        private void RaiseKeyVote(string KeySN, string KeyValue, double KeyTime)
        {
            string sKey = KeySN + "," + KeyValue + "," + KeyTime;
            if (JudgeSameKeyValue(sKey)) return;
            GetVoteCount++;

            KeyData Kd = new KeyData();
            Kd.KeyID = KeySN;
            Kd.KeyNum = 0;
            Kd.KeyValue = KeyValue;
            Kd.Speed = KeyTime;

            string DicKey = Kd.KeyID;
            if (mVoteStartType == VoteType.Election) DicKey = Guid.NewGuid().ToString();
            if (DicKeyData.ContainsKey(DicKey))
                DicKeyData[DicKey] = new KeyDataC { Data = Kd, State = 1 };
            else
                DicKeyData.Add(DicKey, new KeyDataC { Data = Kd, State = 1 });

            if (OnKeyVoteEvt != null)
            {
                OnKeyVoteEvt(Kd);
            }
        }

        /// <summary>
        /// The sign-in handlers drop BaseTag, ValueType, BatteryVoltage and RfIntensity; only key,
        /// value and time move on.
        /// </summary>
        private void SignIn_KeyStatusSN(string BaseTag, string KeySN, int ValueType, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        private void SignIn_KeyStatus(string BaseTag, int KeyID, int ValueType, string KeyValue)
        {
            // This event has no time, so 0 is passed and the repeat check compares key and value
            // alone.
            RaiseKeyVote(KeyID, KeyValue, 0);
        }

        private void SignIn_KeyStatusUID(string BaseTag, string KeySN, string KeyValue, double KeyTime, double BatteryVoltage)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        /// <summary>
        /// Although it also gets a numeric KeyID, this handler keys by KeySN, so the press is
        /// stored under the serial.
        /// </summary>
        private void SignIn_KeyStatusUID2(string BaseTag, int KeyID, string KeyValue, double KeyTime, double BatteryVoltage, int RfIntensity, string KeySN)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }

        private void SignIn_KeyPressStatus(string BaseTag, int KeyID, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeyID, KeyValue, KeyTime);
        }

        private void Choices_KeyStatusSN(string BaseTag, string KeySN, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        private void Choices_KeyStatus(string BaseTag, int KeyID, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeyID, KeyValue, KeyTime);
        }
        private void Vote_KeyStatusSN(string BaseTag, string KeySN, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        /// <summary>
        /// The ID form of the vote event has no time either, so 0 is used.
        /// </summary>
        private void Vote_KeyStatus(string BaseTag, int KeyID, string KeyValue)
        {
            RaiseKeyVote(KeyID, KeyValue, 0);
        }
        private void TrueFalse_KeyStatusSN(string BaseTag, string KeySN, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        private void TrueFalse_KeyStatus(string BaseTag, int KeyID, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeyID, KeyValue, KeyTime);
        }
        private void Sequence_KeyStatusSN(string BaseTag, string KeySN, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        private void Sequence_KeyStatus(string BaseTag, int KeyID, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeyID, KeyValue, KeyTime);
        }
        private void Number_KeyStatusSN(string BaseTag, string KeySN, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        private void Number_KeyStatus(string BaseTag, int KeyID, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeyID, KeyValue, KeyTime);
        }
        private void Cloze_KeyStatusSN(string BaseTag, string KeySN, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        private void Cloze_KeyStatus(string BaseTag, int KeyID, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeyID, KeyValue, KeyTime);
        }
        private void RushAnswer_KeyStatusSN(string BaseTag, string KeySN, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeySN, KeyValue, KeyTime);
        }
        private void RushAnswer_KeyStatus(string BaseTag, int KeyID, string KeyValue, double KeyTime)
        {
            RaiseKeyVote(KeyID, KeyValue, KeyTime);
        }

        /// <summary>
        /// CommitOK is ignored and time is 0. Election presses also skip the per-key overwrite,
        /// because RaiseKeyVote gives them GUID keys.
        /// </summary>
        private void Election_KeyStatusSN(string BaseTag, string KeySN, int CommitOK, string KeyValue)
        {
            RaiseKeyVote(KeySN, KeyValue, 0);
        }
        private void Election_KeyStatus(string BaseTag, int KeyID, int CommitOK, string KeyValue)
        {
            RaiseKeyVote(KeyID, KeyValue, 0);
        }

        /// <summary>
        /// Chooses which activity VoteStart starts and stops, and whether RaiseKeyVote keys presses
        /// by GUID.
        /// </summary>
        VoteType mVoteStartType = VoteType.None;
        /// <summary>
        /// 投票开始的类型
        /// </summary>
        public VoteType VoteStartType { get { return mVoteStartType; } set { mVoteStartType = value; } }
        /// <summary>
        /// 投票开始方式
        /// 0-立即开始 1-进入设置好 2-遥控器键入第一个数字
        /// </summary>
        public int VoteStartMode { get; set; }
        /// <summary>
        /// 投票修改模式
        /// 0-不能修改 1-可以修改  默认1
        /// </summary>
        public int VoteModifyMode { get; set; }
        /// <summary>
        /// 投票保密模式
        /// 0-实时 1-不保密（不公布）  默认0
        /// </summary>
        public int VoteSecrecyMode { get; set; }
        /// <summary>
        /// Setting the property always runs the start or stop branch, even when the value does not
        /// change. Setting true twice restarts the activity and throws away presses collected so
        /// far.
        /// </summary>
        bool mVoteStart = false;
        public bool VoteStart
        {
            get { return mVoteStart; }
            set
            {
                mVoteStart = value;
                if (value)
                {
                    // Duplicate history, stored presses and the counter are cleared before the
                    // activity starts, so no leftover from an earlier round is counted as new.
                    LstKeyVoteHave.Clear();
                    // Turns the library logging on for the round when the setting allows it, and
                    // cancels any pending delayed stop.
                    StartLog(mVoteStart);
                    DicKeyData.Clear();
                    GetVoteCount = 0;
                    // With VoteType.None, or a type not listed, nothing is started, but the stored
                    // data above is still cleared.
                    switch (mVoteStartType)
                    {
                        // Sign-in gets only StartMode; VoteModifyMode and VoteSecrecyMode are not
                        // applied to it.
                        case VoteType.SignIn://签到
                            SignIn.StartMode = VoteStartMode;
                            SignIn.Start();
                            break;
                        case VoteType.Choices://选择
                            Choices.ModifyMode = VoteModifyMode;
                            Choices.SecrecyMode = VoteSecrecyMode;
                            Choices.StartMode = VoteStartMode;
                            Choices.Start();
                            break;
                        case VoteType.Vote://表决
                            Vote.ModifyMode = VoteModifyMode;
                            Vote.SecrecyMode = VoteSecrecyMode;
                            Vote.StartMode = VoteStartMode;
                            Vote.Start();
                            break;
                        case VoteType.TrueFalse://判断
                            TrueFalse.ModifyMode = VoteModifyMode;
                            TrueFalse.SecrecyMode = VoteSecrecyMode;
                            TrueFalse.StartMode = VoteStartMode;
                            TrueFalse.Start();
                            break;
                        case VoteType.Sequence://排序
                            Sequence.ModifyMode = VoteModifyMode;
                            Sequence.SecrecyMode = VoteSecrecyMode;
                            Sequence.StartMode = VoteStartMode;
                            Sequence.Start();
                            break;
                        case VoteType.Number://数字
                            Number.ModifyMode = VoteModifyMode;
                            Number.SecrecyMode = VoteSecrecyMode;
                            Number.StartMode = VoteStartMode;
                            Number.Start();
                            break;
                        case VoteType.Cloze://完型
                            Cloze.ModifyMode = VoteModifyMode;
                            Cloze.SecrecyMode = VoteSecrecyMode;
                            Cloze.StartMode = VoteStartMode;
                            Cloze.Start();
                            break;
                        // Like sign-in, rush answer receives only StartMode.
                        case VoteType.RushAnswer://抢答
                            RushAnswer.StartMode = VoteStartMode;
                            RushAnswer.Start();
                            break;
                        case VoteType.Election://选举投票
                            Election.ModifyMode = VoteModifyMode;
                            Election.SecrecyMode = VoteSecrecyMode;
                            Election.StartMode = VoteStartMode;
                            Election.Start();
                            break;
                    }
                }
                else
                {
                    // Stop follows the current VoteStartType, so changing the type during a round
                    // and then setting false stops the new type's object and leaves the old one
                    // running. Change the type only while stopped.
                    switch (mVoteStartType)
                    {
                        case VoteType.SignIn://签到
                            SignIn.Stop();
                            break;
                        case VoteType.Choices://选择
                            Choices.Stop();
                            break;
                        case VoteType.Vote://表决
                            Vote.Stop();
                            break;
                        case VoteType.TrueFalse://判断
                            TrueFalse.Stop();
                            break;
                        case VoteType.Sequence://排序
                            Sequence.Stop();
                            break;
                        case VoteType.Number://数字
                            Number.Stop();
                            break;
                        case VoteType.Cloze://完型
                            Cloze.Stop();
                            break;
                        case VoteType.RushAnswer://抢答
                            RushAnswer.Stop();
                            break;
                        case VoteType.Election://选举投票
                            Election.Stop();
                            break;
                    }
                    // Logging is turned off on a short delay instead of at once, which keeps a
                    // little of what the library does right after Stop.
                    TimerStopLog();
                }
            }
        }

        /// <summary>
        /// Created on first use and reused afterwards.
        /// </summary>
        System.Windows.Forms.Timer TmrStopLog;
        /// <summary>
        /// Arms a one-shot delayed StartLog(false). When the setting is off, the timer is only
        /// disabled and the logging flags are left as they are.
        /// </summary>
        public void TimerStopLog()
        {
            if (TmrStopLog == null)
            {
                TmrStopLog = new System.Windows.Forms.Timer();
                TmrStopLog.Tick += TmrStopLog_Tick;
            }
            // Disabling before setting the interval restarts the countdown when this is called
            // again while armed.
            TmrStopLog.Enabled = false;
            if (ToolKit.Properties.Settings.Default.EnableSDKLog)
            {
                TmrStopLog.Interval = 200;
                TmrStopLog.Enabled = true;
            }
        }
        /// <summary>
        /// The tick does not disable the timer itself; StartLog does that on its first line, so the
        /// tick fires only once.
        /// </summary>
        private void TmrStopLog_Tick(object sender, EventArgs e)
        {
            StartLog(false);
        }
        /// <summary>
        /// Sets the three library logging flags together, and only when EnableSDKLog is true. Any
        /// exception, for example from reading settings, is swallowed.
        /// </summary>
        public void StartLog(bool isStart)
        {
            // Cancels a pending delayed stop first, so a new round's StartLog(true) is not undone
            // 200 ms later by the previous round's stop tick.
            if (TmrStopLog != null) TmrStopLog.Enabled = false;
            try
            {
                if (ToolKit.Properties.Settings.Default.EnableSDKLog)
                {
                    BaseConn.WatchData = isStart;
                    BaseConn.IsWriteErrorLog = isStart;
                    BaseConn.WriteDebugLog = isStart;
                }
            }
            catch { }
        }

        #region 对外内容
        /// <summary>
        /// Upper bound for ID searches. It builds the "1-32" range strings and is the number of
        /// replies that ends a multi-base search; changing it changes both.
        /// </summary>
        public static int MaxBaseID = 32;//最大基座数
        /// <summary>
        /// Static and filled lazily by GetBaseType, so all instances share one table.
        /// </summary>
        private static Dictionary<string, string> DicBaseType = new Dictionary<string, string>();
        string initInfo = "";
        public string InitInfo { get { return initInfo; } }
        /// <summary>
        /// Filled only while BeCheckBase is true: one entry per base ID that reported during a
        /// search, with its latest state.
        /// </summary>
        Dictionary<int, BasePar> DicBaseCheck = new Dictionary<int, BasePar>();//基座搜索
        /// <summary>
        /// Bases currently thought connected, keyed by base ID. Every connect call clears it first.
        /// </summary>
        public Dictionary<int, BasePar> DicBaseConnect = new Dictionary<int, BasePar>();//连接返回
        /// <summary>
        /// Set by the connect methods and cleared by BaseDisConnect. A completed search schedules
        /// the follow-up connect only while it is true.
        /// </summary>
        bool IsConnectCmd = false;//是否已发送了连接指令  是否断开事件发发送

        System.Windows.Forms.Timer TmrReTryConnect;
        System.Windows.Forms.Timer tmrConnect;
        /// <summary>
        /// True while a search is running, which sends base reports to the search branch instead of
        /// the normal tracking branch.
        /// </summary>
        bool BeCheckBase = false;//确认可用基座 在连接时
        /// <summary>
        /// Comma-separated IDs of the bases that reported state 1 during the last completed search;
        /// tmrConnect_Tick passes it to the next connect call.
        /// </summary>
        string BaseCheck = "";

        /// <summary>
        /// Dispatches on state: -5 leads to an optional reconnect, otherwise the report goes to the
        /// search branch or the normal tracking branch depending on BeCheckBase.
        /// </summary>
        private void BaseConn_BaseOnLine(int BaseID, int BaseState)
        {
            if (BaseState == -5)//基座服务断开时     -5/2025
            {
                // Nothing happens on -5 unless OnBeforeReTryConnectEvt has a subscriber. The
                // subscriber receives BaseUsedByApp and decides through okConnect whether a retry
                // is scheduled.
                if (OnBeforeReTryConnectEvt != null)
                {
                    bool okConnect = false;
                    OnBeforeReTryConnectEvt(BaseConn.BaseUsedByApp, out okConnect);
                    if (okConnect)//非其他应用获取
                    {
                        if (TmrReTryConnect == null)
                        {
                            TmrReTryConnect = new System.Windows.Forms.Timer();
                            TmrReTryConnect.Tick += TmrReTryConnect_Tick;
                        }
                        // The retry runs from a 10 ms UI timer instead of inside this handler, so
                        // OnReTryConnectEvt subscribers start from a fresh message-loop call.
                        TmrReTryConnect.Interval = 10;
                        TmrReTryConnect.Enabled = true;
                    }
                }
            }
            else
            {
                BasePar Bp;
                if (BeCheckBase)
                {
                    Bp = new BasePar();
                    // IDs of 0 or less get a throwaway BasePar that is never stored, so they do
                    // not count toward completing the search.
                    if (BaseID > 0)
                    {
                        if (DicBaseCheck.ContainsKey(BaseID)) Bp = DicBaseCheck[BaseID];
                        else DicBaseCheck.Add(BaseID, Bp);
                    }
                    Bp.BaseID = BaseID;
                    Bp.BaseState = BaseState;

                    // A usable base also goes into DicBaseConnect. In single-base search any other
                    // state clears DicBaseConnect, so only a base that is still usable can end the
                    // search.
                    if (BaseState == 1)
                    {
                        Bp = new BasePar();
                        if (BaseID > 0)
                        {
                            if (DicBaseConnect.ContainsKey(BaseID)) Bp = DicBaseConnect[BaseID];
                            else DicBaseConnect.Add(BaseID, Bp);
                        }
                        Bp.BaseID = BaseID;
                        Bp.BaseState = BaseState;
                    }
                    else if (!BeSearchMultiBase) DicBaseConnect.Clear();
                    // The search ends after MaxBaseID distinct IDs have reported, or, when not
                    // searching for many bases, as soon as one base is usable. Example:
                    // BaseConnectIPOne(ip) with base 3 reporting 1 ends the search at once with
                    // BaseCheck "3".
                    if (DicBaseCheck.Count >= MaxBaseID || (!BeSearchMultiBase && DicBaseConnect.Count > 0))//全检测到
                    {
                        BaseCheck = "";
                        // The list comes from DicBaseCheck in enumeration order, not sorted. Bases
                        // that reported other states are left out; if none were usable, BaseCheck
                        // stays empty.
                        foreach (KeyValuePair<int, BasePar> p in DicBaseCheck)
                        {
                            if (p.Value.BaseState == 1)//基座可用
                            {
                                if (BaseCheck.Length > 0) BaseCheck += ",";
                                BaseCheck += p.Key;
                            }
                        }
                        // A 1 ms UI timer performs the follow-up connect after this handler
                        // returns, so Open is not called again from inside the library's own
                        // event.
                        if (IsConnectCmd)
                        {
                            tmrConnect.Interval = 1;
                            tmrConnect.Enabled = true;
                        }
                    }
                }
                else
                {
                    // Normal tracking: the base's entry is updated first and then handed to
                    // OnBaseConnect, so subscribers get the stored object when the ID is positive.
                    Bp = new BasePar();
                    if (BaseID > 0)
                    {
                        if (DicBaseConnect.ContainsKey(BaseID)) Bp = DicBaseConnect[BaseID];
                        else DicBaseConnect.Add(BaseID, Bp);
                    }
                    Bp.BaseID = BaseID;
                    Bp.BaseState = BaseState;

                    if (OnBaseConnect != null) OnBaseConnect(Bp);

                    //进行连接后-非指令
                    if (BaseState == -3)//断开后-清掉 -3/0
                    {
                        // State -3 drops every base, not only the one that reported.
                        if (DicBaseConnect.Count > 0) DicBaseConnect.Clear();
                    }
                    else if (BaseState == 1)//连接成功-保存对应信息
                    {
                    }
                    else//其他如-1/-2/-4/-5/-6等-需移除
                    {
                        // Any other non-success state removes only the reporting base.
                        if (DicBaseConnect.ContainsKey(BaseID)) DicBaseConnect.Remove(BaseID);
                    }
                }
            }
        }
        /// <summary>
        /// One-shot: disabled before the event is raised, so a subscriber that triggers another -5
        /// can arm it again.
        /// </summary>
        private void TmrReTryConnect_Tick(object sender, EventArgs e)
        {
            TmrReTryConnect.Enabled = false;
            if (OnReTryConnectEvt != null) OnReTryConnectEvt();
        }

        /// <summary>
        /// 连接成功的基座ID
        /// </summary>
        /// <returns></returns>
        public string BaseConnectOkIDs()
        {
            // Joins the connected base IDs in ascending order. Example: keys 7 and 3 give "3,7".
            // Returns "" when none are connected.
            string BaseIDs = "";
            if (DicBaseConnect.Count > 0)
            {
                List<int> Lst = DicBaseConnect.Keys.OrderBy(o => o).ToList();
                List<string> LstS = new List<string>();
                foreach (int i in Lst)LstS.Add(i.ToString());
                BaseIDs = string.Join(",", LstS);
            }
            return BaseIDs;
        }

        public int ConnectMode { get { return connectMode; } }
        public string ConnectBaseID { get { return connectBaseID; } }
        public string ConnectIPAddress { get { return connectIPAddress; } }

        /// <summary>
        /// Runs the follow-up connect that BaseConn_BaseOnLine schedules at the end of a search.
        /// Nothing happens if BaseDisConnect ran in between.
        /// </summary>
        private void tmrConnect_Tick(object sender, EventArgs e)
        {
            tmrConnect.Enabled = false;
            if (IsConnectCmd)
            {
                // USB: reconnects with the found IDs, for example BaseConnect("3,7"). If BaseCheck
                // is empty, the default arguments turn this into a single automatic connect with
                // "0".
                if (connectMode == 1) BaseConnect(BaseCheck);//自动检测在线的基座
                else if (connectMode == 2)//多IP-单个连接
                {
                    // TCP: the first entry of the current IP list is used, and BaseConnectIPOne
                    // repeats it for every slot when BaseCheck is empty.
                    string[] Ips = BaseConn.BaseIP.Split(new char[] { ',' });
                    if(Ips.Length>0) BaseConnectIPOne(Ips[0], BaseCheck);
                }
            }
        }

        /// <summary>
        /// Only BaseConnect sets this to true. BaseConnectIPOne and explicit-ID connects reset it,
        /// so their searches end on the first usable base.
        /// </summary>
        bool BeSearchMultiBase = false;//是否搜索多基座
        /// <summary>
        /// Set by the connect methods and read by tmrConnect_Tick to choose which connect call to
        /// repeat.
        /// </summary>
        int connectMode = 0;//0-无连接 1USB(默认includes multi usb base)2TCP
        string connectBaseID = "";//连接的基座ID
        string connectIPAddress = "";//连接的IP
        /// <summary>
        /// 基座使用USB连接 基座必须已经开启
        /// </summary>
        /// <param name="baseID">基座ID 例如1，n 或 基座ID集合（格式示例：1,2,3,4） 默认值 "" 时检测多基座为 1-32 搜索 否则为0单基座自动</param>
        /// <param name="beMultiBase">检测多基座 为false时开启一个基座后就开始连接了</param>
        public void BaseConnect(string baseID = "", bool beMultiBase = false)
        {
            // A non-empty baseID opens those IDs directly with no search. An empty one searches
            // "1-32" when beMultiBase is true, and otherwise opens "0" with search mode off, so
            // base reports go straight to normal tracking.
            DicBaseConnect.Clear();
            string str = "";
            if (baseID.Length > 0)
            {
                BeCheckBase = false;
                BeSearchMultiBase = false;
                str = baseID;
            }
            else
            {
                DicBaseCheck.Clear();
                BeSearchMultiBase = beMultiBase;
                BeCheckBase = beMultiBase;
                if (beMultiBase) str = "1-" + MaxBaseID;
                else str = "0";
            }
            if (BaseConn != null)
            {
                // Mode 1 is the USB path, matching connectMode.
                BaseConn.Open(1, str);
            }
            // These are recorded even when BaseConn is null, so the public Connect properties
            // describe the request and not whether Open ran.
            connectMode = 1;
            connectBaseID = str;
            IsConnectCmd = true;
        }
        /// <summary>
        /// 基座使用TCP连接 基座必须已经开启 多TCP基座通过 IP集合（逗号隔开） 结合BaseConnectIPOne 连接
        /// </summary>
        /// <param name="baseID">基座ID 例如1，n 或 基座ID集合（格式示例：1,2,3,4） 0为单基座自动</param>
        /// <param name="ipAddress">IP地址 格式示例：192.168.2.2 结合BaseConnectIPOne 例如：多IP时 192.168.2.2,192.168.2.3 </param>
        public void BaseConnect(string baseID, string ipAddress)
        {
            // A direct TCP open: search mode is switched off and BeSearchMultiBase is left
            // unchanged. The IP must be set on BaseConn before Open.
            DicBaseConnect.Clear();
            BeCheckBase = false;
            if (BaseConn != null)
            {
                BaseConn.BaseIP = ipAddress;
                BaseConn.Open(2, baseID);
            }
            connectMode = 2;
            connectBaseID = baseID;
            connectIPAddress = BaseConn.BaseIP;
            IsConnectCmd = true;
        }

        /// <summary>
        /// 基座使用TCP连接 针对多IP基座 进行连接 每IP1个基座
        /// </summary>
        /// <param name="ipAddress">单个IP地址 格式示例：192.168.2.2</param>
        /// <param name="baseID">基座ID 例如1，n 或 基座ID集合（格式示例：1,2,3,4） 默认值 "" 为 1-32 搜索 另外 0为单基座自动</param>
        public void BaseConnectIPOne(string ipAddress, string baseID = "")
        {
            // With an explicit baseID, opens that ID at ipAddress. With an empty one, searches IDs
            // 1 to MaxBaseID against one IP, and the search ends on the first usable base.
            DicBaseConnect.Clear();
            BeSearchMultiBase = false;
            string str = "";
            if (BaseConn != null)
            {
                if (baseID.Length > 0)
                {
                    BeCheckBase = false;
                    BaseConn.BaseIP = ipAddress;
                    str = baseID;
                }
                else
                {
                    BeCheckBase = true;
                    DicBaseCheck.Clear();
                    str = "1-" + MaxBaseID;
                    if (ipAddress.Length > 0)
                    {
                        // The IP list gets one entry per searched ID, all copies of the first
                        // address given. Example: "A,B" becomes "A,A,…,A" with MaxBaseID entries,
                        // so only A is searched.
                        string[] Ips = ipAddress.Split(new char[] { ',' });
                        string strIP = "";
                        for (int i = 1; i <= MaxBaseID; i++)
                        {
                            if (strIP.Length > 0) strIP += ",";
                            strIP += Ips[0];
                        }
                        BaseConn.BaseIP = strIP;
                    }
                    else BaseConn.BaseIP = ipAddress;
                }
                BaseConn.Open(2, str);
            }
            connectMode = 2;
            connectBaseID = str;
            connectIPAddress = BaseConn.BaseIP;
            IsConnectCmd = true;
        }

        

        /// <summary>
        /// Stops a pending follow-up connect and clears IsConnectCmd before closing, so a search
        /// that completes afterwards does not reopen the link.
        /// </summary>
        public void BaseDisConnect()
        {
            tmrConnect.Stop();
            tmrConnect.Enabled = false;
            if (BaseConn != null)
            {
                IsConnectCmd = false;
                BaseConn.Close();
                DicBaseConnect.Clear();
            }
        }

        /// <summary>
        /// Formats the model number as uppercase hex and looks it up. Example: 255 becomes "FF",
        /// which is not in the table, so "" is returned.
        /// </summary>
        public static string GetBaseType(int HModel)
        {
            string BaseName = "";
            string sModel = HModel.ToString("X");
            // The table is filled on the first call only. Adding to it from two threads at once is
            // not guarded.
            if (DicBaseType.Count < 1)
            {
                DicBaseType.Add("B1", "EA1000");
                DicBaseType.Add("B2", "EA2000T");
                DicBaseType.Add("B3", "PVS-3000/2.4G");
                DicBaseType.Add("B4", "PVS-2010/2.4G");
                DicBaseType.Add("B5", "PVS-2010/433M");
                DicBaseType.Add("B6", "C1000");
                DicBaseType.Add("B7", "EA2100T");
                DicBaseType.Add("B8", "C2000T");
                DicBaseType.Add("B9", "EA4000T");
                DicBaseType.Add("BA", "EA4000R");
                DicBaseType.Add("BB", "C1200");
                DicBaseType.Add("BC", "EA1200");
                DicBaseType.Add("BD", "EA4100T");
                DicBaseType.Add("BE", "C4000T");
                DicBaseType.Add("BF", "EA4200W");
                DicBaseType.Add("C3", "EA5000T");
                DicBaseType.Add("C4", "EA5100T");
                DicBaseType.Add("C5", "EA3100");
            }
            if (DicBaseType.ContainsKey(sModel)) BaseName = DicBaseType[sModel];
            return BaseName;
        }
        #endregion
    }
    /// <summary>
    /// 投票设置
    /// </summary>
    public class VoteSet
    {
        /// <summary>
        /// 开始投票的类型
        /// </summary>
        public VoteType VoteStartType = VoteType.None;
        /// <summary>
        /// 投票修改模式
        /// 0-设备默认 1-不能修改 2-可以修改  默认1
        /// </summary>
        public int ModifyMode = 1;
        /// <summary>
        /// 投票保密模式
        /// 0-设备默认 1-不保密（不公布票数）2-实时（公布票数）  默认0
        /// </summary>
        public int SecrecyMode = 0;
    }

    /// <summary>
    /// 遥控器按键报警相关类型信息
    /// </summary>
    [Serializable]
    public class KeypadTypeInfo
    {
        /// <summary>
        /// 初始化数据
        /// </summary>
        public static void InitKeypadType()
        {
            List<KeypadTypeInfo> TypeInfos = null;
            try
            {
                // The file sits next to the executable. A read or parse failure is ignored and
                // leaves TypeInfos null.
                TypeInfos = MySerializer.DisSerializerFromFile<List<KeypadTypeInfo>>(Application.StartupPath + "/KeypadType.xml");
            }
            catch
            {
            }

            try
            {
                // A non-empty file replaces the whole in-memory table. If the file is missing or
                // empty, the current table is kept.
                if (TypeInfos != null && TypeInfos.Count > 0)
                {
                    // Duplicate KeypadType values in the file make ToDictionary throw; the catch
                    // below shows the message and the file is not rewritten.
                    DicKeypadType = TypeInfos.ToDictionary(k => k.KeypadType, v => v);
                }
                if (DicKeypadType == null) DicKeypadType = new Dictionary<string, KeypadTypeInfo>();
                // Defaults are added only when nothing was loaded. They set only the low value, so
                // BatteryVoltageWarning stays 0.
                if (DicKeypadType.Count < 1)
                {
                    //低警示值是红色闪烁，提示该遥控器需要更换电池了
                    //高警示值是黄色闪烁，提示该遥控器电量已经不佳，如果是做测试，建议目前更换电池了

                    AddKeypad("M52Plus", 2.4);
                    AddKeypad("M52Li", 3.3);
                    AddKeypad("M52", 2.1);
                    AddKeypad("M50", 2.4);
                    AddKeypad("M50Plus", 2.4);
                    AddKeypad("M40L", 2.4);
                    AddKeypad("V52Li", 3.3);
                    AddKeypad("S50", 2.4);
                    AddKeypad("S50Plus", 2.4);
                    AddKeypad("S50Li", 3.3);
                    AddKeypad("S52", 2.4);
                    AddKeypad("S52Plus", 2.4);
                    AddKeypad("S56", 2.4);
                    AddKeypad("S60", 2.4);
                    AddKeypad("E10", 3.3);
                    AddKeypad("M30", 2.3);
                    AddKeypad("M00", 2.3);
                }

                // The file is always rewritten with the current table, which creates it with the
                // defaults on first run.
                TypeInfos = DicKeypadType.Values.ToList();
                MySerializer.SerializerToFile(TypeInfos, Application.StartupPath + "/KeypadType.xml");
            }
            catch (Exception e1) { MessageBox.Show("" + e1); }
        }

        /// <summary>
        /// Shared static lookup keyed by keypad type name; InitKeypadType must run before other
        /// code reads it.
        /// </summary>
        [NonSerialized]
        public static Dictionary<string, KeypadTypeInfo> DicKeypadType = new Dictionary<string, KeypadTypeInfo>();

        /// <summary>
        /// The first entry for a type wins; a later call with the same name is ignored.
        /// </summary>
        private static void AddKeypad(string keypadType, double batteryVoltageLow, double batteryVoltageWarning = 0)
        {
            if (!DicKeypadType.ContainsKey(keypadType))
            {
                DicKeypadType.Add(keypadType, new KeypadTypeInfo { KeypadType = keypadType, BatteryVoltageLow = batteryVoltageLow, BatteryVoltageWarning = batteryVoltageWarning });
            }
        }

        public string KeypadType = "";
        public double BatteryVoltageLow = 0;
        public double BatteryVoltageWarning = 0;
    }
    /// <summary>
    /// Holds a base's settings and device details. MySDK sets only BaseID and BaseState; the other
    /// fields keep their defaults unless set elsewhere.
    /// </summary>
    public class BasePar
    {
        //初始信息
        public int BaseState = 0;
        public int BaseID = 0;
        public int BaseChannel = 0;
        public int KeyIDMin = 0;
        public int KeyIDMax = 0;
        public int RFPower = 0;
        public int KeyReportMode = 0;
        public int KeyOffTime = 0;
        public int BackLightMode = 0;
        public int BuzzerMode = 0;
        public int CommitMode = 0;
        public int Homework = 0;
        public string HSerial = "";
        public int HModel = 0;
        public string HVer = "";
        public string SVer = "";
        public string BaseType = "";
        //设备信息
        public string TcpIPAddress = "";
        public string TcpSubnetMask = "";
        public string TcpGatewayAddress = "";
        public string TcpMACAddress = "";
        public string MatchCode = "";
        public int MatchMode = 0;
        public string BaseName = "";
        public int BaseMode = 0;
        public string RouterName = "";
        public int AuthMode = 0;
        public int EncryMode = 0;
        public string RouterPwd = "";
        /// <summary>
        /// 启用继电器
        /// </summary>
        public bool EnabledRelay = false;
        /// <summary>
        /// 继电器应用到遥控器(答题)
        /// </summary>
        public bool EnabledKeypadApplyRelay = false;
        /// <summary>
        /// 信道数量
        /// </summary>
        public int ChannelNumber = 0;
        /// <summary>
        /// 信道1
        /// </summary>
        public int Channel1 = 0;
        /// <summary>
        /// 信道2
        /// </summary>
        public int Channel2 = 0;
        /// <summary>
        /// 信道3
        /// </summary>
        public int Channel3 = 0;
        /// <summary>
        /// 信道4
        /// </summary>
        public int Channel4 = 0;
    }
    /// <summary>
    /// 参数备份
    /// </summary>
    public class BaseParBackup
    {
        /// <summary>
        /// Mirrors most of BasePar's settings along with a backup time string, without the state,
        /// the radio extras or the router fields.
        /// </summary>
        public string BaseBackupTime = "";
        public int BaseID = 0;
        public int BaseChannel = 0;
        public int KeyIDMin = 0;
        public int KeyIDMax = 0;
        public int RFPower = 0;
        public int KeyReportMode = 0;
        public int KeyOffTime = 0;
        public int BackLightMode = 0;
        public int BuzzerMode = 0;
        public int CommitMode = 0;
        public string HSerial = "";
        public int HModel = 0;
        public string HVer = "";
        public string SVer = "";
        public string TcpIPAddress = "";
        public string TcpSubnetMask = "";
        public string TcpGatewayAddress = "";
        public string TcpMACAddress = "";
        public string MatchCode = "";
        public int MatchMode = 0;
        public string BaseName = "";
    }
    /// <summary>
    /// Wraps a press with a handled flag so GetKeyPress can tell new presses from ones it already
    /// returned.
    /// </summary>
    public class KeyDataC
    {
        public KeyData Data = new KeyData();
        public int State = 0;//1-检测到但未处理 0-已处理
    }
    /// <summary>
    /// Data handed to callers. KeyID is the serial or the numeric ID as text, or a GUID-keyed press
    /// in elections, and Speed carries the reported key time (0 when the event had none).
    /// </summary>
    public class KeyData
    {
        public string KeyID = "";
        public int KeyNum = 0;
        public string KeyValue = "";
        public double Speed = 0;
        public double BatteryVoltage = 0;

        /// <summary>
        /// 电池电量过低报警 
        /// 0-正常 1-闪烁报警
        /// </summary>
        public int LowBattery = 0;
        /// <summary>
        /// 电池电量过低警示值
        /// 0-正常 1-提示更换电池
        /// </summary>
        public int WarningBattery = 0;
    }
}
