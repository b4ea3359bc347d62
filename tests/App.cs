using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LanriRo;
using ToolKit;
using TorteNix;

namespace Tests
{
    /// <summary>ToolKit as Program.Main joins it: the SDK, the keypad types and the main window, shown once.</summary>
    public static class App
    {
        static FrmMain frm;

        public static FrmMain Main
        {
            get
            {
                if (frm == null)
                {
                    MyLanguage.DirLan = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/Language/";
                    MyLanguage.FileLanCfg = MyLanguage.DirLan + "Config.xml";
                    Device.Bases = Device.ParseBases("1:B1");
                    Ui.Run(() =>
                    {
                        frm = Program.CreateMain();
                        frm.Show();
                    });
                }
                return frm;
            }
        }

        public static T C<T>(string name)
        {
            return Ui.F<T>(Main, name);
        }

        /// <summary>Clicks a button, on its tab as a user would (a hidden button takes no click).</summary>
        public static void Click(string button)
        {
            Ui.Run(() => Press(C<Button>(button)));
        }

        public static void Press(Button button)
        {
            for (Control c = button; c != null; c = c.Parent)
                if (c is TabPage) C<TabControl>("tabMain").SelectedTab = (TabPage)c;
            button.PerformClick();
        }

        public static string Status()
        {
            return Ui.Get(() => C<ToolStripStatusLabel>("tssBaseConnect").Text.Trim());
        }

        /// <summary>Connects the simulated bases (TORTENIX_BASES form) with the IDs box and mode given.</summary>
        public static void Connect(string bases, string ids, bool tcp = false, string ips = "127.0.0.1")
        {
            FrmMain main = Main;
            Device.Bases = Device.ParseBases(bases);
            Ui.Run(() =>
            {
                C<TextBox>("txtConnectBaseID").Text = ids;
                C<TextBox>("txtConnectIPAddress").Text = ips;
                C<RadioButton>(tcp ? "rbtConnectTCP" : "rbtConnectUSB").Checked = true;
                Press(C<Button>("btnConnect"));
            });
        }

        /// <summary>The base radio buttons: ID, and true for green (online).</summary>
        public static Dictionary<int, bool> Radios()
        {
            return Ui.Get(() => C<Dictionary<int, RadioButton>>("DicBaseRadioButton").ToDictionary(k => k.Key, v => v.Value.ForeColor == System.Drawing.Color.Green));
        }

        /// <summary>Waits for the modal message box that action opens, closes it and returns its text.</summary>
        public static string MessageOf(Action action)
        {
            Ui.Post(action);
            Form box = null;
            Ui.Wait(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"))) != null, "a message box");
            string text = Ui.Get(() => string.Join("|", box.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box) as string)));
            Ui.Run(() => box.Close());
            Ui.Wait(() => !box.Visible, "the message box to close");
            return text;
        }
    }
}
