/*
 * Looks up material prices in a folder of per-period .mdb price databases, and keeps one
 * remembered price per clbh in an XML file. HistoryPrice's constructor sets the static XML path
 * that its static SavePrice and ReadPrice methods then use, so it must run before them. PriceLib's
 * constructor builds the static quarter dictionary from the folder's file names, and every query
 * method first maps a quarter key to a file through that dictionary. Each query then opens its own
 * OLE DB connection and loads rows into a DataTable, or builds a CatalogueNode tree. SeekPrice
 * with QueryArgs tries looser and looser searches in turn and returns the first one that finds
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Xml.Linq;

namespace TelneLix
{
    /// <summary>
    /// 历史价格的保存和读取
    /// </summary>
    public class HistoryPrice
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="direction">存储路径</param>
        public HistoryPrice(string direction)
        {
            // The path is joined with a backslash, so direction should not end in one: "D:\prices"
            // gives "D:\prices\HistoryPrice.xml". The path is a static property set from an
            // instance constructor, so the last HistoryPrice built decides the file for every
            // static call.
            HistoryPriceXml = direction + @"\HistoryPrice.xml";
            if (!File.Exists(HistoryPriceXml))
            {
                // An empty history root is written so that later loads find a valid document whose
                // Elements("price") is simply empty.
                XDocument doc = XDocument.Parse("<history></history>");
                doc.Save(HistoryPriceXml);
            }
        }
        /// <summary>
        /// 保存路径
        /// </summary>
        public static string HistoryPriceXml { get; private set; }
        /// <summary>
        /// 保存历史价格
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="scjg">生成价格</param>
        public static void SavePrice(string clbh, decimal scjg)
        {
            // Stamps the record with the current local time.
            SavePrice(clbh, scjg, DateTime.Now);
        }
        /// <summary>
        /// 保存历史价格
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="scjg">生成价格</param>
        /// <param name="xrsj">写入时间</param>
        public static void SavePrice(string clbh, decimal scjg, DateTime xrsj)
        {
            // The whole file is loaded, changed in memory and written back on every save, so each
            // call costs a full read and a full write.
            XElement xeDoc = XElement.Load(HistoryPriceXml);
            IEnumerable<XElement> xes = from ele in xeDoc.Elements("price")
                                        where ele.Attribute("clbh").Value == clbh
                                        select ele;
            // Because a new element is only added when no match exists, saving through this method
            // keeps at most one price element per clbh.
            XElement xe = xes.FirstOrDefault();
            if (xe != null)
            {
                // F2 keeps two decimals, so 12.3 is stored as "12.30". The decimal separator comes
                // from the current culture.
                xe.Attribute("scjg").Value = string.Format("{0:F2}", scjg);
                // The time is written in the current culture's format, and the readers parse it
                // back with Convert.ToDateTime under the current culture, so writing and reading
                // need the same culture.
                xe.Attribute("xrsj").Value = xrsj.ToString();
            }
            else
            {
                xeDoc.Add(new XElement("price",
                    new XAttribute("xrsj", xrsj.ToString()),
                    new XAttribute("scjg", string.Format("{0:F2}", scjg)),
                    new XAttribute("clbh", clbh)
                    ));
            }
            // Save overwrites the file with the updated tree.
            xeDoc.Save(HistoryPriceXml);
        }
        /// <summary>
        /// 读取历史价格
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <returns>价格字符串</returns>
        public static string ReadPrice(string clbh)
        {
            XElement xeDoc = XElement.Load(HistoryPriceXml);
            IEnumerable<XElement> xes = from ele in xeDoc.Elements("price")
                                        where ele.Attribute("clbh").Value == clbh
                                        select ele;
            XElement xe = xes.FirstOrDefault();
            if (xe != null)
            {
                // Formats the stored price as currency and the write time as a short date, both in
                // the current culture, giving text like "price [date]" for display.
                return string.Format("{0:C} [{1:d}]", Convert.ToDecimal(xe.Attribute("scjg").Value), Convert.ToDateTime(xe.Attribute("xrsj").Value));
            }
            // With no record for clbh, the caller gets an empty string rather than null.
            return "";
        }
        /// <summary>
        /// 读取历史价格
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="nullprice">没有记录时的默认价格</param>
        /// <returns>价格</returns>
        public static decimal ReadPrice(string clbh, decimal nullprice)
        {
            XElement xeDoc = XElement.Load(HistoryPriceXml);
            IEnumerable<XElement> xes = from ele in xeDoc.Elements("price")
                                        where ele.Attribute("clbh").Value == clbh
                                        select ele;
            XElement xe = xes.FirstOrDefault();
            if (xe != null)
            {
                // Parses the two-decimal text written by SavePrice, using the current culture.
                return Convert.ToDecimal(xe.Attribute("scjg").Value);
            }
            // nullprice is handed back unchanged when the clbh has no record.
            return nullprice;
        }
    }
    /// <summary>
    /// 价格查询类
    /// </summary>
    public class PriceLib
    {
        #region 成员变量
        /// <summary>
        /// Static and shared by all PriceLib instances and all static query methods. Each
        /// constructor call replaces it with a new dictionary.
        /// </summary>
        private static Dictionary<string, string> quarterDictionary;
        #endregion
        #region 构造函数
        public PriceLib(string priceDirection)
        {
            // A new dictionary is made on each construction, so code still holding the previous
            // QuarterDictionary object keeps the old contents.
            quarterDictionary = new Dictionary<string, string>();
            RefreshQuarterDictionary(priceDirection);
        }
        #endregion
        #region 公开属性
        /// <summary>
        /// 季度词典
        /// </summary>
        public static Dictionary<string, string> QuarterDictionary { get { return quarterDictionary; } set { quarterDictionary = value; } }
        #endregion
        #region 读数据服务
        /// <summary>
        /// 重新建立季度词典
        /// </summary>
        public static void RefreshQuarterDictionary(string priceDirection)
        {
            //确保季度词典是有序的
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            //将文件名称装入数组
            string[] fileArray = Directory.GetFiles(priceDirection, "*.mdb");
            //逐个读取文件月份
            for (int i = 0; i < fileArray.GetLength(0); i++)
            {
                //去掉扩展名
                string key = Path.GetFileName(fileArray[i]).Replace("Price", "");
                // For "Price2025-7.mdb" the key becomes "2025-7", which parses as July 2025. A
                // name that does not parse as a date throws, and because dic is filled first,
                // quarterDictionary is then left as it was.
                key = key.Replace(".mdb", "");
                DateTime date = Convert.ToDateTime(key);
                //2024年以后的文件按年-月格式命名索引
                if (date.Year > 2024)
                    key = string.Format("{0}-{1:00}", date.Year, date.Month);
                // Add throws on a duplicate key. For example, "Price2025-7.mdb" and
                // "Price2025-07.mdb" both become "2025-07". As with parse errors, this happens
                // before the shared dictionary is cleared.
                dic.Add(key, fileArray[i]);
            }
            // The shared dictionary is cleared and refilled in the SortedDictionary's key order,
            // so keys are added in text order, for example "2023-06" before "2025-07".
            quarterDictionary.Clear();
            foreach (KeyValuePair<string, string> kvp in dic)
            {
                quarterDictionary.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// 季度列表组织成数组
        /// </summary>
        /// <returns>季度数组</returns>
        public static string[] QuarterArray()
        {
            // Copies the keys in the dictionary's enumeration order, giving a plain array of
            // quarter names.
            string[] array = new string[QuarterDictionary.Count];
            int i = 0;
            foreach (KeyValuePair<string, string> kvp in QuarterDictionary)
            {
                array[i] = kvp.Key;
                i++;
            }
            return array;
        }
        /// <summary>
        /// 按指定季度建立目录树
        /// </summary>
        /// <param name="quarter">季度词典索引</param>
        /// <returns>树形目录</returns>
        public static CatalogueNode PriceCatalogue(string quarter)
        {
            //建立树形目录根结点
            CatalogueNode root = new CatalogueNode("目录", 0);
            //声明数据库自定义连接字符串
            string ConnStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", QuarterDictionary[quarter]);
            //将数据库添加到连接字符串
            using (OleDbConnection conn = new OleDbConnection(ConnStr))
            {
                //打开数据库连接
                conn.Open();
                //递归添加子结点
                AddCatalogueNode(root, conn);
                conn.Close();
            }
            // The root has Mlid 0, so its children are the catalogue rows whose parent is 0.
            return root;
        }
        /// <summary>
        /// 递归加载目录子结点
        /// </summary>
        /// <param name="node">第一次调用输入根结点</param>
        /// <param name="connection">数据库连接</param>
        private static void AddCatalogueNode(CatalogueNode node, OleDbConnection connection)
        {
            //从目录表中选取父结点为node.Mlid的子结点
            String sqlstr = @"SELECT * FROM clmlb WHERE parent = @mlid";
            // One command is run per node, and each row's subtree is loaded before the next row is
            // read. The parent links must form a tree, because a row that is its own ancestor
            // would make the recursion never end.
            using (OleDbCommand cmd = new OleDbCommand(sqlstr, connection))
            {
                //编译sql指令
                cmd.Parameters.Add("@mlid", OleDbType.Integer).Value = node.Mlid;
                // This reader stays open while the recursive call runs further commands on the
                // same connection.
                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    //逐条读取子结点
                    while (dr.Read())
                    {
                        // The flmc text is trimmed for display, and ID becomes the child's Mlid,
                        // which is used as the parent value for the next level.
                        CatalogueNode childnode = new CatalogueNode(((string)dr["flmc"]).Trim(),Convert.ToInt32(dr["ID"]));
                        // Have is the inverse of the isnd flag stored in the row.
                        childnode.Have = !(bool)dr["isnd"];
                        node.Nodes.Add(childnode);
                        //递归调用
                        AddCatalogueNode(childnode, connection);
                    }
                }
            }
        }
        /// <summary>
        /// 指定季度和目录ID查询价格表
        /// </summary>
        /// <param name="quarter">季度词典索引</param>
        /// <param name="catalogueID">目录ID</param>
        /// <returns>查询到的价格表</returns>
        public static DataTable PriceTable(string quarter, int catalogueID)
        {
            // The columns come from scjgb. When no row has this mlid, the table has those columns
            // but no rows.
            DataTable table = new DataTable();
            //声明数据库自定义连接字符串
            string ConnStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", QuarterDictionary[quarter]);
            //将数据库添加到连接字符串
            using (OleDbConnection conn = new OleDbConnection(ConnStr))
            {
                conn.Open();
                //查询指令
                String sqlstr = @"SELECT * FROM scjgb WHERE mlid = @mlid";
                using (OleDbCommand cmd = new OleDbCommand(sqlstr, conn))
                {
                    //编译sql指令
                    cmd.Parameters.Add("@mlid", OleDbType.Integer).Value = catalogueID;
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        //加载数据
                        table.Load(dr, LoadOption.OverwriteChanges);
                    }
                }
                conn.Close();
            }
            return table;
        }
        /// <summary>
        /// 按指定季度和条件查询价格表
        /// </summary>
        /// <param name="args">查询参数</param>
        /// <returns>查询到的价格表</returns>
        public static DataTable SeekPrice(QueryArgs args)
        {
            // An empty clmc returns a table with no columns and no rows, without opening any
            // database.
            DataTable table = new DataTable();
            if (args.clmc == "")
                return table;

            // An unknown quarter key throws KeyNotFoundException before any connection is made.
            string mdbfile = QuarterDictionary[args.quarter];

            //声明数据库自定义连接字符串
            string ConnStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", mdbfile);
            //将数据库添加到连接字符串
            using (OleDbConnection cn = new OleDbConnection(ConnStr))
            {
                //打开数据库连接
                cn.Open();
                //有材料编号时按辅材用途查询
                if (args.clbh.Length > 0)
                {
                    // clbh must not be null here, because its Length is read just above.
                    string flsy = "";
                    string sqlstr = "SELECT flsy FROM flsyb WHERE clbh = @clbh";
                    using (OleDbCommand flsycmd = new OleDbCommand(sqlstr, cn))
                    {
                        flsycmd.Parameters.Add("@clbh", OleDbType.Char).Value = args.clbh;
                        using (OleDbDataReader flsydr = flsycmd.ExecuteReader())
                        {
                            // Only the first flsyb row for the clbh is used. A DBNull flsy turns
                            // into "" through the as cast.
                            if (flsydr.Read())
                                flsy = flsydr["flsy"] as string ?? "";
                        }
                    }
                    if (flsy.Length > 0)
                    {
                        string condition = "";
                        List<string> flsyValues = new List<string>();
                        // Splits the flsy value on ';'. For "A; B;" this yields "A" and " B"
                        // (trimmed to "B") and the condition "flsy=@flsy0 Or flsy=@flsy1". Empty
                        // pieces are skipped before numbering, so numbers stay contiguous.
                        foreach (string flsyPart in flsy.Split(new char[] { ';' }))
                        {
                            if (flsyPart != "")
                            {
                                condition += (condition.Length > 0 ? " Or " : "") + String.Format("flsy=@flsy{0}", flsyValues.Count);
                                flsyValues.Add(flsyPart.Trim());
                            }
                        }
                        //查询指令以辅材用途为条件
                        sqlstr = "SELECT * FROM scjgb WHERE " + condition;
                        using (OleDbCommand cmd = new OleDbCommand(sqlstr, cn))
                        {
                            // OLE DB binds these parameters by position, so they are added in the
                            // same order as the placeholders appear in the condition.
                            for (int i = 0; i < flsyValues.Count; i++)
                                cmd.Parameters.Add("@flsy" + i, OleDbType.Char).Value = flsyValues[i];
                            using (OleDbDataReader dr = cmd.ExecuteReader())
                            {
                                //加载数据
                                table.Load(dr, LoadOption.OverwriteChanges);
                            }
                        }
                    }
                    // If the flsy search found nothing, or the clbh had no flsy, the code falls
                    // through to the name searches with the table still empty.
                    if (table.Rows.Count > 0)
                    {
                        return table;
                    }
                }
                //查询指令以材料名为条件
                string priceSql = "SELECT * FROM scjgb WHERE clmc = @clmc";
                using (OleDbCommand cmd = new OleDbCommand(priceSql, cn))
                {
                    //编译sql指令
                    cmd.Parameters.Add("@clmc", OleDbType.Char).Value = args.clmc;
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        //加载数据
                        table.Load(dr, LoadOption.OverwriteChanges);
                    }
                    //查询是否有记录
                    if (table.Rows.Count > 0)
                    {
                        // Every later search loads into this same table, which only reaches them
                        // while it still has no rows, so results are never mixed.
                        return table;
                    }
                }

                //将材料名分割
                string[] words = args.clmc.Split(new char[] { ' ', '(', ')', '（', '）', '\u3000' }, StringSplitOptions.RemoveEmptyEntries);
                // The name is split on ASCII and full-width spaces and brackets. The first piece
                // is taken as the material and the second as the specification. For example "钢管
                // (DN50)" gives material "钢管" and ggxh "DN50".
                string material = words[0];
                // words[0] needs at least one piece, so a clmc made only of spaces and brackets,
                // such as "()", makes the indexing throw. Text after a second piece is ignored.
                string ggxh = "";
                if (words.Length > 1) ggxh = words[1];
                //去掉规格型号中的一些文字
                ggxh = ggxh.Replace("MPa", "");
                // For example, "1.6MPa" becomes "1.6" and "[10" becomes "10", so the spec can
                // match names that write it differently.
                ggxh = ggxh.Replace("[", "");
                // When the name has no spec piece, the combined search is skipped.
                if (ggxh.Length > 0)
                {
                    //再次按材料、规格型号查询
                    priceSql = "SELECT * FROM scjgb WHERE clmc LIKE @clmc AND clmc LIKE @ggxh";
                    // Both LIKE tests are applied to clmc, so a row matches when its name contains
                    // both the material and the spec anywhere, in either order.
                    using (OleDbCommand cmd = new OleDbCommand(priceSql, cn))
                    {
                        //编译sql指令
                        cmd.Parameters.Add("@clmc", OleDbType.Char).Value = "%" + material + "%";
                        cmd.Parameters.Add("@ggxh", OleDbType.Char).Value = "%" + ggxh + "%";
                        using (OleDbDataReader dr = cmd.ExecuteReader())
                        {
                            //加载数据
                            table.Load(dr, LoadOption.OverwriteChanges);
                        }
                    }
                    if (table.Rows.Count > 0)
                    {
                        return table;
                    }
                }


                //再次按材料查询
                priceSql = "SELECT * FROM scjgb WHERE clmc LIKE @clmc";
                //编译sql指令
                using (OleDbCommand cmd = new OleDbCommand(priceSql, cn))
                {
                    // The spec is dropped and any name containing the material text matches.
                    cmd.Parameters.Add("@clmc", OleDbType.Char).Value = "%" + material + "%";
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        //加载数据
                        table.Load(dr, LoadOption.OverwriteChanges);
                    }
                }
                if (table.Rows.Count > 0)
                {
                    return table;
                }

                //最后按关键词查询
                string keyword = "";
                //查询关键词
                string wordSql = "SELECT * FROM Word";
                // The whole Word table is read in order until a match is found.
                using (OleDbCommand cmd = new OleDbCommand(wordSql, cn))
                {
                    //逐个查找关键字
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The first word row whose text occurs in material wins, so the result
                            // depends on the order in which the Word table returns its rows. Null
                            // word values would fail the cast.
                            if (material.Contains((string)dr["word"]))
                            {
                                // Only the material piece is tested, not the spec. Contains is an
                                // ordinal, case-sensitive test.
                                keyword = (string)dr["word"];
                                break;
                            }
                        }
                    }

                }
                // With no matching keyword, the method returns the empty table, which still has
                // the scjgb columns from the earlier loads.
                if (keyword.Length > 0)
                {

                    //按关键词查询材料名
                    priceSql = "SELECT * FROM scjgb WHERE clmc LIKE @word";
                    using (OleDbCommand cmd = new OleDbCommand(priceSql, cn))
                    {
                        // Any name containing the keyword matches, which is broader than the
                        // material search because the keyword can be a shorter part of the
                        // material.
                        cmd.Parameters.Add("@word", OleDbType.Char).Value = "%" + keyword + "%";
                        using (OleDbDataReader dr = cmd.ExecuteReader())
                        {
                            //加载数据
                            table.Load(dr, LoadOption.OverwriteChanges);
                        }
                    }
                }
                cn.Close();
            }
            // Every path returns a table. An empty one means every stage found nothing.
            return table;
        }

        /// <summary>
        /// 指定季度和材料名输入栏中的一个字查询名称中包含该字的材料列表
        /// </summary>
        /// <param name="quarter">季度词典索引</param>
        /// <param name="word">一个字</param>
        /// <returns>查询到的材料列表</returns>
        public static DataTable SeekPrice(string quarter, string word)
        {
            // An empty word returns a table with no columns, without opening the database.
            DataTable table = new DataTable();
            if (word.Length != 0)
            {
                //查询结果存储在临时内存表
                //声明数据库自定义连接字符串
                string ConnStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", QuarterDictionary[quarter]);
                //将数据库添加到连接字符串
                using (OleDbConnection connection = new OleDbConnection(ConnStr))
                {
                    //打开数据库连接
                    connection.Open();
                    //查询指令
                    String sqlstr = @"SELECT * FROM scjgb WHERE clmc LIKE @word";
                    using (OleDbCommand commander = new OleDbCommand(sqlstr, connection))
                    {
                        //编译sql指令
                        commander.Parameters.Add("@word", OleDbType.Char).Value = "%" + word + "%";
                        // The % marks around word make this a contains-match, for example "管"
                        // matches any name that includes that character.
                        using (OleDbDataReader reader = commander.ExecuteReader())
                        {
                            //加载数据
                            table.Load(reader, LoadOption.OverwriteChanges);
                        }
                    }
                    connection.Close();
                }
            }
            return table;
        }

        /// <summary>
        /// 检查数据库是否为不含税价格
        /// </summary>
        /// <param name="quarter">季度词典索引</param>
        /// <returns>不含税状态</returns>
        public static bool IsNoTax(string quarter)
        {
            // The result is decided by whether the zzsl column can be read. Only an exception from
            // the query turns it false. An empty scjgb still gives true, because ExecuteScalar
            // returns null there without throwing.
            bool result = true;
            //声明数据库自定义连接字符串
            string ConnStr = String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", QuarterDictionary[quarter]);
            //将数据库添加到连接字符串
            using (OleDbConnection connection = new OleDbConnection(ConnStr))
            {
                // Open sits outside the try, so a missing or unreadable file throws to the caller
                // instead of returning false.
                connection.Open();
                //查询指令
                String sqlstr = @"SELECT zzsl FROM scjgb";

                using (OleDbCommand commander = new OleDbCommand(sqlstr, connection))
                {
                    try
                    { commander.ExecuteScalar(); }
                    catch
                    {
                        // Any failure of the query gives false, including a missing scjgb table,
                        // not only a missing zzsl column.
                        result = false;
                    }
                }
                connection.Close();
            }
            return result;
        }
        #endregion
        #region 服务方法
        /// <summary>
        /// 目录树形结点
        /// </summary>
        public class CatalogueNode : TreeNode
        {
            /// <summary>
            /// Set only through the two-argument constructor and read-only afterwards. The
            /// parameterless constructor leaves it at 0, the same id as the root.
            /// </summary>
            private int mlid;
            /// <summary>
            /// Filled by AddCatalogueNode from the row's isnd flag and false until then.
            /// </summary>
            private bool have;
            public CatalogueNode() { }
            public CatalogueNode(string text, int mlid) : base(text) { this.mlid = mlid; }
            /// <summary>
            /// 目录ID的读访问器
            /// </summary>
            public int Mlid { get { return this.mlid; } }
            /// <summary>
            /// 是否有数据
            /// </summary>
            public bool Have { get { return this.have; } set { this.have = value; } }
        }

        /// <summary>
        /// 查询参数结构体
        /// </summary>
        public struct QueryArgs
        {
            /// <summary>
            /// 季度词典索引
            /// </summary>
            public string quarter;
            /// <summary>
            /// 材料编号
            /// </summary>
            public string clbh;
            /// <summary>
            /// 材料名称
            /// </summary>
            public string clmc;
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="quarter"></param>
            /// <param name="clbh"></param>
            /// <param name="clmc"></param>
            public QueryArgs(string quarter, string clbh, string clmc)
            {
                // SeekPrice reads clmc and clbh without null checks, so both should be set. Use ""
                // for no clbh, because a default QueryArgs leaves both fields null.
                this.quarter = quarter;
                this.clbh = clbh;
                this.clmc = clmc;
            }
        }
        #endregion
    }
}
