/*
 * Keeps a BeDoc's budget summary table ("Collect") in step with its cost rules and recomputes its
 * amounts. CopyCostRules loads rules into Collect and Data rows, and OrderCollect numbers those
 * rows as a dotted tree. ExtractCollectRules walks the same dady links back into CostRule objects.
 * SummaryCollect gathers Combine, Other, Equip and Quota amounts for each type row of Data and
 * runs CalcCollect for each type. It then runs CalcCollect for the Info row, with the per-type
 * totals passed in as variables. CollectColumn_Changed reruns the summary after formula, rate or
 * code edits; it and CopyCostRules detach that handler while they write, so their own changes do
 * not trigger it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using static TelneLix.CostModule;

namespace BePro
{
    /// <summary>
    /// 文档预算表处理类
    /// </summary>
    partial class BeDoc
    {
        /// <summary>
        /// 截获（预算表数据表）改动
        /// </summary>
        public void CollectColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            // 过滤dataset.clear所引发的事件
            if (e.Row != null)
            {
                // The handler writes back into the same table below, so it is detached first to
                // keep those writes from re-entering it; the finally block reattaches it even if
                // the summary throws.
                Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
                try
                {
                if (e.Column.ColumnName == "fymc" || e.Column.ColumnName == "jsgs" || e.Column.ColumnName == "code" || e.Column.ColumnName == "beiz")
                {
                    // ColumnChanged runs after the proposed value is stored, so a null or DBNull
                    // text value is overwritten with an empty string, which keeps the later string
                    // casts working.
                    if (e.ProposedValue == null || Convert.IsDBNull(e.ProposedValue))
                        e.Row[e.Column] = "";
                    if (e.Column.ColumnName == "fymc")
                    {
                        // The name is trimmed before padding, so its indentation is recomputed
                        // from xsxh each time instead of piling up over repeated edits.
                        string fymc = ((string)e.Row["fymc"]).Trim();
                        // xsxh is read as a string, so it must already be set, as OrderCollect
                        // does.
                        string xsxh = (e.Row["xsxh"] as string);
                        // Counts the dots in the dotted display number: for xsxh "2.1.3" there are
                        // two, so the name gets four leading spaces.
                        int count = xsxh.Length - xsxh.Replace(".", "").Length;
                        e.Row["fymc"] = fymc.PadLeft(fymc.Length + 2 * count, ' ');
                    }
                }
                else if (e.Column.ColumnName == "rate")
                    if (Convert.IsDBNull(e.ProposedValue))
                        e.Row[e.Column] = 0;
                // Only formula, rate and code affect amounts, so name and note edits skip the full
                // recalculation.
                if (e.Column.ColumnName == "jsgs" || e.Column.ColumnName == "rate" || e.Column.ColumnName == "code")
                    SummaryCollect();
                }
                finally
                {
                Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
                }
            }
        }

        /// <summary>
        /// 文档预算表树型结构
        /// </summary>
        public TreeNode CollectTree()
        {
            // Builds a single-level tree. The root caption shows whether the document has one rate
            // table or several, and each Data row becomes one child keyed by its type alias and
            // captioned by its name.
            TreeNode tn = new TreeNode();
            using (DataView dv = new DataView(Ds.Tables["Data"], "", "", DataViewRowState.CurrentRows))
            {
                tn.Text = dv.Count == 0 ? "单一取费表" : "（多取费）费用汇总";
                foreach (DataRowView drv in dv)
                {
                    TreeNode typenode = new TreeNode();
                    typenode.Name = (string)drv["type"];
                    typenode.Text = (string)drv["name"];
                    tn.Nodes.Add(typenode);
                }
            }
            return tn;
        }

        /// <summary>
        /// 使用指定的取费规则内容替换(预算表)所有记录
        /// </summary>
        public void CopyCostRules(List<CostRule> rules)
        {
            DataRow row;
            // ZZJ collects the header sequence numbers joined by plus signs and becomes the
            // formula of the closing total row.
            string ZZJ = "";

            // 删除现有记录
            using (DataView dv = new DataView(Ds.Tables["Collect"], "", "", DataViewRowState.CurrentRows))
            {
                // Deletes back to front because each Delete drops the row from the CurrentRows
                // view and would shift the indexes still to be visited.
                for (int i = dv.Count - 1; i >= 0; i--)
                    dv[i].Delete();
            }
            using (DataView dv = new DataView(Ds.Tables["Data"], "", "", DataViewRowState.CurrentRows))
            {
                for (int i = dv.Count - 1; i >= 0; i--)
                    dv[i].Delete();
            }

            // Detached only after the deletions, since Delete raises no ColumnChanged; it stays
            // off while all rows are rebuilt and while SummaryCollect runs once.
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);

            // 记录取费文档属性
            Qfwj = rules[0].CostModuleFile;
            Qfms = rules[0].CataloguePath;
            QfID = rules[0].CatalogueID;

            // With several rules, each rule gets a header row in Collect and a matching row in
            // Data. With one rule, its items fill Collect directly and Data stays empty, which
            // SummaryCollect and ExtractCollectRules treat as single-rate mode.
            if (rules.Count > 1)
            {
                // 多取费－
                int fyxh = 0;
                foreach (CostRule rule in rules)
                {
                    // Header row: its formula is the type alias, the same name under which
                    // SummaryCollect hands that type's total to CalcCollect.
                    row = Ds.Tables["Collect"].NewRow();
                    row["fyxh"] = ++fyxh;
                    row["fymc"] = rule.TypeName;
                    row["jsgs"] = rule.TypeAlias;
                    row["rate"] = 100;
                    row["isdy"] = true;
                    Ds.Tables["Collect"].Rows.Add(row);

                    // The Data row keeps the type alias, the display name and the Quota filter
                    // expression that SummaryQuotaByType uses to pick this type's quota rows.
                    row = Ds.Tables["Data"].NewRow();
                    row["type"] = rule.TypeAlias;
                    row["name"] = rule.TypeName;
                    row["expr"] = rule.TypeFilter;
                    Ds.Tables["Data"].Rows.Add(row);

                    // 取费表项
                    CostItemsToCollectTable(rule.CostItems, 0, rule.TypeAlias, "");

                    // 建立表项顺序
                    OrderCollect(rule.TypeAlias, 0, "", 0);

                    // With three rules this yields "1+2+3", and the total row below takes sequence
                    // number 4.
                    ZZJ = string.Format("{0}{1}{2}", ZZJ, ZZJ.Length > 0 ? "+" : "", fyxh);
                }

                // 总造价
                row = Ds.Tables["Collect"].NewRow();
                row["fyxh"] = ++fyxh;
                row["fymc"] = "工程造价";
                row["jsgs"] = ZZJ;
                row["rate"] = 100;
                row["code"] = "ZZJ";
                row["isdy"] = true;
                Ds.Tables["Collect"].Rows.Add(row);

                // 建立表项顺序
                OrderCollect("", 0, "", 0);
            }
            else
            {
                // 单取费－
                CostItemsToCollectTable(rules[0].CostItems, 0, "", "");

                // 建立表项顺序
                OrderCollect("", 0, "", 0);
            }

            // Recalculates once with the handler still detached, so Collect writes made during the
            // summary do not re-enter it.
            SummaryCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
        }

        /// <summary>
        /// 将指定类别的费用列表全部写入预算表记录
        /// </summary>
        private void CostItemsToCollectTable(List<CostItem> items, int parent, string type, string indent)
        {
            // Sequence numbers restart at 1 within each sibling group. The tree shape is kept only
            // by dady, which points at the parent's fyid, or is 0 at the top level.
            int fyxh = 0;
            foreach (CostItem item in items)
            {
                DataRow row = Ds.Tables["Collect"].NewRow();
                // The fyid is read from the freshly created row before it is added, so it must
                // already have a value from the column's default or auto-increment; the children
                // use it as their dady.
                int fyid = (int)row["fyid"];
                row["fyxh"] = ++fyxh;
                // Each nesting level adds four spaces to the name.
                row["fymc"] = indent + item.Name.Trim();
                row["jsgs"] = item.Formula;
                row["rate"] = item.Rate;
                row["fees"] = 0;
                row["code"] = item.FeeCode;
                row["beiz"] = item.Notes;
                row["isxs"] = item.Precalc;
                row["isdy"] = item.Print;
                row["type"] = type;
                row["dady"] = parent;
                Ds.Tables["Collect"].Rows.Add(row);
                // Example: items A (children A1, A2) then B give A fyxh 1 dady 0, A1 fyxh 1 and A2
                // fyxh 2 with A's fyid as dady, and B fyxh 2 dady 0.
                CostItemsToCollectTable(item.Children, fyid, type, indent + "    ");
            }
        }

        /// <summary>
        /// 为预算表重建表项排序字段
        /// </summary>
        public int OrderCollect(string type, int dady, string prefix, int index)
        {
            // Walks one type's tree depth-first in fyxh order. Each row gets a running index and a
            // dotted xsxh built from its ancestors' fyxh values.
            string filter = string.Format("type='{0}' And dady={1}", type, dady);
            using (DataView dv = new DataView(Ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dv)
                {
                    drv["index"] = (int)index++;
                    drv["xsxh"] = prefix + drv["fyxh"];
                    // The child walk continues the same counter and hands back its last value. For
                    // A(A1, A2), B starting at 0, the indexes are A 0, A1 1, A2 2, B 3, and the
                    // xsxh values are "1", "1.1", "1.2", "2".
                    index = OrderCollect(type, (int)drv["fyid"], drv["xsxh"] + ".", index);
                }
            // Returns the next unused index. Each top-level call from CopyCostRules starts again
            // at 0, so indexes are ordered only within one type.
            return index;
        }

        /// <summary>
        /// 由预算表各项数据创建取费文档次目录
        /// </summary>
        public List<CostRule> ExtractCollectRules()
        {
            // Rebuilds CostRule objects from the tables, the reverse of CopyCostRules: one rule
            // per Data row, or one rule with no type fields when Data is empty.
            List<CostRule> rules = new List<CostRule>();
            CostRule rule;
            using (DataView dv = new DataView(Ds.Tables["Data"], "", "", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dv)
                {
                    rule = new CostRule();
                    rule.CostModuleFile = Qfwj;
                    rule.CatalogueID = QfID;
                    rule.CataloguePath = Qfms;
                    rule.TypeAlias = (string)drv["type"];
                    rule.TypeName = (string)drv["name"];
                    rule.TypeFilter = (string)drv["expr"];
                    // One type's Collect rows are copied to a separate table, so the top-level
                    // lookup with dady 0 finds only that type's rows.
                    using (DataView view = new DataView(Ds.Tables["Collect"], "type='" + (string)drv["type"] + "'",
                      "", DataViewRowState.CurrentRows))
                        RecursiveCollectTable(view.ToTable(), 0, rule.CostItems);
                    rules.Add(rule);
                }
            if (rules.Count == 0)
            {
                // 单一取费－建立一个不限专业类型取费表
                rule = new CostRule();
                rule.CostModuleFile = Qfwj;
                rule.CatalogueID = QfID;
                rule.CataloguePath = Qfms;
                // In single-rate mode the whole Collect table is walked from dady 0.
                RecursiveCollectTable(Ds.Tables["Collect"], 0, rule.CostItems);
                rules.Add(rule);
            }
            return rules;
        }

        /// <summary>
        /// For each row whose dady equals the given id, in fyxh order, appends a CostItem and then
        /// recurses with that row's fyid to fill the item's Children. The list so mirrors the tree
        /// written by CostItemsToCollectTable.
        /// </summary>
        private static void RecursiveCollectTable(DataTable tableCollect, int dady, List<CostItem> costItems)
        {
            // 依据当前总（分部）ID，找到表项
            string filter = string.Format("dady={0}", dady);
            using (DataView dv = new DataView(tableCollect, filter, "fyxh", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dv)
                {
                    CostItem costItem = new CostItem(drv["fymc"], drv["jsgs"], drv["rate"], drv["code"],
                      drv["beiz"], drv["isxs"], drv["isdy"]);
                    costItems.Add(costItem);
                    // 递归每一个表项
                    RecursiveCollectTable(tableCollect, Convert.ToInt32(drv["fyid"]), costItem.Children);
                }
        }

        /// <summary>
        /// 重新统计（预算表）汇总信息
        /// </summary>
        public void SummaryCollect()
        {
            // The document totals are reset before each recalculation.
            Glf = 0;
            Lr = 0;
            Csf = 0;
            Aqcs = 0;
            Gf = 0;
            Sj = 0;
            Zzj = 0;
            Zzjd = "";
            Jjzb = "";

            List<string> exprs;
            // Receives each type's total, keyed by type alias, for the final Info calculation; it
            // stays empty in single-rate mode.
            Dictionary<string, Decimal> dictionary = new Dictionary<string, decimal>();
            using (DataView dv = new DataView(Ds.Tables["Data"], "", "", DataViewRowState.CurrentRows))
            {
                // 取费表统计
                if (dv.Count > 0)
                {
                    // All three dictionaries are keyed by the id taken from field 0 of the blog
                    // entries, with 0 for amounts that have no breakdown. dictQuotaCaic holds
                    // combined material amounts, dictQuota_Qtf holds price differences and
                    // dictQuotaFcsz holds taxed main-material amounts.
                    Dictionary<int, Decimal> dictQuotaCaic = new Dictionary<int, Decimal>();
                    Dictionary<int, Decimal> dictQuota_Qtf = new Dictionary<int, Decimal>();
                    Dictionary<int, Decimal> dictQuotaFcsz = new Dictionary<int, Decimal>();

                    // 全部按取费表设置工料机明细材料合计
                    exprs = CollectFormulaKeys(CollectClassification.bytype);
                    // Taxed main-material amounts are gathered only when the per-type formulas
                    // refer to fcsz.
                    bool calcFcsz = exprs.Contains("fcsz");
                    using (DataView view = new DataView(Ds.Tables["Combine"], "clyl<>0", "", DataViewRowState.CurrentRows))
                        foreach (DataRowView combineRow in view)
                        {
                            // A clbz 1 row carries a blog list whose entries are split by
                            // semicolons and whose fields are split by colons. Field 0, with its
                            // sign dropped, is the key and field 2 is the quantity; for iswz rows,
                            // field 3 is the unit price used instead of cljg.
                            if ((byte)combineRow["clbz"] == 1)
                            {
                                // 计算取费 - 若汇总取费则创建汇总材料对应的指令
                                string[] fymxs = ((string)combineRow["blog"]).Split(';');
                                foreach (string fymx in fymxs)
                                    if (fymx.Length > 0)
                                    {
                                        string[] words = fymx.Split(':');
                                        int index = Math.Abs(Convert.ToInt32(words[0]));
                                        // Example: with cljg 10 and an entry "-12:…:3:…" on a row
                                        // that is not iswz, 30 is added under key 12.
                                        decimal sl = Convert.ToDecimal(words[2]);
                                        // 各取费定额的人材机合计费额（计价）
                                        if ((bool)combineRow["iswz"])
                                            // 如果当前汇总材料是未单价材料
                                            DictionaryAddValue(dictQuotaCaic, index, sl * Convert.ToDecimal(words[3]));
                                        else
                                            // 合计费用
                                            DictionaryAddValue(dictQuotaCaic, index, sl * (decimal)combineRow["cljg"]);
                                    }
                            }

                            // 取费定额人材机价差
                            decimal delta = (decimal)combineRow["scjg"] - (decimal)combineRow["cljg"];
                            // The later else pairs with this delta test, so main-material amounts
                            // are gathered only for rows whose scjg equals cljg. Rows with clbz 0
                            // have no breakdown, so their whole difference times clyl goes to key
                            // 0.
                            if (delta != 0)
                                if ((byte)combineRow["clbz"] > 0)
                                {
                                    // 各取费定额的人材机价差合计
                                    string[] fymxs = ((string)combineRow["blog"]).Split(';');
                                    foreach (string fymx in fymxs)
                                        if (fymx.Length > 0)
                                        {
                                            string[] words = fymx.Split(':');
                                            int index = Math.Abs(Convert.ToInt32(words[0]));
                                            decimal sl = Convert.ToDecimal(words[2]);
                                            // For iswz rows of clbz 1, the difference is measured
                                            // against each entry's own price in field 3, so it can
                                            // vary from entry to entry.
                                            if ((byte)combineRow["clbz"] == 1 && (bool)combineRow["iswz"])
                                                // 如果当前汇总材料是未单价材料
                                                delta = (decimal)combineRow["scjg"] - Convert.ToDecimal(words[3]);
                                            DictionaryAddValue(dictQuota_Qtf, index, sl * delta);
                                        }
                                }
                                else
                                    // 无明细则计入0分部
                                    DictionaryAddValue(dictQuota_Qtf, 0, delta * (decimal)combineRow["clyl"]);

                            // 各取费定额的主材合计费额
                            else if (calcFcsz && (byte)combineRow["clbz"] == 3)
                            {
                                // 含税市价系数
                                Decimal taxRate = TaxRate((string)combineRow["clmc"]);
                                // The budget price is scaled by the factor TaxRate returns for the
                                // material name, then spread over the blog entries by quantity.
                                Decimal taxJSCost = (decimal)combineRow["cljg"] * taxRate;
                                string[] fymxs = ((string)combineRow["blog"]).Split(';');
                                foreach (string fymx in fymxs)
                                    if (fymx.Length > 0)
                                    {
                                        string[] words = fymx.Split(':');
                                        int index = Math.Abs(Convert.ToInt32(words[0]));
                                        decimal sl = Convert.ToDecimal(words[2]);
                                        DictionaryAddValue(dictQuotaFcsz, index, sl * taxJSCost);
                                    }
                            }
                        } // foreach - combine

                    // 合计其它费用
                    {
                        // Other fees use their own blog layout: field 1 is the quantity and field
                        // 3 the key. Each part is rounded to 2 places, and rows with an empty blog
                        // go to key 0 with their hjje.
                        Dictionary<int, Decimal> dictOhterFcsz = new Dictionary<int, Decimal>();
                        using (DataView dvOther = new DataView(Ds.Tables["Other"], "", "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dvOther)
                            {
                                if ((string)drv["blog"] == "")
                                    DictionaryAddValue(dictOhterFcsz, 0, (Decimal)drv["hjje"]);
                                else
                                {
                                    string[] fymxs = ((string)drv["blog"]).Split(';');
                                    foreach (string fymx in fymxs)
                                        if (fymx.Length > 0)
                                        {
                                            string[] words = fymx.Split(':');
                                            Decimal sl = Convert.ToDecimal(words[1]);
                                            int index = Convert.ToInt32(words[3]);
                                            Decimal cost = Decimal.Round((decimal)drv["cljg"] * sl, 2, MidpointRounding.AwayFromZero);
                                            DictionaryAddValue(dictOhterFcsz, index, cost);
                                        }
                                }
                            }
                        }

                        // 添加设备费到记录开始(-1)
                        Decimal eqAmount = 0;
                        using (DataView dvEquip = new DataView(Ds.Tables["Equip"], "", "", DataViewRowState.CurrentRows))
                            foreach (DataRowView drv in dvEquip)
                                eqAmount += (decimal)drv["hjje"];
                        // Key -1 carries the total of all Equip rows; SummaryQuotaByType adds it
                        // only to the type that matches the current specialty.
                        dictOhterFcsz.Add(-1, eqAmount);

                        // Quota rows are written below (hzbz and dedh), so their change handler is
                        // detached here and restored in the finally block.
                        Ds.Tables["Quota"].ColumnChanged -= new DataColumnChangeEventHandler(QuotaColumn_Changed);

                        // 对分部小计设置统计标志
                        Dictionary<int, string> reserveDedh = new Dictionary<int, string>();
                        try
                        {
                        using (DataView dvQuota = new DataView(Ds.Tables["Quota"], "", "", DataViewRowState.CurrentRows))
                        {
                            // Tb开头的定额代号临时替换为专业前缀
                            string[] dh = new string[] { "Tj", "Tj", "Az", "Sz", "Yl" };
                            // Zybh indexes this five-entry array and must lie between 0 and 4. A
                            // dedh such as "Tb05" reads "Az05" when Zybh is 2, for as long as the
                            // type filters are being applied.
                            string prefix = dh[Zybh];
                            foreach (DataRowView drv in dvQuota)
                            {
                                // Clearing hzbz marks each current quota row as not yet counted;
                                // SummaryQuotaByType sets it once a type has taken the row.
                                drv["hzbz"] = false;
                                string dedh = (string)drv["dedh"];
                                if (dedh.StartsWith("Tb", StringComparison.Ordinal))
                                {
                                    reserveDedh.Add((int)drv["zmid"], dedh);
                                    drv["dedh"] = prefix + dedh.Substring(2);
                                }
                            }
                        }

                        // 累计各取费表的费用
                        decimal sumRg = 0, sumCl = 0, sumJx = 0, sumSccl = 0, sumQtf = 0, sumSbf = 0;
                        // Each type row is zeroed, filled with its quota sums and calculated. The
                        // order of rows in Data decides which type takes a quota row that matches
                        // several filters.
                        foreach (DataRowView drv in dv)
                        {
                            drv["glf"] = 0;
                            drv["lr"] = 0;
                            drv["csf"] = 0;
                            drv["aqcs"] = 0;
                            drv["gf"] = 0;
                            drv["sj"] = 0;
                            drv["zzj"] = 0;
                            // The dictionaries go in a different order from the parameter names:
                            // price differences, other fees, combined material amounts, then taxed
                            // main materials.
                            SummaryQuotaByType(drv.Row, dictQuota_Qtf, dictOhterFcsz, dictQuotaCaic, dictQuotaFcsz);

                            // 重新计算每一张表
                            Decimal zzj = CalcCollect(drv.Row, null);
                            // Add throws if two Data rows share a type alias, so aliases must be
                            // unique.
                            dictionary.Add((string)drv["type"], zzj);

                            sumRg += (decimal)drv["glf"];
                            sumCl += (decimal)drv["lr"];
                            sumJx += (decimal)drv["csf"];
                            sumSccl += (decimal)drv["aqcs"];
                            sumQtf += (decimal)drv["gf"];
                            sumSbf += (decimal)drv["sj"];
                        }
                        // The Info row gets the sums, over all types, of the glf, lr, csf, aqcs,
                        // gf and sj values read from each type row after its calculation.
                        Ds.Tables["Info"].Rows[0]["glf"] = sumRg;
                        Ds.Tables["Info"].Rows[0]["lr"] = sumCl;
                        Ds.Tables["Info"].Rows[0]["csf"] = sumJx;
                        Ds.Tables["Info"].Rows[0]["aqcs"] = sumSccl;
                        Ds.Tables["Info"].Rows[0]["gf"] = sumQtf;
                        Ds.Tables["Info"].Rows[0]["sj"] = sumSbf;
                        }
                        finally
                        {

                        // 还原Tb开头的定额代号
                        if (reserveDedh.Count > 0)
                        {
                            // The original dedh values are restored even if a calculation failed.
                            // Each saved zmid is looked up with Rows.Find, which relies on the
                            // Quota table's primary key.
                            foreach(KeyValuePair<int,string> reserve in reserveDedh)
                            {
                                DataRow quotaRow = Ds.Tables["Quota"].Rows.Find(reserve.Key);
                                if (quotaRow != null)
                                    quotaRow["dedh"] = reserve.Value;
                            }
                        }

                        // 恢复定额表的列改变事件
                        Ds.Tables["Quota"].ColumnChanged += new DataColumnChangeEventHandler(QuotaColumn_Changed);
                        }
                    }
                }
            }

            // 取费表完毕后计算整个项目
            exprs = CollectFormulaKeys(CollectClassification.summary);
            if (exprs.Contains("fcsz"))
                CalcFcsz();
            // In both modes the Info row is calculated last, with each type's total available as a
            // variable named by its alias.
            CalcCollect(Ds.Tables["Info"].Rows[0], dictionary);
        }

        /// <summary>
        /// Sums the uncounted quota rows that match this type's filter expression and writes the
        /// figures to the type's Data row for its formulas. Rows whose SeparateQuota parent has
        /// dedh B feed b, those under C feed c1 to c3, and all others feed a1 to a3. The first
        /// dictionary parameter receives price differences, the second other fees, the third
        /// combined material amounts and the fourth taxed main materials.
        /// </summary>
        private void SummaryQuotaByType(DataRow dataRow, Dictionary<int, Decimal> dictQuotaCaic, Dictionary<int, Decimal> dictQuota_Qtf,
                Dictionary<int, Decimal> dictQuotaReng, Dictionary<int, Decimal> dictQuotaFcsz)
        {
            // 统计属于该取费的各项金额
            Decimal sumRg = 0, sumCl = 0, sumJx = 0;
            Decimal calcB = 0, calcRg = 0, calcZc = 0, calcJx = 0;
            Decimal sumQTF = 0, sumSbf = 0, sumJsccl = 0, sumFcsz = 0, fcszJg = 0;
            string filter = "hzbz=False";
            // An empty expr means the type takes every quota row that is still uncounted.
            if ((string)dataRow["expr"] != "")
                filter += string.Format(" And ({0})", dataRow["expr"]);
            using (DataView dvQuota = new DataView(Ds.Tables["Quota"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drvQuota in dvQuota)
                {
                    DataRow rowParent = drvQuota.Row.GetParentRow("SeparateQuota");
                    switch ((string)rowParent["dedh"])
                    {
                        case "B":
                            calcB += (decimal)drvQuota["hrgf"] + (decimal)drvQuota["hclf"] + (decimal)drvQuota["hjxf"];
                            break;
                        case "C":
                            calcRg += (decimal)drvQuota["hrgf"];
                            calcZc += (decimal)drvQuota["hclf"];
                            calcJx += (decimal)drvQuota["hjxf"];
                            break;
                        default:
                            sumRg += (decimal)drvQuota["hrgf"];
                            sumCl += (decimal)drvQuota["hclf"];
                            sumJx += (decimal)drvQuota["hjxf"];
                            break;
                    }

                    // 合计人材机价差
                    int zmid = (int)drvQuota["zmid"];
                    if (dictQuotaCaic.ContainsKey(zmid))
                        fcszJg += dictQuotaCaic[zmid];

                    // 合计汇总材料费额
                    if (dictQuotaReng.ContainsKey(zmid))
                        sumJsccl += dictQuotaReng[zmid];

                    // 合计其它费用
                    if (dictQuota_Qtf.ContainsKey(zmid))
                        sumQTF += dictQuota_Qtf[zmid];
                    
                    // 合计主材含税费额
                    if (dictQuotaFcsz.ContainsKey(zmid))
                        sumFcsz += dictQuotaFcsz[zmid];

                    // 设置已统计标志
                    drvQuota["hzbz"] = true;
                } // foreach
            }

            // 预算表统计小计金额
            string[] zy = new string[] { "JZZS", "JZZS", "AZGC", "SZYL", "SZYL" };
            // Only the type whose name matches this array at Zybh also takes the key 0 amounts and
            // the key -1 equipment total, so those are counted once.
            if ((string)dataRow["Type"] == zy[Zybh])
            {
                // 累加0分部
                if (dictQuotaCaic.ContainsKey(0))
                    fcszJg += dictQuotaCaic[0];
                if (dictQuota_Qtf.ContainsKey(0))
                    sumQTF += dictQuota_Qtf[0];

                // 设备费(-1)
                if (dictQuota_Qtf.ContainsKey(-1))
                    sumSbf = dictQuota_Qtf[-1];
            }

            // 金额保留2为小数位(四舍五入)
            fcszJg = Decimal.Round(fcszJg, 2, MidpointRounding.AwayFromZero);
            // Rounds away from zero at 2 places, so 0.125 becomes 0.13; the combined material sum
            // written to r is left unrounded.
            sumQTF = Decimal.Round(sumQTF, 2, MidpointRounding.AwayFromZero);
            sumFcsz = Decimal.Round(sumFcsz, 2, MidpointRounding.AwayFromZero);

            dataRow["a"] = sumRg + sumCl + sumJx;
            dataRow["a1"] = sumRg;
            dataRow["a2"] = sumCl;
            dataRow["a3"] = sumJx;
            dataRow["b"] = calcB;
            dataRow["c"] = calcRg + calcZc + calcJx;
            dataRow["c1"] = calcRg;
            dataRow["c2"] = calcZc;
            dataRow["c3"] = calcJx;
            dataRow["scrg"] = sumRg;
            // sccl adds the price difference, other fees and equipment on top of the plain
            // material sum.
            dataRow["sccl"] = sumCl + fcszJg + sumQTF + sumSbf;
            dataRow["scjx"] = sumJx;
            dataRow["cc"] = fcszJg;
            dataRow["qtf"] = sumQTF;
            dataRow["sbf"] = sumSbf;
            dataRow["r"] = sumJsccl;
            dataRow["fcsz"] = sumFcsz;
        }

        /// <summary>
        /// Sums one of the four amount columns hj, hrgf, hclf or hjxf over the quota rows matching
        /// the filter and rounds to 2 places; any other field name returns 0.
        /// </summary>
        private decimal SummaryQuotaByFilter(string filter, string field)
        {
            Decimal amount = 0;
            string[] numbers = new string[] { "hj", "hrgf", "hclf", "hjxf" };
            if (numbers.Contains(field))
                using (DataView qv = new DataView(Ds.Tables["Quota"], filter, "", DataViewRowState.CurrentRows))
                    foreach (DataRowView qdv in qv)
                        amount += (decimal)qdv[field];
            return Decimal.Round(amount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 计算预算表项的合计费用（自动计算费用科目及金额）
        /// </summary>
        public Decimal CalcCollect(DataRow summary, Dictionary<string, Decimal> dictionary)
        {
            // 构建角色表达式变量
            using (DataTable dt = new DataTable())
            {
                // A one-row scratch table supplies the formula variables. It holds the summary
                // row's amounts, the area jzmj, each type's total when a dictionary is given, and
                // per-group quota sums.
                dt.Columns.Add("formula", typeof(decimal));
                dt.Columns.Add("a", typeof(decimal));
                dt.Columns.Add("a1", typeof(decimal));
                dt.Columns.Add("a2", typeof(decimal));
                dt.Columns.Add("a3", typeof(decimal));
                dt.Columns.Add("b", typeof(decimal));
                dt.Columns.Add("c", typeof(decimal));
                dt.Columns.Add("c1", typeof(decimal));
                dt.Columns.Add("c2", typeof(decimal));
                dt.Columns.Add("c3", typeof(decimal));
                dt.Columns.Add("scrg", typeof(decimal));
                dt.Columns.Add("sccl", typeof(decimal));
                dt.Columns.Add("scjx", typeof(decimal));
                dt.Columns.Add("cc", typeof(decimal));
                dt.Columns.Add("qtf", typeof(decimal));
                dt.Columns.Add("sbf", typeof(decimal));
                dt.Columns.Add("r", typeof(decimal));
                dt.Columns.Add("fcsz", typeof(decimal));
                dt.Columns.Add("jzmj", typeof(decimal));

                DataRow row = dt.NewRow();
                row["a"] = summary["a"];
                row["a1"] = summary["a1"];
                row["a2"] = summary["a2"];
                row["a3"] = summary["a3"];
                row["b"] = summary["b"];
                row["c"] = summary["c"];
                row["c1"] = summary["c1"];
                row["c2"] = summary["c2"];
                row["c3"] = summary["c3"];
                row["scrg"] = summary["scrg"];
                row["sccl"] = summary["sccl"];
                row["scjx"] = summary["scjx"];
                row["cc"] = summary["cc"];
                row["qtf"] = summary["qtf"];
                row["sbf"] = summary["sbf"];
                row["r"] = summary["r"];
                row["fcsz"] = summary["fcsz"];
                row["jzmj"] = Jzmj;
                dt.Rows.Add(row);

                // 添加多取费中其它取费表的取费值
                if (dictionary != null)
                    foreach (KeyValuePair<string, Decimal> pair in dictionary)
                    {
                        // Column names come from the type aliases, so an alias must not repeat one
                        // of the fixed column names above.
                        dt.Columns.Add(pair.Key, typeof(decimal));
                        dt.Rows[0][pair.Key] = pair.Value;
                    }

                // 汇总各分部的费用
                using (DataView dv = new DataView(Ds.Tables["Separate"], "bh <> ''", "bh", DataViewRowState.CurrentRows))
                {
                    string[] values = new string[] { "hj", "hrgf", "hclf", "hjxf" };
                    foreach (DataRowView drv in dv)
                    {
                        // 取得统计用名称
                        string column = "S_" + ((string)drv["bh"]).Substring(1);

                        // 合计人工,材料,机械各自份额
                        foreach (string field in values)
                        {
                            string fieldsum = column + "_" + field;
                            if (dt.Columns.Contains(fieldsum))
                                row[fieldsum] = (decimal)row[fieldsum] + (decimal)drv[field];
                            else
                            {
                                dt.Columns.Add(fieldsum, typeof(decimal));
                                row[fieldsum] = (decimal)drv[field];
                            }
                        }
                    }
                }

                // 设置统计前表达式变量
                string type = summary.Table.TableName == "Data" ? (string)summary["type"] : "";
                string filter = string.Format("type='{0}' And isxs=True", type);
                // Items flagged isxs are evaluated first, in index order, before RecursiveCollect
                // evaluates the whole tree.
                using (DataView v = new DataView(Ds.Tables["Collect"], filter, "index", DataViewRowState.CurrentRows))
                    foreach (DataRowView drv in v)
                        CalcCollectRow(summary, drv, 0, dt);
                // 合计表达式变量
                RecursiveCollect(summary, 0, dt);
            }

            // 更新汇总费用记录
            if (summary.Table.TableName == "Info")
            {
                // For the Info row, jjzb is the total divided by jzmj with two decimals, followed
                // by the unit Zbdw. For example, 1,000,000 over 800 gives "1,250.00元/" plus the
                // unit, and without a positive area the number part is empty. zzjd gets the total
                // written in capital RMB.
                Bzje = Zzj;
                string str = Jzmj > 0 ? string.Format("{0:N2}", Zzj / Jzmj) : "";
                summary["jjzb"] = string.Format("{0}元/{1}", str, Zbdw);
                summary["zzjd"] = TelneLix.Common.ConvertToCapitalRMB(Zzj);
            }
            // Returns the zzj stored on the summary row; SummaryCollect records this per type in
            // its dictionary.
            return (decimal)summary["zzj"];
        }
    }
}
