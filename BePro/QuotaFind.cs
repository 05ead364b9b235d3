using System;
using System.Drawing;
using System.Windows.Forms;
using TelneLix;

namespace BePro
{
    /// <summary>
    /// 查询定额：输入名称中的文字，选择在一本定额中查找或在某年发布的所有定额中查找。
    /// The caller reads rdbByQuota.Checked, then cmbQuotaYear.SelectedValue as the book's dedh
    /// (string) when searching one book, or as the year (int) otherwise, and txtFindText.Text.
    /// </summary>
    class QuotaFind : Form
    {
        private string dedh;
        internal RadioButton rdbByQuota;
        internal RadioButton rdbByYear;
        internal ComboBox cmbQuotaYear;
        internal TextBox txtFindText;
        private Button btnOK;
        private Button btnCancel;

        public QuotaFind(string dedh)
        {
            this.dedh = dedh;
            InitializeComponent();
            BindQuotaYear();
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(368, 138);
            Label lblFind = new Label { Text = "名称中含有：", Location = new Point(12, 15), AutoSize = true };
            txtFindText = new TextBox { Location = new Point(96, 12), Size = new Size(260, 21) };
            rdbByQuota = new RadioButton { Text = "在定额中查找", Location = new Point(12, 44), AutoSize = true, Checked = true };
            rdbByYear = new RadioButton { Text = "在同年发布的定额中查找", Location = new Point(130, 44), AutoSize = true };
            rdbByQuota.CheckedChanged += (s, e) => BindQuotaYear();
            cmbQuotaYear = new ComboBox { Location = new Point(12, 72), Size = new Size(344, 20), DropDownStyle = ComboBoxStyle.DropDownList };
            btnOK = new Button { Text = "查找", Location = new Point(200, 104), Size = new Size(75, 24) };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Text = "取消", Location = new Point(281, 104), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { lblFind, txtFindText, rdbByQuota, rdbByYear, cmbQuotaYear, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "查询定额";
        }

        /// <summary>
        /// Lists the books (dedh, demc) or the years (year, name), preselecting the current book or
        /// its year.
        /// </summary>
        private void BindQuotaYear()
        {
            bool byQuota = rdbByQuota.Checked;
            cmbQuotaYear.DataSource = byQuota ? QuotaLib.QuotaTable() : QuotaLib.YearsTable();
            cmbQuotaYear.DisplayMember = byQuota ? "demc" : "name";
            cmbQuotaYear.ValueMember = byQuota ? "dedh" : "year";
            // A null or unknown dedh leaves the combo's default selection.
            if (dedh != null && QuotaLib.QuotaInfoDictionary.ContainsKey(dedh))
                cmbQuotaYear.SelectedValue = byQuota ? (object)dedh : QuotaLib.QuotaInfoDictionary[dedh].Year;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Without a selection or with blank text, the dialog stays open.
            if (cmbQuotaYear.SelectedValue == null || txtFindText.Text.Trim() == "")
            {
                MessageBox.Show("      请输入要查找的文字并选择定额。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
