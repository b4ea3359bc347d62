using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LanriRo;
using ToolKit;
using TorteNix;

namespace Tests
{
    /// <summary>ToolKit as Program.Main joins it: the SDK, the keypad types and the main window, shown once.</summary>
    public static class App
    {
        /// <summary>
        /// Created on first use of Main and kept for all tests, so every test drives the same
        /// window and the same simulated bases.
        /// </summary>
        static FrmMain frm;

        public static FrmMain Main
        {
            get
            {
                if (frm == null)
                {
                    // TrimEnd stops a doubled slash: a base directory of "/app/" gives
                    // "/app/Language/". The language paths and the default base "1:B1" are set
                    // before the form is created.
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
            ShowTab(button);
            // Each tab the button sits on is selected first, because a Windows Forms button's
            // PerformClick does nothing while the button cannot be selected.
            button.PerformClick();
        }

        static void ShowTab(Control control)
        {
            for (Control c = control; c != null; c = c.Parent)
                if (c is TabPage) C<TabControl>("tabMain").SelectedTab = (TabPage)c;
        }

        public static string Status()
        {
            return Ui.Get(() => C<ToolStripStatusLabel>("tssBaseConnect").Text.Trim());
        }

        /// <summary>Connects the simulated bases (TORTENIX_BASES form) with the IDs box and mode given.</summary>
        public static void Connect(string bases, string ids, bool tcp = false, string ips = "127.0.0.1")
        {
            FrmMain main = Main;
            if (Device.Online.Count > 0)    // other bases are plugged in only when these are disconnected
            {
                Click("btnDisConnect");
                // Device.Bases is replaced only after the status shows the old bases closed.
                Ui.Wait(() => Status() == LanText.ConnectIsColse, "the bases disconnected");
            }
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

        /// <summary>Waits for the modal message box that action opens, answers it (closes it when button is null) and returns its text.</summary>
        public static string MessageOf(Action action, string button = null)
        {
            // The box is modal, so the action that opens it cannot finish before the box is
            // answered. The box is therefore found and answered after the action is started.
            Ui.Post(action);
            Form box = WaitForm("MessageBoxForm");
            string text = Ui.Get(() => Ui.F<string>(box, "msgbox_text"));
            Ui.Run(() =>
            {
                if (button == null) box.Close();
                else box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            });
            Ui.Wait(() => !box.Visible, "the message box to close");
            return text;
        }

        /// <summary>Waits for the modal file dialog that action opens, and chooses path in it.</summary>
        public static void ChooseFile(Action action, string path)
        {
            Ui.Post(action);
            Form form = WaitForm("DialogForm");
            Ui.Run(() =>
            {
                // These private field names are looked up by name in the Windows Forms
                // implementation the tests run on. Where a field is not found, GetField gives null
                // and this line throws.
                object dialog = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
            });
            Ui.Wait(() => !form.Visible, "the file dialog to close");
        }

        static Form WaitForm(string typeName)
        {
            Form form = null;
            // Only a visible form is taken, so a form of the same type that is still listed but
            // hidden is passed over.
            Ui.Wait(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible)) != null, typeName);
            return form;
        }

        /// <summary>Raises a control's event as a user's action does: OnDoubleClick, OnKeyDown...</summary>
        public static void Raise(string control, string on, EventArgs e)
        {
            Ui.Run(() =>
            {
                Control c = C<Control>(control);
                ShowTab(c);
                // The method is looked up by the exact type of e, so a KeyEventArgs finds
                // OnKeyDown(KeyEventArgs).
                c.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
            });
        }

        /// <summary>Double-clicks a value label, types into the edit box that opens (the number box's own text box) and presses Enter.</summary>
        public static void Edit(string label, object value)
        {
            Raise(label, "OnDoubleClick", EventArgs.Empty);
            // An int goes to the number box, and any other value goes to the text box as its
            // ToString text.
            string edit = value is int ? "numEdit" : "txtEdit";
            Ui.Run(() =>
            {
                Control c = C<Control>(edit);
                (c as TextBox ?? c.Controls.OfType<TextBox>().First()).Text = value.ToString();
            });
            Raise(edit, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        }
    }
}
