/*
 * Registers or unregisters a DLL, named by the DllName app setting, from the x86 and x64 folders
 * beside the executable into the Windows system folders through regsvr32. This happens either from
 * the two buttons or automatically when the program is started with /i or /u. Each run first
 * mirrors the local BaseDriver x86 and x64 folders into the Windows directory. It then calls
 * RegFile once per architecture, which copies the DLL unless a newer copy is installed and runs
 * the silent regsvr32 from the target folder. Any command-line argument clears the shared static
 * ShowErrInfo, which silences the helpers' error dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace QuadaTix
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Shared by the static helpers; FrmMain_Load clears it whenever any argument is given, so
        /// unattended runs skip their error dialogs, though CopyDriver ignores it.
        /// </summary>
        private static bool ShowErrInfo = true;
        /// <summary>
        /// The same file name is looked up in both the x86 and x64 source folders.
        /// </summary>
        string DLLName = System.Configuration.ConfigurationSettings.AppSettings["DllName"];

        public FrmMain()
        {
            InitializeComponent();
            this.lblParam.Text = "Parameters: " + System.String.Join("; ", Program.ArgsRun);
            this.Text = (System.Environment.Is64BitOperatingSystem ? "64" : "32") + " Bit System [" + this.DLLName + "]";
        }

        /// <summary>
        /// 前者-后者 Ver返回负数 表示 前者小于后者
        /// </summary>
        public static int CompareFileVer(string file1, string file2)
        {
            // Compares dotted parts as integers from left to right and returns the first nonzero
            // difference, and a missing or unparsable part counts as 0. For example, 1.2.10
            // against 1.2 gives 10, while 1.2.0 against 1.2 gives 0. A missing file yields an
            // empty version, which splits into one empty part that compares as 0.
            int result = 0;
            try
            {
                string ver1 = GetFileVer(file1);
                string ver2 = GetFileVer(file2);

                string[] arver1 = ver1.Split('.');
                string[] arver2 = ver2.Split('.');
                int len1 = arver1.GetLength(0);
                int len2 = arver2.GetLength(0);
                int len = len1;
                if (len2 > len1) { len = len2; }
                for (int i = 0; i < len; i++)
                {
                    int iVal1 = 0, iVal2 = 0;
                    if (i < len1) int.TryParse(arver1[i], out iVal1);
                    if (i < len2) int.TryParse(arver2[i], out iVal2);
                    result = iVal1 - iVal2;
                    if (result != 0) break;
                }
            }
            catch (Exception err) { if (ShowErrInfo) MessageBox.Show(err.ToString()); }

            return result;
        }

        public static string RegFile(string fileFrom, bool isToDirWOW64, bool isReg)
        {
            // Stays empty when any step throws, including a nonzero regsvr32 exit, so the caller
            // shows a blank version line for that architecture.
            string retVer = "";
            try
            {
                string fileName = Path.GetFileName(fileFrom);
                // The parent of the system directory is the Windows folder. On a 64-bit OS,
                // SysWOW64 receives the 32-bit build and System32 the native one.
                string rootDir = Directory.GetParent(Environment.SystemDirectory).ToString() + @"\";
                string toDir = "";
                if (isToDirWOW64)
                {
                    toDir = rootDir + @"SysWOW64\";
                }
                else
                {
                    toDir = rootDir + @"System32\";
                }

                string fileTo = toDir + fileName;

                string fromVer = GetFileVer(fileFrom);
                // Read before any copy, so the To part reports the previously installed version,
                // or empty if there was none.
                string toVer = GetFileVer(fileTo);
                if (isReg)
                {
                    // Overwrites unless the target exists with a strictly higher version, so an
                    // equal version is replaced. Unregistering never copies and works on whatever
                    // file is already in the target folder.
                    if (!(File.Exists(fileTo) && CompareFileVer(fileFrom, fileTo) < 0))
                    {
                        File.Copy(fileFrom, fileTo, true);
                    }

                }

                using (Process p = new Process())
                {
                    // Taking regsvr32 from the DLL's own folder gives a registrar with the DLL's
                    // bitness.
                    p.StartInfo.FileName = toDir + @"Regsvr32.exe";
                    p.StartInfo.Arguments = "/s ";
                    if (!isReg) p.StartInfo.Arguments += "/u ";
                    // /s suppresses regsvr32's own dialogs. Quotes are stripped from the path
                    // before it is wrapped in quotes, so spaces survive.
                    p.StartInfo.Arguments += "\"" + fileTo.Replace("\"", "") + "\"";

                    p.Start();
                    // Blocks the UI thread until regsvr32 ends. Its exit code is the only success
                    // signal, and a nonzero code becomes an exception caught below.
                    p.WaitForExit();
                    if (p.ExitCode != 0) throw new Exception(p.StartInfo.FileName + " " + p.StartInfo.Arguments + " exit code: " + p.ExitCode);
                }

                retVer = "From: " + fromVer + "    To: " + toVer;

            }
            catch (Exception err) { if (ShowErrInfo) MessageBox.Show(err.ToString()); }



            return retVer;
        }

        private void RegDLL(bool isReg)
        {
            // RegFile and CopyDriver catch their own exceptions, so the buttons are re-enabled
            // even when a step fails.
            btnReg.Enabled = false;
            btnUnReg.Enabled = false;

            // Runs for unregistration as well as registration.
            CopyDriver();

            string fileFrom_x86 = Application.StartupPath + @"\x86\" + DLLName;
            string fileFrom_x64 = Application.StartupPath + @"\x64\" + DLLName;

            string strRetVer = "";
            // A 64-bit OS processes both builds, one label line each; a 32-bit OS sends only the
            // x86 build to System32.
            if (Environment.Is64BitOperatingSystem)
            {
                strRetVer = RegFile(fileFrom_x86, true, isReg);
                lblFileVer.Text = "x86    " + strRetVer;

                strRetVer = RegFile(fileFrom_x64, false, isReg);
                lblFileVer.Text += "\r\nx64    " + strRetVer;
            }
            else
            {
                strRetVer = RegFile(fileFrom_x86, false, isReg);
                lblFileVer.Text = strRetVer;
            }


            btnReg.Enabled = true;
            btnUnReg.Enabled = true;
            if (btnReg.Visible) btnReg.Select();
        }

        private void CopyDriver()
        {
            try
            {
                // Copies only the files directly inside each source folder, overwriting existing
                // copies. Subfolders are not copied and nothing is deleted.
                string homebaseDriver = Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + @"\BaseDriver\";
                string localbaseDriver = Application.StartupPath + @"\BaseDriver\";
                if (!Directory.Exists(homebaseDriver)) Directory.CreateDirectory(homebaseDriver);
                List<string> ls_destpath = new List<string>();
                List<string> ls_srcpath = new List<string>();
                ls_destpath.Add(homebaseDriver + @"x86\");
                ls_srcpath.Add(localbaseDriver + @"x86\");
                ls_destpath.Add(homebaseDriver + @"x64\");
                ls_srcpath.Add(localbaseDriver + @"x64\");
                for (int i = 0; i < ls_srcpath.Count; i++)
                {
                    string destpath = ls_destpath[i];
                    string srcpath = ls_srcpath[i];
                    // A missing or empty source folder is skipped without creating its
                    // destination.
                    if (Directory.Exists(srcpath))
                    {
                        string[] files = Directory.GetFiles(srcpath);
                        if (files.Length > 0)
                        {
                            if (!Directory.Exists(destpath)) Directory.CreateDirectory(destpath);
                            foreach (string file in files)
                            {
                                try
                                {
                                    File.Copy(file, destpath + Path.GetFileName(file), true);
                                }
                                catch (Exception err)
                                {
                                    // A failing file is reported and the loop continues with the
                                    // rest.
                                    MessageBox.Show(err.ToString());
                                }
                            }
                        }
                    }
                }

            }

            catch (Exception err) { MessageBox.Show(err.ToString()); }



        }



        public static string GetFileVer(string filePath)
        {
            string result = "";
            // Callers rely on an empty string here rather than an exception for a missing file.
            if (File.Exists(filePath))
            {
                FileVersionInfo fv = FileVersionInfo.GetVersionInfo(filePath);
                result = fv.FileVersion;
            }
            return result;
        }

        public static string GetOSBit()
        {
            try
            {
                // Keeps the AddressWidth of the last processor WMI returns, for example "64". It
                // returns an empty string if none is found and the exception text on failure.
                string processorAddress = "";

                System.Management.ConnectionOptions conOption = new System.Management.ConnectionOptions();
                System.Management.ManagementScope conScope = new System.Management.ManagementScope("//localhost", conOption);
                System.Management.ObjectQuery conQuery = new System.Management.ObjectQuery("select AddressWidth from Win32_Processor");
                System.Management.ManagementObjectSearcher conSearcher = new System.Management.ManagementObjectSearcher(conScope, conQuery);
                System.Management.ManagementObjectCollection conReturnCollection = conSearcher.Get();
                foreach (System.Management.ManagementObject conReturn in conReturnCollection)
                {
                    processorAddress = conReturn["AddressWidth"].ToString();
                }

                return processorAddress;
            }
            catch (Exception err)
            {
                return err.ToString();
            }
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // Arguments are joined with spaces and lowercased, so only a lone /i or /u, in any
            // case, runs unattended; other arguments just show the form with error dialogs
            // suppressed.
            string args = string.Join(" ", Program.ArgsRun);
            args = args.ToLower();
            if (args.Length > 0) ShowErrInfo = false;
            switch (args)
            {
                case "/i":
                    RegDLL(true);
                    // Closing the main form here ends the program once the work is done.
                    Close();
                    break;
                case "/u":
                    RegDLL(false);
                    Close();
                    break;
                default: break;
            }
        }

        private void btnReg_Click(object sender, EventArgs e)
        {
            RegDLL(true);
        }

        private void btnUnReg_Click(object sender, EventArgs e)
        {
            RegDLL(false);
        }
    }
}
