using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace TelneLix
{
    /// <summary>
    /// 未计价材料：套用定额时列出其未计价的材料，由用户核定名称、单位、单价、含量和处理方式。
    /// The rows of the table from QuotaItem.UnaddTable are edited in place; the caller then hands
    /// the same table to QuotaItem.SyncUnadd. The dialog has no cancel, so every row stays.
    /// </summary>
    public class AskUnadd : Form
    {
        // The choices in the order of UnaddExecuteMethod's values Add, Other, Lose.
        private static readonly string[] methods = { "计入", "计入其它", "忽略" };
        private DataTable table;
        private Label lblPrompt;
        private DataGridView dgvUnadd;
        private Button btnOK;

        public AskUnadd(DataTable table, decimal rate)
        {
            this.table = table;
            InitializeComponent();
            // The amounts in the table are already multiplied by the item's rate (e.g. "A1-1*2").
            if (rate != 1)
                lblPrompt.Text += string.Format("（含量已乘组价系数 {0}）", rate);
            dgvUnadd.DataSource = table;
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(520, 240);
            lblPrompt = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft, Text = "此定额含有未计价材料，请核定其单价、含量及处理方式" };
            dgvUnadd = new DataGridView
            {
                Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.CellSelect
            };
            DataGridViewComboBoxColumn wjfs = new DataGridViewComboBoxColumn { Name = "wjfs", HeaderText = "处理方式", Width = 90 };
            wjfs.Items.AddRange(methods);
            dgvUnadd.Columns.AddRange(
                new DataGridViewTextBoxColumn { DataPropertyName = "clmc", HeaderText = "材料名称", Width = 200 },
                new DataGridViewTextBoxColumn { DataPropertyName = "cldw", HeaderText = "单位", Width = 50 },
                new DataGridViewTextBoxColumn { DataPropertyName = "cljg", HeaderText = "单价", Width = 80 },
                new DataGridViewTextBoxColumn { DataPropertyName = "clyl", HeaderText = "含量", Width = 80 },
                wjfs);
            // A value that does not parse is dropped and the cell keeps its old value.
            dgvUnadd.DataError += (s, e) => e.ThrowException = false;
            btnOK = new Button { Text = "确定", Dock = DockStyle.Bottom, Height = 28, DialogResult = DialogResult.OK };
            Controls.Add(dgvUnadd);
            Controls.Add(lblPrompt);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "未计价材料";
            Load += (s, e) =>
            {
                // The method column is filled by hand, as a combo column bound to the enum shows
                // its raw names under Mono.
                for (int i = 0; i < table.Rows.Count; i++)
                    dgvUnadd.Rows[i].Cells["wjfs"].Value = methods[(byte)(UnaddExecuteMethod)table.Rows[i]["wjfs"]];
            };
            FormClosing += AskUnadd_FormClosing;
        }

        private void AskUnadd_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Commits a cell still being edited, so the caller reads the last typed value.
            dgvUnadd.EndEdit();
            BindingContext[table].EndCurrentEdit();
            for (int i = 0; i < table.Rows.Count; i++)
                table.Rows[i]["wjfs"] = (UnaddExecuteMethod)Array.IndexOf(methods, dgvUnadd.Rows[i].Cells["wjfs"].Value);
        }
    }
}
