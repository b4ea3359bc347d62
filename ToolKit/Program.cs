/*
 * Entry point: it sets RunBack when any argument equals "/b" in any case, then creates the SDK,
 * fills the keypad type table and builds the main form, in that order, and runs it. It also holds
 * a helper that picks an installed font and a delay that keeps pumping messages.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LanriRo;

namespace ToolKit
{
    static class Program
    {
        public static MySDK SDK = null;
        public static FrmMain FmMain = null;
        /// <summary>
        /// 后台运行（参数 /b 启动时隐藏到托盘，关闭窗体时只隐藏）
        /// </summary>
        public static bool RunBack = false;
        /// <summary>
        /// 是否启用键盘配对
        /// </summary>
        public static bool SupportMatch = true;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            RunBack = args.Any(a => a.ToLower() == "/b");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateMain());
        }

        /// <summary>
        /// 创建 SDK、键盘类型信息和主窗体
        /// </summary>
        public static FrmMain CreateMain()
        {
            SDK = new MySDK();
            KeypadTypeInfo.InitKeypadType();
            FmMain = new FrmMain();
            return FmMain;
        }

        /// <summary>
        /// 返回列表中第一个已安装字体的同样大小的字体，都没有时返回原字体
        /// </summary>
        public static Font TryGetFont(Font font, string[] fontNames)
        {
            using (InstalledFontCollection fonts = new InstalledFontCollection())
            {
                foreach (string name in fontNames)
                {
                    // Names must match a family name exactly, and the first installed name in the
                    // list wins. For example, with {"A","B"} where only B is installed, the result
                    // is B at the same size and style. A new Font is returned in that case, while
                    // the original is returned as is otherwise.
                    if (fonts.Families.Any(f => f.Name == name)) return new Font(name, font.Size, font.Style);
                }
            }
            return font;
        }

        /// <summary>
        /// 延时，期间处理消息
        /// </summary>
        public static void Delay(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                // DoEvents lets clicks, timers and events run during the wait, so handlers can
                // re-enter the caller. Sleep(1) keeps the loop from spinning a core.
                Application.DoEvents();
                Thread.Sleep(1);
            }
        }
    }
}
