using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TelneLix
{
    /// <summary>
    /// 关于：显示正在运行的程序的名称（主窗口标题）和版本。
    /// </summary>
    public class AboutBox : Form
    {
        private Label lblProduct;
        private Label lblVersion;
        private Button btnOK;

        public AboutBox()
        {
            InitializeComponent();
            // The names come from the program that is running (BePro.exe or BelteVia.exe) and
            // its main window.
            AssemblyName name = (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName();
            Form main = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            lblProduct.Text = main != null && main.Text != "" ? main.Text : name.Name;
            lblVersion.Text = string.Format("{0} 版本 {1}", name.Name, name.Version);
            Text = "关于 " + lblProduct.Text;
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(340, 116);
            lblProduct = new Label { Location = new Point(20, 20), Size = new Size(300, 20), Font = new Font(Font.FontFamily, 12f, FontStyle.Bold) };
            lblVersion = new Label { Location = new Point(20, 50), Size = new Size(300, 16) };
            btnOK = new Button { Text = "确定", Location = new Point(245, 80), Size = new Size(75, 24), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { lblProduct, lblVersion, btnOK });
            AcceptButton = btnOK;
            CancelButton = btnOK;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }
    }
}
