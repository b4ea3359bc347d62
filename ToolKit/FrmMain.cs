/*
 * Runs the toolkit's main window: it connects to one or more bases through `Program.SDK`, lets the
 * user pick one with a row of radio buttons, and shows and edits that base's settings. Connection
 * events fill `DicBaseConnectOK` with a `BasePar` per connected base. Selecting a button starts a
 * 300 ms timer that sends parameter queries. Each reply goes through `UpdateBasePar` into that
 * base's `BasePar`, and `ShowBasePar` repaints only when the reply is for the selected base. A
 * named local service (`Sev`) lets another process poll this window: each request gets the
 * connected base IDs plus any results queued in `DicSevRes`. Help text, language switching,
 * matching rows and keypad read/write results are also driven from here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;
using System.Media;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Reflection;

using System.Linq;  
 
using System.Windows.Forms;

using LanriRo;
using ProService;
namespace ToolKit
{
    public partial class FrmMain : Form
    {
        private ComboBox cboLan;
        private Label lblLan;
        private ToolStripStatusLabel tssBaseConnect;
        private ToolStripStatusLabel tssBaseChannel;
        private ToolStripStatusLabel tssBaseSN;
        private StatusStrip statusStripMain;
        private ToolStripStatusLabel tssBaseIP;
        private TabControl tabMain;
        private TabPage tabBase;
        private GroupBox grpMatchMode;
        private RadioButton rbtMatchFree;
        private RadioButton rbtMatchOff;
        private RadioButton rbtMatchOn;
        private GroupBox grpTCPSet;
        private Label lblTcpGatewayAddressLB;
        private Label lblTcpSubnetMaskLB;
        private Label lblTcpIPAddressLB;
        private Label lblTcpGatewayAddress;
        private Label lblTcpSubnetMask;
        private Label lblTcpIPAddress;
        private GroupBox grpIDMode;
        private RadioButton rbtSNKey;
        private RadioButton rbtIDKey;
        private GroupBox grpBaseSN;
        private Label lblBaseSN;
        private GroupBox grpBaseConnect;
        private TextBox txtConnectIPAddress;
        private Button btnDisConnect;
        private Button btnConnect;
        private RadioButton rbtConnectTCP;
        private RadioButton rbtConnectUSB;
        private GroupBox grpBaseChannel;
        private NumericUpDown numEdit;
        private Label lblBaseChannel;
        private GroupBox grpBaseID;
        private Label lblBaseID;
        private TabPage tabKeypad;
        private TabPage tabMatch;
        private TabPage tabBaseBackup;
        private GroupBox grpKeypadIDWrite;
        private Label lblOffTimeSet;
        private NumericUpDown numOffTimeSet;
        private Label lblKeypadIDSet;
        private NumericUpDown numKeypadIDSet;
        private Button btnKeypadIDDown;
        private Button btnKeypadIDUp;
        private Button btnKeypadWriteStop;
        private Button btnKeypadWriteStart;
        private GroupBox grpKeypadInfo;
        private Button btnKeypadPowerOff;
        private DataGridView dgvKeypadInfo;
        private Label lblKeypadIDRead;
        private Label lblMatchCount;
        private Label lblMatchCountLB;
        private Button btnClearMatch;
        private Button btnStopMatch;
        private Button btnStartMatch;
        private DataGridView dgvMatch;
        private TextBox txtMatchCode;
        private Button btnSetMatchCode;
        private Button btnImportBase;
        private TextBox txtBackupMsg;
        private Button btnExportBase;
        private TabPage tabWiFiSet;
        private Label lblRouterPwdLB;
        private Label lblRouterNameLB;
        private GroupBox grpWiFiNamePwd;
        private Label lblHelp;
        private Label lblRouterPwd;
        private Label lblRouterName;
        private GroupBox grpKeypadPowerOff;
        private TextBox txtEdit;
        private ToolStripStatusLabel tssBaseType;
        private DataGridViewTextBoxColumn colKeyParName;
        private DataGridViewTextBoxColumn colKeyParValue;
        private ToolStripStatusLabel tssBaseMAC;
        private ToolStripStatusLabel tssBaseMatchCode;
        private Button btnKeypadReadStop;
        private Button btnKeypadReadStart;
        private DataGridViewTextBoxColumn colTime;
        private DataGridViewTextBoxColumn colKeyID;
        private DataGridViewTextBoxColumn colHModel;
        private DataGridViewTextBoxColumn colHVer;
        private DataGridViewTextBoxColumn colSVer;
        private DataGridViewTextBoxColumn colHSerial;
        private TabPage tabBasicFeature;
        private TextBox txtConnectBaseID;
        private Label lblConnectBaseID;
        private Label lblConnectIPAddress;
        private GroupBox grpCommitMode;
        private RadioButton rbtCommitModePressOK;
        private RadioButton rbtCommitModeAuto;
        private GroupBox grpBackLightMode;
        private RadioButton rbtBackLightModeOn;
        private RadioButton rbtBackLightModeOnSubmit;
        private RadioButton rbtBackLightModeOnPress;
        private RadioButton rbtBackLightModeOff;
        private GroupBox grpBuzzerMode;
        private RadioButton rbtBuzzerModeOn;
        private RadioButton rbtBuzzerModeOff;
        private GroupBox grpKeyOffTime;
        private NumericUpDown numKeyOffTimeVal;
        private RadioButton rbtKeyOffTimeDelay;
        private RadioButton rbtKeyOffTimeNever;
        private RadioButton rbtKeyOffTimeDefault;
        private Label lblBaseConnState;
        private GroupBox groupBox5;
        private TabPage tabKeypadTest;
        private GroupBox grpKeyReportMode;
        private RadioButton rbtKeyReportModeOn;
        private RadioButton rbtKeyReportModeOnVoting;
        private RadioButton rbtKeyReportModeOnWait;
        private RadioButton rbtKeyReportModeOff;
        private Panel pnlBaseRadioButton;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip menuMain;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem showToolStripMenuItem;
        private TabPage tabOprate;
        internal ListBox lstOprate;
        private TabPage tabMultiChannel;
        private GroupBox grpMultiChannel;
        private NumericUpDown numMultiChannel4;
        private Label lblMultiChannel4;
        private NumericUpDown numMultiChannel3;
        private Label lblMultiChannel3;
        private NumericUpDown numMultiChannel2;
        private Label lblMultiChannel2;
        private NumericUpDown numMultiChannel1;
        private Label lblMultiChannel1;
        private NumericUpDown numMultiChannelCount;
        private Label lblMultiChannelCount;
        private Button btnMutiChannelSet;
        private Button btnRestoreBase;
        private GroupBox grpHomework;
        private RadioButton rbtHomeworkOn;
        private RadioButton rbtHomeworkOff;

        /// <summary>
        /// Local service opened under the name "ToolKit" in `FrmMain_Load`; it stays null when
        /// `OpenService` returns nothing, and then no remote requests are handled.
        /// </summary>
        private ProService.MyService Sev = null;
        /// <summary>
        /// Results waiting for the next remote request, keyed by result name. `Sev_OnGetData`
        /// copies them into its reply and clears them. Every access locks this dictionary, because
        /// requests are handled through `Sev.OnGetData` while the UI thread also writes to it.
        /// </summary>
        private Dictionary<string, object> DicSevRes = new Dictionary<string, object>();
        private long OprateCount = 0;
        /// <summary>
        /// Base ID to its selector button. The keys must match each button's `Tag`, and every path
        /// that renames a base moves the key and the `Tag` together.
        /// </summary>
        private Dictionary<int, RadioButton> DicBaseRadioButton = new Dictionary<int, RadioButton>();
        /// <summary>
        /// True when no base IDs were configured: one placeholder button with key 0 stands in for
        /// whichever base connects first.
        /// </summary>
        private bool IsAutoOneBase = false;
        /// <summary>
        /// One-shot 300 ms timer that delays the parameter queries after a base is selected; its
        /// tick stops it again.
        /// </summary>
        private System.Windows.Forms.Timer tmrDelayCmd = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer tmrDelayCmdHomework = null;
        private List<Control> LstLanRemove = new List<Control>();
        /// <summary>
        /// Connected bases only, keyed by base ID (always above 0), each with the last parameters
        /// reported for it.
        /// </summary>
        private Dictionary<int, LanriRo.BasePar> DicBaseConnectOK = new Dictionary<int, LanriRo.BasePar>();
        /// <summary>
        /// Created on the first match report and never reset; `MsMatchPre` holds its elapsed time
        /// at the start of the current 200 ms grouping window.
        /// </summary>
        private Stopwatch TmMatch = null;
        private long MsMatchPre = 0;
        private System.Windows.Forms.Timer tmrReConnect = new System.Windows.Forms.Timer();
        /// <summary>
        /// Last state passed to `ShowTssBaseConnect`: 1 connected, 2 connecting, 0 closed, -1 not
        /// connected. `UpdateLan` replays it after a language change.
        /// </summary>
        private int ConnectState = 0;
        /// <summary>
        /// Set once a same-channel warning is pending, so repeated `BaseChannelSame` events raise
        /// only one prompt.
        /// </summary>
        private bool IsShowChannelSame = false;
        private System.Windows.Forms.Timer TmrChannelSame = null;
        /// <summary>
        /// Whether the selected base's model accepts serial-number keypad identification;
        /// `ShowBasePar` recomputes it from the model string.
        /// </summary>
        private bool IDModeSupportSN = false;
        private bool IDModeSupportID = true;
        /// <summary>
        /// True while `FrmMain_Load` runs, so that setting the language combo there does not save
        /// the choice or re-translate.
        /// </summary>
        private bool IsLoading = false;
        /// <summary>
        /// Set while queried parameters are being written into the controls; `ShowBasePar` clears
        /// it when it finishes.
        /// </summary>
        private bool IsReadPar = false;
        /// <summary>
        /// Parameter name to row index in `dgvKeypadInfo`, filled once in `FrmMain_Load`.
        /// </summary>
        private Dictionary<string, int> DicKeyParRow = new Dictionary<string, int>();
        private System.Windows.Forms.Timer tmrHelp = new System.Windows.Forms.Timer();
        private bool IsDisConnect = false;
        /// <summary>
        /// 1 while keypad IDs are being written, 2 while keypad info is being read; the keypad
        /// reply handlers ignore replies in any other mode.
        /// </summary>
        private int KeypadReadWriteMode = 0;
        private System.Windows.Forms.Timer tmrReadWriteKey = new System.Windows.Forms.Timer();
        private int BaseBackupState = 0;
        private FrmKeypadTest FmKeyTest = null;
        private int PreSelTab = 0;
        private System.ComponentModel.IContainer components = null;

        public FrmMain()
        {
            InitializeComponent();
        }
       
        /// <summary>
        /// Win32 imports for setting and reading the foreground window.
        /// </summary>
        [DllImport("user32.dll ", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();
        /// <summary>
        ///  判断是否启用匹配
        /// </summary>
        public void SetMatchEnabled() {
            // The match tab is usable only when the program reports match support.
            tabMatch.Enabled = Program.SupportMatch;
        }
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            // In background mode the window is hidden on first show instead of activated; in both
            // cases opacity then goes to 1.
            if (Program.RunBack)
                this.Hide();
            else
                this.Activate();
            this.Opacity=1;
        }
        private void InitLan() {
            // Re-translates the form, its context menu and, when it is open, the keypad test
            // window, then restores the version title, which translation would overwrite.
            MyLanguage.InitLan(this, LstLanRemove, new LanText());
            MyLanguage.InitLan(menuMain, null);
            if (FmKeyTest !=null && !FmKeyTest.IsDisposed)
                MyLanguage.InitLan(FmKeyTest);
            ShowVersion();
        }
        private void APP_BaseCmdStatus(string BaseTag, int BaseCmd, int State)
        {
            // Logs each base command status to the operation list, newest first; setting
            // `SelectedIndex` to -1 clears the highlight.
            string msg = DateTime.Now.ToString()+"  【APP_BaseCmdStatus】  BaseTag="+BaseTag+"  BaseCmd="+BaseCmd+"  State="+State;
            lstOprate.Items.Insert(0,msg);
            lstOprate.SelectedIndex = -1;
        }
      
        /// <summary>
        /// 服务端收到指令
        /// </summary>
        /// <param name="e"></param>
        /// <param name="res"></param>
        private void Sev_OnGetData(ProService.Param e, out ProService.Param res)
        {
            // `res` is created first so that every return path, including the early close, hands
            // back a valid (possibly empty) reply.
            res = new ProService.Param();
            // A stop request leaves background mode. If the window is hidden, the form is closed
            // on its own thread via `BeginInvoke` and the request is answered with an empty reply.
            if (e.Pa.ContainsKey("StopServer"))
            {
                Program.RunBack = false;
                if (!this.Visible)
                {
                    this.BeginInvoke(new MethodInvoker(delegate()
                    {
                        this.Close();
                    }));
                    return;
                }
            }
            if (e.Pa.ContainsKey("StartServer"))
            {
                Program.RunBack = true;
            }
            // Every reply carries the connected base IDs, so a client learns the connection state
            // from any request.
            res.Pa.Add("BaseConnectOkIDs", Program.SDK.BaseConnectOkIDs());
            // Drains the queued results, such as `VoteStop` from `StopVoteServer`, into this
            // reply; clearing them means each queued result is delivered once.
            lock (this.DicSevRes)
            {
                if (this.DicSevRes.Count > 0)
                {
                    foreach (KeyValuePair<string, object> kp in this.DicSevRes)
                        res.Pa.Add(kp.Key,kp.Value);
                    this.DicSevRes.Clear();
                }
            }

            if (e.Pa.ContainsKey("ShowToolKit"))
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    ShowForm();
                }));
            }
            if (e.Pa.ContainsKey("GetRequestPress"))
            {
                // SDK reads are run through `Invoke` on the form's thread, and their result is
                // cast back. Only non-empty results are serialized into the reply.
                Dictionary<string, string> dic = (Dictionary<string, string>)this.Invoke(new Func<Dictionary<string, string>>(Program.SDK.GetRequestPress));
                if (dic.Count > 0)
                    res.Pa.Add("GetRequestPress", ProService.MyService.SerializeObj(dic));
            }
            if (e.Pa.ContainsKey("EnableRequest"))
            {
                // Request collection is turned on only for the value "1"; any other value turns it
                // off.
                Program.SDK.Request.Enabled =e.Pa["EnableRequest"].ToString() == "1";
            }
            if (e.Pa.ContainsKey("StartVote")) // 设置状态
            {
                this.Invoke(new MethodInvoker(delegate()
                {
                    // The whole request is serialized and passed to `Commit` on the form's thread.
                    Commit(ProService.MyService.SerializeObj(e));
                }));
            }
            if (e.Pa.ContainsKey("GetKeyPress"))
            {
                Dictionary<string, LanriRo.KeyData> dic = (Dictionary<string, LanriRo.KeyData>)this.Invoke(new Func<Dictionary<string, LanriRo.KeyData>>(Program.SDK.GetKeyPress));
                if (dic.Count > 0)
                    res.Pa.Add("GetKeyPress", ProService.MyService.SerializeObj(dic));
            }
        }
        /// <summary>
        /// 指定的基座已经被应用程序使用，提示用户先退出使用此基座上的引用程序后，再确定是否连接此基座
        /// </summary>
        /// <param name="BaseUsedByApp">引用程序的工作目录+应用程序主程序名称+进程ID</param>
        /// <param name="isReTry">是否要重试连接</param>
        private void SDK_OnBeforeReTryConnectEvt(string BaseUsedByApp, out bool isReTry)
        {
            // Retry in the message box means try connecting again; Cancel or closing the box gives
            // `false`.
            isReTry = MessageBox.Show(LanText.BaseUsedByApp + "\r\n" + BaseUsedByApp, "", MessageBoxButtons.RetryCancel) == DialogResult.Retry;
        }
        private void SetCboLanFont()
        {
            // Picks the first available font from a candidate list for the language combo, so
            // language names in several scripts display; the label uses the same font.
            cboLan.Font=Program.TryGetFont(cboLan.Font,new string[] { "Arial Unicode MS", "MS PGothic", "Calibri" });
            lblLan.Font = cboLan.Font;
        }

        /// <summary>
        /// 创建基座RadioButton按钮
        /// </summary>
        private void InitBaseRadioButton(string BaseIDs)
        {
            // Parses the configured ID list, limited by `MaxBaseCount`. An empty result gives a
            // single placeholder button with ID 0 that is filled in when a base connects.
            List<int> lstBase = LanriRo.MyNumList.GetNumRange(BaseIDs,  MaxBaseCount);

            if (lstBase.Count > 0)
            {
                lstBase = lstBase.OrderBy(o => o).ToList();
                this.IsAutoOneBase = false;
            }
            else
            {
                lstBase.Add(0);
                this.IsAutoOneBase = true;
            }
            // Old buttons are unhooked before removal so that no stale handler runs for a
            // discarded button.
            foreach (KeyValuePair<int, RadioButton> kp in DicBaseRadioButton)
            {
                kp.Value.CheckedChanged -= new EventHandler(BaseRadioButton_CheckedChanged);
                pnlBaseRadioButton.Controls.Remove(kp.Value);
            }
            DicBaseRadioButton.Clear();
            int index = 1;
            RadioButton rbt;
            
            foreach (int id in lstBase)
            {
                rbt = new RadioButton();
                pnlBaseRadioButton.Controls.Add(rbt);

                // ID 0 (the placeholder) shows "?", because no base number is known yet.
                if (id > 0)
                    rbt.Text = id + "";
                else
                    rbt.Text = "?";

                rbt.Tag = id;
                rbt.AutoSize = true;
                rbt.Width = 46;//Mono 的 AutoSize 只增不减，默认宽度会盖住后面的按钮
                rbt.CheckAlign = System.Drawing.ContentAlignment.MiddleLeft;
                rbt.Font = new System.Drawing.Font(rbt.Font.Name, 12F, System.Drawing.FontStyle.Bold);
                rbt.ForeColor = System.Drawing.Color.FromArgb(0,125,0);
                DicBaseRadioButton.Add(id, rbt);
                rbt.Top = this.lblBaseConnState.Top-4;
                // Buttons sit 48 px apart from the left of the panel. For example, the third
                // button has Left = 96, and its 46 px width leaves a 2 px gap.
                rbt.Left = 48 * (index - 1);
                rbt.Visible = true;
                rbt.CheckedChanged +=new EventHandler(BaseRadioButton_CheckedChanged);
                // Every new button starts in the not-connected colour until `SDK_OnBaseConnect`
                // reports it.
                SetBaseRadioButtonState(id,false);
                index++;
            }
        }
        /// <summary>
        /// 设置基座按钮颜色
        /// </summary>
        /// <param name="BaseID"></param>
        /// <param name="IsConnect"></param>
        private void SetBaseRadioButtonState(int BaseID,bool IsConnect) {

            // In auto mode the single placeholder takes the ID of whichever base reports. For
            // example, key 0 with text "?" becomes key 5 with text "5" when base 5 connects. Its
            // `Tag` is updated too so that selection lookups stay consistent.
            if (IsAutoOneBase && DicBaseRadioButton.Count==1)
            {
                KeyValuePair<int, RadioButton> kp = DicBaseRadioButton.First();
                
                DicBaseRadioButton.Remove(kp.Key);
                DicBaseRadioButton.Add(BaseID, kp.Value); 
                kp.Value.Text = BaseID >0 ? BaseID + "" : "?";
                kp.Value.Tag = BaseID;
            }

            // IDs without a button, such as a base that was not configured, are ignored.
            if (DicBaseRadioButton.ContainsKey(BaseID)){
                DicBaseRadioButton[BaseID].ForeColor = IsConnect ? System.Drawing.Color.Green : System.Drawing.Color.Red;
            }
        }
        private void SelectBaseRadioButton() {
            if (DicBaseRadioButton.Count < 1)
                return;
            // When a button is already checked, its handler is re-run by hand, because re-checking
            // it would not raise `CheckedChanged`.
            foreach (KeyValuePair<int, RadioButton> kp in DicBaseRadioButton) {
                if (kp.Value.Checked) {
                    BaseRadioButton_CheckedChanged(kp.Value, null);
                    return;
                }
                
            }

            KeyValuePair<int, RadioButton> kp1;
            try
            {
                // Otherwise the first enabled button is checked, which raises `CheckedChanged`. If
                // none is enabled, `First` throws, and the catch leaves nothing selected.
                kp1 = DicBaseRadioButton.First(o => o.Value.Enabled);
                kp1.Value.Checked = true;
            }
            catch { 
            }
            
        }
        private void BaseRadioButton_CheckedChanged(object sender, EventArgs e) {
            RadioButton rbt = sender as RadioButton;
            // `CheckedChanged` fires for the button being unchecked too; only the newly checked
            // one acts.
            if (rbt.Checked) {
                int id = (int)rbt.Tag;
                // Parameter queries are scheduled only for a base that is connected.
                if (DicBaseConnectOK.ContainsKey(id)){ 
                    tmrDelayCmd.Start();//延时执行查询参数
                }
                // A user disconnect shows "closed" whatever the base; otherwise the status is
                // connected or not connected depending on `DicBaseConnectOK`.
                if (IsDisConnect) ShowTssBaseConnect(0); else if (DicBaseConnectOK.ContainsKey(id)) ShowTssBaseConnect(1); else ShowTssBaseConnect(-1);
                // Passes the status text just set, so the field values are cleared while the new
                // status stays; fresh values arrive later through the `BaseMng_*Status` handlers.
                ClearBaseInfo(tssBaseConnect.Text);
            }
        }
        private void tmrDelayCmd_Tick(object sender, EventArgs e) {
            // Stopping first makes the timer one-shot.
            tmrDelayCmd.Stop();
            this.IsReadPar = true;
            // Reads the selection at tick time, so a quick switch between bases queries only the
            // base finally selected.
            int id = GetSelectBaseRadioButton();
            // Each query is answered asynchronously through its `BaseMng_*Status` handler, and
            // `UpdateBasePar` routes each answer by base tag.
            Program.SDK.BaseMng.GetConfig(id);
            Program.SDK.BaseMng.GetBasicFeature(id);
            Program.SDK.BaseMng.GetModelInfo(id);
            Program.SDK.BaseMng.GetBaseMatchCode(id);
            Program.SDK.BaseMng.GetAddConfig(id);
            // The homework query goes out on its own one-shot timer 300 ms after the other
            // queries; the timer is created on first use and then reused.
            if(tmrDelayCmdHomework==null){
                tmrDelayCmdHomework = new System.Windows.Forms.Timer();
                tmrDelayCmdHomework.Tick +=new EventHandler(tmrDelayCmdHomework_Tick);    
                }
                tmrDelayCmdHomework.Interval = 300;
                tmrDelayCmdHomework.Enabled = true;
        }
        private void tmrDelayCmdHomework_Tick(object sender, EventArgs e)
        {
            tmrDelayCmdHomework.Stop();
            // Reads the selection again, so it may differ from the base queried 300 ms earlier.
            int id = GetSelectBaseRadioButton();
            Program.SDK.BaseMng.GetEnabledHomework(id);
        }
        private void SDK_OnReTryConnectEvt()
        {
            // The SDK's retry request reconnects through the Connect button handler with null
            // arguments.
            btnConnect_Click(null, null);
        }



     

        private void ShowVersion()
        {
            // The title is rebuilt from the assembly product name and version; language changes
            // call this again.
            this.Text = Application.ProductName + "  V" + Application.ProductVersion;
        }
        private void cboLan_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting `SelectedItem` in `FrmMain_Load` raises this event; the guard keeps that
            // from saving the configuration and re-translating before loading is done.
            if (this.IsLoading)
                return;
            MyLanguage.LanCfg.SelectLanName = cboLan.Text;
            MyLanguage.SaveLanCfg();
            InitLan();
            ShowVersion();
            UpdateLan();
       }
        private void BuildLan() { 
        }
        /// <summary>
        /// 关窗体结束服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // On close, running operations are stopped and the local service is closed. The short
            // delay gives the close time to take effect before exit continues.
            StopCmd("");
            ProService.MyService.CloseService();
            Program.Delay(100);
        }

        private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabMain.TabPages[tabMain.SelectedIndex].Name != tabMatch.Name)
            { 
                
            }
        }
        private bool IsSelectRadioBaseID(int BaseID)
        {
            // True only when the base has a button and that button is the one checked.
            return DicBaseRadioButton.ContainsKey(BaseID) && DicBaseRadioButton[BaseID].Checked;
        }
        private void SDK_OnBaseConnect(LanriRo.BasePar par)
        {
            // State 1 means connected: background sign-in is stopped, the base is recorded and
            // turns green, and a selection is ensured.
            if (par.BaseState == 1)
            {
                Program.SDK.SignIn.StopBackgroundSignIn();
                if (par.BaseID > 0)
                {
                    // A repeated connect report for the same ID keeps the first `BasePar` stored.
                    if (!this.DicBaseConnectOK.ContainsKey(par.BaseID)) DicBaseConnectOK.Add(par.BaseID, par);
                    SetBaseRadioButtonState(par.BaseID,true);
                    SelectBaseRadioButton();
                    if (IsSelectRadioBaseID(par.BaseID))
                    {
                        ShowTssBaseConnect(1);
                    }
                    // Appends the connection method (TCP or USB, taken from the radio button text)
                    // to the status text.
                    if (rbtConnectTCP.Checked)
                        tssBaseConnect.Text+="(" + rbtConnectTCP.Text + ")";
                    else
                        tssBaseConnect.Text+="(" + rbtConnectUSB.Text + ")";
                    tssBaseConnect.Text += "  ";
                }
            }
            else
            {
                // State -3 or a user disconnect drops every base; otherwise only the reporting
                // base is dropped. In auto mode the placeholder is the only button, so only key 0
                // is reset.
                if (par.BaseState == -3 || this.IsDisConnect)
                {
                    DicBaseConnectOK.Clear();
                    if (IsAutoOneBase) {
                        SetBaseRadioButtonState(0, false);
                    }
                    else {
                     // The keys are copied first, because `SetBaseRadioButtonState` can re-key the
                     // dictionary during the loop.
                     List<int> lstIDs=DicBaseRadioButton.Keys.ToList();
                        foreach (int id in lstIDs) {
                            SetBaseRadioButtonState(id, false);
                        }
                    }
                }
                else if (par.BaseID > 0)
                {
                    if (DicBaseConnectOK.ContainsKey(par.BaseID)) DicBaseConnectOK.Remove(par.BaseID);
                    SetBaseRadioButtonState(par.BaseID, false);
                }
                if (IsDisConnect)
                {
                    ClearBaseInfo(LanText.ConnectIsColse);
                    ShowTssBaseConnect(0);
                    StopCmd("");
                }
                else {
                    // The "lost" message is shown only if the dropped base is the selected one;
                    // running operations stop only when no base is left connected.
                    if (IsSelectRadioBaseID(par.BaseID))
                    {
                        ShowTssBaseConnect(-1);
                        ClearBaseInfo(LanText.ConnectIsLost);
                    }
                    if (DicBaseConnectOK.Count < 1)
                    {
                        ShowTssBaseConnect(-1);
                        StopCmd(LanText.ConnectIsColse);
                    }
                }               
               
            }
        }
        private void ShowMatchCount() {
            // The count is the number of rows, that is, distinct match keys, not the number of
            // reports.
            lblMatchCount.Text = dgvMatch.Rows.Count.ToString();
        }
        private void ClearMatchRow() {
            dgvMatch.Rows.Clear();
            ShowMatchCount();
        }
        private DataGridViewRow FindMatchRow(string key) {
            DataGridViewRow row = null;
            foreach (DataGridViewRow r in dgvMatch.Rows) {
                // Row tags hold the match key set in `BaseMng_MatchStatusEx`; the first row with
                // an equal key is returned, or null.
                if (r.Tag.ToString() == key) {
                    row = r;
                    
                    break;
                }
            }
            return row;
        }
        private void BaseMng_MatchStatusEx(int KeyID, int HModel, string HVer, string SVer, string HSerial)
        {
            try
            {
                string guid = "";
                if (TmMatch == null)             TmMatch = Stopwatch.StartNew();
                
                long ms = this.TmMatch.ElapsedMilliseconds;

                // For model 17, reports are grouped in time, because the key holds only
                // `MsMatchPre`. That value advances only when at least 200 ms have passed since it
                // last advanced. For example, with `MsMatchPre` at 1000, a report at 1150 ms keeps
                // key "_1000", and one at 1250 ms moves it to "_1250", which starts a new row.
                if (HModel == 17)
                {
                    if (!(ms - this.MsMatchPre < 200))
                        MsMatchPre = ms;
                    guid += "_" + MsMatchPre;
                }
                else
                    guid += KeyID + "_" + HModel + "_" +  HVer + "_" + SVer + "_" + HSerial;

                DataGridViewRow row = FindMatchRow(guid);
                if (row == null)
                {
                    int index = dgvMatch.Rows.Add();
                    row = dgvMatch.Rows[index];
                    row.Tag = guid;
                }
                // The updated row is selected and made current so the grid scrolls to it.
                row.Selected = true;
                dgvMatch.CurrentCell = row.Cells[0];
                row.Cells["colTime"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff");
                row.Cells["colKeyID"].Value = KeyID > 0 ? KeyID + "" : "";
                row.Cells["colHModel"].Value = HModel;
                row.Cells["colHVer"].Value = HVer;
                row.Cells["colSVer"].Value = SVer;
                row.Cells["colHSerial"].Value = HSerial;
                ShowMatchCount();
            }
            catch (Exception ex)
            {
                // Any failure while filling the grid is shown in a message box rather than passed
                // back to the SDK.
                MessageBox.Show(ex.ToString());
            }
        }
        private void BaseMng_MatchStatus(int KeyID, int HModel, int HVer, int SVer, string HSerial)
        {
            // Version numbers are converted to text so that both report forms share one handler.
            BaseMng_MatchStatusEx(KeyID,HModel,HVer.ToString(),SVer.ToString(),HSerial);
        }
        private void BaseMng_MatchStatusPwd(string KeySN, int HModel, string HVer, string SVer, string Pwd)
        {
            // Serial-number reports have no keypad ID: 0 leaves the ID column blank, and the
            // serial goes in the serial column. `Pwd` is not shown.
            BaseMng_MatchStatusEx(0, HModel, HVer, SVer, KeySN);
        }
        /// <summary>
        /// 键盘应答：写编号时显示写入的编号并跳到下一个编号，读信息时显示编号和关机时间
        /// </summary>
        private void KeyMng_ConfigStatus(string BaseTag, int KeyID, int OffTime)
        {
            if (KeypadReadWriteMode == 1)
            {
                lblKeypadIDRead.Text = KeyID.ToString();
                // After each write, the ID to write steps to the next number, capped at the
                // control's maximum. For example, a reply of 30 with a maximum of 30 leaves 30.
                numKeypadIDSet.Value = Math.Min(numKeypadIDSet.Maximum, KeyID + 1);
            }
            else if (KeypadReadWriteMode == 2)
            {
                ShowKeyPar("KeyID", KeyID);
                ShowKeyPar("OffTime", OffTime);
            }
        }
        private void KeyMng_ModelInfoStatus(string BaseTag, int KeyID, int HModel, string HVer, string SVer, string HSerial)
        {
            // Model details are shown only while reading keypad info.
            if (KeypadReadWriteMode != 2) return;
            ShowKeyPar("KeyID", KeyID);
            ShowKeyPar("HSerial", HSerial);
            ShowKeyPar("HModel", HModel);
            ShowKeyPar("HVer", HVer);
            ShowKeyPar("SVer", SVer);
        }
        private void ShowKeyPar(string key, object value)
        {
            // `key` must be one of the six names added to `DicKeyParRow` in `FrmMain_Load`; the
            // value is shown as text.
            dgvKeypadInfo.Rows[DicKeyParRow[key]].Cells["colKeyParValue"].Value = value + "";
        }
        // 服务端发送，停止投票
        public void StopVoteServer()
        {
            // Only a running vote is stopped. The stop is queued in `DicSevRes` so the remote
            // client learns of it with its next request.
            if (Program.SDK.VoteStart){
                Program.SDK.VoteStart = false;
                lock (this.DicSevRes) this.DicSevRes["VoteStop"] = "";
            }
        }        
        /// <summary>
        /// Stops voting, keypad read/write and matching, but does not touch the keypad test window.
        /// </summary>
        public void StopMainCmd() {
            StopVoteServer();
            // A running read/write timer means a keypad operation is active; mode 0 stops it.
            if (tmrReadWriteKey.Enabled)
                this.StartKeypadReadWrite(0);
            // A disabled start-match button is taken to mean matching is running.
            if (!btnStartMatch.Enabled)
                StartMatch(false);
        }
        public void StopCmd(string connectErrMsg="")
        {
            bool IsDisAbleReadWriteMatch = false;
            StopVoteServer();
            bool IsKeyReadWrite = false;

          
            // Unlike `StopMainCmd`, this also stops the keypad test window when it is open.
            if (FmKeyTest != null && !FmKeyTest.IsDisposed )
            {
                IsKeyReadWrite = this.FmKeyTest.IsStartTest;
                this.FmKeyTest.StopTest();
            }
            if(connectErrMsg.Length>0)
                IsDisAbleReadWriteMatch = !(!tmrReadWriteKey.Enabled && this.btnStartMatch.Enabled) || IsKeyReadWrite;
            if (tmrReadWriteKey.Enabled)
                this.StartKeypadReadWrite(0);
            if (!btnStartMatch.Enabled)
                StartMatch(false);
        }
        public  bool IsNotConnectMsg( bool showMsg=true,bool beAllBase=false)
        {
            bool IsNoConnect = false;
            // With `beAllBase`, "not connected" means no base at all is connected. Otherwise it
            // follows `grpBaseID.Enabled`, which `ShowTssBaseConnect` sets only for state 1 of the
            // selected base.
            if (beAllBase)
                IsNoConnect = this.DicBaseConnectOK.Count < 1;
            else
                IsNoConnect = !grpBaseID.Enabled;
            if (IsNoConnect)
            {
                // Running operations are stopped whenever the check fails, whether or not a
                // message is shown.
                StopCmd("");
                if(showMsg)
                    MessageBox.Show(LanText.MsgBaseNotConnect);
            }
            return IsNoConnect;
        }
       
       
        private void TmrReConnect_Tick(object sender, EventArgs e)
        {
            // The tick only switches the timer off.
            tmrReConnect.Enabled = false;
        }
        private void FrmMain_Load(object sender, EventArgs e)
        {
            // Order matters here. `IsLoading` stays true until the handlers are wired, and the
            // keypad info rows and backup state are set before `UpdateLan`, which reads both.
            this.IsLoading = true;
            MyLanguage.LoadLanCfg();
            foreach (LanData data in MyLanguage.LanCfg.ListLan) cboLan.Items.Add(data.LanName);
            cboLan.SelectedItem = MyLanguage.LanCfg.SelectLanName;
            SetCboLanFont();
            InitLan();
            foreach (string key in new string[] { "KeyID", "HSerial", "OffTime", "HModel", "HVer", "SVer" })
                DicKeyParRow.Add(key, dgvKeypadInfo.Rows.Add());
            ShowBaseBackupInfo(0, "");
            UpdateLan();

            // Saved connection mode 2 selects TCP; any other value selects USB.
            rbtConnectTCP.Checked = Properties.Settings.Default.BaseConnectMode == 2;
            rbtConnectUSB.Checked = !rbtConnectTCP.Checked;
            txtConnectIPAddress.Text = Properties.Settings.Default.BaseConnectIPAdd;
            txtConnectBaseID.Text = Properties.Settings.Default.BaseConnectID;

            // Double-clicking these value labels opens the inline editor for that setting.
            lblBaseChannel.DoubleClick += new EventHandler(lblBaseChannel_DoubleClick);
            lblTcpIPAddress.DoubleClick += new EventHandler(lblIPAddress_DoubleClick);
            lblTcpSubnetMask.DoubleClick += new EventHandler(lblSubnetMask_DoubleClick);
            lblTcpGatewayAddress.DoubleClick += new EventHandler(lblGatewayAddress_DoubleClick);
            lblRouterName.DoubleClick += new EventHandler(lblRouterName_DoubleClick);
            lblRouterPwd.DoubleClick += new EventHandler(lblRouterPwd_DoubleClick);
            tmrDelayCmd.Interval = 300;
            tmrDelayCmd.Tick += new EventHandler(tmrDelayCmd_Tick);
            tmrReadWriteKey.Tick += new EventHandler(TmrReadWriteKey_Tick);
            tmrReConnect.Tick += new EventHandler(TmrReConnect_Tick);
            // SDK events are subscribed once, here; each reply handler routes by base tag through
            // `UpdateBasePar`.
            Program.SDK.OnBaseConnect += SDK_OnBaseConnect;
            Program.SDK.OnReTryConnectEvt += SDK_OnReTryConnectEvt;
            Program.SDK.OnBeforeReTryConnectEvt += SDK_OnBeforeReTryConnectEvt;
            Program.SDK.BaseMng.MatchStatus += BaseMng_MatchStatus;
            Program.SDK.BaseMng.MatchStatusEx += BaseMng_MatchStatusEx;
            Program.SDK.BaseMng.MatchStatusPwd += BaseMng_MatchStatusPwd;
            Program.SDK.BaseConn.BaseCmdStatus += APP_BaseCmdStatus;
            Program.SDK.BaseMng.ConfigStatus += BaseMng_ConfigStatus;
            Program.SDK.BaseMng.BasicFeatureStatus += BaseMng_BasicFeatureStatus;
            Program.SDK.BaseMng.ModelInfoStatus += BaseMng_ModelInfoStatus;
            Program.SDK.BaseMng.BaseMatchCodeStatus += BaseMng_BaseMatchCodeStatus;
            Program.SDK.BaseMng.AddConfigStatus += BaseMng_AddConfigStatus;
            Program.SDK.BaseMng.WiFiStatus += BaseMng_WiFiStatus;
            Program.SDK.BaseMng.MultichannelStatus += BaseMng_MultichannelStatus;
            Program.SDK.BaseMng.EnabledHomeworkStatus += BaseMng_EnabledHomeworkStatus;
            Program.SDK.BaseMng.BaseChannelSame += BaseMng_BaseChannelSame;
            Program.SDK.KeyMng.ConfigStatus += KeyMng_ConfigStatus;
            Program.SDK.KeyMng.ModelInfoStatus += KeyMng_ModelInfoStatus;
            lblBaseID.DoubleClick += new EventHandler(lblBaseID_DoubleClick);
            numEdit.KeyDown += new KeyEventHandler(Edit_KeyDown);
            txtEdit.KeyDown += new KeyEventHandler(Edit_KeyDown);
            numEdit.Leave += new EventHandler(Edit_Leave);
            txtEdit.Leave += new EventHandler(Edit_Leave);
            tmrHelp.Interval = 300;
            tmrHelp.Tick += new EventHandler(tmrHelp_Tick);
            // The help label is refreshed every 300 ms from the control under the mouse.
            tmrHelp.Start();

            Sev = ProService.MyService.OpenService("ToolKit");
            if (Sev != null) Sev.OnGetData += Sev_OnGetData;
            SetMatchEnabled();
            this.IsLoading = false;
            // After loading, a connection is attempted straight away with the saved settings.
            btnConnect_Click(null, null);
        }
        /// <summary>
        /// 选中的基座ID，无选中时为0
        /// </summary>
        private int GetSelectBaseRadioButton()
        {
            // The auto-mode placeholder also returns 0, the same as no selection.
            foreach (KeyValuePair<int, RadioButton> kp in DicBaseRadioButton)
                if (kp.Value.Checked) return kp.Key;
            return 0;
        }
        /// <summary>
        /// 选中的已连接基座的参数，未连接时为 null
        /// </summary>
        private BasePar GetBaseValShow()
        {
            BasePar o = null;
            // Returns null both when nothing is selected and when the selected base is not
            // connected.
            DicBaseConnectOK.TryGetValue(GetSelectBaseRadioButton(), out o);
            return o;
        }
        /// <summary>
        /// 状态栏显示连接状态 1-已连接 2-正在连接 0-已关闭 -1-未连接，并启用/禁用基站的设置框
        /// </summary>
        private void ShowTssBaseConnect(int state)
        {
            this.ConnectState = state;
            // The connected text embeds the selected base number between two translated parts.
            if (state == 1) tssBaseConnect.Text = LanText.TxtHeadBase + GetSelectBaseRadioButton() + LanText.TxtFootIsConnect;
            else if (state == 2) tssBaseConnect.Text = LanText.BaseIsConnecting;
            else if (state == 0) tssBaseConnect.Text = LanText.ConnectIsColse;
            else tssBaseConnect.Text = LanText.MsgBaseNotConnect.Trim();
            tssBaseConnect.ForeColor = state == 1 ? System.Drawing.Color.Green : System.Drawing.Color.Red;
            // The base setting groups are usable only in state 1.
            foreach (Control c in new Control[] { grpBaseID, grpBaseChannel, grpBaseSN, grpMatchMode, grpIDMode, grpKeyReportMode, grpKeyOffTime, grpBackLightMode, grpBuzzerMode, grpCommitMode, grpHomework })
                c.Enabled = state == 1;
            ShowEditTitles();
        }
        /// <summary>
        /// 清除显示的基站信息，isShowMsg 时状态栏显示 msg
        /// </summary>
        private void ClearBaseInfo(string msg, bool isShowMsg = true)
        {
            // Empties the shown values of both the setting labels and the status bar fields.
            foreach (Label lbl in new Label[] { lblBaseID, lblBaseChannel, lblBaseSN, lblTcpIPAddress, lblTcpSubnetMask, lblTcpGatewayAddress, lblRouterName, lblRouterPwd })
                lbl.Text = "";
            foreach (ToolStripStatusLabel tss in new ToolStripStatusLabel[] { tssBaseChannel, tssBaseType, tssBaseSN, tssBaseMatchCode, tssBaseIP, tssBaseMAC })
                tss.Text = "";
            if (isShowMsg) tssBaseConnect.Text = msg;
        }
        /// <summary>
        /// 状态栏显示选中基站的一项参数，未连接时清空
        /// </summary>
        private void ShowTss(ToolStripStatusLabel tss, string head, Func<BasePar, object> value)
        {
            BasePar o = GetBaseValShow();
            // Shows the translated heading followed by the selected base's value, or nothing when
            // no connected base is selected.
            tss.Text = o == null ? "" : head + value(o);
        }
        private void ShowTssBaseChannel() { ShowTss(tssBaseChannel, LanText.tssBaseChannel, o => o.BaseChannel); }
        private void ShowTssMatchCode() { ShowTss(tssBaseMatchCode, LanText.tssBaseMatchCode, o => o.MatchCode); }
        private void ShowTssHSerial() { ShowTss(tssBaseSN, LanText.tssBaseSN, o => o.HSerial); }
        private void ShowTssTcpIPAddress() { ShowTss(tssBaseIP, LanText.tssBaseIP, o => o.TcpIPAddress); }
        private void ShowTssTcpMACAddress() { ShowTss(tssBaseMAC, LanText.tssBaseMAC, o => o.TcpMACAddress); }
        /// <summary>
        /// 键盘识别模式：基站型号不支持的模式不可选
        /// </summary>
        private void ShowRbtSNKeyText()
        {
            rbtSNKey.Enabled = IDModeSupportSN;
            rbtIDKey.Enabled = IDModeSupportID;
            // The text is re-read from the translation each time, so the "not supported" suffix is
            // added at most once.
            rbtSNKey.Text = MyLanguage.ReadString(this.Name, "rbtSNKey", rbtSNKey.Text) + (IDModeSupportSN ? "" : LanText.FunctionNotSupport);
        }
        /// <summary>
        /// 双击修改：在 lbl 上显示编辑框，组标题提示回车确定
        /// </summary>
        private void ShowEdit(Control edit, GroupBox grp, Label lbl)
        {
            // Editing needs a connected base; if there is none, running operations stop and a
            // message is shown.
            if (IsNotConnectMsg()) return;
            grp.Controls.Add(edit);
            // The editor is moved into the group and centred over the label. For example, a label
            // at Left 10, Width 100 with a 60 px editor puts the editor at x = 10 + (100 - 60) / 2
            // = 30. `Tag` records which label is being edited.
            edit.Tag = lbl;
            edit.Location = new System.Drawing.Point(lbl.Left + (lbl.Width - edit.Width) / 2, lbl.Top + (lbl.Height - edit.Height) / 2);
            edit.Visible = true;
            edit.BringToFront();
            edit.Focus();
            ShowGrpEditInfo(grp, LanText.EditInfoEnd);
        }
        private void ShowEditNum(GroupBox grp, Label lbl)
        {
            int v;
            // A label that does not parse gives 0, which `NumVal` then lifts to the control's
            // minimum.
            int.TryParse(lbl.Text, out v);
            numEdit.Text = (numEdit.Value = NumVal(numEdit, v)).ToString();   // Mono 下 Value 未变时不刷新文本，框里会留着上次键入的数字
            ShowEdit(numEdit, grp, lbl);
        }
        private void ShowEditTxt(GroupBox grp, Label lbl)
        {
            txtEdit.Text = lbl.Text;
            // The text editor is at least 160 px wide, or as wide as the label if that is wider.
            txtEdit.Width = Math.Max(160, lbl.Width);
            ShowEdit(txtEdit, grp, lbl);
            // The text is selected after the editor has focus, so typing replaces it.
            txtEdit.SelectAll();
        }

        #region 基站应答
        /// <summary>
        /// 应答基站的参数，未连接时为 null
        /// </summary>
        private BasePar GetBaseParOfTag(string BaseTag)
        {
            int id;
            // Base tags are numeric IDs. A tag that does not parse gives 0, and since only IDs
            // above 0 are ever stored, the result is then null.
            int.TryParse(BaseTag, out id);
            BasePar o = null;
            DicBaseConnectOK.TryGetValue(id, out o);
            return o;
        }
        /// <summary>
        /// 基站应答：更新该基站的参数并显示
        /// </summary>
        private void UpdateBasePar(string BaseTag, Action<BasePar> update)
        {
            BasePar o = GetBaseParOfTag(BaseTag);
            // Replies from bases that are not connected are dropped; the update is applied to the
            // stored object that `DicBaseConnectOK` and the SDK share.
            if (o == null) return;
            update(o);
            ShowBasePar(o);
        }
        private void BaseMng_ConfigStatus(string BaseTag, int BaseID, int BaseChannel, int KeyIDMin, int KeyIDMax, int RFPower)
        {
            UpdateBasePar(BaseTag, o =>
            {
                // When the reported ID differs from the stored one, the base was renumbered. The
                // button, this form's dictionary and the SDK's dictionary are all moved to the new
                // key, and the button text and `Tag` are changed, so later lookups by the new ID
                // find the same `BasePar`.
                if (BaseID != o.BaseID && DicBaseRadioButton.ContainsKey(o.BaseID))//基站编号已修改
                {
                    RadioButton rbt = DicBaseRadioButton[o.BaseID];
                    DicBaseRadioButton.Remove(o.BaseID);
                    DicBaseRadioButton[BaseID] = rbt;
                    rbt.Text = BaseID.ToString();
                    rbt.Tag = BaseID;
                    DicBaseConnectOK.Remove(o.BaseID);
                    DicBaseConnectOK[BaseID] = o;
                    Program.SDK.DicBaseConnect.Remove(o.BaseID);
                    Program.SDK.DicBaseConnect[BaseID] = o;
                    o.BaseID = BaseID;
                    // The status text includes the base number, so it is rebuilt when the selected
                    // base is renumbered.
                    if (rbt.Checked) ShowTssBaseConnect(1);
                }
                o.BaseChannel = BaseChannel;
                o.KeyIDMin = KeyIDMin;
                o.KeyIDMax = KeyIDMax;
                o.RFPower = RFPower;
            });
        }
        private void BaseMng_BasicFeatureStatus(string BaseTag, int KeyReportMode, int KeyOffTime, int BackLightMode, int BuzzerMode, int CommitMode)
        {
            UpdateBasePar(BaseTag, o =>
            {
                o.KeyReportMode = KeyReportMode;
                o.KeyOffTime = KeyOffTime;
                o.BackLightMode = BackLightMode;
                o.BuzzerMode = BuzzerMode;
                o.CommitMode = CommitMode;
            });
        }
        private void BaseMng_ModelInfoStatus(string BaseTag, int HModel, string HVer, string SVer, string HSerial)
        {
            UpdateBasePar(BaseTag, o =>
            {
                o.HModel = HModel;
                o.HVer = HVer;
                o.SVer = SVer;
                o.HSerial = HSerial;
                // The model string is derived from the model number by the SDK; `ShowBasePar`
                // enables model-specific features from it.
                o.BaseType = MySDK.GetBaseType(HModel);
            });
        }
        private void BaseMng_BaseMatchCodeStatus(string BaseTag, string MatchCode)
        {
            UpdateBasePar(BaseTag, o => o.MatchCode = MatchCode);
        }
        private void BaseMng_AddConfigStatus(string BaseTag, int MatchMode, string BaseName, string TcpIPAddress, string TcpSubnetMask, string TcpGatewayAddress, string TcpMACAddress)
        {
            UpdateBasePar(BaseTag, o =>
            {
                o.MatchMode = MatchMode;
                o.BaseName = BaseName;
                o.TcpIPAddress = TcpIPAddress;
                o.TcpSubnetMask = TcpSubnetMask;
                o.TcpGatewayAddress = TcpGatewayAddress;
                o.TcpMACAddress = TcpMACAddress;
            });
        }
        private void BaseMng_WiFiStatus(string BaseTag, string RouterName, string RouterPwd)
        {
            UpdateBasePar(BaseTag, o =>
            {
                o.RouterName = RouterName;
                o.RouterPwd = RouterPwd;
            });
        }
        private void BaseMng_MultichannelStatus(string BaseTag, bool EnabledRelay, bool EnabledKeypadApplyRelay, int ChannelNumber, int Channel1, int Channel2, int Channel3, int Channel4)
        {
            UpdateBasePar(BaseTag, o =>
            {
                o.EnabledRelay = EnabledRelay;
                o.EnabledKeypadApplyRelay = EnabledKeypadApplyRelay;
                o.ChannelNumber = ChannelNumber;
                o.Channel1 = Channel1;
                o.Channel2 = Channel2;
                o.Channel3 = Channel3;
                o.Channel4 = Channel4;
            });
        }
        private void BaseMng_EnabledHomeworkStatus(string BaseTag, int Homework)
        {
            UpdateBasePar(BaseTag, o => o.Homework = Homework);
        }
        private static decimal NumVal(NumericUpDown num, int val)
        {
            // Clamps into the control's range before assignment, so an out-of-range value never
            // reaches `Value`. For example, 255 with range 1–60 gives 60.
            return Math.Max(num.Minimum, Math.Min(num.Maximum, val));
        }
        /// <summary>
        /// 选中的基站：显示其参数，按型号启用TCP/IP、WiFi、多通道设置
        /// </summary>
        private void ShowBasePar(BasePar o)
        {
            // Only the selected connected base is painted; replies for other bases update their
            // `BasePar` silently.
            if (o != GetBaseValShow()) return;
            this.IsReadPar = true;
            lblBaseID.Text = o.BaseID.ToString();
            lblBaseChannel.Text = o.BaseChannel.ToString();
            lblBaseSN.Text = o.HSerial;
            lblTcpIPAddress.Text = o.TcpIPAddress;
            lblTcpSubnetMask.Text = o.TcpSubnetMask;
            lblTcpGatewayAddress.Text = o.TcpGatewayAddress;
            lblRouterName.Text = o.RouterName;
            lblRouterPwd.Text = o.RouterPwd;
            // Match modes above 3 mean serial-number identification and are offset by 3. For
            // example, 5 gives mm 2 (free matching) with the serial-number option checked. mm 3
            // means off, 2 free, and any other value on.
            int mm = o.MatchMode > 3 ? o.MatchMode - 3 : o.MatchMode;
            (mm == 3 ? rbtMatchOff : mm == 2 ? rbtMatchFree : rbtMatchOn).Checked = true;
            (o.MatchMode > 3 ? rbtSNKey : rbtIDKey).Checked = true;
            (new RadioButton[] { rbtKeyReportModeOff, rbtKeyReportModeOnWait, rbtKeyReportModeOnVoting, rbtKeyReportModeOn })[Math.Min(3, o.KeyReportMode)].Checked = true;
            (o.KeyOffTime == 0 ? rbtKeyOffTimeDefault : o.KeyOffTime == 255 ? rbtKeyOffTimeNever : rbtKeyOffTimeDelay).Checked = true;
            // Report and backlight modes index a four-button array, with values above 3 capped to
            // the last button. Off-time 0 means default, 255 means never, and any other value is a
            // delay, whose field is editable only in that case.
            numKeyOffTimeVal.Enabled = rbtKeyOffTimeDelay.Checked;
            numKeyOffTimeVal.Value = NumVal(numKeyOffTimeVal, o.KeyOffTime);
            (new RadioButton[] { rbtBackLightModeOff, rbtBackLightModeOnPress, rbtBackLightModeOnSubmit, rbtBackLightModeOn })[Math.Min(3, o.BackLightMode)].Checked = true;
            (o.BuzzerMode == 0 ? rbtBuzzerModeOff : rbtBuzzerModeOn).Checked = true;
            (o.CommitMode == 0 ? rbtCommitModePressOK : rbtCommitModeAuto).Checked = true;
            (o.Homework == 0 ? rbtHomeworkOff : rbtHomeworkOn).Checked = true;
            numMultiChannelCount.Value = NumVal(numMultiChannelCount, o.ChannelNumber);
            numMultiChannel1.Value = NumVal(numMultiChannel1, o.Channel1);
            numMultiChannel2.Value = NumVal(numMultiChannel2, o.Channel2);
            numMultiChannel3.Value = NumVal(numMultiChannel3, o.Channel3);
            numMultiChannel4.Value = NumVal(numMultiChannel4, o.Channel4);
            // The feature groups are enabled once a reply has been painted.
            foreach (Control c in new Control[] { grpKeyReportMode, grpKeyOffTime, grpBackLightMode, grpBuzzerMode, grpCommitMode, grpHomework })
                c.Enabled = true;
            // A model string ending in "T" enables the TCP/IP settings, and one ending in "W"
            // enables the WiFi tab. Multi-channel and serial-number identification are enabled
            // only for the exact model strings listed.
            grpTCPSet.Enabled = o.BaseType.EndsWith("T");
            tabWiFiSet.Enabled = o.BaseType.EndsWith("W");
            tabMultiChannel.Enabled = o.BaseType == "EA4000T" || o.BaseType == "EA4300T";
            IDModeSupportSN = o.BaseType == "EA5000T" || o.BaseType == "EA5100T" || o.BaseType == "EA3100";
            tssBaseType.Text = o.BaseType;
            ShowTssBaseChannel();
            ShowTssMatchCode();
            ShowTssHSerial();
            ShowTssTcpIPAddress();
            ShowTssTcpMACAddress();
            ShowRbtSNKeyText();
            ShowEditTitles();
            this.IsReadPar = false;
        }
        /// <summary>
        /// 可双击修改的组标题：已连接时提示双击修改，型号不支持时提示不支持
        /// </summary>
        private void ShowEditTitles()
        {
            // Titles carry no hint while not connected. When connected, the edit hint is shown if
            // the group and its parent are both enabled; otherwise the title says the feature is
            // not supported, which covers groups on a disabled tab.
            foreach (GroupBox grp in new GroupBox[] { grpBaseID, grpBaseChannel, grpTCPSet, grpWiFiNamePwd })
                ShowGrpEditInfo(grp, ConnectState != 1 ? "" : grp.Enabled && grp.Parent.Enabled ? LanText.EditInfoStart : LanText.FunctionNotSupport);
        }
        /// <summary>
        /// 可修改的组标题：译文标题 + 提示
        /// </summary>
        private void ShowGrpEditInfo(GroupBox grp, string info)
        {
            // The fallback title comes from the group's `Tag`, not its current `Text`, so a hint
            // added earlier is never appended twice.
            grp.Text = MyLanguage.ReadString(this.Name, grp.Name, grp.Tag + "") + info;
        }
        /// <summary>
        /// 同频点冲突：提示一次，“是”换到空闲频点，“否”不再提示
        /// </summary>
        private void BaseMng_BaseChannelSame(string BaseTag, int BaseChannel)
        {
            if (IsShowChannelSame) return;
            IsShowChannelSame = true;
            if (TmrChannelSame == null)
            {
                TmrChannelSame = new System.Windows.Forms.Timer();
                TmrChannelSame.Tick += new EventHandler(TmrChannelSame_Tick);
            }
            // The prompt is deferred through a 100 ms one-shot timer, and the base tag travels in
            // the timer's `Tag`.
            TmrChannelSame.Tag = BaseTag;
            TmrChannelSame.Interval = 100;
            TmrChannelSame.Start();
        }
        private void TmrChannelSame_Tick(object sender, EventArgs e)
        {
            TmrChannelSame.Stop();
            if (MessageBox.Show(LanText.ChannelInterference, this.Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            // The block is lifted only after "Yes"; after "No" the flag stays set and later
            // conflicts are ignored.
            IsShowChannelSame = false;
            BasePar o = GetBaseParOfTag(TmrChannelSame.Tag + "");
            if (o == null) return;
            // Picks the lowest channel from 1 to 32 that no connected base uses. For example,
            // bases on channels 1 and 3 give 2. The base keeps its ID, key range and power.
            int channel = Enumerable.Range(1, 32).First(c => !DicBaseConnectOK.Values.Any(b => b.BaseChannel == c));
            Program.SDK.BaseMng.SetConfig(o.BaseID, o.BaseID, channel, o.KeyIDMin, o.KeyIDMax, o.RFPower);
        }
        /// <summary>
        /// 帮助：显示鼠标所在设置框的帮助
        /// </summary>
        private void tmrHelp_Tick(object sender, EventArgs e)
        {
            string help = LanText.HelpMouseMove;
            // Walks down from the form to the deepest visible control under the cursor. Each level
            // with a help entry replaces the text, so the innermost group or tab with help wins,
            // and the default text remains when none has help.
            for (Control c = this, child; (child = c.GetChildAtPoint(c.PointToClient(Cursor.Position), GetChildAtPointSkip.Invisible)) != null; c = child)
                help = GetHelp(child.Name) ?? help;
            lblHelp.Text = help;
        }
        private string GetHelp(string name)
        {
            // Help is keyed by control name; names not listed give null, so outer help or the
            // default stays.
            switch (name)
            {
                case "grpBaseConnect": return LanText.HelpBaseConnect;
                case "grpBaseID": return LanText.HelpBaseID;
                case "grpBaseChannel": return LanText.HelpBaseChannel;
                case "grpBaseSN": return LanText.HelpBaseSN;
                case "grpMatchMode": return LanText.HelpMatchMode;
                case "grpIDMode": return LanText.HelpIDMode;
                case "grpTCPSet": return LanText.HelpTCPSet;
                case "grpKeypadIDWrite": return LanText.HelpKeypadIDWrite;
                case "grpKeypadInfo": return LanText.HelpKeypadInfo;
                case "grpKeypadPowerOff": return LanText.HelpKeypadPowerOff;
                case "tabMatch": return LanText.HelpMatch;
                case "tabBaseBackup": return LanText.HelpBaseBackup;
                case "grpWiFiNamePwd": return LanText.HelpWiFiSet;
                case "pnlBaseRadioButton": return LanText.HelpBaseRadioButton;
                case "grpKeyReportMode": return LanText.HelpKeyReportMode;
                case "grpKeyOffTime": return LanText.HelpKeyOffTime;
                case "grpBuzzerMode": return LanText.HelpBuzzerMode;
                case "grpBackLightMode": return LanText.HelpBackLightMode;
                case "grpCommitMode": return LanText.HelpCommitMode;
                case "grpHomework": return LanText.HelpHomework;
                case "tabKeypadTest": return LanText.HelpKeypadTest;
            }
            return null;
        }
        #endregion

        private void UpdateLan() {
            // Re-applies every language-dependent text: status, base fields, the serial-number
            // option, the TCP group title and the keypad info labels.
            ShowTssBaseConnect(this.ConnectState);
            if (this.ConnectState == 1)
            {
            // The status bar values are refreshed only while connected.
            ShowTssBaseChannel();
            ShowTssMatchCode();
            ShowTssHSerial();
            ShowTssTcpIPAddress();
            ShowTssTcpMACAddress();
            }
            ShowRbtSNKeyText();
            // A disabled TCP group gets the "not supported" suffix after its translated title.
            if (grpTCPSet.Enabled)
            {
                grpTCPSet.Text = MyLanguage.ReadString(this.Name, "grpTCPSet", grpTCPSet.Text);
            }
            else
                grpTCPSet.Text = MyLanguage.ReadString(this.Name, "grpTCPSet", grpTCPSet.Text) + LanText.FunctionNotSupport;
            string colKeyParName="colKeyParName";
            int row;
            // Each stored row gets the translated label for its parameter name.
            foreach (KeyValuePair<string, int> kp in this.DicKeyParRow)
            {
                row = kp.Value ;
                if (kp.Key == "KeyID")
                    this.dgvKeypadInfo.Rows[row].Cells[colKeyParName].Value =LanText.KeyInfoKeyID;
                if (kp.Key == "HSerial")
                    this.dgvKeypadInfo.Rows[row].Cells[colKeyParName].Value = LanText.KeyInfoHSerial;
                if (kp.Key == "OffTime")
                    this.dgvKeypadInfo.Rows[row].Cells[colKeyParName].Value = LanText.KeyInfoOffTime;
                if (kp.Key == "HModel")
                    this.dgvKeypadInfo.Rows[row].Cells[colKeyParName].Value =  LanText.KeyInfoHModel;
                if (kp.Key == "HVer")
                    this.dgvKeypadInfo.Rows[row].Cells[colKeyParName].Value =  LanText.KeyInfoHVer;
                if (kp.Key == "SVer")
                    this.dgvKeypadInfo.Rows[row].Cells[colKeyParName].Value = LanText.KeyInfoSVer;                    
            }
            // The backup message is shown again from the stored state and the text kept in
            // `txtBackupMsg.Tag`.
            ShowBaseBackupInfo(this.BaseBackupState, this.txtBackupMsg.Tag.ToString());
        }
        
     

    }
}
