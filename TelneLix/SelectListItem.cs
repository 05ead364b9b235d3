using System;
using System.Data;
using System.Windows.Forms;

namespace TelneLix
{
    /// <summary>
    /// 选择清单项目：同一编码有多条清单时，由用户选定其中一条。
    /// </summary>
    public class SelectListItem : Form
    {
        private DataGridView dgvQdxm;
        private Button btnOK;

        /// <summary>
        /// 选定的清单行；未选定时为 null。
        /// </summary>
        public DataRow SelectQdxm { get; private set; }

        public SelectListItem(DataTable table)
        {
            Text = "选择清单";
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(600, 300);
            dgvQdxm = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                DataSource = table
            };
            btnOK = new Button { Text = "确定", Dock = DockStyle.Bottom };
            btnOK.Click += btnOK_Click;
            // Double-clicking a row confirms it just as the OK button does.
            dgvQdxm.CellDoubleClick += btnOK_Click;
            Controls.Add(dgvQdxm);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // With an empty table there is no current row, so the dialog stays open and SelectQdxm
            // stays null.
            if (dgvQdxm.CurrentRow == null)
                return;
            // A grid bound to a DataTable lists it through DataRowViews, so the cast holds.
            SelectQdxm = ((DataRowView)dgvQdxm.CurrentRow.DataBoundItem).Row;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
