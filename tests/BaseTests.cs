/*
 * Tests the main window's base settings against simulated bases. Every test goes through Select,
 * which connects a TORTENIX_BASES-style list with App.Connect, waits until every base's radio is
 * green, checks one radio and waits for that base's labels, then returns the SimBase that the
 * asserts compare with. Each control is read and set through Ui.Get and Ui.Run, the same way App
 * created the window. All tests share that one window and Device.Bases, so some of them put
 * settings back at their end, or reconnect in finally, for the tests that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanriRo;
using ToolKit;
using TorteNix;
using Xunit;

namespace Tests
{
    /// <summary>The settings of the selected base: read, shown, edited, backed up and restored.</summary>
    public class BaseTests
    {
        /// <summary>
        /// Returns the Text of the window field with this name, read through Ui.Get like every
        /// other control here.
        /// </summary>
        static string Text(string control)
        {
            return Ui.Get(() => App.C<Control>(control).Text);
        }

        static bool Checked(string radio)
        {
            return Ui.Get(() => App.C<RadioButton>(radio).Checked);
        }

        /// <summary>Connects the bases and selects one; waits until its values are shown.</summary>
        static SimBase Select(string bases, int id)
        {
            // With a list, the IDs box gets the list's keys joined by commas, so "1:B1,2:B9" asks
            // for "1,2", exactly the bases the list built.
            if (bases == null) App.Click("btnConnect");     // the same bases, as they were left
            else App.Connect(bases, string.Join(",", Device.ParseBases(bases).Keys));
            // Counts green radios against Device.Bases, so the wait ends only when every simulated
            // base is online.
            Ui.Wait(() => App.Radios().Count(r => r.Value) == Device.Bases.Count, "the bases online");
            // Checking the base's radio is what selects it, and the window then shows that base's
            // values.
            Ui.Run(() => App.C<Dictionary<int, RadioButton>>("DicBaseRadioButton")[id].Checked = true);
            SimBase b = Device.Bases[id];
            // Three labels are waited on together, so values still shown from the base selected
            // before are not taken for this one's.
            Ui.Wait(() => Text("lblBaseSN") == b.HSerial && Text("lblTcpIPAddress") == b.TcpIPAddress && Text("lblBaseChannel") == b.Channel.ToString(), "base " + id + "'s values");
            return b;
        }

        static void Check(string radio)
        {
            Ui.Run(() => App.C<RadioButton>(radio).Checked = true);
        }

        [Fact]
        public void SelectedBaseShowsItsValuesAndWhatItsTypeSupports()
        {
            // Base 1 is built from "B1" and base 2 from "B9". The asserts expect EA1000 and
            // EA4000T, and the group captions say which settings each type lets the user edit.
            SimBase b1 = Select("1:B1,2:B9", 1);
            Assert.Equal("1", Text("lblBaseChannel"));
            Assert.Equal("EA1000", Ui.Get(() => App.C<ToolStripStatusLabel>("tssBaseType").Text));
            Assert.Equal("Channel: 1", Ui.Get(() => App.C<ToolStripStatusLabel>("tssBaseChannel").Text));
            Assert.Equal("Pairing code: " + b1.MatchCode, Ui.Get(() => App.C<ToolStripStatusLabel>("tssBaseMatchCode").Text));
            Assert.Equal("TCP/IP settings (not supported)", Text("grpTCPSet"));
            Assert.Equal("Base ID (double-click to edit)", Text("grpBaseID"));
            // The EA1000 has the multichannel tab disabled. The EA4000T below enables it but not
            // the WiFi tab.
            Assert.False(Ui.Get(() => App.C<TabPage>("tabMultiChannel").Enabled));

            SimBase b2 = Select("1:B1,2:B9", 2);
            Assert.Equal("EA4000T", Ui.Get(() => App.C<ToolStripStatusLabel>("tssBaseType").Text));
            Assert.Equal("MAC address: " + b2.TcpMACAddress, Ui.Get(() => App.C<ToolStripStatusLabel>("tssBaseMAC").Text));
            Assert.Equal("TCP/IP settings (double-click to edit)", Text("grpTCPSet"));
            Assert.True(Ui.Get(() => App.C<TabPage>("tabMultiChannel").Enabled && !App.C<TabPage>("tabWiFiSet").Enabled));
            // These are the modes shown on selecting: fixed pairing, ID key and automatic commit.
            Assert.True(Checked("rbtMatchOn") && Checked("rbtIDKey") && Checked("rbtCommitModeAuto"));
        }

        [Fact]
        public void DoubleClickEnterChangesBaseIdChannelAndTcpSettings()
        {
            SimBase b = Select("1:B1,2:B9", 2);
            // Edit picks numEdit for an int and txtEdit otherwise, so the ID 5 goes through the
            // number box.
            App.Edit("lblBaseID", 5);
            Ui.Wait(() => Text("lblBaseID") == "5", "the new base ID");
            // The new ID replaces 2 both in the radio list and in the SDK's connected IDs.
            Assert.Equal(new[] { 1, 5 }, App.Radios().Keys.OrderBy(k => k));
            Assert.Equal("1,5", Program.SDK.BaseConnectOkIDs());
            Assert.Equal("Base ID (double-click to edit)", Text("grpBaseID"));

            // Only the gateway, the last of the three edits, is waited for. The asserts after it
            // expect the IP and the mask to be done by then.
            App.Edit("lblTcpIPAddress", "127.0.0.42");
            App.Edit("lblTcpSubnetMask", "255.255.0.0");
            App.Edit("lblTcpGatewayAddress", "127.0.0.2");
            Ui.Wait(() => Text("lblTcpGatewayAddress") == "127.0.0.2", "the new gateway");
            Assert.Equal("127.0.0.42", Text("lblTcpIPAddress"));
            // The mask is checked on the SimBase, so it must have reached the base and not only
            // the label.
            Assert.Equal("255.255.0.0", b.TcpSubnetMask);

            // Reconnects with base 1 alone; Device.Bases is rebuilt from the list, so the base
            // renumbered 5 above is gone.
            Select("1:B1", 1);
            App.Raise("lblBaseChannel", "OnDoubleClick", EventArgs.Empty);
            // While the box is open, the group caption asks for Enter. Escape hides the box and
            // brings the double-click caption back.
            Ui.Run(() => App.C<NumericUpDown>("numEdit").Value = 9);
            Assert.Equal("Channel (Enter to confirm)", Text("grpBaseChannel"));
            App.Raise("numEdit", "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.False(Ui.Get(() => App.C<NumericUpDown>("numEdit").Visible));
            Assert.Equal("Channel (double-click to edit)", Text("grpBaseChannel"));
            // The ID edit goes through the same numEdit box and leaves 5 in it. The next
            // double-click must reload the channel instead.
            App.Edit("lblBaseID", 5);
            Ui.Wait(() => Text("lblBaseID") == "5", "base 1's new ID");
            App.Raise("lblBaseChannel", "OnDoubleClick", EventArgs.Empty);     // the box opens with channel 1, not the 5 typed before
            // Enter on the untouched box confirms channel 1, checked on the base now keyed 5 in
            // Device.Bases.
            App.Raise("numEdit", "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal(1, Device.Bases[5].Channel);
            // Two edits in a row, and 13, typed after 12 was answered, is what the base keeps.
            App.Edit("lblBaseChannel", 12);
            Ui.Wait(() => Text("lblBaseChannel") == "12", "the new channel");
            App.Edit("lblBaseChannel", 13);
            Ui.Wait(() => Text("lblBaseChannel") == "13", "the channel typed next");
            Assert.Equal(13, Device.Bases[5].Channel);
        }

        [Fact]
        public void ModesFeaturesAndHomeworkReachTheBaseAndAreShownBack()
        {
            SimBase b = Select("1:B1", 1);
            // Each check sends one setting. Its group is disabled until the base answers, so
            // waiting for Enabled keeps the commands one after another.
            Check("rbtMatchFree");
            Check("rbtKeyReportModeOnVoting");
            Ui.Wait(() => App.C<GroupBox>("grpKeyReportMode").Enabled, "the answer");
            Check("rbtKeyOffTimeNever");
            Ui.Wait(() => App.C<GroupBox>("grpKeyOffTime").Enabled, "the answer");
            Check("rbtBackLightModeOn");
            Ui.Wait(() => App.C<GroupBox>("grpBackLightMode").Enabled, "the answer");
            Check("rbtBuzzerModeOn");
            Ui.Wait(() => App.C<GroupBox>("grpBuzzerMode").Enabled, "the answer");
            Check("rbtCommitModePressOK");
            Ui.Wait(() => App.C<GroupBox>("grpCommitMode").Enabled, "the answer");
            Check("rbtHomeworkOn");
            // Asserted disabled right after the click, before the answer enables the group again.
            Assert.False(Ui.Get(() => App.C<GroupBox>("grpHomework").Enabled));
            Ui.Wait(() => App.C<GroupBox>("grpHomework").Enabled, "the homework answer");
            // Read back in this order: free pairing 2, voting report 2, never off 255, backlight
            // 3, buzzer 1, commit by OK 0, homework 1.
            Assert.Equal(new[] { 2, 2, 255, 3, 1, 0, 1 }, new[] { b.MatchMode, b.KeyReportMode, b.KeyOffTime, b.BackLightMode, b.BuzzerMode, b.CommitMode, b.Homework });

            // Choosing the delay alone sends 10. Setting the count box to 30 then sends 30.
            Check("rbtKeyOffTimeDelay");
            Ui.Wait(() => b.KeyOffTime == 10, "the delay");
            Ui.Run(() => App.C<NumericUpDown>("numKeyOffTimeVal").Value = 30);
            Ui.Wait(() => b.KeyOffTime == 30, "30 minutes");

            // Select(null, …) clicks Connect again with the same bases, so the window reads every
            // setting back from the base, and all of them must come back.
            Select(null, 1);
            Ui.Wait(() => Checked("rbtMatchFree") && Checked("rbtKeyReportModeOnVoting") && Checked("rbtKeyOffTimeDelay")
                && Checked("rbtBackLightModeOn") && Checked("rbtBuzzerModeOn") && Checked("rbtCommitModePressOK") && Checked("rbtHomeworkOn"), "all shown back");
            Assert.Equal("30", Text("numKeyOffTimeVal"));
            // Puts fixed pairing back, the mode that SelectedBaseShowsItsValues asserts.
            Check("rbtMatchOn");
        }

        [Fact]
        public void MatchModeNumbersCountFixedFreeNoneThenTheSerialModes()
        {
            Select("1:B1", 1);
            // All six pairs are set inside one Ui.Get, with GetMatchMode called after each: On,
            // Free and Off, each with the ID key and then the SN key.
            int[] got = Ui.Get(() => new[] { "rbtMatchOn", "rbtMatchFree", "rbtMatchOff" }.SelectMany(m => new[] { "rbtIDKey", "rbtSNKey" }.Select(k =>
            {
                App.C<RadioButton>(m).Checked = true;
                App.C<RadioButton>(k).Checked = true;
                return (int)Ui.Call(App.Main, "GetMatchMode");
            })).ToArray());
            // The ID-key modes are 1 to 3 and the SN key adds 3, so Free with SN is 2 + 3 = 5.
            Assert.Equal(new[] { 1, 4, 2, 5, 3, 6 }, got);
            // The last pair, Off with SN (6), reached the base too. The two checks after it bring
            // back ID key and fixed pairing, mode 1.
            Ui.Wait(() => Device.Bases[1].MatchMode == 6, "the last mode on the base");
            Check("rbtIDKey");
            Check("rbtMatchOn");
            Ui.Wait(() => Device.Bases[1].MatchMode == 1, "fixed pairing again");
        }

        [Fact]
        public void MultiChannelCountAndChannelsOnAnEA4000T()
        {
            // Base 9 built from "B9" is the EA4000T type, which has multichannel enabled.
            SimBase b = Select("9:B9", 9);
            // On this type, double-clicking the channel brings up the multichannel tab, as the
            // next assert checks.
            App.Raise("lblBaseChannel", "OnDoubleClick", EventArgs.Empty);
            Assert.Same(App.C<TabPage>("tabMultiChannel"), Ui.Get(() => App.C<TabControl>("tabMain").SelectedTab));
            Ui.Run(() => App.C<NumericUpDown>("numMultiChannelCount").Value = 3);
            // The count's answer is waited for in the window's DicBaseConnectOK before channel 3
            // is set.
            Ui.Wait(() => Ui.F<Dictionary<int, BasePar>>(App.Main, "DicBaseConnectOK")[9].ChannelNumber == 3, "the channel count answered");
            Ui.Run(() => App.C<NumericUpDown>("numMultiChannel3").Value = 40);
            Ui.Wait(() => b.Channel3 == 40 && b.ChannelNumber == 3, "channel 3");
            // Reconnecting reads channel 3 back from the base into its box.
            Select(null, 9);
            Assert.Equal("40", Text("numMultiChannel3"));
        }

        [Fact]
        public void WiFiNameAndPasswordOfAWiFiBaseAndAShortPasswordIsRefused()
        {
            // Base 3 built from "BF" has the WiFi tab enabled.
            SimBase b = Select("3:BF", 3);
            Assert.True(Ui.Get(() => App.C<TabPage>("tabWiFiSet").Enabled));
            App.Edit("lblRouterName", "room 101");
            Ui.Wait(() => Text("lblRouterName") == "room 101", "the WiFi name");
            // A 5-character password brings up the WiFi help as a message box and leaves RouterPwd
            // empty on the base. The 8-character one is taken.
            string msg = App.MessageOf(() => App.Edit("lblRouterPwd", "12345"));
            Assert.Equal(LanText.HelpWiFiSet, msg);
            Assert.Equal("", b.RouterPwd);
            App.Edit("lblRouterPwd", "12345678");
            Ui.Wait(() => Text("lblRouterPwd") == "12345678", "the WiFi password");
            // The name is checked on the base only after the password, so both edits reached it.
            Assert.Equal("room 101", b.RouterName);
        }

        [Fact]
        public void BackupExportsImportsAndFactoryRestoreTakesTheCodeFromTheSerial()
        {
            SimBase b = Select("1:B1", 1);
            // A unique temp path keeps each run's export apart. The finally deletes it whatever
            // fails.
            string file = Path.Combine(Path.GetTempPath(), "base" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                // The code is set on the simulated base and then fetched through BaseMng, so the
                // window's copy holds 55554444 before the export.
                Ui.Run(() => b.MatchCode = "55554444");
                Ui.Run(() => Program.SDK.BaseMng.GetBaseMatchCode(1));
                Ui.Wait(() => Ui.F<Dictionary<int, BasePar>>(App.Main, "DicBaseConnectOK")[1].MatchCode == "55554444", "the code");
                // ChooseFile posts the press, types the path into the save dialog and confirms it.
                App.ChooseFile(() => App.Press(App.C<Button>("btnExportBase")), file);
                BaseParBackup bak = MySerializer.DisSerializerFromFile<BaseParBackup>(file);
                Assert.Equal(new object[] { 1, 1, "55554444", b.HSerial }, new object[] { bak.BaseID, bak.BaseChannel, bak.MatchCode, bak.HSerial });
                Assert.StartsWith(LanText.BaseBackupSuccess, Text("txtBackupMsg"));

                // Channel 20 and code "0" change the base, so the import has something to undo.
                App.Edit("lblBaseChannel", 20);
                Ui.Run(() => b.MatchCode = "0");
                Ui.Wait(() => b.Channel == 20, "the channel changed");
                App.ChooseFile(() => App.Press(App.C<Button>("btnImportBase")), file);
                Ui.Wait(() => b.Channel == 1 && b.MatchCode == "55554444", "the backup restored");
                Assert.Equal(LanText.BaseRestoeSuccess, Text("txtBackupMsg"));
                BaseManage mng = Program.SDK.BaseMng;
                // With BaseMng null the import fails, and the exception's text goes to
                // txtBackupMsg. BaseMng is put back before anything else runs.
                App.ChooseFile(() => { Program.SDK.BaseMng = null; App.Press(App.C<Button>("btnImportBase")); }, file);   // a command that fails
                Ui.Run(() => Program.SDK.BaseMng = mng);
                Assert.StartsWith("System.NullReferenceException", Text("txtBackupMsg"));

                // Factory restore asks first. Yes sets the pairing code to the serial's last 8
                // characters.
                App.MessageOf(() => App.Press(App.C<Button>("btnRestoreBase")), "Yes");
                Ui.Wait(() => b.MatchCode == b.HSerial.Substring(b.HSerial.Length - 8), "the code from the serial");

                // With no pairing (MatchMode 3) the export holds an empty code. The old file is
                // deleted first so the dialog writes a new one.
                Check("rbtMatchOff");
                Ui.Wait(() => b.MatchMode == 3, "no pairing");
                File.Delete(file);
                App.ChooseFile(() => App.Press(App.C<Button>("btnExportBase")), file);
                Assert.Equal("", MySerializer.DisSerializerFromFile<BaseParBackup>(file).MatchCode);
                Check("rbtMatchOn");

                // A 4-character serial in the window's copy gives 00001234, so a short serial is
                // padded with zeros on the left to 8 digits.
                Ui.Run(() => Ui.F<Dictionary<int, BasePar>>(App.Main, "DicBaseConnectOK")[1].HSerial = "1234");
                App.MessageOf(() => App.Press(App.C<Button>("btnRestoreBase")), "Yes");
                Ui.Wait(() => b.MatchCode == "00001234", "a short serial padded");

                // Over TCP/IP the import only shows the message that backup needs a USB
                // connection.
                App.Connect("1:B1", "1", true);
                Ui.Wait(() => Program.SDK.BaseConnectOkIDs() == "1", "base 1 over TCP/IP");
                Ui.Run(() => App.C<Dictionary<int, RadioButton>>("DicBaseRadioButton")[1].Checked = true);
                Assert.Equal(LanText.BaseBackupNeedUSBConnect, App.MessageOf(() => App.Press(App.C<Button>("btnImportBase"))));
            }
            finally
            {
                File.Delete(file);
                // Leaves base 1 connected over USB for the tests that follow.
                App.Connect("1:B1", "");
            }
        }

        [Fact]
        public void CommandsAreLoggedHelpFollowsTheMouseAndASharedChannelIsMovedOnYes()
        {
            // Bases 1 and 2 are both built from "B1" and start on the same channel.
            Select("1:B1,2:B1", 1);
            // SetConfig for base 2 makes the window report the shared channel in a message box.
            // The empty action only waits for that box and answers Yes.
            Ui.Run(() => Program.SDK.BaseMng.SetConfig(2, 2, 1, 1, 4000, 1));
            string msg = App.MessageOf(() => { }, "Yes");
            Assert.Equal(LanText.ChannelInterference, msg);
            Ui.Wait(() => Device.Bases[1].Channel != Device.Bases[2].Channel, "a free channel");
            // Each command is logged in lstOprate with its base, command and state.
            Assert.Contains(Ui.Get(() => App.C<ListBox>("lstOprate").Items.Cast<string>().ToList()), s => s.Contains("BaseTag=2  BaseCmd=1  State=1"));

            // Moving the real cursor onto grpIDMode shows that box's help. Moving it to the
            // window's corner brings back the general help.
            Ui.Run(() => Cursor.Position = App.C<GroupBox>("grpIDMode").PointToScreen(new System.Drawing.Point(5, 5)));
            Ui.Wait(() => Text("lblHelp") == LanText.HelpIDMode, "the help of the box under the mouse");
            Ui.Run(() => Cursor.Position = App.Main.PointToScreen(new System.Drawing.Point(2, 2)));
            Ui.Wait(() => Text("lblHelp") == LanText.HelpMouseMove, "the general help");
        }
    }
}
