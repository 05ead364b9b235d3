/*
 * Loads the quota library index from the .mdb files directly inside a folder into static lookups,
 * then answers questions about it through static helpers. The constructor must run before the
 * helpers that read these lookups. It merges each file's Sxb table and drops quotas missing from
 * the allowed list. It then derives each quota's file path, sort code and year, and fills
 * QuotaInfoDictionary in sort-code order next to two small code tables. QuotaInfo captures one
 * index row, complexunit splits a unit such as "10m3" into a count and a unit name for unit
 * ratios, and complexdebh carries the two parts of a split user quota number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace TelneLix
{
    /// <summary>
    /// 定额库类
    /// </summary>
    public class QuotaLib
    {
        #region  构造器
        /// <summary>
        /// 定额库类构造器
        /// </summary>
        /// <param name="quotaLibPath">定额库所在的路径</param>
        /// <param name="legalQuotas">加载定额库的限制条件</param>
        public QuotaLib(string quotaLibPath, List<string> legalQuotas)
        {
            // One table gathers the Sxb rows of every file; the first load takes its columns from
            // the reader's schema.
            DataTable table = new DataTable("sxb");
            using (OleDbConnection connection = new OleDbConnection())
            {
                // Only files directly in the folder match *.mdb; when there are none, the table
                // has no rows and the dictionary ends up empty.
                string[] quotaLibFiles = Directory.GetFiles(quotaLibPath, "*.mdb");
                foreach (string quotaLibFile in quotaLibFiles)
                {
                    // The same connection object is reused: it is reopened for each file with that
                    // file's Jet OLE DB connection string and closed before the next one.
                    connection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + quotaLibFile + ";";
                    connection.Open();
                    OleDbCommand command = new OleDbCommand("SELECT * FROM Sxb", connection);
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        // Rows from each file are added to the same table;
                        // LoadOption.OverwriteChanges leaves the loaded rows in the Unchanged
                        // state.
                        table.Load(reader, LoadOption.OverwriteChanges);
                    }
                    connection.Close();
                }
            }

            //删掉非法的定额
            foreach (DataRow dr in table.Rows)
            {
                // A quota whose code is not in legalQuotas is dropped. Delete on an Unchanged row
                // only marks it Deleted, so the loop over Rows can carry on, and AcceptChanges
                // then removes the marked rows for good.
                if (!legalQuotas.Contains((string)dr["dedh"]))
                {
                    dr.Delete();
                }
            }
            table.AcceptChanges();

            //添加列：“定额所在地”、“排序编码”、“年份”
            table.Columns.Add("file", typeof(string));
            table.Columns.Add("depx", typeof(int));
            table.Columns.Add("year", typeof(int));
            foreach (DataRow dr in table.Rows)
            {
                string dedh = (string)dr["dedh"];
                // Each quota's own file is expected in the same folder, named after its code plus
                // ".mdb".
                dr["file"] = quotaLibPath + "\\" + dedh + ".mdb";       //设置 “定额所在地” 列的内容
                int imag = Convert.ToInt32(dr["imag"]);
                // The characters after the first two of the code are read as the two-digit year.
                int year = Convert.ToInt32(dedh.Substring(2));          
                // Example: year code 05 gives 99 - 13 = 86 and 95 gives 99 - 3 = 96, so 2005 sorts
                // before 1995. The result is multiplied by 10 and the imag value is added, e.g. 86
                // * 10 + 2 = 862.
                int depx = 99 - (year + 8) % 100;
                depx = depx * 10 + imag;                                //设置 “排序编码” 列的内容
                // Two-digit years above 90 fall in the 1900s: 95 becomes -5 and then 1995, while
                // 05 becomes 2005.
                if (year > 90)
                {
                    year -= 100;
                }
                year = 2000 + year;                                     //设置 “年份” 列的内容
                dr["depx"] = depx;
                dr["year"] = year;
            }

            //将定额库按照一定的参数填入到定额字典中
            QuotaLib.QuotaInfoDictionary = new Dictionary<string, QuotaInfo>();
            // Entries are added in ascending depx order through the sorted view; a quota code
            // appearing twice would make Add throw.
            using (DataView view = new DataView(table, "", "depx ASC", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in view)
                {
                    QuotaInfo qi = new QuotaInfo(drv.Row);
                    QuotaLib.QuotaInfoDictionary.Add(qi.Dedh, qi);
                }
            }

            //创建材料标志枚举表
            QuotaLib.ClbzEnumTable = new DataTable();
            using (QuotaLib.ClbzEnumTable)
            {
                QuotaLib.ClbzEnumTable.Columns.Add("clbz", typeof(byte));
                QuotaLib.ClbzEnumTable.Columns.Add("cllb", typeof(string));
                // Flag codes 1 to 7 with their names; codes 1 to 4 and 7 are the ones QuotaItem's
                // pricing switches handle.
                QuotaLib.ClbzEnumTable.Rows.Add(1, "人工");
                QuotaLib.ClbzEnumTable.Rows.Add(2, "机械");
                QuotaLib.ClbzEnumTable.Rows.Add(3, "材料");
                QuotaLib.ClbzEnumTable.Rows.Add(4, "半成品");
                QuotaLib.ClbzEnumTable.Rows.Add(5, "未计价");
                QuotaLib.ClbzEnumTable.Rows.Add(6, "设备");
                QuotaLib.ClbzEnumTable.Rows.Add(7, "综合费用");
            }

            //创建章目类别枚举表
            QuotaLib.ZmlbEnumTable = new DataTable();
            using (QuotaLib.ZmlbEnumTable)
            {
                QuotaLib.ZmlbEnumTable.Columns.Add("zmlb", typeof(byte));
                QuotaLib.ZmlbEnumTable.Columns.Add("name", typeof(string));
                QuotaLib.ZmlbEnumTable.Columns.Add("describe", typeof(string));
                // The primary key on zmlb keeps each category code unique.
                QuotaLib.ZmlbEnumTable.PrimaryKey = new DataColumn[] { ZmlbEnumTable.Columns["zmlb"] };
                // Code 0 with an empty alias is also the value TranslateZmlb returns for any alias
                // it cannot find.
                QuotaLib.ZmlbEnumTable.Rows.Add(0, "", "（未分类子目）");
                QuotaLib.ZmlbEnumTable.Rows.Add(1, "jsj", "脚手架（jsj）");
                QuotaLib.ZmlbEnumTable.Rows.Add(2, "spys", "水平运输（spys）");
                QuotaLib.ZmlbEnumTable.Rows.Add(3, "czys", "垂直运输（czys）");
                QuotaLib.ZmlbEnumTable.Rows.Add(4, "gjdz", "构件吊装（gjdz）");
                QuotaLib.ZmlbEnumTable.Rows.Add(5, "tsf", "土石方（tsf）");
                QuotaLib.ZmlbEnumTable.Rows.Add(6, "szdl", "市政道路（szdl）");
            }
        } 
        #endregion

        #region  属性
        /// <summary>
        /// 定额库详细信息字典
        /// </summary>
        public static Dictionary<string, QuotaInfo> QuotaInfoDictionary { get; private set; }

        /// <summary>
        /// 材料标志枚举表
        /// </summary>
        public static DataTable ClbzEnumTable { get; private set; }

        /// <summary>
        /// 章目类别枚举表
        /// </summary>
        public static DataTable ZmlbEnumTable { get; private set; } 
        #endregion

        #region  静态常用方法
        /// <summary>
        /// 定额编号与定额名称表，包括所有定额,用于向导中从定额库选择定额
        /// </summary>
        /// <returns>定额编号与定额名称表</returns>
        public static DataTable QuotaTable()
        {
            // Categories 1 to 9 are passed, so every quota whose Delb lies in that range is
            // listed.
            byte[] delbArray = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            return QuotaTable(delbArray);
        }

        /// <summary>
        /// 按定额类别过滤后的定额编号与定额名称表
        /// </summary>
        /// <param name="delbArray">定额类别数组</param>
        /// <returns>按定额类别过滤后的定额编号与定额名称表</returns>
        public static DataTable QuotaTable(byte[] delbArray)
        {
            //定额编号及定额表
            DataTable quota_table = new DataTable("QuotaTable");
            quota_table.Columns.Add("dedh", typeof(string));
            quota_table.Columns.Add("demc", typeof(string));
            QuotaInfo qi;
            foreach (KeyValuePair<string, QuotaInfo> kvp in QuotaInfoDictionary)
            {
                qi = kvp.Value;
                // Array.IndexOf returns -1 when the category is not in the array, so only matching
                // quotas get a row.
                if (Array.IndexOf<byte>(delbArray, qi.Delb) != -1)
                {
                    quota_table.Rows.Add(kvp.Key, qi.Demc);
                }
            }
            return quota_table;
        }

        /// <summary>
        /// 年份及按年份分组后的定额编号表
        /// </summary>
        /// <returns>年份及按年份分组后的定额编号表</returns>
        public static DataTable YearsTable()
        {
            DataTable years = new DataTable("YearsTable");
            years.Columns.Add("year", typeof(int));
            years.Columns.Add("name", typeof(string));
            // The primary key lets Rows.Find check whether a year is already present, so each year
            // gets one row. The default view lists the newest year first, while the rows
            // themselves stay in insertion order.
            years.PrimaryKey = new DataColumn[] { years.Columns["year"] };
            years.DefaultView.Sort = "year Desc";
            QuotaInfo qi;
            foreach (KeyValuePair<string, QuotaInfo> kvp in QuotaInfoDictionary)
            {
                qi = kvp.Value;
                if (years.Rows.Find(qi.Year) == null)
                {
                    years.Rows.Add(qi.Year, string.Format("{0}年发布的所有定额", qi.Year));
                }
            }
            return years;
        }

        /// <summary>
        /// 全部的定额名称数组
        /// </summary>
        /// <returns>定额名称数组</returns>
        public static string[] DemcArray()
        {
            // This method and DedhArray both size the array by Count and fill it in dictionary
            // enumeration order. While the dictionary is unchanged, index i in both arrays
            // therefore refers to the same quota.
            string[] demcarray = new string[QuotaInfoDictionary.Count];
            int i = 0;
            QuotaInfo qi;
            foreach (KeyValuePair<string, QuotaInfo> kvp in QuotaInfoDictionary)
            {
                qi = kvp.Value;
                demcarray[i] = qi.Demc;
                i++;
            }
            return demcarray;
        }

        /// <summary>
        /// 全部的定额编号数组
        /// </summary>
        /// <returns>定额编号数组</returns>
        public static string[] DedhArray()
        {
            string[] dedharray = new string[QuotaInfoDictionary.Count];
            int i = 0;
            foreach (KeyValuePair<string, QuotaInfo> kvp in QuotaInfoDictionary)
            {
                dedharray[i] = kvp.Key;
                i++;
            }
            return dedharray;
        }

        /// <summary>
        /// 通过定额编号从定额信息字典中克隆出一个定额对象
        /// </summary>
        /// <param name="dedh">定额编号</param>
        /// <returns>定额对象</returns>
        public static Quota CreateQuota(string dedh)
        {
            Quota quota = null;
            // Returns null for a null or unknown code instead of throwing; otherwise the stored
            // QuotaInfo is passed to the Quota constructor.
            if (dedh != null && QuotaInfoDictionary.ContainsKey(dedh))
            {
                QuotaInfo qi = QuotaInfoDictionary[dedh];
                quota = new Quota(qi);
            }
            return quota;
        }

        /// <summary>
        /// 分析定额
        /// </summary>
        /// <param name="debh">新的用户定额编号</param>
        /// <param name="defaultDedh">如果 debh 中不带定额编码则使用的默认值</param>
        /// <returns>分析后的定额编号和用户定额编号</returns>
        public static complexdebh AnalyseDebh(string debh, string defaultDedh)
        {
            // Both fields are set before any branch, so the struct is fully assigned when
            // returned: the default code and the trimmed number.
            complexdebh cdebh;
            cdebh.dedh = defaultDedh;
            debh = debh.Trim();
            cdebh.debh = debh;
            // Only numbers longer than four characters are split. Example: "ab05-12" is looked up
            // as "Ab05"; if found, dedh becomes "Ab05" and debh "-12", otherwise the default code
            // and the whole trimmed text are kept.
            if (debh.Length > 4)
            {
                char[] prefixChars = debh.Substring(0, 4).ToCharArray();
                string dedh = prefixChars[0].ToString().ToUpper() + prefixChars[1].ToString().ToLower() + prefixChars[2].ToString() + prefixChars[3].ToString();
                if (QuotaLib.QuotaInfoDictionary.ContainsKey(dedh))
                {
                    cdebh.dedh = dedh;
                    cdebh.debh = debh.Substring(4);
                }
            }
            return cdebh;
        }

        /// <summary>
        /// 章目别名转换为章目类别
        /// </summary>
        /// <param name="alias">章目别名</param>
        /// <returns>章目类别</returns>
        public static byte TranslateZmlb(string alias)
        {
            byte zmlb = 0;
            // The view is sorted by name, so Find searches the aliases; an unknown alias yields 0,
            // the same as the empty alias.
            using (DataView view = new DataView(QuotaLib.ZmlbEnumTable, "", "name", DataViewRowState.CurrentRows))
            {
                int index = view.Find(alias);
                if (index > -1)
                {
                    zmlb = (byte)view[index]["zmlb"];
                }
            }
            return zmlb;
        }

        /// <summary>
        /// 判断定额库中是否存在该定额
        /// </summary>
        /// <param name="dedh">定额编号</param>
        /// <returns>存在则返回真，反之则为假</returns>
        public static bool IsExist(string dedh)
        {
            return QuotaLib.QuotaInfoDictionary.ContainsKey(dedh);
        }

        /// <summary>
        /// 计算材料的复合单位系数
        /// </summary>
        /// <param name="qddw">材料的计量单位</param>
        /// <param name="dedw">定额单位</param>
        /// <returns>复合单位系数</returns>
        public static decimal CalculateComplexUnitRatio(string qddw, string dedw)
        {
            decimal rate = 0;
            // qddw may list several units separated by ';', and the first with the same unit name
            // as dedw gives the ratio of their counts. Example: for qddw "m;100m2" and dedw
            // "10m2", "m" does not match "m2" but "100m2" does, giving 100 / 10 = 10. Empty input
            // or no match returns 0.
            if (qddw.Length > 0 && dedw.Length > 0)
            {
                complexunit cudedw = new complexunit(dedw);
                complexunit cuqddw;
                foreach (string unit in qddw.Split(';'))
                {
                    cuqddw = new complexunit(unit);
                    if (cuqddw.dw == cudedw.dw)
                    {
                        rate = cuqddw.sl / cudedw.sl;
                        break;
                    }
                }
            }
            return rate;
        } 
        #endregion
    }

    /// <summary>
    /// 定额库信息类
    /// </summary>
    public class QuotaInfo
    {
        #region  构造器
        /// <summary>
        /// 定额库信息类构造函数
        /// </summary>
        /// <param name="dr">定额库中定额项的 DataRow 对象</param>
        public QuotaInfo(DataRow dr)
        {
            // The row must carry the year and file columns that the QuotaLib constructor adds, as
            // well as the Sxb columns.
            this.Dedh = dr["dedh"].ToString();
            this.Demc = dr["demc"].ToString();
            this.Delb = Convert.ToByte(dr["delb"]);
            this.Xjws = Convert.ToByte(dr["xjws"]);
            this.Kzsl = Convert.ToBoolean(dr["kzsl"]);
            this.Kzcd = Convert.ToBoolean(dr["kzcd"]);
            this.Isss = Convert.ToBoolean(dr["isss"]);
            this.Istd = Convert.ToBoolean(dr["istd"]);
            this.Jxpc = dr["jxpc"].ToString();
            this.Jxjx = dr["jxjx"].ToString();
            this.Imag = Convert.ToByte(dr["imag"]);
            this.Year = Convert.ToInt32(dr["year"]);
            this.File = dr["file"].ToString();
        } 
        #endregion

        #region  属性
        /// <summary>
        /// 定额编号
        /// </summary>
        public string Dedh { get; private set; }

        /// <summary>
        /// 定额名称
        /// </summary>
        public string Demc { get; private set; }

        /// <summary>
        /// 定额类别
        /// </summary>
        public byte Delb { get; private set; }

        /// <summary>
        /// 小计位数
        /// </summary>
        public byte Xjws { get; private set; }

        /// <summary>
        /// 可增减项目消耗量
        /// </summary>
        public bool Kzsl { get; private set; }

        /// <summary>
        /// 可增减项目厚度
        /// </summary>
        public bool Kzcd { get; private set; }

        /// <summary>
        /// 是否是市政定额
        /// </summary>
        public bool Isss { get; private set; }

        /// <summary>
        /// 是否是土建定额
        /// </summary>
        public bool Istd { get; private set; }

        /// <summary>
        /// 机械预测
        /// </summary>
        public string Jxpc { get; private set; }

        /// <summary>
        /// 机械决策
        /// </summary>
        public string Jxjx { get; private set; }

        /// <summary>
        /// 印刷装订顺序标志
        /// </summary>
        public byte Imag { get; private set; }

        /// <summary>
        /// 定额年份编号
        /// </summary>
        public int Year { get; private set; }

        /// <summary>
        /// 定额所在文件
        /// </summary>
        public string File { get; private set; } 
        #endregion
    }

    /// <summary>
    /// 用于计算复合单位的结构体
    /// </summary>
    public struct complexunit
    {
        #region  字段
        /// <summary>
        /// 单位的复合数量
        /// </summary>
        public decimal sl;
        /// <summary>
        /// 单位
        /// </summary>
        public string dw; 
        #endregion

        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="dw">复合单位</param>
        public complexunit(string dw)
        {
            // Spaces are removed, the leading run of digits becomes the count, and the rest,
            // lower-cased, becomes the unit name: "10 M3" gives 10 and "m3", and "m" gives 1 and
            // "m". A decimal point ends the digit run, and a string of only digits keeps a count
            // of 1 with the digits as the unit.
            dw = dw.Replace(" ", "");
            sl = 1.0M;
            this.dw = dw;
            for (int i = 0; i < dw.Length; i++)
            {
                if (!char.IsDigit(dw, i))
                {
                    if (i > 0)
                    {
                        sl = Convert.ToDecimal(dw.Substring(0, i));
                        this.dw = dw.Substring(i);
                    }
                    break;
                }
            }
            this.dw = this.dw.ToLower();
        } 
        #endregion

        #region  方法
        /// <summary>
        /// 检测符合单位是否是整数单位，目前此函数以整数单位名称清单为基础
        /// </summary>
        public bool IsInteger()
        {
            // True only for the listed counting units; dw is already lower-cased by the
            // constructor, which leaves these characters unchanged.
            return (this.dw == "个" || this.dw == "套" || this.dw == "台" || this.dw == "座" || this.dw == "只" || this.dw == "支" || this.dw == "组" || this.dw == "株" || this.dw == "副" || this.dw == "根" || this.dw == "件" || this.dw == "扇" || this.dw == "樘" || this.dw == "榀" || this.dw == "孔" || this.dw == "片");
        } 
        #endregion
    }

    /// <summary>
    /// 分析后的定额编号和用户定额编号
    /// </summary>
    public struct complexdebh
    {
        /// <summary>
        /// 定额编号
        /// </summary>
        public string dedh;
        /// <summary>
        /// 用户定额编号
        /// </summary>
        public string debh;
    }
}
