/*
 * Imports a tender file picked by the user into a new engineering project. The file is read into a
 * DataSet whose tables and relations come from an XSD schema. Its header goes into the root
 * document's Info row, and each project record then becomes a new engineering node, filled through
 * LeDoc with list items, features, measures, other items, sub-items and material rows. One LeDoc
 * instance is reloaded for the root and then for each node, and each is saved before the next
 * load. An engineering tree is built at the end and shown in a LeDocForm.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using TelneLix;

namespace BelteVia
{
    partial class MainForm : Form
    {
        /// <summary>
        /// 导入新点招标文件(lnzb)
        /// </summary>
        private void EpImport()
        {
            string fileName;
            // The dialog is disposed before any import work starts, and cancelling returns before
            // the status label, cursor or any files are touched.
            using (OpenFileDialog openDialog = new OpenFileDialog())
            {
                openDialog.Filter = "辽宁招标文件 (*.Lnzb)|*.Lnzb|All files (*.*)|*.*";
                openDialog.FilterIndex = 1;
                openDialog.Title = "选择招标文件";
                if (openDialog.ShowDialog() == DialogResult.OK)
                    fileName = openDialog.FileName;
                else
                    return;
            }
            // MainTool.Refresh makes the label paint now, because the rest of the import runs
            // synchronously on the UI thread. The label and cursor are reset only at the end of
            // the method, so an exception thrown in between leaves them as set here.
            tsbProgressLabel.Text = "正在导入招标文件……";
            tsbProgressLabel.Visible = true;
            MainTool.Refresh();
            Cursor = Cursors.WaitCursor;

            // Maps Xmlb codes of imported other-item rows to otid keys of rows that already exist
            // in the Other table. A code found here updates that row, and any other code appends a
            // new row. For example, Xmlb "2.1" updates the Other row whose otid is -3.
            Dictionary<string, int> map = new Dictionary<string, int>{
                {"1",-1},
                {"2",-2},
                {"2.1",-3},
                {"2.2",-4},
                {"3",-5},
                {"4",-6},
                {"5",-7},
                {"6",-8}
            };

            FileInfo tFileInfo = new FileInfo(fileName);
            // The project file goes next to the tender file, with '$' put before the name and the
            // extension replaced by .gtlx, so D:\a\x.Lnzb becomes D:\a\$x.gtlx. Replace swaps
            // every occurrence of the extension text in the name, not only the trailing one.
            string tPath = string.Format("{0}\\${1}", tFileInfo.DirectoryName, tFileInfo.Name.Replace(tFileInfo.Extension, ".gtlx"));
            string tZbPath = Global.SysDataDirection + "\\LeTemplate.dxgc";
            string tXmlFile = Global.SysDataDirection + "\\LeTemplate.dwgc";
            EngineeringManage em = new EngineeringManage(tPath, tZbPath, tXmlFile, ApplicationType.Le);

            LeDoc tLeDoc = new LeDoc();
            // The first load is the root document, which takes the project-wide header fields
            // below.
            tLeDoc.Load(em.Root, false);

            string tPath2 = Global.SysDataDirection + "\\新点招标架构(3.0).xsd";
            DataSet tDs = new DataSet();
            // The schema is read before the data, so the tables, column types and relation names
            // used by GetChildRows come from the XSD and are not inferred.
            tDs.ReadXmlSchema(tPath2);

            // These quantity columns are made strings before ReadXml, so empty values load as
            // text; they are turned into decimals in the material loops below. DataColumn.DataType
            // cannot be changed once a table holds data, so this must come before ReadXml.
            tDs.Tables["FbrgyclMx"].Columns["Sl"].DataType = typeof(string);
            tDs.Tables["ZyclSbMx"].Columns["Sl"].DataType = typeof(string);

            tDs.ReadXml(fileName);
            // Only the first JingJiBiao row is used, and an empty table throws here.
            DataRow tDrJjb = tDs.Tables["JingJiBiao"].Rows[0];
            DataRow row = tLeDoc.Ds.Tables["Info"].Rows[0];
            row["bdbh"] = tDrJjb["BiaoDuanNO"];
            row["gcmc"] = tDrJjb["Xmmc"];
            row["jsdw"] = tDrJjb["Zbr"];
            row["zjzx"] = tDrJjb["Zxr"];
            row["jsfr"] = tDrJjb["ZbrDb"];
            row["zxfr"] = tDrJjb["ZxrDb"];
            row["zjs"] = tDrJjb["Bzr"];
            row["fhr"] = tDrJjb["Fhr"];
            row["bzrq"] = tDrJjb["BzTime"];
            row["fhrq"] = tDrJjb["FhTime"];
            row["jzmj"] = tDrJjb["Xmgm"];
            string tDxgcmc = tDrJjb["Dxgcmc"] as string;
            // The tender file path and Dxgcmc are kept as a small XML fragment in fjxx.
            XDocument tXd = new XDocument(new XElement("EPLNZB",
                new XAttribute("Lnzb", fileName),
                new XAttribute("Dxgcmc", tDxgcmc))
            );
            row["fjxx"] = tXd.ToString();
            // The root is saved here because tLeDoc is loaded with each new node below, which
            // replaces its contents.
            tLeDoc.Save();

            DataRow[] tDrsGc = tDrJjb.GetChildRows("JingJiBiao_Gcxx");
            foreach (DataRow tDrGcxx in tDrsGc)
            {
                // Each Gcxx child row creates one new Dwgc engineering under parent "0", and its
                // Info row is filled from that record.
                string id = em.NewEngineering("0", EngineeringType.Dwgc);
                tLeDoc.Load(id, false);
                row = tLeDoc.Ds.Tables["Info"].Rows[0];
                row["bdbh"] = tDrGcxx["Dwgcbh"];
                row["gcmc"] = tDrGcxx["Dwgcmc"];
                // Zylb counts from 1 in the file and zybh from 0, so Zylb "3" becomes 2.
                row["zybh"] = Convert.ToByte(tDrGcxx["Zylb"]) - 1;
                row["jzmj"] = tDrGcxx["Jzmj"];
                row["drgc"] = true;

                // Only the first Qdxm child is used; a record with none throws here.
                DataRow tDrQdxm = tDrGcxx.GetChildRows("Gcxx_Qdxm")[0];
                DataRow[] tDrs = tDrQdxm.GetChildRows("Qdxm_QdBt");
                // Without QdBt headings, one blank placeholder row lets the outer loop below run
                // once. tHaveQdbt then stays false, so list items are read straight from Qdxm.
                bool tHaveQdbt = tDrs.Length > 0;
                if (tDrs.Length == 0)
                {
                    Array.Resize(ref tDrs, 1);
                    tDrs[0] = tDs.Tables["QdBt"].NewRow();
                }
                // The measures root is the first Csxm child and then its first Csxm1 child.
                DataRow tDrRoot = tDrGcxx.GetChildRows("Gcxx_Csxm")[0].GetChildRows("Csxm_Csxm1")[0];
                DataRow[] tDrCsxms = tDrRoot.GetChildRows("Csxm1_Csxm1Bt");
                string tGcmc = tDrGcxx["Gcmc"] as string;
                string tSoftName = tDrGcxx["SoftName"] as string;
                string tSoftNum = tDrGcxx["SoftNum"] as string;
                string tDogNum = tDrGcxx["DogNum"] as string;
                string tMachineKey = tDrGcxx["MachineKey"] as string;
                // The "as string" casts give null for DBNull, and XAttribute throws on a null
                // value, so each of these columns must hold a value.
                tXd = new XDocument(new XElement("EPLNZB",
                    new XAttribute("Gcmc", tGcmc),
                    new XAttribute("SoftName", tSoftName),
                    new XAttribute("SoftNum", tSoftNum),
                    new XAttribute("DogNum", tDogNum),
                    new XAttribute("MachineKey", tMachineKey),
                    new XAttribute("HaveQdbt", tHaveQdbt),
                    new XAttribute("HaveCsbt", tHaveQdbt))
                );
                row["fjxx"] = tXd.ToString();
                // 清单项目
                int fbid = 0;
                // foreach reads tDrs once, so reassigning tDrs inside the loop changes only the
                // inner list-item loop, not this one. AddSeparate gets the previous separator's
                // fbid, starting at 0, and the new row's id is read back for the next call.
                foreach (DataRow tDrQdbt in tDrs)
                {
                    DataRow drm = tLeDoc.AddSeparate(fbid);
                    fbid = (int)drm["fbid"];
                    //分部工程(层)名称
                    if (tHaveQdbt)
                    {
                        drm["mc"] = tDrQdbt["Mc"];
                        drm["beiz"] = tDrQdbt["Bz"];
                        tDrs = tDrQdbt.GetChildRows("Qdbt_Qdmx");
                    }
                    else
                        tDrs = tDrQdxm.GetChildRows("Qdxm_Qdmx");
                    // qdid starts again at 0 for each separator and is chained from row to row
                    // like fbid.
                    int qdid = 0;
                    foreach (DataRow tDr3 in tDrs)
                    {
                        DataRow drm1 = tLeDoc.AddList(qdid, fbid);
                        drm1["bh"] = tDr3["Qdbm"];
                        drm1["qdbm"] = tDr3["Qdbm"];
                        drm1["mc"] = tDr3["Mc"];
                        drm1["dw"] = tDr3["Dw"];
                        drm1["gcyl"] = tDr3["Sl"];
                        drm1["gcnr"] = tDr3["Gcnr"];
                        drm1["jsgz"] = tDr3["Jsgz"];
                        drm1["beiz"] = tDr3["Bz"];
                        qdid = (int)drm1["qdid"];
                        // Features are split on newlines and semicolons, and empty pieces are
                        // skipped. Each piece gets its own feature row, whose tzxh is used to
                        // strip a matching number prefix. A null Xmtz makes Split throw.
                        string[] tStrs = (tDr3["Xmtz"] as string).Split('\n', ';');
                        foreach (string s in tStrs)
                        {
                            if (s != "")
                            {
                                DataRow drm2 = tLeDoc.AddFeature(drm1);
                                drm2["tzms"] = RemoveTzmcNum(s, (short)drm2["tzxh"]);
                            }
                        }
                    }
                }
                // Detail rows that sit directly under the measures root are added first, then the
                // rows under each Csxm1Bt heading. All are added flat with AddMeasure(null), and
                // aqwm is true only when Xmlb is exactly "1".
                DataRow[] tDrs2 = tDrRoot.GetChildRows("Csxm1_Csxm1Mx");
                foreach (DataRow tDr1 in tDrs2)
                {
                    DataRow drm = tLeDoc.AddMeasure(null);
                    drm["mc"] = tDr1["Mc"];
                    drm["aqwm"] = (string)tDr1["Xmlb"] == "1";
                }
                foreach (DataRow tDr3 in tDrCsxms)
                {
                    tDrs2 = tDr3.GetChildRows("Csxm1Bt_Csxm1Mx");
                    foreach (DataRow tDr1 in tDrs2)
                    {
                        DataRow drm1 = tLeDoc.AddMeasure(null);
                        drm1["mc"] = tDr1["Mc"];
                        drm1["aqwm"] = (string)tDr1["Xmlb"] == "1";
                    }
                }

                // 其他项目
                DataRow tDrRoot1 = tDrGcxx.GetChildRows("Gcxx_Qtxm")[0];
                tDrs2 = tDrRoot1.GetChildRows("Qtxm_QtxmMx");
                // The view is sorted on otid so Find can look up a row by the otid values from
                // map. Find returns -1 when no row matches, and dv[-1] then throws.
                using (DataView dv = new DataView(tLeDoc.Ds.Tables["Other"], "", "otid", DataViewRowState.CurrentRows))
                {
                    foreach (DataRow tDr1 in tDrs2)
                    {
                        DataRow drm;
                        if (map.ContainsKey((string)tDr1["Xmlb"]))
                        {
                            drm = dv[dv.Find(map[(string)tDr1["Xmlb"]])].Row;
                        }
                        else
                        {
                            drm = tLeDoc.AddOther();
                            // New rows get two leading spaces in mc when their dady is not 0.
                            drm["mc"] = ((int)drm["dady"] == 0 ? "" : "  ") + tDr1["Mc"];
                        }
                        drm["dw"] = tDr1["Dw"];
                        drm["je"] = tDr1["Je"];
                        drm["beiz"] = tDr1["Bz"];
                    }
                }

                // 暂列金额
                DataRow tDrRoot2 = tDrGcxx.GetChildRows("Gcxx_Zlje")[0];
                tDrs2 = tDrRoot2.GetChildRows("Zlje_ZljeMx");
                // Existing sub-rows with otid -1, in osxh order, are overwritten one by one, extra
                // imported rows are appended, and leftover existing rows are deleted. With 3
                // existing and 5 imported, 3 are overwritten and 2 added; with 3 existing and 1
                // imported, 2 are deleted.
                using (DataView dv = new DataView(tLeDoc.Ds.Tables["OtherSub"], "otid = -1", "osxh", DataViewRowState.CurrentRows))
                {
                    int count = dv.Count;
                    int i = 0;
                    foreach (DataRow tDr1 in tDrs2)
                    {
                        DataRow drm1;
                        if (i < count)
                            drm1 = dv[i].Row;
                        else
                            drm1 = tLeDoc.AddOtherSub(-1, 0);
                        drm1["mc"] = tDr1["Mc"];
                        drm1["dw"] = tDr1["Dw"];
                        drm1["je"] = tDr1["Zdje"];
                        drm1["beiz"] = tDr1["Bz"];
                        i++;
                    }
                    // The index stays at i because each deleted row leaves the CurrentRows view
                    // and the next one moves down into position i.
                    for (int j = i; j < count; j++)
                    {
                        if (dv[i] != null)
                            dv[i].Delete();
                    }
                }

                // 材料暂估价
                DataRow tDrRoot3 = tDrGcxx.GetChildRows("Gcxx_Clzg")[0];
                tDrs2 = tDrRoot3.GetChildRows("Clzg_ClzgMx");
                // Same overwrite, append and delete pattern for otid -3. mc joins the material
                // name and its spec with a space.
                using (DataView dv = new DataView(tLeDoc.Ds.Tables["OtherSub"], "otid = -3", "osxh", DataViewRowState.CurrentRows))
                {
                    int count = dv.Count;
                    int i = 0;
                    foreach (DataRow tDr1 in tDrs2)
                    {
                        DataRow drm1;
                        if (i < count)
                            drm1 = dv[i].Row;
                        else
                            drm1 = tLeDoc.AddOtherSub(-3, 0);
                        drm1["bh"] = tDr1["Clbh"];
                        drm1["mc"] = string.Format("{0} {1}", tDr1["Mc"], tDr1["Ggxh"]);
                        drm1["dw"] = tDr1["Dw"];
                        drm1["dj"] = tDr1["Dj"];
                        drm1["beiz"] = tDr1["Bz"];
                        i++;
                    }
                    for (int j = i; j < count; j++)
                    {
                        if (dv[i] != null)
                            dv[i].Delete();
                    }
                }

                // 专业工程暂估价
                DataRow tDrRoot4 = tDrGcxx.GetChildRows("Gcxx_Zygczg")[0];
                tDrs2 = tDrRoot4.GetChildRows("Zygczg_ZygczgMx");
                // Same pattern for otid -4, with Gcnr written into the dw column.
                using (DataView dv = new DataView(tLeDoc.Ds.Tables["OtherSub"], "otid = -4", "osxh", DataViewRowState.CurrentRows))
                {
                    int count = dv.Count;
                    int i = 0;
                    foreach (DataRow tDr1 in tDrs2)
                    {
                        DataRow drm1;
                        if (i < count)
                            drm1 = dv[i].Row;
                        else
                            drm1 = tLeDoc.AddOtherSub(-4, 0);
                        drm1["mc"] = tDr1["Mc"];
                        drm1["dw"] = tDr1["Gcnr"];
                        drm1["je"] = tDr1["Je"];
                        drm1["beiz"] = tDr1["Bz"];
                        i++;
                    }
                    for (int j = i; j < count; j++)
                    {
                        if (dv[i] != null)
                            dv[i].Delete();
                    }
                }

                // 计日工
                DataRow tDrRoot5 = tDrGcxx.GetChildRows("Gcxx_Jrg")[0];
                DataRow[] tDrJrgs = tDrRoot5.GetChildRows("Jrg_JrgBt");
                // The view is sorted on osxh, so Find matches each heading's Lb against osxh among
                // the heading rows (dady = 0). A missing match throws. The detail rows under that
                // heading's osid then follow the overwrite, append and delete pattern.
                using (DataView dv = new DataView(tLeDoc.Ds.Tables["OtherSub"], "otid = -5 and dady = 0", "osxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRow tDr1 in tDrJrgs)
                    {
                        DataRow drm2 = dv[dv.Find(Convert.ToInt32(tDr1["Lb"]))].Row;
                        drm2["mc"] = tDr1["Mc"];
                        tDrs2 = tDr1.GetChildRows("JrgBt_JrgMx");
                        string tFilter = string.Format("otid = -5 and dady = {0}", drm2["osid"]);
                        using (DataView dv1 = new DataView(tLeDoc.Ds.Tables["OtherSub"], tFilter, "osxh", DataViewRowState.CurrentRows))
                        {
                            int count = dv1.Count;
                            int i = 0;
                            foreach (DataRow tDr in tDrs2)
                            {
                                DataRow drm;
                                if (i < count)
                                    drm = dv1[i].Row;
                                else
                                    drm = tLeDoc.AddOtherSub(-5, (int)drm2["osid"]);
                                drm["mc"] = tDr["Mc"];
                                drm["dw"] = tDr["Dw"];
                                drm["sl"] = tDr["Zdsl"];
                                drm["dj"] = tDr["Zhdj"];
                                drm["je"] = tDr["Zhhj"];
                                i++;
                            }
                            for (int j = i; j < count; j++)
                            {
                                if (dv1[i] != null)
                                    dv1[i].Delete();
                            }
                        }
                    }
                }

                // 总承包服务费
                DataRow tDrRoot6 = tDrGcxx.GetChildRows("Gcxx_Zcbfwf")[0];
                tDrs2 = tDrRoot6.GetChildRows("Zcbfwf_ZcbfwfMx");
                // Same pattern for otid -6: Xmjz goes into dj, Fl into sl and Fwnr into beiz.
                using (DataView dv = new DataView(tLeDoc.Ds.Tables["OtherSub"], "otid = -6", "osxh", DataViewRowState.CurrentRows))
                {
                    int count = dv.Count;
                    int i = 0;
                    foreach (DataRow tDr1 in tDrs2)
                    {
                        DataRow drm1;
                        if (i < count)
                            drm1 = dv[i].Row;
                        else
                            drm1 = tLeDoc.AddOtherSub(-6, 0);
                        drm1["mc"] = tDr1["Mc"];
                        drm1["dj"] = tDr1["Xmjz"];
                        drm1["sl"] = tDr1["Fl"];
                        drm1["je"] = tDr1["Je"];
                        drm1["beiz"] = tDr1["Fwnr"];
                        i++;
                    }
                    for (int j = i; j < count; j++)
                    {
                        if (dv[i] != null)
                            dv[i].Delete();
                    }
                }

                // 发包人供应材料
                DataRow tDrRoot7 = tDrGcxx.GetChildRows("Gcxx_Fbrgycl")[0];
                tDrs2 = tDrRoot7.GetChildRows("Fbrgycl_FbrgyclMx");
                // Unlike the other-item sections, material rows are always added new, and no
                // existing rows are reused.
                foreach (DataRow tDr1 in tDrs2)
                {
                    DataRow drm = tLeDoc.Ds.Tables["Fbrgycl"].NewRow();
                    drm["clbh"] = tDr1["Clbh"];
                    drm["clmc"] = string.Format("{0} {1}", tDr1["Mc"], tDr1["Ggxh"]);
                    drm["cldw"] = tDr1["Dw"];
                    // Sl was made a string column above, so an empty value counts as 0 and "12.5"
                    // becomes 12.5m. The lowercase "sl" still finds Sl because DataRow column
                    // lookup by name falls back to a case-insensitive match.
                    if (tDr1.Table.Columns["Sl"].DataType == typeof(string))
                    {
                        string tString = (string)tDr1["sl"];
                        if (tString == "")
                            tString = "0";
                        drm["clyl"] = Convert.ToDecimal(tString);
                    }
                    else
                        drm["clyl"] = tDr1["sl"];
                    drm["scjg"] = tDr1["Dj"];
                    drm["beiz"] = tDr1["Bz"];
                    tLeDoc.Ds.Tables["Fbrgycl"].Rows.Add(drm);
                }

                // 自有材料设备
                DataRow tDrRoot8 = tDrGcxx.GetChildRows("Gcxx_ZyclSb")[0];
                tDrs2 = tDrRoot8.GetChildRows("ZyclSb_ZyclSbMx");
                // Same conversion for own materials and equipment, which also copy Gycs.
                foreach (DataRow tDr1 in tDrs2)
                {
                    DataRow drm = tLeDoc.Ds.Tables["ZyclSb"].NewRow();
                    drm["clbh"] = tDr1["Clbh"];
                    drm["clmc"] = string.Format("{0} {1}", tDr1["Mc"], tDr1["Ggxh"]);
                    drm["gycs"] = tDr1["Gycs"];
                    drm["cldw"] = tDr1["Dw"];
                    if (tDr1.Table.Columns["Sl"].DataType == typeof(string))
                    {
                        string tString = (string)tDr1["sl"];
                        if (tString == "")
                            tString = "0";
                        drm["clyl"] = Convert.ToDecimal(tString);
                    }
                    else
                        drm["clyl"] = tDr1["sl"];
                    drm["scjg"] = tDr1["Dj"];
                    drm["beiz"] = tDr1["Bz"];
                    tLeDoc.Ds.Tables["ZyclSb"].Rows.Add(drm);
                }
                // Writes the finished node before the next record loads into tLeDoc.
                tLeDoc.Save();
                tLeDoc.Dispose();
            }
            // The tree is built only after every node has been created and saved, so it includes
            // all imported engineerings.
            EngineeringNode tTree = em.CreateEngineeringTree();

            LeDocForm form = new LeDocForm(this, em, tTree);
            form.Show();

            // Reached only when the import completes, which restores the status label and cursor.
            tsbProgressLabel.Visible = false;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Removes a leading "n、" or "n." from the feature text, where n is tzxh, and only the
        /// first matching form is stripped. With tzxh 2, "2.Grade" becomes "Grade", while "3.Grade"
        /// comes back unchanged. With tzxh 1, "10、x" also stays unchanged, because "1、" is not its
        /// prefix.
        /// </summary>
        private string RemoveTzmcNum(string tzmc, short tzxh)
        {
            string[] numSeps = {
                string.Format("{0}、", tzxh),
                string.Format("{0}.", tzxh)
            };
            foreach (var s in numSeps)
            {
                if (tzmc.StartsWith(s))
                {
                    tzmc = tzmc.Substring(s.Length);
                    break;
                }
            }
            return tzmc;
        }
    }
}
