/*
 * Imports external Microsoft Jet (.mdb) data into Le project documents managed by
 * EngineeringManage. ImportLe2008 asks the user for a file, reads its Info table and creates a
 * root document, one Dxgc document per top-level row and one Dwgc document per Dwgc row.
 * ImportBePro reads a full-cost file through one open connection. It builds the engineering tree
 * first, then refills a schema-only DataSet for each engineering and copies rules, separates,
 * quotas, details and resolves into the matching LeDoc before calculating and saving it.
 * ConstructLe2008DataSet and ReadLe2008Doc build and fill a related schema for the Le2008 table
 * set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data;
using System.IO;
using TelneLix;

namespace BelteVia
{
    partial class MainForm
    {
        /// <summary>
        /// 导入Le2008定额清单文件
        /// </summary>
        private void ImportLe2008()
        {
            #region 选择Le2008清单文件
            // Assigned only when the dialog returns OK; cancelling returns before any document or
            // connection is created.
            string le2008;
            using (OpenFileDialog ofdLe2008 = new OpenFileDialog())
            {
                // FilterIndex is 1-based, so 1 preselects the first pair, the .mdb filter.
                ofdLe2008.Filter = "Le2008文件 (*.mdb)|*.mdb|All files (*.*)|*.*";
                ofdLe2008.FilterIndex = 1;
                ofdLe2008.Title = "选择Le2008清单文件";
                if (ofdLe2008.ShowDialog() == DialogResult.OK)
                    le2008 = ofdLe2008.FileName;
                else
                    return;
            }
            #endregion

            #region 初始化Le2008清单工程文件

            FileInfo le2008Info = new FileInfo(le2008);

            // The document path sits beside the source file, with a "$" prefix and a .gtlx
            // extension, for example C:\a\proj.mdb gives C:\a\$proj.gtlx.
            string le2008Doc = le2008Info.DirectoryName + "\\$" + le2008Info.Name.Replace(le2008Info.Extension, ".gtlx");
            string le2008Template = Global.SysDataDirection + "\\LeTemplate.dxgc";
            string weakTemplate = Global.SysDataDirection + "\\LeTemplate.dwgc";

            EngineeringManage manager = new EngineeringManage(le2008Doc, le2008Template, weakTemplate, ApplicationType.Le);
            #endregion

            // One LeDoc is reused for every document below: each Load switches it to another file,
            // so each Save must come before the next Load.
            LeDoc le = new LeDoc();
            le.Load(manager.Root, false);

            #region 导入Le2008清单文件
            // The whole Info table is buffered in memory, so the connection can be closed before
            // the DataViews below read it.
            DataTable table = new DataTable();
            string sqlConnection = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", le2008);

            using (OleDbConnection oleConn = new OleDbConnection(sqlConnection))
            {
                oleConn.Open();
                OleDbCommand cmd = new OleDbCommand("SELECT * FROM Info", oleConn);

                using (OleDbDataReader odr = cmd.ExecuteReader())
                {
                    table.Load(odr, LoadOption.OverwriteChanges);
                }
                oleConn.Close();
            }

            // The root's Gcmc is the file name without extension, for example "proj.mdb" gives
            // "proj".
            le.Gcmc = le2008Info.Name.Replace(le2008Info.Extension, "");
            // Sorting on parn is what allows Find(-1) to search that column. The row with parn -1
            // holds the root information; if there is none, the root keeps what Load read from the
            // template. The string casts need non-null text, because a DBNull value throws.
            using (DataView view = new DataView(table, "", "parn", DataViewRowState.CurrentRows))
            {
                int pos = view.Find(-1);
                if (pos > -1)
                {
                    le.Jsdw = (string)view[pos]["jsdw"];
                    le.Sgqy = (string)view[pos]["sgqy"];
                    le.Sgfr = (string)view[pos]["tbfr"];
                    le.Zjs = (string)view[pos]["bjy"];
                    le.Zgzh = (string)view[pos]["bjzh"];
                    le.Jzmj = Convert.ToDecimal(view[pos]["jzmj"]);
                }
            }
            // The root is saved before le is reloaded for the sub-projects.
            le.Save();

            // Maps a source gcid to the name, without extension, of the document created for it.
            // Key 0 maps to "0", the same parent id used for top-level Dxgc creation, so Dwgc rows
            // with parn 0 attach at the top level.
            Dictionary<int, string> dicWhole = new Dictionary<int, string>();
            dicWhole.Add(0, "0");
            // Reads only top-level non-Dwgc rows (parn = 0). Dxgc rows nested under another row
            // are not created here.
            using (DataView view = new DataView(table, "parn = 0 and dwgc = false", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in view)
                {
                    // NewEngineering returns a file path. Its name without extension is what later
                    // calls take as the parent argument.
                    string guid = manager.NewEngineering("0", EngineeringType.Dxgc);
                    // Dictionary.Add throws on a duplicate gcid, and the (int) cast needs gcid
                    // stored as Int32.
                    dicWhole.Add((int)drv["gcid"], Path.GetFileNameWithoutExtension(guid));

                    le.Load(guid, false);
                    le.Gcmc = (string)drv["gcmc"];
                    le.Jsdw = (string)drv["jsdw"];
                    le.Sgqy = (string)drv["sgqy"];
                    le.Sgfr = (string)drv["tbfr"];
                    le.Zjs = (string)drv["bjy"];
                    le.Zgzh = (string)drv["bjzh"];
                    le.Jzmj = Convert.ToDecimal(drv["jzmj"]);
                    le.Save();
                }
            }

            // This second pass runs after all Dxgc rows are mapped. That ordering is needed,
            // because a Dwgc row looks up its parent in dicWhole.
            using (DataView view = new DataView(table, "parn > -1 and dwgc = true", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in view)
                {
                    // Example: parn 0 gives "0", and parn 5 gives the name of the Dxgc created for
                    // gcid 5 in the loop above.
                    string parent = dicWhole[(int)drv["parn"]];
                    string guid = manager.NewEngineering(parent, EngineeringType.Dwgc);
                    le.Load(guid, false);
                    le.Gcmc = (string)drv["gcmc"];
                    le.Save();
                }
            }
            #endregion

            // The tree is built only after every document exists, so the form shows the full
            // hierarchy.
            LeDocForm form = new LeDocForm(this, manager, manager.CreateEngineeringTree());
            form.Show();
        }

        /// <summary>
        /// 构建Le2008清单数据集
        /// </summary>
        /// <returns>Le2008清单数据集</returns>
        private DataSet ConstructLe2008DataSet(string le2008Template)
        {
            // The DataSet holds only a schema. Each FillSchema call uses its query just to read
            // columns and keys, and loads no rows.
            DataSet ds = new DataSet("le2008");

            string sqlConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + le2008Template + ";";

            using (OleDbConnection oleConn = new OleDbConnection(sqlConnection))
            {
                oleConn.Open();
                using (OleDbDataAdapter oledbAdapter = new OleDbDataAdapter())
                {
                    oledbAdapter.SelectCommand = new OleDbCommand();
                    oledbAdapter.SelectCommand.Connection = oleConn;
                    oledbAdapter.SelectCommand.CommandType = CommandType.Text;

                    // AddWithKey copies the source primary keys, which the PrimaryKey[0] loop at
                    // the end depends on.
                    oledbAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Info WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Info");

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Separate WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Separate");
                    // These DefaultValue settings apply to rows added later through this DataSet,
                    // not to rows read from a file.
                    ds.Tables["Separate"].Columns["lb"].DefaultValue = "分部";
                    ds.Tables["Separate"].Columns["expd"].DefaultValue = true;

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM List WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "List");
                    ds.Tables["List"].Columns["lb"].DefaultValue = "清单";
                    ds.Tables["List"].Columns["lsh"].DefaultValue = 1;

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Content WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Content");
                    ds.Tables["Content"].Columns["lb"].DefaultValue = "工程内容";

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Quota WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Quota");

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Detail WHERE Zmid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Detail");

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Resolve WHERE Zmid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Resolve");

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Cost WHERE Zmid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Cost");

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM CostModule WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "CostModule");

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Feature WHERE Qdid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Feature");
                    ds.Tables["Feature"].Columns["tzxh"].DefaultValue = 0;

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Other WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Other");
                    ds.Tables["Other"].Columns["dorletor"].DefaultValue = 0;
                    ds.Tables["Other"].Columns["dj"].DefaultValue = 0;
                    ds.Tables["Other"].Columns["hj"].DefaultValue = 0;

                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Combine WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Combine");

                    // The table name is quoted with backticks in the Jet SQL.
                    oledbAdapter.SelectCommand.CommandText = "SELECT * FROM `Money` WHERE Gcid = 0";
                    oledbAdapter.FillSchema(ds, SchemaType.Source, "Money");
                }
            }

            // The relations below rest on the "Info" table whose schema was loaded above.
            ds.Relations.Add("InfoSeparate",
                        ds.Tables["Info"].Columns["Gcid"],
                        ds.Tables["Separate"].Columns["Gcid"]);

            // Relations.Add without a flag also creates constraints: a unique constraint on the
            // Info Gcid and a foreign key on the child, so child rows need a matching Info row.
            ds.Relations.Add("InfoOther",
                        ds.Tables["Info"].Columns["Gcid"],
                        ds.Tables["Other"].Columns["Gcid"]);

            ds.Relations.Add("InfoCombine",
                        ds.Tables["Info"].Columns["Gcid"],
                        ds.Tables["Combine"].Columns["Gcid"]);

            ds.Relations.Add("InfoMoney",
                        ds.Tables["Info"].Columns["Gcid"],
                        ds.Tables["Money"].Columns["Gcid"]);

            ds.Relations.Add("InfoCostModule",
                        ds.Tables["Info"].Columns["Gcid"],
                        ds.Tables["CostModule"].Columns["Gcid"]);

            // The false argument creates no constraints, so a List row may carry an Fbid that has
            // no matching Separate row.
            ds.Relations.Add("SeparateList",
                        ds.Tables["Separate"].Columns["Fbid"],
                        ds.Tables["List"].Columns["Fbid"],
                        false);

            ds.Relations.Add("ListContent",
                        ds.Tables["List"].Columns["Qdid"],
                        ds.Tables["Content"].Columns["Qdid"]);

            ds.Relations.Add("ContentQuota",
                        ds.Tables["Content"].Columns["Nrid"],
                        ds.Tables["Quota"].Columns["Nrid"]);

            ds.Relations.Add("QuotaDetail",
                        ds.Tables["Quota"].Columns["Zmid"],
                        ds.Tables["Detail"].Columns["Zmid"]);

            ds.Relations.Add("DetailResolve",
                        ds.Tables["Detail"].Columns["Dtid"],
                        ds.Tables["Resolve"].Columns["Dtid"]);

            ds.Relations.Add("QuotaCost",
                        ds.Tables["Quota"].Columns["Zmid"],
                        ds.Tables["Cost"].Columns["Zmid"]);

            ds.Relations.Add("ListFeature",
                        ds.Tables["List"].Columns["Qdid"],
                        ds.Tables["Feature"].Columns["Qdid"]);

            // Every table needs at least one primary key column, or PrimaryKey[0] throws. With a
            // seed of 1, auto-increment keys of rows added to an empty table start at 1.
            foreach (DataTable t in ds.Tables)
            {
                t.PrimaryKey[0].AutoIncrementSeed = 1;
            }

            return ds;
        }

        /// <summary>
        /// 读取Le2008定额清单文件
        /// </summary>
        /// <param name="ds">Le2008定额清单数据集</param>
        /// <param name="le2008Doc">Le2008定额清单源文件</param>
        private void ReadLe2008Doc(DataSet ds, string le2008Doc)
        {
            // The source file must share the table names of the DataSet it is filling.
            string sqlConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + le2008Doc + ";";

            using (OleDbConnection oleConn = new OleDbConnection(sqlConnection))
            {
                oleConn.Open();

                string sql;

                // Tables are read in the order they were added in ConstructLe2008DataSet, which
                // lists each relation's parent table before its child.
                foreach (DataTable t in ds.Tables)
                {
                    // The backticks let names such as Money pass as table names in Jet SQL.
                    sql = string.Format("SELECT * FROM `{0}`", t.TableName);

                    using (OleDbDataAdapter oledbAdapter = new OleDbDataAdapter(sql, oleConn))
                    {
                        oledbAdapter.SelectCommand.CommandType = CommandType.Text;
                        // Fill matches the existing table by name and uses its primary key, so
                        // rows with a key already present are updated rather than appended.
                        oledbAdapter.Fill(ds, t.TableName);
                    }
                }
                oleConn.Close();
            }
        }

        /// <summary>
        /// 导入全费用套价清单文件
        /// </summary>
        /// <param name="gtb">套价文件路径</param>
        private void ImportBePro(string gtb)
        {
            #region 初始化清单文件
            #region 初始化文件信息
            // MainTool.Refresh repaints the label right away, because the import below runs on the
            // UI thread and blocks painting.
            tsbProgressLabel.Text = "正在导入套价文件……";
            tsbProgressLabel.Visible = true;
            MainTool.Refresh();

            Cursor = Cursors.WaitCursor;

            FileInfo gtbInfo = new FileInfo(gtb);

            // The path follows the same "$name.gtlx" rule as ImportLe2008.
            string le2008Doc = gtbInfo.DirectoryName + "\\$" + gtbInfo.Name.Replace(gtbInfo.Extension, ".gtlx");

            #region 排除重复文件
            // Appends _1, _2 and so on until the name is free. For example, if $proj.gtlx and
            // $proj_1.gtlx exist, the result is $proj_2.gtlx.
            if (Directory.Exists(le2008Doc))
            {
                string name = gtbInfo.Name.Replace(gtbInfo.Extension, "");
                int suffix = 0;
                while (Directory.Exists(le2008Doc))
                {
                    le2008Doc = string.Format(
                        "{0}\\${1}_{2}.gtlx",
                        gtbInfo.DirectoryName,
                        name,
                        ++suffix);
                }
            }
            #endregion

            string le2008Template = Global.SysDataDirection + "\\LeTemplate.dxgc";
            string weakTemplate = Global.SysDataDirection + "\\LeTemplate.dwgc";

            EngineeringManage manager = new EngineeringManage(le2008Doc, le2008Template, weakTemplate, ApplicationType.Le);
            #endregion
            #endregion

            #region 导入套价文件
            // This one connection stays open for the whole import, and every ImportBePro helper
            // below reuses it.
            using (OleDbConnection conn = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", gtb)))
            {
                conn.Open();

                #region 设置进度条
                using (OleDbCommand cmd = new OleDbCommand("SELECT COUNT(*) FROM Quota", conn))
                {
                    tsbProgressBar.Value = 0;
                    tsbProgressBar.Maximum = Convert.ToInt32(cmd.ExecuteScalar());
                    tsbProgressBar.Visible = true;
                }
                #endregion

                // Filled by ImportBeProManager with a source gcid as key and the matching
                // engineering path as value.
                Dictionary<int, string> dictionary = new Dictionary<int, string>();

                #region 建立子工程
                ImportBeProManager(conn, manager, dictionary);
                #endregion

                // The schema is built once and then refilled for each engineering by
                // ImportBeProReadGTB.
                DataSet dsBe = ImportBeProConstructDataSet(conn);

                LeDoc le = new LeDoc();

                foreach (KeyValuePair<int, string> pair in dictionary)
                {
                    // ImportBeProReadGTB clears dsBe and reloads only this gcid's rows, so no data
                    // carries over from the previous engineering.
                    ImportBeProReadGTB(conn, pair.Key, dsBe);
                    le.Load(pair.Value, false);
                    // 导入文件信息
                    ImportBeProInfo(dsBe.Tables["info"].Rows[0], le);

                    #region 导入定额数据
                    // Only Dwgc documents receive rules and priced items; the others get their
                    // information and are saved.
                    if (le.Dwgc)
                    {
                        ListBase listBase = Global.CreateListBase(le.Qdk);

                        #region 导入费用设置和计取规则
                        // For LN2017 the rule branch is a child of the catalogue root: index 0 by
                        // default, or 1 when the qfms of the first Data row with a non-empty dedh
                        // has "建议" at characters 1 and 2. Substring(1, 2) needs qfms to be at
                        // least three characters long.
                        if (le.Qdk == "LN2017")
                        {
                            int costCatalogueIndex = 0;
                            using (DataView view = new DataView(dsBe.Tables["Data"], "dedh<>''", "", DataViewRowState.CurrentRows))
                            {
                                if (view.Count > 0)
                                {
                                    string name = (string)view[0]["qfms"];
                                    if (name.Substring(1, 2) == "建议")
                                    {
                                        costCatalogueIndex = 1;
                                    }
                                }
                            }

                            List<CostRule> listRule = new List<CostRule>();

                            CostCatalogueNode rootNode = listBase.CostCatalogue().Nodes[0] as CostCatalogueNode;

                            CostCatalogueNode ruleNode = (CostCatalogueNode)rootNode.Nodes[costCatalogueIndex];

                            // Qfid records the chosen rule branch, and that same ID is used below
                            // to look up the measure formula rates.
                            le.Qfid = ruleNode.ID;

                            foreach (CostCatalogueNode node in ruleNode.Nodes)
                            {
                                listRule.Add(listBase.GetCostRule(node));
                            }

                            // Every child node of the chosen branch adds its rule, and all of them
                            // are copied into the module together.
                            le.CopyCostRulesToModule(listRule);

                            List<FormulaRate> listFormulaRate = listBase.MeasureFormulaRateList(
                            ruleNode.ID,
                            (int)le.Zybh);

                            foreach (FormulaRate formulaRate in listFormulaRate)
                            {
                                // Each formula rate gets its own new measure row.
                                DataRow row = le.AddMeasure(null);
                                le.InputFormulaRate(row, formulaRate);
                            }

                            // Stays 0 when no Cost row has FeeCode RGTZ or Formula R. Otherwise
                            // only the first matching row's rate is taken.
                            decimal ratio = 0;

                            // 工日调整系数
                            using (DataView view = new DataView(dsBe.Tables["Cost"], "FeeCode='RGTZ' Or Formula='R'", "", DataViewRowState.CurrentRows))
                            {
                                foreach (DataRowView drv in view)
                                {
                                    ratio = Convert.ToDecimal(drv["rate"]);
                                    break;
                                }
                            }

                            // The collect rule is taken from the catalogue root node, not from the
                            // chosen branch.
                            CostRule selfRule = listBase.GetCostRule(rootNode);

                            le.CopyCollectRule(selfRule, ratio);
                        }
                        else
                        {
                            #region 导入计取规则
                            // Outside LN2017 the rule is picked by matching rates, and the
                            // returned catalogue ID then selects the measure items.
                            le.Qfid = ImportBeProSetCostRule(dsBe.Tables["Cost"], le, listBase);
                            #endregion

                            #region 导入计量项目
                            ImportBeProMeasureItem(dsBe.Tables["Cost"], le, listBase, le.Qfid);
                            #endregion
                        }
                        #endregion

                        #region 反馈下传
                        // Runs on dsBe before any rows are copied, so whatever it changes there is
                        // what the loops below read.
                        ImportBeProFeedbackPrice(dsBe);
                        #endregion

                        // 定额子目序号对应表
                        Dictionary<int, int> dicSeparate = new Dictionary<int, int>();

                        // 父节点
                        int parn = 0;

                        #region 导入分部分项子目
                        using (DataView dvSeparate = new DataView(dsBe.Tables["Separate"], "", "xh", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drvBe in dvSeparate)
                            {
                                // Each AddSeparate call receives the fbid returned by the previous
                                // one, starting at 0.
                                DataRow rowSeparate = le.AddSeparate(parn);
                                parn = (int)rowSeparate["fbid"];

                                // 导入分部
                                ImportBeProSeparate(drvBe, rowSeparate);

                                // index chains the qdid from one AddList call to the next and
                                // starts again at 0 for each separate; defined holds the new
                                // quota's zmid.
                                int index = 0;
                                int defined = 0;

                                // The child view follows the SeparateQuota relation from
                                // ImportBeProConstructDataSet and is sorted by xh to keep the
                                // source order.
                                using (DataView dvQuota = drvBe.CreateChildView("SeparateQuota"))
                                {
                                    dvQuota.Sort = "xh";

                                    foreach (DataRowView drvQuota in dvQuota)
                                    {
                                        DataRow rowList = le.AddList(index, parn);
                                        index = (int)rowList["qdid"];

                                        // 导入清单
                                        ImportBeProList(drvQuota, rowList, listBase, le);

                                        #region 向上取人工费
                                        using (DataView dvDetail = drvQuota.CreateChildView("QuotaDetail"))
                                        {
                                            // If rgfc is positive, it is moved onto the first
                                            // detail with clbz 1 and iswz true as a per-unit rgf,
                                            // and rgfc is set to 0. For example, rgfc 100 with
                                            // clyl 3 gives rgf 33.3333. With no such detail, or
                                            // with clyl 0, rgfc is left as it is.
                                            if ((decimal)drvQuota["rgfc"] > 0)
                                            {
                                                DataRowView drvWord = null;

                                                foreach (DataRowView drvTest in dvDetail)
                                                {
                                                    // The casts need clbz stored as a byte and iswz as a
                                                    // boolean.
                                                    if ((byte)drvTest["clbz"] == 1 && (bool)drvTest["iswz"])
                                                    {
                                                        drvWord = drvTest;
                                                        break;
                                                    }
                                                }

                                                if (drvWord != null)
                                                {
                                                    decimal yl = Convert.ToDecimal((double)drvWord["clyl"]);

                                                    if (yl != 0)
                                                    {
                                                        // Rounding keeps 4 decimals, with midpoints rounded
                                                        // away from zero.
                                                        drvWord["rgf"] = Decimal.Round((decimal)drvQuota["rgfc"] / yl, 4, MidpointRounding.AwayFromZero);
                                                        drvQuota["rgfc"] = 0;
                                                    }
                                                }
                                            }
                                        }
                                        #endregion

                                        // This change is made in dsBe before ImportBeProQuota and
                                        // ImportBeProDetail read the rows, so they see the moved
                                        // value.
                                        DataRow rowQuota = le.AddQuota(0, index);

                                        defined = (int)rowQuota["zmid"];

                                        // Add throws if the same source zmid appears twice.
                                        dicSeparate.Add((int)drvQuota["zmid"], defined);

                                        // 导入定额子目
                                        ImportBeProQuota(drvQuota, rowQuota);

                                        #region 导入定额子目明细
                                        // The view is opened again after the labor-cost step, so
                                        // the edited rgf and rgfc values are read.
                                        using (DataView dvDetail = drvQuota.CreateChildView("QuotaDetail"))
                                        {
                                            foreach (DataRowView drvDetail in dvDetail)
                                            {
                                                // Resolve rows are added under the new detail before
                                                // ImportBeProDetail fills that detail's own fields.
                                                DataRow rowDetail = le.AddDetail(rowQuota, false);
                                                using (DataView dvResolve = drvDetail.CreateChildView("DetailResolve"))
                                                {
                                                    foreach (DataRowView drvResolve in dvResolve)
                                                    {
                                                        DataRow rowResolve = le.AddResolve(rowDetail);
                                                        ImportBeProResolve(drvResolve, rowResolve, (string)drvQuota["dedh"], le, dsBe.Tables["Combine"]);
                                                    }
                                                }
                                                ImportBeProDetail(drvDetail, rowDetail);
                                                // 自动导入取费费率
                                                le.CopyCostFromModule(rowQuota, true);
                                            }
                                            tsbProgressBar.Increment(1);
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                        #endregion

                        // 回提其它设置
                        TakebackRelatedOther(dsBe, le, dicSeparate);

                        #region 导入调增系数
                        ImportBeProConvertTzxx(le, dicSeparate);
                        #endregion

                        ImportBeProAddition(dsBe, le, parn);

                        // The whole calculation runs once, after every separate, quota and
                        // addition is in place.
                        le.WholeCalc();
                    }
                    #endregion

                    // Every document is saved here, whether or not it is Dwgc.
                    le.Save();
                }

                // The single LeDoc used for every document is disposed of only after the last one
                // is saved.
                le.Dispose();
                conn.Close();
            }
            #endregion

            #region 显示工程文件
            // The tree is built after all documents are saved, so the form shows the imported
            // structure.
            EngineeringNode root = manager.CreateEngineeringTree();

            LeDocForm mdiChildForm = new LeDocForm(this, manager, root);

            mdiChildForm.Show();

            tsbProgressLabel.Visible = false;
            Cursor = Cursors.Default;
            tsbProgressBar.Visible = false;
            #endregion
        }

        /// <summary>
        /// 获取导入全费用套价文件的数据集
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <returns>导入全费用套价文件的数据集</returns>
        private DataSet ImportBeProConstructDataSet(OleDbConnection connection)
        {
            // Ten tables are defined with schema only. The WHERE clauses are there just to fetch
            // columns, and rows are loaded later for each gcid.
            DataSet ds = new DataSet();

            using (OleDbDataAdapter oledbAdapter = new OleDbDataAdapter())
            {
                oledbAdapter.SelectCommand = new OleDbCommand();
                oledbAdapter.SelectCommand.Connection = connection;
                oledbAdapter.SelectCommand.CommandType = CommandType.Text;
                // AddWithKey copies primary keys, so the relations below can use key columns as
                // parents.
                oledbAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Info WHERE Gcid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Info");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Data WHERE Gcid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Data");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Separate WHERE Fbid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Separate");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Quota WHERE Zmid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Quota");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Detail WHERE Dtid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Detail");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Resolve WHERE Rsid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Resolve");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Combine WHERE Cbid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Combine");

                // ImportBeProReadGTB later fills Other and Sbb from the tables with those names.
                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Other WHERE Qtid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Other");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Sbb WHERE Sbid = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Sbb");

                oledbAdapter.SelectCommand.CommandText = "SELECT * FROM Cost WHERE ID = 0";
                oledbAdapter.FillSchema(ds, SchemaType.Source, "Cost");
            }

            // ImportBePro opens child views through these three relation names, and each relation
            // also creates its foreign key constraint.
            ds.Relations.Add("SeparateQuota",
                        ds.Tables["Separate"].Columns["Fbid"],
                        ds.Tables["Quota"].Columns["Fbid"]);

            ds.Relations.Add("QuotaDetail",
                        ds.Tables["Quota"].Columns["Zmid"],
                        ds.Tables["Detail"].Columns["Zmid"]);

            ds.Relations.Add("DetailResolve",
                        ds.Tables["Detail"].Columns["Dtid"],
                        ds.Tables["Resolve"].Columns["Dtid"]);

            return ds;
        }

        /// <summary>
        /// 导入全费用套价文件的子工程管理
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <param name="manager">工程管理对象</param>
        /// <param name="dictionary">清单GUID索引表</param>
        private void ImportBeProManager(OleDbConnection connection, EngineeringManage manager, Dictionary<int, string> dictionary)
        {
            // An empty guid marks the top level, where rows map to manager.Root instead of new
            // documents.
            ImportBeProRecursiveManager(connection, 0, "", manager, dictionary);
        }

        /// <summary>
        /// 导入全费用套价文件的子工程管理的递归版本
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <param name="parent">父节点ID</param>
        /// <param name="guid">GUID</param>
        /// <param name="manager">工程管理对象</param>
        /// <param name="dictionary">清单GUID索引表</param>
        private void ImportBeProRecursiveManager(OleDbConnection connection, int parent, string guid, EngineeringManage manager, Dictionary<int, string> dictionary)
        {
            // Child Info rows are read in Xh order, so sub-projects are created in the source
            // order.
            using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM Info WHERE Parent=@parent ORDER BY Xh", connection))
            {
                cmd.Parameters.Add("@parent", OleDbType.Char).Value = parent;

                using (OleDbDataReader odr = cmd.ExecuteReader())
                {
                    while (odr.Read())
                    {
                        EngineeringType type = (bool)odr["dwgc"] ? EngineeringType.Dwgc : EngineeringType.Dxgc;
                        
                        // At the top level a row maps to the root document. Below it, each row
                        // gets a new Dxgc or Dwgc document under the parent named by guid.
                        string node = manager.Root;    // 根节点
                        if (guid != "")
                            node = manager.NewEngineering(guid, type);

                        // If NewEngineering returns "", the row is not recorded, and its children
                        // are attached to the same parent guid instead.
                        if (node != "")
                            dictionary.Add((int)odr["gcid"], node);

                        // Dwgc rows are leaves. Only Dxgc rows recurse, passing their own file
                        // name without extension as the parent. For example, ...\$proj.gtlx passes
                        // "$proj".
                        if (type != EngineeringType.Dwgc)
                        {
                            if (node != "")
                            {
                                FileInfo info = new FileInfo(node);
                                ImportBeProRecursiveManager(connection, (int)odr["gcid"], info.Name.Replace(info.Extension, ""), manager, dictionary);
                            }
                            else
                                ImportBeProRecursiveManager(connection, (int)odr["gcid"], guid, manager, dictionary);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 导入全费用套价文件指定清单的数据集
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <param name="gcid">工程代码</param>
        /// <param name="ds">数据集</param>
        private void ImportBeProReadGTB(OleDbConnection connection, int gcid, DataSet ds)
        {
            // Clear removes the rows from all tables but keeps the schema and relations.
            ds.Clear();

            foreach (DataTable t in ds.Tables)
            {
                // Each table is filtered on Gcid, so every table in the schema needs a Gcid column
                // in the source file.
                string sql = string.Format("SELECT * FROM `{0}` WHERE Gcid = {1}", t.TableName, gcid);
                using (OleDbDataAdapter oledbAdapter = new OleDbDataAdapter(sql, connection))
                {
                    oledbAdapter.SelectCommand.CommandType = CommandType.Text;
                    oledbAdapter.Fill(ds, t.TableName);
                }
            }
        }

        /// <summary>
        /// 导入计取规则
        /// </summary>
        /// <param name="tableCost">费用数据库表</param>
        /// <param name="ledoc">工程文件操作对象</param>
        /// <param name="listBase">基础数据操作对象</param>
        /// <returns>计取规则目录ID</returns>
        private int ImportBeProSetCostRule(DataTable tableCost, LeDoc ledoc, ListBase listBase)
        {
            // A new dictionary is built on each call, because matched keys are removed from it
            // below.
            Dictionary<string, string> keyPairs = new Dictionary<string, string>() {
                { "管理" , "GLF" },
                { "利润" , "LR" },
                { "税金" , "SJ" },
                { "增值税" , "SJ" }
            };

            // The rates are keyed by fee code: GLF, LR and SJ.
            Dictionary<string, decimal> rates = new Dictionary<string, decimal>();

            using (DataView views = new DataView(tableCost, "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView view in views)
                {
                    foreach (KeyValuePair<string, string> pair in keyPairs)
                    {
                        // Matching is by substring in key order, so a name containing both "管理"
                        // and "利润" counts only toward GLF. "税金" and "增值税" both map to SJ;
                        // whichever matches first wins and removes its own key. The other key
                        // stays, and a later row matching it leaves the SJ rate already taken.
                        if (((string)view["name"]).Contains(pair.Key))
                        {
                            if (!rates.ContainsKey(pair.Value))
                                rates.Add(pair.Value, Convert.ToDecimal(view["rate"]));
                            // Removing the matched key means each of 管理/利润/税金 takes its rate from
                            // the first Cost row whose name contains it. The removal is safe
                            // inside the foreach only because the loop breaks at once.
                            keyPairs.Remove(pair.Key);
                            break;
                        }
                    }

                    // Scanning stops early once all four names have matched.
                    if (keyPairs.Count == 0)
                        break;
                }
            }

            List<CostCatalogueNode> listNode = new List<CostCatalogueNode>();

            // listNode holds the nodes gathered from this root by
            // ImportBeProEnumerateCostCatalogueNode, in the order that method adds them.
            CostCatalogueNode rootNode = listBase.CostCatalogue();

            ImportBeProEnumerateCostCatalogueNode(rootNode, listNode);

            CostRule targetRule = null;

            CostCatalogueNode targetNode = null;

            // 查找管理费利润率符合导入工程的规范
            if (rates.ContainsKey("GLF") && rates.ContainsKey("LR"))
            {
                foreach (CostCatalogueNode node in listNode)
                {
                    targetRule = listBase.GetCostRule(node);

                    // Sorting on FeeCode is what lets Find look up fee codes.
                    using (DataView view = new DataView(targetRule.Table, "", "FeeCode", DataViewRowState.CurrentRows))
                    {
                        int index = view.Find("GLF");

                        if (index > -1 && (decimal)view[index]["Rate"] == rates["GLF"])
                        {
                            index = view.Find("LR");
                            if (index > -1 && (decimal)view[index]["Rate"] == rates["LR"])
                            {
                                targetNode = node;
                                break;
                            }
                        }
                    }
                }
            }

            if (targetNode == null)
            {
                // The fallback needs listNode to be non-empty. It takes the first node's rule and
                // writes the imported GLF and LR rates into its table.
                targetRule = listBase.GetCostRule(listNode[0]);
                using (DataView view = new DataView(targetRule.Table, "", "FeeCode", DataViewRowState.CurrentRows))
                {
                    if (rates.ContainsKey("GLF"))
                    {
                        int index = view.Find("GLF");
                        if (index > -1)
                            view[index]["Rate"] = rates["GLF"];
                    }

                    if (rates.ContainsKey("LR"))
                    {
                        int index = view.Find("LR");
                        if (index > -1)
                            view[index]["Rate"] = rates["LR"];
                    }
                }
            }

            // 导入计取规则
            ledoc.CopyCostRuleToModule(targetRule);

            // 将规则文件统一调到一级
            CostCatalogueNode rule = targetNode != null ? targetNode : listNode[0];
            // Climbs to the top-level ancestor just below the root. For example, if the match is
            // root → A → A1 → A1a, rule ends as A.
            while (rule.Parent != rootNode)
                rule = rule.Parent as CostCatalogueNode;

            targetRule = listBase.GetCostRule(rule);

            // SJ is set on the top-level rule, which is then passed to CopyCollectRule and whose
            // catalogue ID is returned.
            if (rates.ContainsKey("SJ"))
            {
                using (DataView view = new DataView(targetRule.Table, "", "FeeCode", DataViewRowState.CurrentRows))
                {
                    int index = view.Find("SJ");
                    if (index > -1)
                        view[index]["Rate"] = rates["SJ"];
                }
            }

            // Same lookup as the LN2017 branch: 0 unless a Cost row has FeeCode RGTZ or Formula R,
            // and then only the first such row counts.
            decimal ratio = 0;

            #region 计算工日调整系数
            // 工日调整系数
            using (DataView view = new DataView(tableCost, "FeeCode='RGTZ' Or Formula='R'", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in view)
                {
                    ratio = Convert.ToDecimal(drv["rate"]);
                    break;
                }
            }
            #endregion
            ledoc.CopyCollectRule(targetRule, ratio);

            // ImportBePro stores this ID as le.Qfid and passes it on to ImportBeProMeasureItem.
            return targetRule.CatalogueID;
        }
    }
}
