/*
 * Tests that drive ToolKit's main window from xUnit. Every control is read or changed through
 * Ui.Get or Ui.Run, so the work runs on the one UI thread that owns the window. They check several
 * things: connecting the listed bases by ID list over USB or TCP/IP, disconnecting, the language
 * switch against the XML language files, the tray icon and menu, and MyNumList's parsing of ID
 * lists. The connection tests end by connecting base 1 again without TCP/IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LanriRo;
using ToolKit;
using Xunit;

namespace Tests
{
    public class ToolKitTests
    {
        [Fact]
        public void StartsConnectsTheBasesOfTheIdsBoxAndDisconnects()
        {
            // The title is read through Ui.Get because the form's Text must be read on the thread
            // that created it.
            Assert.Equal("Tool Kit  V3.1.0.22", Ui.Get(() => App.Main.Text));

            // With an empty ID list only base 1 connects, over USB, and Radios holds just that one
            // entry.
            App.Connect("1:B1,2:B1", "");
            Ui.Wait(() => App.Status() == "Base 1 connected (USB)", "base 1 over USB");
            Assert.Equal(new Dictionary<int, bool> { { 1, true } }, App.Radios());

            // With the range "1-3", Radios gets an entry for each of the IDs 1, 2 and 3. Only 1
            // and 2 are in the base list, so entry 3 stays false.
            App.Connect("1:B1,2:B1", "1-3");
            Ui.Wait(() => App.Radios().Count(r => r.Value) == 2, "bases 1 and 2 online");
            Assert.Equal(new Dictionary<int, bool> { { 1, true }, { 2, true }, { 3, false } }, App.Radios());

            // After the disconnect the entries stay in Radios but all are false, and the SDK
            // reports an empty string of connected IDs.
            App.Click("btnDisConnect");
            Ui.Wait(() => App.Status() == "Connection closed.", "the connection closed: " + App.Status());
            Assert.All(App.Radios(), r => Assert.False(r.Value));
            Assert.Equal("", Program.SDK.BaseConnectOkIDs());

            // None of "a", "0" or "x-" is a valid ID, so this acts like an empty list and connects
            // base 1 alone.
            App.Connect("1:B1,2:B1", "a,0,x-");
            Ui.Wait(() => App.Status() == "Base 1 connected (USB)", "junk IDs connecting the one base");
            Assert.Equal(new[] { 1 }, App.Radios().Keys);

            // The TCP/IP mode and the IP list are checked afterwards in the saved settings, as
            // mode 2 and the same comma-separated string.
            App.Connect("1:B1,2:B1", "1,2", true, "127.0.0.1,127.0.0.2");
            Ui.Wait(() => App.Radios().Count(r => r.Value) == 2, "bases 1 and 2 over TCP/IP");
            Assert.Equal("Base 1 connected (TCP/IP)", App.Status());
            Assert.Equal(2, ToolKit.Properties.Settings.Default.BaseConnectMode);
            Assert.Equal("127.0.0.1,127.0.0.2", ToolKit.Properties.Settings.Default.BaseConnectIPAdd);
            App.Connect("1:B1", "", false);
        }

        [Fact]
        public void TcpWithoutIdsSearchesAllBaseIdsThenConnectsTheOnesFound()
        {
            // In TCP/IP mode with no IDs, both bases 2 and 5 are found, and the SDK lists them as
            // "2,5".
            App.Connect("2:B1,5:B9", "", true);
            Ui.Wait(() => Program.SDK.BaseConnectOkIDs() == "2,5", "bases 2 and 5 found and connected");
            App.Connect("1:B1", "", false);
            Ui.Wait(() => Program.SDK.BaseConnectOkIDs() == "1", "base 1 again");
        }

        [Fact]
        public void LanguageSwitchTranslatesEveryTextAndIsSaved()
        {
            FrmMain frm = App.Main;
            try
            {
                // Setting SelectedItem is enough to retranslate the form and to write the chosen
                // name into the LanConfig file read on the next line.
                Ui.Run(() => App.C<ComboBox>("cboLan").SelectedItem = "简体中文");
                Assert.Equal("简体中文", MySerializer.DisSerializerFromFile<LanConfig>(MyLanguage.FileLanCfg).SelectLanName);
                AssertTexts(frm, "Chinese.xml");
                // Grid cell contents are translated as well, not just the headers.
                Assert.Equal("键盘编号", Ui.Get(() => App.C<DataGridView>("dgvKeypadInfo").Rows[0].Cells[0].Value));
            }
            finally
            {
                // English is restored in finally, so a failed assert does not leave the other
                // language for later tests.
                Ui.Run(() => App.C<ComboBox>("cboLan").SelectedItem = "English");
            }
            Assert.Equal("English", MySerializer.DisSerializerFromFile<LanConfig>(MyLanguage.FileLanCfg).SelectLanName);
            AssertTexts(frm, "English.xml");
        }

        /// <summary>Each text of the language file stands on its control, column, menu item or LanText field.</summary>
        static void AssertTexts(FrmMain frm, string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(MyLanguage.DirLan + file);
            XmlDocument other = new XmlDocument();
            // The other language file is loaded only to check that each key also exists there.
            other.Load(MyLanguage.DirLan + (file == "English.xml" ? "Chinese.xml" : "English.xml"));
            // The XPath union takes the children of both the FrmMain and menuMain sections.
            foreach (XmlElement e in doc.SelectNodes("/Language/FrmMain/*|/Language/menuMain/*"))
            {
                if (e.Name == "lblHelp") continue;  // follows the mouse
                Assert.NotNull(other.SelectSingleNode("/Language/" + e.ParentNode.Name + "/" + e.Name));
                string text = e.InnerText;
                // A public static LanText field with the element's name wins over a form field of
                // that name.
                System.Reflection.FieldInfo lan = typeof(LanText).GetField(e.Name);
                // Otherwise the element's name is taken as the name of a form field, read by
                // reflection. That field is cast to a grid column, a tool strip item or a control.
                object ctl = lan == null ? Ui.F<object>(frm, e.Name) : null;
                string shown = lan != null ? (string)lan.GetValue(null)
                    : Ui.Get(() => ctl is DataGridViewColumn ? ((DataGridViewColumn)ctl).HeaderText
                        : ctl is ToolStripItem ? ((ToolStripItem)ctl).Text : ((Control)ctl).Text);
                // Control texts may carry LanText.FunctionNotSupport or EditInfoStart; both are
                // stripped before the compare. LanText field values are compared unchanged.
                if (lan == null) shown = shown.Replace(LanText.FunctionNotSupport, "").Replace(LanText.EditInfoStart, "");
                Assert.Equal(text, shown);
            }
        }

        [Fact]
        public void TrayMenuAndDoubleClickShowTheHiddenWindow()
        {
            FrmMain frm = App.Main;
            Assert.NotNull(Ui.Get(() => App.C<NotifyIcon>("notifyIcon").Icon));
            Ui.Run(() => frm.Hide());
            // The protected OnItemClicked is invoked with the Show item, as a real click on that
            // menu item would raise it.
            Ui.Call(App.C<ContextMenuStrip>("menuMain"), "OnItemClicked", new ToolStripItemClickedEventArgs(App.C<ToolStripMenuItem>("showToolStripMenuItem")));
            Assert.True(Ui.Get(() => frm.Visible && frm.WindowState == FormWindowState.Normal));
            Ui.Run(() => frm.Hide());
            // The double-click handler is called directly with the form as sender.
            Ui.Call(frm, "notifyIcon_DoubleClick", frm, EventArgs.Empty);
            Assert.True(Ui.Get(() => frm.Visible));
        }

        [Fact]
        public void NumListTakesIdsAndRangesOnceAndDropsJunk()
        {
            // "3-1" yields 1, 2 and 3, so a reversed range still counts. The second 2 and the
            // final 7 are duplicates and are dropped. "x", "0", "-5" and "7-" are all discarded,
            // leaving 1, 2, 3, 7.
            Assert.Equal(new List<int> { 1, 2, 3, 7 }, MyNumList.GetNumRange("3-1,2,2,x,0,-5,7-,7"));
            Assert.Equal(12, MyNumList.GetNumRange("1-20", 12).Count);
            // Order of appearance is kept and the list is cut at the limit: 5, then 1 and 2 from
            // "1-4", stop at 3.
            Assert.Equal(new List<int> { 5, 1, 2 }, MyNumList.GetNumRange("5,1-4", 3));
            Assert.Empty(MyNumList.GetNumRange(""));
        }
    }
}
