/*
 * Stores the command-line arguments in the static ArgsRun, which FrmMain reads for its label and
 * Load switch, then runs FrmMain.
 */
using System;
using System.Windows.Forms;

namespace QuadaTix
{
    static class Program
    {
        static public string[] ArgsRun;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ArgsRun = args;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }
    }
}
