/*
 * Tests the keypad side of the main window with simulated keypads. A Device.Press line gives
 * keypad ID, serial, key and, for the keypad test, a voltage; the asserts then read the window's
 * grids and labels or the keypads' own state. Each test starts with ConnectOne, and tests that
 * start matching, writing or the keypad test stop, clear or close them for the next one. Writing,
 * reading and matching shut one another out, which the start and stop buttons show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LanriRo;
using ToolKit;
using TorteNix;
using Xunit;

namespace Tests
{
    /// <summary>Keypad IDs, info, power off, pairing and the keypad test, with presses of the simulated keypads.</summary>
    public class KeypadTests
    {
        static void ConnectOne()
        {
            // An empty IDs box still brings base 1 online, which the next line waits for.
            App.Connect("1:B1", "");
            Ui.Wait(() => Program.SDK.BaseConnectOkIDs() == "1", "base 1");
        }

        static void Press(string line)
        {
            // Runs the simulated press through Ui.Run, like every window access here.
            Ui.Run(() => Device.Press(line));
        }

        static string KeyPar(int row)
        {
            // The value cell of that row; + "" turns a null cell into an empty string.
            return Ui.Get(() => App.C<DataGridView>("dgvKeypadInfo").Rows[row].Cells["colKeyParValue"].Value + "");
        }

        [Fact]
        public void WritesIdsOneKeypadAfterAnother()
        {
            ConnectOne();
            Ui.Run(() => App.C<NumericUpDown>("numKeypadIDSet").Value = 5);
            App.Click("btnKeypadWriteStart");
            foreach (string sn in new[] { "W1", "W2", "W3" })
            {
                // The value the ID box should reach after this keypad: 5 before W1 gives 6.
                string next = (int.Parse(Ui.Get(() => App.C<NumericUpDown>("numKeypadIDSet").Text)) + 1).ToString();
                // The press is repeated inside the wait until the ID box moves on.
                Ui.Wait(() => { Device.Press("1," + sn + ",OK"); return App.C<NumericUpDown>("numKeypadIDSet").Text == next; }, sn + " written");
            }
            App.Click("btnKeypadWriteStop");
            // Three writes from 5 leave 7 as the last ID read and give the keypads 5, 6 and 7.
            // After the stop, W4 keeps ID 1.
            Assert.Equal("7", Ui.Get(() => App.C<Label>("lblKeypadIDRead").Text));
            Assert.Equal(new[] { 5, 6, 7 }, new[] { "W1", "W2", "W3" }.Select(sn => Device.Keypads[sn].ID));
            Press("1,W4,OK");
            Assert.Equal(1, Device.Keypads["W4"].ID);
        }

        [Fact]
        public void ReadsTheInfoOfEachKeypadThatPressesOk()
        {
            ConnectOne();
            App.Click("btnKeypadReadStart");
            Ui.Wait(() => { Device.Press("12,R1,OK"); return KeyPar(0) == "12"; }, "keypad 12's info");
            // Six rows: keypad ID, serial and four values the simulated keypad reports.
            Assert.Equal(new[] { "12", "R1", "0", "82", "2.0", "2.1" }, Enumerable.Range(0, 6).Select(KeyPar));
            // A press of a key other than OK leaves the shown info alone.
            Press("13,R2,A");
            Assert.Equal("12", KeyPar(0));
            Ui.Wait(() => { Device.Press("13,R2,OK"); return KeyPar(0) == "13" && KeyPar(1) == "R2"; }, "keypad 13's info");
            App.Click("btnKeypadReadStop");
            // Stopping reads enables both start buttons and disables both stop buttons.
            Assert.True(Ui.Get(() => App.C<Button>("btnKeypadReadStart").Enabled && App.C<Button>("btnKeypadWriteStart").Enabled
                && !App.C<Button>("btnKeypadReadStop").Enabled && !App.C<Button>("btnKeypadWriteStop").Enabled));
        }

        [Fact]
        public void ReadWriteButtonsFollowTheMode()
        {
            ConnectOne();
            App.Click("btnKeypadWriteStart");
            // While writing, only write stop is enabled, so the read start click after it changes
            // nothing.
            Assert.Equal(new[] { false, true, false, false }, Buttons());
            App.Click("btnKeypadReadStart");
            Assert.Equal(new[] { false, true, false, false }, Buttons());
            App.Click("btnKeypadWriteStop");
            App.Click("btnKeypadReadStart");
            // Reading enables only read stop and runs tmrReadWriteKey every 300 ms.
            Assert.Equal(new[] { false, false, false, true }, Buttons());
            Assert.True(Ui.Get(() => App.C<Timer>("tmrReadWriteKey").Enabled && App.C<Timer>("tmrReadWriteKey").Interval == 300));
            App.Click("btnStartMatch");
            // Starting a match stops that timer and enables both start buttons again.
            Assert.Equal(new[] { true, false, true, false }, Buttons());
            Assert.False(Ui.Get(() => App.C<Timer>("tmrReadWriteKey").Enabled));
            App.Click("btnStopMatch");
        }

        /// <summary>Write start, write stop, read start, read stop: enabled.</summary>
        static bool[] Buttons()
        {
            return Ui.Get(() => new[] { "btnKeypadWriteStart", "btnKeypadWriteStop", "btnKeypadReadStart", "btnKeypadReadStop" }.Select(b => App.C<Button>(b).Enabled).ToArray());
        }

        [Fact]
        public void RemotePowerOffTurnsEveryKeypadOffUntilItIsPressedAgain()
        {
            ConnectOne();
            // Both keypads press once before the power off, and both are off right after it.
            Press("21,P1,A");
            Press("22,P2,A");
            App.Click("btnKeypadPowerOff");
            Assert.True(Device.Keypads["P1"].IsOff && Device.Keypads["P2"].IsOff);
            Ui.Wait(() => App.C<ListBox>("lstOprate").Items.Cast<string>().Any(s => s.Contains("BaseCmd=12  State=1")), "the power off logged");

            // The first press of a keypad that is off adds no match row. Only its second press is
            // matched.
            App.Click("btnStartMatch");
            Press("21,P1,A");
            Assert.Equal(0, Ui.Get(() => App.C<DataGridView>("dgvMatch").Rows.Count));
            Press("21,P1,A");
            Assert.Equal(1, Ui.Get(() => App.C<DataGridView>("dgvMatch").Rows.Count));
            App.Click("btnStopMatch");
            App.Click("btnClearMatch");
        }

        [Fact]
        public void PairsKeypadsOnceEachAndClearsTheList()
        {
            ConnectOne();
            App.Click("btnStartMatch");
            Press("31,M1,1");
            Press("32,M2,1");
            Press("33,M3,1");
            // A second press of M1 adds no row: the count stays at 3 and the rows keep the order
            // of first presses.
            Press("31,M1,1");
            Assert.Equal("3", Ui.Get(() => App.C<Label>("lblMatchCount").Text));
            Assert.Equal(new[] { "31", "32", "33" }, Ui.Get(() => App.C<DataGridView>("dgvMatch").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colKeyID"].Value + "").ToArray()));
            Assert.Equal("M2", Ui.Get(() => App.C<DataGridView>("dgvMatch").Rows[1].Cells["colHSerial"].Value));
            App.Click("btnStopMatch");
            // M4, pressed after the stop, is not added. Clearing sets the count back to 0.
            Press("34,M4,1");
            App.Click("btnClearMatch");
            Assert.Equal("0", Ui.Get(() => App.C<Label>("lblMatchCount").Text));
        }

        [Fact]
        public void MatchRowsAreKeyedByTheKeypadAndModel17ByTimeWindow()
        {
            ConnectOne();
            FrmMain frm = App.Main;
            Ui.Run(() =>
            {
                // The window's match handlers are called directly. The plain and Ex events for
                // keypad 41 share one row, the password event by serial S42 adds one, and the two
                // model-17 events with ID 0 add one together.
                Ui.Call(frm, "BaseMng_MatchStatus", 41, 82, 1, 2, "S41");
                Ui.Call(frm, "BaseMng_MatchStatusEx", 41, 82, "1", "2", "S41");
                Ui.Call(frm, "BaseMng_MatchStatusPwd", "S42", 82, "1", "2", "pwd");
                Ui.Call(frm, "BaseMng_MatchStatusEx", 0, 17, "1", "1", "");
                Ui.Call(frm, "BaseMng_MatchStatusEx", 0, 17, "1", "1", "");
            });
            Assert.Equal(new[] { "41", "", "" }, Ui.Get(() => App.C<DataGridView>("dgvMatch").Rows.Cast<DataGridViewRow>().Select(r => r.Cells["colKeyID"].Value + "").ToArray()));
            // After 250 ms a third model-17 event counts as another keypad, bringing the count to
            // 4.
            System.Threading.Thread.Sleep(250);
            Ui.Run(() => Ui.Call(frm, "BaseMng_MatchStatusEx", 0, 17, "1", "1", ""));
            Assert.Equal("4", Ui.Get(() => App.C<Label>("lblMatchCount").Text));
            App.Click("btnClearMatch");
        }

        [Fact]
        public void KeypadTestListsEachKeypadWithItsVoltageAndMarksALowOne()
        {
            ConnectOne();
            // Selecting the keypad-test tab shows FrmKeypadTest and selects another tab, as the
            // next asserts check.
            Ui.Run(() => App.C<TabControl>("tabMain").SelectedTab = App.C<TabPage>("tabKeypadTest"));
            FrmKeypadTest test = Ui.F<FrmKeypadTest>(App.Main, "FmKeyTest");
            try
            {
                Assert.True(Ui.Get(() => test.Visible));
                Assert.NotSame(App.C<TabPage>("tabKeypadTest"), Ui.Get(() => App.C<TabControl>("tabMain").SelectedTab));
                Ui.Run(() => Ui.F<Button>(test, "btnStartTest").PerformClick());
                Assert.True(test.IsStartTest);
                // Keypad 51 answers twice, and its row is updated to 2.20 rather than added. 2.20
                // is red while 52's 3.05 stays black.
                Press("51,T1,1,2.10");
                Press("52,T2,1,3.05");
                Press("51,T1,1,2.20");
                DataGridView dgv = Ui.F<DataGridView>(test, "dgvKeypadTest");
                Assert.Equal(new[] { "51|2.20|Red", "52|3.05|Black" }, Ui.Get(() => dgv.Rows.Cast<DataGridViewRow>()
                    .Select(r => r.Cells["KeypadID"].Value + "|" + r.Cells["Voltage"].Value + "|" + r.Cells["Voltage"].Style.ForeColor.Name).ToArray()));
                Assert.Equal("Keypad ID", Ui.Get(() => dgv.Columns["KeypadID"].HeaderText));

                // Write start stops the test and makes Program.SDK.KeyMng the Device.Active.
                App.Click("btnKeypadWriteStart");
                Assert.False(test.IsStartTest);
                Ui.Wait(() => Device.Active == Program.SDK.KeyMng, "writing IDs");
                App.Click("btnKeypadWriteStop");
                // The test is started again, and a Connect click stops it.
                Ui.Run(() => Ui.F<Button>(test, "btnStartTest").PerformClick());
                App.Click("btnConnect");
                Assert.False(test.IsStartTest);
            }
            finally
            {
                // Closed in finally so no later test finds the window open.
                Ui.Run(() => test.Close());
            }
        }

        [Fact]
        public void KeypadCommandsWithoutABaseSayItIsNotConnected()
        {
            ConnectOne();
            App.Click("btnDisConnect");
            Ui.Wait(() => App.Status() == LanText.ConnectIsColse, "the connection closed");
            foreach (string button in new[] { "btnKeypadWriteStart", "btnKeypadReadStart", "btnKeypadPowerOff" })
                Assert.Equal(LanText.MsgBaseNotConnect, App.MessageOf(() => App.Press(App.C<Button>(button))));
            Ui.Run(() => App.C<TabControl>("tabMain").SelectedTab = App.C<TabPage>("tabKeypadTest"));
            FrmKeypadTest test = Ui.F<FrmKeypadTest>(App.Main, "FmKeyTest");
            Assert.Equal(LanText.MsgBaseNotConnect, App.MessageOf(() => Ui.F<Button>(test, "btnStartTest").PerformClick()));
            Ui.Run(() => test.Close());
            // No receiver stays active after the disconnect, and base 1 is connected again for the
            // next tests.
            Assert.Null(Device.Active);
            ConnectOne();
        }
    }
}
