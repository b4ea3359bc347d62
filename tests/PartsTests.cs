/*
 * Tests pieces outside the main window: a MyService request and reply, the installer clearing one
 * add-in from every user hive, file-version comparison, and the QuadaTix window's title and
 * parameter label. The assembly attribute runs all test classes one at a time, so tests sharing
 * App.Main, Device or the registry never overlap.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using ProService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PartsTests
    {
        [Fact]
        public void ServiceRequestReachesTheHandlerAcrossIpc()
        {
            // remoting channels are per AppDomain: ToolKit's tests open theirs in the default one
            AppDomain domain = AppDomain.CreateDomain("Service", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // RoundTrip runs inside the new domain and hands its results back with SetData,
                // read here with GetData.
                domain.DoCallBack(RoundTrip);
                Assert.Equal("Choices,4", domain.GetData("Reply"));
                Assert.Equal("SecurityException", domain.GetData("Delegate"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static void RoundTrip()
        {
            // A unique service name keeps this service apart from any other that is open.
            string name = "PartsTest" + Guid.NewGuid().ToString("N");
            MyService sev = MyService.OpenService(name);
            // The handler echoes the whole request serialized, so the reply shows which values
            // crossed.
            sev.OnGetData += (Param e, out Param res) =>
            {
                res = new Param();
                res.Pa["Echo"] = MyService.SerializeObj(e);
            };
            Param p = new Param();
            p.Pa["StartVote"] = "Choices";
            p.Pa["ChoicesCount"] = 4;
            // The echoed values come back as "Choices" and 4.
            Param back = MyService.DeserializeObj<Param>((string)MyService.GetService(name).Request(p).Pa["Echo"]);
            AppDomain.CurrentDomain.SetData("Reply", back.Pa["StartVote"] + "," + back.Pa["ChoicesCount"]);
            p.Pa["Callback"] = new Action(Console.WriteLine);   // a delegate is no type of a request
            // Only the type name of the exception is stored, and the test expects
            // SecurityException.
            try { MyService.GetService(name).Request(p); }
            catch (Exception ex) { AppDomain.CurrentDomain.SetData("Delegate", ex.GetType().Name); }
            MyService.CloseService();
        }

        [Fact]
        public void ClearUserAddinsDeletesOnlyThatAddinOfEveryUser()
        {
            string addins = @"Software\Microsoft\Office\PowerPoint\Addins\";
            // Made-up SIDs with a GUID. u3 has no Addins key, so a user without one must not stop
            // the clearing.
            string u1 = "S-1-5-21-test-" + Guid.NewGuid().ToString("N"), u2 = u1 + "-2", u3 = u1 + "-3";
            Registry.Users.CreateSubKey(u1 + "\\" + addins + "ArsTest").Close();
            Registry.Users.CreateSubKey(u1 + "\\" + addins + "Other").Close();
            Registry.Users.CreateSubKey(u2 + "\\" + addins + "ArsTest").Close();
            Registry.Users.CreateSubKey(u3 + "\\Software").Close();
            try
            {
                Install.Install.ClearUserAddins("ArsTest");
                Assert.Null(Registry.Users.OpenSubKey(u1 + "\\" + addins + "ArsTest"));
                Assert.Null(Registry.Users.OpenSubKey(u2 + "\\" + addins + "ArsTest"));
                Assert.NotNull(Registry.Users.OpenSubKey(u1 + "\\" + addins + "Other"));
            }
            finally
            {
                // With false, DeleteSubKeyTree ignores a key already gone.
                foreach (string u in new[] { u1, u2, u3 }) Registry.Users.DeleteSubKeyTree(u, false);
            }
        }

        [Fact]
        public void CompareFileVerOrdersFileVersionsPartByPart()
        {
            string older = typeof(QuadaTix.FrmMain).Assembly.Location;   // 1.0.0.0
            string newer = typeof(object).Assembly.Location;             // 4.x
            Assert.Equal("1.0.0.0", QuadaTix.FrmMain.GetFileVer(older));
            // Negative when the first file is older, positive when newer, zero for the same file.
            Assert.True(QuadaTix.FrmMain.CompareFileVer(older, newer) < 0);
            Assert.True(QuadaTix.FrmMain.CompareFileVer(newer, older) > 0);
            Assert.Equal(0, QuadaTix.FrmMain.CompareFileVer(older, older));
            // A missing file gives an empty version.
            Assert.Equal("", QuadaTix.FrmMain.GetFileVer(older + ".missing"));
        }

        [Fact]
        public void QuadaTixWindowShowsItsArgumentsAndTheDllOfItsConfig()
        {
            Type program = typeof(QuadaTix.FrmMain).Assembly.GetType("QuadaTix.Program");
            // ArgsRun is set before the window is built.
            program.GetField("ArgsRun").SetValue(null, new string[] { "/x", "y" });
            using (QuadaTix.FrmMain frm = new QuadaTix.FrmMain())
            {
                // The title joins the system's bitness with the DLL from its config. The
                // parameters are joined with "; ".
                Assert.Equal((Environment.Is64BitOperatingSystem ? "64" : "32") + " Bit System [ArsAddin.dll]", frm.Text);
                Label(frm, "lblParam", "Parameters: /x; y");
            }
        }

        static void Label(object frm, string name, string text)
        {
            object c = frm.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
            Assert.Equal(text, ((System.Windows.Forms.Control)c).Text);
        }
    }
}
