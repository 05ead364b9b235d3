/*
 * Reads a Jet database file through one OLE DB connection and turns its tables into lists,
 * dictionaries, DataTables and TreeNode trees for the rest of the program. The constructor opens
 * the connection, every query method reuses it, and Dispose closes it, so all calls must happen
 * between construction and disposal. Trees are built in two ways: rows are loaded once into a
 * DataTable and walked by recursing over DataView filters on a parent column, or one query is run
 * per level while recursing. Guide and quota lookups are passed on to QuotaLib, and two helper
 * methods write derived values back into the qdml table.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using TelneLix;

namespace TelneLix
{
    /// <summary>
    /// Owns a single open connection for its whole lifetime. Callers should dispose it, because
    /// only Dispose(true) closes the connection and the finalizer leaves it alone.
    /// </summary>
    public class ListBase : IDisposable
    {
        /// <summary>
        /// Opened in the constructor and shared by every method. Some methods open a second command
        /// or reader while a reader on this connection is still open, for example
        /// RecurseCostCatalogue, GetCostRules and HelpSetQdmlHave.
        /// </summary>
        private OleDbConnection connection;
        /// <summary>
        /// Set by the first Dispose call so that cleanup runs at most once.
        /// </summary>
        private bool disposed = false;
        private string listBasePath;

        public ListBase(string listBasePath)
        {
            this.listBasePath = listBasePath;
            // The path is inserted as-is as the Data Source. Open is called right away, so a
            // missing or unreadable file throws here and no object is returned.
            string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + listBasePath + ";";
            connection = new OleDbConnection(connectionString);
            connection.Open();
        }

        #region IDisposable 成员

        /// <summary>
        /// The connection is already closed at this point, so finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is false only when called from the finalizer. In that case the connection is
        /// not touched, because managed objects may already have been finalized. A second call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    connection.Close();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Only marks the object disposed. It never closes the connection.
        /// </summary>
        ~ListBase()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Copied onto each CostCatalogueNode that CollectCatalogue and RecurseCostCatalogue
        /// create.
        /// </summary>
        public string ListBasePath
        {
            get { return listBasePath; }
        }

        /// <summary>
        /// 单位工程专业清单
        /// </summary>
        /// <returns>专业清单信息</returns>
        public string[] ZylbArray()
        {
            // Each element is the trimmed zylb value of one row, in zybh order. An empty table
            // gives an empty array.
            string[] result;
            using (DataTable table = new DataTable())
            {
                string sql = "SELECT * FROM zylb ORDER BY zybh";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        table.Load(reader, LoadOption.OverwriteChanges);
                    }
                }

                int i = 0;
                result = new string[table.Rows.Count];
                foreach (DataRow row in table.Rows)
                {
                    result[i] = row["zylb"].ToString().Trim();
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps zybh to the untrimmed zylb text. The (byte) cast needs the column to hold a byte,
        /// and the (string) cast throws on DBNull. A repeated zybh makes Add throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<byte, string> ZylbDictionary()
        {
            Dictionary<byte, string> result = new Dictionary<byte, string>();
            using (DataTable table = new DataTable())
            {
                string sql = "SELECT * FROM zylb ORDER BY zybh";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        table.Load(reader, LoadOption.OverwriteChanges);
                    }
                }

                foreach (DataRow row in table.Rows)
                {
                    byte zybh = (byte)row["zybh"];
                    string zylb = (string)row["zylb"];
                    result.Add(zybh, zylb);
                }
            }
            return result;
        }

        /// <summary>
        /// 单位工程专业清单
        /// </summary>
        /// <returns>专业清单信息</returns>
        public DataTable ZybhZylbTable()
        {
            // Unlike the two methods above, the table is not disposed, and ownership passes to the
            // caller. It has only the zybh and zylb columns, in zybh order.
            DataTable result = new DataTable();
            string sql = "SELECT zybh,zylb FROM zylb ORDER BY zybh";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    result.Load(reader, LoadOption.OverwriteChanges);
                }
            }
            return result;
        }

        /// <summary>
        /// 专业定额指引
        /// </summary>
        /// <returns>定额指引</returns>
        public string[] GuideArray()
        {
            // Returns the trimmed zymc of every zydh row, ordered by zydh. The index i follows
            // that row order.
            DataTable table = new DataTable();
            string sql = "SELECT * FROM zydh ORDER BY zydh";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader, LoadOption.OverwriteChanges);
                }
            }

            int i = 0;
            string[] guideArray = new string[table.Rows.Count];
            foreach (DataRow row in table.Rows)
            {
                guideArray[i] = row["zymc"].ToString().Trim();
                i++;
            }
            return guideArray;
        }

        /// <summary>
        /// Reads the semicolon-separated mrde list of one zydh row and keeps only the codes found
        /// in QuotaLib.QuotaInfoDictionary, paired with their Demc name. Unknown codes are dropped
        /// silently. If no row matches, ExecuteScalar returns null and ToString throws
        /// NullReferenceException.
        /// </summary>
        public DataTable DefaultQuotaTable(byte zydh)
        {
            DataTable quotaTable = new DataTable("DefaultQuotaTable");
            quotaTable.Columns.Add("dedh", typeof(string));
            quotaTable.Columns.Add("demc", typeof(string));

            string sql = "SELECT mrde FROM zydh WHERE zydh = @zydh";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@zydh", OleDbType.Integer).Value = zydh;
                string mrdes = command.ExecuteScalar().ToString();
                foreach (string dedh in mrdes.Split(';'))
                {
                    if (QuotaLib.QuotaInfoDictionary.ContainsKey(dedh))
                    {
                        QuotaInfo info = QuotaLib.QuotaInfoDictionary[dedh];
                        quotaTable.Rows.Add(dedh, info.Demc);
                    }
                }
            }
            return quotaTable;
        }

        /// <summary>
        /// Same as DefaultQuotaTable, but reads the kxde column, so the table lists the optional
        /// codes instead of the default ones.
        /// </summary>
        public DataTable OptionalQuotaTable(byte zydh)
        {
            DataTable quotaTable = new DataTable("OptionalQuotaTable");
            quotaTable.Columns.Add("dedh", typeof(string));
            quotaTable.Columns.Add("demc", typeof(string));

            string sql = "SELECT kxde FROM zydh WHERE zydh = @zydh";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@zydh", OleDbType.Integer).Value = zydh;
                string kxdes = command.ExecuteScalar().ToString();
                foreach (string dedh in kxdes.Split(';'))
                {
                    if (QuotaLib.QuotaInfoDictionary.ContainsKey(dedh))
                    {
                        QuotaInfo info = QuotaLib.QuotaInfoDictionary[dedh];
                        quotaTable.Rows.Add(dedh, info.Demc);
                    }
                }
            }
            return quotaTable;
        }

        /// <summary>
        /// 默认定额档号
        /// </summary>
        public string DefaultQuota(byte zybh, byte zydh)
        {
            // Looks up the dedh code for one zybh and zydh pair. OLE DB binds parameters by
            // position, so they must be added in the same order as the placeholders.
            string sql = "SELECT dedh FROM dedh WHERE zybh = @zybh AND zydh = @zydh";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@zybh", OleDbType.TinyInt).Value = zybh;
                command.Parameters.Add("@zydh", OleDbType.TinyInt).Value = zydh;
                // Convert.ToString turns both a null scalar (no row) and DBNull into an empty
                // string, so callers get "" rather than an exception.
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Every key in a row's semicolon-separated keys column maps to that row's zybh. The same
        /// key appearing twice in any rows makes Add throw.
        /// </summary>
        public Dictionary<string, byte> ZybhKeyDictionary()
        {
            Dictionary<string, byte> result = new Dictionary<string, byte>();
            using (DataTable table = new DataTable())
            {
                string sql = "SELECT zybh,keys FROM zylb";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        table.Load(reader, LoadOption.OverwriteChanges);
                    }
                }

                foreach (DataRow row in table.Rows)
                {
                    string keys = (string)row["keys"];
                    string[] keyArray = keys.Split(';');
                    foreach (string key in keyArray)
                    {
                        result.Add(key, (byte)row["zybh"]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the qdml catalogue tree for one zybh. The first mllx = 0 row becomes the root,
        /// and if there is none, null is returned. All rows with mllx below 3 are then preloaded
        /// and attached under the root. Direct children that ended up with no nodes get one more
        /// level loaded through AddCatalogueNode.
        /// </summary>
        public ListCatalogueNode ListCatalogue(byte zybh)
        {
            ListCatalogueNode root = null;
            using (OleDbCommand command = new OleDbCommand("SELECT * FROM qdml WHERE mllx = 0 And zybh = @zybh", connection))
            {
                command.Parameters.Add("@zybh", OleDbType.Integer).Value = zybh;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    // Only the first matching row is used as the root. Any further mllx = 0 rows
                    // for the same zybh are ignored.
                    if (reader.Read())
                    {
                        string text = reader["mlmc"].ToString().Trim();
                        int id = Convert.ToInt32(reader["ID"]);
                        root = new ListCatalogueNode(text, id, ListCatalogueNodeType.Text);
                    }
                }
            }
            if (root != null)
            {
                DataTable catalogue = new DataTable("catalogue");
                // Only levels with mllx below 3 are preloaded. HelpSetQdmlMllx numbers roots 0 and
                // deeper levels upward.
                using (OleDbCommand command = new OleDbCommand("SELECT * FROM qdml WHERE zybh = @zybh And mllx < 3", connection))
                {
                    command.Parameters.Add("@zybh", OleDbType.Integer).Value = zybh;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        catalogue.Load(reader, LoadOption.OverwriteChanges);
                    }
                }
                RecurseCatalogueNode(root, catalogue);

                // A top-level child that got nothing from the preloaded table is filled directly
                // from the database, which takes in rows whatever their mllx is.
                foreach (ListCatalogueNode node in root.Nodes)
                {
                    if (node.Nodes.Count == 0)
                    {
                        AddCatalogueNode(node);
                    }
                }
            }
            return root;
        }

        /// <summary>
        /// Attaches every row of catalogue whose parentID equals node.ID, then recurses into each
        /// new node. Recursion ends only if the parentID links contain no cycle.
        /// </summary>
        private void RecurseCatalogueNode(ListCatalogueNode node, DataTable catalogue)
        {
            using (DataView child = new DataView(catalogue, string.Format("parentID = {0}", node.ID), "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowView in child)
                {
                    string text = rowView["mlmc"].ToString().Trim();
                    int id = Convert.ToInt32(rowView["ID"]);
                    // The raw mllx value is cast straight to ListCatalogueNodeType, so the
                    // column's numbers must match the enum values.
                    ListCatalogueNodeType mllx = (ListCatalogueNodeType)rowView["mllx"];
                    ListCatalogueNode childNode = new ListCatalogueNode(text, id, mllx);
                    childNode.Have = (bool)rowView["have"];
                    // The Name is the row ID as text. List nodes added by AddListNode use qdbm as
                    // their Name instead.
                    childNode.Name = string.Format("{0}", id);
                    node.Nodes.Add(childNode);
                    // When have is set, the qdxm items are added before the catalogue children, so
                    // they appear first under the node.
                    if ((bool)rowView["have"])
                    {
                        AddListNode(childNode);
                    }
                    RecurseCatalogueNode(childNode, catalogue);
                }
            }
        }

        /// <summary>
        /// Adds one List node per qdxm row whose mlid is this catalogue node's ID. The text is the
        /// qdbm in full-width brackets followed by qdmc. The (int) cast needs an Integer ID column.
        /// </summary>
        private void AddListNode(ListCatalogueNode node)
        {
            using (OleDbCommand command = new OleDbCommand("SELECT * FROM qdxm WHERE mlid = @mlid", connection))
            {
                command.Parameters.Add("@mlid", OleDbType.Integer).Value = node.ID;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string text = string.Format("［{0}］{1}",
                            reader["qdbm"], reader["qdmc"]);
                        int id = (int)reader["ID"];
                        ListCatalogueNode listNode = new ListCatalogueNode(text, id, ListCatalogueNodeType.List);
                        listNode.Qdbm = (string)reader["qdbm"];
                        listNode.Name = (string)reader["qdbm"];
                        node.Nodes.Add(listNode);
                    }
                }
            }
        }

        /// <summary>
        /// List and Measure nodes are leaves and get nothing. For any other node, only its direct
        /// qdml children are queried, with no zybh or mllx filter. Because the loaded table holds
        /// only those rows, RecurseCatalogueNode adds exactly one level, since the grandchildren
        /// are not in it. Calling this twice on the same node adds the children twice.
        /// </summary>
        public void AddCatalogueNode(ListCatalogueNode node)
        {
            if (node.Type != ListCatalogueNodeType.List &&
                node.Type != ListCatalogueNodeType.Measure)
            {
                DataTable catalogue = new DataTable("catalogue");
                using (OleDbCommand command = new OleDbCommand("SELECT * FROM qdml WHERE parentID = @mlid", connection))
                {
                    command.Parameters.Add("@mlid", OleDbType.Integer).Value = node.ID;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        catalogue.Load(reader, LoadOption.OverwriteChanges);
                    }
                }
                RecurseCatalogueNode(node, catalogue);
            }
        }

        /// <summary>
        /// Returns the qdxm items directly under the given catalogue node, with qdbm, qdmc and qddw
        /// trimmed. Sub-catalogues are not searched.
        /// </summary>
        public List<BasicListItem> BasicListItemList(ListCatalogueNode catalogueNode)
        {
            List<BasicListItem> result = new List<BasicListItem>();
            string sql = "SELECT * FROM qdxm WHERE mlid = @mlid";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@mlid", OleDbType.Integer).Value = catalogueNode.ID;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        BasicListItem item = new BasicListItem(reader["qdbm"].ToString().Trim());
                        item.Qdmc = reader["qdmc"].ToString().Trim();
                        item.Qddw = reader["qddw"].ToString().Trim();
                        result.Add(item);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 读取清单项
        /// </summary>
        /// <param name="qdbm">清单类型+清单编码</param>
        public ListItem ListItem(int qdid, string qdbm)
        {
            // Looks up the row by ID when qdid is positive, and otherwise by qdbm. The returned
            // item always carries the qdbm argument rather than the row's own code. When qdbm has
            // at least 12 characters, the last three are treated as a serial number, and Lsh1 is
            // set to the first higher serial that no qdxm row uses yet.
            ListItem item = null;
            DataRow row = null;
            if (qdid > 0)
            {
                string sql = "SELECT * FROM qdxm WHERE id = @qdid";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    command.Parameters.Add("@qdid", OleDbType.Integer).Value = qdid;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        DataTable table = new DataTable();
                        table.Load(reader);
                        if (table.Rows.Count > 0)
                        {
                            row = table.Rows[0];
                        }
                    }
                }
            }
            else
            {
                string sql = "SELECT * FROM qdxm WHERE qdbm = @qdbm";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    command.Parameters.Add("@qdbm", OleDbType.Char).Value = qdbm;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        DataTable table = new DataTable();
                        table.Load(reader);
                        if (table.Rows.Count > 0)
                        {
                            row = table.Rows[0];

                            // When several rows share the code, the user picks one in a modal
                            // SelectListItem dialog, and its SelectQdxm replaces the first row.
                            if (table.Rows.Count > 1)
                            {
                                SelectListItem frm = new SelectListItem(table);
                                frm.ShowDialog();
                                row = frm.SelectQdxm;
                            }
                        }
                    }
                }
            }

            if (row != null)
            {
                item = new ListItem(qdbm);
                item.Qdid = (int)row["ID"];
                item.Qdmc = row["qdmc"].ToString();
                item.Qddw = row["qddw"].ToString();
                item.Gcnr = row["gcnr"].ToString();
                string xmtz = row["xmtz"].ToString();
                item.ImportXmtz(xmtz);
            }
            // This takes qdbm.Length even on the qdid path, so qdbm must be non-null whenever a
            // row is found.
            if (item != null && qdbm.Length >= 12)
            {
                // Example: qdbm 010101001001 gives Bill 010101001 and Lsh0 1. Convert.ToInt32
                // throws FormatException if the last three characters are not digits.
                item.Bill = qdbm.Substring(0, qdbm.Length - 3);
                item.Lsh0 = Convert.ToInt32(qdbm.Substring(qdbm.Length - 3));
                item.Lsh1 = item.Lsh0 + 1;

                string sql = "SELECT * FROM qdxm WHERE qdbm = @qdbm";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    OleDbParameter parameter = command.Parameters.Add("@qdbm", OleDbType.Char);
                    // Probes Bill plus a three-digit serial, such as 010101001002 and then
                    // 010101001003. It stops at the first code no row uses. Above 999 the format
                    // yields four digits.
                    do
                    {
                        parameter.Value = string.Format("{0}{1:000}", item.Bill, item.Lsh1);
                        using (OleDbDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                item.Lsh1 += 1;
                            }
                            else
                            {
                                break;
                            }
                        }
                    } while (true);
                }
            }
            return item;
        }

        /// <summary>
        /// An argument starting with ID is read as a row ID, for example ID125 becomes 125, and
        /// anything else is matched against qdbm. A missing row, or a null or DBNull jsgz, gives an
        /// empty string.
        /// </summary>
        public string GetJsgz(string qdbm)
        {
            string jsgz = "";
            if (qdbm.StartsWith("ID"))
            {
                int qdid = Convert.ToInt32(qdbm.Substring(2));
                string sql = "SELECT jsgz FROM qdxm WHERE ID = @qdid";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    command.Parameters.Add("@qdid", OleDbType.Integer).Value = qdid;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            jsgz = reader["jsgz"] as string ?? "";
                        }
                    }
                }
            }
            else
            {
                string sql = "SELECT jsgz FROM qdxm WHERE qdbm = @qdbm";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    command.Parameters.Add("@qdbm", OleDbType.Char).Value = qdbm;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            jsgz = reader["jsgz"] as string ?? "";
                        }
                    }
                }
            }
            return jsgz;
        }

        /// <summary>
        /// 根据清单项ID读取指引树
        /// </summary>
        /// <param name="qdid">清单项ID</param>
        /// <returns>指引树</returns>
        public GuideGcnrNode GuideTree(int qdid, byte zydh)
        {
            // Builds the guide tree for one item and zydh. The default quota code comes from the
            // item's zybh through ZybhOfQdid and DefaultQuota. A zero or negative qdid returns
            // null.
            GuideGcnrNode root = null;
            if (qdid > 0)
            {
                using (DataTable guide = new DataTable())
                {
                    string sql = "SELECT * FROM xmzy WHERE qdid = @qdid AND zydh = @zydh ORDER BY gkey";
                    using (OleDbCommand command = new OleDbCommand(sql, connection))
                    {
                        command.Parameters.Add("@qdid", OleDbType.Integer).Value = qdid;
                        command.Parameters.Add("@zydh", OleDbType.TinyInt).Value = zydh;
                        using (OleDbDataReader reader = command.ExecuteReader())
                        {
                            guide.Load(reader, LoadOption.OverwriteChanges);   
                        }
                    }

                    string defaultDedh = DefaultQuota(ZybhOfQdid(qdid), zydh);
                    // This Quota is disposed once the tree is built, so RecurseGuide must finish
                    // all its GetXmmc lookups inside this block.
                    using (Quota quota = QuotaLib.CreateQuota(defaultDedh))
                    {
                        root = new GuideGcnrNode("项目指引", 0, defaultDedh);
                        RecurseGuide(root, guide, quota);
                    }
                }
            }
            return root;
        }

        /// <summary>
        /// Adds a node for every guide row whose gprn equals node.Gkey, and recurses with each
        /// row's gkey. Each row's ckzm list is expanded into quota sub-item nodes. A null quota
        /// stops the whole branch.
        /// </summary>
        private void RecurseGuide(GuideGcnrNode node, DataTable guide, Quota quota)
        {
            if (quota == null) return;

            string rowFilter = string.Format("gprn = {0}", node.Gkey);
            using (DataView gcnr = new DataView(guide, rowFilter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView gcnrRow in gcnr)
                {
                    string gcnrText = gcnrRow["gcnr"].ToString().Trim();
                    int gkey = Convert.ToInt32(gcnrRow["gkey"]);
                    GuideGcnrNode gcnrNode = new GuideGcnrNode(gcnrText, gkey, node.DefaultDedh);
                    node.Nodes.Add(gcnrNode);
                    node.Expand();
                    string ckzm = gcnrRow["ckzm"].ToString().Trim();
                    if (ckzm != "")
                    {
                        foreach (string zmbh in TransforCkzm(ckzm))
                        {
                            // Each code is resolved against the node's default dedh into a dedh
                            // and debh pair. The code itself can name a different quota.
                            complexdebh debh = QuotaLib.AnalyseDebh(zmbh, gcnrNode.DefaultDedh);

                            // When a code belongs to another quota, a new Quota is created. It is
                            // then used for the rest of this loop and passed down the recursion,
                            // so later siblings keep the switched quota until another code changes
                            // it.
                            if (quota.Dedh != debh.dedh)
                            {
                                quota = QuotaLib.CreateQuota(debh.dedh);
                            }
                            string xmmc = quota.GetXmmc(debh.debh);
                            string text = string.Format("[{0}]{1}", debh.debh, xmmc);
                            GuideCkzmNode ckzmNode = new GuideCkzmNode(text, debh.dedh, debh.debh);
                            gcnrNode.Nodes.Add(ckzmNode);
                        }
                    }
                    RecurseGuide(gcnrNode, guide, quota);
                }
            }
        }

        /// <summary>
        /// 读取清单项所属专业编号
        /// </summary>
        /// <param name="qdbm">清单编码</param>
        /// <returns>专业编号</returns>
        public byte ZybhOfQdbm(string qdbm)
        {
            byte result = 0;
            // Finds the zybh of the catalogue that holds the item. Convert.ToByte maps a null
            // scalar (no match) to 0 and throws on DBNull. With several matches, only the first is
            // used.
            string sql = "SELECT Qdml.zybh FROM Qdml INNER JOIN Qdxm ON Qdml.ID = Qdxm.mlid WHERE Qdxm.qdbm = @qdbm";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@qdbm", OleDbType.Char).Value = qdbm;
                result = Convert.ToByte(command.ExecuteScalar());
            }
            return result;
        }

        ///<summary>
        /// 读取清单项所属专业编号
        /// </summary>
        /// <param name="qdid">清单ID</param>
        /// <returns>专业编号</returns>
        public byte ZybhOfQdid(int qdid)
        {
            byte result = 0;
            // Same as ZybhOfQdbm, but the item is found by its ID. It returns 0 when no item
            // matches.
            string sql = "SELECT Qdml.zybh FROM Qdml INNER JOIN Qdxm ON Qdml.ID = Qdxm.mlid WHERE Qdxm.ID = @qdid";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@qdid", OleDbType.Integer).Value = qdid;
                result = Convert.ToByte(command.ExecuteScalar());
            }
            return result;
        }
        
        /// <summary>
        /// Expands ranges in a semicolon-separated code list. Example: 8-4(1~3);8-7 becomes 8-41,
        /// 8-42, 8-43 and 8-7. Entries without a tilde are kept verbatim. Non-numeric range bounds
        /// make Convert.ToInt32 throw.
        /// </summary>
        private string[] TransforCkzm(string ckzm)
        {
            string result = "";

            string[] srcArray = ckzm.Split(';');
            foreach (string src in srcArray)
            {
                //"8-4(1~4);8-5(1~4);"
                int pos = src.IndexOf("~");
                if (pos > -1)
                {
                    string[] parts = src.Split('(', '~', ')');
                    //8-4
                    string prefix = parts[0];
                    //1
                    int first = Convert.ToInt32(parts[1]);
                    //4
                    int last = Convert.ToInt32(parts[2]);

                    // When first is greater than last the range adds nothing.
                    for (int i = first; i <= last; i++)
                    {
                        //8-41;8-42;...
                        result += string.Format((result != "" ? ";" : "") + "{0}{1}", prefix, i);
                    }
                }
                else
                {
                    result += (result != "" ? ";" : "") + src;
                }
            }
            // The pieces are joined with semicolons while building and split apart only once at
            // the end.
            return result.Split(';');
        }

        /// <summary>
        /// Used when the item has exactly one guide row for this zydh. That row's ckzm codes are
        /// resolved against the default quota and returned without building nodes or creating a
        /// Quota. With zero or several rows, the list is empty.
        /// </summary>
        public List<complexdebh> GuideForAutoSetQuotaItem(int qdid, byte zydh)
        {
            List<complexdebh> result = new List<complexdebh>();
            using (DataTable guide = new DataTable())
            {
                string sql = "SELECT * FROM xmzy WHERE qdid = @qdid AND zydh = @zydh ORDER BY gkey";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    command.Parameters.Add("@qdid", OleDbType.Integer).Value = qdid;
                    command.Parameters.Add("@zydh", OleDbType.TinyInt).Value = zydh;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        guide.Load(reader, LoadOption.OverwriteChanges);
                    }
                }

                if (guide.Rows.Count == 1)
                {
                    string defaultDedh = DefaultQuota(ZybhOfQdid(qdid), zydh);

                    string ckzm = guide.Rows[0]["ckzm"].ToString().Trim();
                    if (ckzm != "")
                    {
                        foreach (string zmbh in TransforCkzm(ckzm))
                        {
                            complexdebh debh = QuotaLib.AnalyseDebh(zmbh, defaultDedh);
                            result.Add(debh);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Convert.ToInt32 maps a null scalar to 0. An unknown qdbm therefore returns 0, and the
        /// initial -1 is always overwritten.
        /// </summary>
        public int QdidOfQdbm(string qdbm)
        {
            int qdid = -1;
            string sql = "SELECT ID FROM Qdxm WHERE qdbm = @qdbm";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@qdbm", OleDbType.Char).Value = qdbm;
                qdid = Convert.ToInt32(command.ExecuteScalar());
            }
            return qdid;
        }

        /// <summary>
        /// Returns an empty string when no row has this ID.
        /// </summary>
        public string QdbmOfQdid(int qdid)
        {
            string qdbm = "";
            string sql = "SELECT qdbm FROM Qdxm WHERE ID = @qdid";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@qdid", OleDbType.Integer).Value = qdid;
                qdbm = Convert.ToString(command.ExecuteScalar());
            }
            return qdbm;
        }

        /// <summary>
        /// A zybh of -1 or less loads every csxm row. Otherwise only rows for that zybh plus the
        /// shared zybh -1 rows are loaded. Rows are ordered by ID, so siblings keep ID order in the
        /// tree. The tree is built from ParentID 0 downward.
        /// </summary>
        public TreeNode MeasureTree(int zybh)
        {
            string sql = "SELECT * FROM csxm";
            if (zybh > -1)
            {
                sql += string.Format(" WHERE zybh = -1 Or zybh = {0}", zybh);
            }
            sql += " ORDER BY ID";
            DataTable measure = new DataTable("Measure");
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    measure.Load(reader, LoadOption.OverwriteChanges);
                }
            }

            TreeNode root = new TreeNode("措施项目");
            RecurseMeasureNode(root, 0, measure);

            return root;
        }

        /// <summary>
        /// Rows with ParentID 0 become plain group TreeNodes, and the shared zybh -1 groups are
        /// expanded. Every deeper row becomes a MeasureNode, even if it has children. A row whose
        /// parent was filtered out never appears.
        /// </summary>
        private void RecurseMeasureNode(TreeNode node, int csid, DataTable measure)
        {
            string rowFilter = string.Format("ParentID = {0}", csid);
            using (DataView csbm = new DataView(measure, rowFilter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView csxm in csbm)
                {
                    int zybh = Convert.ToInt32(csxm["zybh"]);
                    string bm = csxm["csbm"].ToString().Trim();
                    string mc = csxm["csmc"].ToString().Trim();
                    string dw = csxm["csdw"].ToString().Trim();
                    if (Convert.ToInt32(csxm["ParentID"]) == 0)
                    {
                        TreeNode csxmNode = new TreeNode(mc);
                        if (zybh == -1)
                        {
                            csxmNode.Expand();
                        }
                        node.Nodes.Add(csxmNode);
                        RecurseMeasureNode(csxmNode, Convert.ToInt32(csxm["ID"]), measure);
                    }
                    else
                    {
                        MeasureItem item = new MeasureItem(bm, mc, dw);
                        item.Jscs = (bool)csxm["jscs"];

                        MeasureNode csxmNode = new MeasureNode(item);
                        csxmNode.Zybh = zybh;
                        csxmNode.Ismr = (bool)csxm["ismr"];
                        // A node starts checked exactly when its ismr flag is set.
                        csxmNode.Checked = csxmNode.Ismr;

                        node.Nodes.Add(csxmNode);
                        RecurseMeasureNode(csxmNode, Convert.ToInt32(csxm["ID"]), measure);
                    }
                }
            }
        }

        /// <summary>
        /// Walks from fyid up the CostCatalogue ParentID chain to collect the category and all its
        /// ancestors. It then keeps the Rate rows for csbm whose CatID is in that chain and whose
        /// Zybh is negative (meaning any) or equals zybh. A non-positive fyid returns an empty
        /// list.
        /// </summary>
        public List<FormulaRate> MeasureFormulaRate(string csbm, int fyid, int zybh)
        {
            List<FormulaRate> result = new List<FormulaRate>();
            if (fyid > 0)
            {
                List<int> catIdList = new List<int>();
                string sqlRoot = "SELECT ParentID FROM CostCatalogue WHERE ID = @CatID";
                using (OleDbCommand commandRoot = new OleDbCommand(sqlRoot, connection))
                {
                    OleDbParameter param = commandRoot.Parameters.Add("@CatID", OleDbType.Integer);
                    int catID = fyid;
                    // Example: fyid 12 with parent 5, whose parent is 0, collects 12 and 5. A
                    // missing row yields a null scalar and therefore 0, which also ends the walk.
                    // The ParentID links must not form a cycle.
                    while (catID > 0)
                    {
                        catIdList.Add(catID);
                        param.Value = catID;
                        catID = Convert.ToInt32(commandRoot.ExecuteScalar());
                    }
                }

                string sql = "SELECT * FROM Rate WHERE csbm = @csbm";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    command.Parameters.Add("@csbm", OleDbType.Char).Value = csbm;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int catID = Convert.ToInt32(reader["CatID"]);
                            int ruleZybh = Convert.ToInt32(reader["Zybh"]);
                            if (catIdList.Contains(catID))
                            {
                                if (ruleZybh < 0 || ruleZybh == zybh)
                                {
                                    FormulaRate rate = new FormulaRate(reader["Csbm"], reader["Name"], reader["Formula"],
                                        reader["Rate"], reader["Notes"]);
                                    result.Add(rate);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same filtering as MeasureFormulaRate, but it takes every Rate row flagged csxm instead
        /// of one csbm.
        /// </summary>
        public List<FormulaRate> MeasureFormulaRateList(int fyid, int zybh)
        {
            List<FormulaRate> result = new List<FormulaRate>();
            if (fyid > 0)
            {
                List<int> catIdList = new List<int>();
                string sqlRoot = "SELECT ParentID FROM CostCatalogue WHERE ID = @CatID";
                using (OleDbCommand commandRoot = new OleDbCommand(sqlRoot, connection))
                {
                    OleDbParameter param = commandRoot.Parameters.Add("@CatID", OleDbType.Integer);
                    int catID = fyid;
                    while (catID > 0)
                    {
                        catIdList.Add(catID);
                        param.Value = catID;
                        catID = Convert.ToInt32(commandRoot.ExecuteScalar());
                    }
                }

                string sql = "SELECT * FROM Rate WHERE csxm = true";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int catID = Convert.ToInt32(reader["CatID"]);
                            int ruleZybh = Convert.ToInt32(reader["Zybh"]);
                            if (catIdList.Contains(catID))
                            {
                                if (ruleZybh < 0 || ruleZybh == zybh)
                                {
                                    FormulaRate rate = new FormulaRate(reader["Csbm"], reader["Name"], reader["Formula"],
                                        reader["Rate"], reader["Notes"]);
                                    result.Add(rate);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a fixed root with ID 0 and only the top-level CostCatalogue rows under it, each
        /// marked Have. A null GroupLevel makes the as-cast followed by Trim throw
        /// NullReferenceException.
        /// </summary>
        public CostCatalogueNode CollectCatalogue()
        {
            CostCatalogueNode result = new CostCatalogueNode("清单计价模板", 0);

            string sql = "SELECT * FROM CostCatalogue WHERE ParentID = 0";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string text = (reader["GroupLevel"] as string).Trim();
                        int id = Convert.ToInt32(reader["id"]);
                        CostCatalogueNode node = new CostCatalogueNode(text, id);
                        node.ListBasePath = ListBasePath;
                        node.Notes = reader["Notes"].ToString();
                        node.Have = true;
                        result.Nodes.Add(node);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Loads the whole CostCatalogue tree under a root with ID 0, running one query per node.
        /// </summary>
        public CostCatalogueNode CostCatalogue()
        {
            CostCatalogueNode result = new CostCatalogueNode("子目取费模板", 0);
            RecurseCostCatalogue(result);
            return result;
        }

        /// <summary>
        /// Adds the children of parent and recurses into each one while this reader is still open.
        /// Notes becomes null for DBNull here, whereas CollectCatalogue gives an empty string.
        /// </summary>
        private void RecurseCostCatalogue(CostCatalogueNode parent)
        {
            string sql = "SELECT * FROM CostCatalogue WHERE ParentID = @parent";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@parent", OleDbType.SmallInt).Value = parent.ID;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string text = (reader["GroupLevel"] as string).Trim();
                        int id = Convert.ToInt32(reader["ID"]);
                        CostCatalogueNode node = new CostCatalogueNode(text, id);
                        node.ListBasePath = ListBasePath;
                        node.Notes = reader["Notes"] as string;
                        node.Have = (bool)reader["Have"];
                        node.Name = string.Format("{0}", id);
                        // TypeAlias and TypeFilter are read only when the table has exactly seven
                        // columns. Files with any other column count load without them.
                        if (reader.FieldCount == 7)
                        {
                            node.TypeAlias = reader["TypeAlias"] as string;
                            node.TypeFilter = reader["TypeFilter"] as string;
                        }
                        parent.Nodes.Add(node);
                        RecurseCostCatalogue(node);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the node's fields and builds CataloguePath by walking TreeNode.Parent to the top,
        /// joining names with //, for example Root//A//B. It then fills result.Table with the
        /// CostRule rows for the node's ID.
        /// </summary>
        public CostRule GetCostRule(CostCatalogueNode catalogueNode)
        {
            CostRule result = new CostRule();
            result.CostModuleFile = "";
            result.CatalogueID = catalogueNode.ID;
            result.TypeName = catalogueNode.Text;
            result.TypeFilter = catalogueNode.TypeFilter;
            result.TypeAlias = catalogueNode.TypeAlias;
            result.Notes = catalogueNode.Notes;

            TreeNode node = catalogueNode;
            result.CataloguePath = node.Text;
            while (node.Parent != null)
            {
                node = node.Parent;
                result.CataloguePath = node.Text + "//" + result.CataloguePath;
            }

            string sql = "SELECT * FROM CostRule WHERE CatID = @CatID";
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(sql, connection))
            {
                adapter.SelectCommand.CommandType = CommandType.Text;
                adapter.SelectCommand.Parameters.Add("@CatID", OleDbType.Integer).Value = catalogueNode.ID;
                adapter.Fill(result.Table);
            }
            return result;
        }

        /// <summary>
        /// Returns null when no CostCatalogue row has this ID. Unlike the node overload,
        /// CataloguePath and CostModuleFile are not assigned here.
        /// </summary>
        public CostRule GetCostRule(int catalogueID)
        {
            CostRule result = null;
            string sql = "SELECT * FROM CostCatalogue WHERE ID = @CatID";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@CatID", OleDbType.SmallInt).Value = catalogueID;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = new CostRule();
                        result.CatalogueID = catalogueID;
                        result.TypeName = (reader["GroupLevel"] as string).Trim();
                        result.Notes = Convert.ToString(reader["Notes"]);
                        if (reader.FieldCount == 7)
                        {
                            result.TypeFilter = reader["TypeFilter"] as string;
                            result.TypeAlias = reader["TypeAlias"] as string;
                        }
                    }
                }
            }

            if (result != null)
            {
                string sqlRoot = "SELECT * FROM CostRule WHERE CatID = @CatID";
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(sqlRoot, connection))
                {
                    adapter.SelectCommand.CommandType = CommandType.Text;
                    adapter.SelectCommand.Parameters.Add("@CatID", OleDbType.Integer).Value = catalogueID;
                    adapter.Fill(result.Table);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns one CostRule for each direct child of parentID. Each child's rule rows are
        /// filled by a separate adapter query while the outer reader is still open.
        /// </summary>
        public List<CostRule> GetCostRules(int parentID)
        {
            List<CostRule> result = new List<CostRule>();

            string sql = "SELECT * FROM CostCatalogue WHERE ParentID = @ParentID";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                // The name's case differs from the placeholder, but OLE DB binds by position, so
                // this still binds.
                command.Parameters.Add("@parentID", OleDbType.SmallInt).Value = parentID;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CostRule rule = new CostRule();
                        rule.CatalogueID = Convert.ToInt32(reader["ID"]);
                        rule.TypeName = (reader["GroupLevel"] as string).Trim();
                        rule.Notes = Convert.ToString(reader["Notes"]);
                        if (reader.FieldCount == 7)
                        {
                            rule.TypeFilter = reader["TypeFilter"] as string;
                            rule.TypeAlias = reader["TypeAlias"] as string;
                        }

                        string sqlRoot = "SELECT * FROM CostRule WHERE CatID = @CatID";
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(sqlRoot, connection))
                        {
                            adapter.SelectCommand.CommandType = CommandType.Text;
                            adapter.SelectCommand.Parameters.Add("@CatID", OleDbType.Integer).Value = rule.CatalogueID;
                            adapter.Fill(rule.Table);
                        }
                        result.Add(rule);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 取费目录
        /// </summary>
        /// <param name="catalogueID">节点编码</param>
        /// <param name="rootID">根节点编码</param>
        /// <returns>取费路径</returns>
        public string GetCataloguePath(int catalogueID, out int rootID)
        {
            // Prepends each level's GroupLevel while walking up. Example: 12 with parent 5, whose
            // parent is 0, gives L5//L12 with rootID 5. If the starting ID is missing, the result
            // is "" and rootID equals catalogueID.
            string result = "";
            int catID = catalogueID;
            do
            {
                string sql = "SELECT ParentID,GroupLevel FROM CostCatalogue WHERE ID = @CatID";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    command.Parameters.Add("@CatID", OleDbType.SmallInt).Value = catID;
                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = (reader["GroupLevel"] as string).Trim() + (result != "" ? "//" : "") + result;
                            int parentID = Convert.ToInt32(reader["ParentID"]);
                            if (parentID != 0)
                            {
                                catID = parentID;
                                // continue leaves both using blocks, which disposes the reader and
                                // command, and re-enters the loop because its condition is always
                                // true.
                                continue;
                            }
                        }
                        break;
                    }
                }
            } while (true);
            rootID = catID;
            return result;
        }

        /// <summary>
        /// 取费标准
        /// </summary>
        public decimal GetRate(string code, byte zybh)
        {
            // Returns the rate for one code and zybh pair. Only an exact zybh match counts. No row
            // gives 0 because Convert.ToDecimal maps a null scalar to 0.
            decimal rate;
            string sql = "SELECT rate FROM Rate WHERE csbm=@code AND zybh=@zybh";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@code", OleDbType.Char).Value = code;
                command.Parameters.Add("@zybh", OleDbType.UnsignedTinyInt).Value = zybh;
                rate = Convert.ToDecimal(command.ExecuteScalar());
            }
            return rate;
        }

        public int TranslationCostModule(string costModule, int modId)
        {
            // Maps a cost module name and module ID to a CostCatalogue ID. It returns 0 when no
            // translation row matches.
            int catId = 0;
            string sql = "SELECT CatID FROM CostTranslation WHERE CostModule=@CostModule AND ModID=@ModID";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@CostModule", OleDbType.Char).Value = costModule;
                command.Parameters.Add("@ModID", OleDbType.SmallInt).Value = modId;
                catId = Convert.ToInt32(command.ExecuteScalar());
            }
            return catId;
        }

        /// <summary>
        /// Uses the optional Qdbm_CostType table, checking that it exists through the schema first,
        /// to map a code prefix to a type alias. The longest matching prefix wins. An empty qdbm, a
        /// missing table or no matching prefix gives "".
        /// </summary>
        public string QdbmToTypeAlias(string qdbm)
        {
            string result = "";
            if (qdbm != "")
            {
                string rowFilter = "table_name='Qdbm_CostType'";
                DataTable dbSchema = connection.GetSchema("tables");
                using (DataView dbTable = new DataView(dbSchema, rowFilter, "", DataViewRowState.CurrentRows))
                {
                    if (dbTable.Count == 1)
                    {
                        Dictionary<string, string> qdbm2TypeDic = new Dictionary<string, string>();
                        List<int> qdbmHeadLenList = new List<int>();

                        string sql = "SELECT * FROM Qdbm_CostType";
                        using (OleDbCommand command = new OleDbCommand(sql, connection))
                        {
                            using (OleDbDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    string qdbmHead = (string)reader["Qdbm_Head"];
                                    string typeAlias = (string)reader["TypeAlias"];
                                    // A prefix listed twice makes Add throw.
                                    qdbm2TypeDic.Add(qdbmHead, typeAlias);
                                    if (!qdbmHeadLenList.Contains(qdbmHead.Length))
                                    {
                                        qdbmHeadLenList.Add(qdbmHead.Length);
                                    }
                                }
                            }
                        }

                        // The comparison returns 1 when a is smaller, so the lengths are sorted
                        // longest first. Example: with prefixes 01 and 0104, the code 010401001
                        // tries 0104 before 01.
                        qdbmHeadLenList.Sort(new Comparison<int>((a, b) => { return a < b ? 1 : -1; }));
                        foreach (int qdbmHeadLen in qdbmHeadLenList)
                        {
                            if (qdbm.Length >= qdbmHeadLen)
                            {
                                string qdbmHead = qdbm.Substring(0, qdbmHeadLen);
                                if (qdbm2TypeDic.ContainsKey(qdbmHead))
                                {
                                    result = qdbm2TypeDic[qdbmHead];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        #region 辅助功能

        /// <summary>
        /// Sets have on every qdml row to true exactly when no row names it as a parent, which
        /// marks the leaf catalogues. RecurseCatalogueNode later reads that flag to decide whether
        /// to attach qdxm items.
        /// </summary>
        public void HelpSetQdmlHave()
        {
            DataTable parentTable = new DataTable("parent");
            string sqlAll = "SELECT parentID FROM qdml";
            using (OleDbCommand command = new OleDbCommand(sqlAll, connection))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    parentTable.Load(reader, LoadOption.OverwriteChanges);
                }
            }

            // The view is sorted on parentID so that Find can look up a key. Find returns -1 when
            // no row has that parentID.
            using (DataView parent = new DataView(parentTable, "", "parentID", DataViewRowState.CurrentRows))
            {
                string sql = "SELECT ID FROM qdml";
                string sqlUpdate = "UPDATE Qdml SET have = @have WHERE id = @mlid";
                using (OleDbCommand command = new OleDbCommand(sql, connection))
                {
                    using (OleDbCommand commandUpdate = new OleDbCommand(sqlUpdate, connection))
                    {
                        OleDbParameter paramHave = commandUpdate.Parameters.Add("@have", OleDbType.Boolean);
                        OleDbParameter paramMlid = commandUpdate.Parameters.Add("@mlid", OleDbType.Integer);
                        using (OleDbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                paramMlid.Value = Convert.ToInt32(reader["ID"]);
                                paramHave.Value = parent.Find(paramMlid.Value) < 0;
                                commandUpdate.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes mllx for every qdml row from its depth, starting with 0 at rows whose
        /// parentID is 0.
        /// </summary>
        public void HelpSetQdmlMllx()
        {
            DataTable catalogue = new DataTable("catalogue");
            string sqlAll = "SELECT ID,parentID,zybh FROM Qdml";
            using (OleDbCommand command = new OleDbCommand(sqlAll, connection))
            {
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    catalogue.Load(reader, LoadOption.OverwriteChanges);
                }
            }

            RecurseHelpSetQdmlMllx(catalogue, 0, 0);
        }

        /// <summary>
        /// Each call creates its own update command and writes mllx for all children of parentID,
        /// then recurses with mllx plus one.
        /// </summary>
        private void RecurseHelpSetQdmlMllx(DataTable catalogue, int parentID, int mllx)
        {
            string sqlUpdate = "UPDATE Qdml SET mllx = @mllx WHERE id = @mlid";
            using (OleDbCommand commandUpdate = new OleDbCommand(sqlUpdate, connection))
            {
                OleDbParameter paramMllx = commandUpdate.Parameters.Add("@mllx", OleDbType.Integer);
                OleDbParameter paramMlid = commandUpdate.Parameters.Add("@mlid", OleDbType.Integer);

                string rowFilter = string.Format("parentID = {0}", parentID);
                using (DataView child = new DataView(catalogue, rowFilter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowView in child)
                    {
                        int id = Convert.ToInt32(rowView["ID"]);
                        byte zybh = Convert.ToByte(rowView["zybh"]);
                        // For zybh 0, 1 or 4, level 1 is promoted to 2. The variable stays changed
                        // for the later siblings in this loop.
                        if (zybh == 0 || zybh == 1 || zybh == 4)
                        {
                            if (mllx == 1) mllx = 2;
                        }
                        // Caps the level at 4. Example chain under zybh 0: 0, then 1 promoted to
                        // 2, then 3, then 4, then 4 for every deeper level.
                        if (mllx > 4) mllx = 4;
                        paramMlid.Value = id;
                        paramMllx.Value = mllx;
                        commandUpdate.ExecuteNonQuery();
                        RecurseHelpSetQdmlMllx(catalogue, id, mllx + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Tries qdbm as given. If no mlid is found (0, including when no row matches) and the code
        /// is longer than three characters, it retries without the last three. If that still fails,
        /// it retries with 001 appended. Because qdbm is passed by ref, the caller sees the last
        /// code tried even when the result is 0.
        /// </summary>
        public int QdbmToMlid(ref string qdbm)
        {
            string sql = "SELECT mlid FROM qdxm WHERE qdbm = @qdbm";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                OleDbParameter param = command.Parameters.Add("@qdbm", OleDbType.Char);
                param.Value = qdbm;
                int mlid = Convert.ToInt32(command.ExecuteScalar());
                if (mlid == 0)
                {
                    if (qdbm.Length > 3)
                    {
                        qdbm = qdbm.Substring(0, qdbm.Length-3);
                        param.Value = qdbm;
                        mlid = Convert.ToInt32(command.ExecuteScalar());
                    }
                    if (mlid == 0)
                    {
                        // For a code longer than three characters, 001 is appended to the
                        // shortened code, for example 010101001005, then 010101001, then
                        // 010101001001. A shorter code gets 001 appended to the original.
                        qdbm = qdbm + "001";
                        param.Value = qdbm;
                        mlid = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
                return mlid;
            }
        }

        public int MlidOfQdid(int qdid)
        {
            // Returns 0 when no qdxm row has this ID.
            int mlid = 0;
            string sql = "SELECT mlid FROM qdxm WHERE ID = @qdid";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@qdid", OleDbType.Integer).Value = qdid;
                mlid = Convert.ToInt32(command.ExecuteScalar());
            }
            return mlid;
        }

        public byte MlidToZybh(int mlid)
        {
            // Convert.ToByte maps a null scalar to 0, so an unknown mlid returns 0.
            string sql = "SELECT zybh FROM qdml WHERE ID = @mlid";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                command.Parameters.Add("@mlid", OleDbType.Integer).Value = mlid;
                return Convert.ToByte(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Walks parentID links upward and pushes each node whose parent is positive, so the
        /// top-level node itself is left out. Example: 30 with parent 20, then 10, then 0 pushes 30
        /// and 20, and popping gives 20 then 30, from just below the top down to mlid. A missing
        /// row reads as parent 0 and ends the walk.
        /// </summary>
        public Stack<int> GetQdmlPath(int mlid)
        {
            Stack<int> result = new Stack<int>();
            string sql = "SELECT parentID FROM qdml WHERE id = @mlid";
            using (OleDbCommand command = new OleDbCommand(sql, connection))
            {
                OleDbParameter param = command.Parameters.Add("@mlid", OleDbType.Integer);
                while(mlid > 0)
                {
                    param.Value = mlid;
                    int parentID = Convert.ToInt32(command.ExecuteScalar());
                    if (parentID > 0)
                    {
                        result.Push(mlid);
                    }
                    mlid = parentID;
                }
            }
            return result;
        }

        #endregion
    }
}
