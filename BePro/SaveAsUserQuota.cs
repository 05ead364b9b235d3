using System;
using System.Drawing;
using System.Windows.Forms;
using TelneLix;

namespace BePro
{
    /// <summary>
    /// 存为用户定额：为当前子目取定用户定额的编号、名称和单位。
    /// OK writes them into the item that the caller then adds to the book's user quota file;
    /// chkSync tells the caller to give the grid row the same code and name.
    /// </summary>
    class SaveAsUserQuota : Form
    {
        private QuotaItem item;
        private TextBox txtDebh;
        private TextBox txtXmmc;
        private TextBox txtDedw;
        internal CheckBox chkSync;
        private Button btnOK;
        private Button btnCancel;

        public SaveAsUserQuota(QuotaItem item)
        {
            this.item = item;
            InitializeComponent();
            // The title shows the book's name, or the raw dedh when the book is unknown.
            Text += string.Format("（{0}）", QuotaLib.QuotaInfoDictionary.ContainsKey(item.Dedh) ? QuotaLib.QuotaInfoDictionary[item.Dedh].Demc : item.Dedh);
            txtDebh.Text = item.Debh;
            txtXmmc.Text = item.Xmmc;
            txtDedw.Text = item.Dedw;
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(372, 160);
            txtDebh = new TextBox { Location = new Point(60, 12), Size = new Size(120, 21) };
            txtXmmc = new TextBox { Location = new Point(60, 40), Size = new Size(300, 21) };
            txtDedw = new TextBox { Location = new Point(60, 68), Size = new Size(80, 21) };
            chkSync = new CheckBox { Text = "同时修改当前子目的编号和名称", Location = new Point(12, 98), AutoSize = true, Checked = true };
            btnOK = new Button { Text = "保存", Location = new Point(204, 126), Size = new Size(75, 24) };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Text = "取消", Location = new Point(285, 126), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] {
                new Label { Text = "编号：", Location = new Point(12, 15), AutoSize = true }, txtDebh,
                new Label { Text = "名称：", Location = new Point(12, 43), AutoSize = true }, txtXmmc,
                new Label { Text = "单位：", Location = new Point(12, 71), AutoSize = true }, txtDedw,
                chkSync, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "存为用户定额";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The code is the key of the user quota file, so it cannot be empty.
            if (txtDebh.Text.Trim() == "")
            {
                MessageBox.Show("      请输入用户定额的编号。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The item changes only after the code check passes, and Cancel leaves it untouched.
            // The name and unit may be empty.
            item.Debh = txtDebh.Text.Trim();
            item.Xmmc = txtXmmc.Text.Trim();
            item.Dedw = txtDedw.Text.Trim();
            DialogResult = DialogResult.OK;
        }
    }
}
