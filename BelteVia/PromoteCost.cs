using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TelneLix;

namespace BelteVia
{
    /// <summary>
    /// 推广单价计算：把当前定额子目的单价计算表（取费行）及其锁定状态复制到勾选的其它子目，并重新计算。
    /// </summary>
    class PromoteCost : Form
    {
        private LeDoc leDoc;
        private DataRow quota;
        private ListView lvwQuota;
        private CheckBox chkAll;
        private Button btnOK;
        private Button btnCancel;

        public PromoteCost(LeDoc leDoc, DataRow quota)
        {
            this.leDoc = leDoc;
            this.quota = quota;
            InitializeComponent();
            Text += string.Format("：{0} {1}", quota["bh"], quota["mc"]);
            // Items in document order: sections by fbxh, lists by qdxh, items by zmxh.
            using (DataView separates = new DataView(leDoc.Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRow list in separates.Cast<DataRowView>().SelectMany(sv => Children(sv.Row, "SeparateList", "qdxh")))
                {
                    foreach (DataRow target in Children(list, "ListQuota", "zmxh"))
                    {
                        if (target == quota || (string)target["bh"] == "")
                            continue;
                        ListViewItem item = new ListViewItem(new string[] { (string)target["bh"], (string)target["mc"], string.Format("{0} {1}", list["bh"], list["mc"]) });
                        item.Tag = target;
                        lvwQuota.Items.Add(item);
                    }
                }
            }
        }

        private static IOrderedEnumerable<DataRow> Children(DataRow parent, string relation, string order)
        {
            return parent.GetChildRows(relation).Where(r => r.RowState != DataRowState.Deleted).OrderBy(r => Convert.ToInt32(r[order]));
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(524, 320);
            lvwQuota = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
            lvwQuota.Columns.Add("定额编号", 90);
            lvwQuota.Columns.Add("名称", 220);
            lvwQuota.Columns.Add("所属清单", 200);
            chkAll = new CheckBox { Text = "全选", Location = new Point(8, 8), AutoSize = true };
            chkAll.CheckedChanged += (s, e) => { foreach (ListViewItem item in lvwQuota.Items) item.Checked = chkAll.Checked; };
            btnOK = new Button { Text = "推广", Location = new Point(360, 6), Size = new Size(75, 24) };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Text = "取消", Location = new Point(441, 6), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Panel pnlBottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            pnlBottom.Controls.AddRange(new Control[] { chkAll, btnOK, btnCancel });
            Controls.Add(lvwQuota);
            Controls.Add(pnlBottom);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "推广单价计算";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            CostRule rule = leDoc.ExtractCostRuleFromQuota(quota);
            foreach (ListViewItem item in lvwQuota.CheckedItems)
            {
                DataRow target = (DataRow)item.Tag;
                leDoc.CopyCostFromCostRule(target, rule);
                target["sdqf"] = quota["sdqf"];
                leDoc.CalcQuota(target);
            }
            leDoc.QdGather();
            DialogResult = DialogResult.OK;
        }
    }
}
