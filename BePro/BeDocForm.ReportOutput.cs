/*
 * Fills the typed report dataset ReportDs from the document's tables and drives single, batch and
 * Excel output of the reports chosen in the form's report tree. FillReportTable takes one report
 * table name, clears that table and rebuilds it from filtered, sorted DataViews over foBeDoc.Ds.
 * Many tables interleave group header rows with their detail rows and carry a trailing flag column
 * telling the layout which kind each row is. QuotaedPrice builds Dwbj only while it is empty, so
 * later calls reuse the rows already there. Print, export and Excel handlers first call the parent
 * MainForm's DogLegal and stop or cancel when it returns false; batch printing refills each
 * checked node's table, binds it to its RDLC file and runs it without a preview.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using TelneLix;
using Microsoft.Reporting.WinForms;
using NPOI.SS.UserModel;

#endregion

namespace BePro
{
    internal partial class BeDocForm : Form, IMessageFilter
    {
        #region 自定义函数

        internal void FillReportTable(string tableName, string costType)
        {
            // Unknown names return silently, so only tables defined in ReportDs can be filled;
            // each case below clears its own table first, so repeated calls replace rows rather
            // than append.
            if (!ReportDs.Tables.Contains(tableName)) return;
            switch (tableName)
            {
                case "Fyhz":
                    ReportDs.Fyhz.Clear();
                    // An empty costType lists only the ungrouped Collect rows (type ''). Any other
                    // value emits, for each matching Data row, a header row followed by that
                    // type's Collect rows. The last column marks the row kind: 0 for ungrouped
                    // rows, 1 for headers and 2 for rows under a header.
                    if (costType == "")
                    {
                        using (var dataView = new DataView(foBeDoc.Ds.Tables["Collect"], "type='' And isdy=true", "index",
                            DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView dataRowView in dataView)
                            {
                                var xsxh = ((string) dataRowView["xsxh"]).Trim();
                                var jsgs = ((string) dataRowView["jsgs"]).Trim().ToUpper();
                                var code = ((string) dataRowView["code"]).Trim().ToUpper();
                                // A rate of exactly 100 is written as 0 and any other rate is
                                // kept, e.g. 100 becomes 0 and 95 stays 95; the column must hold a
                                // boxed decimal or the unboxing cast throws.
                                var rate = (decimal) dataRowView["rate"] == 100 ? 0 : (decimal) dataRowView["rate"];
                                ReportDs.Fyhz.Rows.Add(xsxh, dataRowView["fymc"], jsgs, rate, dataRowView["fees"], code,
                                    dataRowView["beiz"], 0);
                            }
                        }
                    }
                    else
                    {
                        var filterString = string.Format("type='{0}'", costType);
                        using (var dataView = new DataView(foBeDoc.Ds.Tables["Data"], filterString, "",
                            DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView dataRowView in dataView)
                            {
                                ReportDs.Fyhz.Rows.Add("", dataRowView["name"], "", 0, 0, "", "", 1);
                                // The Collect filter uses the Data row's own type, which the outer
                                // filter has already limited to costType.
                                string collectFilter = string.Format("type='{0}' And isdy=true", dataRowView["type"]);
                                using (var collectView = new DataView(foBeDoc.Ds.Tables["Collect"], collectFilter,
                                    "index",
                                    DataViewRowState.CurrentRows))
                                {
                                    foreach (DataRowView collectRow in collectView)
                                    {
                                        var xsxh = ((string) collectRow["xsxh"]).Trim();
                                        var jsgs = ((string) collectRow["jsgs"]).Trim().ToUpper();
                                        var code = ((string) collectRow["code"]).Trim().ToUpper();
                                        var rate = (decimal) collectRow["rate"] == 100
                                            ? 0
                                            : (decimal) collectRow["rate"];
                                        ReportDs.Fyhz.Rows.Add(xsxh, collectRow["fymc"], jsgs, rate,
                                            collectRow["fees"],
                                            code, collectRow["beiz"], 2);
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Qfcx first lists the ungrouped Collect rows in group 0, then one group per Data
                // row with a non-zero zzj. The byte in the second-to-last column marks rows:
                // ungrouped rows get 1 for code ZZJ and 0 otherwise; headers get 0; grouped rows
                // get 2 for ZZJ and 1 otherwise.
                case "Qfcx":
                    ReportDs.Qfcx.Clear();
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Collect"], "type='' And isdy=true", "index",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                        {
                            var xsxh = ((string) dataRowView["xsxh"]).Trim();
                            var jsgs = ((string) dataRowView["jsgs"]).Trim().ToUpper();
                            var code = ((string) dataRowView["code"]).Trim().ToUpper();
                            var rate = (decimal) dataRowView["rate"] == 100 ? 0 : (decimal) dataRowView["rate"];
                            var clrow = code == "ZZJ" ? (byte) 1 : (byte) 0;
                            ReportDs.Qfcx.Rows.Add(xsxh, dataRowView["fymc"], jsgs, rate, dataRowView["fees"], code,
                                clrow, 0);
                        }
                    }
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Data"], "zzj<>0", "",
                        DataViewRowState.CurrentRows))
                    {
                        // Groups are numbered from 1 in Data row order, e.g. three qualifying rows
                        // give groups 1, 2 and 3. Being a byte, the counter wraps to 0 after 255
                        // in an unchecked context.
                        byte groupIndex = 1;
                        foreach (DataRowView dataRowView in dataView)
                        {
                            ReportDs.Qfcx.Rows.Add("", dataRowView["name"], "", 0, 0, "", 0, groupIndex);
                            var filterString = string.Format("type='{0}' And isdy=true", dataRowView["type"]);
                            using (var collectView = new DataView(foBeDoc.Ds.Tables["Collect"], filterString, "index",
                                DataViewRowState.CurrentRows))
                            {
                                foreach (DataRowView collectRow in collectView)
                                {
                                    var xsxh = ((string) collectRow["xsxh"]).Trim();
                                    var jsgs = ((string) collectRow["jsgs"]).Trim().ToUpper();
                                    var code = ((string) collectRow["code"]).Trim().ToUpper();
                                    var rate = (decimal) collectRow["rate"] == 100
                                        ? 0
                                        : (decimal) collectRow["rate"];
                                    var clrow = code == "ZZJ" ? (byte) 2 : (byte) 1;
                                    ReportDs.Qfcx.Rows.Add(xsxh, collectRow["fymc"], jsgs, rate, collectRow["fees"],
                                        code, clrow, groupIndex);
                                }
                            }
                            groupIndex++;
                        }
                    }
                    break;
                // Fbfx writes one row per Separate section, sorted by fbxh, then that section's
                // SeparateQuota child rows sorted by zmxh. A single running index numbers both
                // kinds, and the last column is 0 for sections and 1 for quota rows.
                case "Fbfx":
                    ReportDs.Fbfx.Clear();
                    // Maps a two-letter code prefix to a label that is put in front of a quota
                    // name.
                    var sbmap = new Dictionary<string, string> {{"Tj", "(土建)"}, {"Zs", "(装饰)"}, {"Az", "(安装)"}, {"Sz", "(市政)"}, {"Yl", "(园林)"}};
                    // Substring(0, 2) throws when the document's Dedh is shorter than two
                    // characters.
                    var sbzmdedh = foBeDoc.Dedh.Substring(0, 2);
                    // index is declared in this case but shares the switch scope, so the other
                    // cases reuse it and reset it to 0 themselves.
                    var index = 0;
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Separate"], "", "fbxh",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                        {
                            var bh = "分部" + (string) dataRowView["bh"];
                            ReportDs.Fbfx.Rows.Add(++index, bh, dataRowView["mc"], "", 0, 0, 0, 0, 0, dataRowView["hj"],
                                dataRowView["hrgf"], dataRowView["hclf"], dataRowView["hjxf"], 0);
                            var quotaView = dataRowView.CreateChildView("SeparateQuota");
                            quotaView.Sort = "zmxh";
                            foreach (DataRowView quotaRow in quotaView)
                            {
                                var name = (string) quotaRow["mc"];
                                var dedh = (string) quotaRow["dedh"];
                                // Only four-character codes get a label, and only when their
                                // prefix differs from the document's own prefix and appears in
                                // sbmap. For example, with Dedh starting "Tj" and a quota dedh of
                                // "Az01", the name becomes "(安装)" plus the name; "Tj01" or "Xx01"
                                // are left unchanged.
                                if (dedh.Length == 4)
                                {
                                    var gldedh = dedh.Substring(0, 2);
                                    if (gldedh != sbzmdedh)
                                        if (sbmap.ContainsKey(gldedh))
                                            name = sbmap[gldedh] + name;
                                }
                                ReportDs.Fbfx.Rows.Add(++index, quotaRow["bh"], name, quotaRow["dw"],
                                    quotaRow["gcyl"],
                                    quotaRow["dj"], quotaRow["drgf"], quotaRow["dclf"], quotaRow["djxf"],
                                    quotaRow["hj"], quotaRow["hrgf"], quotaRow["hclf"], quotaRow["hjxf"],
                                    1);
                            }
                        }
                    }
                    break;
                case "Cljc":
                    ReportDs.Cljc.Clear();
                    index = 0;
                    // Only rows with non-zero clyl and isdy true are listed, ordered by xhao and
                    // numbered from 1.
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Combine"], "clyl<>0 and isdy=true", "xhao",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                        {
                            // The base price is cljg, except that rows with clbz 1 and iswz true
                            // take it from foBeDoc.CalcHjgrPrice. The difference column is scjg
                            // minus that price, e.g. scjg 12.50 and a base of 10.00 give 2.50.
                            // clbz must unbox as a byte.
                            var jcjg = (decimal) dataRowView["cljg"];
                            if ((byte) dataRowView["clbz"] == 1 && (bool) dataRowView["iswz"])
                                jcjg = foBeDoc.CalcHjgrPrice(dataRowView.Row);
                            ReportDs.Cljc.Rows.Add(++index, dataRowView["clmc"], dataRowView["cldw"], dataRowView["clyl"],
                                jcjg,
                                dataRowView["scjg"], (decimal) dataRowView["scjg"] - jcjg, dataRowView["caic"]);
                        }
                    }
                    break;
                case "Qtcl":
                    ReportDs.Qtcl.Clear();
                    index = 0;
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Other"], "", "xhao",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                            ReportDs.Qtcl.Rows.Add(++index, dataRowView["clmc"], dataRowView["cldw"], dataRowView["clyl"],
                                dataRowView["cljg"], dataRowView["hjje"]);
                    }
                    break;
                case "Sbmx":
                    ReportDs.Sbmx.Clear();
                    index = 0;
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Equip"], "", "xhao",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                            ReportDs.Sbmx.Rows.Add(++index, dataRowView["clmc"], dataRowView["cldw"], dataRowView["cljg"],
                                dataRowView["clyl"], dataRowView["hjje"]);
                    }
                    break;
                case "Zycl":
                    ReportDs.Zycl.Clear();
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Combine"], "iszc=true And clyl<>0", "xhao",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                        {
                            // The amount is quantity times market price, rounded to two places
                            // with halves away from zero, e.g. 2.5 × 4.13 = 10.325 gives 10.33.
                            var cljg = decimal.Round((decimal) dataRowView["clyl"]*(decimal) dataRowView["scjg"], 2,
                                MidpointRounding.AwayFromZero);
                            ReportDs.Zycl.Rows.Add(dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"],
                                dataRowView["clyl"], dataRowView["scjg"], cljg);
                        }
                    }
                    break;
                case "Jgcl":
                    ReportDs.Jgcl.Clear();
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Combine"], "isjg=true And clyl<>0", "xhao",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                        {
                            // Same rounding as Zycl, applied to rows flagged isjg instead of iszc.
                            var cljg = decimal.Round((decimal) dataRowView["clyl"]*(decimal) dataRowView["scjg"], 2,
                                MidpointRounding.AwayFromZero);
                            ReportDs.Jgcl.Rows.Add(dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"],
                                dataRowView["clyl"], dataRowView["scjg"], cljg);
                        }
                    }
                    break;
                case "Cl_1":
                    ReportDs.Cl_1.Clear();
                    // Rows with clbz 0 are listed even when clyl is zero. Rows with clbz above 2
                    // need a non-zero clyl, and rows with clbz 1 or 2 are never listed here.
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Combine"],
                        "(clbz=0) Or (clbz>2 And clyl<>0)",
                        "xhao", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                            ReportDs.Cl_1.Rows.Add(dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"],
                                dataRowView["clyl"], dataRowView["scjg"]);
                    }
                    break;
                case "Cl_2":
                    ReportDs.Cl_2.Clear();
                    // Cl_2 puts two consecutive materials side by side in one row: the first is
                    // held in arrLeft, and the next is combined with it through Common.ArrayMerge
                    // and added. For example, five materials give two paired rows and a final row
                    // holding only the fifth.
                    var hasLeft = false;
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Combine"],
                        "(clbz=0) Or (clbz>2 And clyl<>0)",
                        "xhao", DataViewRowState.CurrentRows))
                    {
                        var arrLeft = new object[0];
                        foreach (DataRowView dataRowView in dataView)
                        {
                            if (!hasLeft)
                                arrLeft = new object[]
                                { dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"], dataRowView["clyl"], dataRowView["scjg"] }
                                ;
                            if (hasLeft)
                            {
                                var arrRate = new object[]
                                { dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"], dataRowView["clyl"], dataRowView["scjg"] }
                                ;
                                var arrTemp = Common.ArrayMerge(arrLeft, arrRate);
                                ReportDs.Cl_2.Rows.Add(arrTemp);
                                arrLeft = new object[0];
                            }
                            // hasLeft flips on every row, so odd rows (1st, 3rd, ...) are held and
                            // even rows complete a pair.
                            hasLeft = !hasLeft;
                        }
                        // An odd count leaves one material unpaired; it is added with only its
                        // five values.
                        if (arrLeft.Length > 0)
                            ReportDs.Cl_2.Rows.Add(arrLeft);
                    }
                    break;
                case "Jx_1":
                    ReportDs.Jx_1.Clear();
                    // Jx_1 lists rows with clbz 2 and non-zero quantity, showing cljg instead of
                    // the scjg used by the material lists.
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Combine"], "clbz=2 and clyl<>0", "xhao",
                        DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView dataRowView in dataView)
                            ReportDs.Jx_1.Rows.Add(dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"],
                                dataRowView["clyl"], dataRowView["cljg"]);
                    }
                    break;
                case "Jx_2":
                    ReportDs.Jx_2.Clear();
                    // hasLeft was declared in the Cl_2 section and shares the switch scope, so it
                    // must be reset here before the pairing starts again.
                    hasLeft = false;
                    // Pairs rows exactly as Cl_2 does, using the Jx_1 filter and cljg as the price
                    // column.
                    using (var dataView = new DataView(foBeDoc.Ds.Tables["Combine"], "clbz=2 and clyl<>0", "xhao",
                        DataViewRowState.CurrentRows))
                    {
                        var arrLeft = new object[0];
                        foreach (DataRowView dataRowView in dataView)
                        {
                            if (!hasLeft)
                                arrLeft =
                                    new object[]
                                    { dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"], dataRowView["clyl"], dataRowView["cljg"] }
                                    ;
                            if (hasLeft)
                            {
                                var arrRate = new object[]
                                { dataRowView["clbh"], dataRowView["clmc"], dataRowView["cldw"], dataRowView["clyl"], dataRowView["cljg"] }
                                ;
                                var arrTemp = Common.ArrayMerge(arrLeft, arrRate);
                                ReportDs.Jx_2.Rows.Add(arrTemp);
                                arrLeft = new object[0];
                            }
                            hasLeft = !hasLeft;
                        }
                        if (arrLeft.Length > 0)
                            ReportDs.Jx_2.Rows.Add(arrLeft);
                    }
                    break;
                case "Dwbj":
                    // Dwbj is not cleared here; QuotaedPrice fills it only while it has no rows,
                    // so earlier content is reused.
                    QuotaedPrice(true);
                    break;
                case "Gcmx":
                    ReportDs.Gcmx.Clear();
                    decimal bzjeSum = 0;
                    decimal shjeSum = 0;
                    decimal hjjeSum = 0;
                    // One row per project from foManager for the loaded node, with the three
                    // amounts summed as they go. The last column is 0 for these rows and 1 for the
                    // closing total row.
                    foreach (DataRow dataRow in foManager.GetGcmxTable(foLoadingNode).Rows)
                    {
                        ReportDs.Gcmx.Rows.Add(dataRow["xhao"], dataRow["gcmc"], dataRow["bzje"], dataRow["shje"], dataRow["hjje"],0);
                        bzjeSum += (decimal) dataRow["bzje"];
                        shjeSum += (decimal) dataRow["shje"];
                        hjjeSum += (decimal) dataRow["hjje"];
                    }
                    // The total row uses 0 as its sequence number; each amount column must hold
                    // decimals or the casts in the loop throw.
                    ReportDs.Gcmx.Rows.Add(0, @"合          计", bzjeSum, shjeSum, hjjeSum,1);
                    break;
            }
        }

        /// <summary>
        /// Fills Dwbj from the DataSet returned by foBeDoc.QuotaedPrice, writing section rows (band
        /// 0), then each section's quota rows sorted by zmxh (band 1), and a closing project total
        /// (band 2). xh numbers sections and quota rows in one sequence. When showWait is true, a
        /// wait form is shown for the duration and closed at the end.
        /// </summary>
        public void QuotaedPrice(bool showWait)
        {
            Wait_a_moment fmw = null;
            if (showWait)
            {
                fmw = new Wait_a_moment();
                fmw.Show();
                fmw.Refresh();
            }

            // A non-empty Dwbj is left as it is, so rebuilding needs its rows to be cleared
            // elsewhere first.
            if (ReportDs.Dwbj.Rows.Count == 0)
            {
                // The returned DataSet is disposed once the rows have been copied into Dwbj.
                using (var dataSet = foBeDoc.QuotaedPrice())
                {
                    decimal gcjg = 0;
                    using (var dataView = new DataView(dataSet.Tables["Separate"]))
                    {
                        var xh = 0;
                        foreach (DataRowView dataRowView in dataView)
                        {
                            var dataRow = ReportDs.Dwbj.NewRow();
                            dataRow["xh"] = ++xh;
                            dataRow["bh"] = dataRowView["bh"];
                            dataRow["mc"] = dataRowView["mc"];
                            dataRow["hj"] = dataRowView["bjje"];
                            dataRow["band"] = 0;
                            ReportDs.Dwbj.Rows.Add(dataRow);
                            // The project total adds only section amounts, so quota amounts are
                            // not counted twice.
                            gcjg += (decimal) dataRowView["bjje"];
                            var quotaView = dataRowView.CreateChildView(dataSet.Relations["SeparateQuota"]);
                            quotaView.Sort = "zmxh";
                            foreach (DataRowView quotaRow in quotaView)
                            {
                                var gcyl = (decimal) quotaRow["gcyl"];
                                dataRow = ReportDs.Dwbj.NewRow();
                                dataRow["xh"] = ++xh;
                                dataRow["bh"] = quotaRow["bh"];
                                dataRow["mc"] = quotaRow["mc"];
                                dataRow["dw"] = quotaRow["dw"];
                                dataRow["gcyl"] = gcyl;
                                dataRow["hj"] = quotaRow["bjje"];
                                dataRow["hjzc"] = quotaRow["zcf"];
                                // The installation part is the quoted amount minus the
                                // main-material fee.
                                dataRow["hjaz"] = (decimal) quotaRow["bjje"] - (decimal) quotaRow["zcf"];
                                dataRow["cc"] = quotaRow["cc"];
                                // Unit prices divide each total by gcyl. For example, bjje 1200,
                                // zcf 300 and gcyl 40 give dj 30, djzc 7.5 and djaz 22.5. A zero
                                // gcyl writes 0 to all three instead of dividing.
                                if ((decimal) quotaRow["gcyl"] != 0)
                                {
                                    dataRow["dj"] = (decimal) dataRow["hj"]/gcyl;
                                    dataRow["djzc"] = (decimal) dataRow["hjzc"]/gcyl;
                                    dataRow["djaz"] = (decimal) dataRow["hjaz"]/gcyl;
                                }
                                else
                                {
                                    dataRow["dj"] = 0;
                                    dataRow["djzc"] = 0;
                                    dataRow["djaz"] = 0;
                                }
                                dataRow["band"] = 1;
                                ReportDs.Dwbj.Rows.Add(dataRow);
                            }
                        }
                    }
                    var totalRow = ReportDs.Dwbj.NewRow();
                    totalRow["band"] = 2;
                    totalRow["mc"] = "工程总价";
                    totalRow["hj"] = gcjg;
                    ReportDs.Dwbj.Rows.Add(totalRow);
                }
            }
            if (showWait) fmw.Close();
        }

        #endregion

        //打印处理

        #region 事件处理

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // The check is repeated on every click and its result is stored in foDogLegal; a false
            // result shows a warning and opens no print dialog.
            foDogLegal = ((MainForm) MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("      未发现星桥加密狗，请正确插入！", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            reportViewer.PrintDialog();
        }

        //勾选的报表

        private void btnPrints_Click(object sender, EventArgs e)
        {
            foDogLegal = ((MainForm) MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("      未发现星桥加密狗，请正确插入！", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            //报表选择打印
            var flist = new List<TreeNode>();
            // Gathers the checked nodes of the whole tree, parents before their children, and
            // prints them in that order.
            CheckedReportNodeList(flist, tvwReport.Nodes);
            foreach (ReportNode rednode in flist)
            {
                // Each node's table is refilled before its report is bound, so each printout uses
                // the document's current data.
                FillReportTable(rednode);
                string path = string.Format("{0}\\{1}.rdlc", Global.ReportDirection, rednode.Rdlc);
                // For nodes flagged Gcyl, the RDLC file is first rewritten by
                // Common.ResetRdlcFormat using the document's Hlws as an int.
                if (rednode.Gcyl)
                    Common.ResetRdlcFormat(path, "gcyl", (int) foBeDoc.Hlws);
                // The report is loaded from the file path, with no embedded resource set.
                reportViewer.LocalReport.ReportEmbeddedResource = null;
                reportViewer.LocalReport.ReportPath = path;
                SetReportParameters(reportViewer.LocalReport);
                // Only the node's own table is bound, under the name in rednode.Table, which has
                // to match the dataset name the RDLC expects.
                reportViewer.LocalReport.DataSources.Clear();
                reportViewer.LocalReport.DataSources.Add(new ReportDataSource(rednode.Table,
                    (DataTable) ReportDs.Tables[rednode.Table]));
                // ReportNoPreview runs the report with the node's Infeed setting and is disposed
                // right after, before the next node is handled.
                using (var report = new ReportNoPreview(reportViewer.LocalReport, rednode.Infeed))
                    report.Run();
            }
        }

        //递归，返回所有选定节点

        private void CheckedReportNodeList(List<TreeNode> checkedNodeList, TreeNodeCollection nodes)
        {
            // Depth-first walk that adds checked nodes in pre-order. A checked child under an
            // unchecked parent is still added. Every node must be a ReportNode or the foreach cast
            // throws.
            foreach (ReportNode reportNode in nodes)
            {
                if (reportNode.Checked)
                    checkedNodeList.Add(reportNode);
                CheckedReportNodeList(checkedNodeList, reportNode.Nodes);
            }
        }

        /// <summary>
        /// Cancels the viewer's own print through e.Cancel when DogLegal fails, so the toolbar
        /// print follows the same rule as the buttons.
        /// </summary>
        private void reportViewer_Print(object sender, ReportPrintEventArgs e)
        {
            foDogLegal = ((MainForm) MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("      未发现星桥加密狗，请正确插入！", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Export from the viewer toolbar is cancelled the same way when DogLegal fails.
        /// </summary>
        private void reportViewer_ReportExport(object sender, ReportExportEventArgs e)
        {
            foDogLegal = ((MainForm) MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("      未发现星桥加密狗，请正确插入！", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        private void btnExcel_Click(object sender, EventArgs e)
        {
            foDogLegal = ((MainForm) MdiParent).DogLegal();
            if (foDogLegal)
            {
                // Collects the Rdlc names of checked nodes in the same pre-order used by batch
                // printing, so the workbook follows the print order.
                var list_checked = new List<string>();
                foreach (ReportNode reportNode in tvwReport.Nodes)
                {
                    RecursiveReportTreeChecked(reportNode, list_checked);
                }
                if (list_checked.Count > 0)
                {
                    // The export dialog gets the document, this form, the chosen report names and
                    // the loaded node's type.
                    var exportExcel = new ExportXls(foBeDoc, this, list_checked, foLoadingNode.Type);
                    exportExcel.ShowDialog();
                }
                else
                {
                    MessageBox.Show("      导出的Excel与连续打印的报表一一对应，你没有复选任何报表！", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
            else
            {
                MessageBox.Show("      未发现星桥加密狗，请正确插入！", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Adds parent's Rdlc when checked, then recurses into every child regardless of the
        /// parent's state.
        /// </summary>
        private void RecursiveReportTreeChecked(ReportNode parent, List<string> list_checked)
        {
            if (parent.Checked)
                list_checked.Add(parent.Rdlc);
            foreach (ReportNode reportNode in parent.Nodes)
            {
                RecursiveReportTreeChecked(reportNode, list_checked);
            }
        }

        /// <summary>
        /// Returns true only when the document has more than 10 quota rows and DogLegal fails, then
        /// warns. For example, 11 rows without a passing check gives true, while 10 rows gives
        /// false without calling DogLegal.
        /// </summary>
        private bool DogIllegalAndQuotaTooMany()
        {
            var flag = false;
            if (foBeDoc.QuotaRowCount() > 10)
            {
                foDogLegal = ((MainForm) MdiParent).DogLegal();
                if (!foDogLegal)
                {
                    flag = true;
                    MessageBox.Show("      试用版子目数量超过限制行数，禁止编辑工程量表！", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
            return flag;
        }

        /// <summary>
        /// Handles progress events from foBeDoc: the bar is always shown and updated. A value of 0
        /// also shows the label text and sets the wait cursor. A call with visible false starts a
        /// two-second timer that hides the bar and label later, and restores the cursor.
        /// </summary>
        private void foBeDoc_ProgressBarEvent(bool visible, int maximum, int value, string label)
        {
            var mdiParent = MdiParent as MainForm;
            // MdiParent is read with as, so this relies on the form being hosted in a MainForm.
            mdiParent.tsbProgressBar.Visible = true;
            mdiParent.tsbProgressBar.Maximum = maximum;
            mdiParent.tsbProgressBar.Value = value;
            if (value == 0)
            {
                mdiParent.tsbProgressLabel.Visible = true;
                mdiParent.tsbProgressLabel.Text = label;
                mdiParent.MainTool.Refresh();
                Cursor = Cursors.WaitCursor;
            }

            if (visible) return;
            Timer.Interval = 2000;
            Timer.Enabled = true;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Runs once per start: it hides the progress bar and label, then turns the timer off.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            var mdiParent = MdiParent as MainForm;
            mdiParent.tsbProgressBar.Visible = false;
            mdiParent.tsbProgressLabel.Visible = false;
            Timer.Enabled = false;
        }

        #endregion

        /// <summary>
        /// Delegate type taking a DataRow and returning nothing.
        /// </summary>
        private delegate void OtherEquipDelRowHandler(DataRow dataRow);

        /// <summary>
        /// Delegate type taking a DataRow and returning a DataRow.
        /// </summary>
        private delegate DataRow OtherEquipAddRowHandler(DataRow dataRow);

        /// <summary>
        /// Parameterless delegate type, public so code outside the form can refer to it.
        /// </summary>
        public delegate void DrawOtherEquipGridHandler();
    }
}
