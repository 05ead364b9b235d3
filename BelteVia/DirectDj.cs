using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TelneLix;

namespace BelteVia
{
    /// <summary>
    /// 直接输入清单单价：按清单所属费用类型的取费模板，把综合单价分摊为人工费、材料费、机械费、管理费、利润、规费、税金和风险费。
    /// The user gives the shares of labour, material and machine in the direct cost. The fee
    /// rows are evaluated as in LeDoc.CalcCost on one unit of direct cost in those shares, and
    /// the results are scaled so that they add up to the unit price. OK writes the parts (as
    /// totals over the list's quantity, like QdGather leaves them), hj and dj into the list row.
    /// The price is the one already typed into the list unless adjust is set, when it can be
    /// changed here.
    /// </summary>
    class DirectDj : Form
    {
        private static readonly string[] codes = { "rgf", "clf", "jxf", "glf", "lr", "gf", "sj", "fx" };
        private static readonly string[] names = { "人工费", "材料费", "机械费", "管理费", "利润", "规费", "税金", "风险费" };
        private DataRow list;
        private DataView costModule;
        private decimal[] parts;
        private NumericUpDown nudDj;
        private NumericUpDown nudRg;
        private NumericUpDown nudCl;
        private NumericUpDown nudJx;
        private ListView lvwParts;
        private Button btnOK;
        private Button btnCancel;

        public DirectDj(DataRow list, DataView costModule, bool adjust)
        {
            this.list = list;
            // This is a private view sorted by fyxh, so fee rows are evaluated in order and the
            // caller's view keeps its own sort.
            this.costModule = new DataView(costModule.Table, costModule.RowFilter, "fyxh", DataViewRowState.CurrentRows);
            InitializeComponent();
            Text += string.Format("：{0} {1}（{2} {3}）", list["bh"], list["mc"], list["gcyl"], list["dw"]);
            nudDj.Value = (decimal)list["dj"];
            nudDj.Enabled = adjust;
            // The shares start from the list's own parts, or all material when it has none.
            decimal rg = (decimal)list["rgf"], cl = (decimal)list["clf"], jx = (decimal)list["jxf"];
            // Negative or all-zero parts fall back to all material, which also keeps the divisions
            // below from dividing by zero.
            if (rg < 0 || cl < 0 || jx < 0 || rg + cl + jx == 0)
            {
                rg = 0; cl = 1; jx = 0;
            }
            // Rounded shares need not add up to 100: 1, 1, 1 gives 33.33 each, 99.99 in all.
            // ShowParts divides by their actual sum.
            nudRg.Value = Math.Round(rg * 100 / (rg + cl + jx), 2);
            nudCl.Value = Math.Round(cl * 100 / (rg + cl + jx), 2);
            nudJx.Value = Math.Round(jx * 100 / (rg + cl + jx), 2);
            // The handlers are attached after the initial values are set, so ShowParts runs once
            // here rather than once per control.
            foreach (NumericUpDown nud in new[] { nudDj, nudRg, nudCl, nudJx })
                nud.ValueChanged += (s, e) => ShowParts();
            ShowParts();
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(420, 306);
            nudDj = new NumericUpDown { Location = new Point(80, 12), Size = new Size(100, 21), DecimalPlaces = 2, Maximum = 999999999, Minimum = -999999999 };
            nudRg = new NumericUpDown { Location = new Point(130, 40), Size = new Size(56, 21), DecimalPlaces = 2 };
            nudCl = new NumericUpDown { Location = new Point(232, 40), Size = new Size(56, 21), DecimalPlaces = 2 };
            nudJx = new NumericUpDown { Location = new Point(334, 40), Size = new Size(56, 21), DecimalPlaces = 2 };
            lvwParts = new ListView { Location = new Point(12, 72), Size = new Size(396, 190), View = View.Details, FullRowSelect = true };
            lvwParts.Columns.Add("费用", 120);
            lvwParts.Columns.Add("单价", 100, HorizontalAlignment.Right);
            lvwParts.Columns.Add("合价", 150, HorizontalAlignment.Right);
            btnOK = new Button { Text = "确定", Location = new Point(252, 272), Size = new Size(75, 24) };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Text = "取消", Location = new Point(333, 272), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] {
                new Label { Text = "综合单价：", Location = new Point(12, 15), AutoSize = true }, nudDj,
                new Label { Text = "直接费构成：", Location = new Point(12, 43), AutoSize = true },
                new Label { Text = "人工%", Location = new Point(92, 43), AutoSize = true }, nudRg,
                new Label { Text = "材料%", Location = new Point(194, 43), AutoSize = true }, nudCl,
                new Label { Text = "机械%", Location = new Point(296, 43), AutoSize = true }, nudJx,
                lvwParts, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "清单单价";
        }

        /// <summary>
        /// Splits the unit price over the eight parts; parts stays null when the fee rows give
        /// nothing to split by.
        /// </summary>
        private void ShowParts()
        {
            decimal shares = nudRg.Value + nudCl.Value + nudJx.Value;
            // Zero shares give all-zero fees, so total is 0 and parts stays null.
            decimal[] fees = shares == 0 ? new decimal[codes.Length] : CalcFees(nudRg.Value / shares, nudCl.Value / shares, nudJx.Value / shares);
            decimal total = fees.Sum();
            parts = null;
            if (total != 0)
            {
                // For example, dj 10 with fees 1, 1 and 1 (total 3) gives 3.33 each, which sums to
                // 9.99. Material then gets the extra 0.01.
                parts = fees.Select(f => decimal.Round(f * nudDj.Value / total, 2, MidpointRounding.AwayFromZero)).ToArray();
                // The rounding difference goes into the material part, as LeDoc does.
                parts[1] += nudDj.Value - parts.Sum();
            }
            lvwParts.Items.Clear();
            for (int i = 0; i < codes.Length; i++)
                lvwParts.Items.Add(new ListViewItem(new string[] { names[i], parts == null ? "" : parts[i].ToString("F2"),
                    parts == null ? "" : decimal.Round(parts[i] * (decimal)list["gcyl"], 2, MidpointRounding.AwayFromZero).ToString("F2") }));
        }

        /// <summary>
        /// The fee rows' results, per part code, for one unit of direct cost split as given.
        /// </summary>
        private decimal[] CalcFees(decimal rg, decimal cl, decimal jx)
        {
            decimal[] fees = new decimal[codes.Length];
            // The name of category 0 selects the "?:" branches; it is empty when the table or row
            // is missing.
            DataRow zmlb = QuotaLib.ZmlbEnumTable == null ? null : QuotaLib.ZmlbEnumTable.Rows.Find((byte)0);
            string zmlbName = zmlb == null ? "" : (string)zmlb["name"];
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("jsgs", typeof(decimal));
                // Only rgf, clf, jxf, zjf and dorletor are set below; every other base amount
                // stays 0 for a list.
                foreach (string column in new[] { "dorletor", "rgf", "clf", "jxf", "zjf", "wcf", "sbf", "zcf", "zgj", "gr", "rgjc", "cljc", "jxjc", "rldljc", "jxrgjc", "jxrgf" })
                    dt.Columns.Add(column, typeof(decimal)).DefaultValue = 0m;
                DataRow row = dt.Rows.Add();
                row["dorletor"] = 1m;
                row["rgf"] = rg;
                row["clf"] = cl;
                row["jxf"] = jx;
                row["zjf"] = rg + cl + jx;
                foreach (DataRowView fee in costModule)
                {
                    string expression = "";
                    // The capturing group keeps operators as tokens: "rgf*1.2+(3)" gives "rgf",
                    // "*", "1.2", "+", "", "(", "3", ")", "". The empty tokens add nothing.
                    foreach (string token in Regex.Split(((string)fee["jsgs"]).Replace(" ", ""), @"([-+*/()])"))
                    {
                        string s = token;
                        decimal number;
                        // "name?x:y" takes x for the item category's name; a list has category 0.
                        if (s.Contains('?') && s.Contains(':'))
                        {
                            // "a?b:c" splits into a, b and c; any further piece is ignored.
                            string[] branches = s.Split('?', ':');
                            s = branches[0].Trim() == zmlbName ? branches[1].Trim() : branches[2].Trim();
                        }
                        // A number matching an already evaluated fyxh becomes a reference to that
                        // row's result. A number naming a later row stays a literal.
                        if (decimal.TryParse(s, out number) && dt.Columns.Contains("L" + s))
                            s = "L" + s;
                        expression += s.StartsWith("$") ? s.Substring(1) : s;
                    }
                    decimal value = 0;
                    try
                    {
                        // Setting Expression evaluates it for the single row. A formula that fails
                        // to parse or evaluate leaves value at 0.
                        dt.Columns["jsgs"].Expression = expression;
                        if (!Convert.IsDBNull(row["jsgs"]))
                            value = Convert.ToDecimal(row["jsgs"]);
                    }
                    catch (Exception) { }
                    // rate is a percentage: a base of 0.3 at rate 25 gives 0.075.
                    value = value * (decimal)fee["rate"] / 100;
                    // Codes match case-insensitively. A row whose code is not one of the eight
                    // still stores its result for later rows but adds nothing to the split.
                    int index = Array.IndexOf(codes, ((string)fee["code"]).ToLower());
                    if (index >= 0)
                        fees[index] += value;
                    string column = string.Format("L{0}", fee["fyxh"]);
                    // A repeated fyxh reuses the column, so later rows see the newest result.
                    if (!dt.Columns.Contains(column))
                        dt.Columns.Add(column, typeof(decimal)).DefaultValue = 0m;
                    row[column] = value;
                }
            }
            return fees;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (parts == null)
            {
                MessageBox.Show("      此清单的取费模板无法分摊单价，请检查人工、材料、机械比例或取费设置。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            decimal gcyl = (decimal)list["gcyl"];
            // For example, dj 3.33 with gcyl 2.5 gives 8.325, which rounds away from zero to 8.33.
            decimal hj = decimal.Round(nudDj.Value * gcyl, 2, MidpointRounding.AwayFromZero);
            decimal[] totals = parts.Select(p => decimal.Round(p * gcyl, 2, MidpointRounding.AwayFromZero)).ToArray();
            // Rounding each part separately can drift from hj, so material absorbs the difference
            // and the totals add up exactly to hj.
            totals[1] += hj - totals.Sum();
            list["dj"] = nudDj.Value;
            // The parts are stored as totals over gcyl, while dj stays the unit price.
            for (int i = 0; i < codes.Length; i++)
                list[codes[i]] = totals[i];
            list["hj"] = hj;
            DialogResult = DialogResult.OK;
        }
    }
}
