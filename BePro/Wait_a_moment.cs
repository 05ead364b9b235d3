using System;
using System.Drawing;
using System.Windows.Forms;

namespace BePro
{
    /// <summary>
    /// 请稍候：长时间计算时显示的无边框提示窗，由调用者 Show/Refresh 后在计算完成时 Close。
    /// </summary>
    class Wait_a_moment : Form
    {
        public Wait_a_moment()
        {
            Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle, Text = "正在计算，请稍候……" });
            ClientSize = new Size(240, 60);
            Cursor = Cursors.WaitCursor;
            // With no border and no close button, the window goes away only when the caller closes
            // it.
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }
    }
}
