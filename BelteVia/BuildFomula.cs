using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace BelteVia
{
    /// <summary>
    /// 计算公式：编辑费用汇总行的计算公式。双击下方的费用行、分部或工程数据，把其代号插入公式。
    /// The codes are those LeDoc.CalcCollect understands: a fee row's display number (e.g.
    /// "3.2"), "#" plus a section's code and a column (e.g. "#1.rgf"), and the project totals
    /// by name. OK writes the formula into the row's jsgs, which recalculates the summary.
    /// </summary>
    class BuildFomula : Form
    {
        /// <summary>
        /// The first element of each pair is inserted into the formula exactly as listed.
        /// </summary>
        private static readonly string[,] variables =
        {
            { "qdf", "分部分项工程费" }, { "rgf", "人工费" }, { "clf", "材料费" }, { "jxf", "机械费" }, { "zjf", "直接费（人工+材料+机械）" },
            { "glf", "管理费" }, { "lr", "利润" }, { "fx", "风险费" }, { "sbf", "设备费" }, { "zcf", "主材费" }, { "zgj", "暂估价" }, { "gr", "工日" },
            { "rgjc", "人工价差" }, { "cljc", "材料价差" }, { "jxjc", "机械价差" }, { "rldljc", "燃料动力价差" }, { "jxrgf", "机械人工费" },
            { "jxrgjc", "机械人工价差" }, { "r", "人工费（含机械人工，扣机械人工价差）" }, { "wcf", "未计价材料费" }, { "csf", "措施项目费" }, { "csf1", "措施项目费（一）" },
            { "csf1_1", "措施项目费（一）中编号1.x的项" }, { "csf2", "措施项目费（二）" }, { "aqwm", "安全文明施工费" }, { "qtf", "其他项目费" }, { "zygczgj", "专业工程暂估价" },
            { "jgf", "甲供材料费" }, { "jzmj", "建筑面积" }
        };
        private DataRow collect;
        private TextBox txtFomula;
        private ListView lvwCode;
        private Button btnOK;
        private Button btnCancel;

        public BuildFomula(DataRow collect, LeDoc leDoc)
        {
            this.collect = collect;
            InitializeComponent();
            // fymc and jsgs must be strings; a DBNull value would make these casts throw.
            Text += "：" + ((string)collect["fymc"]).Trim();
            txtFomula.Text = (string)collect["jsgs"];
            ListViewGroup fees = lvwCode.Groups.Add("fees", "费用行"), separates = lvwCode.Groups.Add("separates", "分部"), totals = lvwCode.Groups.Add("totals", "工程");
            // Fee rows are listed in index order. The row being edited is left out so the list
            // cannot offer its own number.
            using (DataView dv = new DataView(leDoc.Ds.Tables["Collect"], "", "index", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView fee in dv)
                {
                    if (fee.Row != collect)
                        lvwCode.Items.Add(new ListViewItem(new string[] { (string)fee["xsxh"], ((string)fee["fymc"]).Trim() }, fees));
                }
            }
            // Sections with an empty bh are left out, since they would give a bare ".hj" code.
            using (DataView dv = new DataView(leDoc.Ds.Tables["Separate"], "bh <> ''", "bh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView separate in dv)
                {
                    lvwCode.Items.Add(new ListViewItem(new string[] { separate["bh"] + ".hj", separate["mc"] + " 合计" }, separates));
                    lvwCode.Items.Add(new ListViewItem(new string[] { separate["bh"] + ".rgf", separate["mc"] + " 人工费" }, separates));
                }
            }
            for (int i = 0; i < variables.GetLength(0); i++)
                lvwCode.Items.Add(new ListViewItem(new string[] { variables[i, 0], variables[i, 1] }, totals));
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(440, 342);
            txtFomula = new TextBox { Location = new Point(12, 12), Size = new Size(416, 21) };
            lvwCode = new ListView { Location = new Point(12, 40), Size = new Size(416, 260), View = View.Details, FullRowSelect = true, MultiSelect = false };
            lvwCode.Columns.Add("代号", 90);
            lvwCode.Columns.Add("名称", 300);
            lvwCode.DoubleClick += lvwCode_DoubleClick;
            btnOK = new Button { Text = "确定", Location = new Point(272, 308), Size = new Size(75, 24) };
            btnOK.Click += (s, e) => { collect["jsgs"] = txtFomula.Text.Trim(); DialogResult = DialogResult.OK; };
            btnCancel = new Button { Text = "取消", Location = new Point(353, 308), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { txtFomula, lvwCode, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "计算公式";
        }

        /// <summary>
        /// Puts the code at the caret, replacing any selected text.
        /// </summary>
        private void lvwCode_DoubleClick(object sender, EventArgs e)
        {
            if (lvwCode.SelectedItems.Count == 0)
                return;
            txtFomula.SelectedText = lvwCode.SelectedItems[0].Text;
            txtFomula.Focus();
        }
    }
}
