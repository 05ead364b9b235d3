/*
 * Prices cost rows against one quota row. For each cost row it either takes the next row's fee
 * total or rewrites the row's formula into a DataColumn expression over columns of the quota row's
 * table. It then evaluates that expression through the table's "formula" column, applies the cost
 * row's percentage rate, and writes the rounded amount back into the quota row. Evaluation adds
 * columns to the quota table and replaces the "formula" column's Expression on each call that has
 * a formula, so that column's value is only read straight after it is set. The remaining helpers
 * count current quota rows, accumulate decimals by key, map null or DBNull, and pick a tax rate
 * from a material name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TelneLix;

namespace BePro
{
    internal partial class BeDoc : IDisposable
    {
        #region 报表统计

        /// <summary>
        /// Returns the fee for one cost row and also stores it in the quota row, so later cost rows
        /// can reference it by number.
        /// </summary>
        private decimal CalcCostRowForQuotaedPrice(DataRowView cost, decimal nextFeeTotal, DataRowView quota)
        {
            decimal result = 0;
            // Missing formula and rate are defaulted in the cost row itself, so the string and
            // decimal casts below cannot fail on DBNull.
            if (Convert.IsDBNull(cost["jsgs"])) cost["jsgs"] = "";
            if (Convert.IsDBNull(cost["rate"])) cost["rate"] = 0;
            string formula = ((string)cost["jsgs"]).Trim();
            if (formula == "")
            {
                //如果没有计算公式,取下一行的金额合计
                result = nextFeeTotal;
            }
            else //有计算公式
            {
                //转换成linq表达式分割标准
                formula = formula.Replace("+", ";+;");
                // Each operator is wrapped in semicolons so Split yields operands and operators as
                // separate tokens, e.g. "1+$3" becomes "1;+;$3" and splits into "1", "+", "$3".
                formula = formula.Replace("-", ";-;");
                formula = formula.Replace("*", ";*;");
                formula = formula.Replace("/", ";/;");
                formula = formula.Replace("(", ";(;");
                formula = formula.Replace(")", ";);");
                while (formula.Contains(";;")) formula = formula.Replace(";;", ";");

                string expression = "";
                decimal v = 0;
                foreach (string x in formula.Split(';'))
                {
                    string str = x;
                    // A number such as "3.1" becomes the column name "L3_1" when that column
                    // exists, which is the column written for the cost row whose xsxh is 3.1.
                    // Otherwise it stays as a numeric literal.
                    if (TelneLix.Common.IsNumeric(str, out v))
                    {
                        //是数值,可能是子目序号或者公式值
                        string f = "L" + str.Replace(".", "_");
                        if (quota.Row.Table.Columns.Contains(f)) str = f;
                    }
                    else if (str.StartsWith("$") && TelneLix.Common.IsNumeric(str.Substring(1), out v)) //是取费基价
                    {
                        //取费基价一定是容许取费条件下
                        // The "$" base is a decimal, parsed into v above; any other "$" token is
                        // left as written, so the expression below fails and the fee is 0. The
                        // base is multiplied by the quota's own rate and inserted as a fixed
                        // 2-place literal, so rounding happens before the expression runs.
                        decimal d = v * (decimal)quota["rate"];
                        str = string.Format("{0:F2}", decimal.Round(d, 2, MidpointRounding.AwayFromZero));
                    }
                    else if (str.StartsWith("#")) //是增值税销项税
                    {
                        // "#2" becomes "S_2". This column is not created here, so if it is absent
                        // the expression fails and the fee is 0.
                        str = "S_" + str.Substring(1).Replace(".", "_");
                    }
                    else if (str.StartsWith("@") && str.Contains("."))
                    {
                        //引用指定专业类别的费用值(区分专业类别的独立费)
                        string[] tmp = str.Substring(1).Split('.');
                        // Tokens of the form "@zmlb.header"; one without the dot is left as
                        // written, so the fee is 0. The column is added once and filled for each
                        // row whose zmlb matches.
                        string zmlb = tmp[0];
                        string tmpHeader = tmp[1];
                        byte zmlbID = TelneLix.QuotaLib.TranslateZmlb(zmlb);
                        //建立了zmlbID,fee的公共字段
                        str = string.Format("zmlb{0}_{1}", zmlbID, tmpHeader);
                        if (!quota.Row.Table.Columns.Contains(str))
                        {
                            quota.Row.Table.Columns.Add(str, typeof(decimal));
                        }
                        // The shared column is added for every quota row, but this row's own value
                        // is copied into it only when its zmlb matches the referenced category.
                        if ((byte)quota["zmlb"] == zmlbID)
                            quota[str] = quota[tmpHeader];
                    }
                    else  //是人材机定额指标
                    {
                        //第5位为小数点,且在.前为4位
                        //dedh+ldedh1~10+rldh1~10+rcbh1~10+jxbh1~10+clbh1~10
                        if (str.Length > 5 && str.Substring(4, 1) == ".")
                        {
                            //是可引用指标的人材机
                            string zbCode = str.Substring(0, 4);
                            // Tokens such as "1234.abc" split into a four-character code and a
                            // header, giving the column "Q_1234_abc". The length check guarantees
                            // a non-empty header.
                            if (TelneLix.QuotaLib.IsExist(zbCode))
                            {
                                string zbHeader = str.Substring(5);
                                str = string.Format("Q_{0}_{1}", zbCode, zbHeader);
                                //建立统计行表达式用于计算.公共字段用子目编号做前辍
                                if (!quota.Row.Table.Columns.Contains(str))
                                {
                                    quota.Row.Table.Columns.Add(str, typeof(decimal));
                                }
                                //只有主定额本身才可以引用人,材,机指标
                                if ((string)quota["dedh"] == zbCode)
                                {
                                    /*1.人材机本身的引用*/
                                    quota[str] = quota[zbHeader];
                                }
                            }
                        }
                    }
                    //统一构造计算表达式
                    expression += str;
                }

                //这里用点要绑定到定额行数据上
                try
                {
                    // Setting Expression makes "formula" a computed column over the whole table.
                    // Any failure, including bad syntax, an unknown column, or a result that is
                    // not a boxed decimal, is caught and gives 0.
                    quota.Row.Table.Columns["formula"].Expression = expression;
                    result = (decimal)quota["formula"];
                }
                catch
                { result = 0; }
            }
            // The rate is a percentage and applies to both branches. For example, 1234.567 with
            // rate 10 gives 123.4567, which rounds half away from zero to 123.46.
            result = decimal.Round(result * (decimal)cost["rate"] / 100, 2, MidpointRounding.AwayFromZero);
            //写入统计的费用行
            {
                // For example, xsxh 2.1 writes column "L2_1", the same name a numeric token "2.1"
                // maps to in later formulas.
                string lineID = string.Format("L{0}", cost["xsxh"]).Replace(".", "_");
                quota[lineID] = result;
                {
                    //直接费,间接费处理
                    if ((string)cost["code"] != "")
                    {
                        // The code "zzj", in any case, stores the fee in "bjje". Any other code
                        // stores it in the column of that name only if the column exists. An empty
                        // code writes nothing extra.
                        string fieldName = ((string)cost["code"]).ToLower() == "zzj" ? "bjje" : (string)cost["code"];
                        if (quota.Row.Table.Columns.Contains(fieldName)) quota[fieldName] = result;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Maps null to an empty string and DBNull to 0, and returns any other value unchanged.
        /// </summary>
        private object HandleNullValue(object value)
        {
            if (value == null)
                value = "";
            else if (value.GetType() == typeof(DBNull))
                value = 0;
            return value;
        }
        /// <summary>用于传递定额条数到过程窗口</summary>
        public int QuotaRowCount()
        {
            // Counts rows of the Quota table in their current state with no filter, so deleted
            // rows are not counted.
            int tmpCount = 0;
            //读取quotaDataview对象
            using (DataView dvQuota = new DataView(this.Ds.Tables["Quota"], "", "", DataViewRowState.CurrentRows))
            {
                tmpCount = dvQuota.Count;
            }
            return tmpCount;
        }
        #endregion

        #region 线程通用方法
        /// <summary>
        /// Adds value to the existing total for key, or inserts it as the first amount.
        /// </summary>
        private void DictionaryAddValue(Dictionary<int, decimal> dictionary, int key, decimal value)
        {
            if (dictionary.ContainsKey(key))
                dictionary[key] = dictionary[key] + value;
            else
                dictionary.Add(key, value);
        }
        /// <summary>
        /// Same accumulation as the int-keyed overload, for string keys.
        /// </summary>
        private void DictionaryAddValue(Dictionary<string, decimal> dictionary, string key, decimal value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = dictionary[key] + value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }


        //根据材料名称取得材料税率
        private decimal TaxRate(string clmc)
        {
            // Spaces are removed first so spaced names still match. Some groups require an exact
            // name and others only a contained keyword. Branches are checked in order, so a name
            // matching any 3% group returns 0.03 even if it also contains a keyword from the 0.13
            // group.
            clmc = clmc.Replace(" ", "");
            if (clmc == "水" || clmc == "绿豆砂" || clmc == "硼砂" || clmc == "锰砂" || clmc == "沥青砂" || clmc == "石油沥青砂")
                return 0.03M;
            else if (clmc.Contains("砂子") || clmc.Contains("中砂") || clmc.Contains("粗砂") ||
                    clmc.Contains("细砂") || clmc.Contains("天然砂") || clmc.Contains("黄砂") ||
                    clmc.Contains("河砂") || clmc.Contains("砂砾") || clmc.Contains("石英砂") ||
                    clmc.Contains("石英粉") || clmc.Contains("金刚砂") || clmc.Contains("白云石砂") || clmc.Contains("重晶石砂"))
                return 0.03M;
            else if (clmc == "粘土" || clmc == "素土" || clmc == "硅藻土" ||
                     clmc == "耐火土" || clmc == "膨润土" || clmc == "红土子" ||
                     clmc == "黄土" || clmc == "红土" || clmc == "石灰土" ||
                     clmc == "种植土" || clmc == "膨润土200目")
                return 0.03M;
            else if (clmc.Contains("毛石") || clmc.Contains("碎石") || clmc.Contains("砾石") ||
                     clmc.Contains("料石") || clmc.Contains("小豆石") || clmc.Contains("黄石") ||
                     clmc.Contains("卵石") || clmc.Contains("砂石") || clmc.Contains("片石") ||
                     clmc.Contains("山皮石") || clmc.Contains("条石") || clmc.Contains("毛料石") ||
                     clmc.Contains("石英石") || clmc.Contains("石灰石"))
                return 0.03M;
            else if (clmc == "蛭石" || clmc == "白石子" || clmc == "彩色石子" ||
                     clmc == "金刚石" || clmc == "金刚石综合" || clmc == "重晶石" ||
                     clmc == "块石")
                return 0.03M;
            else if (clmc.Contains("多孔砖") || clmc.Contains("空心砖") || clmc.Contains("实心砖") ||
                     clmc.Contains("耐火砖") || clmc.Contains("红砖") || clmc.Contains("普通砖") ||
                     clmc.Contains("标准砖") || clmc.Contains("广场砖") || clmc.Contains("粉煤灰砖"))
                return 0.03M;
            else if (clmc.Contains("小青瓦") || clmc.Contains("玻璃钢瓦") || clmc.Contains("板瓦") ||
                     clmc.Contains("大波石棉脊瓦") || clmc.Contains("水泥瓦") || clmc.Contains("水泥脊瓦") ||
                     clmc.Contains("筒瓦") || clmc.Contains("大波石棉瓦"))
                return 0.03M;
            else if (clmc == "石灰" || clmc == "生石灰" || clmc == "块石灰" ||
                     clmc == "白灰" || clmc == "袋白灰")
                return 0.03M;
            else if (clmc.Contains("混凝土C") || clmc.Contains("混凝土综合") || clmc.Contains("耐酸混凝土") ||
                     clmc.Contains("耐碱混凝土") || clmc.Contains("自密实混凝土"))
                return 0.03M;
            else if (clmc == "炉渣" || clmc == "矿渣" || clmc == "碎砖" ||
                     clmc == "粉煤灰" || clmc == "陶粒" || clmc == "石碴" ||
                     clmc.Contains("石棉灰"))
                return 0.03M;
            else if (clmc == "煤" || clmc == "烟煤" || clmc == "大同煤块" ||
                     clmc == "采暖用煤" || clmc == "煤焦油" || clmc.Contains("焦炭") ||
                     clmc.Contains("煤沥青") || clmc.Contains("原木"))
                return 0.13M;
            // Any material name not matched above, including an empty one, gets 0.17.
            return 0.17M;
        }
        #endregion
    }
}
