/*
 * Builds and maintains the Combine table, a merged list of labour, machine and material usage
 * across all quota rows, and pushes price edits back to the rows it came from. Analyse walks each
 * Quota row's Detail children, their Resolve children and those rows' Again children. It scales
 * each usage by the quota quantity and merges it through CombineIn into one Combine row per
 * matching key. Every contribution is recorded in that row's blog as "quota id:source id:amount"
 * entries, whose signs tell which source table the id belongs to, so AnalyseCombineBlog and
 * WriteBackCombine can decode them only after Analyse has run. The column-change handlers round
 * edited values and recompute each row's difference and the Info total; they are detached during
 * bulk rewrites. RewriteLabourPrice lets the user reprice labour through a dialog, then either
 * rewrites source prices and recalculates, or only stores the chosen prices as yssj, and in both
 * cases reruns Analyse.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using TelneLix;

namespace BePro
{
    internal partial class BeDoc : IDisposable
    {
        /// <summary>
        /// 工料机分析
        /// </summary>
        /// <returns></returns>
        public void Analyse()
        {
            // Rebuilds Combine usage from every Quota row, then numbers the rows, sums the price
            // differences into Cc and the labour cost into R, and clears NeedAnalyse. The progress
            // callback is opened with a range of 100 and then reported once per quota row.
            if (ProgressBarEvent != null)
                ProgressBarEvent(true, 100, 0, "工料机分析：");

            //清除起有空格的材料条目
            Ds.Tables["Combine"].ColumnChanging -= new DataColumnChangeEventHandler(CombineColumn_Changing);
            // Both handlers stay detached for the whole rebuild. Otherwise every cell written here
            // and in CombineIn would be rounded and would rescan the whole table to recompute Cc.
            // They are attached again once the totals are set.
            Ds.Tables["Combine"].ColumnChanged -= new DataColumnChangeEventHandler(CombineColumn_Changed);
            // Rows with clbz above 0 are emptied rather than deleted. Usage, difference, blog and
            // item numbers are cleared so CombineIn can add fresh amounts when their key matches
            // again. Rows that match nothing keep zero usage and are hidden later by the clyl<>0
            // filters. Rows with clbz 0 are left untouched and only renumbered at the end.
            using (DataView dv = new DataView(Ds.Tables["Combine"], "clbz > 0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    drv["clyl"] = 0;
                    drv["caic"] = 0;
                    drv["blog"] = "";
                    drv["clbs"] = "";
                    drv["clbh"] = "";
                    // Labour rows flagged iswz also lose their quota price; for them, the labour
                    // cost added to R comes from CalcHjgrPrice over the blog instead.
                    if ((byte)drv["clbz"] == 1 && (bool)drv["iswz"])
                        drv["cljg"] = 0;
                }
            }

            // The sort columns are the lookup key for CombineIn's Find on machine and material
            // rows, so their order must match the order of the values passed there. A material
            // bought directly and the same material counted inside a machine differ by isjx and
            // stay separate.
            DataView dvCombine = new DataView(Ds.Tables["Combine"], "", "clmc,cldw,cljg,yssj,clbz,isjx,iszc,iswz", DataViewRowState.CurrentRows);
            // Labour rows are looked up with this key instead, which starts with clbs. Labour
            // therefore merges only when it comes from the same quota code and item number, as
            // well as having the same name, unit and prices.
            DataView dvLabour = new DataView(Ds.Tables["Combine"], "", "clbs,clmc,cldw,cljg,yssj,iswz", DataViewRowState.CurrentRows);//工料单价汇总用视图

            // Quota rows are processed in zmid order, which fixes the order of blog entries and of
            // newly added Combine rows.
            using (DataView dvQuota = new DataView(Ds.Tables["Quota"], "", "zmid", DataViewRowState.CurrentRows))
            {
                int i = 0;
                foreach (DataRowView drvQuota in dvQuota)
                {
                    string dedh = (string)drvQuota["dedh"];//定额编号

                    // Each coefficient times the quota quantity gives that category's quantity for
                    // the quota; for example, gcyl 10 and rgxs 1.2 give rgdx 12.
                    decimal rgdx = (decimal)drvQuota["gcyl"] * (decimal)drvQuota["rgxs"];//工程的人工单项
                    decimal clyl = (decimal)drvQuota["gcyl"] * (decimal)drvQuota["clxs"];//工程的材料用量
                    decimal jxdx = (decimal)drvQuota["gcyl"] * (decimal)drvQuota["jxxs"];//工程的机械单项
                    // Indexed by clbz - 1: clbz 1 picks the labour quantity, 2 the machine
                    // quantity, and 3 and 4 both the material quantity.
                    decimal[] usageByClbz = new decimal[] { rgdx, jxdx, clyl, clyl };

                    DataView dv = drvQuota.CreateChildView(Ds.Relations["QuotaDetail"]);
                    // Only child rows with an empty jsjs and clbz below 5 are combined; clbz is
                    // then used as a 1-based index into the array above.
                    dv.RowFilter = "jsjs='' and clbz<5";

                    foreach (DataRowView drv in dv)
                    {
                        byte clbz = (byte)drv["clbz"];
                        decimal xmyl = usageByClbz[clbz - 1];//工程的材料用量

                        // ValuedResolve records that this detail row had at least one resolve
                        // child. ValuedAgain becomes the isjx flag passed to CombineIn.
                        bool ValuedResolve = false;
                        bool ValuedAgain = false;

                        // Only machine (2) and clbz 4 detail rows marked isrs are broken down into
                        // their resolve rows.
                        if (clbz == 2 || clbz == 4)//机械(含非机械),抽筋
                        {
                            if ((bool)drv["isrs"])
                            {
                                // rsdx is this detail row's own usage for the quota; each resolve
                                // row's amount is scaled by it in CombineIn.
                                decimal rsdx = (decimal)drv["clyl"] * xmyl;

                                DataView dvrs = drv.CreateChildView(Ds.Relations["DetailResolve"]);
                                foreach (DataRowView drvrs in dvrs)
                                {
                                    ValuedResolve = true;
                                    // ValuedIn records whether this resolve row had any again
                                    // children walked below.
                                    bool ValuedIn = false;
                                    if ((byte)drvrs["clbz"] == 2 || (byte)drvrs["clbz"] == 4)//抽筋
                                    {
                                        if ((bool)drvrs["isrs"])
                                        {
                                            DataView dvAgain = drvrs.CreateChildView(Ds.Relations["ResolveAgain"]);
                                            foreach (DataRowView drvAgain in dvAgain)
                                            {
                                                ValuedIn = true;
                                                // True only when a machine resolve row holds a
                                                // material again row, so that CombineIn files the
                                                // material as used inside a machine.
                                                ValuedAgain = (byte)drvrs["clbz"] == 2 && (byte)drvAgain["clbz"] == 3;

                                                // Both parts are negative. The negative quota id
                                                // marks the source as an Again row, and
                                                // AnalyseCombineBlog, WriteBackCombine and
                                                // RewriteLabourPrice decode it by this sign.
                                                string mark = string.Format("-{0}:-{1}", drvQuota["zmid"], drvAgain["agid"]);

                                                // The rate is the resolve row's usage times rsdx;
                                                // for example, resolve clyl 0.5 with rsdx 12 gives
                                                // 6, which CombineIn then multiplies by the again
                                                // row's own clyl.
                                                CombineIn(dvCombine, dvLabour, drvAgain.Row,
                                                    (decimal)drvrs["clyl"] * rsdx, mark, dedh, ValuedAgain);
                                            }
                                        }
                                    }
                                    // A clbz 4 resolve row whose again children were walked is
                                    // replaced by them. Any other resolve row is combined itself,
                                    // so a machine resolve row counts both itself and its again
                                    // rows.
                                    if ((byte)drvrs["clbz"] != 4 || !ValuedIn)
                                    {
                                        ValuedAgain = clbz == 2 && (byte)drvrs["clbz"] == 3;

                                        // A positive quota id with a negative source id marks a
                                        // Resolve row.
                                        string mark = string.Format("{0}:-{1}", drvQuota["zmid"], drvrs["rsid"]);

                                        CombineIn(dvCombine, dvLabour, drvrs.Row, rsdx, mark, dedh, ValuedAgain);
                                    }
                                }
                            }
                        }

                        // The same rule applies one level up. A clbz 4 detail row that was broken
                        // down is not combined itself, while a machine detail row is combined
                        // alongside its resolve rows.
                        if (clbz != 4 || !ValuedResolve)
                        {
                            // Both ids positive mark a Detail row.
                            string mark = string.Format("{0}:{1}", drvQuota["zmid"], drv["dtid"]);

                            CombineIn(dvCombine, dvLabour, drv.Row, xmyl, mark, dedh, ValuedAgain);
                        }
                    }

                    // Progress is reported after each quota row, counted against the total number
                    // of quota rows.
                    if (ProgressBarEvent != null)
                        ProgressBarEvent(true, dvQuota.Count, ++i, "工料机分析：");
                }

                if (ProgressBarEvent != null)
                    ProgressBarEvent(false, dvQuota.Count, i, "工料机分析：");
            }

            {
                // Second pass: numbers the rows that carry usage and sums their price differences
                // and labour cost.
                int i = 0;
                decimal caic = 0, r = 0;//差价，分部人工费

                //工料机分析
                dvCombine.RowFilter = "clbz>0 and clyl<>0";
                dvCombine.Sort = "clbh";
                foreach (DataRowView drv in dvCombine)
                {
                    decimal clyl = (decimal)drv["clyl"];
                    decimal cljg = (decimal)drv["cljg"];
                    decimal scjg = (decimal)drv["scjg"];
                    byte clbz = (byte)drv["clbz"];

                    if (clbz == 1)
                    {
                        // For iswz labour the unit price is the usage-weighted rgf from the blog.
                        // It replaces cljg in the difference only when a market price scjg is set,
                        // but it always feeds R.
                        if ((bool)drv["iswz"])//外注人工费特殊处理
                        {
                            decimal hjgrjg = CalcHjgrPrice(drv.Row);//综合工日的单价
                            if (scjg != 0)
                                cljg = hjgrjg;

                            r += clyl * hjgrjg;//分部人工费=人工*综合工日单价
                        }
                        else
                            r += clyl * cljg;
                    }

                    // Machine rows (clbz 2) get no difference here. Every other category stores
                    // its difference rounded to 2 places; for example, scjg 12.50, cljg 10.00 and
                    // clyl 3.333 give 8.3325, stored as 8.33.
                    if (clbz != 2)
                    {
                        drv["caic"] = Math.Round((scjg - cljg) * clyl, 2, MidpointRounding.AwayFromZero);//分部差价
                        caic += (decimal)drv["caic"];
                    }

                    // Writing xhao does not reorder the loop, because the view is sorted on clbh
                    // and filtered on clbz and clyl.
                    drv["xhao"] = ++i;
                }

                //材料结合工料机分析追加
                dvCombine.RowFilter = "clbz=0";
                dvCombine.Sort = "cbid";
                foreach (DataRowView drv in dvCombine)
                {
                    caic += (decimal)drv["caic"];
                    drv["xhao"] = ++i;
                }

                // Cc is a sum of differences that were already rounded, while R is rounded once at
                // the end.
                Cc = caic;
                R = Math.Round(r, 2, MidpointRounding.AwayFromZero);

                dvCombine.Dispose();
                dvLabour.Dispose();
                // The handlers are attached only after all totals are written, so none of the
                // writes above triggered them.
                Ds.Tables["Combine"].ColumnChanging += new DataColumnChangeEventHandler(CombineColumn_Changing);
                Ds.Tables["Combine"].ColumnChanged += new DataColumnChangeEventHandler(CombineColumn_Changed);

                NeedAnalyse = false;
            }
        }

        /// <summary>
        /// 合并工料机表
        /// </summary>
        /// <param name="viewCombine"></param>
        /// <param name="viewLabour"></param>
        /// <param name="row"></param>
        /// <param name="rate"></param>
        /// <param name="mark"></param>
        private void CombineIn(DataView viewCombine, DataView viewLabour, DataRow row, decimal rate, string mark, string dedh, bool isjx)
        {
            // Merges one source row into Combine. Its usage times rate, rounded to 3 places, is
            // added to the row with a matching key, or a new row is created; for example, clyl
            // 0.456 at rate 12 gives 5.472.
            decimal clyl = Math.Round((decimal)row["clyl"] * rate, 3, MidpointRounding.AwayFromZero);//材料用量

            // clbs becomes the quota code and the item number joined with a dot, or stays empty
            // when the source has no item number. Because labour lookups include it, labour
            // without a number merges by name, unit and prices only.
            string clbs = (string)row["clbh"];//材料编号
            if (clbs != "")
                clbs = string.Format("{0}.{1}", dedh, clbs);

            // clbz 4 is folded into material (3), so rows created on this path hold only
            // categories 1 to 3.
            byte clbz = (byte)row["clbz"] > 3 ? (byte)3 : (byte)row["clbz"];//材料类别

            string clmc = (string)row["clmc"];
            // Material used inside machines gets a suffixed name, which keeps it apart from the
            // same material bought directly, both in the key and on display.
            if (isjx && clbz == 3)
                clmc += "(机械中)";

            DataView dv;
            int loc;
            // The key values must follow the sort columns of the chosen view, in the same order,
            // for Find to locate a row.
            if (clbz == 1)//人工
            {
                dv = viewLabour;
                loc = dv.Find(new object[] { clbs, clmc, row["cldw"], row["cljg"], row["yssj"], row["iswz"] });
            }
            else//材料/机械
            {
                dv = viewCombine;
                loc = dv.Find(new object[] { clmc, row["cldw"], row["cljg"], row["yssj"], clbz, isjx, row["iszc"], row["iswz"] });
            }

            // Each blog entry is the mark plus the amount with 3 decimals. Labour flagged iswz
            // also carries rgf with 4 decimals, giving the four-part entries that CalcHjgrPrice
            // reads. Every entry is terminated by a semicolon.
            string blog = string.Format("{0}:{1:F3}", mark, clyl);
            if ((bool)row["iswz"] && clbz == 1)
                blog = string.Format("{0}:{1:F4}", blog, row["rgf"]);

            // An existing row accumulates the usage and appends the entry.
            if (loc > -1)
            {
                dv[loc]["clyl"] = (decimal)dv[loc]["clyl"] + clyl;
                dv[loc]["blog"] = string.Concat(dv[loc]["blog"], blog, ";");

                // If the merged row still has no item number, the first contributor that has one
                // supplies both clbs and clbh.
                if ((string)dv[loc]["clbs"] == "")
                {
                    dv[loc]["clbs"] = clbs;
                    dv[loc]["clbh"] = clbs;
                }
            }
            else
            {
                // New rows go in through the view, and EndEdit commits them to the table, so later
                // Find calls on the same view can match them.
                DataRowView drv = dv.AddNew();

                drv["clbs"] = clbs;//材料编号
                drv["clbh"] = clbs;//材料编号
                drv["clyl"] = clyl;//材料用量
                drv["clmc"] = clmc;
                drv["cldw"] = row["cldw"];
                drv["cljg"] = row["cljg"];
                // The market price starts as yssj when that is nonzero, otherwise as the quota
                // price; isdy marks rows where the two differ.
                drv["scjg"] = (decimal)row["yssj"] == 0 ? (decimal)row["cljg"] : (decimal)row["yssj"];
                drv["clbz"] = clbz;
                drv["iswz"] = row["iswz"];
                drv["isjx"] = isjx;
                drv["iszc"] = row["iszc"];
                drv["isdy"] = (decimal)drv["cljg"] != (decimal)drv["scjg"];
                drv["yssj"] = row["yssj"];
                drv["blog"] = blog + ";";

                drv.EndEdit();
            }

        }

        /// <summary>
        /// 计算差价
        /// </summary>
        private void CalcCaic()
        {
            // Recomputes the Info table's Cc as the rounded sum of caic over all rows except
            // machine rows, the same total that CombineColumn_Changed keeps.
            decimal caic = 0;
            using (DataView dv = new DataView(Ds.Tables["Combine"], "clbz <> 2", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    caic += (decimal)drv["caic"];
                }
            }
            Ds.Tables["Info"].Rows[0]["Cc"] = Math.Round(caic, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 写回费用修改动态
        /// </summary>
        /// <param name="combine">合并表行</param>
        private void WriteBackCombine(DataRow combine)
        {
            string[] marks;
            int id, dtid, absId;
            // Copies the row's yssj and iszc back to every source row named in its blog.
            string blog = (string)combine["blog"];
            // The empty piece after the final semicolon terminator is skipped.
            foreach (string mark in blog.Split(new char[] { ';' }))
            {
                if (mark.Length > 0)
                {
                    marks = mark.Split(new char[] { ':' });
                    // Only the first two fields are used; the amount and any rgf field are
                    // ignored.
                    id = Convert.ToInt32(marks[0]);
                    dtid = Convert.ToInt32(marks[1]);
                    absId = Math.Abs(dtid);

                    DataTable combineZBF = Ds.Tables["Detail"];
                    // The sign rule of the marks picks the table. A positive source id means
                    // Detail, a negative one with a positive quota id means Resolve, and a
                    // negative quota id means Again.
                    if (dtid < 0)
                    {
                        if (id > 0)
                            combineZBF = Ds.Tables["Resolve"];
                        else
                            combineZBF = Ds.Tables["Again"];
                    }

                    // Rows are found by primary key on the absolute id, and entries whose row is
                    // not found are skipped.
                    DataRow zbq = combineZBF.Rows.Find(absId);
                    if (zbq != null)
                    {
                        zbq["yssj"] = combine["yssj"];
                        zbq["iszc"] = combine["iszc"];
                    }
                }
            }
        }

        /// <summary>
        /// 重写定额工料机的优先价格
        /// </summary>
        public void RewriteLabourPrice()
        {
            // Builds a temporary labour table, shows it in the LabourPrice dialog, and applies the
            // scjg values it holds afterwards as the chosen prices.
            using (DataTable labour = new DataTable("Rg"))
            {
                labour.Columns.Add("clbs", typeof(string));
                labour.Columns.Add("clmc", typeof(string));
                labour.Columns.Add("cldw", typeof(string));
                labour.Columns.Add("clyl", typeof(decimal));
                labour.Columns.Add("cljg", typeof(decimal));
                labour.Columns.Add("scjg", typeof(decimal));
                labour.Columns.Add("blog", typeof(string));

                // The sort columns are the Find key used below: code, name and quota price.
                DataView dvLabour = new DataView(labour, "", "clbs,clmc,cljg", DataViewRowState.CurrentRows);

                //索引用工料机单价汇总
                using (DataView dv = new DataView(Ds.Tables["Combine"], "(clbz=1) and (iswz=false) and (clyl<>0)", "", DataViewRowState.CurrentRows))
                {
                    // Only labour rows without iswz and with nonzero usage are split back into
                    // their sources.
                    foreach (DataRowView drv in dv)
                    {
                        // Each new entry takes the market price of the Combine row that first
                        // contributes to it.
                        decimal scjg = (decimal)drv["scjg"];

                        foreach (string mark in ((string)drv["blog"]).Split(new char[] { ';' }))
                        {
                            if (mark.Length > 0)
                            {
                                // Each entry holds quota id, source id and amount. The quota row
                                // is looked up by the absolute quota id, because Again marks carry
                                // that id negated.
                                string[] allMarks = mark.Split(new char[] { ':' });

                                int zmid = Convert.ToInt32(allMarks[0]);
                                int dtid = Convert.ToInt32(allMarks[1]);
                                decimal dtyl = Convert.ToDecimal(allMarks[2]);

                                DataRow zmRow = Ds.Tables["Quota"].Rows.Find(Math.Abs(zmid));

                                DataRow zbf;
                                if (zmid > 0)
                                {
                                    if (dtid > 0)
                                        zbf = Ds.Tables["Detail"].Rows.Find(dtid);
                                    else
                                        zbf = Ds.Tables["Resolve"].Rows.Find(Math.Abs(dtid));
                                }
                                else
                                    zbf = Ds.Tables["Again"].Rows.Find(Math.Abs(dtid));

                                // Only labour sources with an item number are listed, and their
                                // code is rebuilt the same way CombineIn builds clbs.
                                if ((byte)zbf["clbz"] == 1 && (string)zbf["clbh"] != "")//人工
                                {
                                    string clbs = string.Format("{0}.{1}", zmRow["dedh"], zbf["clbh"]);//条目编号

                                    // Entries with the same code, name and quota price sum their
                                    // amounts; their blog pieces are joined with semicolons and
                                    // carry no trailing one.
                                    int loc = dvLabour.Find(new object[] { clbs, zbf["clmc"], zbf["cljg"] });
                                    if (loc > -1)
                                    {
                                        dvLabour[loc]["clyl"] = (decimal)dvLabour[loc]["clyl"] + dtyl;
                                        dvLabour[loc]["blog"] = (string)dvLabour[loc]["blog"] + ";" + mark;
                                    }
                                    else
                                    {
                                        DataRowView drvNew = dvLabour.AddNew();
                                        drvNew["clbs"] = clbs;
                                        drvNew["clmc"] = zbf["clmc"];
                                        drvNew["cldw"] = zbf["cldw"];
                                        drvNew["clyl"] = dtyl;
                                        drvNew["cljg"] = zbf["cljg"];
                                        drvNew["scjg"] = scjg;
                                        drvNew["blog"] = mark;
                                        drvNew.EndEdit();
                                    }
                                }
                            }
                        }
                    }
                }

                using (LabourPrice lp = new LabourPrice(labour))
                {
                    // Nothing is applied unless the dialog returns OK.
                    if (lp.ShowDialog() == DialogResult.OK)
                    {
                        // PriceToDetail chooses between rewriting the quota prices of the source
                        // rows and only storing the chosen price as yssj.
                        if (lp.PriceToDetail)//补充到定额条目
                        {
                            // Collects each Detail row whose breakdown changed, once each, so its
                            // totals are rebuilt after all prices are written.
                            List<DataRow> inValueDetailResolves = new List<DataRow>();

                            foreach (DataRow dr in labour.Rows)//修改人工单价
                            {
                                // Only entries whose chosen price differs from the quota price are
                                // applied.
                                if ((decimal)dr["scjg"] != (decimal)dr["cljg"])
                                {
                                    decimal cljg = (decimal)dr["scjg"];//材料价格
                                    foreach (string mark in ((string)dr["blog"]).Split(new char[] { ';' }))
                                    {
                                        // AnalyseCombineBlog uses only the first two fields, so
                                        // the amount left in the entry does not matter.
                                        DataRow zbf = AnalyseCombineBlog(mark);
                                        if (zbf != null)
                                        {
                                            zbf["cljg"] = cljg;
                                            switch (zbf.Table.TableName)
                                            {
                                                case "Detail":
                                                    {
                                                        // A Detail blog with exactly ten semicolon fields is
                                                        // rebuilt with its fourth field replaced by the new
                                                        // price; any other blog is left as it is.
                                                        string[] marks = ((string)zbf["blog"]).Split(new char[] { ';' });
                                                        if (marks.Length == 10)
                                                            zbf["blog"] = GenerateDetailBlog(marks[0], marks[1], marks[2],//m1,m1,m3
                                                                cljg,
                                                                marks[4], marks[5],
                                                                marks[6], marks[7], marks[8], marks[9]);
                                                        break;
                                                    }
                                                case "Resolve":
                                                    {
                                                        // A Resolve blog with six fields gets its fourth
                                                        // field replaced in the same way, and the parent
                                                        // Detail row is queued for recomputation.
                                                        string[] marks = ((string)zbf["blog"]).Split(new char[] { ';' });
                                                        if (marks.Length == 6)
                                                            zbf["blog"] = GenerateResolveBlog(marks[0], marks[1], marks[2],//m1,m2,m3
                                                                cljg,
                                                                marks[4], marks[5]);

                                                        DataRow zmRow = zbf.GetParentRow("DetailResolve");
                                                        if (!inValueDetailResolves.Contains(zmRow))
                                                            inValueDetailResolves.Add(zmRow);
                                                        break;
                                                    }
                                                case "Again":
                                                    {
                                                        // This must run before ysjg is overwritten. It uses
                                                        // the new cljg against the old ysjg, and that
                                                        // difference is added to the parent's current
                                                        // price.
                                                        decimal caic = ((decimal)zbf["cljg"] - (decimal)zbf["ysjg"])
                                                            * (decimal)zbf["clyl"];

                                                        // ysjg then moves to the new price, so a later
                                                        // change measures its difference from this point.
                                                        zbf["ysjg"] = cljg;

                                                        DataRow rsRow = zbf.GetParentRow("ResolveAgain");

                                                        // The parent price is its current value plus the
                                                        // rounded difference, so earlier revisions and
                                                        // sibling changes are kept.
                                                        DetailOriginalValue origin = GetDetailOriginalValue(rsRow);
                                                        // Example: an again row moving from 8 to 10 with
                                                        // clyl 0.25 adds 0.50 to the parent resolve price.
                                                        rsRow["cljg"] = (decimal)rsRow["cljg"] + Math.Round(caic, 2, MidpointRounding.AwayFromZero);

                                                        // The parent resolve blog is rebuilt with its
                                                        // updated price, and the grandparent Detail row is
                                                        // queued.
                                                        string[] marks = ((string)rsRow["blog"]).Split(new char[] { ';' });
                                                        if (marks.Length == 6)
                                                            rsRow["blog"] = GenerateResolveBlog(marks[0], marks[1], marks[2],//m1,m2,m3
                                                                (decimal)rsRow["cljg"],
                                                                marks[4], marks[5]);

                                                        DataRow zmRow = rsRow.GetParentRow("DetailResolve");
                                                        if (!inValueDetailResolves.Contains(zmRow))
                                                            inValueDetailResolves.Add(zmRow);
                                                        break;
                                                    }
                                            }

                                        }
                                    }
                                }
                            }

                            // Each queued Detail row is recomputed once from its resolve rows;
                            // only clbz 4 and machine rows are handled.
                            foreach (DataRow dr in inValueDetailResolves)//重写抽筋价
                            {
                                // For clbz 4, labour children sum to rgf as price times clyl and
                                // machine children to jxf. Both also accumulate price times the
                                // fifth blog field for the Detail blog. clf keeps its stored
                                // value.
                                if ((byte)dr["clbz"] == 4)
                                {
                                    decimal cljg = 0;//材料费
                                    decimal rgf = 0;//材料费
                                    decimal rgfFen = 0;//材料费
                                    decimal jxfFen = 0;//机械费

                                    foreach (DataRow rsRow in dr.GetChildRows("DetailResolve"))
                                    {
                                        switch ((byte)rsRow["clbz"])
                                        {
                                            case 1://材料中含人工
                                                {
                                                    cljg += (decimal)rsRow["cljg"] * (decimal)rsRow["clyl"];

                                                    string[] marks = ((string)rsRow["blog"]).Split(new char[] { ';' });
                                                    if (marks.Length == 6)
                                                        rgfFen += (decimal)rsRow["cljg"] * Convert.ToDecimal(marks[4]);

                                                    break;
                                                }
                                            case 2://材料中含机械
                                                {
                                                    jxfFen += (decimal)rsRow["cljg"] * (decimal)rsRow["clyl"];

                                                    string[] marks = ((string)rsRow["blog"]).Split(new char[] { ';' });
                                                    rgf += (decimal)rsRow["cljg"] * Convert.ToDecimal(marks[4]);

                                                    break;
                                                }
                                        }
                                    }

                                    // Example: labour children 2 × 30.125 and 1 × 15 give rgf
                                    // 75.25; with clf 100 and jxf 20 the price becomes 195.25.
                                    dr["rgf"] = Math.Round(cljg, 2, MidpointRounding.AwayFromZero);
                                    dr["jxf"] = Math.Round(jxfFen, 2, MidpointRounding.AwayFromZero);
                                    dr["cljg"] = (decimal)dr["rgf"]
                                        + (decimal)dr["clf"]
                                        + (decimal)dr["jxf"];

                                    rgfFen = Math.Round(rgfFen, 2, MidpointRounding.AwayFromZero);
                                    rgf = Math.Round(rgf, 2, MidpointRounding.AwayFromZero);

                                    // The ten-field Detail blog gets the two recomputed sums in
                                    // its eighth and tenth fields. Its fourth field becomes their
                                    // total plus the unchanged ninth field.
                                    string[] blogMarks = ((string)dr["blog"]).Split(new char[] { ';' });
                                    if (blogMarks.Length == 10)
                                    {
                                        decimal r = rgfFen + Convert.ToDecimal(blogMarks[8]) + rgf;

                                        dr["blog"] = GenerateDetailBlog(blogMarks[0], blogMarks[1], blogMarks[2], r, blogMarks[4], blogMarks[5],
                                            blogMarks[6], rgfFen, blogMarks[8], rgf);
                                    }

                                }
                                else if ((byte)dr["clbz"] == 2)
                                {
                                    // For machine Detail rows only labour children count: their
                                    // price times clyl becomes rgf, while clf and jxf keep their
                                    // stored values.
                                    decimal cljg = 0;//材料费
                                    decimal rgf = 0;//人工费

                                    foreach (DataRow rsRow in dr.GetChildRows("DetailResolve"))
                                    {
                                        if ((byte)rsRow["clbz"] == 1)
                                        {
                                            cljg += (decimal)rsRow["cljg"] * (decimal)rsRow["clyl"];

                                            string[] marks = ((string)rsRow["blog"]).Split(new char[] { ';' });
                                            if (marks.Length == 6)
                                                rgf += (decimal)rsRow["cljg"] * Convert.ToDecimal(marks[4]);
                                        }
                                    }

                                    dr["rgf"] = Math.Round(cljg, 2, MidpointRounding.AwayFromZero);
                                    dr["cljg"] = (decimal)dr["rgf"]
                                        + (decimal)dr["clf"]
                                        + (decimal)dr["jxf"];

                                    rgf = Math.Round(rgf, 2, MidpointRounding.AwayFromZero);

                                    // Here only the eighth field is recomputed. The fourth becomes
                                    // it plus the stored ninth and tenth fields.
                                    string[] blogMarks = ((string)dr["blog"]).Split(new char[] { ';' });
                                    if (blogMarks.Length == 10)
                                    {
                                        decimal r = rgf + Convert.ToDecimal(blogMarks[8]) + Convert.ToDecimal(blogMarks[9]);
                                        dr["blog"] = GenerateDetailBlog(blogMarks[0], blogMarks[1], blogMarks[2], r, blogMarks[4],
                                            blogMarks[5], blogMarks[6], rgf, blogMarks[8], blogMarks[9]);
                                    }
                                }
                            }

                            // Every quota row is recalculated from the new prices, rows with tzxm
                            // false before rows with tzxm true. Gather, Analyse and SummaryCollect
                            // then run in that order, so Combine is rebuilt from the updated
                            // source rows.
                            using (DataView dv = new DataView(Ds.Tables["Quota"], "tzxm=false", "", DataViewRowState.CurrentRows))
                                foreach (DataRowView drv in dv) CalcQuota(drv.Row);

                            using (DataView dv = new DataView(Ds.Tables["Quota"], "tzxm=true", "", DataViewRowState.CurrentRows))
                                foreach (DataRowView drv in dv) CalcQuota(drv.Row);

                            Gather();//汇总

                            Analyse();

                            SummaryCollect();
                        }
                        else  //只自用
                        {
                            // Every labour entry's chosen price, changed or not, is written as
                            // yssj on each of its source rows; the quota prices stay as they were.
                            foreach (DataRow dr in labour.Rows)
                            {
                                foreach (string mark in ((string)dr["blog"]).Split(new char[] { ';' }))
                                {
                                    DataRow zbf = AnalyseCombineBlog(mark);
                                    if (zbf != null)
                                    {
                                        zbf["yssj"] = dr["scjg"];
                                    }
                                }
                            }

                            // Analyse then rebuilds Combine, and rows that CombineIn creates take
                            // a nonzero yssj as their market price.
                            Analyse();

                            SummaryCollect();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 哈希表中存储的记录工料机条目的哈希键解析成关联的datarow
        /// </summary>
        /// <param name="blog">记录工料机关联的哈希键</param>
        /// <returns></returns>
        private DataRow AnalyseCombineBlog(string blog)
        {
            // Returns null for an empty entry and when the decoded id has no row in its table.
            // Otherwise it returns the Detail, Resolve or Again row chosen by the signs of the two
            // ids.
            DataRow zbf = null;
            if (blog.Length > 0)
            {
                string[] marks = blog.Split(new char[] { ':' });
                int zmid = Convert.ToInt32(marks[0]);
                int dtid = Convert.ToInt32(marks[1]);

                if (zmid > 0)
                {
                    if (dtid > 0)
                        zbf = Ds.Tables["Detail"].Rows.Find(dtid);
                    else
                        zbf = Ds.Tables["Resolve"].Rows.Find(Math.Abs(dtid));
                }
                else
                    zbf = Ds.Tables["Again"].Rows.Find(Math.Abs(dtid));
            }
            return zbf;
        }

        /// <summary>
        /// 合并工料机表的改变前先对值的正确性检测
        /// </summary>
        private void CombineColumn_Changing(object sender, DataColumnChangeEventArgs e)
        {
            // Rounds incoming prices to 2 places and usage to 3, the same precision CombineIn
            // writes.
            if (e.Row != null)
            {
                switch (e.Column.ColumnName.ToLower())
                {
                    case "cljg":
                    case "scjg":
                        // The cast unboxes only a decimal, so any other proposed value, DBNull
                        // included, lands in the catch and is stored as 0.
                        try
                        {
                            e.ProposedValue = Math.Round((decimal)e.ProposedValue, 2, MidpointRounding.AwayFromZero);
                        }
                        catch
                        {
                            e.ProposedValue = 0;
                        }
                        break;

                    case "clyl":
                        try
                        {
                            e.ProposedValue = Math.Round((decimal)e.ProposedValue, 3, MidpointRounding.AwayFromZero);
                        }
                        catch
                        {
                            e.ProposedValue = 0;
                        }
                        break;

                    default:
                        // Other columns only have a null replaced by an empty string.
                        if (e.ProposedValue == null)
                            e.ProposedValue = "";
                        break;
                }
            }
        }

        /// <summary>
        /// 合并工料机表的改变后进行相关的计算
        /// </summary>
        private void CombineColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            // Keeps caic, isdy and the Info total in step after an edit to usage, price, market
            // price or iszc.
            if (e.Row != null)
            {
                // Both handlers are detached so that the writes below to caic, isdy and yssj do
                // not fire them again; they are reattached at the end on both paths.
                Ds.Tables["Combine"].ColumnChanging -= new DataColumnChangeEventHandler(CombineColumn_Changing);
                Ds.Tables["Combine"].ColumnChanged -= new DataColumnChangeEventHandler(CombineColumn_Changed);
                if (e.Column.ColumnName == "clyl" || e.Column.ColumnName == "cljg" || e.Column.ColumnName == "scjg")
                {
                    decimal clyl = (decimal)e.Row["clyl"];
                    decimal cljg = (decimal)e.Row["cljg"];
                    decimal scjg = (decimal)e.Row["scjg"];

                    // Same rule as Analyse: iswz labour with a market price is compared against
                    // the blog-weighted rgf instead of cljg.
                    if ((byte)e.Row["clbz"] == 1 && (bool)e.Row["iswz"] && scjg != 0)
                        cljg = CalcHjgrPrice(e.Row);

                    e.Row["caic"] = Math.Round((scjg - cljg) * clyl, 2, MidpointRounding.AwayFromZero);

                    // isdy here follows the stored difference, not the price comparison used when
                    // CombineIn creates a row.
                    if ((byte)e.Row["clbz"] > 0) e.Row["isdy"] = (decimal)e.Row["caic"] != 0;

                    // The total over non-machine rows is recomputed in full, as in CalcCaic.
                    decimal caic = 0;
                    using (DataView dv = new DataView(Ds.Tables["Combine"], "clbz<>2", "", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView drv in dv)
                        {
                            caic += (decimal)drv["caic"];
                        }
                    }
                    Ds.Tables["Info"].Rows[0]["Cc"] = Math.Round(caic, 2, MidpointRounding.AwayFromZero);

                    if (e.Column.ColumnName == "scjg" && Dwgc)
                    {
                        // When Dwgc is set, a market price equal to the quota price is stored as
                        // yssj 0, otherwise as the price itself, and it is then copied to every
                        // source row.
                        e.Row["yssj"] = (decimal)e.Row["scjg"] == (decimal)e.Row["cljg"] ? 0 : (object)e.Row["scjg"];

                        // The write-back to the source rows runs on the calling thread.
                        WriteBackCombine(e.Row);
                    }
                }
                else if (e.Column.ColumnName == "iszc" && Dwgc)
                {
                    WriteBackCombine(e.Row);
                }

                Ds.Tables["Combine"].ColumnChanged += new DataColumnChangeEventHandler(CombineColumn_Changed);
                Ds.Tables["Combine"].ColumnChanging += new DataColumnChangeEventHandler(CombineColumn_Changing);
            }
        }

        /// <summary>
        /// 求工料机中综合工日的单价，可用于单独调整一个工料机的市场单价，优先于明细表赋予的市场单价
        /// </summary>
        /// <param name="hjgr"></param>
        /// <returns></returns>
        public decimal CalcHjgrPrice(DataRow hjgr)
        {
            // Averages rgf over the blog's contributions, weighted by each amount. Only four-part
            // entries count, the third field being the amount and the fourth rgf. For example,
            // entries 2.000 at 30 and 3.000 at 40 with clyl 5 give (60 + 120) / 5 = 36, rounded to
            // 4 places.
            decimal price = 0;
            foreach (string mark in ((string)hjgr["blog"]).Split(new char[] { ';' }))
            {
                if (mark.Length > 0)
                {
                    string[] marks = mark.Split(new char[] { ':' });
                    if (marks.Length == 4)
                    {
                        decimal cljg = Convert.ToDecimal(marks[2]);
                        decimal clyl = Convert.ToDecimal(marks[3]);
                        price += clyl * cljg;
                    }
                }
            }

            return Math.Round(price / (decimal)hjgr["clyl"], 4, MidpointRounding.AwayFromZero);
        }

        public DataView GetCombineView(string type)
        {
            // By default the view shows every row with usage plus all clbz 0 rows. The type picks
            // labour, machine, material (clbz above 2, or 0), rows marked iszc, or material used
            // inside machines.
            string rowfile = "(clbz>0 and clyl<>0) or clbz=0";
            switch (type)
            {
                case "rg":
                    rowfile = "clbz=1 and clyl<>0";
                    break;
                case "jx":
                    rowfile = "clbz=2 and clyl<>0";
                    break;
                case "cl":
                    rowfile = "(clbz>2 and clyl<>0) or clbz=0 ";
                    break;
                case "zc":
                    rowfile = "iszc=true and clyl<>0";
                    break;
                case "rl":
                    rowfile = "clbz=3 and isjx=true and clyl<>0";
                    break;
            }

            // The view is sorted by the xhao numbers set in Analyse; it is newly created, so the
            // caller owns and disposes it.
            return new DataView(Ds.Tables["Combine"], rowfile, "xhao", DataViewRowState.CurrentRows);
        }
    }
}
