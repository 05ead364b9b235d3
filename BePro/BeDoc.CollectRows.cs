/*
 * Evaluates and maintains a tree of fee rows in the "Collect" table of Ds. Rows are linked by dady
 * (the parent's fyid) and ordered by fyxh within each type, so each row has a dotted position such
 * as "2.1". RecursiveCollect walks the tree depth-first and hands each row to CalcCollectRow.
 * CalcCollectRow evaluates the row's jsgs formula against the single-row "calculate" table and
 * stores the result back as new columns, so later formulas can refer to earlier rows. The edit
 * methods detach CollectColumn_Changed and renumber fyxh. Some also record positions before and
 * after the edit to rewrite the numeric references in formulas. Each then calls OrderCollect and
 * SummaryCollect before reattaching the handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TelneLix;

namespace BePro
{
    partial class BeDoc
    {
        #region 设置接口
        #endregion

        /// <summary>
        /// Returns the total of the direct children of dady. Each child's own subtree is computed
        /// first, so the child's columns already exist in calculate when its parent's formula runs.
        /// </summary>
        private decimal RecursiveCollect(DataRow summary, int dady, DataTable calculate)
        {
            Decimal totalFee = 0, nextFeeTotal = 0;
            // A summary row from any table other than "Data" selects rows with an empty type, the
            // same set that CollectFormulaKeys treats as the summary classification.
            string type = summary.Table.TableName == "Data" ? (string)summary["type"] : "";
            string filter = string.Format("type='{0}' And dady={1}", type, dady);
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw)
                {
                    // Recursion runs even for rows whose isxs flag is set, so their descendants
                    // are still calculated and registered in calculate.
                    nextFeeTotal = RecursiveCollect(summary, (int)row["fyid"], calculate);
                    if ((Boolean)row["isxs"])   //显示值为真则直接取计算值
                    {
                        // When isxs is true the stored fees value is taken as is and the formula
                        // is not evaluated.
                        totalFee += (Decimal)row["fees"];
                    }
                    else
                    {
                        totalFee += CalcCollectRow(summary, row, nextFeeTotal, calculate);
                    }
                }                
            }
            return totalFee;
        }
        private decimal CalcCollectRow(DataRow summary, DataRowView collect, decimal nextFeeTotal, DataTable calculate)
        {
            Decimal fee = 0;
            // Null jsgs and rate are written back into the row as "" and 0, so the casts below
            // cannot fail on DBNull.
            if (Convert.IsDBNull(collect["jsgs"])) collect["jsgs"] = "";
            if (Convert.IsDBNull(collect["rate"])) collect["rate"] = 0;
            string expression = ((string)collect["jsgs"]).Trim();
            // With an empty formula the row's base is the sum of its children, passed in by
            // RecursiveCollect.
            if (expression == "") fee = nextFeeTotal;       //计算公式为空，则取下级费用的累计
            else
            {
                // Operators and parentheses are wrapped in ';' so that Split yields operands and
                // operators as separate tokens; "1.2*(3)" becomes "1.2;*;;(;3;);" before the
                // doubles collapse.
                expression = expression.Replace("+", ";+;").Replace("-", ";-;").Replace("*", ";*;").Replace("/", ";/;").Replace("(", ";(;").Replace(")", ";);");
                // Collapsing ";;" leaves at most one separator between tokens. The trailing empty
                // token that remains adds nothing to the rebuilt expression.
                for (; expression.Contains(";;"); expression = expression.Replace(";;", ";")) ;
                string replacedExpression = "";
                foreach (string member in expression.Split(';'))
                {
                    string temp = member;
                    // A number is read as a row position. "1.2" becomes the column L1_2 only if
                    // that row's fee has already been registered; otherwise the token stays a
                    // plain numeric literal.
                    if (Common.IsNumeric(temp))
                    {
                        string fieldName = "L" + temp.Replace(".", "_");
                        if (calculate.Columns.Contains(fieldName)) temp = fieldName;
                    }
                    else if (temp.StartsWith("$")) temp = temp.Substring(1);    //假变量
                    else if (temp.StartsWith("#")) temp = "S_" + temp.Substring(1).Replace(".", "_"); //系统变量
                    else if (temp.StartsWith("@"))                              //子目指标变量
                    {
                        // "@x.hj" splits into the zmlb part and the quota name. A token without a
                        // dot gets an empty name and is left unchanged by the check below.
                        string[] arr = temp.Substring(1).Split('.');
                        string zmlb = arr[0];
                        string quotaName = arr.Length > 1 ? arr[1] : "";
                        byte code = QuotaLib.TranslateZmlb(zmlb);
                        // Only a positive translated code together with one of the four quota
                        // names is turned into a column; any other '@' token is passed through
                        // unchanged.
                        if (code > 0 && new string[] { "hj", "hrgf", "hclf", "hjxf" }.Contains(quotaName))
                        {
                            temp = string.Format("zmlb{0}_{1}", code, quotaName);
                            // The quota total is computed only the first time a given column is
                            // needed. Later formulas in the same calculate table reuse the stored
                            // value.
                            if (!calculate.Columns.Contains(temp))
                            {
                                calculate.Columns.Add(temp, typeof(decimal));
                                calculate.Rows[0][temp] = SummaryQuotaByFilter(string.Format("zmlb = '{0}'", code), quotaName);
                            }
                        }
                    }
                    else if (temp.Length > 5 && temp.Substring(4, 1) == ".")    //子目变量ab0100.hj
                    {
                        string dedh = temp.Substring(0, 4);
                        if (QuotaLib.IsExist(dedh))
                        {
                            string quotaName = temp.Substring(5);
                            if (new string[] { "hj", "hrgf", "hclf", "hjxf" }.Contains(quotaName))
                            {
                                temp = string.Format("Q_{0}_{1}", dedh, quotaName);
                                if (!calculate.Columns.Contains(temp))
                                {
                                    calculate.Columns.Add(temp, typeof(decimal));
                                    calculate.Rows[0][temp] = SummaryQuotaByFilter(string.Format("dedh = '{0}'", dedh), quotaName);
                                }
                            }
                        }
                    }
                    // Tokens are concatenated without separators, restoring an expression that
                    // DataColumn.Expression can parse with column names in place of variables.
                    replacedExpression += temp;
                }
                //替换后如果公式有误，进入异常环节：
                //例如公式存在$后缀，而代码中只能以$开头的假变量，则替换会造成公式异常
                try
                {
                    // calculate must hold a "formula" column and at least one row. Row 0 is the
                    // only row read, so every variable lives there as a column value.
                    calculate.Columns["formula"].Expression = replacedExpression;
                    fee = (decimal)calculate.Rows[0]["formula"];
                    collect["error"] = false;
                }
                catch
                {
                    // Any failure, such as a parse error, an unknown column or a non-decimal
                    // result, yields a base of 0 and flags the row instead of aborting the whole
                    // collection.
                    fee = 0; collect["error"] = true;
                }
            }
            // jsjs keeps the base before the rate is applied, rounded to 2 places.
            collect["jsjs"] = Decimal.Round(fee, 2, MidpointRounding.AwayFromZero);
            // rate is a percentage: a base of 1234.567 at rate 3 gives 37.03701, which is stored
            // below as 37.04.
            fee = fee * (decimal)collect["rate"] / 100;
            string summaryName = ((string)collect["code"]).Trim().ToLower();
            // Whole-unit rounding applies only to the row coded zzj when Zjqz is set and the
            // summary row comes from the "Info" table; every other case rounds to 2 places.
            int bits = summaryName == "zzj" && Zjqz && summary.Table.TableName == "Info" ? 0 : 2;

            fee = Decimal.Round(fee, bits, MidpointRounding.AwayFromZero);
            collect["fees"] = fee;
            if (summaryName != "")
            {
                // The fee is added to the summary column of the same name, so that column must
                // already hold a decimal, not DBNull.
                if (summary.Table.Columns.Contains(summaryName))
                    summary[summaryName] = (decimal)summary[summaryName] + fee;
                // Only the first row with a given code sets this column; a later row with the same
                // code leaves the existing value in calculate unchanged.
                if (!calculate.Columns.Contains(summaryName))
                {
                    calculate.Columns.Add(summaryName, typeof(decimal));
                    calculate.Rows[0][summaryName] = fee;
                }
            }
            // Registers the fee under the row's display position, "2.1" giving L2_1. This is the
            // name that numeric tokens in later formulas are matched against.
            string fieldName2 = "L" + ((string)collect["xsxh"]).Replace('.', '_');
            if (!calculate.Columns.Contains(fieldName2))
            {
                calculate.Columns.Add(fieldName2, typeof(decimal));
                calculate.Rows[0][fieldName2] = fee;
            }

            return fee;
        }

        /// <summary>
        /// Returns the distinct lower-cased non-numeric operands used in the formulas of one
        /// classification. Prefixes such as '$', '#' and '@' are kept.
        /// </summary>
        private List<string> CollectFormulaKeys(CollectClassification classification)
        {
            List<string> originKeys = new List<string>();
            // summary takes rows with an empty type; every other classification takes all typed
            // rows.
            string filter = (classification == CollectClassification.summary) ? "type=''" : "type<>''";
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw)
                {
                    // Here operators become plain separators, so only operands remain; numeric row
                    // references are dropped by the check below.
                    string expression = ((string)row["jsgs"])
                        .Trim().Replace("+", ";").Replace("-", ";").Replace("*", ";").Replace("/", ";")
                        .Replace("(", ";").Replace(")", ";");
                    for (; expression.Contains(";;"); expression = expression.Replace(";;", ";")) ;
                    foreach (string member in expression.Split(';'))
                    {
                        // Empty tokens left by leading or trailing separators are skipped.
                        if (member.Length > 0 && !Common.IsNumeric(member))
                        {
                            string memberLow = member.ToLower();
                            if (!originKeys.Contains(memberLow))
                            {
                                originKeys.Add(memberLow);
                            }
                        }
                    }
                }
            }
            return originKeys;
        }

        private void CalcFcsz()
        {
            decimal sum = 0;
            // Only Combine rows with clbz=3, equal scjg and cljg, and a nonzero clyl contribute.
            using (DataView vw = new DataView(Ds.Tables["Combine"], "clbz=3 AND scjg=cljg AND clyl<>0",
                "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw)
                {
                    decimal taxRate = TaxRate((string)row["clmc"]);
                    // Each contribution is cljg times clyl times the rate TaxRate returns for the
                    // row's clmc.
                    sum += (decimal)row["cljg"] * (decimal)row["clyl"] * taxRate;
                }
            }
            Fcsz = Decimal.Round(sum, 2, MidpointRounding.AwayFromZero);
        }

        //=================================
        public DataRow AddCollectRow(DataRow current)
        {
            // The handler is detached so that the fyxh and jsgs writes below do not trigger
            // CollectColumn_Changed; it is reattached at the end.
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            //记录变化
            Dictionary<int, string> chronicler = new Dictionary<int, string>();     //前编号fyid:xsxh
            Dictionary<string, string> translator = new Dictionary<string, string>();   //翻译表xsxh:newxsxh
            string type = (string)current["type"];
            int fyxh = (int)current["fyxh"];
            int dady = (int)current["dady"];
            // Records the dotted position of every row of this type, starting at the roots (dady
            // 0), keyed by fyid.
            RecordXsxhBeforeEdit(type, 0, "", chronicler);
            //记录变化
            string filter = string.Format("type='{0}' And dady={1} And fyxh>{2}",
                type, dady, fyxh);
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                // Later siblings shift up by one to free position fyxh+1 for the new row.
                foreach (DataRowView row in vw) row["fyxh"] = (int)row["fyxh"] + 1;
            }
            DataRow appendRow = Ds.Tables["Collect"].NewRow();
            appendRow["type"] = type;
            appendRow["fyxh"] = fyxh + 1;
            appendRow["dady"] = dady;
            appendRow["isdy"] = true;
            Ds.Tables["Collect"].Rows.Add(appendRow);
            //记录变化
            RecordXsxhAfterEdit(type, 0, "", chronicler);
            foreach (System.Collections.Generic.KeyValuePair<int, string> pair in chronicler)
            {
                string[] arr = pair.Value.Split(':');
                // translator maps old positions to new ones. With siblings 1,2,3 and an insert
                // after 1, it holds "2"→"3", "3"→"4", "2.1"→"3.1" and "0"→"2".
                translator.Add(arr[0], arr[1]);
            }
            // translator["0"] is the new row's position, passed so that formulas summing its
            // neighbours can be extended to include it.
            TransformCollectXsxh(type, 0, translator, translator["0"]);
            //记录变化
            OrderCollect(type, 0, "", 0);
            SummaryCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
            return appendRow;
        }
        /// <summary>
        /// Appends the new row as the last child of current. Existing positions do not change, so
        /// no formula remapping is needed.
        /// </summary>
        public DataRow AddCollectSubRow(DataRow current)
        {
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            string type = (string)current["type"];
            int fyid = (int)current["fyid"];

            int subCount = 0;
            // Counts current rows under this parent regardless of type. The new fyxh is count+1,
            // which assumes the children are numbered 1..n.
            string filter = string.Format("dady={0}", fyid);
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "", DataViewRowState.CurrentRows))
            {
                subCount = vw.Count;
            }
            DataRow appendRow = Ds.Tables["Collect"].NewRow();
            appendRow["type"] = type;
            appendRow["fyxh"] = subCount + 1;
            appendRow["dady"] = fyid; ;
            appendRow["isdy"] = true;
            Ds.Tables["Collect"].Rows.Add(appendRow);

            OrderCollect(type, 0, "", 0);
            SummaryCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
            return appendRow;
        }
        public void DelCollectRow(DataRow current)
        {
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            //记录变化
            Dictionary<int, string> chronicler = new Dictionary<int, string>();     //前编号fyid:xsxh
            Dictionary<string, string> translator = new Dictionary<string, string>();   //翻译表xsxh:newxsxh
            string type = (string)current["type"];
            int fyxh = (int)current["fyxh"];
            int dady = (int)current["dady"];
            RecordXsxhBeforeEdit(type, 0, "", chronicler);
            //记录变化

            DelCollectSubRow(current);
            current.Delete();
            // The deleted row is no longer a current row, so this view holds only the siblings
            // that followed it, each of which moves down by one.
            string filter = string.Format("type='{0}' And dady={1} And fyxh>={2}",
                type, dady, fyxh);
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw) row["fyxh"] = (int)row["fyxh"] - 1;
            }
            //记录变化
            RecordXsxhAfterEdit(type, 0, "", chronicler);
            //make dictionary
            foreach (System.Collections.Generic.KeyValuePair<int, string> pair in chronicler)
            {
                string[] arr = pair.Value.Split(':');
                // Deleted rows have no ":new" part and map to "0". Deleting row 2 of 1,2,3 maps
                // "2"→"0" and "3"→"2".
                translator.Add(arr[0], arr.Length == 2 ? arr[1] : "0");
            }
            // With an empty newXsxh no reference is added. A reference to the deleted row becomes
            // "0", and TransformCollectXsxh then strips it as "+0", so "1+2+3" turns into "1+2".
            TransformCollectXsxh(type, 0, translator, "");
            //记录变化
            OrderCollect(type, 0, "", 0);
            SummaryCollect();
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
        }
        public void CollectRowMoveUp(DataRow current)
        {
            int fyxh = (int)current["fyxh"];
            int dady = (int)current["dady"];
            string type = (string)current["type"];
            // The first sibling cannot move up, and in that case the handler is never detached.
            if (fyxh > 1)
            {
                Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);

                using (DataView vw = new DataView(Ds.Tables["Collect"],
                    string.Format("type='{0}' And dady={1}", type, dady), "fyxh", DataViewRowState.CurrentRows))
                {
                    // Find searches on the view's sort key, fyxh. It returns -1 when no sibling
                    // has the previous number, and nothing is changed then.
                    int rowIndex = vw.Find(fyxh - 1);
                    if (rowIndex > -1)
                    {
                        // Swaps fyxh with the neighbouring sibling; only these two rows are
                        // renumbered.
                        vw[rowIndex]["fyxh"] = fyxh;
                        current["fyxh"] = fyxh - 1;
                        OrderCollect(type, 0, "", 0);
                        SummaryCollect();
                    }
                }
                Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
            }
        }
        public void CollectRowMoveDn(DataRow current)
        {
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);

            int fyxh = (int)current["fyxh"];
            int dady = (int)current["dady"];
            string type = (string)current["type"];
            using (DataView vw = new DataView(Ds.Tables["Collect"],
                string.Format("type='{0}' And dady={1}", type, dady), "fyxh", DataViewRowState.CurrentRows))
            {
                // A last sibling has no fyxh+1 neighbour, so the row stays in place.
                int rowIndex = vw.Find(fyxh + 1);
                if (rowIndex > -1)
                {
                    vw[rowIndex]["fyxh"] = fyxh;
                    current["fyxh"] = fyxh + 1;
                    OrderCollect(type, 0, "", 0);
                    SummaryCollect();
                }
            }
            Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
        }

        /// <summary>
        /// Builds dotted paths depth-first: a root with fyxh 2 gives "2" and its first child "2.1".
        /// Add throws on a repeated fyid, so the dictionary must start empty.
        /// </summary>
        private void RecordXsxhBeforeEdit(string type, int dady, string prefix, Dictionary<int, string> chronicler)
        {
            string filter = string.Format("type='{0}' And dady={1}", type, dady);
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw)
                {
                    chronicler.Add((int)row["fyid"], string.Format("{0}{1}", prefix, row["fyxh"]));
                    RecordXsxhBeforeEdit(type, (int)row["fyid"], string.Format("{0}{1}.", prefix, row["fyxh"]), chronicler);
                }
            }
        }
        private void RecordXsxhAfterEdit(string type, int dady, string prefix, Dictionary<int, string> chronicler)
        {
            string filter = string.Format("type='{0}' And dady={1}", type, dady);
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw)
                {
                    // Appends the new position to rows seen before the edit and adds rows that
                    // appeared during it with an old position of "0".
                    if (chronicler.ContainsKey((int)row["fyid"])) chronicler[(int)row["fyid"]] += string.Format(":{0}{1}", prefix, row["fyxh"]);
                    else chronicler.Add((int)row["fyid"], string.Format("0:{0}{1}", prefix, row["fyxh"]));
                    RecordXsxhAfterEdit(type, (int)row["fyid"], string.Format("{0}{1}.", prefix, row["fyxh"]), chronicler);
                }
            }
        }

        /// <summary>
        /// Rewrites numeric tokens in the jsgs formula of every row of this type, recursing through
        /// the whole subtree.
        /// </summary>
        private void TransformCollectXsxh(string type, int dady, Dictionary<string, string> translator, string newXsxh)
        {
            string filter = string.Format("type='{0}' And dady={1}", type, dady);
            using (DataView vw = new DataView(Ds.Tables["Collect"], filter, "fyxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw)
                {
                    string expression = ((string)row["jsgs"]).Trim();
                    if (expression.Length > 0)
                    {
                        // For an insert, "+X" where X is the new row's position becomes "+0+X".
                        // The inserted "0" then translates to X's new number, so "1+2+3" after
                        // inserting at 2 ends as "1+2+3+4".
                        if (newXsxh.Length > 0 && expression.Contains("+" + newXsxh)) expression = expression.Replace("+" + newXsxh, "+0+" + newXsxh);
                        expression = expression.Replace("+", ";+;").Replace("-", ";-;").Replace("*", ";*;").Replace("/", ";/;")
                            .Replace("(", ";(;").Replace(")", ";);");
                        for (; expression.Contains(";;"); expression = expression.Replace(";;", ";")) ;
                        string replacedExpression = "";
                        foreach (string member in expression.Split(';'))
                        {
                            string translate = member;
                            if (Common.IsNumeric(translate))
                            {
                                // Each token is looked up once against the old positions, so
                                // "2"→"3" and "3"→"4" do not cascade into each other.
                                if (translator.ContainsKey(translate)) translate = translator[translate];
                            }
                            replacedExpression += translate;
                        }
                        // Removes every "+0" left over, which drops references that were
                        // translated to the deleted-row marker "0".
                        for (; replacedExpression.Contains("+0"); replacedExpression = replacedExpression.Replace("+0", "")) ;
                        row["jsgs"] = replacedExpression;
                    }
                    TransformCollectXsxh(type, (int)row["fyid"], translator, newXsxh);
                }
            }
        }

        /// <summary>
        /// Deletes every descendant of collect depth-first, children before their parent; collect
        /// itself is left for the caller to delete.
        /// </summary>
        private void DelCollectSubRow(DataRow collect)
        {
            //存在子行则全部删除
            using (DataView vw = new DataView(Ds.Tables["Collect"], 
                string.Format("dady = {0}", collect["fyid"]), "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView row in vw)
                {
                    DelCollectSubRow(row.Row);
                    row.Delete();
                }
            }
        }
    }
}
