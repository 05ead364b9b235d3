/*
 * Holds one quota line item with its labour, material and machine fees and a composite charge,
 * together with its list of content items, and keeps the two in step. CalculateError prices the
 * content items and stores the gap to each stored fee as a correction. When labour items are
 * marked as main material, it spreads the labour gap over them instead. CalculateDedj then
 * rebuilds the fees from the items and adds those corrections back. Unadded items go out to a
 * DataTable through UnaddTable and come back through SyncUnadd, which relies on the table keeping
 * their order. ConvertToZrdw rescales a unit that starts with 10, 100 or 1000 down to a single
 * unit.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TelneLix
{
    /// <summary>
    /// 基本工料机项目项类
    /// </summary>
    [Serializable]
    public class BasicQuotaItem
    {
        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="dedh">用户工料机库定额编号</param>
        public BasicQuotaItem(string dedh)
        {
            // Every string starts empty rather than null, so code such as ConvertToZrdw can call
            // string methods on Dedw without a null check.
            this.Dedh = dedh;
            this.Debh = "";
            this.Xmmc = "";
            this.Dedw = "";
            this.Gznr = "";
            this.Xmzs = "";
        }
        #endregion

        #region  属性
        /// <summary>
        /// 用户工料机库定额编号
        /// </summary>
        public string Dedh { get; private set; }

        /// <summary>
        /// 用户工料机库定额编号
        /// </summary>
        public string Debh { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string Xmmc { get; set; }

        /// <summary>
        /// 项目单位
        /// </summary>
        public string Dedw { get; set; }

        /// <summary>
        /// 项目基价（只读）
        /// </summary>
        public decimal Dedj
        {
            get
            {
                // Computed on each read from the four fee parts, so it follows any change to them;
                // e.g. 10 + 20 + 5 + 1 gives 36.
                return this.Derg + this.Decl + this.Dejx + this.Zhfy;
            }
        }

        /// <summary>
        /// 项目人工费
        /// </summary>
        public decimal Derg { get; set; }

        /// <summary>
        /// 项目材料费
        /// </summary>
        public decimal Decl { get; set; }

        /// <summary>
        /// 项目机械费
        /// </summary>
        public decimal Dejx { get; set; }

        /// <summary>
        /// 综合费用
        /// </summary>
        public decimal Zhfy { get; set; }

        /// <summary>
        /// 工作内容
        /// </summary>
        public string Gznr { get; set; }

        /// <summary>
        /// 项目注释
        /// </summary>
        public string Xmzs { get; set; }

        /// <summary>
        /// 工料机项目在《项目贮藏库》表中的标记 （用于关联《项目贮藏库》）
        /// </summary>
        public int Deid { get; set; }

        /// <summary>
        /// 是否是 Sheet 单项（用于区分是否来自 Sheet）
        /// </summary>
        public bool Isys { get; set; } 
        #endregion
    }

    /// <summary>
    /// 工料机项目项类
    /// </summary>
    [Serializable]
    public class QuotaItem : BasicQuotaItem
    {
        #region  构造器
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dedh">用户工料机库定额编号</param>
        public QuotaItem(string dedh)
            : base(dedh)
        {
            // An Xjws of 3 is the number of decimals ConvertToZrdw keeps when rescaling item
            // quantities. The item list starts empty so the calculation loops can run before any
            // item is added.
            this.Qdbh = "";
            this.Xjws = 3;
            this.Rate = 1.0M;
            this.Hlxs = new List<Hlx>();
        }
        #endregion

        #region  属性
        /// <summary>
        /// 清单编号
        /// </summary>
        public string Qdbh { get; set; }

        /// <summary>
        /// 目录ID
        /// </summary>
        public int Mlid { get; set; }

        /// <summary>
        /// 《抄》
        /// </summary>
        public byte Chao { get; set; }

        /// <summary>
        /// 章目类别
        /// </summary>
        public byte Zmlb { get; set; }

        /// <summary>
        /// 小计位数
        /// </summary>
        public byte Xjws { get; set; }

        /// <summary>
        /// 操作项目
        /// </summary>
        public bool Csxm { get; set; }

        /// <summary>
        /// 调增项目
        /// </summary>
        public bool Tzxm { get; set; }

        /// <summary>
        /// 人工修正值
        /// </summary>
        public decimal Rgfc { get; set; }

        /// <summary>
        /// 材料修正值
        /// </summary>
        public decimal Clfc { get; set; }

        /// <summary>
        /// 机械修正值
        /// </summary>
        public decimal Jxfc { get; set; }

        /// <summary>
        /// 组价系数
        /// </summary>
        public decimal Rate { get; set; }

        /// <summary>
        /// 含量项列表
        /// </summary>
        public List<Hlx> Hlxs { get; set; }
        #endregion

        #region  成员方法
        /// <summary>
        /// 计算工、料、机修正值
        /// </summary>
        public void CalculateError()
        {
            decimal rgf = 0;
            decimal clf = 0;
            decimal jxf = 0;
            // Labour items flagged Iswz are gathered here, with their quantities summed, so the
            // labour gap can be spread over them instead of being kept in Rgfc.
            List<Hlx> zbhlxs = new List<Hlx>();
            decimal zbclyl = 0;
            foreach (Hlx hlx in this.Hlxs)
            {
                // Unadded items and items priced by a formula (non-empty Jsjs) take no part in the
                // corrections.
                if (hlx.Wjrx || hlx.Jsjs != "")
                {
                    continue;
                }
                // Only flags 1 to 4 are priced here; any other flag, such as 7 for the composite
                // charge, is skipped.
                switch (hlx.Clbz)
                {
                    case 1:           // 人工
                        if (hlx.Iswz)
                        {
                            zbhlxs.Add(hlx);
                            zbclyl += hlx.Clyl;
                        }
                        else
                        {
                            rgf += hlx.Cljg * hlx.Clyl;
                        }
                        break;
                    case 2:           // 机械
                        jxf += hlx.Cljg * hlx.Clyl;
                        break;
                    case 3:           // 材料
                        clf += hlx.Cljg * hlx.Clyl;
                        break;
                    // A half-finished item carries its own per-unit labour, material and machine
                    // fees, and each one is multiplied by its quantity into the matching total.
                    case 4:          // 半成品
                        rgf += hlx.Rgf * hlx.Clyl;
                        clf += hlx.Clf * hlx.Clyl;
                        jxf += hlx.Jxf * hlx.Clyl;
                        break;
                    default:
                        break;
                }
            }
            if (zbhlxs.Count > 0)             //人工改主材
            {
                // Example: Derg 100, other labour 40 and a gathered quantity of 3 give 60 / 3 =
                // 20.0000 per unit. This is written into each gathered item's Rgf, which
                // CalculateDedj later multiplies by Clyl. Rgfc is left unchanged in this branch.
                decimal newrgf = Math.Round(((this.Derg - rgf) / zbclyl), 4, MidpointRounding.AwayFromZero);
                foreach (Hlx hlx in zbhlxs)
                {
                    hlx.Rgf = newrgf;
                }
            }
            else
            {
                // The correction is the stored fee minus the rounded computed sum; e.g. Derg 100
                // with a sum of 99.996, rounded to 100.00, leaves Rgfc at 0.
                this.Rgfc = this.Derg - Math.Round(rgf, 2, MidpointRounding.AwayFromZero);
            }
            this.Clfc = this.Decl - Math.Round(clf, 2, MidpointRounding.AwayFromZero);
            this.Jxfc = this.Dejx - Math.Round(jxf, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 计算基价
        /// </summary>
        public void CalculateDedj()
        {
            decimal rgf = 0;
            decimal clf = 0;
            decimal jxf = 0;
            decimal zhfy = 0;
            foreach (Hlx hlx in this.Hlxs)
            {
                // Unlike CalculateError, formula-priced items are counted here; only unadded items
                // are left out.
                if (hlx.Wjrx)
                {
                    continue;
                }
                switch (hlx.Clbz)
                {
                    case 1:
                        // Labour items marked Iswz are priced with their Rgf, the per-unit value
                        // CalculateError sets, rather than with Cljg.
                        if (hlx.Iswz)
                        {
                            rgf += hlx.Rgf * hlx.Clyl;
                        }
                        else
                        {
                            rgf += hlx.Cljg * hlx.Clyl;
                        }
                        break;
                    case 2:
                        jxf += hlx.Cljg * hlx.Clyl;
                        break;
                    case 3:
                        clf += hlx.Cljg * hlx.Clyl;
                        break;
                    case 4:
                        rgf += hlx.Rgf * hlx.Clyl;
                        clf += hlx.Clf * hlx.Clyl;
                        jxf += hlx.Jxf * hlx.Clyl;
                        break;
                    // Flag 7 adds to the composite charge, which has no correction term.
                    case 7:
                        zhfy += hlx.Cljg * hlx.Clyl;
                        break;
                    default:
                        break;
                }
            }
            // Math.Round without a mode rounds halves to even, so 1.005 gives 1.00. The
            // corrections stored by CalculateError are then added to the rounded sums.
            this.Derg = Math.Round(rgf, 2) + this.Rgfc;
            this.Decl = Math.Round(clf, 2) + this.Clfc;
            this.Dejx = Math.Round(jxf, 2) + this.Jxfc;
            this.Zhfy = Math.Round(zhfy, 2);
        }

        /// <summary>
        /// 是否有未加入的含量项
        /// </summary>
        /// <returns>有未加入的含量项则返回真，反之则为假</returns>
        public bool HasUnadd()
        {
            // Returns as soon as the first item with Wjrx set is found.
            bool hasunadd = false;
            foreach (Hlx hlx in this.Hlxs)
            {
                if (hlx.Wjrx)
                {
                    hasunadd = true;
                    break;
                }
            }
            return hasunadd;
        }

        /// <summary>
        /// 未加入材料表格，用于显示给用户操作
        /// </summary>
        /// <returns>未加入材料表格</returns>
        public DataTable UnaddTable()
        {
            // The columns mirror the fields SyncUnadd reads back. Name and unit refuse nulls,
            // while price and quantity may be null; SyncUnadd turns a null there into 0.
            DataTable table = new DataTable();
            DataColumn column = table.Columns.Add("clmc", typeof(string));
            column.DefaultValue = "";
            column.AllowDBNull = false;
            column = table.Columns.Add("cldw", typeof(string));
            column.DefaultValue = "";
            column.AllowDBNull = false;
            column = table.Columns.Add("cljg", typeof(decimal));
            column.DefaultValue = 0;
            column = table.Columns.Add("clyl", typeof(decimal));
            column.DefaultValue = 0;
            column = table.Columns.Add("wjfs", typeof(UnaddExecuteMethod));
            column.DefaultValue = UnaddExecuteMethod.Add;
            foreach (Hlx hlx in this.Hlxs)
            {
                if (hlx.Wjrx)
                {
                    DataRow dr = table.NewRow();
                    dr["clmc"] = hlx.Clmc;
                    dr["cldw"] = hlx.Cldw;
                    dr["cljg"] = hlx.Cljg;
                    dr["clyl"] = hlx.Clyl;
                    // Every row starts with Add, whatever the item's own Wjfs holds, so the choice
                    // is left to whoever edits the table.
                    dr["wjfs"] = UnaddExecuteMethod.Add;
                    table.Rows.Add(dr);
                }
            }
            return table;
        }

        /// <summary>
        /// 与未加入材料表格的内容进行同步
        /// </summary>
        /// <param name="tableUnadd">未加入材料表格</param>
        /// <param name="executeMethod">强行对所有的执行方法的设置</param>
        public void SyncUnadd(DataTable tableUnadd, UnaddExecuteMethod executeMethod)
        {
            UnaddExecuteMethod methodFinal;
            // i counts only unadded items, so row i must belong to the i-th item with Wjrx set.
            // The table therefore needs at least that many rows, in the order UnaddTable wrote
            // them.
            int i = 0;
            foreach (Hlx hlx in this.Hlxs)
            {
                if (hlx.Wjrx)
                {
                    DataRow dr = tableUnadd.Rows[i];
                    // BySet takes each row's own wjfs value; any other value is applied to every
                    // unadded item alike.
                    if (executeMethod == UnaddExecuteMethod.BySet)
                    {
                        methodFinal = (UnaddExecuteMethod)dr["wjfs"];
                    }
                    else
                    {
                        methodFinal = executeMethod;
                    }
                    hlx.Clmc = (string)dr["clmc"];
                    hlx.Cldw = (string)dr["cldw"];
                    hlx.Cljg = dr.IsNull("cljg") ? 0M : (decimal)dr["cljg"];
                    hlx.Clyl = dr.IsNull("clyl") ? 0M : (decimal)dr["clyl"];
                    // Wjrx stays set, so HasUnadd and CalculateDedj still treat the item as
                    // unadded.
                    hlx.Wjfs = methodFinal;
                    i++;
                }
            }
        }

        /// <summary>
        /// 转换到自然单位上去
        /// </summary>
        public void ConvertToZrdw()
        {
            int rate = 1;
            // 1000 is tested before 100, and 100 before 10, because a unit starting with "1000"
            // also starts with "100" and "10".
            if (this.Dedw.StartsWith("1000"))
            {
                rate = 1000;
                this.Dedw = this.Dedw.Replace("1000", "");
            }
            else if (this.Dedw.StartsWith("100"))
            {
                rate = 100;
                this.Dedw = this.Dedw.Replace("100", "");
            }
            else if (this.Dedw.StartsWith("10"))
            {
                rate = 10;
                this.Dedw = this.Dedw.Replace("10", "");
            }
            // Example: Dedw "100m2" gives a rate of 100 and leaves Dedw as "m2". Derg 1234.56
            // becomes 12.35, and Dedj follows because it is summed from these fields.
            if (rate > 1)
            {
                this.Derg = Math.Round(this.Derg / rate, 2, MidpointRounding.AwayFromZero);
                this.Decl = Math.Round(this.Decl / rate, 2, MidpointRounding.AwayFromZero);
                this.Dejx = Math.Round(this.Dejx / rate, 2, MidpointRounding.AwayFromZero);
                this.Zhfy = Math.Round(this.Zhfy / rate, 2, MidpointRounding.AwayFromZero);
                this.Rgfc = Math.Round(this.Rgfc / rate, 2, MidpointRounding.AwayFromZero);
                this.Clfc = Math.Round(this.Clfc / rate, 2, MidpointRounding.AwayFromZero);
                this.Jxfc = Math.Round(this.Jxfc / rate, 2, MidpointRounding.AwayFromZero);
                foreach (Hlx hlx in this.Hlxs)
                {
                    // Quantities are rounded to Xjws decimals, while item prices stay as they are.
                    hlx.Clyl = Math.Round(hlx.Clyl / rate, this.Xjws, MidpointRounding.AwayFromZero);
                }
            }
        } 
        #endregion
    }
}
