/*
 * Builds a catalogue tree of cost templates from the .mdb databases in the Direction folder. It
 * also turns a chosen catalogue entry into cost rules, each holding nested cost items. The
 * constructor sets the static Direction, which CatalogueTree and GetCostRule both read, so a
 * CostModule must be created before those static methods are used. CatalogueTree opens each
 * database, and AddCostModuleNode walks its Catalogue table by ParentID into CatalogueNode
 * children that carry that database's connection string. GetCostRuleList later uses that string to
 * query the CostModule table, and RecursiveCostTable nests those rows by ParentID. LabourIndex and
 * LabourQuarters read a LabourIndex table through a connection string the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;

namespace TelneLix
{
    public class CostModule
    {
        /// <summary>
        /// Label of the root node. GetCostRule strips the same text as a literal from catalogue
        /// paths, so the two must change together.
        /// </summary>
        private const string RootText = "取费模板";

        /// <summary>
        /// Static, so every instance shares one folder, and the most recently constructed
        /// CostModule decides it.
        /// </summary>
        public static string Direction { get; private set; }

        public CostModule(string direction)
        {
            Direction = direction;
        }

        /// <summary>
        /// 树型目录结构
        /// </summary>
        public static CatalogueNode CatalogueTree()
        {
            CatalogueNode rootNode = new CatalogueNode(RootText);

            string[] databases = Directory.GetFiles(Direction, "*.mdb");
            
            // Sorting ascending and then looping from the last index adds module nodes in
            // descending file-name order.
            Array.Sort(databases);
            for (int i = databases.GetLength(0) - 1; i > -1; i--)
            {
                // 模板名
                string moduleName = Path.GetFileName(databases[i]).Replace(".mdb", "");
                // Replace removes every ".mdb" in the name, so "Road.mdb" gives "Road". The node
                // gets no catalogue ID, so its CatID stays 0.
                CatalogueNode moduleNode = new CatalogueNode(moduleName);

                rootNode.Nodes.Add(moduleNode);

                // GetCostRule later parses the file name back out of this exact format, including
                // the trailing ";" after the path.
                string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + databases[i] + ";";
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    connection.Open();

                    // The module node's CatID is 0, so the first query selects the Catalogue rows
                    // whose ParentID is 0 as the top level.
                    AddCostModuleNode(moduleNode, connection, connectionString);

                    connection.Close();
                }
            }

            return rootNode;
        }

        /// <summary>
        /// 递归添加树节点
        /// </summary>
        private static void AddCostModuleNode(CatalogueNode node, OleDbConnection connection, string connectionString)
        {
            string selectText = "SELECT * FROM Catalogue WHERE ParentID = " + node.CatID;
            OleDbCommand selectCommand = new OleDbCommand(selectText, connection);

            using (OleDbDataReader reader = selectCommand.ExecuteReader())
            {
                // Column names are collected first so that TypeAlias and TypeFilter are read only
                // when the table has them. When a column is absent the property stays null, which
                // String.IsNullOrEmpty treats as having no alias.
                List<string> columns = new List<string>();
                foreach (DataRow row in reader.GetSchemaTable().Rows)
                {
                    columns.Add((string)row["ColumnName"]);
                }

                while (reader.Read())
                {
                    CatalogueNode childNode = new CatalogueNode(((string)reader["GroupLevel"]).Trim(), Convert.ToInt32(reader["ID"]));
                    childNode.Have = (bool)reader["have"];
                    childNode.Notes = Convert.IsDBNull(reader["notes"]) ? "" : (string)reader["notes"];
                    childNode.ConnectionString = connectionString;

                    if (columns.Contains("TypeAlias"))
                    {
                        childNode.TypeAlias = Convert.IsDBNull(reader["typealias"]) ? "" : (string)reader["typealias"];
                    }
                    if (columns.Contains("TypeFilter"))
                    {
                        childNode.TypeFilter = Convert.IsDBNull(reader["typefilter"]) ? "" : (string)reader["typefilter"];
                    }
                    node.Nodes.Add(childNode);

                    // Depth-first recursion on the same open connection, run while this reader is
                    // still open. Children keep the order in which the reader returns them.
                    AddCostModuleNode(childNode, connection, connectionString);
                }
            }
        }

        /// <summary>
        /// 递归取出所有供选用的费用标准（包括统一选定的子标准）
        /// </summary>
        public static List<CostRule> GetCostRuleList(CatalogueNode catalogueNode)
        {
            List<CostRule> costRules = new List<CostRule>();

            // A node without an alias yields at most one rule, built from the node itself.
            if (String.IsNullOrEmpty(catalogueNode.TypeAlias))
            {
                CostRule costRule = GetCostRule(catalogueNode);
                if (costRule != null)
                {
                    costRules.Add(costRule);
                }
            }
            else
            {
                CostRule costRule = null;

                // A node with an alias stands for its whole sibling group. Every child of the
                // parent, including this node, is tried, and siblings whose Have is false are
                // skipped. The list may therefore be empty.
                foreach (CatalogueNode node in catalogueNode.Parent.Nodes)
                {
                    costRule = GetCostRule(node);
                    if (costRule != null)
                    {
                        costRules.Add(costRule);
                    }
                }
            }

            return costRules;
        }

        /// <summary>
        /// 取费计算项
        /// </summary>
        private static CostRule GetCostRule(CatalogueNode catalogueNode)
        {
            CostRule costRule = null;
            // Returns null when the node has no cost standard; both callers drop null results.
            if (catalogueNode.Have)
            {
                costRule = new CostRule();

                // Example: with Direction "C:\T" and Data Source "C:\T\Road.mdb;", the text after
                // "C:\T" plus one separator is "Road.mdb;", which becomes "Road".
                int index = catalogueNode.ConnectionString.IndexOf(Direction);
                costRule.CostModuleFile = catalogueNode.ConnectionString.Substring(index + Direction.Length + 1).Replace(".mdb;", "");
                costRule.TypeName = catalogueNode.Text;
                costRule.TypeAlias = catalogueNode.TypeAlias;
                costRule.TypeFilter = catalogueNode.TypeFilter;

                if (String.IsNullOrEmpty(catalogueNode.TypeAlias))
                {
                    costRule.CatalogueID = catalogueNode.CatID;
                    // Example: the full path "<root>\Road\Bridge" becomes "<root>/Road/Bridge" and
                    // then "Road/Bridge" once the root prefix is removed.
                    costRule.CataloguePath = catalogueNode.FullPath.Replace("\\", "/").Replace("取费模板/", "");
                }
                else
                {
                    // Alias nodes report their parent's ID and path, so the rules in one alias
                    // group share these values and differ by TypeName.
                    costRule.CatalogueID = ((CatalogueNode)catalogueNode.Parent).CatID;
                    costRule.CataloguePath = ((CatalogueNode)catalogueNode.Parent).FullPath.Replace("\\", "/").Replace("取费模板/", "");
                }

                // 查询收费标准
                DataTable tableCostModule = new DataTable();
                using (OleDbConnection connection = new OleDbConnection(catalogueNode.ConnectionString))
                {
                    connection.Open();

                    string selectText = "SELECT * FROM CostModule WHERE CatID = @CatID";
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter(selectText, connection))
                    {
                        adapter.SelectCommand.CommandType = CommandType.Text;
                        // OleDb binds parameters by position, not by name, so this single
                        // parameter fills the one placeholder.
                        adapter.SelectCommand.Parameters.Add("@CatID", OleDbType.Integer);
                        // The cost items come from the node's own CatID, even for an alias node
                        // whose CatalogueID is the parent's.
                        adapter.SelectCommand.Parameters["@CatID"].Value = catalogueNode.CatID;

                        adapter.Fill(tableCostModule);
                    }

                    connection.Close();
                }

                // Items with ParentID 0 form the top level of the rule's CostItems.
                RecursiveCostTable(tableCostModule, 0, costRule.CostItems);
            }

            return costRule;
        }

        /// <summary>
        /// 递归取费计算表，并且按Sn排序
        /// </summary>
        private static void RecursiveCostTable(DataTable tableCost, int parent, List<CostItem> costItems)
        {
            // Each call keeps only the direct children of one parent and orders them by Sn, so
            // every level of the tree is sorted.
            string rowFilter = String.Format("ParentID={0}", parent);
            using (DataView view = new DataView(tableCost, rowFilter, "Sn", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowView in view)
                {
                    bool precalc = false;
                    // Tables without a Precalc or Print column fall back to false and true
                    // respectively.
                    if (tableCost.Columns.Contains("Precalc"))
                    {
                        precalc = (bool)rowView["Precalc"];
                    }

                    bool print = true;
                    if (tableCost.Columns.Contains("Print"))
                    {
                        print = (bool)rowView["Print"];
                    }

                    CostItem costItem = new CostItem(
                        rowView["Name"],
                        rowView["Formula"],
                        rowView["Rate"],
                        rowView["FeeCode"],
                        rowView["Notes"],
                        precalc,
                        print);
                    costItems.Add(costItem);

                    // The row's Id becomes the parent filter for the next level, and the children
                    // fill this item's Children list.
                    RecursiveCostTable(tableCost, Convert.ToInt32(rowView["Id"]), costItem.Children);
                }
            }
        }

        /// <summary>
        /// 当前地区人工调整系统
        /// </summary>
        public static decimal LabourIndex(string connectionString, string region, string quarter)
        {
            decimal index = 0;
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();

                string commandText = "SELECT index FROM LabourIndex WHERE region=@region AND quarter=@quarter";
                OleDbCommand command = new OleDbCommand(commandText, connection);
                // The parameters are added in the same order as the placeholders, because OleDb
                // binds them by position.
                command.Parameters.Add("@region", OleDbType.Char).Value = region;
                command.Parameters.Add("@quarter", OleDbType.Char).Value = quarter;

                // When no row matches, ExecuteScalar returns null and Convert.ToDecimal turns it
                // into 0, so a missing region and quarter pair reads as an index of 0.
                index = Convert.ToDecimal(command.ExecuteScalar());

                connection.Close();
            }

            return index;
        }

        /// <summary>
        /// 季度表
        /// </summary>
        public static List<string> LabourQuarters(string connectionString)
        {
            List<string> quarters = new List<string>();

            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();

                // There is no ORDER BY, so the quarters come back in whatever order the database
                // returns them.
                string commandText = "SELECT DISTINCT quarter FROM LabourIndex";
                OleDbCommand command = new OleDbCommand(commandText, connection);

                OleDbDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    quarters.Add((string)reader["quarter"]);
                }

                connection.Close();
            }

            return quarters;
        }

        /// <summary>
        /// 目录树节点
        /// </summary>
        public class CatalogueNode : TreeNode
        {
            public CatalogueNode() { }

            public CatalogueNode(string text) : base(text) { }

            /// <summary>
            /// Only this constructor sets CatID; nodes made with the other two keep 0.
            /// </summary>
            public CatalogueNode(string text, int catId) : base(text)
            {
                this.CatID = catId;
            }

            /// <summary>
            /// 模板文件ConnectionString
            /// </summary>
            public string ConnectionString { get; set; }

            /// <summary>
            /// 目录项ID
            /// </summary>
            public int CatID { get; private set; }

            /// <summary>
            /// 目录项对应的费用标准
            /// </summary>
            public bool Have { get; set; }

            /// <summary>
            /// 目录项备注
            /// </summary>
            public string Notes { get; set; }

            /// <summary>
            /// 取费名称
            /// </summary>
            public string TypeAlias { get; set; }

            /// <summary>
            /// 取费标准选择过滤
            /// </summary>
            public string TypeFilter { get; set; }
        }

        /// <summary>
        /// 费用项
        /// </summary>
        public class CostItem
        {
            public string Name { get; set; }
            public string Formula { get; set; }
            public decimal Rate { get; set; }
            public string FeeCode { get; set; }
            public string Notes { get; set; }
            /// <summary>
            /// 预先计算
            /// </summary>
            public bool Precalc { get; set; }
            /// <summary>
            /// 打印计算结果
            /// </summary>
            public bool Print { get; set; }

            public List<CostItem> Children { get; set; }

            /// <summary>
            /// Takes raw row values as objects so that DBNull can be replaced by defaults: empty
            /// strings, a Rate of 0, a Precalc of false and a Print of true.
            /// </summary>
            public CostItem(object name, object formula, object rate, object feecode, object notes, object precalc, object print)
            {
                Name = Convert.IsDBNull(name) ? "" : (string)name;
                Formula = Convert.IsDBNull(formula) ? "" : (string)formula;
                Rate = Convert.IsDBNull(rate) ? 0 : Convert.ToDecimal(rate);
                FeeCode = Convert.IsDBNull(feecode) ? "" : (string)feecode;
                Notes = Convert.IsDBNull(notes) ? "" : (string)notes;
                Precalc = Convert.IsDBNull(precalc) ? false : (bool)precalc;
                Print = Convert.IsDBNull(print) ? true : (bool)print;

                this.Children = new List<CostItem>();
            }
        }

        /* 取费标准 */
        public class CostRule
        {
            public string CostModuleFile { get; set; }
            public string CataloguePath { get; set; }
            public int CatalogueID { get; set; }
            public string TypeName { get; set; }
            public string TypeAlias { get; set; }
            public string TypeFilter { get; set; }

            /// <summary>
            /// Every string starts empty and CostItems starts as an empty list, so a rule's fields
            /// are non-null until a caller sets one to null. CatalogueID stays 0 until GetCostRule
            /// sets it.
            /// </summary>
            public CostRule()
            {
                this.CostModuleFile = "";
                this.CataloguePath = "";
                this.TypeName = "";
                this.TypeAlias = "";
                this.TypeFilter = "";

                this.CostItems = new List<CostItem>();
            }

            public List<CostItem> CostItems { get; set; }
        }
    }
}
