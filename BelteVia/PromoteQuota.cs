using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BelteVia
{
    /// <summary>
    /// 推广套项：把一条清单已套的定额复制到同类清单（12 位编码中前 9 位相同的其它清单）上。
    /// CanPromote tells whether the list can be promoted at all (it has quotas and a code of at
    /// least 12 characters); CheckedQdids gives the qdid of each list the user ticked. Lists that
    /// have no quotas yet are ticked to begin with.
    /// </summary>
    class PromoteQuota : Form
    {
        private DataRow promote;
        private Label lblPromote;
        private ListView lvwList;
        private CheckBox chkAll;
        private Button btnOK;
        private Button btnCancel;

        public IEnumerable<int> CheckedQdids
        {
            get { return lvwList.CheckedItems.Cast<ListViewItem>().Select(i => (int)i.Tag).ToList(); }
        }

        public PromoteQuota(DataRow promote, DataSet ds)
        {
            this.promote = promote;
            InitializeComponent();
            string bh = (string)promote["bh"];
            lblPromote.Text = string.Format("将清单 {0} {1} 的定额子目推广到以下清单（按工程量比例复制）：", bh, promote["mc"]);
            if (!CanPromote())
                return;
            string bill = bh.Substring(0, bh.Length - 3);
            // Lists in document order: sections by fbxh, then lists by qdxh.
            using (DataView separates = new DataView(ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRow list in separates.Cast<DataRowView>().SelectMany(sv => sv.Row.GetChildRows("SeparateList")
                    .Where(r => r.RowState != DataRowState.Deleted).OrderBy(r => Convert.ToInt32(r["qdxh"]))))
                {
                    string listBh = (string)list["bh"];
                    if (list == promote || listBh.Length < 12 || listBh.Substring(0, listBh.Length - 3) != bill)
                        continue;
                    int quotas = list.GetChildRows("ListQuota").Length;
                    ListViewItem item = new ListViewItem(new string[] { listBh, (string)list["mc"], (string)list["dw"],
                        string.Format("{0}", list["gcyl"]), quotas > 0 ? string.Format("已套{0}项", quotas) : "" });
                    item.Tag = (int)list["qdid"];
                    item.Checked = quotas == 0;
                    lvwList.Items.Add(item);
                }
            }
        }

        public bool CanPromote()
        {
            return promote.GetChildRows("ListQuota").Length > 0 && ((string)promote["bh"]).Length >= 12;
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(524, 320);
            lblPromote = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
            lvwList = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
            lvwList.Columns.Add("项目编码", 110);
            lvwList.Columns.Add("项目名称", 200);
            lvwList.Columns.Add("单位", 50);
            lvwList.Columns.Add("工程量", 80);
            lvwList.Columns.Add("套项", 70);
            chkAll = new CheckBox { Text = "全选", Location = new Point(8, 8), AutoSize = true };
            chkAll.CheckedChanged += (s, e) => { foreach (ListViewItem item in lvwList.Items) item.Checked = chkAll.Checked; };
            btnOK = new Button { Text = "推广", Location = new Point(360, 6), Size = new Size(75, 24), DialogResult = DialogResult.OK };
            btnCancel = new Button { Text = "取消", Location = new Point(441, 6), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Panel pnlBottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            pnlBottom.Controls.AddRange(new Control[] { chkAll, btnOK, btnCancel });
            Controls.Add(lvwList);
            Controls.Add(lblPromote);
            Controls.Add(pnlBottom);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "推广套项";
        }
    }
}
