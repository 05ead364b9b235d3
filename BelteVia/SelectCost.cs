using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TelneLix;

namespace BelteVia
{
    /// <summary>
    /// 选择取费程序：在清单库的子目取费模板目录中选定取费程序，用于全部定额子目或仅当前子目。
    /// On OK: CostRuleList holds the rules of the chosen node's cost types (its children), or
    /// the node's own rule when it has none; Qfid is the node; FormulaRateList the measure rates
    /// that apply to it and the document's trade; CollectRule the fee summary rule of the
    /// template the node belongs to; LabourIndex the labour adjustment rate (0 keeps the old one).
    /// </summary>
    class SelectCost : Form
    {
        private LeDoc leDoc;
        private TreeView tvwCost;
        private Label lblNotes;
        internal RadioButton rdbModifyAll;
        internal RadioButton rdbModifyOne;
        private NumericUpDown nudLabourIndex;
        private Button btnOK;
        private Button btnCancel;

        public List<CostRule> CostRuleList { get; private set; }
        public List<FormulaRate> FormulaRateList { get; private set; }
        public int Qfid { get; private set; }
        public CostRule CollectRule { get; private set; }
        public int LabourIndex { get { return (int)nudLabourIndex.Value; } }

        public SelectCost(LeDoc leDoc)
        {
            this.leDoc = leDoc;
            InitializeComponent();
            using (ListBase listBase = Global.CreateListBase(leDoc.Qdk))
                tvwCost.Nodes.Add(listBase.CostCatalogue());
            tvwCost.ExpandAll();
            TreeNode[] current = tvwCost.Nodes.Find(leDoc.Qfid.ToString(), true);
            tvwCost.SelectedNode = current.Length > 0 ? current[0] : tvwCost.Nodes[0];
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(536, 284);
            tvwCost = new TreeView { Location = new Point(12, 12), Size = new Size(300, 260), HideSelection = false };
            tvwCost.AfterSelect += (s, e) => lblNotes.Text = ((CostCatalogueNode)e.Node).Notes;
            tvwCost.NodeMouseDoubleClick += (s, e) => btnOK.PerformClick();
            lblNotes = new Label { Location = new Point(324, 12), Size = new Size(200, 100) };
            rdbModifyAll = new RadioButton { Text = "用于全部定额子目", Location = new Point(324, 124), AutoSize = true, Checked = true };
            rdbModifyOne = new RadioButton { Text = "仅用于当前子目", Location = new Point(324, 148), AutoSize = true };
            nudLabourIndex = new NumericUpDown { Location = new Point(324, 198), Size = new Size(80, 21), Maximum = 1000, Minimum = -100 };
            btnOK = new Button { Text = "确定", Location = new Point(368, 248), Size = new Size(75, 24) };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Text = "取消", Location = new Point(449, 248), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { tvwCost, lblNotes, rdbModifyAll, rdbModifyOne,
                new Label { Text = "人工费调整（%，0为不变）：", Location = new Point(324, 178), AutoSize = true }, nudLabourIndex, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "选择取费程序";
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            CostCatalogueNode node = tvwCost.SelectedNode as CostCatalogueNode;
            if (node == null || node.ID == 0 || (node.Nodes.Count == 0 && !node.Have))
            {
                MessageBox.Show("      请选择一个取费程序。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (ListBase listBase = Global.CreateListBase(leDoc.Qdk))
            {
                CostRuleList = node.Nodes.Count > 0 ? listBase.GetCostRules(node.ID) : new List<CostRule> { listBase.GetCostRule(node) };
                Qfid = node.ID;
                FormulaRateList = listBase.MeasureFormulaRateList(node.ID, leDoc.Zybh);
                int rootID;
                listBase.GetCataloguePath(node.ID, out rootID);
                CollectRule = listBase.GetCostRule(rootID);
            }
            DialogResult = DialogResult.OK;
        }
    }
}
