using System;
using System.Drawing;
using System.Windows.Forms;

namespace BePro
{
    /// <summary>
    /// 恢复提示：打开工程时发现其上次未正常关闭留下的工作文件夹，询问是否从中恢复。
    /// Yes restores from that folder; No opens the saved project file again.
    /// </summary>
    class RestoreMassageBox : Form
    {
        private Label lblMessage;
        private Button btnYes;
        private Button btnNo;

        public RestoreMassageBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(400, 132);
            lblMessage = new Label
            {
                Location = new Point(16, 16), Size = new Size(368, 72),
                Text = "此工程上次没有正常关闭，它的工作文件夹还在。\r\n\r\n"
                    + "选择「是」从工作文件夹恢复上次未保存的工作；\r\n"
                    + "选择「否」重新打开已保存的工程文件。"
            };
            btnYes = new Button { Text = "是(&Y)", Location = new Point(228, 96), Size = new Size(75, 24), DialogResult = DialogResult.Yes };
            btnNo = new Button { Text = "否(&N)", Location = new Point(309, 96), Size = new Size(75, 24), DialogResult = DialogResult.No };
            Controls.AddRange(new Control[] { lblMessage, btnYes, btnNo });
            AcceptButton = btnYes;
            CancelButton = btnNo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "恢复工程";
        }
    }
}
