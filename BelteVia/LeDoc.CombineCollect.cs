/*
 * Keeps parts of the DataSet in step with each other. CombineColumn_Changed handles a change to a
 * Combine row: when Dwgc is true it writes the change at once into the Detail, Resolve or Again
 * rows listed in the row's "blog" log and recalculates their parents, otherwise it only sets the
 * row's "changed" flag. AnalyseMultiDwgc rebuilds Combine by merging tables read from several XML
 * files and writes those logs. Fee rules are copied as a tree into the Collect table, numbered by
 * OrderCollect and evaluated by CalcCollect, which walks the tree children first and turns each
 * "jsgs" formula into a DataColumn expression over a one-row scratch table of totals. Many steps
 * detach a ColumnChanged handler while they write rows, so those writes do not start the handler
 * again, and reattach it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Reflection;

using FlexCell;

using TelneLix;

namespace BelteVia
{
    partial class LeDoc: IDisposable, System.ComponentModel.INotifyPropertyChanged 
    {
        #region 改变时操作
        /// <summary>
        /// Copies scjg, iszc, iszg and ispb from a Combine row into each row its "blog" log points
        /// at, then recalculates that row's parent. Each ';'-separated entry starts "fymx:index". A
        /// non-negative index names a Detail row. A negative one names a Resolve row when fymx &gt;
        /// 0 and an Again row otherwise. For example "3:-12" updates Resolve row 12 and calls
        /// CalcPrice on its DetailResolve parent, while "0:7" updates Detail row 7 and calls
        /// CalcQuota. Empty entries, such as the one after a trailing ';', are skipped, and an
        /// index with no matching row is passed over.
        /// </summary>
        public void WriteBackCombine(DataRow combine)
        {
            string db = (string)combine["blog"];
            string[] dbs;
            int fymx, index;
            DataTable detailTable;
            CalcInsideQuota calcInsideQuota;
            string relationName;
            DataRow quota;
            foreach (string item in db.Split(';'))
            {
                if (item.Length > 0)
                {
                    dbs = item.Split(':');
                    // Only the first two fields are read, so any further fields in an entry are
                    // ignored here.
                    fymx = Convert.ToInt32(dbs[0]);
                    index = Convert.ToInt32(dbs[1]);
                    // Each entry starts from the Detail defaults, and the branch below replaces
                    // all three together, so the table, the recalculation and the relation always
                    // belong to the same level.
                    detailTable = Ds.Tables["Detail"];
                    calcInsideQuota = CalcQuota;
                    relationName = "QuotaDetail";
                    if (index < 0)
                    {
                        // The sign only picks the table; the key searched for is the absolute
                        // value.
                        index = Math.Abs(index);
                        if (fymx > 0)
                        {
                            detailTable = Ds.Tables["Resolve"];
                            calcInsideQuota = CalcPrice;
                            relationName = "DetailResolve";
                        }
                        else
                        {
                            detailTable = Ds.Tables["Again"];
                            calcInsideQuota = CalcAgain;
                            relationName = "ResolveAgain";
                        }
                    }
                    // Rows.Find looks the key up in the table's primary key.
                    quota = detailTable.Rows.Find(index);
                    if (quota != null)
                    {
                        quota["scjg"] = combine["scjg"];
                        quota["iszc"] = combine["iszc"];
                        quota["iszg"] = combine["iszg"];
                        quota["ispb"] = combine["ispb"];
                        calcInsideQuota(quota.GetParentRow(relationName));
                    }
                }
            }
        }

        /// <summary>
        /// Sets new scjg values, given as cbid to price, on Combine rows. Rows whose clyl is 0 or
        /// whose price is already equal are skipped. The ColumnChanged handler is detached for the
        /// whole loop, so this method does the handler's work itself: a write-back into the linked
        /// rows when Dwgc is true, otherwise the "changed" flag. Keys with no row in the view are
        /// ignored.
        /// </summary>
        public void WriteBackCombine(Dictionary<int, decimal> changedCombines)
        {
            Ds.Tables["Combine"].ColumnChanged -= CombineColumn_Changed;            
            // The view is sorted by cbid so that Find can look rows up by that key, and its filter
            // leaves out rows with clyl 0, so their cbid values are not found.
            using (DataView dvCombine = new DataView(Ds.Tables["Combine"], "clyl<>0", "cbid", DataViewRowState.CurrentRows))
            {
                int index;
                foreach (KeyValuePair<int, decimal> combine in changedCombines)
                {
                    index = dvCombine.Find(combine.Key);
                    if (index > -1 )
                    {
                        // Only a real change acts, so passing an unchanged price neither writes
                        // back nor flags the row.
                        if ((decimal)dvCombine[index]["scjg"] != combine.Value)
                        {
                            dvCombine[index]["scjg"] = combine.Value;
                            if (Dwgc)
                                WriteBackCombine(dvCombine[index].Row);
                            else
                                dvCombine[index]["changed"] = true;
                        }                        
                    }                    
                }                
            }
            // Reattached only after the view is disposed, so every write above ran without the
            // handler.
            Ds.Tables["Combine"].ColumnChanged += CombineColumn_Changed;
        }

        /// <summary>
        /// Normalises values before they are stored in a Combine row. Column names are compared
        /// lower-cased here, unlike CombineColumn_Changed, which matches them exactly.
        /// </summary>
        private void CombineColumn_Changing(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row != null)
            {
                switch (e.Column.ColumnName.ToLower())
                {
                    case "scjg":           //市场价
                        try
                        {
                            // Rounded half away from zero to 2 places: 12.345 becomes 12.35 and
                            // -0.005 becomes -0.01. A value that is not a boxed decimal, such as
                            // DBNull, fails the cast and is stored as 0.
                            e.ProposedValue = Decimal.Round((decimal)e.ProposedValue, 2, MidpointRounding.AwayFromZero);
                        }
                        catch
                        {
                            e.ProposedValue = 0;
                        }
                        break;                    
                    case "jgyl":           //价格因素
                        try
                        {
                            // Kept to 3 places, so 0.0125 becomes 0.013; a failed cast again
                            // stores 0.
                            e.ProposedValue = Decimal.Round((decimal)e.ProposedValue, 3, MidpointRounding.AwayFromZero);
                        }
                        catch
                        {
                            e.ProposedValue = 0;
                        }
                        break;                    
                    default:
                        // Any other column gets an empty string in place of a null reference;
                        // DBNull passes unchanged because it is not null.
                        if (e.ProposedValue == null)
                            e.ProposedValue = "";
                        break;
                }                
            }
        }

        /// <summary>
        /// Reacts to a stored Combine edit. With Dwgc true, a change to one of the four columns
        /// copied by WriteBackCombine is pushed into the linked rows. With Dwgc false, any column
        /// change only flags the row in "changed".
        /// </summary>
        private void CombineColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row != null)
            {
                if (Dwgc)
                {
                    if (e.Column.ColumnName == "scjg" ||
                        e.Column.ColumnName == "iszc" ||
                        e.Column.ColumnName == "iszg" ||
                        e.Column.ColumnName == "ispb")
                    {
                        // The write-back runs at once: write-backs on threads of their own changed the
                        // tables at the same time and broke their indexes.
                        WriteBackCombine(e.Row);
                    }
                }
                else
                {
                    // Detached around the write because setting "changed" raises ColumnChanged
                    // again and would otherwise re-enter this handler.
                    Ds.Tables["Combine"].ColumnChanged -= CombineColumn_Changed;
                    e.Row["changed"] = true;
                    Ds.Tables["Combine"].ColumnChanged += CombineColumn_Changed;
                }
            }
        }
        #endregion 改变时操作

        #region 工包定额工料机汇总
        /// <summary>
        /// Rebuilds the Combine table from the Combine tables saved in the XML files named in
        /// dwgclist, taken in list order. Rows whose 16 sort-key columns are all equal are merged:
        /// clyl and jgyl are summed and a log entry is appended to blog. Any other row is added as
        /// a new row. Each entry has the form "file:cbid:clyl", with clyl to 3 places, plus a
        /// fourth price field when iswz is true and clbz is 1; file 2, cbid 15, clyl 1.5 gives
        /// "2:15:1.500;". When subscribed, the progress event is raised before the loop, after each
        /// file, and once with false at the end.
        /// </summary>
        public void AnalyseMultiDwgc(List<string> dwgclist)
        {
            // Detached while rows are cleared and built, so none of these writes is flagged as
            // changed or written back.
            Ds.Tables["Combine"].ColumnChanged -= CombineColumn_Changed;
            Ds.Tables["Combine"].Rows.Clear();
            if (ProgressBarEvent != null)
                ProgressBarEvent(true, dwgclist.Count, 0, "工料机汇总：");
            // The sort key lists the same 16 columns, in the same order, as the array passed to
            // Find below, and Find matches on all of them. The view follows the table, so rows
            // added from one file are found when later files are merged.
            DataView dvCurrentCombine = new DataView(Ds.Tables["Combine"], "",
                "clbs,clbh,clmc,cldw,cljg,scjg,clbz,iswz,isjx,iszc,iszg,ispb,isjg,cj,cd,beiz",
                DataViewRowState.CurrentRows);
            // Clone copies the schema only, so each file is read into an empty table of the same
            // shape.
            using (DataTable combineTable = Ds.Tables["Combine"].Clone())
            {
                for (int i = 0; i < dwgclist.Count; i++)
                {
                    // Cleared before each ReadXml so that rows of the previous file are not merged
                    // a second time.
                    combineTable.Clear();
                    combineTable.ReadXml(dwgclist[i]);
                    // Rows with clyl 0 are not merged, which also keeps the divisor in
                    // CalcHjgrPrice from being 0.
                    foreach (DataRowView combine in new DataView(combineTable, "clyl<>0", "", DataViewRowState.CurrentRows))
                    {
                        int index = dvCurrentCombine.Find(new object[] {
                        combine["clbs"],
                        combine["clbh"],
                        combine["clmc"],
                        combine["cldw"],
                        combine["cljg"],
                        combine["scjg"],
                        combine["clbz"],
                        combine["iswz"],
                        combine["isjx"],
                        combine["iszc"],
                        combine["iszg"],
                        combine["ispb"],
                        combine["isjg"],
                        combine["cj"],
                        combine["cd"],
                        combine["beiz"]
                    });
                        string billlog = string.Format("{0}:{1}:{2:F3}",
                            i,
                            (int)combine["cbid"],
                            (decimal)combine["clyl"]);
                        // The price comes from CalcHjgrPrice on the row read from the file, so it
                        // uses that file's own blog and clyl. A price of 12.3456 turns
                        // "2:15:1.500" into "2:15:1.500:12.3456".
                        if ((bool)combine["iswz"] && (byte)combine["clbz"] == 1)
                            billlog = string.Format("{0}:{1:F4}",
                                billlog,
                                CalcHjgrPrice(combine.Row));
                        if (index > -1)
                        {
                            // Only clyl, jgyl and blog accumulate; schj and the other copied
                            // values stay as the first row set them.
                            dvCurrentCombine[index]["clyl"] = (decimal)dvCurrentCombine[index]["clyl"] + (decimal)combine["clyl"];
                            dvCurrentCombine[index]["jgyl"] = (decimal)dvCurrentCombine[index]["jgyl"] + (decimal)combine["jgyl"];
                            dvCurrentCombine[index]["blog"] += (billlog + ";");
                        }
                        else
                        {
                            // A new row copies the fields one by one and starts blog with this
                            // entry; columns not set here keep the values NewRow gave them.
                            DataRow newCombine = Ds.Tables["Combine"].NewRow();
                            newCombine["clbs"] = (string)combine["clbs"];
                            newCombine["clbh"] = (string)combine["clbh"];
                            newCombine["clmc"] = (string)combine["clmc"];
                            newCombine["cldw"] = (string)combine["cldw"];
                            newCombine["clyl"] = (decimal)combine["clyl"];
                            newCombine["cljg"] = (decimal)combine["cljg"];
                            newCombine["scjg"] = (decimal)combine["scjg"];
                            newCombine["schj"] = (decimal)combine["schj"];
                            newCombine["clbz"] = (byte)combine["clbz"];
                            newCombine["iswz"] = (bool)combine["iswz"];
                            newCombine["isjx"] = (bool)combine["isjx"];
                            newCombine["iszc"] = (bool)combine["iszc"];
                            newCombine["iszg"] = (bool)combine["iszg"];
                            newCombine["ispb"] = (bool)combine["ispb"];
                            newCombine["isjg"] = (bool)combine["isjg"];
                            newCombine["jgyl"] = (decimal)combine["jgyl"];
                            newCombine["cj"] = (string)combine["cj"];
                            newCombine["cd"] = (string)combine["cd"];
                            newCombine["beiz"] = (string)combine["beiz"];
                            newCombine["blog"] = billlog + ";";
                            Ds.Tables["Combine"].Rows.Add(newCombine);
                        }
                    }
                    if (ProgressBarEvent != null)
                        ProgressBarEvent(true, dwgclist.Count, i + 1, "工料机汇总：");
                }
            }
            Ds.Tables["Combine"].ColumnChanged += CombineColumn_Changed;
            if (ProgressBarEvent != null)
                ProgressBarEvent(false, dwgclist.Count, dwgclist.Count, "工料机汇总：");
        }

        /// <summary>
        /// Adds up clyl × price over the entries of a blog log that carry four fields, then rounds
        /// the sum to 2 places. Entries without a price are skipped. For
        /// "0:3:2.000:10.5000;1:3:1.000:4.0000;" the total is 21 + 4 = 25.00.
        /// </summary>
        public decimal CalcHjgrTotal(DataRow hjgr)
        {
            decimal total = 0;
            string log = (string)hjgr["blog"];
            string[] dbs;
            decimal clyl, price;
            foreach (string item in log.Split(';'))
            {
                if (item.Length > 0)
                {
                    dbs = item.Split(':');
                    if (dbs.Length == 4)
                    {
                        clyl = Convert.ToDecimal(dbs[2]);
                        price = Convert.ToDecimal(dbs[3]);
                        total += (price * clyl);
                    }                    
                }
            }
            return Decimal.Round(total, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Average price per unit of clyl, to 4 places. With the total of 25.00 above and a clyl of
        /// 3, the result is 8.3333. The decimal division throws when clyl is 0.
        /// </summary>
        public decimal CalcHjgrPrice(DataRow hjgr)
        {
            return Decimal.Round(CalcHjgrTotal(hjgr) / (decimal)hjgr["clyl"],
                4, MidpointRounding.AwayFromZero);
        }
        #endregion 工包定额工料机汇总

        #region 取费表
        /// <summary>
        /// Tidies edited Collect rows and recomputes the fee table when jsgs, rate or code changes.
        /// The handler detaches itself first because it writes back into the same row, and
        /// CalcCollect writes to Collect rows too; without that, each write would re-enter it.
        /// </summary>
        private void CollectColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row != null)
            {
                Ds.Tables["Collect"].ColumnChanged -= CollectColumn_Changed;
                if ((e.Column.ColumnName == "fymc") ||
                    (e.Column.ColumnName == "jsgs") ||
                    (e.Column.ColumnName == "code") ||
                    (e.Column.ColumnName == "beiz"))
                {
                    // Text columns get "" in place of null or DBNull, so the string casts made on
                    // them later succeed.
                    if (e.ProposedValue == null || Convert.IsDBNull(e.ProposedValue))
                        e.Row[e.Column] = "";
                    if (e.Column.ColumnName == "fymc")
                    {
                        // fymc is re-indented from the row's xsxh with two spaces per dot, so with
                        // xsxh "2.1.3" the name gets 4 leading spaces. This matches the two spaces
                        // per level that RecurseCopyCollectRule adds.
                        string fymc = ((string)e.Row["fymc"]).Trim();
                        string xsxh = e.Row["xsxh"] as string;
                        // Counts the dots as the drop in length after removing them.
                        int index = xsxh.Length - xsxh.Replace(".", "").Length;
                        e.Row["fymc"] = fymc.PadLeft(fymc.Length + index * 2, ' ');
                    }
                }
                else if ((e.Column.ColumnName == "rate") &&
                    Convert.IsDBNull(e.ProposedValue))
                    e.Row[e.Column] = 0;

                // A cleared rate has already been set to 0 above. Only jsgs, rate and code feed
                // the fee formulas, so only they start a recalculation.
                if ((e.Column.ColumnName == "jsgs") ||
                    (e.Column.ColumnName == "rate") ||
                    (e.Column.ColumnName == "code"))
                    CalcCollect();
                Ds.Tables["Collect"].ColumnChanged += CollectColumn_Changed;
            }
        }
        #endregion 取费表

        #region 编制定额内部改变和操作
        /// <summary>
        /// Recalculates the owning quota when a formula input of one of its cost rows changes. A
        /// cleared rate becomes 0, and a change to jsgs, rate or code reruns CalcQuota on the
        /// QuotaCost parent and then QdGather.
        /// </summary>
        private void CostColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row != null)
            {
                if ((e.Column.ColumnName == "rate") &&
                    Convert.IsDBNull(e.ProposedValue))
                    e.Row[e.Column] = 0;
                if ((e.Column.ColumnName == "jsgs") ||
                    (e.Column.ColumnName == "rate") ||
                    (e.Column.ColumnName == "code"))
                {
                    DataRow quota = e.Row.GetParentRow("QuotaCost");
                    CalcQuota(quota);
                    QdGather();
                }
            }
        }

        /// <summary>
        /// Lets the user pick cost rules and applies them either to every quota or to currentQuota
        /// alone; the single-quota choice is disabled when currentQuota is null. Nothing changes
        /// unless the dialog returns OK. Each OK path ends with QdGather, and a collect rule is
        /// copied only while the Collect table is still empty.
        /// </summary>
        public void ShowSelectCostDialog(DataRow currentQuota)
        {
            using (SelectCost dlgSelectCost = new SelectCost(this))
            {
                dlgSelectCost.rdbModifyOne.Enabled = currentQuota != null;
                if (dlgSelectCost.ShowDialog() == DialogResult.OK)
                {
                    if (dlgSelectCost.rdbModifyAll.Checked)
                    {
                        // For all quotas, the rules are copied to the module and Qfid is set
                        // before the loop, so CopyCostFromModule below reads the new choice.
                        CopyCostRulesToModule(dlgSelectCost.CostRuleList);

                        //修改所有定额选择取费程序
                        Qfid = dlgSelectCost.Qfid;

                        //取费
                        using (DataView dv = new DataView(Ds.Tables["Quota"], "",
                            "", DataViewRowState.CurrentRows))
                        {
                            if (dv.Count > 0)
                            {
                                ProgressBarEvent(true, 100, 0, "正在更新取费表：");
                                int index = 0;
                                foreach (DataRowView dr in dv)
                                {
                                    // Quotas with an empty bh or with sdqf set keep their costs,
                                    // but they still count toward the progress.
                                    if (((string)dr["bh"] != "") &&
                                        !((bool)dr["sdqf"]))
                                    {
                                        CopyCostFromModule(dr.Row, true);
                                        CalcCost(dr.Row);
                                    }
                                    ProgressBarEvent(true, dv.Count, ++index, "");
                                }
                                ProgressBarEvent(false, dv.Count, index, "");
                            }
                        }

                        //调整系数
                        using (DataView dv = new DataView(Ds.Tables["Quota"], "tzxm=true",
                            "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView dr in dv)
                                CalcAdjustQuota(dr.Row);
                        }

                        //修改系数表
                        if (Ds.Tables["Measure"].Rows.Count == 0)
                        {
                            // An empty Measure table gets one new row per formula rate. Otherwise
                            // existing rows are only updated, and no rows are added.
                            foreach (FormulaRate fr in dlgSelectCost.FormulaRateList)
                            {
                                DataRow newMeasure = AddMeasure(null);
                                InputFormulaRate(newMeasure, fr);
                            }
                        }
                        else
                        {
                            // Keyed "Csbm_Formula" and matched against each Measure row's "bm_gs":
                            // Csbm "A1" with Formula "F" updates the row with bm "A1" and gs "F".
                            // Dictionary.Add throws if two rates share a key.
                            Dictionary<string, decimal> rateDic = new Dictionary<string, decimal>();
                            foreach (FormulaRate fr in dlgSelectCost.FormulaRateList)
                            {
                                rateDic.Add(string.Format("{0}_{1}",
                                    fr.Csbm,
                                    fr.Formula),
                                    fr.Rate);
                            }
                            using (DataView dv = new DataView(Ds.Tables["Measure"],
                                "", "", DataViewRowState.CurrentRows))
                            {
                                string key;
                                foreach (DataRowView drv in dv)
                                {
                                    key = string.Format("{0}_{1}", drv["bm"], drv["gs"]);
                                    if (rateDic.ContainsKey(key))
                                        drv["bl"] = rateDic[key];
                                }
                            }
                        }

                        // Measures are recalculated in both branches once the rates are in place.
                        CalcMeasure();
                    }
                    else if (currentQuota != null)
                    {
                        // A single rule is applied without a check. With several rules, the first
                        // whose TypeFilter is true for this quota is applied, and if none matches,
                        // the quota keeps its costs.
                        if (dlgSelectCost.CostRuleList.Count == 1)
                            CopyCostFromCostRule(currentQuota, dlgSelectCost.CostRuleList[0]);
                        else
                        {
                            using (DataTable dummyTable = new DataTable())
                            {
                                // The filter is built by text substitution: every "dedh" becomes
                                // the quoted dedh value and every "zmlb" becomes the zmlb value,
                                // and the result is evaluated as a DataTable expression. With zmlb
                                // 2, "zmlb=2" becomes "2=2", which is true. Rules with an empty
                                // filter are skipped.
                                string dedh = (string)currentQuota["dedh"];
                                string zmlb = currentQuota["zmlb"].ToString();
                                foreach (CostRule cr in dlgSelectCost.CostRuleList)
                                {
                                    string filter = cr.TypeFilter;
                                    if (filter.Length > 0)
                                    {
                                        filter = filter.Replace("dedh", string.Format("'{0}'", dedh));
                                        filter = filter.Replace("zmlb", zmlb);
                                        object check = dummyTable.Compute(filter, "false");
                                        if (Convert.ToBoolean(check))
                                        {
                                            CopyCostFromCostRule(currentQuota, cr);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // The quota is recalculated even when no rule matched.
                        CalcQuota(currentQuota);
                    }
                    QdGather();

                    // An existing fee table is never replaced from here.
                    if ((Ds.Tables["Collect"].Rows.Count == 0) && (dlgSelectCost.CollectRule != null))
                        CopyCollectRule(dlgSelectCost.CollectRule, dlgSelectCost.LabourIndex);
                }
            }
        }

        /// <summary>
        /// Opens the PromoteCost dialog for a quota and disposes it on close; its result is not
        /// read.
        /// </summary>
        public void ShowPromoteCostDialog(DataRow quota)
        {
            using (PromoteCost dlg = new PromoteCost(this, quota))
            {
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Loads a fee rule tree into the Collect table. If rows exist the user is asked first, and
        /// No leaves the table untouched. A zero rgtz is replaced by the rate of the first old row
        /// with code RGTZ or jsgs R, read before the clear, so that value carries over. After
        /// copying and numbering, a non-zero rgtz is written into the first matching new row and
        /// the table is recalculated.
        /// </summary>
        public void CopyCollectRule(CostRule rule, decimal rgtz)
        {
            if (Ds.Tables["Collect"].Rows.Count > 0)
            {
                if (MessageBox.Show("    是否要用新的取费程序替换原有取费？", "提示",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if (rgtz == 0)
                    {
                        using (DataView dvRelated = new DataView(Ds.Tables["Collect"],
                            "Code='RGTZ' Or Jsgs='R'", "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView fee in dvRelated)
                            {
                                rgtz = (decimal)fee["rate"];
                                break;
                            }
                        }
                    }
                    Ds.Tables["Collect"].Clear();
                }
                else
                    return;
            }

            // Detached so that the row setup and CalcCollect's own writes do not start a
            // recalculation for each field.
            Ds.Tables["Collect"].ColumnChanged -= CollectColumn_Changed;
            // Top-level rules have ParentID 0 and top-level fee rows get dady 0, the value
            // OrderCollect and CalcCollect start from.
            RecurseCopyCollectRule(rule.Table, 0, 0, "");
            OrderCollect(0, "", 0);
            if (rgtz != 0)
            {
                using (DataView dvRelated = new DataView(Ds.Tables["Collect"],
                    "Code='RGTZ' Or Jsgs='R'", "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView fee in dvRelated)
                    {
                        // The loop stops at the first match, so only one row receives rgtz.
                        fee["rate"] = rgtz;
                        break;
                    }
                }
            }
            CalcCollect();
            Ds.Tables["Collect"].ColumnChanged += CollectColumn_Changed;
        }

        /// <summary>
        /// Copies the rules under ParentID parent in Sn order, depth first. Each copy is added,
        /// then its own children are copied with dady set to the copy's fyid and the indent two
        /// spaces longer.
        /// </summary>
        private void RecurseCopyCollectRule(DataTable table, int parent, int dady, string indent)
        {
            string filter = string.Format("ParentID = {0}", parent);
            using (DataView dvFee = new DataView(table, filter, "Sn", DataViewRowState.CurrentRows))
            {
                int fyid;
                foreach (DataRowView fee in dvFee)
                {
                    fyid = CopyCollectRow(fee, dady, indent);
                    RecurseCopyCollectRule(table, (int)fee["ID"], fyid, indent + "  ");
                }
            }
        }

        /// <summary>
        /// Adds one Collect row for a rule row, mapping Sn, Name, Formula, Rate, FeeCode and Notes
        /// onto fyxh, fymc, jsgs, rate, code and beiz, with DBNull text stored as "". It returns
        /// the fyid the Collect table holds for the row once added, which its children use as their
        /// dady.
        /// </summary>
        private int CopyCollectRow(DataRowView aRow, int dady, string indent)
        {
            string name = Convert.IsDBNull(aRow["Name"]) ? "" : (string)aRow["Name"];
            DataRow newFee = ds.Tables["Collect"].NewRow();
            newFee["fyxh"] = aRow["Sn"];
            newFee["fymc"] = indent + name.Trim();
            newFee["jsgs"] = Convert.IsDBNull(aRow["Formula"]) ? "" : aRow["Formula"];
            newFee["rate"] = aRow["Rate"];
            newFee["code"] = Convert.IsDBNull(aRow["FeeCode"]) ? "" : aRow["FeeCode"];
            newFee["beiz"] = Convert.IsDBNull(aRow["Notes"]) ? "" : aRow["Notes"];
            newFee["dady"] = dady;
            ds.Tables["Collect"].Rows.Add(newFee);
            return (int)newFee["fyid"];
        }

        /// <summary>
        /// Numbers the Collect tree in pre-order. Each row gets the running index and an xsxh built
        /// from its parent's xsxh and its own fyxh, and its children are numbered before its next
        /// sibling. The return value is the next free index. A root with fyxh 1 and children with
        /// fyxh 1 and 2 get index 0, 1, 2 and xsxh "1", "1.1", "1.2".
        /// </summary>
        private int OrderCollect(int dady, string prefix, int index)
        {
            string filter = string.Format("dady = {0}", dady);
            using (DataView dv = new DataView(ds.Tables["Collect"], filter,
                "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView fee in dv)
                {
                    fee["index"] = index;
                    ++index;
                    fee["xsxh"] = string.Format("{0}{1}", prefix, fee["fyxh"]);
                    index = OrderCollect((int)fee["fyid"], string.Format("{0}.", fee["xsxh"]), index);
                }
            }
            return index;
        }

        /// <summary>
        /// Recomputes every fee row. It resets Zzj first, and also Gf and Sj unless Qfy is set. It
        /// then builds a scratch table with one row holding the totals the formulas may name,
        /// including zjf as Rgf + Clf + Jxf, r as Rgf + Jxrgf − Jxrgjc, and an "error" text for
        /// failed formulas. Columns are added to this table during the walk, so its contents last
        /// only for this call.
        /// </summary>
        public void CalcCollect()
        {
            Zzj = 0;
            if (!Qfy)
            {
                Gf = 0;
                Sj = 0;
            }

            using (DataTable calcu = new DataTable())
            {
                calcu.Columns.Add("formula", typeof(decimal));
                calcu.Columns.Add("qdf", typeof(decimal));
                calcu.Columns.Add("rgf", typeof(decimal));
                calcu.Columns.Add("clf", typeof(decimal));
                calcu.Columns.Add("jxf", typeof(decimal));
                calcu.Columns.Add("zjf", typeof(decimal));
                calcu.Columns.Add("glf", typeof(decimal));
                calcu.Columns.Add("lr", typeof(decimal));
                calcu.Columns.Add("fx", typeof(decimal));
                calcu.Columns.Add("wcf", typeof(decimal));
                calcu.Columns.Add("sbf", typeof(decimal));
                calcu.Columns.Add("zcf", typeof(decimal));
                calcu.Columns.Add("zgj", typeof(decimal));
                calcu.Columns.Add("gr", typeof(decimal));
                calcu.Columns.Add("rgjc", typeof(decimal));
                calcu.Columns.Add("cljc", typeof(decimal));
                calcu.Columns.Add("jxjc", typeof(decimal));
                calcu.Columns.Add("rldljc", typeof(decimal));
                calcu.Columns.Add("jxrgjc", typeof(decimal));
                calcu.Columns.Add("jxrgf", typeof(decimal));
                calcu.Columns.Add("csf", typeof(decimal));
                calcu.Columns.Add("csf1", typeof(decimal));
                calcu.Columns.Add("csf1_1", typeof(decimal));
                calcu.Columns.Add("csf2", typeof(decimal));
                calcu.Columns.Add("aqwm", typeof(decimal));
                calcu.Columns.Add("qtf", typeof(decimal));
                calcu.Columns.Add("zygczgj", typeof(decimal));
                calcu.Columns.Add("jgf", typeof(decimal));
                calcu.Columns.Add("jzmj", typeof(decimal));
                calcu.Columns.Add("r", typeof(decimal));
                calcu.Columns.Add("error", typeof(string));
                DataRow qdRow = calcu.NewRow();
                qdRow["qdf"] = Qdf;
                qdRow["rgf"] = Rgf;
                qdRow["clf"] = Clf;
                qdRow["jxf"] = Jxf;
                qdRow["zjf"] = Rgf + Clf + Jxf;
                qdRow["glf"] = Glf;
                qdRow["lr"] = Lr;
                qdRow["fx"] = Fx;
                qdRow["wcf"] = Wcf;
                qdRow["sbf"] = Sbf;
                qdRow["zcf"] = Zcf;
                qdRow["zgj"] = Zgj;
                qdRow["gr"] = Gr;
                qdRow["rgjc"] = Rgjc;
                qdRow["cljc"] = Cljc;
                qdRow["jxjc"] = Jxjc;
                qdRow["rldljc"] = Rldljc;
                qdRow["jxrgjc"] = Jxrgjc;
                qdRow["jxrgf"] = Jxrgf;
                qdRow["csf"] = Csf;
                qdRow["csf1"] = Csf1;
                qdRow["csf1_1"] = Csf1_1;
                qdRow["csf2"] = Csf2;
                qdRow["aqwm"] = Aqwm;
                qdRow["qtf"] = Qtf;
                qdRow["zygczgj"] = Zygczgj;
                qdRow["jgf"] = Jgf;
                qdRow["jzmj"] = Jzmj;
                qdRow["r"] = Rgf + Jxrgf - Jxrgjc;
                qdRow["error"] = "";
                calcu.Rows.Add(qdRow);

                using (DataView dv = new DataView(Ds.Tables["Separate"], "bh <> ''", 
                    "bh", DataViewRowState.CurrentRows))
                {
                    // For each Separate row with a non-empty bh, the listed amounts go into
                    // columns named "s", then bh without its first character, "_" and the amount.
                    // Rows sharing a bh are summed. A bh of "A5" fills s5_hj, s5_rgf and so on,
                    // which a formula reaches as "#5.rgf".
                    string[] types = { "hj", "rgf", "clf", "jxf", "glf", "lr", "gf", "sj",
                    "fx", "wcf", "zcf", "sbf", "zgj", "gr", "rgjc", "cljc", "jxjc",
                    "rldljc", "jxrgjc", "jxrgf" };
                    string col, subCol;
                    foreach (DataRowView dr in dv)
                    {
                        col = "s" + ((string)dr["bh"]).Substring(1);
                        foreach (string s in types)
                        {
                            subCol = string.Format("{0}_{1}", col, s);
                            if (calcu.Columns.Contains(subCol))
                                qdRow[subCol] = (decimal)qdRow[subCol] + (decimal)dr[s];
                            else
                            {
                                calcu.Columns.Add(subCol, typeof(decimal));
                                qdRow[subCol] = (decimal)dr[s];
                            }
                        }
                    }
                }

                // The walk starts at the top-level rows, those with dady 0.
                ScanCollectForCalc(0, "", calcu);
            }
        }

        /// <summary>
        /// Evaluates the fee rows under dady in fyxh order and returns the sum of their fees. Each
        /// row's children are evaluated first, so a row with an empty formula takes its children's
        /// total, and prefix grows by fyxh and "_" at each level. Because each evaluated row
        /// becomes a column, a formula can name any row evaluated before it: its descendants,
        /// earlier siblings and their subtrees, and earlier rows of outer levels.
        /// </summary>
        private decimal ScanCollectForCalc(int dady, string prefix, DataTable calculate)
        {
            decimal totalFee = 0;
            decimal nextFeeTotal = 0;
            string filter = string.Format("dady = {0}", dady);
            using (DataView dv = new DataView(ds.Tables["Collect"], filter,
                "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView fee in dv)
                {
                    nextFeeTotal = ScanCollectForCalc((int)fee["fyid"],
                        string.Format("{0}{1}_", prefix, fee["fyxh"]), calculate);
                    totalFee += CalcCollectRow(fee, prefix, nextFeeTotal, calculate);
                }
            }
            return totalFee;
        }

        /// <summary>
        /// Evaluates one fee row and returns its fee. The jsgs formula is split into tokens around
        /// + - * / ( ), each token is mapped to a scratch column name, and the joined text is set
        /// as the Expression of the "formula" column and read from the single row. The base goes to
        /// jsjs and the fee, base × rate / 100, to fees. The fee is then stored as column "L" +
        /// prefix + fyxh for later formulas.
        /// </summary>
        private decimal CalcCollectRow(DataRowView collect, string prefix, decimal nextFeeTotal, DataTable calculate)
        {
            decimal value = 0;
            if (Convert.IsDBNull(collect["jsgs"]))
                collect["jsgs"] = "";
            if (Convert.IsDBNull(collect["rate"]))
                collect["rate"] = 0;
            string formula = ((string)collect["jsgs"]).Trim();
            if (formula == "")
                value = nextFeeTotal;
            else
            {
                // Each operator is padded with ';' and runs of ';' are collapsed, so
                // "1.2+#5.rgf*2" becomes "1.2;+;#5.rgf;*;2".
                formula = formula.Replace("+", ";+;");
                formula = formula.Replace("-", ";-;");
                formula = formula.Replace("*", ";*;");
                formula = formula.Replace("/", ";/;");
                formula = formula.Replace("(", ";(;");
                formula = formula.Replace(")", ";);");
                while (formula.Contains(";;"))
                    formula = formula.Replace(";;", ";");

                string backupFormula = "";
                foreach (string s in formula.Split(';'))
                {
                    string replaceCode = s;
                    // A number names an earlier fee row when its L column exists: "1.2" becomes
                    // "L1_2", the row with fyxh 2 under fyxh 1. Otherwise it stays a constant, so
                    // a reference to a row not yet evaluated counts as the number itself. A
                    // "$name" token drops the $ and names a scratch column directly, and a "#"
                    // token becomes an "s" column with dots turned into underscores.
                    if (Common.IsNumeric(replaceCode))
                    {
                        string bianma = "L" + replaceCode.Replace(".", "_");
                        if (calculate.Columns.Contains(bianma))
                            replaceCode = bianma;
                    }
                    else if (replaceCode.StartsWith("$"))
                        replaceCode = replaceCode.Substring(1);
                    else if (replaceCode.StartsWith("#"))
                        replaceCode = "s" + replaceCode.Substring(1).Replace(".", "_");
                    else if (replaceCode.StartsWith("@") && replaceCode.Contains("."))
                    {
                        // "@sign.field" sums field over quotas of that zmlb. It is computed once
                        // per formula and then cached as a column. A token without the dot is
                        // left as written, so the formula counts 0.
                        string[] fromco = replaceCode.Substring(1).Split('.');
                        string zmlbSign = fromco[0];
                        string columnName = fromco[1];
                        byte zmlb = QuotaLib.TranslateZmlb(zmlbSign);
                        replaceCode = string.Format("zmlb{0}_{1}", zmlb, columnName);
                        if (!calculate.Columns.Contains(replaceCode))
                        {
                            calculate.Columns.Add(replaceCode, typeof(decimal));
                            string filter = string.Format("zmlb = {0}", zmlb);
                            calculate.Rows[0][replaceCode] = SummarySpecifiedQuota(filter, columnName);
                        }
                    }
                    // Tj17_Sqhj and the Sqhj_ columns are added and filled only on first use, so
                    // each is computed at most once per CalcCollect. Calc_Sqhj24 is not called
                    // again once Sqhj_jzzs exists.
                    if (replaceCode == "Tj17_Sqhj" && !calculate.Columns.Contains("Tj17_Sqhj"))
                    {
                        calculate.Columns.Add("Tj17_Sqhj", typeof(decimal));
                        calculate.Rows[0]["Tj17_Sqhj"] = CalcTj17_Sqhj();
                    }
                    if ((replaceCode == "Sqhj_jzzs" || replaceCode == "Sqhj_jdaz" || replaceCode == "Sqhj_szyl")
                        && !calculate.Columns.Contains("Sqhj_jzzs"))
                        Calc_Sqhj24(calculate);
                    // Operators and brackets pass through unchanged, so the pieces join back into
                    // expression text.
                    backupFormula += replaceCode;
                }

                try
                {
                    // On bad syntax or an unknown column, the base becomes 0 and this row's number
                    // is appended to "error", with "、" between entries and "_" turned back into
                    // ".": prefix "1_2_" and fyxh 3 give "1.2.3".
                    calculate.Columns["formula"].Expression = backupFormula;
                    value = (decimal)calculate.Rows[0]["formula"];
                }
                catch
                {
                    value = 0;
                    calculate.Rows[0]["error"] = (string)calculate.Rows[0]["error"] +
                        ((string)calculate.Rows[0]["error"] == "" ? "" : "、") +
                        string.Format("{0}{1}", prefix, collect["fyxh"]).Replace("_", ".");
                }
            }
            // jsjs keeps the base rounded to 2 places, but the fee is computed from the unrounded
            // base. A base of 10000 with a rate of 3.5 gives a fee of 350.00.
            collect["jsjs"] = Decimal.Round(value, 2, MidpointRounding.AwayFromZero);
            value = value * (decimal)collect["rate"] / 100;
            string code = ((string)collect["code"]).Trim().ToUpper();
            {
                // The ZZJ fee is rounded to a whole number when Zjqz is set; every other fee is
                // rounded to 2 places.
                if (code == "ZZJ" && Zjqz)
                    value = Decimal.Round(value, 0, MidpointRounding.AwayFromZero);
                else
                    value = Decimal.Round(value, 2, MidpointRounding.AwayFromZero);
                collect["fees"] = value;
                // When code names a column of the Info table, the fee is also stored in that
                // table's first row. For ZZJ, Zzjd and Jjzb are then refreshed from it.
                if (code != "" && ds.Tables["Info"].Columns.Contains(code))
                {
                    ds.Tables["Info"].Rows[0][code] = value;
                    if (code == "ZZJ")
                    {
                        Zzjd = Common.ConvertToCapitalRMB(value);
                        Jjzb = CalcJjzb();
                    }
                }
            }
            {
                try
                {
                    // Adding the column throws when one of the same name exists, as with two
                    // siblings sharing a fyxh. The error is swallowed and the first value stays.
                    string bianma = string.Format("L{0}{1}", prefix, collect["fyxh"]);
                    calculate.Columns.Add(bianma, typeof(decimal));
                    calculate.Rows[0][bianma] = value;
                }
                catch
                {
                }
            }
            return value;
        }

        /// <summary>
        /// Sums a decimal Quota column over the rows matching filter and rounds to 2 places. Each
        /// value is weighted by gcyl, except hj, which is summed as it is. A missing or non-decimal
        /// field gives 0. Quotas with hj 100 and 250 give 350.00, and a single rgf of 10 with gcyl
        /// 3 gives 30.00.
        /// </summary>
        private decimal SummarySpecifiedQuota(string filter, string field)
        {
            decimal value = 0;
            if (Ds.Tables["Quota"].Columns.Contains(field) && Ds.Tables["Quota"].Columns[field].DataType == typeof(decimal))
            {
                using (DataView dvQuota = new DataView(Ds.Tables["Quota"],
                    filter, "", DataViewRowState.CurrentRows))
                {
                    decimal clgcl;
                    foreach (DataRowView quota in dvQuota)
                    {
                        clgcl = field == "hj" ? 1 : (decimal)quota["gcyl"];
                        value += (decimal)quota[field] * clgcl;
                    }
                }
            }
            return Decimal.Round(value, 2, MidpointRounding.AwayFromZero);
        }
        #endregion 编制定额内部改变和操作
    }
}
