/*
 * Shows a grid of keypads that answer during a hardware test, one row per keypad, with a connected
 * text and the battery voltage, coloured red when it is below the low value for that keypad type.
 * The constructor subscribes to the SDK's KeyStatus event, and FormClosing stops the test and
 * unsubscribes. Reports are added to the grid only while IsStartTest is true, and that flag is set
 * only after the grid is cleared and HardTest.Start is called.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanriRo;

namespace ToolKit
{
    /// <summary>
    /// 键盘测试：列出应答的键盘及其在线状态和电压，电压低于该型号的低电压警示值时标红
    /// </summary>
    public class FrmKeypadTest : Form
    {
        private Button btnStartTest;
        private Button btnStopTest;
        private DataGridView dgvKeypadTest;
        private DataGridViewTextBoxColumn KeypadID;
        private DataGridViewTextBoxColumn TestStatus;
        private DataGridViewTextBoxColumn Voltage;

        public bool IsStartTest { get; private set; }

        public FrmKeypadTest()
        {
            InitializeComponent();
            MyLanguage.InitLan(this);
            // The same handler is removed in FrmKeypadTest_FormClosing, so the SDK stops calling
            // into this form once it closes.
            Program.SDK.HardTest.KeyStatus += HardTest_KeyStatus;
            ShowTestButton();
        }

        private void InitializeComponent()
        {
            this.btnStartTest = new Button();
            this.btnStopTest = new Button();
            this.dgvKeypadTest = new DataGridView();
            this.KeypadID = new DataGridViewTextBoxColumn();
            this.TestStatus = new DataGridViewTextBoxColumn();
            this.Voltage = new DataGridViewTextBoxColumn();
            // 
            // btnStartTest
            // 
            this.btnStartTest.Location = new Point(12, 12);
            this.btnStartTest.Name = "btnStartTest";
            this.btnStartTest.Size = new Size(120, 30);
            this.btnStartTest.Text = "开始测试";
            this.btnStartTest.Click += new EventHandler(this.btnStartTest_Click);
            // 
            // btnStopTest
            // 
            this.btnStopTest.Location = new Point(144, 12);
            this.btnStopTest.Name = "btnStopTest";
            this.btnStopTest.Size = new Size(120, 30);
            this.btnStopTest.Text = "停止测试";
            this.btnStopTest.Click += new EventHandler(this.btnStopTest_Click);
            // 
            // dgvKeypadTest
            // 
            this.KeypadID.Name = "KeypadID";
            this.KeypadID.HeaderText = LanText.KeypadID;
            this.TestStatus.Name = "TestStatus";
            this.TestStatus.HeaderText = LanText.TestStatus;
            this.Voltage.Name = "Voltage";
            this.Voltage.HeaderText = LanText.Voltage;
            this.dgvKeypadTest.Columns.AddRange(new DataGridViewColumn[] { this.KeypadID, this.TestStatus, this.Voltage });
            this.dgvKeypadTest.AllowUserToAddRows = false;
            this.dgvKeypadTest.AllowUserToDeleteRows = false;
            this.dgvKeypadTest.ReadOnly = true;
            this.dgvKeypadTest.RowHeadersVisible = false;
            this.dgvKeypadTest.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvKeypadTest.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvKeypadTest.Location = new Point(12, 54);
            this.dgvKeypadTest.Name = "dgvKeypadTest";
            this.dgvKeypadTest.Size = new Size(410, 300);
            // 
            // FrmKeypadTest
            // 
            this.ClientSize = new Size(434, 366);
            this.Controls.Add(this.btnStartTest);
            this.Controls.Add(this.btnStopTest);
            this.Controls.Add(this.dgvKeypadTest);
            this.Name = "FrmKeypadTest";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "键盘测试";
            this.FormClosing += new FormClosingEventHandler(this.FrmKeypadTest_FormClosing);
        }

        private void ShowTestButton()
        {
            btnStartTest.Enabled = !IsStartTest;
            btnStopTest.Enabled = IsStartTest;
        }

        private void btnStartTest_Click(object sender, EventArgs e)
        {
            if (Program.FmMain.IsNotConnectMsg(true, true)) return;
            Program.FmMain.StopMainCmd();
            // Keypads from the previous run are removed, so the grid lists only the keypads that
            // answer this run.
            dgvKeypadTest.Rows.Clear();
            Program.SDK.HardTest.Start();
            IsStartTest = true;
            ShowTestButton();
        }

        private void btnStopTest_Click(object sender, EventArgs e)
        {
            StopTest();
        }

        public void StopTest()
        {
            Program.SDK.HardTest.Stop();
            IsStartTest = false;
            ShowTestButton();
        }

        private void HardTest_KeyStatus(string BaseTag, int KeyID, string KeySN, string KeypadType, double BatteryVoltage)
        {
            // Reports that arrive before Start or after Stop are dropped.
            if (!IsStartTest) return;
            string key = KeyID > 0 ? KeyID.ToString() : KeySN;
            DataGridViewRow row = null;
            // AllowUserToAddRows is false, so there is no placeholder row whose null Tag would
            // throw here. Each row added below gets its Tag before this scan reaches it.
            foreach (DataGridViewRow r in dgvKeypadTest.Rows) if (r.Tag.ToString() == key) row = r;
            if (row == null)
            {
                row = dgvKeypadTest.Rows[dgvKeypadTest.Rows.Add()];
                row.Tag = key;
            }
            row.Cells["KeypadID"].Value = key;
            row.Cells["TestStatus"].Value = LanText.TxtFootIsConnect.Trim();
            row.Cells["Voltage"].Value = BatteryVoltage.ToString("0.00");
            KeypadTypeInfo info;
            // If the keypad type is unknown, the row stays black. The raw double is compared, not
            // the rounded text: with a low value of 2.8, a voltage of 2.799 shows as "2.80" but is
            // still red.
            bool isLow = KeypadTypeInfo.DicKeypadType.TryGetValue(KeypadType, out info) && BatteryVoltage < info.BatteryVoltageLow;
            row.Cells["Voltage"].Style.ForeColor = isLow ? Color.Red : Color.Black;
        }

        private void FrmKeypadTest_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopTest();
            Program.SDK.HardTest.KeyStatus -= HardTest_KeyStatus;
        }
    }
}
