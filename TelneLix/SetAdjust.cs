using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TelneLix
{
    /// <summary>
    /// 调整子目设置：勾选本调整子目所调整的定额子目。
    /// The ticked items' zmid values are written to the adjustment row's tzxx as a comma list,
    /// which CalcAdjustQuota reads. Only ordinary items of the same book (dedh) and chao can be
    /// adjusted, so only those are listed, in document order: sections by fbxh, then (in the
    /// bill program) lists by qdxh, then items by zmxh.
    /// </summary>
    public class SetAdjust : Form
    {
        private DataRow adjust;
        private Label lblAdjust;
        private ListView lvwQuota;
        private CheckBox chkAll;
        private Button btnOK;
        private Button btnCancel;

        public SetAdjust(DataRow adjust, DataSet ds)
        {
            this.adjust = adjust;
            InitializeComponent();
            lblAdjust.Text = string.Format("调整子目：{0} {1}", adjust["bh"], adjust["mc"]);
            // Ids are matched as whole list entries, so "12" does not tick "123".
            string[] adjusted = adjust["tzxx"].ToString().Split(',');
            using (DataView separates = new DataView(ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView separate in separates)
                    AddQuotas(separate.Row, string.Format("{0}", separate["mc"]).Trim(), adjusted);
            }
        }

        private void AddQuotas(DataRow parent, string owner, string[] adjusted)
        {
            // This recurses through sections, then their lists, then their items. Relations to any
            // other table are skipped.
            foreach (DataRelation relation in parent.Table.ChildRelations)
            {
                string child = relation.ChildTable.TableName;
                if (child != "List" && child != "Quota")
                    continue;
                // Deleted rows are dropped before sorting, because reading their columns throws.
                IEnumerable<DataRow> rows = parent.GetChildRows(relation).Where(r => r.RowState != DataRowState.Deleted)
                    .OrderBy(r => Convert.ToInt32(r[child == "List" ? "qdxh" : "zmxh"]));
                foreach (DataRow row in rows)
                {
                    if (child == "List")
                        AddQuotas(row, string.Format("{0} {1}", row["bh"], row["mc"]).Trim(), adjusted);
                    else if (!(bool)row["tzxm"] && (string)row["bh"] != "" && (string)row["dedh"] == (string)adjust["dedh"]
                        && (byte)row["chao"] == (byte)adjust["chao"])
                    {
                        ListViewItem item = new ListViewItem(new string[] { (string)row["bh"], (string)row["mc"], (string)row["dw"], owner });
                        // zmid is kept as text so it compares with the split tzxx entries.
                        item.Tag = row["zmid"].ToString();
                        item.Checked = adjusted.Contains((string)item.Tag);
                        lvwQuota.Items.Add(item);
                    }
                }
            }
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(520, 340);
            lblAdjust = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
            lvwQuota = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
            lvwQuota.Columns.Add("编号", 80);
            lvwQuota.Columns.Add("名称", 220);
            lvwQuota.Columns.Add("单位", 50);
            lvwQuota.Columns.Add("所属", 160);
            chkAll = new CheckBox { Text = "全选", Location = new Point(8, 8), AutoSize = true };
            chkAll.CheckedChanged += (s, e) => { foreach (ListViewItem item in lvwQuota.Items) item.Checked = chkAll.Checked; };
            btnOK = new Button { Text = "确定", Location = new Point(350, 6), Size = new Size(75, 24) };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Text = "取消", Location = new Point(435, 6), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Panel pnlBottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            pnlBottom.Controls.AddRange(new Control[] { chkAll, btnOK, btnCancel });
            Controls.Add(lvwQuota);
            Controls.Add(lblAdjust);
            Controls.Add(pnlBottom);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "设置调整子目";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // tzxx is rewritten from the ticked items alone, so an id that was not listed drops
            // out. With nothing ticked, tzxx becomes an empty string.
            adjust["tzxx"] = string.Join(",", lvwQuota.CheckedItems.Cast<ListViewItem>().Select(i => (string)i.Tag));
            DialogResult = DialogResult.OK;
        }
    }
}
