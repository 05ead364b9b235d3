using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelteVia
{
    /// <summary>
    /// 粘贴清单：询问粘贴的清单是否重新编排流水号，以及是否复制工程量。
    /// </summary>
    class LQPasteDialog : Form
    {
        private CheckBox chkNewLsh;
        private CheckBox chkCopyGcyl;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>粘贴的清单取清单库中下一个可用的流水号</summary>
        public bool isNewLsh { get { return chkNewLsh.Checked; } }

        /// <summary>复制工程量（及其计算式）</summary>
        public bool isCopyGcyl { get { return chkCopyGcyl.Checked; } }

        public LQPasteDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(344, 110);
            chkNewLsh = new CheckBox { Text = "重新编排清单编码的流水号（取下一个可用编码）", Location = new Point(16, 16), AutoSize = true, Checked = true };
            chkCopyGcyl = new CheckBox { Text = "复制工程量", Location = new Point(16, 44), AutoSize = true, Checked = true };
            btnOK = new Button { Text = "粘贴", Location = new Point(176, 76), Size = new Size(75, 24), DialogResult = DialogResult.OK };
            btnCancel = new Button { Text = "取消", Location = new Point(257, 76), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { chkNewLsh, chkCopyGcyl, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "粘贴清单";
        }
    }
}
