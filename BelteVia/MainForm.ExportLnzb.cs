/*
 * Exports a bill-of-quantities project, chosen as a .gtlx file, to an .lnzb XML file in the same
 * folder. EngineeringManage is given a temporary "$"-prefixed working folder and two templates.
 * LeDoc loads the project root, and then each unit-project file in turn into the same object. Rows
 * are copied into a DataSet shaped by an XSD schema: one JingJiBiao row, then for each Dwgc node a
 * Gcxx row with child tables linked through their *_Id columns. The DataSet is written to a .zbtmp
 * file, reloaded, and its root element's content is rewritten as indented UTF-8 .lnzb before the
 * temporary files are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WinFormsTreeView = System.Windows.Forms.TreeView;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Resources;
using Microsoft.Reporting.WinForms;
using TelneLix;

namespace BelteVia
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// The export sets Maximum to the number of top-level engineering nodes and steps once per
        /// node, so this field must be assigned before ExportLnzb is called.
        /// </summary>
        public ToolStripProgressBar tsbProgressBar;
        /// <summary>
        /// Shown with a caption while the export loops over nodes, and hidden again after the
        /// success message.
        /// </summary>
        public ToolStripLabel tsbProgressLabel;
        /// <summary>
        /// 导出招标文件
        /// </summary>
        private void ExportLnzb()
        {
            // Stays empty only when the dialog is cancelled, and in that case the method returns
            // before using it.
            string filePath = "";
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = Global.ReadOpenPath();
                dialog.Filter = "好帮手清单文档 (*.gtlx)|*.gtlx|All files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.Title = "导出LNZB文件";

                // Cancelling returns before the wait cursor is set, so there is nothing to restore
                // on that path.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    filePath = dialog.FileName;
                }
                else return;
            }
            //导出3.0招标工程量清单
            Cursor = Cursors.WaitCursor;
            // Maps a fee code, or the jsgs value used as a fallback, to the category text written
            // to FywjMx.Fyxlb. "QT-W" is the default key when neither matches, which yields "10".
            Dictionary<string, string> fylbMap = new Dictionary<string, string>
            {
                { "QDF","1"},
                { "RGF","1.1"},
                { "JXF","1.2"},
                { "CSF","2"},
                { "AQWM","2.1"},
                { "QTF","3"},
                { "SQZJ","4"},
                { "GF","5"},
                { "DECD","6"},
                { "SJ","7"},
                { "ZZJ","8"},
                { "QT-N","9"},
                { "QT-W","10"}
            };
            // Membership in this map decides which Collect rows become GfsjMx lines, and the value
            // becomes their Fyxlb. GFYW and GFGS both map to "1.4".
            Dictionary<string, string> fyxlbMap = new Dictionary<string, string>
            {
                { "GF","1"},
                { "GFPW","1.1"},
                { "GFSB","1.2"},
                { "GFZF","1.3"},
                { "GFYW","1.4"},
                { "GFGS","1.4"},
                { "SJ","2"}
            };
            //两个文件，临时工作目录存放文件
            FileInfo fileInfo = new FileInfo(filePath);
            // The working folder sits beside the source file and is named "$" plus the full file
            // name, so C:\p\a.gtlx uses C:\p\$a.gtlx. Its files and the folder itself are deleted
            // at the end.
            string directory = fileInfo.DirectoryName + "\\$" + fileInfo.Name;
            string gcs = Global.SysDataDirection + "\\LeTemplate.dxgc";
            string gdj = Global.SysDataDirection + "\\LeTemplate.dwgc";
            // Unit-project files are later read from em.DeCompressDirection plus each node's
            // FileName, and em.Root is loaded first for project-level data.
            TelneLix.EngineeringManage em = new TelneLix.EngineeringManage(filePath, directory, gcs, gdj
                , TelneLix.ApplicationType.Le);
            LeDoc doc = new LeDoc();
            // The root is loaded first so that the Info row read below describes the whole
            // project. The same doc object is reloaded for every unit later, replacing this data.
            doc.Load(em.Root, false); //加载新点工程量清单，默认清单体系

            string tempFilePath = Global.SysDataDirection + "\\新点招标架构(3.0).xsd";
            System.Data.DataSet ds = new System.Data.DataSet();
            // The schema defines every target table. The *_Id columns that link parent and child
            // tables come from its nested structure, and each NewRow receives its own Id value,
            // which is copied into children as their foreign key.
            ds.ReadXmlSchema(tempFilePath);
            // Column types can only be changed while the tables hold no rows, so these four
            // changes must stay before any row is added. The Sl columns then store the integer 0
            // written below as the text "0".
            ds.Tables["FbrgyclMx"].Columns["Sl"].DataType = typeof(string);
            ds.Tables["ZyclSbMx"].Columns["Sl"].DataType = typeof(string);
            // BzTime and FhTime receive preformatted date text below, so they are switched to
            // string here.
            ds.Tables["JingJiBiao"].Columns["BzTime"].DataType = System.Type.GetType("System.String");
            ds.Tables["JingJiBiao"].Columns["FhTime"].DataType = System.Type.GetType("System.String");

            // Requires at least one Info row in the root document. Only the first row is used.
            DataRow info = doc.Ds.Tables["Info"].Rows[0];
            DataRow rowJingJi = ds.Tables["JingJiBiao"].NewRow();
            rowJingJi["BiaoDuanNO"] = info["bdbh"];
            rowJingJi["Xmmc"] = info["gcmc"];
            rowJingJi["Dxgcmc"] = info["gcmc"];

            rowJingJi["Zbr"] = info["jsdw"];  //招标人单位名称(基础信息里没有找到应该填写的项目名称)
            rowJingJi["Zxr"] = info["zjzx"]; //造价咨询人单位名称
            rowJingJi["ZbrDb"] = info["jsfr"]; //招标人法定代表人姓名  
            rowJingJi["ZxrDb"] = info["zxfr"]; //造价咨询人法定代表人姓名
            rowJingJi["Bzr"] = info["zjs"]; //编制人姓名
            rowJingJi["Fhr"] = info["fhr"]; //复核人姓名
            // The casts require bzrq and fhrq to hold DateTime values; a DBNull there throws
            // InvalidCastException.
            DateTime bzrq = (DateTime)info["bzrq"];
            DateTime fhrq = (DateTime)info["fhrq"];
            // The month and day are zero-padded to two digits and joined by hyphens, so month 3
            // and day 5 become "03" and "05" after the year.
            rowJingJi["BzTime"] = string.Format("{0}-{1:00}-{2:00}", bzrq.Year, bzrq.Month, bzrq.Day);
            rowJingJi["FhTime"] = string.Format("{0}-{1:00}-{2:00}", fhrq.Year, fhrq.Month, fhrq.Day);
            rowJingJi["Xmgm"] = info["jzmj"]; //工程规模
            rowJingJi["Version"] = "3.0";
            // Adding the row fixes its JingJiBiao_Id, which every Gcxx row below copies to attach
            // itself to this single root row.
            ds.Tables["JingJiBiao"].Rows.Add(rowJingJi);

            // 使用枚举遍历Root子节点
            TelneLix.EngineeringNode root = em.CreateEngineeringTree();
            tsbProgressLabel.Text = "正在导出招标文件：";
            tsbProgressLabel.Visible = true;
            // Every iteration steps once, whether the node is exported or skipped, so the bar ends
            // full after the last node.
            tsbProgressBar.Maximum = root.Nodes.Count;
            tsbProgressBar.Step = 1;
            tsbProgressBar.Visible = true;
            foreach (TelneLix.EngineeringNode node in root.Nodes)
            {
                // Only unit-project (Dwgc) nodes are exported. Other node types just advance the
                // progress bar.
                if (node.Type != TelneLix.EngineeringType.Dwgc)
                {
                    tsbProgressBar.PerformStep();
                    continue;
                }

                //读取单位工程文件
                string filePathTemp = em.DeCompressDirection + "\\" + node.FileName;
                // Reloading replaces the data from the previous unit, and info is reread so that
                // the fields below come from this unit's Info row.
                doc.Load(filePathTemp, false); //加载单位工程
                info = doc.Ds.Tables["Info"].Rows[0];

                #region 填充单位工程数据
                DataRow rowGcxx = ds.Tables["Gcxx"].NewRow();
                rowGcxx["JingJiBiao_Id"] = rowJingJi["JingJiBiao_Id"];
                rowGcxx["Dwgcbh"] = info["bdbh"];
                rowGcxx["Dwgcmc"] = info["gcmc"];
                rowGcxx["Gcmc"] = info["gcmc"];
                // The cast requires zybh to be stored as a byte. Adding 1 shifts it into the Zylb
                // numbering listed here, so zybh 0 becomes 1 and zybh 2 becomes 3.
                rowGcxx["Zylb"] = (byte)info["zybh"] + 1; //1：建筑工程 2：装饰工程 3：电气工程 4：给排水工程 5：通风与空调工程 6：消防工程 7：通信与信息 9：市政工程 10：园林绿化工程 11：其他
                rowGcxx["Jzmj"] = info["Jzmj"]; //基础信息里有建筑面积，但没有认真给出不同专业的区分
                rowGcxx["SoftName"] = "清单好帮手";
                rowGcxx["SoftNum"] = "30A18A095B562D6D6450772610CC1B99ED2353933F89640B71BE2E1DD24EA54" +
                    "448774AEDA4714859DAF00FA5551F0F9F"; //固定的，因为不是加密标，暂时使用LeCost的
                rowGcxx["DogNum"] = "未检测到加密锁号码"; //不是加密标
                rowGcxx["MachineKey"] = "未检测到Mac地址";
                ds.Tables["Gcxx"].Rows.Add(rowGcxx);

                #region 费用文件
                // Each unit gets one Fywj row, and every FywjMx line below links to it through
                // Fywj_Id.
                DataRow rowFywj = ds.Tables["Fywj"].NewRow();
                rowFywj["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Fywj"].Rows.Add(rowFywj);
                // Collect rows are read in index order. CurrentRows leaves out deleted rows.
                using (DataView dv = new DataView(doc.Ds.Tables["Collect"], "", "index", DataViewRowState.CurrentRows))
                {
                    // iIndexFywj numbers the written lines consecutively from 1, counting only the
                    // rows actually written. iDadyFywj holds the fyid of the latest GF row and
                    // starts at -1.
                    int iIndexFywj = 0, iDadyFywj = -1; //仅用来反映增加费用分类和跳过规费子项
                    foreach (DataRowView curRowView in dv)
                    {
                        DataRow curRow = curRowView.Row;
                        string fyid = (string)curRow["code"]; //存了费用类型的原始值
                        // Once a GF row is seen, each later row whose dady equals that row's fyid
                        // is skipped. For example, a GF row with fyid 7 causes rows with dady 7 to
                        // be left out.
                        if (fyid == "GF")
                        {
                            iDadyFywj = (int)curRow["fyid"];
                        }
                        // Before any GF row appears, only rows with dady -1 match and are skipped.
                        if ((int)curRow["dady"] == iDadyFywj)  //跳过规费中的子项
                        {
                            continue;
                        }
                        string jsgs = (string)curRow["jsgs"];
                        // A non-empty code always wins, even if it is not a key of fylbMap.
                        // Otherwise jsgs is used when it is a key; otherwise "QT-W" is used. Code
                        // "" with jsgs "RGF" gives "1.1", and code "" with jsgs "A+B" gives "10".
                        string uKey = "QT-W";
                        if (fyid != "")
                        {
                            uKey = fyid;
                        }
                        else if (jsgs != "" && fylbMap.ContainsKey(jsgs))
                        {
                            uKey = jsgs;
                        }
                        DataRow rowFywjMx = ds.Tables["FywjMx"].NewRow();
                        rowFywjMx["Fywj_Id"] = rowFywj["Fywj_Id"];
                        rowFywjMx["Xh"] = ++iIndexFywj;
                        rowFywjMx["Mc"] = curRow["fymc"];
                        // Only names and categories are carried over; the rate, amount and
                        // estimate columns are written as zero.
                        rowFywjMx["Fl"] = 0;
                        rowFywjMx["Je"] = 0;
                        rowFywjMx["Zgj"] = 0;
                        rowFywjMx["Fyxlb"] = fylbMap[uKey];
                        ds.Tables["FywjMx"].Rows.Add(rowFywjMx);
                    }
                }
                #endregion
                #region 各方设计
                // One Gfsj row per unit collects the GfsjMx lines chosen by fyxlbMap.
                DataRow rowGfsj = ds.Tables["Gfsj"].NewRow();
                rowGfsj["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Gfsj"].Rows.Add(rowGfsj);
                using (DataView dvGfsj = new DataView(doc.Ds.Tables["Collect"], "", "index", DataViewRowState.CurrentRows))
                {
                    int iIndexGfsj = 0;
                    foreach (DataRowView curRowView in dvGfsj)
                    {
                        string fyid = (string)curRowView["code"];
                        // Rows whose code is not in fyxlbMap are skipped without using a number,
                        // so Xh stays consecutive among the lines written.
                        if (!fyxlbMap.ContainsKey(fyid)) continue;

                        DataRow rowGfsjMx = ds.Tables["GfsjMx"].NewRow();
                        rowGfsjMx["Gfsj_Id"] = rowGfsj["Gfsj_Id"];
                        rowGfsjMx["Xh"] = ++iIndexGfsj;
                        rowGfsjMx["Mc"] = curRowView["fymc"];
                        rowGfsjMx["Qfjs"] = 0;
                        rowGfsjMx["Jsjc"] = "";
                        rowGfsjMx["Fl"] = 0;
                        rowGfsjMx["Je"] = 0;
                        rowGfsjMx["Fyxlb"] = fyxlbMap[fyid];
                        ds.Tables["GfsjMx"].Rows.Add(rowGfsjMx);
                    }
                    // A fixed "合计" line with Fyxlb "3" is always appended after the matching rows.
                    // When no row matches, it gets Xh 1.
                    DataRow rowGfsjMx2 = ds.Tables["GfsjMx"].NewRow();
                    rowGfsjMx2["Gfsj_Id"] = rowGfsj["Gfsj_Id"];
                    rowGfsjMx2["Xh"] = ++iIndexGfsj;
                    rowGfsjMx2["Mc"] = "合计";
                    rowGfsjMx2["Qfjs"] = 0;
                    rowGfsjMx2["Jsjc"] = "";
                    rowGfsjMx2["Fl"] = 0;
                    rowGfsjMx2["Je"] = 0;
                    rowGfsjMx2["Fyxlb"] = "3";
                    ds.Tables["GfsjMx"].Rows.Add(rowGfsjMx2);
                }
                #endregion
                #region 清单项目
                DataRow rowQdxm = ds.Tables["Qdxm"].NewRow();
                rowQdxm["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Qdxm"].Rows.Add(rowQdxm);
                // Only Separate rows with tzxm false become QdBt headers, in fbxh order. Each
                // header's items are reached through the SeparateList relation and become QdMx
                // rows.
                using (DataView dvBt = new DataView(doc.Ds.Tables["Separate"], @"tzxm = false", "fbxh",
                    DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowViewBt in dvBt)
                    {
                        DataRow rowQdBt = ds.Tables["QdBt"].NewRow();
                        rowQdBt["Qdxm_Id"] = rowQdxm["Qdxm_Id"];
                        rowQdBt["Xh"] = rowViewBt["fbxh"];
                        rowQdBt["Mc"] = rowViewBt["mc"];
                        rowQdBt["Je"] = 0;
                        rowQdBt["Zgj"] = 0;
                        rowQdBt["Bz"] = "";
                        ds.Tables["QdBt"].Rows.Add(rowQdBt);
                        using (DataView dvQd = rowViewBt.CreateChildView("SeparateList"))
                        {
                            // Items are written in qdxh order within each header, and their Xh is
                            // copied from qdxh rather than counted.
                            dvQd.Sort = "qdxh";
                            foreach (DataRowView rowViewQd in dvQd)
                            {
                                // The quantity must be stored as a decimal. It is rounded to 4
                                // places with midpoints away from zero, so 1.23455 becomes 1.2346
                                // and -1.23455 becomes -1.2346.
                                decimal gcyl = Decimal.Round((decimal)rowViewQd["gcyl"], 4, MidpointRounding.AwayFromZero);
                                string xmtz = "";
                                using (DataView dvFeature = rowViewQd.CreateChildView("ListFeature"))
                                {
                                    dvFeature.Sort = "tzxh";
                                    int iIndexFeature = 0;
                                    foreach (DataRowView rowViewFeature in dvFeature)
                                    {
                                        string tzmc = (string)rowViewFeature["tzmc"];
                                        string tzms = (string)rowViewFeature["tzms"];
                                        // Features whose name and description are both empty are
                                        // skipped and do not use a number.
                                        if (tzmc + tzms != "")
                                        {
                                            // A colon is added only when both parts are present.
                                            // The features ("A","B"), ("",""), ("","C") produce
                                            // "1.A:B;2.C", and a single ("A","") produces "1.A".
                                            string symbol = tzmc != "" && tzms != "" ? ":" : "";
                                            xmtz += (xmtz == "" ? "" : ";") + string.Format("{0}.{1}{2}{3}",
                                                ++iIndexFeature, tzmc, symbol, tzms);
                                        }
                                    }
                                }
                                // Each item becomes one QdMx row under the current QdBt. Only the
                                // descriptive fields and the quantity are copied; every price
                                // column is zero.
                                DataRow rowQdMx = ds.Tables["QdMx"].NewRow();
                                rowQdMx["QdBt_Id"] = rowQdBt["QdBt_Id"];
                                rowQdMx["Xh"] = rowViewQd["qdxh"];
                                rowQdMx["Qdbm"] = rowViewQd["bh"];
                                rowQdMx["Mc"] = rowViewQd["mc"];
                                rowQdMx["Xmtz"] = xmtz;
                                rowQdMx["Gcnr"] = rowViewQd["gcnr"];
                                rowQdMx["Jsgz"] = rowViewQd["jsgz"];
                                rowQdMx["Dw"] = rowViewQd["dw"];
                                rowQdMx["Sl"] = gcyl;
                                rowQdMx["Zhdj"] = 0;
                                rowQdMx["Rgf"] = 0;
                                rowQdMx["Zcf"] = 0;
                                rowQdMx["Fcf"] = 0;
                                rowQdMx["Clf"] = 0;
                                rowQdMx["Jxf"] = 0;
                                rowQdMx["Glf"] = 0;
                                rowQdMx["Lr"] = 0;
                                rowQdMx["Fxf"] = 0;
                                rowQdMx["Zhhj"] = 0;
                                rowQdMx["Zgj"] = 0;
                                rowQdMx["Zgr"] = 0;
                                rowQdMx["Rgdj"] = 0;
                                rowQdMx["Bz"] = "";
                                ds.Tables["QdMx"].Rows.Add(rowQdMx);
                            }
                        }
                    }
                }
                #endregion
                #region 措施项目
                // Each unit gets one Csxm row with a single Csxm1 child, and every Measure row of
                // the unit goes under that one Csxm1 in csxh order.
                DataRow rowCsxm = ds.Tables["Csxm"].NewRow();
                rowCsxm["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Csxm"].Rows.Add(rowCsxm);
                DataRow rowCsxm1 = ds.Tables["Csxm1"].NewRow();
                rowCsxm1["Csxm_Id"] = rowCsxm["Csxm_Id"];
                ds.Tables["Csxm1"].Rows.Add(rowCsxm1);
                using (DataView dvCsxm = new DataView(doc.Ds.Tables["Measure"], "", "csxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowViewCsxm in dvCsxm)
                    {
                        DataRow rowCsxm1Mx = ds.Tables["Csxm1Mx"].NewRow();
                        rowCsxm1Mx["Csxm1_Id"] = rowCsxm1["Csxm1_Id"];
                        rowCsxm1Mx["Xh"] = rowViewCsxm["csxh"];
                        rowCsxm1Mx["Mc"] = rowViewCsxm["mc"];
                        rowCsxm1Mx["Js"] = 0;
                        rowCsxm1Mx["Jsjc"] = "";
                        rowCsxm1Mx["Fl"] = 0;
                        rowCsxm1Mx["Je"] = 0;
                        // The aqwm flag must be a bool. True is written as "1" and false as "0".
                        rowCsxm1Mx["Xmlb"] = (bool)rowViewCsxm["aqwm"] ? "1" : "0";
                        ds.Tables["Csxm1Mx"].Rows.Add(rowCsxm1Mx);
                    }
                }
                #endregion
                #region 其它项目
                DataRow rowQtxm = ds.Tables["Qtxm"].NewRow();
                rowQtxm["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Qtxm"].Rows.Add(rowQtxm);
                // All Other rows are written in index order, one QtxmMx line each.
                using (DataView dvOther = new DataView(doc.Ds.Tables["Other"], "", "index", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowViewOther in dvOther)
                    {
                        int otid = (int)rowViewOther["otid"];
                        DataRow rowQtxmMx = ds.Tables["QtxmMx"].NewRow();
                        rowQtxmMx["Qtxm_Id"] = rowQtxm["Qtxm_Id"];
                        rowQtxmMx["Xh"] = rowViewOther["xh"];
                        rowQtxmMx["Mc"] = rowViewOther["mc"];
                        rowQtxmMx["Dw"] = rowViewOther["dw"];
                        // The amount is copied only when otid is -1, -2, -3 or -4. Zero, positive
                        // values and values such as -5 or -6 give 0.
                        rowQtxmMx["Je"] = ((otid < 0 && otid > -5) ? ((decimal)rowViewOther["je"]) : 0);
                        rowQtxmMx["Bz"] = rowViewOther["beiz"];
                        // Positive otid values give "0". Zero and negative values give the row's
                        // xh text, which must be a string for the cast to succeed.
                        rowQtxmMx["Xmlb"] = otid > 0 ? "0" : (string)rowViewOther["xh"];
                        ds.Tables["QtxmMx"].Rows.Add(rowQtxmMx);
                    }
                }
                #endregion
                #region 暂列金额
                DataRow rowZlje = ds.Tables["Zlje"].NewRow();
                rowZlje["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Zlje"].Rows.Add(rowZlje);
                // OtherSub rows with otid -1, in index order, become ZljeMx lines, and their je is
                // copied into Zdje.
                using (DataView dvZlje = new DataView(doc.Ds.Tables["OtherSub"], @"otid = -1", "index",
                    DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowViewZlje in dvZlje)
                    {
                        DataRow rowZljeMx = ds.Tables["ZljeMx"].NewRow();
                        rowZljeMx["Zlje_Id"] = rowZlje["Zlje_Id"];
                        rowZljeMx["Xh"] = rowViewZlje["xh"];
                        rowZljeMx["Mc"] = rowViewZlje["mc"];
                        rowZljeMx["Dw"] = rowViewZlje["dw"];
                        rowZljeMx["Zdje"] = rowViewZlje["je"];
                        rowZljeMx["Bz"] = rowViewZlje["beiz"];
                        ds.Tables["ZljeMx"].Rows.Add(rowZljeMx);
                    }
                }
                #endregion
                #region 材料暂估
                DataRow rowClzg = ds.Tables["Clzg"].NewRow();
                rowClzg["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Clzg"].Rows.Add(rowClzg);
                // Combine rows flagged iszg are read with no sort column. Xh is then counted from
                // 1 in the order the view returns them.
                using (DataView dvClzg = new DataView(doc.Ds.Tables["Combine"], @"iszg = true", "", DataViewRowState.CurrentRows))
                {
                    int iIndexClzg = 0;
                    foreach (DataRowView rowViewClzg in dvClzg)
                    {
                        string clbs = (string)rowViewClzg["clbs"];
                        // When clbs is empty, cbid is zero-padded to nine digits for RcjId, so
                        // cbid 1234 gives "000001234".
                        if (clbs == "")
                        {
                            clbs = String.Format("{0:000000000}", rowViewClzg["cbid"]);
                        }
                        string clmc = (string)rowViewClzg["clmc"];
                        string ggxh = "";
                        // The name is split at its first space: "A B C" gives Mc "A" and Ggxh "B
                        // C". A name with no space, or one that starts with a space, is kept whole
                        // and Ggxh stays empty.
                        int index = clmc.IndexOf(' ');
                        if (index > 0)
                        {
                            ggxh = clmc.Substring(index + 1);
                            clmc = clmc.Substring(0, index);
                        }
                        DataRow rowClzgMx = ds.Tables["ClzgMx"].NewRow();
                        rowClzgMx["Clzg_Id"] = rowClzg["Clzg_Id"];
                        rowClzgMx["Xh"] = ++iIndexClzg;
                        rowClzgMx["RcjId"] = clbs;
                        rowClzgMx["Clbh"] = rowViewClzg["clbh"];
                        rowClzgMx["Mc"] = clmc;
                        rowClzgMx["Ggxh"] = ggxh;
                        rowClzgMx["Dw"] = rowViewClzg["cldw"];
                        rowClzgMx["Sl"] = 0;
                        // The market price scjg is copied as the unit price, while the quantity
                        // and total are written as zero.
                        rowClzgMx["Dj"] = rowViewClzg["scjg"];
                        rowClzgMx["Hj"] = 0;
                        rowClzgMx["Bz"] = rowViewClzg["beiz"];
                        ds.Tables["ClzgMx"].Rows.Add(rowClzgMx);
                    }
                }
                #endregion
                #region 甲供材料
                // OtherSub rows with otid -4 fill the Zygczg tables. Their dw value goes into
                // Gcnr, and their je is copied as the amount.
                DataRow rowJgcl = ds.Tables["Zygczg"].NewRow();
                rowJgcl["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Zygczg"].Rows.Add(rowJgcl);
                using (DataView dvZygczg = new DataView(doc.Ds.Tables["OtherSub"], @"otid = -4", "index",
                    DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowViewZygczg in dvZygczg)
                    {
                        DataRow rowZygczgMx = ds.Tables["ZygczgMx"].NewRow();
                        rowZygczgMx["Zygczg_Id"] = rowJgcl["Zygczg_Id"];
                        rowZygczgMx["Xh"] = rowViewZygczg["xh"];
                        rowZygczgMx["Mc"] = rowViewZygczg["mc"];
                        rowZygczgMx["Gcnr"] = rowViewZygczg["dw"];
                        rowZygczgMx["Je"] = rowViewZygczg["je"];
                        rowZygczgMx["Bz"] = rowViewZygczg["beiz"];
                        ds.Tables["ZygczgMx"].Rows.Add(rowZygczgMx);
                    }
                }
                #endregion
                #region 计日工
                DataRow rowJrg = ds.Tables["Jrg"].NewRow();
                rowJrg["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Jrg"].Rows.Add(rowJrg);
                // OtherSub rows with otid -5 are read in index order. Each row with dady 0 starts
                // a new JrgBt header, and the rows after it attach to that header.
                using (DataView dvJrg = new DataView(doc.Ds.Tables["OtherSub"], @"otid = -5", "index",
                    DataViewRowState.CurrentRows))
                {
                    DataRow rowJrgBt = null;
                    foreach (DataRowView rowViewJrg in dvJrg)
                    {
                        // This grouping depends on the index order placing each header before its
                        // items. Items that come before the first header are dropped, because
                        // rowJrgBt is still null at that point.
                        if ((int)rowViewJrg["dady"] == 0)
                        {
                            rowJrgBt = ds.Tables["JrgBt"].NewRow();
                            rowJrgBt["Jrg_Id"] = rowJrg["Jrg_Id"];
                            // osxh fills both Xh and Lb of the header.
                            rowJrgBt["Xh"] = rowViewJrg["osxh"];
                            rowJrgBt["Mc"] = rowViewJrg["mc"];
                            rowJrgBt["Je"] = 0;
                            rowJrgBt["Lb"] = rowViewJrg["osxh"];
                            ds.Tables["JrgBt"].Rows.Add(rowJrgBt);
                        }
                        else if (rowJrgBt != null)
                        {
                            DataRow rowJrgMx = ds.Tables["JrgMx"].NewRow();
                            rowJrgMx["JrgBt_Id"] = rowJrgBt["JrgBt_Id"];
                            rowJrgMx["Xh"] = rowViewJrg["osxh"];
                            rowJrgMx["Mc"] = rowViewJrg["mc"];
                            rowJrgMx["Dw"] = rowViewJrg["dw"];
                            // The quantity sl is copied into Zdsl. The unit price and total are
                            // written as zero.
                            rowJrgMx["Zdsl"] = rowViewJrg["sl"];
                            rowJrgMx["Zhdj"] = 0;
                            rowJrgMx["Zhhj"] = 0;
                            ds.Tables["JrgMx"].Rows.Add(rowJrgMx);
                        }
                    }
                }
                #endregion
                #region 总承包服务费
                DataRow rowZcbfwf = ds.Tables["Zcbfwf"].NewRow();
                rowZcbfwf["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Zcbfwf"].Rows.Add(rowZcbfwf);
                // OtherSub rows with otid -6 become ZcbfwfMx lines. Only xh and mc are copied; the
                // other columns are zero or empty.
                using (DataView dvZcbfwf = new DataView(doc.Ds.Tables["OtherSub"], @"otid = -6", "index",
                    DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowViewZcbfwf in dvZcbfwf)
                    {
                        DataRow rowZcbfwfMx = ds.Tables["ZcbfwfMx"].NewRow();
                        rowZcbfwfMx["Zcbfwf_Id"] = rowZcbfwf["Zcbfwf_Id"];
                        rowZcbfwfMx["Xh"] = rowViewZcbfwf["xh"];
                        rowZcbfwfMx["Mc"] = rowViewZcbfwf["mc"];
                        rowZcbfwfMx["Xmjz"] = 0;
                        rowZcbfwfMx["Fwnr"] = "";
                        rowZcbfwfMx["Fl"] = 0;
                        rowZcbfwfMx["Je"] = 0;
                        ds.Tables["ZcbfwfMx"].Rows.Add(rowZcbfwfMx);
                    }
                }
                #endregion
                #region 发包人供应材料
                DataRow rowJgClNew = ds.Tables["Fbrgycl"].NewRow();
                rowJgClNew["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["Fbrgycl"].Rows.Add(rowJgClNew);
                // Combine rows flagged isjg go through the same clbs fallback and name split as
                // the estimate list. Their Sl column holds the text "0" because of the type change
                // made before any rows were added.
                using (DataView dvFbprgycl = new DataView(doc.Ds.Tables["Combine"], @"isjg = true", "", DataViewRowState.CurrentRows))
                {
                    int iIndexJgCl = 0;
                    foreach (DataRowView rowViewFbrgycl in dvFbprgycl)
                    {
                        string clbs = (string)rowViewFbrgycl["clbs"];
                        if (clbs == "")
                        {
                            clbs = string.Format("{0:000000000}", rowViewFbrgycl["cbid"]);
                        }
                        string clmc = (string)rowViewFbrgycl["clmc"];
                        string ggxh = "";
                        int index = clmc.IndexOf(' ');
                        if (index > 0)
                        {
                            ggxh = clmc.Substring(index + 1);
                            clmc = clmc.Substring(0, index);
                        }
                        DataRow rowJgClMx = ds.Tables["FbrgyclMx"].NewRow();
                        rowJgClMx["Fbrgycl_Id"] = rowJgClNew["Fbrgycl_Id"];
                        rowJgClMx["Xh"] = ++iIndexJgCl;
                        rowJgClMx["RcjId"] = clbs;
                        rowJgClMx["Clbh"] = rowViewFbrgycl["clbh"];
                        rowJgClMx["Mc"] = clmc;
                        rowJgClMx["Ggxh"] = ggxh;
                        rowJgClMx["Dw"] = rowViewFbrgycl["cldw"];
                        rowJgClMx["Sl"] = 0;
                        rowJgClMx["Dj"] = rowViewFbrgycl["scjg"];
                        rowJgClMx["Hj"] = 0;
                        rowJgClMx["Bz"] = rowViewFbrgycl["beiz"];
                        ds.Tables["FbrgyclMx"].Rows.Add(rowJgClMx);
                    }
                }
                #endregion
                #region 主要材料设备
                DataRow rowZyClSb = ds.Tables["ZyclSb"].NewRow();
                rowZyClSb["Gcxx_Id"] = rowGcxx["Gcxx_Id"];
                ds.Tables["ZyclSb"].Rows.Add(rowZyClSb);
                // Combine rows flagged ispb use the same clbs fallback and name split. The
                // supplier comes from cj, and, unlike the two material lists above, the unit price
                // is written as 0 rather than copied from scjg.
                using (DataView dvZyclSb = new DataView(doc.Ds.Tables["Combine"], @"ispb = true", "", DataViewRowState.CurrentRows))
                {
                    int iIndexZyClSb = 0;
                    foreach (DataRowView rowViewZyclSb in dvZyclSb)
                    {
                        string clbs = (string)rowViewZyclSb["clbs"];
                        if (clbs == "")
                        {
                            clbs = string.Format("{0:000000000}", rowViewZyclSb["cbid"]);
                        }
                        string clmc = (string)rowViewZyclSb["clmc"];
                        string ggxh = "";
                        int index = clmc.IndexOf(' ');
                        if (index > 0)
                        {
                            ggxh = clmc.Substring(index + 1);
                            clmc = clmc.Substring(0, index);
                        }
                        DataRow rowZyClSbMx = ds.Tables["ZyclSbMx"].NewRow();
                        rowZyClSbMx["ZyclSb_Id"] = rowZyClSb["ZyclSb_Id"];
                        rowZyClSbMx["Xh"] = ++iIndexZyClSb;
                        rowZyClSbMx["RcjId"] = clbs;
                        rowZyClSbMx["Clbh"] = rowViewZyclSb["clbh"];
                        rowZyClSbMx["Mc"] = clmc;
                        rowZyClSbMx["Ggxh"] = ggxh;
                        rowZyClSbMx["Gycs"] = rowViewZyclSb["cj"];
                        rowZyClSbMx["Dw"] = rowViewZyclSb["cldw"];
                        rowZyClSbMx["Sl"] = 0;
                        rowZyClSbMx["Dj"] = 0;
                        rowZyClSbMx["Hj"] = 0;
                        rowZyClSbMx["Bz"] = "";
                        ds.Tables["ZyclSbMx"].Rows.Add(rowZyClSbMx);
                    }
                }
                #endregion
                #endregion
                // Steps once for each exported unit, matching the single step taken for skipped
                // nodes.
                tsbProgressBar.PerformStep();
            }

            // The extension is swapped for ".zbtmp" in the same folder, so a.gtlx gives a.zbtmp.
            // The DataSet is first written here as plain XML.
            string xmlFilePath = fileInfo.DirectoryName + "\\" + fileInfo.Name.Replace(fileInfo.Extension, ".zbtmp");
            // WriteXml wraps all tables in one element named after the DataSet, and that wrapper
            // is removed when the file is rewritten below.
            ds.WriteXml(xmlFilePath); //存临时xml
            #region 写出xml文件
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Encoding = Encoding.UTF8;
            xws.Indent = true;
            // The final file gets the same base name with ".lnzb" and overwrites any existing file
            // of that name.
            string exportFilePath = fileInfo.DirectoryName + "\\" + fileInfo.Name.Replace(fileInfo.Extension, ".lnzb");
            XmlWriter xw = XmlWriter.Create(exportFilePath, xws);

            XmlDocument xmlDoc = new XmlDocument(); //存储临时xml文件的XmlDocument对象
            xmlDoc.Load(xmlFilePath); //载入XML文件
            XmlElement xmlElement = xmlDoc.DocumentElement;
            // WriteContentTo writes only the children of the DataSet wrapper element, so the
            // elements under it become the top level of the .lnzb file. The indent and UTF-8
            // settings apply to this output.
            xmlElement.WriteContentTo(xw);
            // Closing flushes the writer and releases the .lnzb file before the temporary files
            // are removed.
            xw.Close();
            #endregion
            // The temporary XML is no longer needed once its content has been copied into the
            // .lnzb file.
            File.Delete(xmlFilePath);
            // Only files directly inside the working folder are removed, so the non-recursive
            // Directory.Delete below succeeds only when that folder has no subfolders.
            foreach (string s in Directory.EnumerateFiles(directory))
            {
                File.Delete(s);
            }
            Directory.Delete(directory);
            // The message includes the full path of the exported .lnzb file.
            MessageBox.Show("已成功导出招标文件：" + exportFilePath, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // The progress controls are hidden and the default cursor is restored only after the
            // success message is dismissed.
            tsbProgressLabel.Visible = false;
            tsbProgressBar.Visible = false;
            Cursor = Cursors.Default;
        }
    }
}
