/*
 * Tests that send the add-in's requests to ToolKit through the "ToolKit" IPC service, each request
 * a Param of key/value pairs. Keypad presses are simulated on the UI thread with Device.Press. The
 * tests check the active vote object, SDK settings, the operation log and the presses handed back
 * as serialized strings. Each test first calls ConnectOne, so base 1 is connected over USB with
 * SetAddConfig(1, 1, "") applied, whatever the previous test left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LanriRo;
using ProService;
using ToolKit;
using TorteNix;
using Xunit;

namespace Tests
{
    /// <summary>The add-in's requests, sent over ToolKit's IPC service as the add-in sends them.</summary>
    public class VoteTests
    {
        /// <summary>
        /// keyValues alternates key and value, so it must hold an even count. A repeated key keeps
        /// its last value.
        /// </summary>
        static Param Ask(params object[] keyValues)
        {
            Param p = new Param();
            for (int i = 0; i < keyValues.Length; i += 2) p.Pa[(string)keyValues[i]] = keyValues[i + 1];
            return MyService.GetService("ToolKit").Request(p);
        }

        static Dictionary<string, KeyData> Presses()
        {
            // The reply has no GetKeyPress key when nothing was pressed, which gives an empty
            // dictionary here.
            Param r = Ask("GetKeyPress", "");
            return r.Pa.ContainsKey("GetKeyPress") ? MyService.DeserializeObj<Dictionary<string, KeyData>>((string)r.Pa["GetKeyPress"]) : new Dictionary<string, KeyData>();
        }

        static string LastLog()
        {
            // This reads the first list item that is a vote-start or StopVote entry; First throws
            // if lstOprate has none.
            return Ui.Get(() => App.C<ListBox>("lstOprate").Items.Cast<string>().First(s => s.Contains("Vote  ") || s.EndsWith("StopVote")));
        }

        static void ConnectOne()
        {
            App.Connect("1:B1", "");
            Ui.Wait(() => Program.SDK.BaseConnectOkIDs() == "1", "base 1");
            // With mode 1, presses come back keyed by keypad ID. The presses test switches to mode
            // 4, where they are keyed by serial ("K1").
            Ui.Run(() => Program.SDK.BaseMng.SetAddConfig(1, 1, ""));
        }

        [Fact]
        public void ServerCommandsKeepToolKitInTheTrayShowItAndAnswerTheBases()
        {
            ConnectOne();
            FrmMain frm = App.Main;
            try
            {
                // StartServer answers with the connected base IDs and sets Program.RunBack.
                Assert.Equal("1", Ask("StartServer", "").Pa["BaseConnectOkIDs"]);
                Assert.True(Program.RunBack);
                // While RunBack is set, closing the form leaves it neither visible nor disposed,
                // so ShowToolKit can bring the same instance back.
                Ui.Run(() => frm.Close());
                Assert.False(Ui.Get(() => frm.Visible || frm.IsDisposed));
                Ask("ShowToolKit", "");
                Assert.True(Ui.Get(() => frm.Visible));
                // StopServer clears RunBack but does not hide the window it showed.
                Assert.Equal("1", Ask("StopServer", "").Pa["BaseConnectOkIDs"]);
                Assert.False(Program.RunBack);
                Assert.True(Ui.Get(() => frm.Visible));
            }
            finally
            {
                // The reset and Show in finally keep a failed assert from leaving the window
                // hidden for the later tests.
                Program.RunBack = false;
                Ui.Run(() => frm.Show());
            }
        }

        [Fact]
        public void StartVoteStartsEachTypeWithItsSettingsAndStopEndsIt()
        {
            ConnectOne();
            // Each row holds the vote name for StartVote, the SDK object expected in
            // Device.Active, and then extra key/value pairs for that type.
            object[][] votes =
            {
                new object[] { "SignIn", Program.SDK.SignIn, "SignInMode", 1 },
                new object[] { "Choices", Program.SDK.Choices, "ChoicesCount", 4, "ChoicesLimit", 2, "OptionsMode", 0, "ChoicesLessEnabled", 1 },
                new object[] { "TrueFalse", Program.SDK.TrueFalse },
                new object[] { "Vote", Program.SDK.Vote, "VoteMode", 1 },
                new object[] { "Sequence", Program.SDK.Sequence, "OrderCount", 5, "OrderLimit", 3, "OptionsMode", 0, "SequenceLessEnabled", 0 },
                new object[] { "Number", Program.SDK.Number },
                new object[] { "Cloze", Program.SDK.Cloze },
                new object[] { "RushAnswer", Program.SDK.RushAnswer },
                new object[] { "Election", Program.SDK.Election, "ElectionSelects", 3 },
            };
            foreach (object[] v in votes)
            {
                // Every start also sends VoteModifyMode 2 and VoteSecrecyMode 1, which are checked
                // on Choices and Vote after the loop.
                List<object> req = new List<object> { "StartVote", v[0], "VoteModifyMode", 2, "VoteSecrecyMode", 1 };
                for (int i = 2; i < v.Length; i++) req.Add(v[i]);
                Ask(req.ToArray());
                // Assert.Same requires the very SDK instance, not an equal copy.
                Assert.Same(v[1], Device.Active);
                Assert.EndsWith("★StartVote  " + v[0], LastLog());
            }
            // The settings outlast later starts of other types: ChoicesCount 4 gives Options 4,
            // OrderLimit 3 gives OptionalN 3, and ElectionSelects 3 gives Selects 3.
            Assert.Equal(4, Program.SDK.Choices.Options);
            Assert.Equal(3, Program.SDK.Sequence.OptionalN);
            Assert.Equal(3, Program.SDK.Election.Selects);
            Assert.Equal(1, Program.SDK.Vote.SecrecyMode);
            Assert.Equal(2, Program.SDK.Choices.ModifyMode);

            // "Stop" clears Device.Active and VoteStart, and is logged as "○StopVote".
            Ask("StartVote", "Stop");
            Assert.Null(Device.Active);
            Assert.False(Program.SDK.VoteStart);
            Assert.EndsWith("○StopVote", LastLog());
        }

        [Fact]
        public void PressesOfAVoteComeBackOnceByIdOrBySerial()
        {
            ConnectOne();
            Ask("StartVote", "Choices", "ChoicesCount", 4, "ChoicesLimit", 1, "OptionsMode", 0, "ChoicesLessEnabled", 0);
            // Press strings give ID, serial and key. The two presses of keypad 1 merge into one
            // entry holding the later key, "C".
            Ui.Run(() => { Device.Press("1,K1,A"); Device.Press("2,K2,B"); Device.Press("1,K1,C"); });
            Dictionary<string, KeyData> got = Presses();
            Assert.Equal(new[] { "1", "2" }, got.Keys);
            Assert.Equal("C", got["1"].KeyValue);
            Assert.Equal(2, got["2"].KeyNum);
            // A second read is empty, so each press is handed back only once.
            Assert.Empty(Presses());

            Ui.Run(() => Program.SDK.BaseMng.SetAddConfig(1, 4, ""));
            Ask("StartVote", "TrueFalse");
            Ui.Run(() => Device.Press("1,K1,OK"));
            Assert.Equal(new[] { "K1" }, Presses().Keys);

            Ask("StartVote", "Election", "ElectionSelects", 2);
            // Four presses of 3, 3, 5 and 3 under ElectionSelects 2 come back as three entries.
            Ui.Run(() => { Device.Press("1,K1,3"); Device.Press("1,K1,3"); Device.Press("1,K1,5"); Device.Press("1,K1,3"); });
            Assert.Equal(3, Presses().Count);
            Ask("StartVote", "Stop");
            // Mode 1 is restored for the tests that expect presses keyed by ID.
            Ui.Run(() => Program.SDK.BaseMng.SetAddConfig(1, 1, ""));
        }

        [Fact]
        public void RequestKeyComesBackWhileRequestsAreEnabled()
        {
            ConnectOne();
            Ask("EnableRequest", "1");
            Ui.Run(() => Device.Press("3,K3,Request"));
            Param r = Ask("GetRequestPress", "");
            Assert.Equal(new[] { "3" }, MyService.DeserializeObj<Dictionary<string, string>>((string)r.Pa["GetRequestPress"]).Keys);
            // The Request press is handed back once, like vote presses.
            Assert.False(Ask("GetRequestPress", "").Pa.ContainsKey("GetRequestPress"));
            // Once requests are disabled, a Request key press is not reported at all.
            Ask("EnableRequest", "0");
            Ui.Run(() => Device.Press("3,K3,Request"));
            Assert.False(Ask("GetRequestPress", "").Pa.ContainsKey("GetRequestPress"));
        }

        [Fact]
        public void VoteStoppedByAKeypadCommandOrALostConnectionIsReported()
        {
            ConnectOne();
            Ask("StartVote", "Vote", "VoteMode", 0);
            // Starting the keypad write while a vote runs makes the next GetKeyPress reply carry
            // VoteStop, and only that one reply.
            App.Click("btnKeypadWriteStart");
            Assert.True(Ask("GetKeyPress", "").Pa.ContainsKey("VoteStop"));
            Assert.False(Ask("GetKeyPress", "").Pa.ContainsKey("VoteStop"));
            App.Click("btnKeypadWriteStop");

            Ask("StartVote", "Vote", "VoteMode", 0);
            // Switching the running vote to TrueFalse keeps VoteStop reported when the keypad
            // write starts.
            Ask("StartVote", "TrueFalse");
            App.Click("btnKeypadWriteStart");
            Assert.True(Ask("GetKeyPress", "").Pa.ContainsKey("VoteStop"));
            App.Click("btnKeypadWriteStop");

            Ask("StartVote", "Vote", "VoteMode", 0);
            // A lost connection is reported the same way and also clears Device.Active.
            App.Click("btnDisConnect");
            Ui.Wait(() => App.Status() == "Connection closed.", "the connection closed");
            Assert.True(Ask("GetKeyPress", "").Pa.ContainsKey("VoteStop"));
            Assert.Null(Device.Active);
        }

        [Fact]
        public void UnknownVoteStartsNothingAndIsLoggedAsAStop()
        {
            ConnectOne();
            // An unknown type name starts no vote, and the log shows it as a stop.
            Ask("StartVote", "Poll");
            Assert.Null(Device.Active);
            Assert.EndsWith("○StopVote", LastLog());
        }
    }
}
