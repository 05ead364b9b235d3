/*
 * Sums taken from a throwaway copy of the document's DataSet, and edits to the tree of Collect
 * rows. The two calculations copy the tables into a new LeDoc and zero formula tokens and gcyl
 * values. They then delete List rows that have no ListQuota children and rerun WholeCalc,
 * subtracting totals to split the amount into parts. Collect rows form a tree: dady holds the
 * parent's fyid, with 0 for the root, and fyxh holds a row's position among its siblings. Add,
 * delete and move detach CollectColumn_Changed, renumber fyxh, then call OrderCollect and
 * CalcCollect before reattaching the handler. Add and delete also rewrite sequence-path references
 * inside jsgs formulas.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Reporting.WinForms;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TelneLix;

namespace BelteVia
{
    partial class LeDoc : IDisposable, INotifyPropertyChanged
    {
        // 计算总数和量
        private decimal CalcTj17_Sqhj()
        {
            // Works on a copy so the live document's rows and totals are left alone. AcceptChanges
            // first commits pending edits on the live dataset, so deleted rows drop out and the
            // copy starts with every row unchanged.
            LeDoc doc = new LeDoc();
            this.Ds.AcceptChanges();
            doc.Ds = this.Ds.Copy();
            DataRow labour = null;

            using (DataView dv = new DataView(
                doc.Ds.Tables["Collect"], "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    // Every occurrence of the token becomes 0, so the copy's totals are computed
                    // as if that term were zero.
                    drv["jsgs"] = ((string)drv["jsgs"]).Replace("Tj17_Sqhj", "0");
                    // Keeps the first RGTZ row of the copy. Its fees are read only after
                    // WholeCalc, so they reflect the recalculated copy.
                    if (labour == null && (string)drv["code"] == "RGTZ")
                    {
                        labour = drv.Row;
                    }
                }
            }

            // Zeroes gcyl on every Quota row except the JZZS and JZTS ones, so only those still
            // add to the totals.
            using (DataView dv = new DataView(
                doc.Ds.Tables["Quota"], "ctbm<>'JZZS' And ctbm<>'JZTS'", "",
                DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    drv["gcyl"] = 0;
                }
            }

            // 先删除无定额子目
            using (DataView dv = new DataView(
                doc.Ds.Tables["List"], "hj<>0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    // A List row with hj nonzero and no quota children is deleted unless its bh
                    // starts with 01 or AB. PadRight(2) keeps Substring from throwing on a
                    // one-character bh: "1" becomes "1 " and is deleted.
                    if (drv.CreateChildView("ListQuota").Count == 0)
                    {
                        string bh = ((string)drv["bh"]).PadRight(2).Substring(0, 2);
                        if (bh != "01" && bh != "AB")
                        {
                            drv.Delete();
                        }
                    }
                }
            }
            doc.WholeCalc();

            decimal tj = 0;
            if (labour != null)
            {
                tj = (decimal)labour["fees"];
            }
            // The first total is the four document totals plus the labour row's fees, with fees
            // taken as 0 when there is no RGTZ row.
            decimal result = doc.Qdf + doc.Csf + doc.Qtf + doc.Gf + tj;

            // For any other Dedh a second pass runs on the same copy. It zeroes every remaining
            // nonzero gcyl and drops childless rows whatever their prefix. Subtracting that total
            // leaves only the share of the kept rows: for example, 1200 before and 200 after gives
            // 1000.
            if (this.Dedh != "Tj17")
            {
                using (DataView dv = new DataView(
                    doc.Ds.Tables["Quota"], "gcyl<>0", "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                    {
                        drv["gcyl"] = 0;
                    }
                }
                // 先删除无定额子目
                using (DataView dv = new DataView(
                    doc.Ds.Tables["List"], "hj<>0", "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                    {
                        if (drv.CreateChildView("ListQuota").Count == 0)
                        {
                            drv.Delete();
                        }
                    }
                }
                doc.WholeCalc();

                if (labour != null)
                {
                    tj = (decimal)labour["fees"];
                }
                result -= (doc.Qdf + doc.Csf + doc.Qtf + doc.Gf + tj);
            }

            return result;
        }
        // 计算 土建(具甲室内外建筑),车间列表计算 土建设备
        private void Calc_Sqhj24(DataTable calculate)
        {
            // Same copy pattern as above. Here three tokens are zeroed before the full total is
            // taken.
            LeDoc doc = new LeDoc();
            this.Ds.AcceptChanges();
            doc.Ds = this.Ds.Copy();
            DataRow labour = null;

            using (DataView dv = new DataView(
                doc.Ds.Tables["Collect"], "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    string jsgs = (string)drv["jsgs"];
                    jsgs = jsgs.Replace("Sqhj_jzzs", "0");
                    jsgs = jsgs.Replace("Sqhj_jdaz", "0");
                    jsgs = jsgs.Replace("Sqhj_szyl", "0");
                    drv["jsgs"] = jsgs;
                    if (labour == null && (string)drv["code"] == "RGTZ")
                    {
                        labour = drv.Row;
                    }
                }
            }
            doc.WholeCalc();

            decimal tj = 0;
            if (labour != null)
            {
                tj = (decimal)labour["fees"];
            }
            decimal result = doc.Qdf + doc.Csf + doc.Qtf + doc.Gf + tj;

            string filter = "ctbm='JZZS' Or ctbm='JZTS'";
            // The three calls below share one copy, so each call's zeroing and deletions stack on
            // the previous ones. The order of the calls therefore matters.
            decimal result_jzzs = Calc_Sqhj24_condition(doc, labour, filter, new List<string> { "01", "AB" });

            filter = "ctbm='AZGC'";
            decimal result_jzzsaz = Calc_Sqhj24_condition(doc, labour, filter, new List<string> { "03", "CB" });

            filter = "ctbm='SZYL' Or ctbm='SZTS' Or ctbm='SZDL'";
            decimal result_szyl = Calc_Sqhj24_condition(doc, labour, filter, new List<string> { "04", "DB", "05", "EB" });

            // Each part is the drop between consecutive totals. With totals 1000, 700, 500 and
            // 450, the parts are 300, 200 and 50, and 450 remains.
            decimal jzzs = result - result_jzzs;
            decimal jzzsaz = result_jzzs - result_jzzsaz;
            decimal szyl = result_jzzsaz - result_szyl;
            // The remainder is added to exactly one part, chosen by Zybh, so the three parts
            // always add up to the full total. With Zybh 1 in the example, jzzs becomes 750.
            if (this.Zybh < 2)
            {
                jzzs += result_szyl;
            }
            else if (this.Zybh == 2)
            {
                jzzsaz += result_szyl;
            }
            else
            {
                szyl += result_szyl;
            }
            // Columns.Add throws if calculate already has these columns, and Rows[0] must already
            // exist.
            calculate.Columns.Add("Sqhj_jzzs", typeof(decimal));
            calculate.Columns.Add("Sqhj_jdaz", typeof(decimal));
            calculate.Columns.Add("Sqhj_szyl", typeof(decimal));
            calculate.Rows[0]["Sqhj_jzzs"] = jzzs;
            calculate.Rows[0]["Sqhj_jdaz"] = jzzsaz;
            calculate.Rows[0]["Sqhj_szyl"] = szyl;
        }
        // 计算 土建(具甲室内外建筑),车间列表计算 土建设备
        private decimal Calc_Sqhj24_condition(LeDoc instance, DataRow labour, string filter, List<string> prefix)
        {
            // Changes the given instance in place, so the effects carry into later calls on the
            // same instance. It zeroes gcyl on Quota rows matching the filter.
            using (DataView dv = new DataView(
                instance.Ds.Tables["Quota"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    drv["gcyl"] = 0;
                }
            }
            // 先删除无定额子目
            using (DataView dv = new DataView(
                instance.Ds.Tables["List"], "hj<>0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    if (drv.CreateChildView("ListQuota").Count == 0)
                    {
                        // Unlike CalcTj17_Sqhj, only childless List rows whose two-character bh
                        // prefix is in the list are deleted.
                        string bh = ((string)drv["bh"]).PadRight(2).Substring(0, 2);
                        if (prefix.Contains(bh))
                        {
                            drv.Delete();
                        }
                    }
                }
            }
            instance.WholeCalc();

            decimal tj = 0;
            if (labour != null)
            {
                tj = (decimal)labour["fees"];
            }
            // The total after recalculation, with the labour fees added the same way as in the
            // callers.
            return instance.Qdf + instance.Csf + instance.Qtf + instance.Gf + tj;
        }

        #region Collect Row Methods

        /// <summary>
        /// Inserts a new sibling directly after the row with this fyid and returns it. It returns
        /// null when fyid is not found. The change handler stays detached for the whole edit.
        /// </summary>
        public DataRow AddCollect(int fyid)
        {
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            // Rows.Find relies on Collect having fyid as its primary key. The early return must
            // reattach the handler itself.
            DataRow current = ds.Tables["Collect"].Rows.Find(fyid);
            if (current == null)
            {
                Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
                return null;
            }
            int fyxh = (int)current["fyxh"];
            int dady = (int)current["dady"];

            DataRow target = null;
            // Maps each Collect row, by fyid, from its dotted path before the edit (xh_1) to its
            // path after (xh_2). Both paths default to "0".
            using (DataTable comparison = new DataTable("Comparison"))
            {
                comparison.Columns.Add("fyid", typeof(int));
                comparison.Columns.Add("xh_1", typeof(string));
                comparison.Columns.Add("xh_2", typeof(string));
                comparison.Columns["xh_1"].DefaultValue = "0";
                comparison.Columns["xh_2"].DefaultValue = "0";
                comparison.PrimaryKey = new DataColumn[] { comparison.Columns["fyid"] };
                // Starting at root 0 with an empty prefix, a root row with fyxh 3 whose child has
                // fyxh 2 gets the paths "3" and "3.2".
                FillComparisonBeforeEdit(0, "", comparison);

                string filter = string.Format("dady = {0} And fyxh > {1}", dady, fyxh);
                using (DataView dv = new DataView(
                    ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                    {
                        // Later siblings move down one place to open the slot at fyxh + 1.
                        drv["fyxh"] = (int)drv["fyxh"] + 1;
                    }
                }
                target = ds.Tables["Collect"].NewRow();
                target["fyxh"] = fyxh + 1;
                target["dady"] = dady;
                ds.Tables["Collect"].Rows.Add(target);

                // The inserted row had no path before the edit, so FillComparisonAfterEdit adds it
                // with xh_1 "0". The lookup below picks out its new path, for example "4".
                FillComparisonAfterEdit(0, "", comparison);
                string newXsxh = "";
                using (DataView dv = new DataView(
                    comparison, "xh_1 = '0'", "", DataViewRowState.CurrentRows))
                {
                    newXsxh = (string)dv[0]["xh_2"];
                }
                TransformCollectXsxh(0, comparison, newXsxh);
            }

            OrderCollect(0, "", 0);
            CalcCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
            return target;
        }

        /// <summary>
        /// Depth-first walk in fyxh order. The prefix grows by "fyxh." at each level, so every
        /// row's xh_1 is its full dotted path.
        /// </summary>
        private void FillComparisonBeforeEdit(int dady, string prefix, System.Data.DataTable comparison)
        {
            string filter = string.Format("dady = {0}", dady);
            using (DataView dv = new DataView(
                ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    DataRow row = comparison.NewRow();
                    row["fyid"] = drv["fyid"];
                    row["xh_1"] = string.Format("{0}{1}", prefix, drv["fyxh"]);
                    comparison.Rows.Add(row);
                    FillComparisonBeforeEdit((int)drv["fyid"],
                        string.Format("{0}{1}.", prefix, drv["fyxh"]), comparison);
                }
            }
        }

        /// <summary>
        /// Fills xh_2 by fyid for rows still present, and adds rows that did not exist before with
        /// xh_1 "0". Deleted rows are never visited, so their xh_2 stays "0".
        /// </summary>
        private void FillComparisonAfterEdit(int dady, string prefix, System.Data.DataTable comparison)
        {
            string filter = string.Format("dady = {0}", dady);
            using (DataView dv = new DataView(
                ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    DataRow row = comparison.Rows.Find(drv["fyid"]);
                    if (row != null)
                    {
                        row["xh_2"] = string.Format("{0}{1}", prefix, drv["fyxh"]);
                    }
                    else
                    {
                        object[] vs = { drv["fyid"], 0,
                            string.Format("{0}{1}", prefix, drv["fyxh"]) };
                        comparison.Rows.Add(vs);
                    }
                    FillComparisonAfterEdit((int)drv["fyid"],
                        string.Format("{0}{1}.", prefix, drv["fyxh"]), comparison);
                }
            }
        }

        /// <summary>
        /// Rewrites every non-empty jsgs formula in the tree. Each numeric token equal to an old
        /// path is replaced with that row's new path.
        /// </summary>
        private void TransformCollectXsxh(int dady, DataTable comparison, string newXsxh)
        {
            string filter = string.Format("dady = {0}", dady);
            using (DataView dv = new DataView(
                ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    string jsgs = ((string)drv["jsgs"]).Trim();
                    if (jsgs.Length > 0)
                    {
                        // 顺序号新增序号解决成本调整处理
                        if (newXsxh.Length > 0 && jsgs.Contains("+" + newXsxh))
                        {
                            // When inserting at path 4, a term "+4" becomes "+0+4". The lookup
                            // then maps 0 to the new row (4) and the old 4 to 5, so "1+2+3+4"
                            // grows into "1+2+3+4+5". The lookahead keeps "+41" and "+4.1" from
                            // matching.
                            jsgs = Regex.Replace(jsgs, @"\+" + Regex.Escape(newXsxh) + @"(?![\d.])", "+0+" + newXsxh);
                        }

                        // Surrounding each operator with ";" and collapsing runs of ";;" lets
                        // Split yield operands and operators as separate tokens. For example,
                        // "1+2*(3)" splits into 1, +, 2, *, (, 3, ).
                        jsgs = jsgs.Replace("+", ";+;");
                        jsgs = jsgs.Replace("-", ";-;");
                        jsgs = jsgs.Replace("*", ";*;");
                        jsgs = jsgs.Replace("/", ";/;");
                        jsgs = jsgs.Replace("(", ";(;");
                        jsgs = jsgs.Replace(")", ";);");
                        while (jsgs.Contains(";;"))
                        {
                            jsgs = jsgs.Replace(";;", ";");
                        }
                        string strHandle = "";
                        foreach (string str in jsgs.Split(';'))
                        {
                            string strResult = str;
                            if (TelneLix.Common.IsNumeric(strResult))
                            {
                                // A token is rewritten only on an exact string match with some
                                // xh_1. Tokens with no match are kept as they are.
                                using (DataView dvComparison = new DataView(
                                    comparison, "", "xh_1", DataViewRowState.CurrentRows))
                                {
                                    int iFind = dvComparison.Find(strResult);
                                    if (iFind > -1)
                                    {
                                        strResult = dvComparison[iFind]["xh_2"] as string;
                                    }
                                }
                            }
                            strHandle += strResult;
                        }
                        // Removes the "+0" terms left by deleted rows, whose paths mapped to "0".
                        // For example, "1+0+3" becomes "1+3". The loop repeats until no "+0"
                        // remains.
                        while (strHandle.Contains("+0"))
                        {
                            strHandle = strHandle.Replace("+0", "");
                        }
                        drv["jsgs"] = strHandle;
                    }
                    // Children are visited even when this row's own formula is empty.
                    TransformCollectXsxh((int)drv["fyid"], comparison, newXsxh);
                }
            }
        }

        /// <summary>
        /// Appends a child after the existing children of dady, using count + 1, which assumes
        /// their fyxh already run 1..n. No existing path changes, so formulas are not rewritten.
        /// </summary>
        public DataRow AddSubCollect(int dady)
        {
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            int count = 0;
            string filter = string.Format("dady = {0}", dady);
            using (DataView dv = new DataView(
                ds.Tables["Collect"], filter, "", DataViewRowState.CurrentRows))
            {
                count = dv.Count;
            }
            DataRow target = ds.Tables["Collect"].NewRow();
            target["fyxh"] = count + 1;
            target["dady"] = dady;
            ds.Tables["Collect"].Rows.Add(target);

            OrderCollect(0, "", 0);
            CalcCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
            return target;
        }

        /// <summary>
        /// Deletes the row and all its descendants, closes the gap in fyxh, and rewrites formulas.
        /// Deleting "2" from siblings 1, 2, 3 turns "1+2+3" into "1+0+2" and then "1+2".
        /// </summary>
        public void DelCollect(DataRow collect)
        {
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            int fyxh = (int)collect["fyxh"];
            int dady = (int)collect["dady"];

            using (DataTable comparison = new DataTable("Comparison"))
            {
                comparison.Columns.Add("fyid", typeof(int));
                comparison.Columns.Add("xh_1", typeof(string));
                comparison.Columns.Add("xh_2", typeof(string));
                comparison.Columns["xh_1"].DefaultValue = "0";
                comparison.Columns["xh_2"].DefaultValue = "0";
                comparison.PrimaryKey = new DataColumn[] { comparison.Columns["fyid"] };
                // Paths must be captured before any deletion, while the removed rows are still
                // current.
                FillComparisonBeforeEdit(0, "", comparison);

                DelSubCollect(collect);
                collect.Delete();
                // The deleted row is no longer a current row, so ">=" only catches the siblings
                // after it.
                string filter = string.Format("dady = {0} And fyxh >= {1}", dady, fyxh);
                using (DataView dv = new DataView(
                    ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                    {
                        drv["fyxh"] = (int)drv["fyxh"] - 1;
                    }
                }

                FillComparisonAfterEdit(0, "", comparison);
                TransformCollectXsxh(0, comparison, "");
            }

            OrderCollect(0, "", 0);
            CalcCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
        }

        /// <summary>
        /// Recurses before deleting, so the deepest rows go first and each parent's fyid is still
        /// readable when its children are searched.
        /// </summary>
        private void DelSubCollect(DataRow collect)
        {
            string filter = string.Format("dady = {0}", collect["fyid"]);
            using (DataView dv = new DataView(
                ds.Tables["Collect"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    DelSubCollect(drv.Row);
                    drv.Delete();
                }
            }
        }

        /// <summary>
        /// Swaps fyxh with the previous sibling. The first row (fyxh 1), or a row with no sibling
        /// at fyxh - 1, is left unchanged. The handler is detached only inside the branch that
        /// edits.
        /// </summary>
        public void CollectRowMoveUp(DataRow collect)
        {
            int fyxh = (int)collect["fyxh"];
            int dady = (int)collect["dady"];
            if (fyxh > 1)
            {
                Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
                string filter = string.Format("dady = {0}", dady);
                using (DataView dv = new DataView(
                    ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
                {
                    // Find searches by value on the fyxh sort key, not by position in the view.
                    int index = dv.Find(fyxh - 1);
                    if (index > -1)
                    {
                        dv[index]["fyxh"] = fyxh;
                        collect["fyxh"] = fyxh - 1;
                        OrderCollect(0, "", 0);
                        CalcCollect();
                    }
                }
                Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
            }
        }

        /// <summary>
        /// Swaps fyxh with the next sibling. When no sibling has fyxh + 1, nothing changes, but the
        /// handler is still detached and then reattached.
        /// </summary>
        public void CollectRowMoveDn(DataRow collect)
        {
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            int fyxh = (int)collect["fyxh"];
            int dady = (int)collect["dady"];

            using (DataView dv = new DataView(
                ds.Tables["Collect"], string.Format("dady = {0}", dady),
                "fyxh", DataViewRowState.CurrentRows))
            {
                int index = dv.Find(fyxh + 1);
                if (index > -1)
                {
                    dv[index]["fyxh"] = fyxh;
                    collect["fyxh"] = fyxh + 1;
                    OrderCollect(0, "", 0);
                    CalcCollect();
                }
            }
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
        }

        /// <summary>
        /// Sorting bh in descending order puts the empty string last. The top row is therefore
        /// non-empty exactly when any List row has a non-empty bh.
        /// </summary>
        public bool IsExistList()
        {
            bool result = false;
            using (DataView dv = new DataView(
                this.Ds.Tables["List"], "", "bh Desc", DataViewRowState.CurrentRows))
            {
                if (dv.Count > 0)
                {
                    result = (string)dv[0]["bh"] != "";
                }
            }
            return result;
        }

        /// <summary>
        /// Counts current rows only, so rows that are deleted but not yet accepted are excluded.
        /// </summary>
        public int ListRowCount()
        {
            int result = 0;
            using (DataView dv = new DataView(
                this.Ds.Tables["List"], "", "", DataViewRowState.CurrentRows))
            {
                result = dv.Count;
            }
            return result;
        }
        #endregion

        #region List Dialog
        /// <summary>
        /// Shows the dialog modally and disposes of it when it closes.
        /// </summary>
        public void ShowBuildFomulaDialog(System.Data.DataRow row)
        {
            using (BuildFomula dialog = new BuildFomula(row, this))
                dialog.ShowDialog();
        }

        /// <summary>
        /// Builds lines from the ListFeature children in tzxh order. Rows whose name and
        /// description are both empty are skipped and do not use up a number. The colon appears
        /// only when both are present, for example "1.name:desc。", and lines are joined with CRLF.
        /// </summary>
        public string XmtzString(DataRowView list)
        {
            string result = "";
            int index = 0;
            DataView dvFeature = list.CreateChildView("ListFeature");
            dvFeature.Sort = "tzxh";
            foreach (DataRowView drv in dvFeature)
            {
                string tzmc = drv["tzmc"] as string;
                string tzms = drv["tzms"] as string;
                if (tzmc != "" || tzms != "")
                {
                    string connection = (tzmc != "" && tzms != "") ? ":" : "";
                    result += (result != "" ? "\r\n" : "") + string.Format("{0}.{1}{2}{3}。",
                        ++index, tzmc, connection, tzms);
                }
            }
            string beiz = ((string)list["beiz"]).Trim();
            // The trimmed beiz text goes on its own line, after a line break only when both parts
            // are non-empty.
            result += (result != "" && beiz != "" ? "\r\n" : "") + beiz;
            return result;
        }
        public void ShowDorletorFomulaDialog(DataRowView currentRow)
        {
            DataRow list = GetSlqDataRow(currentRow);
            // Rows from the Separate table are left unedited.
            if (list.Table.TableName != "Separate")
            {
                using (DorletorFormula dialog = new DorletorFormula((string)list["ylgs"]))
                {
                    DialogResult result = dialog.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // On OK, the formula text is stored and gcyl gets the dialog's value
                        // divided by the sl of the unit parsed from dw. For example, 250 with sl
                        // 100 gives 2.5.
                        list["ylgs"] = dialog.txtDorletorFomula.Text;
                        Unit tjdw = new Unit((string)list["dw"]);
                        currentRow["gcyl"] = dialog.Value / tjdw.sl;
                    }
                }
            }
        }

        /// <summary>
        /// qddw is a ";"-separated list of units. The first entry whose dw equals dedw's gives the
        /// ratio of the two sl values. The result is 0 when either string is empty or nothing
        /// matches.
        /// </summary>
        private decimal CalculateQdDeDwRatio(string qddw, string dedw)
        {
            decimal result = 0;
            if (qddw.Length > 0 && dedw.Length > 0)
            {
                Unit duDw = new Unit(dedw);
                foreach (string str in qddw.Split(';'))
                {
                    Unit unsureDw = new Unit(str);
                    if (unsureDw.dw == duDw.dw)
                    {
                        result = unsureDw.sl / duDw.sl;
                        break;
                    }
                }
            }
            return result;
        }

        private void FeatureColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            // A null written to a string column is replaced with "". The write raises this event
            // again, but the second time the value is "", so the recursion stops.
            if (e.Row != null && e.Column.DataType == typeof(string))
            {
                if (e.ProposedValue == null)
                {
                    e.Row[e.Column] = "";
                }
            }
        }

        /// <summary>
        /// True only when some List row has a non-empty bh and the Quota table holds no rows at
        /// all. Rows.Count also counts deleted rows that have not been accepted yet.
        /// </summary>
        public bool IsNotSetQuotaItem()
        {
            bool result = false;
            using (DataView dv = new DataView(
                Ds.Tables["List"], "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    if ((string)drv["bh"] != "")
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result && Ds.Tables["Quota"].Rows.Count == 0;
        }
        #endregion
    }
}
