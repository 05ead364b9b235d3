/*
 * Converts one budget file into a new Le project. The budget is opened through
 * TelneLix.EngineeringManage into a scratch folder, and its Index.xml is walked to build a
 * matching engineering tree. Each engineering file is then read into one fixed-schema DataSet and
 * copied into a LeDoc. Start drives the run. RecurseStructureGtlx pairs source file names with new
 * file names, ConstructionGtbxDataSet builds the schema once, and the Import and conversion
 * helpers copy separates, quotas, details, resolves and agains. Order matters in three ways:
 * market prices are written back into the source rows first, each parent row's values are filled
 * only after its children exist, and source zmid references are translated only once every quota
 * has been imported. Progress is shown on MainForm's status controls, the scratch folder is
 * emptied and removed, and the new project opens in a LeDocForm.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using TelneLix;
namespace BelteVia
{
    /// <summary>
    /// Start performs the whole conversion synchronously on the calling thread, using the two
    /// fields set by the constructor.
    /// </summary>
    class ImportBeProGtbx
    {
        /// <summary>
        /// Main window whose status label, progress bar, toolbar and cursor report progress, and
        /// which becomes the owner of the LeDocForm opened at the end.
        /// </summary>
        private MainForm mainform;
        /// <summary>
        /// Full path of the budget file to import; its directory and file name also decide the
        /// names of the scratch folder and the new project folder.
        /// </summary>
        private string budget;
        /// <summary>
        /// Only stores the arguments; nothing is read, created or checked until Start runs.
        /// </summary>
        public ImportBeProGtbx(string budget, MainForm mainform)
        {
            this.mainform = mainform;
            this.budget = budget;
        }
        /// <summary>
        /// 开始导入sp
        /// </summary>
        public void Start()
        {
            // The status text is set before the long synchronous import, and MainTool.Refresh
            // repaints it at once, because the message loop does not run again until Start
            // returns.
            mainform.tsbProgressLabel.Text = "正在导入套价文件：";
            mainform.tsbProgressLabel.Visible = true;
            mainform.MainTool.Refresh();
            mainform.Cursor = Cursors.WaitCursor;

            // Maps each source engineering file name, relative to the gebh folder, to the file
            // name created for it in the lebh folder, and the main loop walks it to pair the two.
            // The root entry is seeded by hand because RecurseStructureGtlx only adds dxgc and
            // dwgc entries; this way 0.root is also read from gebh and loaded in lebh under the
            // same name.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("0.root", "0.root");

            FileInfo fileinfo = new FileInfo(budget);
            // The folder name is the budget's directory plus '$' plus its full file name. Example:
            // C:\p\a.gtbx gives C:\p\$a.gtbx. If that folder exists, the loop tries
            // C:\p\$a_1.gtbx, then $a_2.gtbx and so on until an unused name is found; every name
            // after the first uses the .gtbx suffix.
            string gebh = fileinfo.DirectoryName + @"\$" + fileinfo.Name;
            int n = 0;
            while (Directory.Exists(gebh))
            {
                // Strips the extension with Replace, which removes each occurrence of that text in
                // the name, not only the trailing one.
                string filename = fileinfo.Name.Replace(fileinfo.Extension, "");
                gebh = string.Format(@"{0}\${1}_{2}.gtbx", fileinfo.DirectoryName, filename, n += 1);
            }
            // Opens the budget with the Be templates and gebh as its working folder. Start then
            // reads its Index and the engineering files in gebh, and deletes those files once
            // every file has been imported.
            TelneLix.EngineeringManage gtbx = new TelneLix.EngineeringManage(budget, gebh, Global.SysDataDirection + @"\BeTemplate.dxgc", Global.SysDataDirection + @"\BeTemplate.dwgc", TelneLix.ApplicationType.Be);

            // The project folder follows the same pattern with a .gtlx suffix: C:\p\a.gtbx gives
            // C:\p\$a.gtlx, then $a_1.gtlx, $a_2.gtlx while earlier names exist. Unlike gebh, this
            // folder is kept as the result of the import.
            string lebh = fileinfo.DirectoryName + @"\$" + fileinfo.Name.Replace(fileinfo.Extension, ".gtlx");
            n = 0;
            while (Directory.Exists(lebh))
            {
                string filename = fileinfo.Name.Replace(fileinfo.Extension, "");
                lebh = string.Format(@"{0}\${1}_{2}.gtlx", fileinfo.DirectoryName, filename, n += 1);
            }
            // Creates the new Le project in lebh from the Le templates. RecurseStructureGtlx adds
            // its engineering nodes, and LeDocForm opens it at the end.
            TelneLix.EngineeringManage gtlx = new TelneLix.EngineeringManage(lebh, Global.SysDataDirection + @"\LeTemplate.dxgc", Global.SysDataDirection + @"\LeTemplate.dwgc", TelneLix.ApplicationType.Le);

            //以下递归遍历Index.xml来创建结构树
            XmlDocument xd = new XmlDocument();//xml文档
            // Index lists the budget's engineering tree as nested dxgc and dwgc elements.
            xd.Load(gtbx.Index);//加载xml文档
            XmlElement root = xd.DocumentElement;//获取根节点
            // The walk starts at the root element's first child with parent name "0", so top-level
            // nodes are created directly under the new project's root. It must finish before the
            // loop below, which needs the complete file map.
            RecurseStructureGtlx(root.FirstChild, "0", gtlx, dictionary);//从根节点开始遍历

            mainform.tsbProgressBar.Value = 0;
            // One progress step per mapped file, root included. The bar starts one step in before
            // any file is processed, and each pass of the loop adds one more.
            mainform.tsbProgressBar.Maximum = dictionary.Count;
            mainform.tsbProgressBar.Visible = true;
            mainform.tsbProgressBar.Increment(1);
            // The schema is built once and reused: each pass clears the rows but keeps the tables,
            // columns and relations.
            DataSet gtbxDs = ConstructionGtbxDataSet();
            // One LeDoc instance serves every file; it is loaded again on each pass and disposed
            // only after the loop.
            LeDoc ledoc = new LeDoc();
            foreach (KeyValuePair<string, string> item in dictionary)
            {
                // Key is the source file name, such as 0.root or a gcid followed by .dxgc,
                // resolved inside the gebh folder.
                string file0 = gebh + @"\" + item.Key;
                // Clear must come before ReadXml, or rows of the previous file would remain and
                // their primary keys could clash with those of the next file.
                gtbxDs.Clear();
                // IgnoreSchema reads into the predefined tables and columns and discards data that
                // does not fit them. Columns a file leaves out receive their DefaultValue, which
                // lets the helpers cast fields directly without null checks.
                gtbxDs.ReadXml(file0, XmlReadMode.IgnoreSchema);//读取dxgc文件到gtbxDs中

                // Value is the file name NewEngineering produced for the same node, resolved
                // inside lebh.
                string path1 = lebh + @"\" + item.Value;
                ledoc.Load(path1, false);//加载单位工程到ledoc

                #region Info及charge
                // Runs for every file, root and dxgc included, so each file needs an Info row at
                // index 0 with a dedh the method can parse. It also sets Qdk, which decides below
                // which ListBase is created and whether one cost rule or several are copied.
                ImportGtbxInfo(gtbxDs.Tables["Info"].Rows[0], ledoc);
                // Only unit-project documents receive cost rules and the structure import; any
                // other document keeps just the Info values and is saved.
                if (ledoc.Dwgc)
                {
                    // The list base depends on Qdk, which ImportGtbxInfo may have just switched to
                    // LN2017.
                    ListBase listBase = Global.CreateListBase(ledoc.Qdk);
                    string qfwj = (string)gtbxDs.Tables["Info"].Rows[0]["qfwj"];
                    int qfid0 = (int)gtbxDs.Tables["Info"].Rows[0]["qfid"];
                    // Translates the source cost file name and id into a rule id of this list
                    // base. A result of 0 means no match; then the cost rules, catalogue path,
                    // collect rule and measure rows are all left as the document had them.
                    int rule = listBase.TranslationCostModule(qfwj, qfid0);
                    if (rule != 0)
                    {
                        // Under LN2017 a rule expands to a list of cost rules; under any other
                        // base a single rule is copied.
                        if (ledoc.Qdk == "LN2017")
                        {
                            List<CostRule> costRules = listBase.GetCostRules(rule);
                            ledoc.CopyCostRulesToModule(costRules);
                        }
                        else
                        {
                            CostRule costRule = listBase.GetCostRule(rule);
                            ledoc.CopyCostRuleToModule(costRule);
                        }
                        int partId = 0;
                        // Replaces the Qfms copied from Info with the catalogue path of the
                        // matched rule; partId comes back from the same call and selects the
                        // collect rule below.
                        ledoc.Qfms = listBase.GetCataloguePath(rule, out partId);
                        // Takes the rate of the first Collect row whose code is RGTZ or whose jsgs
                        // is R, and stays 0 when no row matches. The view has no sort order, so
                        // when several rows match, the first in the view wins.
                        decimal ery = 0M;
                        using (DataView dv = new DataView(gtbxDs.Tables["Collect"], "Code='RGTZ' Or Jsgs='R'", "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dv)
                            {
                                ery = (decimal)drv["rate"];
                                break;
                            }
                        }
                        // When no rule comes back for partId, copying the collect rule is skipped,
                        // and ery is not used.
                        CostRule part = listBase.GetCostRule(partId);
                        if (part != null)
                        {
                            ledoc.CopyCollectRule(part, ery);
                        }
                        // One measure row is added and filled for each formula rate returned for
                        // this rule and the document's Zybh.
                        List<FormulaRate> measures = listBase.MeasureFormulaRateList(rule, (int)ledoc.Zybh);
                        foreach (FormulaRate measure in measures)
                        {
                            DataRow row = ledoc.AddMeasure(null);
                            ledoc.InputFormulaRate(row, measure);
                        }
                    }
                    // Must run before the separate loop: it writes market prices from Combine into
                    // the yssj columns of Detail, Resolve and Again, which the import helpers then
                    // take as scjg. It runs even when no cost rule matched.
                    GtbxWritebackMarketPrice(gtbxDs);
                    #endregion
                    #region 分部
                    // Filled as each source quota is imported, then used by TakebackRelatedOther
                    // and ConvertQuotaTzxx to translate source zmid references. zmid is the
                    // primary key of the source Quota table, so Add never meets a duplicate within
                    // one file; the map is rebuilt for every file.
                    Dictionary<int, int> dictionaryZmid = new Dictionary<int, int>();//键为quota表一的zmid值，值为quota表二的zmid值
                    // Each new separate is inserted after the previous one, which keeps the fbxh
                    // order; the first is added after 0. After the loop this holds the last
                    // separate id, after which ImportAddition appends its own separate.
                    int last_fbid = 0;
                    using (DataView dvSeparate = new DataView(gtbxDs.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView separate in dvSeparate)
                        {
                            DataRow seperate = ledoc.AddSeparate(last_fbid);
                            last_fbid = (int)seperate["fbid"];
                            ImportGtbxSeparate(separate, seperate);

                            #region 定额章节
                            // Reset for each separate, so the first list of each separate is added
                            // after 0.
                            int last_qdid = 0;
                            // Source quotas under this separate, reached through the SeparateQuota
                            // relation on fbid and taken in zmxh order.
                            using (DataView dvChapter = separate.CreateChildView("SeparateQuota"))
                            {
                                dvChapter.Sort = "zmxh";
                                foreach (DataRowView ch in dvChapter)
                                {
                                    // Each source quota becomes one list row followed by one quota
                                    // row under it; ImportGtbxList fills the list and
                                    // ImportGtbxQuota fills the quota, both from the same source
                                    // row.
                                    DataRow list = ledoc.AddList(last_qdid, last_fbid);
                                    last_qdid = (int)list["qdid"];
                                    ImportGtbxList(ch, list, listBase, ledoc);

                                    #region 子目
                                    // The quota is added after 0 because this loop gives each list
                                    // exactly one quota.
                                    DataRow quota0 = ledoc.AddQuota(0, last_qdid);
                                    ImportGtbxQuota(ch, quota0);
                                    // Records source zmid to new zmid, for example 57 to 312, so
                                    // later steps can translate references.
                                    dictionaryZmid.Add((int)ch["zmid"], (int)quota0["zmid"]);
                                    using (DataView dvQuota = ch.CreateChildView("QuotaDetail"))
                                    {
                                        foreach (DataRowView qu in dvQuota)
                                        {
                                            // Detail rows are added empty and filled only after
                                            // their resolves, because ImportGtbxDetail sums over
                                            // the new detail's resolve children for clbz 2 and 4.
                                            DataRow detail = ledoc.AddDetail(quota0, false);
                                            using (DataView dvDetail = qu.CreateChildView("DetailResolve"))
                                            {
                                                foreach (DataRowView dt in dvDetail)
                                                {
                                                    DataRow resolve = ledoc.AddResolve(detail);
                                                    // Agains of this resolve, reached through the
                                                    // ResolveAgain relation on rsid.
                                                    using (DataView dvResolve = dt.CreateChildView("ResolveAgain"))
                                                    {
                                                        foreach (DataRowView rs in dvResolve)
                                                        {
                                                            DataRow again = ledoc.AddAgain(resolve);
                                                            ImportGtbxAgain(rs, again);
                                                        }
                                                    }
                                                    // Filled only after all of its agains exist, since
                                                    // for clbz 2 and 4 ImportGtbxResolve sums the price
                                                    // differences of the new resolve's again rows.
                                                    ImportGtbxResolve(dt, resolve);
                                                }
                                            }
                                            // Filled after its resolves, whose scjg values it
                                            // aggregates when clbz is 2, or 4 with isrs set.
                                            ImportGtbxDetail(qu, detail);
                                        }
                                    }
                                    #endregion
                                }
                            }
                            #endregion
                        }
                    }
                    #endregion
                    // Runs after every quota of the file has been imported, because it finds
                    // target quotas through dictionaryZmid.
                    TakebackRelatedOther(gtbxDs, ledoc, dictionaryZmid);//整合定额对于调整系数和工料机调差子目的关联
                    // Also needs the complete zmid map; tzxx entries whose source quota is not in
                    // the map are dropped.
                    ConvertQuotaTzxx(ledoc, dictionaryZmid);            //将导入的gtbx的套价文件定额子项的骨架号转成单位工程数据库定额子项zmid
                    // Appends its separate after last_fbid, so the added items follow all imported
                    // separates.
                    ImportAddition(gtbxDs, ledoc, last_fbid);           //将材料表中的添加材料，其他表添加的，设备表添加的收集到添加子项等导入单位工程
                    #region quota重算
                    // Every quota row of the document, including those ImportAddition just added,
                    // takes its cost settings from the module copied above. WholeCalc then
                    // recomputes the document, so this block must stay after all imports.
                    foreach (DataRow drQuota in ledoc.Ds.Tables["Quota"].Rows)
                    {
                        ledoc.CopyCostFromModule(drQuota, true);
                    }
                    ledoc.WholeCalc();
                }
                #endregion
                // Saved for every mapped file, whether or not it is a unit project.
                ledoc.Save();
                mainform.tsbProgressBar.Increment(1);
            }
            ledoc.Dispose();
            #region 删除多余文件
            // Deletes only the files directly inside gebh; Directory.Delete without recursion then
            // needs the folder to hold no subdirectories, or it throws IOException.
            foreach (string file in Directory.EnumerateFiles(gebh))
            {
                File.Delete(file);
            }
            Directory.Delete(gebh);
            #endregion
            // The tree is built from gtlx only after every document has been saved, and the form
            // opens the new project at that node.
            EngineeringNode node = gtlx.CreateEngineeringTree();
            LeDocForm leDocForm = new LeDocForm(mainform, gtlx, node);
            leDocForm.Show();
            mainform.tsbProgressBar.Visible = false;
            mainform.tsbProgressLabel.Visible = false;
            mainform.Cursor = Cursors.Default;
        }

        /// <summary>
        /// 前序遍历xml来构建树
        /// </summary>
        /// <param name="xn"></param>
        private void RecurseStructureGtlx(XmlNode xn, string dady, TelneLix.EngineeringManage gtlx, Dictionary<string, string> dictionary)
        {
            // A pre-order walk along sibling chains. Each call handles one node, recurses into a
            // dxgc node's first child, and then moves on to the next sibling. dady is the parent
            // engineering name passed to NewEngineering, and is "0" at the top level. A node named
            // anything other than dxgc or dwgc matches no case, so the walk of that sibling chain
            // stops there. Every sibling adds one level of recursion.
            switch (xn.Name)
            {
                case "dxgc":
                    {
                        // The group engineering is created first, so that its file name can serve
                        // as the parent name for its children.
                        string path0 = gtlx.NewEngineering(dady, EngineeringType.Dxgc);
                        // Every dxgc element must carry a gcid attribute; its value names the
                        // source file, so gcid 7 maps 7.dxgc to the new file's name.
                        XmlNode gcidNode = (XmlAttribute)xn.Attributes.GetNamedItem("gcid");
                        string file0 = ((XmlAttribute)gcidNode).Value + ".dxgc";
                        FileInfo fileInfo0 = new FileInfo(path0);
                        // Dictionary.Add throws ArgumentException if two nodes produce the same
                        // source file name.
                        dictionary.Add(file0, fileInfo0.Name);//对应表dxgc和dwgc

                        if (xn.HasChildNodes)
                        {
                            // Children are created under the new file name without its extension;
                            // a new file xyz.dxgc makes xyz their parent.
                            string engNodeName = fileInfo0.Name.Replace(fileInfo0.Extension, "");
                            RecurseStructureGtlx(xn.FirstChild, engNodeName, gtlx, dictionary);
                        }
                        if (xn.NextSibling != null)
                        {
                            RecurseStructureGtlx(xn.NextSibling, dady, gtlx, dictionary);
                        }
                        break;
                    }
                case "dwgc":
                    {
                        string path1 = gtlx.NewEngineering(dady, EngineeringType.Dwgc);
                        FileInfo fileInfo1 = new FileInfo(path1);
                        // A dwgc element's text, not an attribute, names its source file: text 12
                        // maps 12.dwgc. dwgc nodes are treated as leaves, and their child nodes
                        // are never visited.
                        dictionary.Add(xn.InnerText + ".dwgc", fileInfo1.Name);
                        if (xn.NextSibling != null)
                        {
                            RecurseStructureGtlx(xn.NextSibling, dady, gtlx, dictionary);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// 构建导入Gtbx套价结果的数据集
        /// </summary>
        /// <returns></returns>
        private DataSet ConstructionGtbxDataSet()
        {
            // Every table gets its columns and defaults before any file is read, and ReadXml with
            // IgnoreSchema then loads only into these. Outside Collect, every column is set to
            // refuse DBNull once all its columns are defined, so an omitted element yields the
            // default instead of a null.
            DataSet gtbxDs = new DataSet("GtbxDs");
            using (DataTable dtInfo = gtbxDs.Tables.Add("Info"))
            {
                DataColumn dwgc = dtInfo.Columns.Add("dwgc", typeof(bool));
                dwgc.DefaultValue = true;
                DataColumn gcmc = dtInfo.Columns.Add("gcmc", typeof(string));
                gcmc.DefaultValue = "";
                DataColumn bdbh = dtInfo.Columns.Add("bdbh", typeof(string));
                bdbh.DefaultValue = "";
                DataColumn zybh = dtInfo.Columns.Add("zybh", typeof(byte));
                zybh.DefaultValue = 0;
                DataColumn wjlb = dtInfo.Columns.Add("wjlb", typeof(string));
                wjlb.DefaultValue = "";
                DataColumn dedh = dtInfo.Columns.Add("dedh", typeof(string));
                dedh.DefaultValue = "";
                DataColumn zrdw = dtInfo.Columns.Add("zrdw", typeof(bool));
                zrdw.DefaultValue = false;
                DataColumn isss = dtInfo.Columns.Add("isss", typeof(bool));
                isss.DefaultValue = false;
                DataColumn istd = dtInfo.Columns.Add("istd", typeof(bool));
                istd.DefaultValue = false;
                DataColumn hlws = dtInfo.Columns.Add("hlws", typeof(byte));
                hlws.DefaultValue = 4;
                DataColumn zbmc = dtInfo.Columns.Add("zbmc", typeof(string));
                zbmc.DefaultValue = "建筑面积";
                DataColumn jzmj = dtInfo.Columns.Add("jzmj", typeof(decimal));
                jzmj.DefaultValue = 0M;
                DataColumn zbdw = dtInfo.Columns.Add("zbdw", typeof(string));
                zbdw.DefaultValue = "平方米";
                // gxrq is the only Info column given no default value.
                dtInfo.Columns.Add("gxrq", typeof(DateTime));
                DataColumn zjqz = dtInfo.Columns.Add("zjqz", typeof(bool));
                zjqz.DefaultValue = false;
                DataColumn qtbt = dtInfo.Columns.Add("qtbt", typeof(string));
                qtbt.DefaultValue = "";
                DataColumn iszd = dtInfo.Columns.Add("iszd", typeof(bool));
                iszd.DefaultValue = false;
                DataColumn zdbt = dtInfo.Columns.Add("zdbt", typeof(string));
                zdbt.DefaultValue = "";
                DataColumn dyrq = dtInfo.Columns.Add("dyrq", typeof(bool));
                dyrq.DefaultValue = false;
                DataColumn dyrj = dtInfo.Columns.Add("dyrj", typeof(bool));
                dyrj.DefaultValue = false;
                DataColumn dyb5 = dtInfo.Columns.Add("dyb5", typeof(bool));
                dyb5.DefaultValue = false;
                DataColumn jsdw = dtInfo.Columns.Add("jsdw", typeof(string));
                jsdw.DefaultValue = "";
                DataColumn sgqy = dtInfo.Columns.Add("sgqy", typeof(string));
                sgqy.DefaultValue = "";
                DataColumn bzdw = dtInfo.Columns.Add("bzdw", typeof(string));
                bzdw.DefaultValue = "";
                DataColumn bzje = dtInfo.Columns.Add("bzje", typeof(decimal));
                bzje.DefaultValue = 0M;
                DataColumn shdw = dtInfo.Columns.Add("shdw", typeof(string));
                shdw.DefaultValue = "";
                DataColumn shje = dtInfo.Columns.Add("shje", typeof(decimal));
                shje.DefaultValue = 0M;
                DataColumn sddw = dtInfo.Columns.Add("sddw", typeof(string));
                sddw.DefaultValue = "";
                DataColumn sdje = dtInfo.Columns.Add("sdje", typeof(decimal));
                sdje.DefaultValue = 0M;
                DataColumn gcxz = dtInfo.Columns.Add("gcxz", typeof(string));
                gcxz.DefaultValue = "";
                DataColumn zjly = dtInfo.Columns.Add("zjly", typeof(string));
                zjly.DefaultValue = "";
                DataColumn glms = dtInfo.Columns.Add("glms", typeof(string));
                glms.DefaultValue = "";
                DataColumn beiz = dtInfo.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";
                DataColumn qfwj = dtInfo.Columns.Add("qfwj", typeof(string));
                qfwj.DefaultValue = "";
                DataColumn qfid = dtInfo.Columns.Add("qfid", typeof(int));
                qfid.DefaultValue = 0;
                DataColumn qfms = dtInfo.Columns.Add("qfms", typeof(string));
                qfms.DefaultValue = "";
                // The A to K formula letters beside these amount columns are repeated in the Data
                // table below.
                DataColumn a = dtInfo.Columns.Add("a", typeof(decimal));//A
                a.DefaultValue = 0M;
                DataColumn a1 = dtInfo.Columns.Add("a1", typeof(decimal));//A1
                a1.DefaultValue = 0M;
                DataColumn a2 = dtInfo.Columns.Add("a2", typeof(decimal));//A2
                a2.DefaultValue = 0M;
                DataColumn a3 = dtInfo.Columns.Add("a3", typeof(decimal));//A3
                a3.DefaultValue = 0M;
                DataColumn b = dtInfo.Columns.Add("b", typeof(decimal));//B两位
                b.DefaultValue = 0M;
                DataColumn c = dtInfo.Columns.Add("c", typeof(decimal));//C=c1+c2
                c.DefaultValue = 0M;
                DataColumn c1 = dtInfo.Columns.Add("c1", typeof(decimal));//C1
                c1.DefaultValue = 0M;
                DataColumn c2 = dtInfo.Columns.Add("c2", typeof(decimal));//C2
                c2.DefaultValue = 0M;
                DataColumn c3 = dtInfo.Columns.Add("c3", typeof(decimal));//C3
                c3.DefaultValue = 0M;
                DataColumn scrg = dtInfo.Columns.Add("scrg", typeof(decimal));//D1
                scrg.DefaultValue = 0M;
                DataColumn sccl = dtInfo.Columns.Add("sccl", typeof(decimal));//D2
                sccl.DefaultValue = 0M;
                DataColumn scjx = dtInfo.Columns.Add("scjx", typeof(decimal));//D3
                scjx.DefaultValue = 0M;
                DataColumn cc = dtInfo.Columns.Add("cc", typeof(decimal));//E
                cc.DefaultValue = 0M;
                DataColumn qtf = dtInfo.Columns.Add("qtf", typeof(decimal));//F
                qtf.DefaultValue = 0M;
                DataColumn sbf = dtInfo.Columns.Add("sbf", typeof(decimal));//Q
                sbf.DefaultValue = 0M;
                DataColumn r = dtInfo.Columns.Add("r", typeof(decimal));//R
                r.DefaultValue = 0M;
                DataColumn glf = dtInfo.Columns.Add("glf", typeof(decimal));//G
                glf.DefaultValue = 0M;
                DataColumn lr = dtInfo.Columns.Add("lr", typeof(decimal));//L
                lr.DefaultValue = 0M;
                DataColumn csf = dtInfo.Columns.Add("csf", typeof(decimal));//T
                csf.DefaultValue = 0M;
                DataColumn aqcs = dtInfo.Columns.Add("aqcs", typeof(decimal));
                aqcs.DefaultValue = 0M;
                DataColumn gf = dtInfo.Columns.Add("gf", typeof(decimal));//Z
                gf.DefaultValue = 0M;
                DataColumn sj = dtInfo.Columns.Add("sj", typeof(decimal));//V
                sj.DefaultValue = 0M;
                DataColumn zzj = dtInfo.Columns.Add("zzj", typeof(decimal));//K
                zzj.DefaultValue = 0M;
                DataColumn a123 = dtInfo.Columns.Add("a123", typeof(string));
                a123.DefaultValue = "";
                DataColumn jjzb = dtInfo.Columns.Add("jjzb", typeof(string));
                jjzb.DefaultValue = "";
                DataColumn zzjd = dtInfo.Columns.Add("zzjd", typeof(string));
                zzjd.DefaultValue = "";
                foreach (DataColumn dc in dtInfo.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end info
            using (DataTable dtData = gtbxDs.Tables.Add("Data"))
            {
                DataColumn type = dtData.Columns.Add("type", typeof(string));
                type.DefaultValue = "";
                // type is the primary key of Data, so one file cannot load two Data rows with the
                // same type.
                dtData.PrimaryKey = new DataColumn[] { type };
                DataColumn name = dtData.Columns.Add("name", typeof(string));
                name.DefaultValue = "";
                DataColumn expr = dtData.Columns.Add("expr", typeof(string));
                expr.DefaultValue = "";
                DataColumn a = dtData.Columns.Add("a", typeof(decimal));//A
                a.DefaultValue = 0M;
                DataColumn a1 = dtData.Columns.Add("a1", typeof(decimal));//A1
                a1.DefaultValue = 0M;
                DataColumn a2 = dtData.Columns.Add("a2", typeof(decimal));//A2
                a2.DefaultValue = 0M;
                DataColumn a3 = dtData.Columns.Add("a3", typeof(decimal));//A3
                a3.DefaultValue = 0M;
                DataColumn b = dtData.Columns.Add("b", typeof(decimal));//B两位
                b.DefaultValue = 0M;
                DataColumn c = dtData.Columns.Add("c", typeof(decimal));//C=c1+c2
                c.DefaultValue = 0M;
                DataColumn c1 = dtData.Columns.Add("c1", typeof(decimal));//C1
                c1.DefaultValue = 0M;
                DataColumn c2 = dtData.Columns.Add("c2", typeof(decimal));//C2
                c2.DefaultValue = 0M;
                DataColumn c3 = dtData.Columns.Add("c3", typeof(decimal));//C3
                c3.DefaultValue = 0M;
                DataColumn scrg = dtData.Columns.Add("scrg", typeof(decimal));//D1
                scrg.DefaultValue = 0M;
                DataColumn sccl = dtData.Columns.Add("sccl", typeof(decimal));//D2
                sccl.DefaultValue = 0M;
                DataColumn scjx = dtData.Columns.Add("scjx", typeof(decimal));//D3
                scjx.DefaultValue = 0M;
                DataColumn cc = dtData.Columns.Add("cc", typeof(decimal));//E
                cc.DefaultValue = 0M;
                DataColumn qtf = dtData.Columns.Add("qtf", typeof(decimal));//F
                qtf.DefaultValue = 0M;
                DataColumn sbf = dtData.Columns.Add("sbf", typeof(decimal));//Q
                sbf.DefaultValue = 0M;
                DataColumn r = dtData.Columns.Add("r", typeof(decimal));//R
                r.DefaultValue = 0M;
                DataColumn glf = dtData.Columns.Add("glf", typeof(decimal));//G
                glf.DefaultValue = 0M;
                DataColumn lr = dtData.Columns.Add("lr", typeof(decimal));//L
                lr.DefaultValue = 0M;
                DataColumn csf = dtData.Columns.Add("csf", typeof(decimal));//T
                csf.DefaultValue = 0M;
                DataColumn aqcs = dtData.Columns.Add("aqcs", typeof(decimal));
                aqcs.DefaultValue = 0M;
                DataColumn gf = dtData.Columns.Add("gf", typeof(decimal));//Z
                gf.DefaultValue = 0M;
                DataColumn sj = dtData.Columns.Add("sj", typeof(decimal));//V
                sj.DefaultValue = 0M;
                DataColumn zzj = dtData.Columns.Add("zzj", typeof(decimal));//K
                zzj.DefaultValue = 0M;
                foreach (DataColumn dc in dtData.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end Data
            using (DataTable dtSeparate = gtbxDs.Tables.Add("Separate"))
            {
                DataColumn fbxh = dtSeparate.Columns.Add("fbxh", typeof(int));
                fbxh.DefaultValue = 0;
                DataColumn dedh = dtSeparate.Columns.Add("dedh", typeof(string));
                // A separate without dedh defaults to A; ImportGtbxSeparate treats only C
                // specially.
                dedh.DefaultValue = "A";
                DataColumn bh = dtSeparate.Columns.Add("bh", typeof(string));
                bh.DefaultValue = "";
                DataColumn mc = dtSeparate.Columns.Add("mc", typeof(string));
                mc.DefaultValue = "";
                DataColumn hj = dtSeparate.Columns.Add("hj", typeof(decimal));
                hj.DefaultValue = 0M;
                DataColumn hrgf = dtSeparate.Columns.Add("hrgf", typeof(decimal));
                hrgf.DefaultValue = 0M;
                DataColumn hclf = dtSeparate.Columns.Add("hclf", typeof(decimal));
                hclf.DefaultValue = 0M;
                DataColumn hjxf = dtSeparate.Columns.Add("hjxf", typeof(decimal));
                hjxf.DefaultValue = 0M;
                DataColumn beiz = dtSeparate.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";
                DataColumn fbid = dtSeparate.Columns.Add("fbid", typeof(int));
                fbid.AutoIncrement = true;
                // The SeparateQuota relation links Quota.fbid to this key, so the fbid values in a
                // file decide which quotas belong to each separate.
                dtSeparate.PrimaryKey = new DataColumn[] { fbid };
                DataColumn fclr = dtSeparate.Columns.Add("fclr", typeof(int));
                fclr.DefaultValue = 0;
                DataColumn gather = dtSeparate.Columns.Add("gather", typeof(bool));
                gather.DefaultValue = false;

                foreach (DataColumn dc in dtSeparate.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end Separate
            using (DataTable dtQuota = gtbxDs.Tables.Add("Quota"))
            {
                DataColumn zmxh = dtQuota.Columns.Add("zmxh", typeof(int));//zmxh
                zmxh.DefaultValue = 0;
                DataColumn dedh = dtQuota.Columns.Add("dedh", typeof(string));
                dedh.DefaultValue = "";
                DataColumn bh = dtQuota.Columns.Add("bh", typeof(string));
                bh.DefaultValue = "";
                DataColumn mc = dtQuota.Columns.Add("mc", typeof(string));
                mc.DefaultValue = "";
                DataColumn dw = dtQuota.Columns.Add("dw", typeof(string));
                dw.DefaultValue = "";
                DataColumn ylgs = dtQuota.Columns.Add("ylgs", typeof(string));
                ylgs.DefaultValue = "";
                DataColumn gcyl = dtQuota.Columns.Add("gcyl", typeof(decimal));//zl
                gcyl.DefaultValue = 0M;
                DataColumn dj = dtQuota.Columns.Add("dj", typeof(decimal));
                dj.DefaultValue = 0M;
                DataColumn drgf = dtQuota.Columns.Add("drgf", typeof(decimal));
                drgf.DefaultValue = 0M;
                DataColumn dclf = dtQuota.Columns.Add("dclf", typeof(decimal));
                dclf.DefaultValue = 0M;
                DataColumn djxf = dtQuota.Columns.Add("djxf", typeof(decimal));
                djxf.DefaultValue = 0M;
                DataColumn hj = dtQuota.Columns.Add("hj", typeof(decimal));
                hj.DefaultValue = 0M;
                DataColumn hrgf = dtQuota.Columns.Add("hrgf", typeof(decimal));
                hrgf.DefaultValue = 0M;
                DataColumn hclf = dtQuota.Columns.Add("hclf", typeof(decimal));
                hclf.DefaultValue = 0M;
                DataColumn hjxf = dtQuota.Columns.Add("hjxf", typeof(decimal));
                hjxf.DefaultValue = 0M;
                DataColumn beiz = dtQuota.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";
                DataColumn zmid = dtQuota.Columns.Add("zmid", typeof(int));
                zmid.AutoIncrement = true;
                dtQuota.PrimaryKey = new DataColumn[] { zmid };
                DataColumn fbid = dtQuota.Columns.Add("fbid", typeof(int));
                fbid.DefaultValue = 0;
                DataColumn rgfc = dtQuota.Columns.Add("rgfc", typeof(decimal));
                rgfc.DefaultValue = 0M;
                DataColumn clfc = dtQuota.Columns.Add("clfc", typeof(decimal));
                clfc.DefaultValue = 0M;
                DataColumn jxfc = dtQuota.Columns.Add("jxfc", typeof(decimal));
                jxfc.DefaultValue = 0M;
                DataColumn rgxs = dtQuota.Columns.Add("rgxs", typeof(decimal));
                // The three coefficients default to 1, while the surrounding amount columns
                // default to 0.
                rgxs.DefaultValue = 1M;
                DataColumn clxs = dtQuota.Columns.Add("clxs", typeof(decimal));
                clxs.DefaultValue = 1M;
                DataColumn jxxs = dtQuota.Columns.Add("jxxs", typeof(decimal));
                jxxs.DefaultValue = 1M;
                DataColumn zmlb = dtQuota.Columns.Add("zmlb", typeof(byte));
                zmlb.DefaultValue = (byte)0;
                DataColumn csxm = dtQuota.Columns.Add("csxm", typeof(bool));
                csxm.DefaultValue = false;
                DataColumn tzxm = dtQuota.Columns.Add("tzxm", typeof(bool));
                tzxm.DefaultValue = false;
                // tzxx holds a comma-separated list of source zmids that ConvertQuotaTzxx
                // translates after import.
                DataColumn tzxx = dtQuota.Columns.Add("tzxx", typeof(string));
                tzxx.DefaultValue = "";
                DataColumn qdbm = dtQuota.Columns.Add("qdbm", typeof(string));
                qdbm.DefaultValue = "";
                DataColumn deid = dtQuota.Columns.Add("deid", typeof(int));
                deid.DefaultValue = 0;
                DataColumn mlid = dtQuota.Columns.Add("mlid", typeof(int));
                mlid.DefaultValue = 0;
                DataColumn chao = dtQuota.Columns.Add("chao", typeof(byte));
                chao.DefaultValue = 0;
                DataColumn xjws = dtQuota.Columns.Add("xjws", typeof(byte));
                xjws.DefaultValue = 0;
                DataColumn fclr = dtQuota.Columns.Add("fclr", typeof(int));
                fclr.DefaultValue = 0;
                DataColumn hzbz = dtQuota.Columns.Add("hzbz", typeof(bool));
                hzbz.DefaultValue = false;
                foreach (DataColumn dc in dtQuota.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end Quota
            using (DataTable dtDetail = gtbxDs.Tables.Add("Detail"))
            {
                DataColumn dtxh = dtDetail.Columns.Add("dtxh", typeof(int));
                dtxh.DefaultValue = 0;
                DataColumn clbh = dtDetail.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";
                DataColumn clmc = dtDetail.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";
                DataColumn cldw = dtDetail.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";
                DataColumn cljg = dtDetail.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0M;
                DataColumn yssj = dtDetail.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0M;
                DataColumn jsjs = dtDetail.Columns.Add("jsjs", typeof(string));
                jsjs.DefaultValue = "";
                DataColumn clyl = dtDetail.Columns.Add("clyl", typeof(decimal)); //zl
                clyl.DefaultValue = 0M;
                DataColumn clbz = dtDetail.Columns.Add("clbz", typeof(byte));
                // Detail clbz defaults to 3, while Resolve and Again default to 0.
                // ImportGtbxDetail treats 2, 4 and 5 specially, and 5 also forces iszc.
                clbz.DefaultValue = (byte)3;
                DataColumn iswz = dtDetail.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;
                DataColumn isrs = dtDetail.Columns.Add("isrs", typeof(bool));
                isrs.DefaultValue = false;
                DataColumn iszc = dtDetail.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;
                DataColumn dtid = dtDetail.Columns.Add("dtid", typeof(int));
                dtid.AutoIncrement = true;
                // dtid is the key that GtbxWritebackMarketPrice finds through its sorted view and
                // that DetailResolve links resolves to.
                dtDetail.PrimaryKey = new DataColumn[] { dtid };
                DataColumn zmid = dtDetail.Columns.Add("zmid", typeof(int));
                zmid.DefaultValue = 0;
                DataColumn rgf = dtDetail.Columns.Add("rgf", typeof(decimal));
                rgf.DefaultValue = 0M;
                DataColumn clf = dtDetail.Columns.Add("clf", typeof(decimal));
                clf.DefaultValue = 0M;
                DataColumn jxf = dtDetail.Columns.Add("jxf", typeof(decimal));
                jxf.DefaultValue = 0M;
                DataColumn tpbh = dtDetail.Columns.Add("tpbh", typeof(string));
                tpbh.DefaultValue = "";
                DataColumn blog = dtDetail.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                foreach (DataColumn dc in dtDetail.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end Detail
            using (DataTable dtResolve = gtbxDs.Tables.Add("Resolve"))
            {
                DataColumn rsxh = dtResolve.Columns.Add("rsxh", typeof(int)); //序号
                rsxh.DefaultValue = 0;
                DataColumn clbh = dtResolve.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";
                DataColumn clmc = dtResolve.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";
                DataColumn cldw = dtResolve.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";
                DataColumn cljg = dtResolve.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0M;
                DataColumn yssj = dtResolve.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0M;
                DataColumn clyl = dtResolve.Columns.Add("clyl", typeof(decimal)); //zl
                clyl.DefaultValue = 0M;
                DataColumn clbz = dtResolve.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = (byte)0;
                DataColumn iswz = dtResolve.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;
                DataColumn isrs = dtResolve.Columns.Add("isrs", typeof(bool));
                isrs.DefaultValue = false;
                DataColumn iszc = dtResolve.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;
                DataColumn rsid = dtResolve.Columns.Add("rsid", typeof(int));
                rsid.AutoIncrement = true;
                // rsid is found by absolute value when a blog pair has a negative id, and
                // ResolveAgain links agains to it.
                dtResolve.PrimaryKey = new DataColumn[] { rsid };
                DataColumn dtid = dtResolve.Columns.Add("dtid", typeof(int));
                dtid.DefaultValue = 0;
                DataColumn blog = dtResolve.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                foreach (DataColumn dc in dtResolve.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end Resolve
            using (DataTable dtAgain = gtbxDs.Tables.Add("Again"))
            {
                DataColumn clbh = dtAgain.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";
                DataColumn clmc = dtAgain.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";
                DataColumn cldw = dtAgain.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";
                DataColumn cljg = dtAgain.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0M;
                DataColumn yssj = dtAgain.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0M;
                DataColumn clyl = dtAgain.Columns.Add("clyl", typeof(decimal)); //zl
                clyl.DefaultValue = 0M;
                DataColumn clbz = dtAgain.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = (byte)0;
                DataColumn iswz = dtAgain.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;
                DataColumn iszc = dtAgain.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;
                DataColumn agid = dtAgain.Columns.Add("agid", typeof(int));
                agid.AutoIncrement = true;
                // agid is found when a blog pair's first part is 0 or below.
                dtAgain.PrimaryKey = new DataColumn[] { agid };
                DataColumn rsid = dtAgain.Columns.Add("rsid", typeof(int)); //序号
                rsid.DefaultValue = 0;
                DataColumn ysjg = dtAgain.Columns.Add("ysjg", typeof(decimal));
                ysjg.DefaultValue = 0M;
                foreach (DataColumn dc in dtAgain.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end Again
            using (DataTable dtCombine = gtbxDs.Tables.Add("Combine"))
            {
                DataColumn xhao = dtCombine.Columns.Add("xhao", typeof(int)); //序号
                xhao.DefaultValue = 0;
                DataColumn clbs = dtCombine.Columns.Add("clbs", typeof(string)); //综合字符串String
                clbs.DefaultValue = "";
                DataColumn clbh = dtCombine.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";
                DataColumn clmc = dtCombine.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";
                DataColumn cldw = dtCombine.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";
                DataColumn clyl = dtCombine.Columns.Add("clyl", typeof(decimal)); //数量
                clyl.DefaultValue = 0M;
                DataColumn cljg = dtCombine.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0M;
                DataColumn scjg = dtCombine.Columns.Add("scjg", typeof(decimal));
                scjg.DefaultValue = 0M;
                DataColumn caic = dtCombine.Columns.Add("caic", typeof(decimal));
                caic.DefaultValue = 0M;
                // clbz splits Combine rows: 0 marks materials ImportAddition adds as quotas, and
                // any value above 0 marks rows whose market price GtbxWritebackMarketPrice pushes
                // back.
                DataColumn clbz = dtCombine.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 0;
                DataColumn iswz = dtCombine.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;
                DataColumn isjx = dtCombine.Columns.Add("isjx", typeof(bool));
                isjx.DefaultValue = false;
                DataColumn iszc = dtCombine.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;
                DataColumn isdy = dtCombine.Columns.Add("isdy", typeof(bool));
                isdy.DefaultValue = false;
                DataColumn isjg = dtCombine.Columns.Add("isjg", typeof(bool));
                isjg.DefaultValue = false;
                DataColumn yssj = dtCombine.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0M;
                DataColumn cbid = dtCombine.Columns.Add("cbid", typeof(int));
                cbid.AutoIncrement = true;
                dtCombine.PrimaryKey = new DataColumn[] { cbid };
                DataColumn beiz = dtCombine.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";
                // blog holds ';'-separated r:id pairs that point at Detail, Resolve or Again rows,
                // as parsed by GtbxWritebackMarketPrice.
                DataColumn blog = dtCombine.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                foreach (DataColumn dc in dtCombine.Columns)
                {
                    dc.AllowDBNull = false;
                }
            }//end Combine
            using (DataTable dtOther = gtbxDs.Tables.Add("Other"))
            {
                DataColumn xhao = dtOther.Columns.Add("xhao", typeof(int)); //序号
                xhao.DefaultValue = 0;
                DataColumn clmc = dtOther.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";
                DataColumn cldw = dtOther.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";
                DataColumn cljg = dtOther.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0M;
                DataColumn clyl = dtOther.Columns.Add("clyl", typeof(decimal)); //数量
                clyl.DefaultValue = 0M;
                DataColumn hjje = dtOther.Columns.Add("hjje", typeof(decimal));
                hjje.DefaultValue = 0M;
                // Computed column: cljg 12.5 with clyl 4 gives hjje 50.
                hjje.Expression = "cljg*clyl";
                DataColumn qtid = dtOther.Columns.Add("qtid", typeof(int));
                qtid.AutoIncrement = true;
                dtOther.PrimaryKey = new DataColumn[] { qtid };
                // A non-empty blog ties the row to imported quotas (TakebackRelatedOther); an
                // empty blog makes it a standalone item (ImportAddition).
                DataColumn blog = dtOther.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                DataColumn beiz = dtOther.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";
                foreach (DataColumn dc in dtOther.Columns)
                {
                    dc.AllowDBNull = false;
                }
                // Sets the default view order to xhao; ImportAddition builds its own view of Other
                // with no sort, so that order does not apply there.
                dtOther.DefaultView.Sort = "xhao";
            }//end Other
            using (DataTable dtEquip = gtbxDs.Tables.Add("Equip"))
            {
                DataColumn xhao = dtEquip.Columns.Add("xhao", typeof(int)); //序号
                xhao.DefaultValue = 0;
                DataColumn clmc = dtEquip.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";
                DataColumn cldw = dtEquip.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";
                DataColumn cljg = dtEquip.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0M;
                DataColumn clyl = dtEquip.Columns.Add("clyl", typeof(decimal)); //数量
                clyl.DefaultValue = 0M;
                DataColumn hjje = dtEquip.Columns.Add("hjje", typeof(decimal));
                hjje.DefaultValue = 0M;
                hjje.Expression = "cljg*clyl";
                DataColumn sbid = dtEquip.Columns.Add("sbid", typeof(int));
                sbid.AutoIncrement = true;
                dtEquip.PrimaryKey = new DataColumn[] { sbid };
                DataColumn beiz = dtEquip.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";
                foreach (DataColumn dc in dtEquip.Columns)
                {
                    dc.AllowDBNull = false;
                }
                // ImportAddition sorts its own Equip view by xhao as well.
                dtEquip.DefaultView.Sort = "xhao";
            }//end Equip
            using (DataTable dtCollect = gtbxDs.Tables.Add("Collect"))
            {
                // Unlike the other tables, Collect makes only fymc, jsgs, code, beiz and xsxh
                // refuse DBNull; its other columns have defaults but may still hold null.
                DataColumn fyxh = dtCollect.Columns.Add("fyxh", typeof(int));
                fyxh.DefaultValue = 0;
                DataColumn fymc = dtCollect.Columns.Add("fymc", typeof(string));
                fymc.DefaultValue = "";
                fymc.AllowDBNull = false;
                DataColumn jsgs = dtCollect.Columns.Add("jsgs", typeof(string));
                jsgs.DefaultValue = "";
                jsgs.AllowDBNull = false;
                DataColumn jsjs = dtCollect.Columns.Add("jsjs", typeof(decimal));
                jsjs.DefaultValue = 0M;
                DataColumn rate = dtCollect.Columns.Add("rate", typeof(decimal));
                rate.DefaultValue = 0M;
                DataColumn fees = dtCollect.Columns.Add("fees", typeof(decimal));
                fees.DefaultValue = 0M;
                DataColumn code = dtCollect.Columns.Add("code", typeof(string));
                code.DefaultValue = "";
                code.AllowDBNull = false;
                DataColumn beiz = dtCollect.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";
                beiz.AllowDBNull = false;
                DataColumn isxs = dtCollect.Columns.Add("isxs", typeof(bool));
                isxs.DefaultValue = false;
                DataColumn isdy = dtCollect.Columns.Add("isdy", typeof(bool));
                isdy.DefaultValue = false;
                DataColumn fyid = dtCollect.Columns.Add("fyid", typeof(int));
                fyid.AutoIncrement = true;
                fyid.AutoIncrementSeed = 1;
                dtCollect.PrimaryKey = new DataColumn[] { fyid };
                DataColumn dady = dtCollect.Columns.Add("dady", typeof(int));
                dady.DefaultValue = 0;
                DataColumn type = dtCollect.Columns.Add("type", typeof(string));
                type.DefaultValue = "";
                DataColumn xsxh = dtCollect.Columns.Add("xsxh", typeof(string));
                xsxh.DefaultValue = "";
                xsxh.AllowDBNull = false;
                DataColumn index = dtCollect.Columns.Add("index", typeof(int));
                index.DefaultValue = 0;
                DataColumn error = dtCollect.Columns.Add("error", typeof(bool));
                error.DefaultValue = false;
            }//end Collect
            // The four relations form the chain Separate to Quota to Detail to Resolve to Again
            // that Start walks with CreateChildView.
            gtbxDs.Relations.Add("SeparateQuota", gtbxDs.Tables["Separate"].Columns["fbid"], gtbxDs.Tables["Quota"].Columns["fbid"]);
            gtbxDs.Relations.Add("QuotaDetail", gtbxDs.Tables["Quota"].Columns["zmid"], gtbxDs.Tables["Detail"].Columns["zmid"]);
            gtbxDs.Relations.Add("DetailResolve", gtbxDs.Tables["Detail"].Columns["dtid"], gtbxDs.Tables["Resolve"].Columns["dtid"]);
            gtbxDs.Relations.Add("ResolveAgain", gtbxDs.Tables["Resolve"].Columns["rsid"], gtbxDs.Tables["Again"].Columns["rsid"]);

            return gtbxDs;
        }

        /// <summary>
        /// 导入单位工程Info表的相关信息到leDoc
        /// </summary>
        /// <param name="_info"></param>
        /// <param name="ledoc"></param>
        private void ImportGtbxInfo(DataRow _info, LeDoc ledoc)
        {
            // Copies the Info header fields to the document, mostly with direct casts that rely on
            // the column types fixed in ConstructionGtbxDataSet; jzmj goes through
            // Convert.ToDecimal instead.
            ledoc.Gcmc = (string)_info["gcmc"];
            ledoc.Bdbh = (string)_info["bdbh"];
            ledoc.Zybh = (byte)_info["zybh"];
            ledoc.Dedh = (string)_info["dedh"];
            ledoc.Zrdw = (bool)_info["zrdw"];
            ledoc.Isss = (bool)_info["isss"];
            ledoc.Istd = (bool)_info["istd"];
            ledoc.Hlws = (byte)_info["hlws"];
            ledoc.Zbmc = (string)_info["zbmc"];
            ledoc.Jzmj = Convert.ToDecimal(_info["jzmj"]);
            ledoc.Zbdw = (string)_info["zbdw"];
            ledoc.Zjqz = (bool)_info["zjqz"];
            ledoc.Jsdw = (string)_info["jsdw"];
            ledoc.Sgqy = (string)_info["sgqy"];
            // The source bzdw field is stored in Zjzx.
            ledoc.Zjzx = (string)_info["bzdw"];
            ledoc.Qfid = (int)_info["qfid"];
            ledoc.Qfms = (string)_info["qfms"];
            // Drgc is set on each document this import touches.
            ledoc.Drgc = true;
            // dedh must hold at least two characters followed by an integer; a shorter or
            // non-numeric value throws here. When the number after the first two characters is 24,
            // Qdk and Zydh stay as loaded; any other number, for example 12, switches Qdk to
            // LN2017 and Zydh to 0.
            int id = Convert.ToInt32(ledoc.Dedh.Substring(2));
            if (id != 24)
            {
                ledoc.Qdk = "LN2017";
                ledoc.Zydh = 0;
            }
        }

        /// <summary>
        /// 导入SP中，有过数据情况下，回写到gtbxDs中
        /// </summary>
        /// <param name="_ds"></param>
        private void GtbxWritebackMarketPrice(DataSet _ds)
        {
            // Each view is sorted by its table's primary key, so Find can look rows up by id.
            using (DataView dvDetail = new DataView(_ds.Tables["Detail"], "", "dtid", DataViewRowState.CurrentRows))
            {
                using (DataView dvResolve = new DataView(_ds.Tables["Resolve"], "", "rsid", DataViewRowState.CurrentRows))
                {
                    using (DataView dvAgain = new DataView(_ds.Tables["Again"], "", "agid", DataViewRowState.CurrentRows))
                    {
                        // Only Combine rows with clbz above 0 whose market price scjg differs from
                        // cljg are pushed back.
                        using (DataView dvCombine = new DataView(_ds.Tables["Combine"], "clbz > 0 And scjg <> cljg", "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView foundRow in dvCombine)
                            {
                                string blog = (string)foundRow["blog"];
                                // Empty segments, such as the one after a trailing ';', are
                                // skipped.
                                foreach (string item in blog.Split(';'))
                                {
                                    if (item != "")
                                    {
                                        // Each pair needs both parts. r and the sign of id pick
                                        // the table: r above 0 with id 0 or more targets Detail by
                                        // dtid, r above 0 with id below 0 targets Resolve by rsid,
                                        // and r of 0 or less targets Again by agid. The lookup
                                        // uses the absolute id. Examples: 2:8 gives Detail 8,
                                        // 3:-17 gives Resolve 17, 0:5 gives Again 5.
                                        string[] dtIds = item.Split(':');
                                        int r = Convert.ToInt32(dtIds[0]);//子项中调单的记录序号
                                        int detailId = Convert.ToInt32(dtIds[1]);//用于寻找行的索引值
                                        DataView dataView = dvDetail;
                                        if (r > 0)//表示是dtId与rsId配合
                                        {
                                            if (detailId < 0)
                                            {
                                                dataView = dvResolve;
                                            }
                                        }
                                        else
                                        {
                                            dataView = dvAgain;
                                        }
                                        // Find returns -1 when no row has the key, and such pairs
                                        // are ignored. If several pairs hit the same row, the last
                                        // one processed sets its yssj.
                                        int n = dataView.Find(Math.Abs(detailId));
                                        if (n > -1)
                                        {
                                            // The write goes into the source row, where the import
                                            // helpers later read yssj as the market price.
                                            dataView[n]["yssj"] = (decimal)foundRow["scjg"];
                                        }
                                    }
                                }
                            }
                        }//end dvCombine
                    }//end dvAgain
                }//end dvResolve
            }//end dvDetail
        }

        /// <summary>
        ///  导入Separate分部表的数据到leDoc中
        /// </summary>
        /// <param name="_separate"></param>
        /// <param name="separate"></param>
        private void ImportGtbxSeparate(DataRowView _separate, DataRow separate)
        {
            // dedh C marks the new separate as tzxm; any other value leaves tzxm as AddSeparate
            // created it.
            if ((string)_separate["dedh"] == "C")
            {
                separate["tzxm"] = true;
            }
            // The source fbid is not copied; the new row keeps the id AddSeparate gave it.
            separate["bh"] = _separate["bh"];
            separate["mc"] = _separate["mc"] is DBNull ? "" : _separate["mc"];
            separate["beiz"] = _separate["beiz"] is DBNull ? "" : _separate["beiz"];
            separate["fclr"] = _separate["fclr"];
        }

        /// <summary>
        /// 导入Quota子目的数据到leDoc的List清单
        /// </summary>
        /// <param name="_quota"></param>
        /// <param name="list"></param>
        private void ImportGtbxList(DataRowView _quota, DataRow list, ListBase listBase, LeDoc ledoc)
        {
            // An empty qdbm falls back to a code picked by the document's Zybh: 0 gives AB, 2
            // gives CB, 4 gives EB. A Zybh above 4 throws IndexOutOfRangeException.
            string qdbm = (string)_quota["qdbm"];
            if (qdbm == "")
            {
                string[] bhs = new string[] { "AB", "BB", "CB", "DB", "EB" };
                qdbm = bhs[(int)ledoc.Zybh];
            }
            string bh = qdbm;
            // When the list base knows the code, bh comes from WithLsh and the list takes the
            // item's gcnr; otherwise bh is the plain qdbm.
            ListItem item = listBase.ListItem(-1, qdbm);
            if (item != null)
            {
                bh = ledoc.WithLsh(item, list);
                list["gcnr"] = item.Gcnr;//工程内容
            }
            list["bh"] = bh;
            list["mc"] = _quota["mc"];
            list["dw"] = _quota["dw"];
            // A source quota flagged tzxm gives its list a quantity of 1, so gcyl 35 becomes 1;
            // any other quota passes its gcyl through.
            list["gcyl"] = (bool)_quota["tzxm"] ? 1 : _quota["gcyl"];
            list["ylgs"] = _quota["ylgs"] is DBNull ? "" : _quota["ylgs"];
            list["beiz"] = _quota["beiz"] is DBNull ? "" : _quota["beiz"];
            // Stores the code after any fallback, so it is never empty here.
            list["qdbm"] = qdbm;
        }

        /// <summary>
        /// 导入Quota子目的数据到leDoc的Quota子目
        /// </summary>
        /// <param name="_quota"></param>
        /// <param name="quota"></param>
        private void ImportGtbxQuota(DataRowView _quota, DataRow quota)
        {
            // Copies the quota fields one to one. The new row keeps the zmid and list link
            // AddQuota gave it, and tzxx still holds source zmids until ConvertQuotaTzxx rewrites
            // it.
            quota["dedh"] = _quota["dedh"];
            quota["bh"] = _quota["bh"];
            quota["mc"] = _quota["mc"];
            quota["dw"] = _quota["dw"];
            quota["gcyl"] = _quota["gcyl"];
            quota["ylgs"] = _quota["ylgs"] is DBNull ? "" : _quota["ylgs"];
            quota["beiz"] = _quota["beiz"] is DBNull ? "" : _quota["beiz"];
            quota["rgfc"] = _quota["rgfc"];
            quota["clfc"] = _quota["clfc"];
            quota["jxfc"] = _quota["jxfc"];
            quota["rgxs"] = _quota["rgxs"];
            quota["clxs"] = _quota["clxs"];
            quota["jxxs"] = _quota["jxxs"];
            quota["zmlb"] = _quota["zmlb"];
            quota["csxm"] = _quota["csxm"];
            quota["tzxm"] = _quota["tzxm"];
            quota["tzxx"] = _quota["tzxx"] is DBNull ? "" : _quota["tzxx"];
            quota["deid"] = _quota["deid"];
            quota["mlid"] = _quota["mlid"];
            quota["chao"] = _quota["chao"];
            quota["xjws"] = _quota["xjws"];
            quota["fclr"] = _quota["fclr"];
        }

        /// <summary>
        /// 导入detail工料机表的数据到leDoc中
        /// </summary>
        /// <param name="_detail"></param>
        /// <param name="detail"></param>
        private void ImportGtbxDetail(DataRowView _detail, DataRow detail)
        {
            // A yssj of 0 means no market price, so the base price stands in: cljg 8.50 with yssj
            // 0 gives scjg 8.50.
            decimal clyl = (decimal)_detail["clyl"];
            decimal cljg = (decimal)_detail["cljg"];
            decimal yssj = (decimal)_detail["yssj"];
            if (yssj == 0) yssj = cljg;
            byte clbz = (byte)_detail["clbz"];

            detail["dtxh"] = _detail["dtxh"];
            detail["clbh"] = _detail["clbh"];
            detail["clmc"] = _detail["clmc"];
            detail["cldw"] = _detail["cldw"];
            detail["cljg"] = cljg;
            detail["scjg"] = yssj;
            detail["jsjs"] = _detail["jsjs"];
            detail["clyl"] = clyl;
            detail["clbz"] = clbz;
            detail["iswz"] = _detail["iswz"];
            detail["isrs"] = _detail["isrs"];
            // clbz 5 forces iszc to true, whatever the source row says.
            detail["iszc"] = clbz == 5 ? true : _detail["iszc"];
            detail["rgf"] = _detail["rgf"];
            detail["clf"] = _detail["clf"];
            detail["jxf"] = _detail["jxf"];
            detail["tpbh"] = _detail["tpbh"];
            detail["blog"] = _detail["blog"] is DBNull ? "" : _detail["blog"];

            #region 将导入的含量系数type=2的调差子目的子项转化到detail上
            // For clbz 2 the base price is split using this detail's resolve rows, which
            // ImportGtbxResolve has already filled. clbz 1 children add to labour and clbz 3
            // children add to material; other children are ignored, and machine is whatever
            // remains of cljg. Market amounts use each child's scjg, or its cljg when scjg is 0.
            if ((byte)detail["clbz"] == 2)
            {
                decimal rgf = 0M, clf = 0M, jxf = 0M;
                decimal scrgf = 0M, scclf = 0M;
                foreach (DataRow _resolve in detail.GetChildRows("DetailResolve"))
                {
                    decimal clyl0 = (decimal)_resolve["clyl"];
                    decimal cljg0 = (decimal)_resolve["cljg"];
                    decimal scjg0 = (decimal)_resolve["scjg"];
                    if (scjg0 == 0) scjg0 = cljg0;
                    byte clbz0 = (byte)_resolve["clbz"];
                    switch (clbz0)
                    {
                        case 1:
                            rgf += cljg0 * clyl0;
                            scrgf += scjg0 * clyl0;
                            break;
                        case 3:
                            clf += cljg0 * clyl0;
                            scclf += scjg0 * clyl0;
                            break;
                    }
                }
                // Each sum is rounded to two places away from zero. Example: cljg 100 with
                // children (clbz 1, clyl 2, cljg 10, scjg 12) and (clbz 3, clyl 3, cljg 5, scjg 0)
                // gives rgf 20, scrgf 24, clf 15, scclf 15 and jxf 65, so scjg is 24 + 15 + 65 =
                // 104.
                rgf = decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
                clf = decimal.Round(clf, 2, MidpointRounding.AwayFromZero);
                // The machine share is not repriced: the same jxf is both the remainder of the
                // base price and a part of the new scjg.
                jxf = cljg - rgf - clf;
                scrgf = decimal.Round(scrgf, 2, MidpointRounding.AwayFromZero);
                scclf = decimal.Round(scclf, 2, MidpointRounding.AwayFromZero);
                detail["rgf"] = scrgf;
                detail["clf"] = scclf;
                detail["jxf"] = jxf;
                detail["scjg"] = scrgf + scclf + jxf;
                // blog stores ten ';'-separated fields: code, name, unit, base price, jsjs,
                // quantity, clbz, and the base labour, material and machine amounts.
                detail["blog"] = string.Format("{0};{1};{2};{3:F2};{4};{5};{6};{7:F2};{8:F2};{9:F2}",
                        detail["clbh"], detail["clmc"], detail["cldw"], cljg, detail["jsjs"], clyl, detail["clbz"], rgf, clf, jxf);
            }
            #endregion

            #region 将导入的含量系数type=4的调差子目带子项调整时转化到detail上
            // For clbz 4 only when isrs is set: children are grouped into labour (clbz 1), machine
            // (clbz 2) and material (anything else), and both cljg and scjg are rebuilt from the
            // sums.
            if ((byte)detail["clbz"] == 4 && (bool)detail["isrs"])
            {
                decimal jxf = 0m;
                decimal mrgf = 0M, mclf = 0M;
                decimal srgf = 0M, sclf = 0M, sjxf = 0M;
                foreach (DataRow _resolve in detail.GetChildRows("DetailResolve"))
                {
                    decimal clyl0 = (decimal)_resolve["clyl"];
                    decimal cljg0 = (decimal)_resolve["cljg"];
                    decimal scjg0 = (decimal)_resolve["scjg"];
                    if (scjg0 == 0) scjg0 = cljg0;
                    byte clbz0 = (byte)_resolve["clbz"];
                    switch (clbz0)
                    {
                        case 1:
                            mrgf += cljg0 * clyl0;
                            srgf += scjg0 * clyl0;
                            break;
                        case 2:
                            jxf += cljg0 * clyl0;
                            sjxf += scjg0 * clyl0;
                            break;
                        default:
                            mclf += cljg0 * clyl0;
                            sclf += scjg0 * clyl0;
                            break;
                    }
                }
                // Each sum is rounded to two places away from zero. Example: children (clbz 1,
                // clyl 1, cljg 20, scjg 25), (clbz 2, clyl 2, cljg 10, scjg 0) and (clbz 3, clyl
                // 4, cljg 3, scjg 3.5) give cljg 20 + 12 + 20 = 52 and scjg 25 + 14 + 20 = 59.
                mrgf = decimal.Round(mrgf, 2, MidpointRounding.AwayFromZero);
                mclf = decimal.Round(mclf, 2, MidpointRounding.AwayFromZero);
                jxf = decimal.Round(jxf, 2, MidpointRounding.AwayFromZero);
                srgf = decimal.Round(srgf, 2, MidpointRounding.AwayFromZero);
                sclf = decimal.Round(sclf, 2, MidpointRounding.AwayFromZero);
                sjxf = decimal.Round(sjxf, 2, MidpointRounding.AwayFromZero);
                detail["rgf"] = srgf;
                detail["clf"] = sclf;
                detail["jxf"] = sjxf;
                detail["scjg"] = srgf + sclf + sjxf;
                detail["cljg"] = mrgf + mclf + jxf;
                // Unlike the clbz 2 case, this blog records the rebuilt cljg rather than the
                // source price.
                detail["blog"] = string.Format("{0};{1};{2};{3:F2};{4};{5};{6};{7:F2};{8:F2};{9:F2}", detail["clbh"], detail["clmc"],
                    detail["cldw"], detail["cljg"], detail["jsjs"], clyl, detail["clbz"], mrgf, mclf, jxf);
            }
            #endregion
        }

        /// <summary>
        ///  导入Resolve人材机含量(调单)表的数据到leDoc中
        /// </summary>
        /// <param name="_resolve"></param>
        /// <param name="resolve"></param>
        private void ImportGtbxResolve(DataRowView _resolve, DataRow resolve)
        {
            // Copies the resolve and takes yssj as scjg, or cljg when yssj is 0.
            string clbh = (string)_resolve["clbh"];
            byte clbz = (byte)_resolve["clbz"];
            decimal clyl = (decimal)_resolve["clyl"];
            decimal cljg = (decimal)_resolve["cljg"];
            decimal yssj = (decimal)_resolve["yssj"];
            if (yssj == 0) yssj = cljg;

            resolve["rsxh"] = _resolve["rsxh"];
            resolve["clbh"] = clbh;
            resolve["clmc"] = _resolve["clmc"];
            resolve["cldw"] = _resolve["cldw"];
            resolve["cljg"] = cljg;
            resolve["scjg"] = yssj;
            resolve["clyl"] = clyl;
            resolve["clbz"] = clbz;
            resolve["iswz"] = _resolve["iswz"];
            resolve["isrs"] = _resolve["isrs"];
            resolve["iszc"] = _resolve["iszc"];
            resolve["blog"] = _resolve["blog"] is DBNull ? "" : _resolve["blog"];
            // For clbz 2 or 4, scjg becomes cljg plus the rounded sum of (scjg - cljg) * clyl over
            // this resolve's again rows, which Start fills first. Example: cljg 50 with agains
            // (scjg 6, cljg 5, clyl 3) and (scjg 9, cljg 10, clyl 1) gives 3 - 1 = 2, so scjg is
            // 52. With no agains, scjg equals cljg.
            if (clbz == 2 || clbz == 4)
            {
                decimal scjg = 0M;
                foreach (DataRow _again in resolve.GetChildRows("ResolveAgain"))
                {
                    scjg += ((decimal)_again["scjg"] - (decimal)_again["cljg"]) * (decimal)_again["clyl"];
                }
                resolve["scjg"] = cljg + decimal.Round(scjg, 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// 导入Again(含量系数子目调整)表到leDoc中
        /// </summary>
        /// <param name="_again"></param>
        /// <param name="again"></param>
        private void ImportGtbxAgain(DataRowView _again, DataRow again)
        {
            // Copies the again row. A yssj of 0 falls back to cljg as scjg, and ImportGtbxResolve
            // then compares that scjg with cljg.
            decimal clyl = (decimal)_again["clyl"];
            decimal cljg = (decimal)_again["cljg"];
            decimal yssj = (decimal)_again["yssj"];
            if (yssj == 0) yssj = cljg;

            again["clbh"] = _again["clbh"];
            again["clmc"] = _again["clmc"];
            again["cldw"] = _again["cldw"];
            again["cljg"] = cljg;
            again["scjg"] = yssj;
            again["clyl"] = clyl;
            again["clbz"] = _again["clbz"];
            again["iswz"] = _again["iswz"];
            again["iszc"] = _again["iszc"];
        }

        /// <summary>
        /// Turns Other rows that carry a blog into main-material details of the quotas they name,
        /// but only for items whose source dtid is absent from the file's Detail table.
        /// </summary>
        private void TakebackRelatedOther(DataSet _ds, LeDoc ledoc, Dictionary<int, int> dictionaryZmid)
        {
            using (DataView dvOther = new DataView(_ds.Tables["Other"], "blog<>''", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drvOther in dvOther)
                {
                    string blog = (string)drvOther["blog"];
                    // Each non-empty item must have at least four ':'-separated fields: field 0 is
                    // the quantity, field 2 a source dtid and field 3 a source zmid.
                    foreach (string item in blog.Split(';'))
                    {
                        if (item != "")
                        {
                            string[] itemVal = item.Split(':');
                            int detailId = Convert.ToInt32(itemVal[2]);
                            DataRow dr = _ds.Tables["detail"].Rows.Find(detailId);
                            // When that dtid exists in Detail, nothing is added for the item.
                            if (dr == null)
                            {
                                int _zmid = Convert.ToInt32(itemVal[3]);
                                // Items whose source zmid was not imported in this file are
                                // skipped.
                                if (dictionaryZmid.ContainsKey(_zmid))
                                {
                                    int zmid = dictionaryZmid[_zmid];
                                    DataRow quota = ledoc.GetQuotaRow(zmid);
                                    // Adds a clbz 5 main-material detail with the Other row's cljg
                                    // as both prices. Example: item 2.5:x:99:14, with no Detail 99
                                    // and zmid 14 mapped to 203, adds a detail with clyl 2.5 under
                                    // quota 203.
                                    DataRow detail = ledoc.AddDetail(quota, false);
                                    detail["clmc"] = drvOther["clmc"];
                                    detail["cldw"] = drvOther["cldw"];
                                    detail["cljg"] = drvOther["cljg"];
                                    detail["scjg"] = drvOther["cljg"];
                                    detail["clyl"] = Convert.ToDecimal(itemVal[0]);
                                    detail["clbz"] = 5;
                                    detail["iszc"] = true;
                                    // The blog follows the ten-field layout of ImportGtbxDetail,
                                    // with an empty code, empty jsjs, clbz 5 and zero labour,
                                    // material and machine amounts.
                                    detail["blog"] = string.Format(";{0};{1};{2};;{3};5;0.00;0.00;0.00", detail["clmc"], detail["cldw"], detail["cljg"], detail["clyl"]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the tzxx list of each tzxm quota in the document from source zmids to the new
        /// ones.
        /// </summary>
        private void ConvertQuotaTzxx(LeDoc ledoc, Dictionary<int, int> dictionaryZmid)
        {
            using (DataView _dv = new DataView(ledoc.Ds.Tables["Quota"], "tzxm = true", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView quota in _dv)
                {
                    string tzxx = "";
                    // Example: tzxx 12,15,,40 with 12 mapped to 101 and 40 to 130 becomes 101,130.
                    // Empty entries and unmapped ids are dropped, so a list with no mapped id
                    // becomes empty. Each non-empty entry must parse as an integer.
                    string[] tzxxx = ((string)quota["tzxx"]).Split(',');
                    foreach (string str in tzxxx)
                    {
                        if (str != "")
                        {
                            int _zmid = Convert.ToInt32(str);
                            if (dictionaryZmid.ContainsKey(_zmid))
                            {
                                int zmid = dictionaryZmid[_zmid];
                                tzxx += (tzxx == "" ? "" : ",") + zmid.ToString();
                            }
                        }
                    }
                    // Changing tzxx does not affect the tzxm filter, so the row stays in the view
                    // being enumerated.
                    quota["tzxx"] = tzxx;
                }
            }
        }

        /// <summary>
        /// 将导入的sp文件的Combine、Other中统计给导入的文件
        /// </summary>
        /// <param name="_ds"></param>
        /// <param name="ledoc"></param>
        /// <param name="last_fbid"></param>
        private void ImportAddition(DataSet _ds, LeDoc ledoc, int last_fbid)
        {
            // A single new separate after last_fbid collects all added items; it is removed again
            // at the end if no list was placed in it.
            DataRow separate0 = ledoc.AddSeparate(last_fbid);
            separate0["mc"] = "添加的材料或设备";
            int last_qdid = 0;
            // Combine rows with clbz 0 form the first list.
            using (DataView dvComb = new DataView(_ds.Tables["Combine"], "clbz=0", "", DataViewRowState.CurrentRows))
            {
                if (dvComb.Count > 0)
                {
                    // The first list is added after 0; later lists chain after last_qdid, which is
                    // still 0 when this list was not created.
                    DataRow list0 = ledoc.AddList(0, (int)separate0["fbid"]);
                    list0["mc"] = "工料机分析表中附加材料";
                    list0["dw"] = "项";
                    list0["gcyl"] = 1;
                    last_qdid = (int)list0["qdid"];
                }
                // Quota chaining restarts at 0 for each list.
                int last_zmid = 0;
                foreach (DataRowView drvComb in dvComb)
                {
                    // Each source row becomes one quota whose quantity is the row's clyl and which
                    // holds a single detail of quantity 1.
                    DataRow quota0 = ledoc.AddQuota(last_zmid, last_qdid);
                    last_zmid = (int)quota0["zmid"];
                    quota0["mc"] = drvComb["clmc"];
                    quota0["dw"] = drvComb["cldw"];
                    quota0["gcyl"] = drvComb["clyl"];
                    DataRow detail = ledoc.AddDetail(quota0, false);
                    detail["clmc"] = drvComb["clmc"];
                    detail["cldw"] = drvComb["cldw"];
                    // The detail price is only the difference between market price and base price:
                    // scjg 10 with cljg 8 gives 2.
                    detail["scjg"] = (decimal)drvComb["scjg"] - (decimal)drvComb["cljg"];
                    detail["clyl"] = 1;
                }
            }
            // Other rows with an empty blog are standalone items; rows with a blog were already
            // handled by TakebackRelatedOther.
            using (DataView dvOher = new DataView(_ds.Tables["Other"], "blog=''", "", DataViewRowState.CurrentRows))
            {
                if (dvOher.Count > 0)
                {
                    DataRow list0 = ledoc.AddList(last_qdid, (int)separate0["fbid"]);
                    list0["mc"] = "其它材料表中添加的材料";
                    list0["dw"] = "项";
                    list0["gcyl"] = 1;
                    last_qdid = (int)list0["qdid"];
                }
                int last_zmid = 0;
                foreach (DataRowView drvOher in dvOher)
                {
                    DataRow quota0 = ledoc.AddQuota(last_zmid, last_qdid);
                    last_zmid = (int)quota0["zmid"];
                    quota0["mc"] = drvOher["clmc"];
                    quota0["dw"] = drvOher["cldw"];
                    quota0["gcyl"] = drvOher["clyl"];
                    DataRow detail = ledoc.AddDetail(quota0, false);
                    detail["clmc"] = drvOher["clmc"];
                    detail["cldw"] = drvOher["cldw"];
                    // Here the whole cljg becomes the detail's scjg, unlike the price difference
                    // used for Combine.
                    detail["scjg"] = drvOher["cljg"];
                    detail["clyl"] = 1;
                }
            }
            // Every Equip row is added, in xhao order.
            using (DataView dvEquip = new DataView(_ds.Tables["Equip"], "", "xhao", DataViewRowState.CurrentRows))
            {
                if (dvEquip.Count > 0)
                {
                    DataRow list0 = ledoc.AddList(last_qdid, (int)separate0["fbid"]);
                    list0["mc"] = "设备明细";
                    list0["dw"] = "项";
                    list0["gcyl"] = 1;
                    last_qdid = (int)list0["qdid"];
                }
                int last_zmid = 0;
                foreach (DataRowView drvEquip in dvEquip)
                {
                    DataRow quota0 = ledoc.AddQuota(last_zmid, last_qdid);
                    last_zmid = (int)quota0["zmid"];
                    quota0["mc"] = drvEquip["clmc"];
                    quota0["dw"] = drvEquip["cldw"];
                    quota0["gcyl"] = drvEquip["clyl"];
                    DataRow detail = ledoc.AddDetail(quota0, false);
                    detail["clmc"] = drvEquip["clmc"];
                    detail["cldw"] = drvEquip["cldw"];
                    detail["scjg"] = drvEquip["cljg"];
                    detail["clyl"] = 1;
                }
            }
            // Removes the extra separate when none of the three lists was created, checked through
            // the document's SeparateList relation.
            if (separate0.GetChildRows("SeparateList").Length == 0)
            {
                separate0.Delete();
            }
        }
    }
}
