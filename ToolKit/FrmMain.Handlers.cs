/*
 * Event handlers for the main window, which configures a connected base station and its keypads by
 * sending commands through Program.SDK. Most setting handlers share one pattern: read the shown
 * base's parameters with GetBaseValShow, replace the one value the control changed, and send the
 * full set back with the rest copied from that snapshot. IsReadPar and IsLoading block sending
 * while controls are being filled in. Keypad read/write loops, voting match and keypad testing are
 * exclusive: starting one stops the others. The file also covers XML backup and restore of base
 * settings, connection settings, and hiding to the tray instead of closing.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Media;
using System.IO;
using LanriRo;
using System.Linq;


namespace ToolKit
{
    public partial class FrmMain : Form
    {
        #region "Load"
        /// <summary>
        /// Double-clicking the channel label opens an inline numeric editor. The EA4000T and
        /// EA4300T types go to the multi-channel tab instead, since their channels are set there.
        /// Nothing happens when no base is shown.
        /// </summary>
        private void lblBaseChannel_DoubleClick(object sender, EventArgs e)
        {
            BasePar o = GetBaseValShow();
            if (o != null)
                switch (o.BaseType)
                {
                    case "EA4000T":
                    case "EA4300T":
                        tabMain.SelectedTab = tabMultiChannel;
                        break;
                    default:
                        ShowEditNum(grpBaseChannel, lblBaseChannel);
                        break;
                }
        }
        private void lblIPAddress_DoubleClick(object sender, EventArgs e)
        {
            ShowEditTxt(grpTCPSet, lblTcpIPAddress);
        }

        private void lblGatewayAddress_DoubleClick(object sender, EventArgs e)
        {
            ShowEditTxt(grpTCPSet, lblTcpGatewayAddress);
        }

        private void lblSubnetMask_DoubleClick(object sender, EventArgs e)
        {
            ShowEditTxt(grpTCPSet, lblTcpSubnetMask);
        }

        private void lblRouterName_DoubleClick(object sender, EventArgs e)
        {
            ShowEditTxt(grpWiFiNamePwd, lblRouterName);
        }

        private void lblRouterPwd_DoubleClick(object sender, EventArgs e)
        {
            ShowEditTxt(grpWiFiNamePwd, lblRouterPwd);
        }

        private void lblBaseID_DoubleClick(object sender, EventArgs e)
        {
            ShowEditNum(grpBaseID, lblBaseID);
        }

        /// <summary>
        /// Enter sends the edited value for the label stored in the editor's Tag, then hides the
        /// editor. Escape hides it without sending. SendEdit must run before HideEdit, because
        /// HideEdit clears the Tag that SendEdit reads.
        /// </summary>
        private void Edit_KeyDown(object sender, KeyEventArgs e)
        {
            Control edit = (Control)sender;
            if (e.KeyCode == Keys.Escape) HideEdit(edit);
            if (e.KeyCode != Keys.Enter) return;
            // Suppressing the key press keeps Enter from also being handled as a normal keystroke
            // by the editor.
            e.SuppressKeyPress = true;
            SendEdit(edit.Tag as Label);
            HideEdit(edit);
        }

        private void Edit_Leave(object sender, EventArgs e)
        {
            HideEdit((Control)sender);
        }

        /// <summary>
        /// The null-Tag check makes this run at most once per edit. When Escape or Enter has
        /// already hidden the editor, a later Leave finds Tag null and returns. After hiding, the
        /// group shows its start-of-edit hint text again.
        /// </summary>
        private void HideEdit(Control edit)
        {
            if (edit.Tag == null) return;
            edit.Tag = null;
            edit.Visible = false;
            ShowGrpEditInfo((GroupBox)edit.Parent, LanText.EditInfoStart);
        }

        /// <summary>
        /// 回车确定：把编辑框的值写入基站
        /// </summary>
        private void SendEdit(Label lbl)
        {
            BasePar o = GetBaseValShow();
            if (o == null || lbl == null) return;
            // The typed text is preferred when it parses. For example, if the text is "12" but
            // Value is still 5, then 12 is passed to NumVal.
            int v = (int)NumVal(numEdit, int.TryParse(numEdit.Text, out v) ? v : (int)numEdit.Value);   // Mono 下键入的数字不一定已写入 Value
            string t = txtEdit.Text.Trim();
            // In SetConfig, the first argument addresses the base by its current ID and the second
            // is the ID to store. Editing the base ID therefore sends the new value second, while
            // editing the channel repeats the current ID.
            if (lbl == lblBaseID) Program.SDK.BaseMng.SetConfig(o.BaseID, v, o.BaseChannel, o.KeyIDMin, o.KeyIDMax, o.RFPower);
            else if (lbl == lblBaseChannel) Program.SDK.BaseMng.SetConfig(o.BaseID, o.BaseID, v, o.KeyIDMin, o.KeyIDMax, o.RFPower);
            else if (lbl == lblTcpIPAddress) Program.SDK.BaseMng.SetIPAddress(o.BaseID, t);
            else if (lbl == lblTcpSubnetMask) Program.SDK.BaseMng.SetSubnetMask(o.BaseID, t);
            else if (lbl == lblTcpGatewayAddress) Program.SDK.BaseMng.SetGatewayAddress(o.BaseID, t);
            else if (lbl == lblRouterPwd && t.Length > 0 && t.Length < 8) MessageBox.Show(LanText.HelpWiFiSet);
            else if (lbl == lblRouterName) Program.SDK.BaseMng.SetWiFi(o.BaseID, t, o.RouterPwd);
            else if (lbl == lblRouterPwd) Program.SDK.BaseMng.SetWiFi(o.BaseID, o.RouterName, t);
        }

        /// <summary>
        /// Saves the connect mode (2 for TCP, 1 for the other button) and reconnects at once. The
        /// IP box is enabled only for TCP. During loading, only the enable state is updated.
        /// </summary>
        private void rbtConnectMode_CheckedChanged(object sender, EventArgs e)
        {
            txtConnectIPAddress.Enabled = rbtConnectTCP.Checked;
            if (IsLoading) return;
            Properties.Settings.Default.BaseConnectMode = rbtConnectTCP.Checked ? 2 : 1;
            Properties.Settings.Default.Save();
            btnConnect_Click(null, null);
        }
        #endregion
        #region "Connect"
        /// <summary>
        /// Stops any running command, turns the base ID text into a comma-joined ID list, and
        /// connects by TCP or by the other mode. An empty list means no IDs were given. For TCP
        /// that connects to the single IP address; otherwise it connects with an empty ID string.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            StopCmd("");
            List<int> l = MyNumList.GetNumRange(txtConnectBaseID.Text, MaxBaseCount);
            string sids = string.Join(",", l);

            if (rbtConnectTCP.Checked)
                if (sids.Length > 0) Program.SDK.BaseConnect(sids, txtConnectIPAddress.Text);
                else Program.SDK.BaseConnectIPOne(txtConnectIPAddress.Text, "");
            else
                if (sids.Length > 0) Program.SDK.BaseConnect(sids,false);
                else Program.SDK.BaseConnect("",false);
            // Marks the connection as wanted, shows the connecting state, clears the base info
            // panel and rebuilds the per-base radio buttons from the same ID list.
            IsDisConnect = false;
            ShowTssBaseConnect(2);
            ClearBaseInfo(LanText.BaseIsConnecting, false);
            InitBaseRadioButton(sids);
        }

        private void btnDisConnect_Click(object sender, EventArgs e)
        {
            IsDisConnect = true;
            Program.SDK.BaseDisConnect();
            ClearBaseInfo(LanText.ConnectIsColse, false);
            
            // The loop runs over a copy of the keys, so changes to DicBaseRadioButton during
            // SetBaseRadioButtonState cannot break the enumeration.
            List<int> lst = DicBaseRadioButton.Keys.ToList();
            foreach (int bid in lst)
            {
                SetBaseRadioButtonState(bid, false);
            }
        }
        #endregion
        #region "控制/投票匹配"
        /// <summary>
        /// Encodes the match option as 1 to 6. The default is 1, free is 2 and off is 3, and the
        /// serial-number key option adds 3. For example, off plus SN key gives 3 + 3 = 6. Values 3
        /// and 6 are the ones that backup and import treat as control mode.
        /// </summary>
        private int GetMatchMode()
        {
            int i = 1;
            if (rbtMatchOff.Checked) i = 3;
            else if (rbtMatchFree.Checked) i = 2;
            if (rbtSNKey.Checked) i += 3;
            return i;
        }

        /// <summary>
        /// Sends the new match mode along with the unchanged base name whenever any match radio
        /// button changes, unless parameters are being read.
        /// </summary>
        private void MatchMode_CheckedChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                int mm = GetMatchMode();
                Program.SDK.BaseMng.SetAddConfig(o.BaseID, mm, o.BaseName);
            }
        }

        private void btnKeypadIDUp_Click(object sender, EventArgs e)
        {
            numKeypadIDSet.UpButton();
        }

        private void btnKeypadIDDown_Click(object sender, EventArgs e)
        {
            numKeypadIDSet.DownButton();
        }
        #endregion
        #region "手持机应用定制/查询"
        /// <summary>
        /// Writes the keypad ID and power-off time from the numeric boxes. The timer calls this
        /// repeatedly during a write loop. The read-ID label is cleared only on a single manual
        /// write, so results keep building up during a loop.
        /// </summary>
        private void btnKeypadWrite_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, true)) return;
            if (!tmrReadWriteKey.Enabled)
            {
                lblKeypadIDRead.Text = "";
            }
            Program.SDK.KeyMng.SetConfig((int)numKeypadIDSet.Value, (int)numOffTimeSet.Value);
        }
        /// <summary>
        /// Each timer tick repeats the write (mode 1) or the read (mode 2). Any other mode does
        /// nothing.
        /// </summary>
        private void TmrReadWriteKey_Tick(object sender, EventArgs e)
        {
            if (KeypadReadWriteMode == 1) btnKeypadWrite_Click(null, null);
            else if (KeypadReadWriteMode == 2) btnKeypadRead_Click(null, null);
        }
        /// <summary>
        /// Switches the keypad loop: 0 stops, 1 writes every 200 ms and 2 reads every 300 ms. The
        /// timer is always stopped first, so a mode change never leaves the old loop running.
        /// </summary>
        private void StartKeypadReadWrite(int mode)
        {
            tmrReadWriteKey.Stop();
            tmrReadWriteKey.Enabled = false;
            KeypadReadWriteMode = mode;

            // Starting a loop first stops voting, stops matching if it is running (a disabled
            // start button means a match is active) and stops an open keypad test. Only one of
            // these uses the keypads at a time.
            if (mode > 0)
            {
                StopVoteServer();
                if (!btnStartMatch.Enabled) StartMatch(false);
                if (FmKeyTest != null && ! FmKeyTest.IsDisposed) FmKeyTest.StopTest();
            }

            // During a loop, only that loop's Stop button is enabled. With mode 0, both Start
            // buttons are enabled and both Stop buttons disabled.
            if (mode == 1)
            {
                tmrReadWriteKey.Interval = 200;
                tmrReadWriteKey.Enabled = true;
                btnKeypadWriteStop.Enabled = true;
                btnKeypadWriteStart.Enabled = !btnKeypadWriteStop.Enabled;
                btnKeypadReadStart.Enabled = btnKeypadWriteStart.Enabled;
                btnKeypadReadStop.Enabled = btnKeypadWriteStart.Enabled;
            }
            else if (mode == 2)
            {
                tmrReadWriteKey.Interval = 300;
                tmrReadWriteKey.Enabled = true;
                btnKeypadReadStop.Enabled = true;
                btnKeypadReadStart.Enabled = !btnKeypadReadStop.Enabled;
                btnKeypadWriteStart.Enabled = btnKeypadReadStart.Enabled;
                btnKeypadWriteStop.Enabled = btnKeypadReadStart.Enabled;
            }
            else
            {
                btnKeypadWriteStart.Enabled = true;
                btnKeypadWriteStop.Enabled = !btnKeypadWriteStart.Enabled;
                btnKeypadReadStart.Enabled = btnKeypadWriteStart.Enabled;
                btnKeypadReadStop.Enabled = !btnKeypadReadStart.Enabled;
            }
        }

        private void btnKeypadWriteStart_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, true)) return;
            StartKeypadReadWrite(1);
            btnKeypadWriteStop.Focus();
        }

        private void btnKeypadWriteStop_Click(object sender, EventArgs e)
        {
            StartKeypadReadWrite(0);
            btnKeypadWriteStart.Focus();
        }

        private void ClearKeypadInfo()
        {
            // Blanks only the value column (index 1) and keeps the row labels.
            foreach (DataGridViewRow row in dgvKeypadInfo.Rows) row.Cells[1].Value = "";
        }
        /// <summary>
        /// Requests both the model info and the configuration from the keypads. The table is
        /// cleared only on a single manual read, not on each timer tick.
        /// </summary>
        private void btnKeypadRead_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, true)) return;
            if (!tmrReadWriteKey.Enabled) ClearKeypadInfo();
            Program.SDK.KeyMng.GetModelInfo();
            Program.SDK.KeyMng.GetConfig();
        }

        private void btnKeypadReadStart_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, true)) return;
            ClearKeypadInfo();
            StartKeypadReadWrite(2);
            btnKeypadReadStop.Focus();
        }

        private void btnKeypadReadStop_Click(object sender, EventArgs e)
        {
            StartKeypadReadWrite(0);
            btnKeypadReadStart.Focus();
        }

        private void btnKeypadPowerOff_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, true)) return;
            Program.SDK.KeyMng.RemoteOff(0);
        }
        #endregion
        #region "投票匹配"
        /// <summary>
        /// Starting a match first stops voting, any keypad read/write loop and any keypad test.
        /// EA5000T, EA5100T and EA3100 bases use match mode 1 with the begin key ID reset to 0; all
        /// other types use mode 0. The buttons are toggled even when no base is shown.
        /// </summary>
        public void StartMatch(bool start)
        {
            if (start)
            {
                StopVoteServer();
                if (tmrReadWriteKey.Enabled) StartKeypadReadWrite(0);
                if (FmKeyTest != null && !FmKeyTest.IsDisposed) FmKeyTest.StopTest();

                BasePar o = GetBaseValShow();
                if (o != null)
                {
                    switch (o.BaseType)
                    {
                        case "EA5000T":
                        case "EA5100T":
                        case "EA3100":
                            Program.SDK.BaseMng.MatchMode = 1;
                            Program.SDK.BaseMng.MatchBeginKeyID = 0;
                            break;
                        default:
                            Program.SDK.BaseMng.MatchMode = 0;
                            break;
                    }
                    Program.SDK.BaseMng.StartMatch(o.BaseID);
                }
            }
            else
            {
                Program.SDK.BaseMng.StopMatch();
            }
            btnStartMatch.Enabled = !start;
            btnStopMatch.Enabled = !btnStartMatch.Enabled;
        }

        private void btnStartMatch_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, false)) return;
            StartMatch(true);
            btnStopMatch.Focus();
        }

        private void btnStopMatch_Click(object sender, EventArgs e)
        {
            StartMatch(false);
            btnStartMatch.Focus();
        }

        private void btnClearMatch_Click(object sender, EventArgs e)
        {
            ClearMatchRow();
        }
        #endregion
        #region "备份/恢复"
        /// <summary>
        /// State 0 clears the message, 1 shows backup success and 2 shows restore success. A
        /// non-empty path is added after a blank line. Error handlers pass exception text as the
        /// path so it is displayed. The Tag keeps only the path argument.
        /// </summary>
        private void ShowBaseBackupInfo(int state, string path = "")
        {
            BaseBackupState = state;
            if (state == 0) txtBackupMsg.Text = "";
            if (state == 1) txtBackupMsg.Text = LanText.BaseBackupSuccess;
            if (state == 2) txtBackupMsg.Text = LanText.BaseRestoeSuccess;
            if (!string.IsNullOrEmpty(path))
            {
                if (txtBackupMsg.Text.Length > 0) txtBackupMsg.Text += "\r\n\r\n";
                txtBackupMsg.Text += path;
            }
            txtBackupMsg.Tag = path;
        }
        /// <summary>
        /// Exports the shown base's parameters to an XML file the user chooses. The default file
        /// name is the tab caption plus the hardware serial in parentheses. In control modes 3 and
        /// 6, the match code is saved as an empty string.
        /// </summary>
        private void btnExportBase_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, false))
            {
                return;
            }

            try
            {
                BasePar o = GetBaseValShow();
                if (o == null) return;
                btnExportBase.Tag = "";
                SaveFileDialog FilerSave = new SaveFileDialog();
                FilerSave.Filter = "(*.xml)|*.xml";
                // If building the name from the tab caption throws, the file name falls back to a
                // fixed caption with the same serial suffix.
                try
                {
                    FilerSave.FileName = tabBaseBackup.Text + "(" + o.HSerial + ")";
                }
                catch
                {
                    FilerSave.FileName = "Base Backup(" + o.HSerial + ")";
                }
                    
                if (FilerSave.ShowDialog() != DialogResult.OK) return;

                string baseParPath = FilerSave.FileName;
                BaseParBackup bpb = new BaseParBackup();

                bpb.BaseBackupTime = DateTime.Now.ToString();

                bpb.BaseID = o.BaseID;
                bpb.BaseChannel = o.BaseChannel;
                bpb.KeyIDMin = o.KeyIDMin;
                bpb.KeyIDMax = o.KeyIDMax;
                bpb.RFPower = o.RFPower;

                bpb.KeyReportMode = o.KeyReportMode;
                bpb.KeyOffTime = o.KeyOffTime;
                bpb.BackLightMode = o.BackLightMode;
                bpb.BuzzerMode = o.BuzzerMode;
                bpb.CommitMode = o.CommitMode;


                bpb.HSerial = o.HSerial;
                bpb.HModel = o.HModel;
                bpb.HVer = o.HVer;
                bpb.SVer = o.SVer;

                bpb.TcpIPAddress = o.TcpIPAddress;
                bpb.TcpSubnetMask = o.TcpSubnetMask;
                bpb.TcpGatewayAddress = o.TcpGatewayAddress;
                bpb.TcpMACAddress = o.TcpMACAddress;

                bpb.MatchMode = o.MatchMode;
                if (bpb.MatchMode == 3 || bpb.MatchMode == 6)  //控制模式不保存密匙
                    bpb.MatchCode = "";
                else
                    bpb.MatchCode = o.MatchCode;
                bpb.BaseName = o.BaseName;

                LanriRo.MySerializer.SerializerToFile(bpb, baseParPath);
                ShowBaseBackupInfo(1, baseParPath);
            }
            catch (Exception ex) { ShowBaseBackupInfo(0, ex.ToString()); }
        }

        /// <summary>
        /// Restores settings from an XML backup to the shown base. This requires the USB connect
        /// mode. Settings are sent one command at a time with 100 ms pauses. The import button
        /// stays disabled until the sequence ends, whether it succeeds or throws.
        /// </summary>
        private void btnImportBase_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, false)) return;
            if (!rbtConnectUSB.Checked)
            {
                MessageBox.Show(LanText.BaseBackupNeedUSBConnect);
                return;
            }

            BasePar o = GetBaseValShow();
            if (o == null) return;
            try
            {
                OpenFileDialog FilerOpen = new OpenFileDialog();
                FilerOpen.Filter = "(*.xml)|*.xml";
                if (FilerOpen.ShowDialog() != DialogResult.OK) return;
                string baseParPath = FilerOpen.FileName;
                if (!File.Exists(baseParPath)) return;
          
                BaseParBackup bpb = MySerializer.DisSerializerFromFile<BaseParBackup>(baseParPath);
                btnImportBase.Enabled = false;
                try
                {
                    StopCmd("");
                    int baseid = o.BaseID;
                    // Every command here addresses the base by its current ID. SetConfig, which
                    // stores the backed-up base ID, is sent last so the earlier commands still
                    // reach the base under the ID it had.
                    Program.SDK.BaseMng.SetAddConfig(baseid, bpb.MatchMode, bpb.BaseName);
                    Program.Delay(100);

                    // In control modes 3 and 6 no match code is sent, matching the export, which
                    // stores none for them. An empty saved code is also skipped.
                    if ((bpb.MatchMode != 3) && (bpb.MatchMode != 6)) //控制模式不执行
                    {
                        if (!string.IsNullOrEmpty(bpb.MatchCode))
                        {
                            Program.SDK.BaseMng.SetBaseMatchCode(baseid, bpb.MatchCode);
                            Program.Delay(100);
                        }
                    }
                
                
                    Program.SDK.BaseMng.SetBasicFeature(baseid, bpb.KeyReportMode, bpb.KeyOffTime, bpb.BackLightMode, bpb.BuzzerMode, bpb.CommitMode);
                    Program.Delay(100);
                    
                    // TCP addresses are restored only when the TCP group is enabled for this base.
                    // Each empty address is skipped.
                    if (grpTCPSet.Enabled)
                    {
                        if (!string.IsNullOrEmpty(bpb.TcpIPAddress))
                        {
                            Program.SDK.BaseMng.SetIPAddress(baseid, bpb.TcpIPAddress);
                            Program.Delay(100);
                        }

                        if (!string.IsNullOrEmpty(bpb.TcpSubnetMask))
                        {
                            Program.SDK.BaseMng.SetSubnetMask(baseid, bpb.TcpSubnetMask);
                            Program.Delay(100);
                        }
                        
                        if (!string.IsNullOrEmpty(bpb.TcpGatewayAddress))
                        {
                            Program.SDK.BaseMng.SetGatewayAddress(baseid, bpb.TcpGatewayAddress);
                            Program.Delay(100);
                        }
                    }

                    //channel num key_Num_Min key_Num_Max rf_power
                    Program.SDK.BaseMng.SetConfig(baseid, bpb.BaseID, bpb.BaseChannel, bpb.KeyIDMin, bpb.KeyIDMax, bpb.RFPower);
                    ShowBaseBackupInfo(2, "");
                }
                catch (Exception ex) { ShowBaseBackupInfo(0, ex.ToString()); }
                btnImportBase.Enabled = true;
            }
            catch (Exception ex) { ShowBaseBackupInfo(0, ex.ToString()); }
        }

        /// <summary>
        /// After confirmation, resets the match code to one derived from the hardware serial: its
        /// last 8 characters, or the serial left-padded with '0' to 8 characters. For example,
        /// "ABC1234567890" gives "34567890", and "1234" gives "00001234".
        /// </summary>
        private void btnRestoreBase_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(LanText.MsgConfirmRestoreBase, this.Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            
            BasePar o = GetBaseValShow();
            if (o == null) return;
            try
            {
                ShowBaseBackupInfo(0, "");
                int baseid = o.BaseID;
                int leg = o.HSerial.Length;
                int leg2 = 8;
                string matchcode = "";
                if (leg > leg2) matchcode = o.HSerial.Substring(leg - leg2);
                else matchcode = o.HSerial.PadLeft(leg2,'0');
                Program.SDK.BaseMng.SetBaseMatchCode(baseid, matchcode);
                Program.Delay(100);
                ShowBaseBackupInfo(2, "");
            }
            catch (Exception ex) { ShowBaseBackupInfo(0, ex.ToString()); }
        }

        private void btnSetMatchCode_Click(object sender, EventArgs e)
        {
            if (IsNotConnectMsg(true, false)) return;

        }
        #endregion

        /// <summary>
        /// Saves the connect IP address on every text change, except while loading.
        /// </summary>
        private void txtTCP_TextChanged(object sender, EventArgs e)
        {
            if (IsLoading) return;
            Properties.Settings.Default.BaseConnectIPAdd = txtConnectIPAddress.Text;
            Properties.Settings.Default.Save();
        }

        private void txtConnectBaseID_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.BaseConnectID = txtConnectBaseID.Text;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The keypad test tab opens a separate window instead of showing a page. Selection goes
        /// back to the previous tab, and that change re-enters this handler through the else
        /// branch. The window stays on top only while the operate tab is selected.
        /// </summary>
        private void tabMain_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            if (tabMain.SelectedTab == tabKeypadTest)
            {
                if (FmKeyTest == null || FmKeyTest.IsDisposed) FmKeyTest = new FrmKeypadTest();
                tabMain.SelectedIndex = PreSelTab;
                FmKeyTest.Show();
                FmKeyTest.Activate();
            }
            else
            {
                PreSelTab = tabMain.SelectedIndex;
                this.TopMost = (tabMain.SelectedTab.Name == tabOprate.Name);
            }

        }

        /// <summary>
        /// Disables all five basic-feature groups after any one feature change is sent, so no
        /// further feature edits can be made from them.
        /// </summary>
        private void DisabledSetBasicFeature()
        {
            grpKeyReportMode.Enabled = false;
            grpKeyOffTime.Enabled = false;
            grpBackLightMode.Enabled = false;
            grpBuzzerMode.Enabled = false;
            grpCommitMode.Enabled = false;
        }

        /// <summary>
        /// Maps the report-mode radio buttons to 0 (off), 1 (on-wait), 2 (on-voting) and 3 (on).
        /// The other four basic features are sent unchanged from the snapshot.
        /// </summary>
        private void KeyReportMode_CheckedChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                int i = 0;
                if (rbtKeyReportModeOff.Checked) i = 0;
                else if (rbtKeyReportModeOnWait.Checked) i = 1;
                else if (rbtKeyReportModeOnVoting.Checked) i = 2;
                else if (rbtKeyReportModeOn.Checked) i = 3;
                Program.SDK.BaseMng.SetBasicFeature(o.BaseID, i, o.KeyOffTime, o.BackLightMode, o.BuzzerMode, o.CommitMode);
                DisabledSetBasicFeature();
            }
        }

        /// <summary>
        /// The minutes box is editable only for the delay option. Choosing default, never or delay
        /// sets the box to 0, 255 or 10. That change raises numKeyOffTimeVal_ValueChanged, which
        /// sends the value. If the box already holds that number, no event fires and nothing is
        /// sent.
        /// </summary>
        private void KeyOffTime_CheckedChanged(object sender, EventArgs e)
        {
            numKeyOffTimeVal.Enabled = rbtKeyOffTimeDelay.Checked;
            if (IsReadPar) return;
            if (rbtKeyOffTimeDefault.Checked) numKeyOffTimeVal.Value = 0;
            else if (rbtKeyOffTimeNever.Checked) numKeyOffTimeVal.Value = 255;
            else if (rbtKeyOffTimeDelay.Checked) numKeyOffTimeVal.Value = 10;
        }

        /// <summary>
        /// Sends the box value as the key off time, with the other basic features taken from the
        /// snapshot.
        /// </summary>
        private void numKeyOffTimeVal_ValueChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                int i = (int)numKeyOffTimeVal.Value;
                Program.SDK.BaseMng.SetBasicFeature(o.BaseID, o.KeyReportMode, i, o.BackLightMode, o.BuzzerMode, o.CommitMode);
                DisabledSetBasicFeature();
            }
        }


        /// <summary>
        /// Maps the backlight buttons to 0 (off), 1 (on press), 2 (on submit) and 3 (always on).
        /// </summary>
        private void BackLightMode_CheckedChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                int i = 0;
                if (rbtBackLightModeOff.Checked) i = 0;
                else if (rbtBackLightModeOnPress.Checked) i = 1;
                else if (rbtBackLightModeOnSubmit.Checked) i = 2;
                else if (rbtBackLightModeOn.Checked) i = 3;
                Program.SDK.BaseMng.SetBasicFeature(o.BaseID, o.KeyReportMode, o.KeyOffTime, i, o.BuzzerMode, o.CommitMode);
                DisabledSetBasicFeature();
            }
        }

        /// <summary>
        /// Sends buzzer 0 for off and 1 for on.
        /// </summary>
        private void BuzzerMode_CheckedChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                int i = 0;
                if (rbtBuzzerModeOff.Checked) i = 0;
                else if (rbtBuzzerModeOn.Checked) i = 1;
                Program.SDK.BaseMng.SetBasicFeature(o.BaseID, o.KeyReportMode, o.KeyOffTime, o.BackLightMode, i, o.CommitMode);
                DisabledSetBasicFeature();
            }
        }

        /// <summary>
        /// Commit mode defaults to 1 (auto) and is 0 only when press-OK is checked.
        /// </summary>
        private void CommitMode_CheckedChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                int i = 1;
                if (rbtCommitModePressOK.Checked) i = 0;
                else if (rbtCommitModeAuto.Checked) i = 1;
                Program.SDK.BaseMng.SetBasicFeature(o.BaseID, o.KeyReportMode, o.KeyOffTime, o.BackLightMode, o.BuzzerMode, i);
                DisabledSetBasicFeature();
            }
        }

        /// <summary>
        /// Sends the homework flag (0 off, 1 on) through its own command and disables only the
        /// homework group.
        /// </summary>
        private void Homework_CheckedChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                int i = 0;
                if (rbtHomeworkOff.Checked) i = 0;
                else if (rbtHomeworkOn.Checked) i = 1;
                Program.SDK.BaseMng.SetEnabledHomework(o.BaseID, i);
                grpHomework.Enabled = false;
            }
        }

        /// <summary>
        /// Keeps the base radio button panel 3 pixels to the right of the connection-state label as
        /// the label's width changes.
        /// </summary>
        private void lblBaseConnState_Resize(object sender, EventArgs e)
        {
            pnlBaseRadioButton.Left = lblBaseConnState.Right+3;
        }




        #region Notify Form Operate
        /// <summary>
        /// Brings the window back from the tray. It is shown in the taskbar again and restored from
        /// minimized.
        /// </summary>
        private void ShowForm()
        {
            this.ShowInTaskbar = true;
            this.Show();
            if (WindowState == FormWindowState.Minimized)
                this.WindowState = FormWindowState.Normal;
        }


        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowForm();
        }

        /// <summary>
        /// Exit clears RunBack before closing, so FrmMain_FormClosing lets the close proceed
        /// instead of hiding the window.
        /// </summary>
        private void menuMain_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Name == this.showToolStripMenuItem.Name)
            {

                ShowForm();
            }
            if (e.ClickedItem.Name == this.exitToolStripMenuItem.Name)
            {
                Program.RunBack = false;
                this.Close();
            }
        }

        /// <summary>
        /// While RunBack is set, closing only hides the window to the tray and the close is
        /// cancelled.
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Program.RunBack)
            {
                this.Hide();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Minimizing hides the window, leaving only the tray icon.
        /// </summary>
        private void FrmMain_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized) this.Hide();
        }
        #endregion
        #region 多通道配置
        /// <summary>
        /// Each multi-channel handler sends the full multichannel set: the relay flags, the channel
        /// count and four channels. Only the control that changed is replaced; everything else is
        /// copied from the snapshot.
        /// </summary>
        private void numMultiChannelCount_ValueChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                Program.SDK.BaseMng.SetMultichannel(o.BaseID, o.EnabledRelay, o.EnabledKeypadApplyRelay,(int)numMultiChannelCount.Value,o.Channel1,o.Channel2,o.Channel3,o.Channel4);
            }
        }
        private void numMultiChannel1_ValueChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                Program.SDK.BaseMng.SetMultichannel(o.BaseID, o.EnabledRelay, o.EnabledKeypadApplyRelay,o.ChannelNumber, (int)numMultiChannel1.Value, o.Channel2, o.Channel3, o.Channel4);
            }
        }

        private void numMultiChannel2_ValueChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                Program.SDK.BaseMng.SetMultichannel(o.BaseID, o.EnabledRelay, o.EnabledKeypadApplyRelay, o.ChannelNumber, o.Channel1, (int)numMultiChannel2.Value, o.Channel3, o.Channel4);
            }
        }

        private void numMultiChannel3_ValueChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                Program.SDK.BaseMng.SetMultichannel(o.BaseID, o.EnabledRelay, o.EnabledKeypadApplyRelay, o.ChannelNumber, o.Channel1, o.Channel2, (int)numMultiChannel3.Value, o.Channel4);
            }
        }

        private void numMultiChannel4_ValueChanged(object sender, EventArgs e)
        {
            if (IsReadPar) return;
            BasePar o = GetBaseValShow();
            if (o != null)
            {
                Program.SDK.BaseMng.SetMultichannel(o.BaseID, o.EnabledRelay, o.EnabledKeypadApplyRelay, o.ChannelNumber, o.Channel1, o.Channel2, o.Channel3, (int)numMultiChannel4.Value);
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer's component container, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
