/*
 * Builds the pricing DataSet for the unit-price method. It copies sections, and their quota rows
 * with dj<>0, from Ds into new Separate and Quota tables, computes each quota's labour, material,
 * machinery and main-material (zcf) amounts, and copies Collect rows into a Cost table. Quota rows
 * then get a cost type from the Data table and are totalled per type, raised by standard
 * adjustments, and given price differences and other costs parsed from the blog strings of Combine
 * and Other; extra material, other-cost and equipment rows follow under a pseudo-section with fbid
 * 0. Last, each quota's share of its type total sets rate and jzmj, its cost rows are evaluated
 * flat and then as a tree, and quota bjje values are summed into their section. The order matters:
 * type totals must exist before adjustments add to them, and amounts must be final before rates
 * and costs are computed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BePro
{
    partial class BeDoc : IDisposable
    {
        //生成单价计价方式的组价数据集。单价方式计价不会优先换取定额库中的单价。
        //必备参数：工程用量、标准调整、附加调整
        #region 生成单价方式的组价数据集

        public DataSet QuotaedPrice()
        {
            // The returned DataSet is built fresh on each call; Ds is only read from, except
            // through calls whose code is not in this method.
            DataSet dataSet = new DataSet();

            //Cost 费用项目
            DataTable tableCost = dataSet.Tables.Add("Cost");
            // Cost rows form a tree per type: dady holds the fyid of the parent row (0 for roots)
            // and fyxh orders siblings, as used by ScanCostForQuotaedPrice.
            tableCost.Columns.Add("type", typeof(string));
            tableCost.Columns.Add("fyid", typeof(int));
            tableCost.Columns.Add("dady", typeof(int));
            tableCost.Columns.Add("fyxh", typeof(int));
            tableCost.Columns.Add("jsgs", typeof(string));
            tableCost.Columns.Add("rate", typeof(decimal));
            tableCost.Columns.Add("code", typeof(string));
            tableCost.Columns.Add("isxs", typeof(bool));
            tableCost.Columns.Add("xsxh", typeof(string));

            //Section 分部
            DataTable tableSeparate = dataSet.Tables.Add("Separate");
            tableSeparate.Columns.Add("fbxh", typeof(int));
            tableSeparate.Columns.Add("dedh", typeof(string));
            tableSeparate.Columns.Add("bh", typeof(string));
            tableSeparate.Columns.Add("mc", typeof(string));
            tableSeparate.Columns.Add("bjje", typeof(decimal));
            tableSeparate.Columns.Add("fbid", typeof(int));

            // Defaults of "" and 0 let rows created by NewRow, such as the added pseudo-section,
            // be cast with (string) and (decimal) later without hitting DBNull.
            foreach (DataColumn dc in tableSeparate.Columns)
            {
                if (dc.DataType == typeof(string))
                {
                    dc.DefaultValue = "";
                }
                else
                {
                    dc.DefaultValue = 0;
                }
            }

            //Quotation 定额
            DataTable tableQuota = dataSet.Tables.Add("Quota");
            // zmid is the key that later lookups use through a DataView sorted on zmid; rows added
            // for extra materials get negative zmid values so they stay apart from the copied
            // ones.
            tableQuota.Columns.Add("zmid", typeof(int));
            tableQuota.Columns.Add("fbid", typeof(int));
            tableQuota.Columns.Add("dedh", typeof(string));
            tableQuota.Columns.Add("chao", typeof(byte));
            tableQuota.Columns.Add("zmlb", typeof(byte));
            tableQuota.Columns.Add("zmxh", typeof(int));
            tableQuota.Columns.Add("bh", typeof(string));
            tableQuota.Columns.Add("mc", typeof(string));
            tableQuota.Columns.Add("dw", typeof(string));
            tableQuota.Columns.Add("gcyl", typeof(decimal));
            tableQuota.Columns.Add("hj", typeof(decimal));
            tableQuota.Columns.Add("hrgf", typeof(decimal));
            tableQuota.Columns.Add("hclf", typeof(decimal));
            tableQuota.Columns.Add("hjxf", typeof(decimal));
            tableQuota.Columns.Add("tzrg", typeof(decimal));
            tableQuota.Columns.Add("tzcl", typeof(decimal));
            tableQuota.Columns.Add("tzjx", typeof(decimal));
            tableQuota.Columns.Add("type", typeof(string));
            tableQuota.Columns.Add("hzbz", typeof(bool));

            //以下用于调整系数表达式的计算
            tableQuota.Columns.Add("formula", typeof(decimal));
            tableQuota.Columns.Add("人工费", typeof(decimal));
            tableQuota.Columns.Add("材料费", typeof(decimal));
            tableQuota.Columns.Add("机械费", typeof(decimal));
            tableQuota.Columns.Add("吊装机械费", typeof(decimal));
            tableQuota.Columns.Add("垂直机械费", typeof(decimal));
            tableQuota.Columns.Add("其它机械费", typeof(decimal));
            tableQuota.Columns.Add("Zero", typeof(decimal));

            //以下用于费用项目的计算
            tableQuota.Columns.Add("a", typeof(decimal));
            tableQuota.Columns.Add("a1", typeof(decimal));
            tableQuota.Columns.Add("a2", typeof(decimal));
            tableQuota.Columns.Add("a3", typeof(decimal));
            tableQuota.Columns.Add("b", typeof(decimal));
            tableQuota.Columns.Add("c", typeof(decimal));
            tableQuota.Columns.Add("c1", typeof(decimal));
            tableQuota.Columns.Add("c2", typeof(decimal));
            tableQuota.Columns.Add("c3", typeof(decimal));

            #region 记取科目
            tableQuota.Columns.Add("scrg", typeof(decimal));
            tableQuota.Columns.Add("sccl", typeof(decimal));
            tableQuota.Columns.Add("scjx", typeof(decimal));
            // cc receives the price-difference total and r the dicZmidWz total for copied rows,
            // while cc, qtf and sbf carry the amounts of the appended extra rows.
            tableQuota.Columns.Add("cc", typeof(decimal));
            tableQuota.Columns.Add("qtf", typeof(decimal));
            tableQuota.Columns.Add("sbf", typeof(decimal));
            tableQuota.Columns.Add("r", typeof(decimal));
            tableQuota.Columns.Add("zcf", typeof(decimal));
            tableQuota.Columns.Add("glf", typeof(decimal));
            tableQuota.Columns.Add("lr", typeof(decimal));
            tableQuota.Columns.Add("csf", typeof(decimal));
            tableQuota.Columns.Add("aqcs", typeof(decimal));
            tableQuota.Columns.Add("gf", typeof(decimal));
            tableQuota.Columns.Add("sj", typeof(decimal));
            #endregion

            tableQuota.Columns.Add("jzmj", typeof(decimal));
            // rate is the quota's share of its type total and stays 0 when the type has no total
            // or the total is 0.
            tableQuota.Columns.Add("rate", typeof(decimal));

            tableQuota.Columns.Add("bjje", typeof(decimal));

            #region 设置【定额】表数据列的默认值
            // Only the columns that exist at this point get defaults; the S_ and L columns added
            // further down are not covered by this loop.
            foreach (DataColumn dc in tableQuota.Columns)
            {
                if (dc.DataType == typeof(string))
                {
                    dc.DefaultValue = "";
                }
                else
                {
                    dc.DefaultValue = 0;
                }
            }

            #endregion

            // The relation adds a unique constraint on Separate.fbid and a foreign key on
            // Quota.fbid, so each Quota row needs its Separate parent added first and fbid values
            // must be unique across sections, including the 0 given to the pseudo-section.
            dataSet.Relations.Add("SeparateQuota", tableSeparate.Columns["fbid"], tableQuota.Columns["fbid"]);
            // Sections are read in fbxh order, which fixes the order of rows in the new Separate
            // and Quota tables.
            using (DataView dvSeparate = new DataView(Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
            {
                // Zybh is used as an index into this five-entry array, so it must cast to 0
                // through 4 or an IndexOutOfRangeException is thrown.
                string[] gczys = new string[]{"Tj","Tj","Az","Sz","Yl"};
                string gczy = gczys[(int)Zybh];

                foreach (DataRowView drvSeparate in dvSeparate)
                {

                    DataRow drSeparate = dataSet.Tables["Separate"].NewRow();
                    drSeparate["fbxh"] = drvSeparate["fbxh"];
                    drSeparate["dedh"] = drvSeparate["dedh"];
                    drSeparate["bh"] = drvSeparate["bh"];
                    drSeparate["mc"] = drvSeparate["mc"];
                    drSeparate["fbid"] = drvSeparate["fbid"];
                    dataSet.Tables["Separate"].Rows.Add(drSeparate);

                    using (DataView dv = drvSeparate.CreateChildView("SeparateQuota"))
                    {
                        // Only quota rows with a nonzero dj are carried over; blog entries later
                        // pointing at a skipped zmid are ignored because Find returns -1.
                        dv.RowFilter = "dj<>0";
                        foreach (DataRowView drvQuota in dv)
                        {
                            // A dedh starting with "Tb" has those two characters replaced by the
                            // prefix chosen from Zybh; the rewritten code is what
                            // CalcAdjustForQuotaedPrice later matches against Ds.
                            string dedh = (string)drvQuota["dedh"];
                            if (dedh.Substring(0, 2) == "Tb")
                            {
                                dedh = gczy + dedh.Substring(2);
                            }

                            // Same main-material total as CalcQuotaZcf, except that every detail
                            // row flagged iszc counts here, whatever its clbz.
                            decimal zcf = new decimal(0);
                            using (DataView dvDetail = drvQuota.CreateChildView("QuotaDetail"))
                            {
                                foreach (DataRowView drvDetail in dvDetail)
                                {
                                    if ((bool)drvDetail["iszc"])
                                    {
                                        zcf += (decimal)drvDetail["cljg"] * (decimal)drvDetail["clyl"];
                                    }
                                    else if ((byte)drvDetail["clbz"] == 4)
                                    {
                                        // For a clbz 4 detail that is not itself main material,
                                        // CalcDeepZcf returns the main-material cost per unit of
                                        // that detail, which is then scaled by the detail
                                        // quantity.
                                        zcf += this.CalcDeepZcf(drvDetail.Row) * (decimal)drvDetail["clyl"];
                                    }
                                }
                            }
                            //只对材料，工程用量考虑
                            zcf = zcf * (decimal)drvQuota["clxs"] * (decimal)drvQuota["gcyl"];

                            DataRow drQuota = dataSet.Tables["Quota"].NewRow();
                            drQuota["zmid"] = drvQuota["zmid"];
                            drQuota["fbid"] = drvQuota["fbid"];
                            drQuota["dedh"] = dedh;
                            drQuota["chao"] = drvQuota["chao"];
                            drQuota["zmlb"] = drvQuota["zmlb"];
                            drQuota["zmxh"] = drvQuota["zmxh"];
                            drQuota["bh"] = drvQuota["bh"];
                            drQuota["mc"] = drvQuota["mc"];
                            drQuota["dw"] = drvQuota["dw"];
                            drQuota["gcyl"] = drvQuota["gcyl"];
                            // Amounts are unit prices times the quantity gcyl; gcyl 10 and drgf
                            // 5.5 give hrgf 55, and hj is the sum of the three amounts before any
                            // adjustment.
                            drQuota["hrgf"] = (decimal)drvQuota["gcyl"] * (decimal)drvQuota["drgf"];
                            drQuota["hclf"] = (decimal)drvQuota["gcyl"] * (decimal)drvQuota["dclf"];
                            drQuota["hjxf"] = (decimal)drvQuota["gcyl"] * (decimal)drvQuota["djxf"];
                            drQuota["hj"] = (decimal)drQuota["hrgf"] + (decimal)drQuota["hclf"] + (decimal)drQuota["hjxf"];
                            drQuota["zcf"] = zcf;
                            // hzbz false marks the row as not yet claimed by a Data row; the Data
                            // loop sets it true so each quota row is typed at most once.
                            drQuota["hzbz"] = false;
                            dataSet.Tables["Quota"].Rows.Add(drQuota);
                        }//foreach
                    }
                }//foreach
            }

            //为有编号的分部在【定额】表生成对应的数据列
            using (DataView dvSeparate = new DataView(Ds.Tables["Separate"], "bh <> ''", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drvSeparate in dvSeparate)
                {
                    // The column prefix drops the first character of bh, so bh "X12" gives
                    // S_12_hj, S_12_hrgf and so on; sections whose bh differ only in that
                    // character share one column set, which the Contains check allows.
                    string prefix = "S_" + ((string)drvSeparate["bh"]).Substring(1);
                    if (!tableQuota.Columns.Contains(prefix + "_hj"))
                    {
                        tableQuota.Columns.Add(prefix + "_hj", typeof(decimal));
                        tableQuota.Columns.Add(prefix + "_hrgf", typeof(decimal));
                        tableQuota.Columns.Add(prefix + "_hclf", typeof(decimal));
                        tableQuota.Columns.Add(prefix + "_hjxf", typeof(decimal));
                        tableQuota.Columns.Add(prefix + "_zcf", typeof(decimal));
                    }
                }
            }


            //创建一个字典，用于收集材料类型，或一类费用项目的合计金额，用于计算影响分布分项工程比例的系数
            Dictionary<string, decimal> dicTypeHj = new Dictionary<string, decimal>();
            // cslb stays "" when Data is empty, which matches the "" key used for the total in
            // that branch, so the appended extra rows then join that total too.
            string cslb = "";

            //在【定额】表根据【记取】表生成一列，并计算不同记取科目下的定额合计
            using (DataView dvDefine = new DataView(Ds.Tables["Data"], "", "", DataViewRowState.CurrentRows))
            {
                // With no Data rows every Collect row becomes a cost row and all quotas share one
                // total under key "", which also matches the default "" type of every Quota row.
                if (dvDefine.Count == 0)
                {//【记取】表没行就默认整个工程的总共间接费
                    using (DataView dvCollectData = new DataView(Ds.Tables["Collect"], "", "", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView drvCollectData in dvCollectData)
                        {
                            // A Collect xsxh such as "1.2" gives column L1_2; the dot is replaced
                            // because it is not usable in a plain column name inside expressions.
                            string columnName = string.Format("L{0}", drvCollectData["xsxh"]).Replace(".", "_");
                            if (!tableQuota.Columns.Contains(columnName))
                            {
                                tableQuota.Columns.Add(columnName, typeof(decimal));
                            }

                            DataRow drCost = dataSet.Tables["Cost"].NewRow();
                            foreach (DataColumn dc in dataSet.Tables["Cost"].Columns)
                            {
                                // Each Cost column is copied by name, so Collect must have every
                                // column defined for Cost with compatible values.
                                drCost[dc] = drvCollectData[dc.ColumnName];
                            }
                            dataSet.Tables["Cost"].Rows.Add(drCost);
                        }

                    }

                    using (DataView dv = new DataView(dataSet.Tables["Quota"], "", "", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView drv in dv)
                        {
                            DictionaryAddValue(dicTypeHj, "", (decimal)drv["hj"]);
                        }
                    }
                }
                else
                {//【记取】表有行
                    // Chosen by Zybh like gczy above; this becomes the type of the extra rows
                    // appended later in this branch.
                    string[] gczys = new string[]{"JZZS","JZZS","AZGC","SZYL","SZYL"};
                    cslb = gczys[(int)Zybh];

                    foreach (DataRowView drvDefine in dvDefine)
                    {
                        // A Data row whose zzj is 0 neither brings its Collect cost rows nor
                        // claims any quota, so quotas it would match stay untyped for the next
                        // Data rows.
                        if ((decimal)drvDefine["zzj"] != 0)
                        {//记取值为0的字段就不需要做任何处理

                            // Only the Collect rows of this Data row's type become cost rows; the
                            // type value is placed inside quotes in the filter text.
                            using (DataView dvCollectData = new DataView(Ds.Tables["Collect"], string.Format("type='{0}'", drvDefine["type"]), "", DataViewRowState.CurrentRows))
                            {
                                foreach (DataRowView drvCollectData in dvCollectData)
                                {
                                    string columnName = string.Format("L{0}", drvCollectData["xsxh"]).Replace(".", "_");
                                    if (!tableQuota.Columns.Contains(columnName))
                                    {
                                        tableQuota.Columns.Add(columnName, typeof(decimal));
                                    }

                                    DataRow drCost = dataSet.Tables["Cost"].NewRow();
                                    foreach (DataColumn dc in dataSet.Tables["Cost"].Columns)
                                    {
                                        drCost[dc] = drvCollectData[dc.ColumnName];
                                    }
                                    dataSet.Tables["Cost"].Rows.Add(drCost);
                                }
                            }

                            // expr is a DataView filter on Quota columns; it is ANDed with
                            // hzbz=False so earlier Data rows take priority over later ones for
                            // the same quota.
                            string filter = (string)drvDefine["expr"] != "" ?
                                              string.Format("hzbz=False And ({0})", drvDefine["expr"])
                                              : "hzbz=False";


                            using (DataView dvQuery = new DataView(dataSet.Tables["Quota"], filter, "", DataViewRowState.CurrentRows))
                            {
                                foreach (DataRowView drvQuery in dvQuery)
                                {
                                    // The claimed quota takes the Data row's type, which later
                                    // selects its cost rows and its type total.
                                    drvQuery["type"] = drvDefine["type"];
                                    drvQuery["hzbz"] = true;
                                    // The totals start from hj before the standard adjustment,
                                    // which is added to them once it is applied.
                                    DictionaryAddValue(dicTypeHj, (string)drvQuery["type"], (decimal)drvQuery["hj"]);
                                }
                            }
                        }
                    }



                }
            }

            //标准调整
            using (DataView dv = new DataView(dataSet.Tables["Quota"], "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    // CalcAdjustForQuotaedPrice adds to tzrg, tzcl and tzjx and reports whether
                    // any adjustment row applied; only then are hj and the three amounts raised by
                    // those values.
                    if (this.CalcAdjustForQuotaedPrice(drv))
                    {
                        drv["hj"] = (decimal)drv["hj"] + (decimal)drv["tzrg"] + (decimal)drv["tzcl"] + (decimal)drv["tzjx"];
                        // Rows whose type has no total (unclaimed rows when Data has rows) are
                        // adjusted but not counted in any total.
                        if (dicTypeHj.ContainsKey((string)drv["type"]))
                        {
                            DictionaryAddValue(dicTypeHj, (string)drv["type"], (decimal)drv["tzrg"] + (decimal)drv["tzcl"] + (decimal)drv["tzjx"]);
                        }
                        drv["hrgf"] = (decimal)drv["hrgf"] + (decimal)drv["tzrg"];
                        drv["hclf"] = (decimal)drv["hclf"] + (decimal)drv["tzcl"];
                        drv["hjxf"] = (decimal)drv["hjxf"] + (decimal)drv["tzjx"];
                    }
                }
            }

            // Sorting on zmid lets Find look rows up by zmid below; Find returns -1 for zmids not
            // in the table, and those entries are skipped.
            using (DataView dvQuota = new DataView(dataSet.Tables["Quota"], "", "zmid", DataViewRowState.CurrentRows))
            {
                Dictionary<int, decimal> dicZmidRf = new Dictionary<int, decimal>();
                Dictionary<int, decimal> dicZmidWz = new Dictionary<int, decimal>();

                //附加调整
                using (DataView dvFjtz = new DataView(Ds.Tables["Combine"], "clbz>0 And clyl<>0", "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drvFjtz in dvFjtz)
                    {
                        decimal dblOldPrice = (decimal)drvFjtz["cljg"];
                        decimal dblNewPrice = (decimal)drvFjtz["scjg"];
                        // blog holds entries separated by ';' whose fields are separated by ':';
                        // here field 0 is the zmid, field 2 the quantity used by that quota and
                        // field 3 a price used when iswz is set.
                        foreach (string blmx in ((string)drvFjtz["blog"]).Split(';'))
                        {
                            if (blmx.Length > 0)
                            {
                                string[] strs = blmx.Split(':');
                                // The sign of the zmid in the entry is dropped, so a negative
                                // value addresses the same quota row as the positive one.
                                int zmid = Math.Abs(Convert.ToInt32(strs[0]));
                                decimal clyl = Convert.ToDecimal(strs[2]);

                                // For clbz 1 the quantity times either the entry's own price
                                // (iswz) or the old price cljg is collected per quota into
                                // dicZmidWz.
                                if ((byte)drvFjtz["clbz"] == 1)
                                {
                                    if ((bool)drvFjtz["iswz"])
                                    {
                                        DictionaryAddValue(dicZmidWz, zmid, clyl * Convert.ToDecimal(strs[3]));
                                    }
                                    else
                                    {
                                        DictionaryAddValue(dicZmidWz, zmid, clyl * dblOldPrice);
                                    }
                                }
                                // Example: cljg 10, scjg 12 and entry "5:…:3" add (12 − 10) × 3 =
                                // 6 to quota 5 in dicZmidRf; an equal price adds nothing.
                                if (dblOldPrice != dblNewPrice)
                                {
                                    DictionaryAddValue(dicZmidRf, zmid, (dblNewPrice - dblOldPrice) * clyl);
                                }

                            }
                        }
                    }
                }//using

                //同一类型的材料滚价
                foreach (KeyValuePair<int, decimal> kvp in dicZmidRf)
                {
                    int i = dvQuota.Find(kvp.Key);
                    if (i > -1)
                    {
                        // The per-quota difference total overwrites cc rather than adding to it.
                        dvQuota[i]["cc"] = kvp.Value;
                    }
                }
                foreach (KeyValuePair<int, decimal> kvp in dicZmidWz)
                {
                    int i = dvQuota.Find(kvp.Key);
                    if (i > -1)
                    {
                        dvQuota[i]["r"] = kvp.Value;
                    }
                }


                // Other rows with a blog are spread over quotas; rows without one are appended as
                // extra rows further down.
                using (DataView dvOther = new DataView(Ds.Tables["Other"], "blog <> ''", "", DataViewRowState.CurrentRows))
                {
                    //其它材料机械的费用在【定额记取】表合计
                    foreach (DataRowView drvOther in dvOther)
                    {
                        foreach (string blmx in ((string)drvOther["blog"]).Split(';'))
                        {
                            if (blmx.Length > 0)
                            {
                                string[] strs = blmx.Split(':');
                                // In Other blog entries the field order differs from Combine:
                                // field 3 is the zmid and field 1 the quantity, priced at the
                                // row's cljg.
                                int zmid = Convert.ToInt32(strs[3]);
                                decimal cost = Convert.ToDecimal(strs[1]) * (decimal)drvOther["cljg"];

                                int i = dvQuota.Find(zmid);
                                if (i > -1)
                                {
                                    // qtf is accumulated, because one quota can be named by
                                    // several Other rows or entries.
                                    dvQuota[i]["qtf"] = (decimal)dvQuota[i]["qtf"] + cost;
                                }
                            }
                        }//foreach
                    }
                }//using

            }//using

            //添加额外增加的材料
            DataRow drAdd = dataSet.Tables["Separate"].NewRow();
            // The pseudo-section must be in the table before the rows below are added, because the
            // relation's foreign key needs an fbid 0 parent; its bh stays "" from the column
            // default, so no S_ columns are filled for it.
            drAdd["fbid"] = 0;
            drAdd["fbxh"] = 0;
            drAdd["dedh"] = "A";
            drAdd["mc"] = "添加的材料、设备";
            dataSet.Tables["Separate"].Rows.Add(drAdd);


            // Each appended row takes the next negative zmid (-1, -2, …) and the matching positive
            // zmxh (1, 2, …), counted across all three loops.
            int addedZmid = 0;
            //常用材料
            using (DataView dv = new DataView(Ds.Tables["Combine"], "clbz = 0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    // A row is appended only if it carries an amount or a name; all-empty rows are
                    // skipped.
                    if ((decimal)drv["caic"] != 0 || (string)drv["clmc"] != "")
                    {
                        DataRow drAddQuota = dataSet.Tables["Quota"].NewRow();
                        drAddQuota["zmid"] = --addedZmid;
                        drAddQuota["fbid"] = 0;
                        // After the pre-decrement addedZmid is negative, so Math.Abs gives the
                        // running position 1, 2, ….
                        drAddQuota["zmxh"] = Math.Abs(addedZmid);
                        drAddQuota["mc"] = drv["clmc"];
                        drAddQuota["dw"] = drv["cldw"];
                        drAddQuota["gcyl"] = drv["clyl"];
                        drAddQuota["cc"] = drv["caic"];
                        // These rows keep hj 0, so they get no share of any type total and their
                        // rate stays 0, but they still run through the cost rows of their type.
                        drAddQuota["type"] = cslb;
                        dataSet.Tables["Quota"].Rows.Add(drAddQuota);
                    }
                }
            }

            //其它材料费
            using (DataView dvOther = new DataView(Ds.Tables["Other"], "blog = ''", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drvOther in dvOther)
                {
                    if ((decimal)drvOther["hjje"] != 0 || (string)drvOther["clmc"] != "")
                    {
                        DataRow drAddQuota = dataSet.Tables["Quota"].NewRow();
                        drAddQuota["zmid"] = --addedZmid;
                        drAddQuota["fbid"] = 0;
                        drAddQuota["zmxh"] = Math.Abs(addedZmid);
                        drAddQuota["mc"] = drvOther["clmc"];
                        drAddQuota["dw"] = drvOther["cldw"];
                        drAddQuota["gcyl"] = drvOther["clyl"];
                        // The other-material amount hjje goes directly into qtf, unlike Other rows
                        // with a blog, whose cost is priced per quota entry.
                        drAddQuota["qtf"] = drvOther["hjje"];
                        drAddQuota["type"] = cslb;
                        dataSet.Tables["Quota"].Rows.Add(drAddQuota);
                    }
                }
            }

            //设备费
            using (DataView dvEquip = new DataView(Ds.Tables["Equip"], "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dvEquip)
                {
                    if ((decimal)drv["hjje"] != 0 || (string)drv["clmc"] != "")
                    {
                        DataRow drAddQuota = dataSet.Tables["Quota"].NewRow();
                        drAddQuota["zmid"] = --addedZmid;
                        drAddQuota["fbid"] = 0;
                        drAddQuota["zmxh"] = Math.Abs(addedZmid);
                        drAddQuota["mc"] = drv["clmc"];
                        drAddQuota["dw"] = drv["cldw"];
                        drAddQuota["gcyl"] = drv["clyl"];
                        // Equipment amounts go to sbf for the cost rows to use.
                        drAddQuota["sbf"] = drv["hjje"];
                        drAddQuota["type"] = cslb;
                        dataSet.Tables["Quota"].Rows.Add(drAddQuota);
                    }
                }

            }

            // addedZmid is still 0 only when none of the three loops added a row. The empty
            // pseudo-section is then removed.
            if (addedZmid == 0)//没有记录则删除添加的材料
            {
                // The pseudo-section was added in this call, so Delete removes it from the table,
                // and the DataView below, which shows only current rows, does not visit it.
                drAdd.Delete();
            }


            if (this.ProgressBarEvent != null)
            {
                // The total passed is the Quota row count, copied and appended rows together, so
                // the counter below reaches it once every quota is costed.
                this.ProgressBarEvent(true, tableQuota.Rows.Count, 0, "单位报价：");
            }

            //造价分析（计算费用）
            int intCurrentOp = 0;
            // A DataView built from only the table shows current rows, so deleted sections are
            // skipped and every remaining section, the pseudo-section too, is costed.
            using (DataView dvSeparate = new DataView(dataSet.Tables["Separate"]))
            {
                foreach (DataRowView drvSeparate in dvSeparate)
                {
                    decimal bjje = new decimal(0);
                    string dedh = (string)drvSeparate["dedh"];
                    string bh = (string)drvSeparate["bh"];

                    using (DataView dvQuota = drvSeparate.CreateChildView("SeparateQuota"))
                    {
                        foreach (DataRowView drvQuota in dvQuota)
                        {
                            if (dedh != "B")//除了系数外
                            {
                                // A section's dedh must name an existing Quota column, with "1",
                                // "2", "3" variants unless it is "B"; DataColumnCollection falls
                                // back to a case-insensitive name match, which is how "A" reaches
                                // a, a1, a2 and a3.
                                drvQuota[dedh + "1"] = (decimal)drvQuota["hrgf"];
                                drvQuota[dedh + "2"] = (decimal)drvQuota["hclf"];
                                drvQuota[dedh + "3"] = (decimal)drvQuota["hjxf"];
                            }
                            drvQuota[dedh] = (decimal)drvQuota["hj"];//定额合计放在对应字段内

                            if (bh != "")
                            {
                                string prefix = "S_" + ((string)drvSeparate["bh"]).Substring(1);
                                // These per-section copies use the same prefix rule as when the S_
                                // columns were created, so the names line up.
                                drvQuota[prefix + "_hj"] = (decimal)drvQuota["hj"];
                                drvQuota[prefix + "_hrgf"] = (decimal)drvQuota["hrgf"];
                                drvQuota[prefix + "_hclf"] = (decimal)drvQuota["hclf"];
                                drvQuota[prefix + "_hjxf"] = (decimal)drvQuota["hjxf"];
                                drvQuota[prefix + "_zcf"] = (decimal)drvQuota["zcf"];
                            }

                            //========================================================
                            //此处运算影响分布分项费用比例的单价和定额类型的系数
                            //========================================================
                            if (dicTypeHj.ContainsKey((string)drvQuota["type"]))
                            {
                                decimal dblTypeHj = dicTypeHj[(string)drvQuota["type"]];
                                if (dblTypeHj != 0)
                                {
                                    // Example: a type total of 1000 and hj of 250 give rate 0.25;
                                    // jzmj is then the document's Jzmj times 0.25.
                                    drvQuota["rate"] = (decimal)drvQuota["hj"] / dblTypeHj;
                                }
                            }

                            drvQuota["jzmj"] = this.Jzmj * (decimal)drvQuota["rate"];

                            //================================================================
                            //取出适用的费用项目算费用，以一个定额数据开始到根费用为止的算法
                            //================================================================
                            string filter = string.Format("type='{0}' And isxs=true", drvQuota["type"]);
                            // Cost rows flagged isxs are evaluated first, each with a sub-total of
                            // 0, before the tree walk below for the same quota.
                            using (DataView dvCost = new DataView(dataSet.Tables["Cost"], filter, "", DataViewRowState.CurrentRows))
                            {
                                foreach (DataRowView drvCost in dvCost)
                                {
                                    //具备系数资格的费用
                                    this.CalcCostRowForQuotaedPrice(drvCost, 0, drvQuota);
                                }
                            }

                            // The walk starts at the root cost rows (dady 0) of the quota's type;
                            // its returned sum is not used, and bjje is read from the quota row
                            // once these calls are done.
                            this.ScanCostForQuotaedPrice(tableCost, (string)drvQuota["type"], 0, drvQuota);

                            bjje += (decimal)drvQuota["bjje"];//累加定额计算结果

                            if (this.ProgressBarEvent != null)
                            {
                                this.ProgressBarEvent(true, tableQuota.Rows.Count, ++intCurrentOp, "单位报价：");
                            }
                        }//foreach
                    }//using

                    // The section's bjje is the sum of the bjje values of its quota rows after
                    // costing.
                    drvSeparate["bjje"] = bjje;
                }//foreach
            }//using

            if (this.ProgressBarEvent != null)
            {
                // The final call passes false with the last count to signal that the run has
                // finished.
                this.ProgressBarEvent(false, tableQuota.Rows.Count, intCurrentOp, "单位报价：");
            }

            return dataSet;
        }

        /// <summary>
        /// Totals main material for one quota, counting only detail rows with clbz 3 or 4, and
        /// scales the result by clxs and gcyl the same way as the inline loop in QuotaedPrice.
        /// </summary>
        private decimal CalcQuotaZcf(DataRowView quota)
        {
            decimal dblZcf = 0.0M;
            using (DataView dv = quota.CreateChildView("QuotaDetail"))
            {
                dv.RowFilter = "clbz=3 or clbz=4";
                dv.RowStateFilter = DataViewRowState.CurrentRows;
                foreach (DataRowView drv in dv)
                {
                    if ((bool)drv["iszc"])
                    {
                        dblZcf += (decimal)drv["cljg"] * (decimal)drv["clyl"];
                    }
                    else if ((byte)drv["clbz"] == 4)
                    {
                        // A clbz 4 detail that is not main material is priced by CalcDeepZcf per
                        // unit and then scaled by its own quantity.
                        dblZcf += this.CalcDeepZcf(drv.Row) * (decimal)drv["clyl"];
                    }
                }
            }
            return dblZcf * (decimal)quota["clxs"] * (decimal)quota["gcyl"];
        }

        /// <summary>
        /// Returns the main-material cost per unit of one detail row, read from its DetailResolve
        /// child rows; children with a clbz other than 3 or 4 add nothing.
        /// </summary>
        private decimal CalcDeepZcf(DataRow detail)
        {
            decimal dblZcf = 0.0M;
            foreach (DataRow drResolve in detail.GetChildRows("DetailResolve"))
            {
                switch ((byte)drResolve["clbz"])
                {
                    case 3:
                        if ((bool)drResolve["iszc"])
                        {
                            dblZcf += ((decimal)drResolve["cljg"]) * ((decimal)drResolve["clyl"]);
                        }
                        break;
                    case 4:
                        // When isrs is set the child is resolved one level further, and only its
                        // ResolveAgain rows flagged iszc count, each weighted by both quantities.
                        if ((bool)drResolve["isrs"])
                        {
                            foreach (DataRow drAgain in drResolve.GetChildRows("ResolveAgain"))
                            {
                                if ((bool)drAgain["iszc"])
                                {
                                    // Example: a child quantity of 2 and a ResolveAgain row at
                                    // price 5 and quantity 3 add 5 × 2 × 3 = 30.
                                    dblZcf += ((decimal)drAgain["cljg"]) * ((decimal)drResolve["clyl"]) * ((decimal)drAgain["clyl"]);
                                }
                            }
                        }
                        else if ((bool)drResolve["iszc"])
                        {
                            // Without isrs a clbz 4 child counts only when it is itself flagged
                            // iszc, at price times quantity.
                            dblZcf += ((decimal)drResolve["cljg"]) * ((decimal)drResolve["clyl"]);
                        }
                        break;
                }
            }
            return dblZcf;
        }

        //计取标准调整的值
        private bool CalcAdjustForQuotaedPrice(DataRowView quota)
        {
            bool adjusted = false;
            // Adjustment rows are the Ds Quota rows with the same dedh and chao and tzxm set; dedh
            // here is the possibly rewritten code held in the new table.
            string filter = string.Format("dedh = '{0}' and chao = {1} and tzxm = true",
                    quota["dedh"], quota["chao"]);
            using (DataView dv = new DataView(Ds.Tables["Quota"], filter, "", DataViewRowState.CurrentRows))
            {
                //取出调整行
                foreach (DataRowView drvQuota in dv)
                {
                    string jxjx = "";
                    // jxjx comes from the quota library entry for this dedh and stays "" when
                    // there is none, which sends all machinery to 其它机械费 below.
                    if (TelneLix.QuotaLib.QuotaInfoDictionary.ContainsKey((string)quota["dedh"]))
                    {
                        TelneLix.QuotaInfo qi = TelneLix.QuotaLib.QuotaInfoDictionary[(string)quota["dedh"]];
                        jxjx = qi.Jxjx;
                    }
                    if (jxjx.Length > 0)
                    {
                        // A comma is added on both sides so each zmlb can be matched as ",n," and
                        // does not match only part of a longer number.
                        jxjx = "," + jxjx + ",";
                    }
                    // tzxx lists, comma-separated, the zmids this adjustment row applies to; the
                    // quota is adjusted only if its own zmid is listed.
                    string[] zmids = ((string)drvQuota["tzxx"]).Split(',');
                    if (zmids.Contains(quota["zmid"].ToString()))
                    {
                        //只含调整的部分
                        decimal drgf = new decimal(0);
                        decimal dclf = new decimal(0);
                        decimal djxf = new decimal(0);

                        // These columns are the inputs the formula expressions can read, copied
                        // from the amounts as they stand before this adjustment.
                        quota["人工费"] = quota["hrgf"];
                        quota["材料费"] = quota["hclf"];
                        quota["机械费"] = quota["hjxf"];
                        // With jxjx "3,7" turned into ",3,7,", a zmlb of 7 matches ",7," and feeds
                        // 吊装机械费 and 垂直机械费, while zmlb 1 goes to 其它机械费.
                        if (jxjx.Contains(string.Format(",{0},", quota["zmlb"])))
                        {
                            quota["吊装机械费"] = quota["hjxf"];
                            quota["垂直机械费"] = quota["hjxf"];
                        }
                        else
                        {
                            quota["其它机械费"] = quota["hjxf"];
                        }

                        //逐项读取调整的明细
                        using (DataView dvDetail = new DataView(Ds.Tables["Detail"], string.Format("zmid = {0}", drvQuota["zmid"]), "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dvDetail)
                            {
                                //尝试执行表达式
                                try
                                {
                                    // The expression is set on the column, so it applies to every
                                    // row of the table; the value is then read back for this
                                    // quota's row only.
                                    quota.Row.Table.Columns["formula"].Expression = (string)drv["jsjs"];

                                }
                                catch (InvalidExpressionException)
                                {//如果出错，退而执行零值计算
                                    // An expression that cannot be parsed is replaced by the Zero
                                    // column, so that detail yields a value of 0.
                                    quota.Row.Table.Columns["formula"].Expression = "Zero";
                                }

                                if (!Convert.IsDBNull(quota["formula"]))
                                {
                                    // clyl acts as a percentage: a formula value of 200 and clyl
                                    // 10 give 200 × 10 / 100 = 20, put into labour for clbz 1,
                                    // machinery for clbz 2 and material otherwise.
                                    decimal val = (decimal)quota["formula"] * (decimal)drv["clyl"] / 100M;
                                    switch ((byte)drv["clbz"])
                                    {
                                        case 1:
                                            drgf = val;
                                            break;
                                        case 2:
                                            djxf = val;
                                            break;
                                        default:
                                            dclf = val;
                                            break;
                                    }
                                }
                            }
                        }
                        //累加调整
                        quota["tzrg"] = (decimal)quota["tzrg"] + drgf;
                        quota["tzcl"] = (decimal)quota["tzcl"] + dclf;
                        quota["tzjx"] = (decimal)quota["tzjx"] + djxf;
                        // The adjustments are added to what tzrg, tzcl and tzjx already hold, so
                        // several matching adjustment rows stack.
                        adjusted = true;
                    }
                }
            }
            return adjusted;
        }

        //定额单价方式的计算
        private decimal ScanCostForQuotaedPrice(DataTable tableCost, string type, int dady, DataRowView quota)
        {
            // Walks the Cost tree of one type depth-first: the children of each row are summed
            // first and passed in as its sub-total, so leaf rows receive 0.
            decimal fees = new decimal(0);

            // Siblings are taken in fyxh order, so a cost row is evaluated only after everything
            // beneath it.
            using (DataView dvCost = new DataView(tableCost, string.Format("type='{0}' And dady={1}", type, dady), "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drvCost in dvCost)
                {
                    //该费用的所有子科目费用之和
                    decimal dblSub = this.ScanCostForQuotaedPrice(tableCost, type, (int)drvCost["fyid"], quota);
                    //计算该费用的费用
                    fees += this.CalcCostRowForQuotaedPrice(drvCost, dblSub, quota);
                }
            }
            // Returns the sum of what CalcCostRowForQuotaedPrice gives for each row at this level,
            // which becomes the sub-total of the parent one level up.
            return fees;
        }

        #endregion

    }
}
