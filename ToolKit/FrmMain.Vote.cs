/*
 * Applies a serialized vote start or stop command to the shared Program.SDK settings and logs it.
 * Commit deserializes the parameter string into a Param and picks a vote type from its StartVote
 * entry. It then copies that type's options from the Pa table into the matching SDK section. For
 * any start command it calls StopCmd, sets the common start fields and raises VoteStart last.
 * Every call, whatever its command, adds a numbered line to lstOprate.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net.Sockets;
using LanriRo;
using ProService;

namespace ToolKit
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Public static and writable, so one value is shared by every FrmMain; Commit does not
        /// read it.
        /// </summary>
        public static int MaxBaseCount = 12;
        void Commit(string param)
        {
            Param p = MyService.DeserializeObj<Param>(param);
            bool isOprate = false;
            // Appending an empty string turns a null entry into "", which matches no case. A
            // command that matches no case acts like Stop, except that VoteStart is left
            // unchanged, and it is logged as a stop.
            string cmd = p.Pa["StartVote"] + "";
            switch (cmd)
            {
                case "SignIn":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.SignIn;
                    Program.SDK.SignIn.Mode = (int)(p.Pa["SignInMode"]);
                    break;
                case "Choices":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.Choices;
                    Program.SDK.Choices.Options = (int)(p.Pa["ChoicesCount"]);
                    Program.SDK.Choices.OptionalN = (int)(p.Pa["ChoicesLimit"]);
                    Program.SDK.Choices.OptionsMode = (int)(p.Pa["OptionsMode"]);
                    Program.SDK.Choices.LessEnabled = (int)(p.Pa["ChoicesLessEnabled"]);
                    break;
                case "TrueFalse":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.TrueFalse;
                    // TrueFalseMode is optional: when it is absent, the previous TrueFalse.Mode
                    // stays in effect.
                    if (p.Pa.ContainsKey("TrueFalseMode")) Program.SDK.TrueFalse.Mode = (int)(p.Pa["TrueFalseMode"]);
                    break;
                case "Vote":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.Vote;
                    Program.SDK.Vote.Mode = (int)(p.Pa["VoteMode"]);
                    break;
                case "Sequence":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.Sequence;
                    Program.SDK.Sequence.OptionalCount = (int)(p.Pa["OrderCount"]);
                    Program.SDK.Sequence.OptionalN = (int)(p.Pa["OrderLimit"]);
                    Program.SDK.Sequence.OptionsMode = (int)(p.Pa["OptionsMode"]);
                    Program.SDK.Sequence.LessEnabled = (int)(p.Pa["SequenceLessEnabled"]);
                    break;
                case "Number":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.Number;
                    // Number, Cloze and Election get fixed settings here rather than values read
                    // from the command.
                    Program.SDK.Number.Mode = 0;
                    break;
                case "Cloze":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.Cloze;
                    Program.SDK.Cloze.ClozeType = 0;
                    Program.SDK.Cloze.MaxLength = 16;
                    Program.SDK.Cloze.PromptMode = 0;
                    Program.SDK.Cloze.CorrectAnswer = "";
                    break;
                case "RushAnswer":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.RushAnswer;
                    break;
                case "Election":
                    isOprate = true;
                    Program.SDK.VoteStartType = VoteType.Election;
                    Program.SDK.Election.UIMode = 4;
                    Program.SDK.Election.NumberOptions = 200;
                    Program.SDK.Election.Selects = (int)(p.Pa["ElectionSelects"]);
                    break;
                case "Stop":
                    Program.SDK.VoteStart = false;
                    break;
            }
            if (isOprate)
            {
                // StopCmd runs after the type-specific settings are written, and VoteStart = true
                // comes last, so the start is raised only once every field for the new vote is in
                // place.
                StopCmd("");
                Program.SDK.VoteStartMode = 1;
                // Modify and secrecy modes are optional; missing keys keep the values from the
                // previous vote.
                if (p.Pa.ContainsKey("VoteModifyMode")) Program.SDK.VoteModifyMode = (int)(p.Pa["VoteModifyMode"]);
                if (p.Pa.ContainsKey("VoteSecrecyMode")) Program.SDK.VoteSecrecyMode = (int)(p.Pa["VoteSecrecyMode"]);
                //投票开始
                Program.SDK.VoteStart = true;
            }
            OprateCount++;
            string Log = "";
            if (isOprate) Log = "【" + OprateCount + "】 " + DateTime.Now.ToString() + "  ★StartVote  " + cmd;
            else Log = "【" + OprateCount + "】 " + DateTime.Now.ToString() + "  ○StopVote";
            // Inserting at index 0 keeps the newest entry at the top. OprateCount grows on every
            // call, so a start followed by a stop shows two consecutive numbers in reverse order.
            lstOprate.Items.Insert(0, Log);
        }
    }
}
