/*
 * Works out the fee items of each quota row, rolls the results up into list rows, then into
 * separate rows, then into whole-project totals, and drives a full recalculation in a fixed order.
 * Each fee formula is rewritten into a DataColumn.Expression and evaluated on a one-row scratch
 * table. That table also gains a column per finished fee, so later formulas can use earlier fees.
 * A "gather" flag marks rows to re-sum: CalcCost sets it on the parent list row, and QdGather
 * clears it on list rows while setting it on their separate row, then clears that too. The Cost,
 * Measure and Collect ColumnChanged handlers are detached while this code writes values and
 * attached again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelneLix;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace BelteVia
{
    partial class LeDoc : IDisposable, INotifyPropertyChanged
    {
        #region 公式计算
        
        /// <summary>
        /// 定额锁定时，根据工料机生成计算费用项目
        /// </summary>
        /// <param name="quota"></param>
        public void CalcCost(DataRow quota)
        {
            // Collects the fyxh of every Cost row whose formula failed, joined by "/", e.g. "3"
            // after the first failure and "3/7" after the second.
            string warnQuotaCode = "";

            // Detached so that writing drv["fees"] below does not run CostColumn_Changed for every
            // fee; it is attached again after the loop.
            Ds.Tables["Cost"].ColumnChanged -= new DataColumnChangeEventHandler(CostColumn_Changed);
            // Scratch table with exactly one row: "jsgs" receives each formula as its Expression,
            // and every other column is a variable that formula may name. Columns "L{fyxh}" are
            // added as fees are finished, so a formula can use a fee with a lower fyxh.
            using (DataTable dt = new DataTable())
            {
                // 为计费项目的替换变量生成表架构
                dt.Columns.Add("jsgs", typeof(decimal));
                // "dorletor" carries the quota's gcyl value.
                dt.Columns.Add("dorletor", typeof(decimal));
                dt.Columns.Add("rgf", typeof(decimal));
                dt.Columns.Add("clf", typeof(decimal));
                dt.Columns.Add("jxf", typeof(decimal));
                dt.Columns.Add("zjf", typeof(decimal));
                dt.Columns.Add("wcf", typeof(decimal));
                dt.Columns.Add("sbf", typeof(decimal));
                dt.Columns.Add("zcf", typeof(decimal));
                dt.Columns.Add("zgj", typeof(decimal));
                dt.Columns.Add("gr", typeof(decimal));
                dt.Columns.Add("rgjc", typeof(decimal));
                dt.Columns.Add("cljc", typeof(decimal));
                dt.Columns.Add("jxjc", typeof(decimal));
                dt.Columns.Add("rldljc", typeof(decimal));
                dt.Columns.Add("jxrgjc", typeof(decimal));
                dt.Columns.Add("jxrgf", typeof(decimal));

                // Lx
                 
                // 为计费项目的替换变量加载数值
                DataRow row = dt.NewRow();
                // Inputs are copied from the quota's source columns (scrg, sccl, scjx and so on)
                // before the fee columns are zeroed below. The zeroed columns are different from
                // these, so the inputs are not lost.
                row["dorletor"] = quota["gcyl"];
                row["rgf"] = quota["scrg"];
                row["clf"] = quota["sccl"];
                row["jxf"] = quota["scjx"];
                // zjf is the sum of the three source amounts, e.g. 100 + 200 + 50 = 350; the casts
                // throw if any of them is DBNull.
                row["zjf"] = (decimal)(quota["scrg"]) + (decimal)(quota["sccl"]) + (decimal)(quota["scjx"]);
                row["wcf"] = quota["wcf"];
                row["sbf"] = quota["sbf"];
                row["zcf"] = quota["zcf"];
                row["zgj"] = quota["zgj"];
                row["gr"] = quota["gr"];
                row["rgjc"] = quota["rgjc"];
                row["cljc"] = quota["cljc"];
                row["jxjc"] = quota["jxjc"];
                row["rldljc"] = quota["rldljc"];
                row["jxrgjc"] = quota["jxrgjc"];
                row["jxrgf"] = quota["jxrgf"];
                dt.Rows.Add(row);

                // 定额合价改变，计算费用跟着改变
                quota["dj"] = 0;
                quota["hj"] = 0;
                quota["rgf"] = 0;
                quota["clf"] = 0;
                quota["jxf"] = 0;
                quota["glf"] = 0;
                quota["lr"] = 0;
                quota["gf"] = 0;
                quota["sj"] = 0;
                quota["fx"] = 0;
                DataRow zmlb = TelneLix.QuotaLib.ZmlbEnumTable.Rows.Find((byte)quota["zmlb"]);
                string zmlbName = (string)zmlb["name"];

                // Only this quota's Cost rows are used, sorted by fyxh, so every L column a
                // formula can refer to already exists when that formula runs.
                string fliterString = string.Format("zmid={0}", quota["zmid"]);
                using (DataView dv = new DataView(ds.Tables["Cost"], fliterString, "fyxh", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dv)
                {    
                    // Tokenising: spaces go, each operator and parenthesis is wrapped in ";", runs
                    // of ";" are collapsed, and the text is split. For example "(rgf+1)*2" gives
                    // ";(;rgf;+;1;);*;2" and then the tokens "", "(", "rgf", "+", "1", ")", "*",
                    // "2".
                    string strExpression = drv["jsgs"].ToString();
                    // Expression中不能含空格
                    strExpression = strExpression.Replace(" ", "");
                    // 在加减乘除和括号前后加分号，便于拆分
                    strExpression = strExpression.Replace("+", ";+;");
                    strExpression = strExpression.Replace("-", ";-;");
                    strExpression = strExpression.Replace("*", ";*;");
                    strExpression = strExpression.Replace("/", ";/;");
                    strExpression = strExpression.Replace("(", ";(;");
                    strExpression = strExpression.Replace(")", ";);");
                    // 去除多余的分号
                    while(strExpression.Contains(";;"))
                    {
                        // A loop is needed because one Replace pass turns ";;;" into ";;", not
                        // ";".
                        strExpression = strExpression.Replace(";;", ";");
                    }
                    // The empty tokens left by a leading or trailing ";" add nothing when the
                    // tokens are joined again.
                    string[] ss = strExpression.Split(';');
                    strExpression = "";
                    foreach (string s in ss)
                    {
                        string sa = s;

                        // A conditional token "cond?a:b" becomes a when cond equals the category
                        // name, otherwise b; e.g. "X?rgf:0" yields rgf for category X and 0 for
                        // any other. Operators were already split off, so each branch is a single
                        // token.
                        if (sa.Contains('?') && sa.Contains(':'))
                        {
                            string[] fms = sa.Split(new Char[] { '?', ':' });
                            sa = fms[0].Trim() == zmlbName ? fms[1].Trim() : fms[2].Trim();
                        }
                        // A bare number that matches an existing L column is read as that earlier
                        // fee, not as a constant. So "1" becomes L1 once the fee with fyxh 1 is
                        // done, and stays the literal 1 otherwise.
                        if (sa.IsNumeric())
                        {
                            // 替换含有措施费序号的字段名
                            string Lnum = "L" + sa;
                            if (dt.Columns.Contains(Lnum))
                            {
                                sa = Lnum;
                            }
                        }
                        // the expression can't start whtih a $
                        // so I append a $ before column name ahead
                        if (sa.StartsWith("$"))
                        {
                            sa = sa.Substring(1);
                        }

                        strExpression = strExpression + sa;
                    }

                    // d stays 0 when the expression fails or evaluates to DBNull, which makes that
                    // fee 0.
                    decimal d = 0;

                    try
                    {
                        // 为表达式赋值
                        dt.Columns["jsgs"].Expression = strExpression;
                        if (!Convert.IsDBNull(row["jsgs"]))
                        {
                            d = Convert.ToDecimal(row["jsgs"]);
                        }
                    }
                    catch
                    {
                        // Only the fyxh is recorded; the loop goes on with the next Cost row.
                        warnQuotaCode += string.Format("{0}{1}", warnQuotaCode == "" ? "" : "/", drv["fyxh"]);
                    }
                    finally
                    {
                        // Runs even after a failure, so fees is always written. fees = round(d ×
                        // rate / 100, 2), e.g. d = 1234.50 and rate = 8 give 98.76; a null rate
                        // gives 0.
                        decimal rate = Convert.IsDBNull(drv["rate"]) ? 0M : Convert.ToDecimal(drv["rate"]);
                        drv["fees"] = decimal.Round(d * rate / 100, 2, MidpointRounding.AwayFromZero);
                    }

                    // When the Cost row's code names a column of the quota table, the fee is added
                    // to it. Several Cost rows with the same code therefore accumulate into one
                    // column.
                    string fyCode = Convert.ToString(drv["code"]);
                    if( quota.Table.Columns.Contains(fyCode) )
                    {
                        quota[fyCode] = (decimal)quota[fyCode] + (decimal)drv["fees"];
                    }

                    // 为临时表扩充列，并写入计费结果用于合价计算
                    string strColumn = string.Format("L{0}", drv["fyxh"]);
                    // Each fyxh becomes a column name, so two Cost rows of one quota with the same
                    // fyxh would make Columns.Add throw.
                    dt.Columns.Add(strColumn, typeof(decimal));
                    dt.Rows[0][strColumn] = drv["fees"];
                }
            }

            // Flags the owning list row through the ListQuota relation, so QdGather re-sums it,
            // and marks that analysis must be redone.
            DataRow parentRow = quota.GetParentRow("ListQuota");
            parentRow["gather"] = true;
            NeedAnalyse = true;

            // 计算完成，恢复加载触发器
            Ds.Tables["Cost"].ColumnChanged += new DataColumnChangeEventHandler(CostColumn_Changed);

            // The collected failures are reported together in one message box after the handler is
            // attached again.
            if (warnQuotaCode != "")
            {
                string msg = "     下列行的计算公式中存在错误：" + warnQuotaCode + "\r\n请检查或咨询开发商。";
                MessageBox.Show(msg, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// 调整时在 Change 事件中检查用
        /// </summary>
        /// <param name="quota"></param>
        /// <param name="_rgf"></param>
        /// <param name="_clf"></param>
        /// <param name="_jxf"></param>
        public void CalcCostForAdjust(DataRow quota, decimal _rgf, decimal _clf, decimal _jxf)
        {
            // Same detach as in CalcCost, for the same reason.
            Ds.Tables["Cost"].ColumnChanged -= new DataColumnChangeEventHandler(CostColumn_Changed);
            using (DataTable dt = new DataTable())
            {
                // 为计费项目的替换变量生成表架构
                dt.Columns.Add("jsgs", typeof(decimal));
                dt.Columns.Add("dorletor", typeof(decimal));
                dt.Columns.Add("rgf", typeof(decimal));
                dt.Columns.Add("clf", typeof(decimal));
                dt.Columns.Add("jxf", typeof(decimal));
                dt.Columns.Add("zjf", typeof(decimal));
                dt.Columns.Add("wcf", typeof(decimal));
                dt.Columns.Add("sbf", typeof(decimal));
                dt.Columns.Add("zcf", typeof(decimal));
                dt.Columns.Add("zgj", typeof(decimal));
                dt.Columns.Add("gr", typeof(decimal));
                dt.Columns.Add("rgjc", typeof(decimal));
                dt.Columns.Add("cljc", typeof(decimal));
                dt.Columns.Add("jxjc", typeof(decimal));
                dt.Columns.Add("rldljc", typeof(decimal));
                dt.Columns.Add("jxrgjc", typeof(decimal));
                dt.Columns.Add("jxrgf", typeof(decimal));

                // Lx
                 
                // 为计费项目的替换变量加载数值
                DataRow row = dt.NewRow();
                // Only the three amounts passed in drive this pass; every other variable is 0, so
                // formula terms that use them add nothing.
                row["dorletor"] = 1; // quota["gcyl"]由定额的调整系数算出，这儿是1
                row["rgf"] = _rgf;
                row["clf"] = _clf;
                row["jxf"] = _jxf;
                row["zjf"] = _rgf + _clf + _jxf; // quota中相关字段未写入，直接使用变量计算，下行亦同
                row["wcf"] = 0;
                row["sbf"] = 0;
                row["zcf"] = 0;
                row["zgj"] = 0;
                row["gr"] = 0;
                row["rgjc"] = 0;
                row["cljc"] = 0;
                row["jxjc"] = 0;
                row["rldljc"] = 0;
                row["jxrgjc"] = 0;
                row["jxrgf"] = 0;
                dt.Rows.Add(row);

                // 检查政策调整定额时， CostColumn_Changed 时重算，加载到 quota 中
                DataRow zmlb = TelneLix.QuotaLib.ZmlbEnumTable.Rows.Find((byte)quota["zmlb"]);
                string zmlbName = (string)zmlb["name"];

                string fliterString = string.Format("zmid={0}", quota["zmid"]);
                using (DataView dv = new DataView(ds.Tables["Cost"], fliterString, "fyxh", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dv)
                {
                    string strExpression = drv["jsgs"].ToString();
                    // Expression中不能含空格
                    strExpression = strExpression.Replace(" ", "");
                    // 在加减乘除和括号前后加分号，便于拆分
                    strExpression = strExpression.Replace("+", ";+;");
                    strExpression = strExpression.Replace("-", ";-;");
                    strExpression = strExpression.Replace("*", ";*;");
                    strExpression = strExpression.Replace("/", ";/;");
                    strExpression = strExpression.Replace("(", ";(;");
                    strExpression = strExpression.Replace(")", ";);");
                    // 去除多余的分号
                    while(strExpression.Contains(";;"))
                    {
                        strExpression = strExpression.Replace(";;", ";");
                    }
                    string[] ss = strExpression.Split(';');
                    strExpression = "";
                    foreach (string s in ss)
                    {
                        string sa = s;

                        if (sa.Contains('?') && sa.Contains(':'))
                        {
                            string[] fms = sa.Split(new Char[] { '?', ':' });
                            sa = fms[0].Trim() == zmlbName ? fms[1].Trim() : fms[2].Trim();
                        }
                        if (sa.IsNumeric())
                        {
                            // 替换含有措施费序号的字段名
                            string Lnum = "L" + sa;
                            if (dt.Columns.Contains(Lnum))
                            {
                                sa = Lnum;
                            }
                        }
                        if (sa.StartsWith("$"))
                        {
                            sa = sa.Substring(1);
                        }

                        strExpression = strExpression + sa;
                    }

                    decimal d = 0;
                    // fee is only this pass's increment: it is added onto the existing fees, and
                    // only fee goes into the L column. Later formulas therefore see just the
                    // adjustment part.
                    decimal fee = 0;

                    try
                    {
                        // 为表达式赋值
                        dt.Columns["jsgs"].Expression = strExpression;
                        if (!Convert.IsDBNull(row["jsgs"]))
                        {
                            d = Convert.ToDecimal(row["jsgs"]);
                        }
                    }
                    catch { }
                    finally
                    {
                        // A failed formula is skipped silently here, so d stays 0 and fee is 0.
                        // The (decimal) cast on fees throws if that column is DBNull.
                        decimal rate = Convert.IsDBNull(drv["rate"]) ? 0M : Convert.ToDecimal(drv["rate"]);
                        fee = decimal.Round(d * rate / 100, 2, MidpointRounding.AwayFromZero);
                        drv["fees"] = (decimal)drv["fees"] + fee;
                    }

                    // The code is lower-cased before the dj/hj comparison below, so "DJ" or "Hj"
                    // is treated the same as "dj" or "hj".
                    string fyCode = Convert.ToString(drv["code"]).ToLower();
                    if (quota.Table.Columns.Contains(fyCode))
                    {
                        // dj and hj just get the increment. Any other column is first multiplied
                        // by gcyl and rounded, then the increment is added, e.g. rgf 10, gcyl 3,
                        // fee 1.5 gives 31.50.
                        if (fyCode == "dj" || fyCode == "hj")
                        {
                            quota[fyCode] = (decimal)quota[fyCode] + fee;
                        }
                        else
                        {
                            quota[fyCode] = decimal.Round((decimal)quota[fyCode] * (decimal)quota["gcyl"], 2, MidpointRounding.AwayFromZero) + fee;
                        }
                    }

                    // 为临时表扩充列，并写入计费结果用于合价计算
                    string strColumn = string.Format("L{0}", drv["fyxh"]);
                    dt.Columns.Add(strColumn, typeof(decimal));
                    dt.Rows[0][strColumn] = fee;
                }
            }
            // 计算完成，恢复加载触发器
            Ds.Tables["Cost"].ColumnChanged += new DataColumnChangeEventHandler(CostColumn_Changed);
        }
        #endregion

        #region 清单汇总和计算规费

        /// <summary>
        /// Runs in three stages: flagged list rows are re-summed from their quotas, flagged
        /// separate rows from their lists, and then the separate rows are totalled into the
        /// document properties. The stages must run in this order, because each stage reads the
        /// previous stage's results.
        /// </summary>
        public void QdGather() 
        {
            using(DataView gatherView = new DataView(ds.Tables["List"], "gather=true", "", DataViewRowState.CurrentRows))
            foreach (DataRowView drGatherView in gatherView)
            {
                // The parent separate row is fetched first so it can be flagged once this list row
                // is summed.
                DataRow parentRow = drGatherView.Row.GetParentRow("SeparateList");
                decimal gcyl = 0M;
                decimal rgf = 0M;
                decimal clf = 0M;
                decimal jxf = 0M;
                decimal glf = 0M;
                decimal lr = 0M;
                decimal gf = 0M;
                decimal sj = 0M;
                decimal fx = 0M;
                decimal wcf = 0M;
                decimal sbf = 0M;
                decimal zcf = 0M;
                decimal zgj = 0M;
                decimal gr = 0M;
                decimal rgjc = 0M;
                decimal cljc = 0M;
                decimal jxjc = 0M;
                decimal rldljc = 0M;
                decimal jxrgjc = 0M;
                decimal jxrgf = 0M;
                using (DataView quotaView = drGatherView.CreateChildView("ListQuota"))
                {
                    quotaView.RowStateFilter = DataViewRowState.CurrentRows;

                    foreach (DataRowView drQuotaView in quotaView)
                    {
                        // Each quota's gcyl scales its per-unit values. For adjustment quotas
                        // (tzxm), the eight main fees are taken as they stand, but wcf through
                        // jxrgf are still multiplied by gcyl.
                        gcyl = (decimal)drQuotaView["gcyl"];
                        if ((bool)drQuotaView["tzxm"])
                        {
                            // 调整项目正常做法是在调整子目中录入调增或调减含量，
                            // 但这里现在无法处理调增0含量（因归到被调整子目）的情况，
                            // 所以只能：比如调整分部分项定额时，录入被调子目*0的工作量
                            rgf += (decimal)drQuotaView["rgf"];
                            clf += (decimal)drQuotaView["clf"];
                            jxf += (decimal)drQuotaView["jxf"];
                            glf += (decimal)drQuotaView["glf"];
                            lr += (decimal)drQuotaView["lr"];
                            gf += (decimal)drQuotaView["gf"];
                            sj += (decimal)drQuotaView["sj"];
                            fx += (decimal)drQuotaView["fx"];
                        }
                        else
                        {
                            // Non-adjustment quotas hold per-unit fees, so they are multiplied by
                            // the quantity, e.g. rgf 12.5 × gcyl 4 adds 50.
                            rgf += (decimal)drQuotaView["rgf"] * gcyl;
                            clf += (decimal)drQuotaView["clf"] * gcyl;
                            jxf += (decimal)drQuotaView["jxf"] * gcyl;
                            glf += (decimal)drQuotaView["glf"] * gcyl;
                            lr += (decimal)drQuotaView["lr"] * gcyl;
                            gf += (decimal)drQuotaView["gf"] * gcyl;
                            sj += (decimal)drQuotaView["sj"] * gcyl;
                            fx += (decimal)drQuotaView["fx"] * gcyl;
                        }
                        // These amounts are scaled for every quota, adjustment or not.
                        wcf += (decimal)drQuotaView["wcf"] * gcyl;
                        sbf += (decimal)drQuotaView["sbf"] * gcyl;
                        zcf += (decimal)drQuotaView["zcf"] * gcyl;
                        zgj += (decimal)drQuotaView["zgj"] * gcyl;
                        gr += (decimal)drQuotaView["gr"] * gcyl;
                        rgjc += (decimal)drQuotaView["rgjc"] * gcyl;
                        cljc += (decimal)drQuotaView["cljc"] * gcyl;
                        jxjc += (decimal)drQuotaView["jxjc"] * gcyl;
                        rldljc += (decimal)drQuotaView["rldljc"] * gcyl;
                        jxrgjc += (decimal)drQuotaView["jxrgjc"] * gcyl;
                        jxrgf += (decimal)drQuotaView["jxrgf"] * gcyl;
                    }
                }

                // The sums are stored rounded to 2 places, except gr, which keeps 4.
                drGatherView["rgf"] = decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
                drGatherView["clf"] = decimal.Round(clf, 2, MidpointRounding.AwayFromZero);
                drGatherView["jxf"] = decimal.Round(jxf, 2, MidpointRounding.AwayFromZero);
                drGatherView["glf"] = decimal.Round(glf, 2, MidpointRounding.AwayFromZero);
                drGatherView["lr"] = decimal.Round(lr, 2, MidpointRounding.AwayFromZero);
                drGatherView["gf"] = decimal.Round(gf, 2, MidpointRounding.AwayFromZero);
                drGatherView["sj"] = decimal.Round(sj, 2, MidpointRounding.AwayFromZero);
                drGatherView["fx"] = decimal.Round(fx, 2, MidpointRounding.AwayFromZero);
                drGatherView["wcf"] = decimal.Round(wcf, 2, MidpointRounding.AwayFromZero);
                drGatherView["sbf"] = decimal.Round(sbf, 2, MidpointRounding.AwayFromZero);
                drGatherView["zcf"] = decimal.Round(zcf, 2, MidpointRounding.AwayFromZero);
                drGatherView["zgj"] = decimal.Round(zgj, 2, MidpointRounding.AwayFromZero);
                drGatherView["gr"] = decimal.Round(gr, 4, MidpointRounding.AwayFromZero);
                drGatherView["rgjc"] = decimal.Round(rgjc, 2, MidpointRounding.AwayFromZero);
                drGatherView["cljc"] = decimal.Round(cljc, 2, MidpointRounding.AwayFromZero);
                drGatherView["jxjc"] = decimal.Round(jxjc, 2, MidpointRounding.AwayFromZero);
                drGatherView["rldljc"] = decimal.Round(rldljc, 2, MidpointRounding.AwayFromZero);
                drGatherView["jxrgjc"] = decimal.Round(jxrgjc, 2, MidpointRounding.AwayFromZero);
                drGatherView["jxrgf"] = decimal.Round(jxrgf, 2, MidpointRounding.AwayFromZero);
                // gcyl is reused from here on for the list row's own quantity.
                gcyl = (decimal)drGatherView["gcyl"];

                if (gcyl != 0M)
                {
                    // The unit price is the sum of each fee divided by quantity and rounded
                    // separately, and hj is that price times quantity. For example gcyl 3 with rgf
                    // 10 and clf 10 gives dj = 3.33 + 3.33 = 6.66 and hj = 19.98, not 20.00.
                    drGatherView["dj"] = decimal.Round((decimal)drGatherView["rgf"] / gcyl, 2, MidpointRounding.AwayFromZero) +
                        decimal.Round((decimal)drGatherView["clf"] / gcyl, 2, MidpointRounding.AwayFromZero) +
                        decimal.Round((decimal)drGatherView["jxf"] / gcyl, 2, MidpointRounding.AwayFromZero) +
                        decimal.Round((decimal)drGatherView["glf"] / gcyl, 2, MidpointRounding.AwayFromZero) +
                        decimal.Round((decimal)drGatherView["lr"] / gcyl, 2, MidpointRounding.AwayFromZero) +
                        decimal.Round((decimal)drGatherView["gf"] / gcyl, 2, MidpointRounding.AwayFromZero) +
                        decimal.Round((decimal)drGatherView["sj"] / gcyl, 2, MidpointRounding.AwayFromZero) +
                        decimal.Round((decimal)drGatherView["fx"] / gcyl, 2, MidpointRounding.AwayFromZero);
                    drGatherView["hj"] = decimal.Round((decimal)drGatherView["dj"] * gcyl, 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    drGatherView["dj"] = 0M;
                    // With zero quantity no unit price can be formed, so dj is 0 and hj is the
                    // unrounded fee sums added up and rounded once.
                    drGatherView["hj"] = decimal.Round(rgf + clf + jxf + glf + lr + gf + sj + fx, 2, MidpointRounding.AwayFromZero);
                }

                // Clearing the flag keeps this row out of later gathers until CalcCost sets it
                // again.
                drGatherView["gather"] = false;

                parentRow["gather"] = true;
            }
            // Separate rows add up their child list rows' already-rounded values without rounding
            // again; hj is the sum of the eight fee columns.
            using (DataView gatherView = new DataView(ds.Tables["Separate"], "gather=true", "", DataViewRowState.CurrentRows))
                foreach (DataRowView drGatherView in gatherView)
                {
                    decimal rgf = 0M;
                    decimal clf = 0M;
                    decimal jxf = 0M;
                    decimal glf = 0M;
                    decimal lr = 0M;
                    decimal gf = 0M;
                    decimal sj = 0M;
                    decimal fx = 0M;
                    decimal wcf = 0M;
                    decimal sbf = 0M;
                    decimal zcf = 0M;
                    decimal zgj = 0M;
                    decimal gr = 0M;
                    decimal rgjc = 0M;
                    decimal cljc = 0M;
                    decimal jxjc = 0M;
                    decimal rldljc = 0M;
                    decimal jxrgjc = 0M;
                    decimal jxrgf = 0M;
                    using (DataView listView = drGatherView.CreateChildView("SeparateList"))
                    {
                        foreach (DataRowView drListView in listView)
                        {
                            rgf += (decimal)drListView["rgf"];
                            clf += (decimal)drListView["clf"];
                            jxf += (decimal)drListView["jxf"];
                            glf += (decimal)drListView["glf"];
                            lr += (decimal)drListView["lr"];
                            gf += (decimal)drListView["gf"];
                            sj += (decimal)drListView["sj"];
                            fx += (decimal)drListView["fx"];
                            wcf += (decimal)drListView["wcf"];
                            sbf += (decimal)drListView["sbf"];
                            zcf += (decimal)drListView["zcf"];
                            zgj += (decimal)drListView["zgj"];
                            gr += (decimal)drListView["gr"];
                            rgjc += (decimal)drListView["rgjc"];
                            cljc += (decimal)drListView["cljc"];
                            jxjc += (decimal)drListView["jxjc"];
                            rldljc += (decimal)drListView["rldljc"];
                            jxrgjc += (decimal)drListView["jxrgjc"];
                            jxrgf += (decimal)drListView["jxrgf"];
                        }
                    }
                    drGatherView["rgf"] = rgf;
                    drGatherView["clf"] = clf;
                    drGatherView["jxf"] = jxf;
                    drGatherView["glf"] = glf;
                    drGatherView["lr"] = lr;
                    drGatherView["gf"] = gf;
                    drGatherView["sj"] = sj;
                    drGatherView["fx"] = fx;
                    drGatherView["hj"] = rgf + clf + jxf + glf + lr + gf + sj + fx;
                    drGatherView["wcf"] = wcf;
                    drGatherView["sbf"] = sbf;
                    drGatherView["zcf"] = zcf;
                    drGatherView["zgj"] = zgj;
                    drGatherView["gr"] = gr;
                    drGatherView["rgjc"] = rgjc;
                    drGatherView["cljc"] = cljc;
                    drGatherView["jxjc"] = jxjc;
                    drGatherView["rldljc"] = rldljc;
                    drGatherView["jxrgjc"] = jxrgjc;
                    drGatherView["jxrgf"] = jxrgf;
                    drGatherView["gather"] = false;
                }

            // Project totals come only from non-adjustment separate rows; their hj values add up
            // to the list total Qdf.
            decimal qdhzzj = 0M;
            decimal rgf_s = 0M;
            decimal clf_s = 0M;
            decimal jxf_s = 0M;
            decimal glf_s = 0M;
            decimal lr_s = 0M;
            decimal gf_s = 0M;
            decimal sj_s =0M;
            decimal fx_s = 0M;
            decimal wcf_s = 0M;
            decimal sbf_s = 0M;
            decimal zcf_s = 0M;
            decimal zgj_s = 0M;
            decimal gr_s = 0M;
            decimal rgjc_s = 0M;
            decimal cljc_s = 0M;
            decimal jxjc_s = 0M;
            decimal rldljc_s =0M;
            decimal jxrgjc_s = 0M;
            decimal jxrgf_s = 0M;
            using (DataView separateView = new DataView(ds.Tables["Separate"], "tzxm=false", "", DataViewRowState.CurrentRows))
                foreach (DataRowView drSepView in separateView)
                {
                    rgf_s += (decimal)drSepView["rgf"];
                    clf_s += (decimal)drSepView["clf"];
                    jxf_s += (decimal)drSepView["jxf"];
                    glf_s += (decimal)drSepView["glf"];
                    lr_s += (decimal)drSepView["lr"];
                    gf_s += (decimal)drSepView["gf"];
                    sj_s += (decimal)drSepView["sj"];
                    fx_s += (decimal)drSepView["fx"];
                    qdhzzj += (decimal)drSepView["hj"];

                    wcf_s += (decimal)drSepView["wcf"];
                    sbf_s += (decimal)drSepView["sbf"];
                    zcf_s += (decimal)drSepView["zcf"];
                    zgj_s += (decimal)drSepView["zgj"];
                    gr_s += (decimal)drSepView["gr"];
                    rgjc_s += (decimal)drSepView["rgjc"];
                    cljc_s += (decimal)drSepView["cljc"];
                    jxjc_s += (decimal)drSepView["jxjc"];
                    rldljc_s += (decimal)drSepView["rldljc"];
                    jxrgjc_s += (decimal)drSepView["jxrgjc"];
                    jxrgf_s += (decimal)drSepView["jxrgf"];
                }

            decimal jbjfzjS = 0M;
            // The hj of adjustment separate rows (tzxm = true) is summed on its own and becomes
            // Csf2.
            using (DataView adjustView = new DataView(ds.Tables["Separate"], "tzxm=true", "", DataViewRowState.CurrentRows))
                foreach (DataRowView drAdjView in adjustView)
                {
                    jbjfzjS += (decimal)drAdjView["hj"];
                }

            Rgf = rgf_s;
            Clf = clf_s;
            Jxf = jxf_s;
            Glf = glf_s;
            Lr = lr_s;
            Gf = gf_s;
            Sj = sj_s;
            Fx = fx_s;
            Wcf = wcf_s;
            Sbf = sbf_s;
            Zcf = zcf_s;
            Zgj = zgj_s;
            Gr = gr_s;
            Rgjc = rgjc_s;
            Cljc = cljc_s;
            Jxjc = jxjc_s;
            Rldljc = rldljc_s;
            Jxrgjc = jxrgjc_s;
            Jxrgf = jxrgf_s;
            Qdf = qdhzzj;
            Csf2 = jbjfzjS;
            // Csf1 is read as it stands and is not recomputed here.
            Csf = Csf1 + Csf2;
            // Qdrj is taken from the properties just set: labour plus machinery.
            Qdrj = Rgf + Jxf;
        }
        #endregion

        /// <summary>
        /// Sums, over Combine rows with isjg set, round(scjg × qty, 2). qty is clyl when jgyl is 0,
        /// otherwise the smaller of clyl and jgyl; e.g. clyl 5, jgyl 3, scjg 12.5 gives 37.50.
        /// </summary>
        public void CalcJgf()
        {
            decimal jgs = 0;
            using (DataView dv = new DataView(Ds.Tables["Combine"], "isjg = true", "", DataViewRowState.CurrentRows))
            {
                decimal jgyl;
                foreach (DataRowView drv in dv)
                {
                    jgyl = (decimal)drv["jgyl"];
                    if (jgyl == 0)
                    {
                        jgyl = (decimal)drv["clyl"];
                    }
                    else
                    {
                        jgyl = Math.Min((decimal)drv["clyl"], jgyl);
                    }

                    // Each row is rounded before adding, so the total can differ from rounding the
                    // sum once.
                    jgs += decimal.Round((decimal)drv["scjg"] * jgyl, 2, MidpointRounding.AwayFromZero);
                }
            }

            Jgf = jgs;
        }

        /// <summary>
        /// Full recalculation in a fixed order. All quotas are done first, then adjustment quotas,
        /// then the gather, analysis, measures, Jgf, other fees and the collect table. Progress
        /// events report 0 to 50 over the quotas, then 60, 70, 80, 90 and 100.
        /// </summary>
        public void WholeCalc()
        {
            if (ProgressBarEvent != null) { ProgressBarEvent(true, 100, 0, "完全运算："); }
            using (DataView dvQuota = new DataView(ds.Tables["Quota"], "", "", DataViewRowState.CurrentRows))
            {
                int z = 0;
                foreach (DataRowView drQuota in dvQuota)
                {
                    CalcGeneralQuota(drQuota.Row);
                    z++;
                    // Integer division, so 4 quotas report 12, 25, 37, 50. Count cannot be 0 here,
                    // because the loop body runs only when rows exist.
                    int e = Convert.ToInt32((50 * z) / dvQuota.Count);
                    if (ProgressBarEvent != null) { ProgressBarEvent(true, 100, e, "完全运算："); }
                }
            }

            // Adjustment quotas run after every general quota has been calculated once.
            using (DataView dvQuota = new DataView(ds.Tables["Quota"], "tzxm = true", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drQuota in dvQuota)
                {
                    CalcAdjustQuota(drQuota.Row);
                }
            }
            if (ProgressBarEvent != null) { ProgressBarEvent(true, 100, 60, "完全运算："); }
            // 套定额做好后就需进行一次清单汇总，否则分析界面看的是生成的用于报审的分部分项，内容是空的。
            QdGather();
            if (ProgressBarEvent != null) { ProgressBarEvent(true, 100, 70, "完全运算："); }
            //分析
            Analyse();
            // CalcMeasure and CalcJgf both run before the collect table is built, so CalcCollect
            // sees their results.
            if (ProgressBarEvent != null) { ProgressBarEvent(true, 100, 80, "完全运算："); }
            // 材料计算
            CalcMeasure();
            //生成预算价
            CalcJgf();
            CalcOther();
            if (ProgressBarEvent != null) { ProgressBarEvent(true, 100, 90, "完全运算："); }
            // 生成造价
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            CalcCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
            // The false flag ends the progress display.
            if (ProgressBarEvent != null) { ProgressBarEvent(false, 100, 100, "完全运算："); }
        }
        
        #region 定位Row
        /// <summary>
        /// 根据fbid返回分部视图行
        /// </summary>
        /// <param name="fbid"></param>
        /// <returns></returns>
        public DataRow GetSeparateRow(int fbid)
        {
            // Rows.Find needs the table's primary key and returns null when no row has that key.
            return ds.Tables["Separate"].Rows.Find(fbid);
        }

        /// <summary>
        /// 根据qdid返回清单表行
        /// </summary>
        /// <param name="qdid"></param>
        /// <returns></returns>
        public DataRow GetListRow(int qdid)
        {
            return ds.Tables["List"].Rows.Find(qdid);
        }

        /// <summary>
        /// 根据zmid返回定额表行
        /// </summary>
        /// <param name="zmid"></param>
        /// <returns></returns>
        public DataRow GetQuotaRow(int zmid)
        {
            return ds.Tables["Quota"].Rows.Find(zmid);
        }

        /// <summary>
        /// 结合视图行定位到分部/清单/子目行
        /// </summary>
        /// <param name="slqDispRow">分部/清单/子目的的视图行</param>
        /// <returns></returns>
        public DataRow GetSlqDataRow(DataRowView slqDispRow)
        {
            // band selects the table: 0 Separate, 1 List, 2 Quota. Any other value throws
            // IndexOutOfRangeException.
            string[] slqBandName = {"Separate", "List", "Quota"};
            byte slqBand = (byte)slqDispRow["band"];
            int slqId = (int)slqDispRow["id"];
            return ds.Tables[slqBandName[slqBand]].Rows.Find(slqId);
        }

        /// <summary>
        /// 根据dtid返回工料机表行
        /// </summary>
        /// <param name="dtid"></param>
        /// <returns></returns>
        public DataRow GetDetailRow(int dtid)
        {
            return ds.Tables["Detail"].Rows.Find(dtid);
        }

        /// <summary>
        /// 根据rsid返回材料表行
        /// </summary>
        /// <param name="rsid"></param>
        /// <returns></returns>
        public DataRow GetResolveRow(int rsid)
        {
            return ds.Tables["Resolve"].Rows.Find(rsid);
        }

        #endregion 定位Row

        /// <summary>
        /// Normalises edited Measure values and recalculates measures after relevant edits. It
        /// detaches itself first, so its own writes do not call it again.
        /// </summary>
        private void MeasureColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row == null) return;
            Ds.Tables["Measure"].ColumnChanged -= new DataColumnChangeEventHandler(MeasureColumn_Changed);

            if (e.Column.ColumnName == "mc" || e.Column.ColumnName == "dw"
                || e.Column.ColumnName == "gs" || e.Column.ColumnName == "beiz")
            {
                // Text columns get "" in place of a null proposed value.
                if (e.ProposedValue == null)
                {
                    e.Row[e.Column] = "";
                }
            }
            else if (e.Column.ColumnName == "bl")
            {
                // A DBNull ratio is replaced with 0 so later arithmetic has a number.
                if (Convert.IsDBNull(e.ProposedValue))
                {
                    e.Row[e.Column] = 0;
                }
            }

            // A changed formula (gs) or ratio (bl) triggers a full CalcMeasure.
            if (e.Column.ColumnName == "gs" || e.Column.ColumnName == "bl")
            {
                CalcMeasure();
            }
            else if (e.Column.ColumnName == "aqwm")
            {
                // When a row is locked, aqwm is cleared on every other row the view returns, so that
                // at most one row keeps the lock.
                if ((bool)e.Row["aqwm"])
                {
                    // 默认锁定行唯一
                    foreach (DataRowView drv in new DataView(Ds.Tables["Measure"], "aqwm = true", "", DataViewRowState.CurrentRows))
                    {
                        // The row that was just locked is skipped, so it keeps its own true value.
                        if (drv.Row != e.Row)
                        {
                            drv["aqwm"] = false;
                        }
                    }
                }

                // 根据是否锁定的变化，重新计算损耗(实际量)
                CalcMeasure();
            }

            // Reattached only at the end, once every write above is done.
            Ds.Tables["Measure"].ColumnChanged += new DataColumnChangeEventHandler(MeasureColumn_Changed);
        }

        /// <summary>
        /// Inserts a new Measure row right after the given one, or appends it when measure is null,
        /// and returns the row. The numbering assumes csxh runs 1, 2, 3 … without gaps.
        /// </summary>
        public DataRow AddMeasure(DataRow measure)
        {
            // Detached so that shifting csxh and adding the row do not run MeasureColumn_Changed
            // and CalcMeasure.
            ds.Tables["Measure"].ColumnChanged -= new DataColumnChangeEventHandler(MeasureColumn_Changed);
            int index;
            if (measure != null)
            {
                // Rows after the insertion point move down by one, e.g. inserting after csxh 3
                // turns 4 and 5 into 5 and 6.
                index = (int)measure["csxh"];
                // 调整其余项目的序号
                using (DataView dv = new DataView(Ds.Tables["Measure"], string.Format("csxh > {0}", index), "csxh", DataViewRowState.CurrentRows))
                    foreach (DataRowView drv in dv)
                    {
                        drv["csxh"] = (int)drv["csxh"] + 1;
                    }
            }
            else
            {
                using (DataView dv = new DataView(Ds.Tables["Measure"], "", "", DataViewRowState.CurrentRows))
                {
                    // When appending, the new number is the current row count plus one, e.g. 5
                    // rows give csxh 6.
                    index = dv.Count;
                }
            }

            DataRow newMeasure = ds.Tables["Measure"].NewRow();

            // In the insert case this fills the gap left by the shift, e.g. 4.
            newMeasure["csxh"] = index + 1;

            ds.Tables["Measure"].Rows.Add(newMeasure);

            ds.Tables["Measure"].ColumnChanged += new DataColumnChangeEventHandler(MeasureColumn_Changed);
            return newMeasure;
        }
    }
}
