/*
 * Manages the project tree (tvwManage) of the form and shows the selected engineering node in the
 * form's editors. LoadEngineering reads a node's file into foBeDoc and copies its fields into the
 * controls. It then rebuilds tabs, trees and panels for either a Dwgc or a non-Dwgc document. The
 * toolbar and context-menu commands add, delete, copy, cut, paste and recover nodes through
 * foManager. foLoadingNode marks the node whose file is open, and node images flag it with a
 * "_load" key. Most commands save foBeDoc before foManager changes files, then run GatherTree and
 * Load again when the loaded node was affected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using TelneLix;
using NPOI.SS.UserModel;

namespace BePro
{
    internal partial class BeDocForm : Form, IMessageFilter
    {
        /// <summary>
        /// Saves or asks about pending edits first, then loads en's file into foBeDoc and copies
        /// its fields into the form. It rebuilds the tab pages and calculation panel, then
        /// reattaches the change handlers and refreshes the title. Callers pass askSave false when
        /// the previous node has just been removed, since there is nothing left to ask about.
        /// </summary>
        private void LoadEngineering(EngineeringNode en, bool askSave)
        {
            // With askSave and unsaved changes, a Dwgc document asks the user (No discards the
            // changes), while any other document type is saved without a prompt.
            if (askSave && foBeDoc.HasChanges())
            {
                if (foBeDoc.Dwgc)
                {
                    if (MessageBox.Show("工程「" + foBeDoc.Gcmc + "」已修改，是否保存？", "保存", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        foBeDoc.Save();
                    }
                }
                else
                {
                    foBeDoc.Save();
                }
            }

            //为了避免Load方法里面修改使得fs文件也检测到变化
            txtGcmc.TextChanged -= new EventHandler(this.txtGcmc_TextChanged);
            // Every handler removed in this list is added back in the matching list near the end.
            // A control added to one list but not the other would either fire during the load or
            // stay deaf to user edits.
            txtBdbh.TextChanged -= new EventHandler(this.txtGcbh_TextChanged);
            cmbDedh.SelectedIndexChanged -= new EventHandler(this.cmbDedh_SelectedIndexChanged);
            cmbWjlb.SelectedIndexChanged -= new EventHandler(this.cmbWjlb_SelectedIndexChanged);
            cmbZybh.SelectedIndexChanged -= new EventHandler(this.cmbZybh_SelectedIndexChanged);
            chkZrdw.CheckedChanged -= new EventHandler(this.chkZrdw_CheckedChanged);
            chkZhfy.CheckedChanged -= new EventHandler(this.chkZhfy_CheckedChanged);
            rdbIsss.CheckedChanged -= new EventHandler(this.rdbIsss_CheckedChanged);
            rdbIstd.CheckedChanged -= new EventHandler(this.rdbIstd_CheckedChanged);
            cmbZbmc.TextChanged -= new EventHandler(this.cmbZbmc_TextChanged);
            txtJzmj.TextChanged -= new EventHandler(this.txtJzmj_TextChanged);
            cmbZbdw.TextChanged -= new EventHandler(this.cmbZbdw_TextChanged);
            nudHlws.ValueChanged -= new EventHandler(this.nudHlws_ValueChanged);
            txtJsdw.TextChanged -= new EventHandler(this.txtJsdw_TextChanged);
            txtSgqy.TextChanged -= new EventHandler(this.txtSgqy_TextChanged);
            txtBzdw.TextChanged -= new EventHandler(this.txtBzdw_TextChanged);
            txtShdw.TextChanged -= new EventHandler(this.txtShdw_TextChanged);
            txtShje.TextChanged -= new EventHandler(this.txtShje_TextChanged);
            txtSddw.TextChanged -= new EventHandler(this.txtSddw_TextChanged);
            txtSdje.TextChanged -= new EventHandler(this.txtSdje_TextChanged);
            txtGcxz.TextChanged -= new EventHandler(this.txtGcxz_TextChanged);
            txtZjly.TextChanged -= new EventHandler(this.txtZjly_TextChanged);
            txtGlms.TextChanged -= new EventHandler(this.txtGlms_TextChanged);
            txtBeiz.TextChanged -= new EventHandler(this.txtBeiz_TextChanged);
            txtOtherTitle.TextChanged -= new EventHandler(this.txtOtherTitle_TextChanged);
            chkNoChange.CheckedChanged -= new EventHandler(this.chkNoChange_CheckedChanged);
            chkNameTitle.CheckedChanged -= new EventHandler(this.chkNameTitle_CheckedChanged);
            txtNameTitle.TextChanged -= new EventHandler(this.txtNameTitle_TextChanged);
            chkPrintDate.CheckedChanged -= new EventHandler(this.chkPrintDate_CheckedChanged);
            chkPrintSoft.CheckedChanged -= new EventHandler(this.chkPrintSoft_CheckedChanged);
            chkPrintByB5.CheckedChanged -= new EventHandler(this.chkPrintByB5_CheckedChanged);

            //加载
            EngineeringNode loadingNode = foLoadingNode;
            // Only nodes whose Type is not Dwgc run foManager.GatherTree before their file is
            // loaded; a Dwgc node's file is read as it stands.
            if (en.Type != EngineeringType.Dwgc)
            {
                foManager.GatherTree(en, ApplicationType.Be);
            }
            // The file path is DeCompressDirection, a backslash, and the node's FileName.
            string filename = foManager.DeCompressDirection + "\\" + en.FileName;
            foBeDoc.Load(filename, true);//加载单位工程BEC到窗体中
            // The previous node is kept in loadingNode before foLoadingNode changes, so both get
            // new images: the old one loses its "_load" key and the new one gains it.
            foLoadingNode = en;

            //设置树人员节点图片索引
            SetNodeImag(loadingNode);
            SetNodeImag(foLoadingNode);

            txtGcmc.Text = foBeDoc.Gcmc;
            txtBdbh.Text = foBeDoc.Bdbh;
            cmbDedh.SelectedValue = foBeDoc.Dedh;
            cmbWjlb.SelectedItem = foBeDoc.Wjlb;
            // Zybh is cast to int and used directly as an index, so its value must lie within
            // cmbZybh's item range.
            cmbZybh.SelectedIndex = (int)foBeDoc.Zybh;
            chkZrdw.Checked = foBeDoc.Zrdw;
            chkZhfy.Checked = foBeDoc.Zhfy;
            // Disabled for every load; it is re-enabled further down only for Dwgc documents whose
            // quota year is 2017 or 2024.
            chkZhfy.Enabled = false;//以前默认是取费文件不能修改，现在有些文件可以调整了
            rdbIsss.Checked = foBeDoc.Isss;
            // rdbIsls and rdbIsjy are set as the complements of Isss and Istd; only rdbIsss and
            // rdbIstd carry change handlers.
            rdbIsls.Checked = !foBeDoc.Isss;//屏蔽时默认取费
            rdbIstd.Checked = foBeDoc.Istd;
            rdbIsjy.Checked = !foBeDoc.Istd;//屏蔽时默认取费
            cmbZbmc.Text = foBeDoc.Zbmc;
            // Amounts are shown with two decimals, so a Jzmj of 1234.5 appears as "1234.50".
            txtJzmj.Text = string.Format("{0:F2}", foBeDoc.Jzmj);
            cmbZbdw.Text = foBeDoc.Zbdw;
            // NumericUpDown.Value throws ArgumentOutOfRangeException when Hlws falls outside
            // nudHlws's Minimum–Maximum range.
            nudHlws.Value = (decimal)foBeDoc.Hlws;
            txtJsdw.Text = foBeDoc.Jsdw;
            txtSgqy.Text = foBeDoc.Sgqy;
            txtBzdw.Text = foBeDoc.Bzdw;
            txtBzje.Text = string.Format("{0:F2}", foBeDoc.Bzje);
            txtShdw.Text = foBeDoc.Shdw;
            txtShje.Text = string.Format("{0:F2}", foBeDoc.Shje);
            txtSddw.Text = foBeDoc.Sddw;
            txtSdje.Text = string.Format("{0:F2}", foBeDoc.Sdje);
            txtGcxz.Text = foBeDoc.Gcxz;
            txtZjly.Text = foBeDoc.Zjly;
            txtGlms.Text = foBeDoc.Glms;
            txtBeiz.Text = foBeDoc.Beiz;
            // Falls back to the first quota only when all of these hold: no matching Dedh, a
            // non-empty list, an empty Engineering, a decompress directory whose parent is
            // Global.TempDirection, and a Root node. The choice is written back to foBeDoc.Dedh;
            // handlers are detached, so cmbDedh_SelectedIndexChanged does not run.
            if (cmbDedh.SelectedValue == null && cmbDedh.Items.Count > 0 && Engineering == "" && new DirectoryInfo(foManager.DeCompressDirection).Parent.FullName == Global.TempDirection &&
                en.Type == EngineeringType.Root)
            {
                cmbDedh.SelectedIndex = 0;
                foBeDoc.Dedh = cmbDedh.SelectedValue != null ? (string)cmbDedh.SelectedValue : foBeDoc.Dedh;
            }

            // Tab counts act as layout state. foCombinePage is removed first, so the checks below
            // compare counts without it.
            if (tabBeDoc.TabPages.Count == 3)
            {
                tabBeDoc.TabPages.Remove(foCombinePage);
            }

            if (foBeDoc.Dwgc) //单位工程
            {
                if (tabBeDoc.TabPages.Count == 2)
                {
                    // Each page is inserted at index 1, so the pages end up after the first tab in
                    // the reverse order of foMovedPages.
                    foreach (TabPage tp in foMovedPages) //添加被一次性移到开始的属性表单
                    {
                        tabBeDoc.TabPages.Insert(1, tp);
                    }
                }
            }
            else //编制类型为非单位工程
            {
                // The moved pages are removed only when the count shows they were added earlier;
                // otherwise Remove is skipped.
                if (tabBeDoc.TabPages.Count == 5)
                {
                    foreach (TabPage tp in foMovedPages) //移除编制类型为2时被添加的属性表单
                    {
                        tabBeDoc.TabPages.Remove(tp);
                    }
                }

                // Only the project root gets foCombinePage; other non-Dwgc nodes show neither the
                // moved pages nor the combine page.
                if (foLoadingNode == foEngineeringRoot)//项目根
                {
                    tabBeDoc.TabPages.Insert(1, foCombinePage);
                }
            }

            //清除网格数据
            grdSepQut.Rows = 1;
            // Both grids are cut back to a single row before anything is redrawn for the new
            // document.
            grdCmbOth.Rows = 1;

            if (foBeDoc.Dwgc)
            {
                //定额项不存在
                if (cmbDedh.SelectedValue == null)
                {
                    // Shown when the document's Dedh has no entry in cmbDedh's list, which leaves
                    // SelectedValue null.
                    string msg = "默认定额不存在，可能导致定额查询失败或取费错误，原因有：\r\n 1、未插入加密狗。" +
                                 " 2、加密狗未升级。 3、未安装早期定额。";
                    MessageBox.Show(msg, "错误", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }

                // Detached while DataSource and SelectedValue are rebound, so filling the list
                // does not run cmbQuota_SelectedIndexChanged.
                cmbQuota.SelectedIndexChanged -= new EventHandler(this.cmbQuota_SelectedIndexChanged);
                cmbQuota.DataSource = TelneLix.QuotaLib.QuotaTable();
                cmbQuota.DisplayMember = "demc";
                cmbQuota.ValueMember = "dedh";
                cmbQuota.SelectedValue = foBeDoc.Dedh;  //根据编制类型加载相应定额
                cmbQuota.SelectedIndexChanged += new EventHandler(this.cmbQuota_SelectedIndexChanged);

                ShowQuotaCatalogue(foBeDoc.Dedh);
                DrawSepQutGrid();//单项列表及分单项定额

                // The Other and Equip nodes exist only while a Dwgc document is loaded. The key
                // check keeps reloads from adding them twice, and the else branch removes them.
                if (tvwCombine.Nodes["Other"] == null)
                {
                    tvwCombine.Nodes.Add("Other", "其它材料");
                    tvwCombine.Nodes.Add("Equip", "设备明细");
                }

                // The view is used only for its count of current rows in the Data table, which
                // hides tvwCollectType when empty. The finally block disposes the view even if
                // building the tree throws.
                DataView dv = new DataView(foBeDoc.Ds.Tables["Data"], "", "", DataViewRowState.CurrentRows);
                try
                {
                    tvwCollectType.Nodes.Clear();
                    tvwCollectType.Nodes.Add(foBeDoc.CollectTree()); //采集类型分类
                    tvwCollectType.ExpandAll();
                    // CollectTree's node is the only root after Clear, so Nodes[0] is that node.
                    tvwCollectType.SelectedNode = tvwCollectType.Nodes[0];
                    tvwCollectType.Visible = dv.Count > 0;
                }
                finally
                {
                    if (dv != null)
                    {
                        dv.Dispose();
                    }
                }

                chkNoChange.Checked = foBeDoc.Zjqz;
                lblCostNotes.Text = "说明：" + foBeDoc.Qfms;

                //根据定额选择取费
                if (TelneLix.QuotaLib.QuotaInfoDictionary.ContainsKey(foBeDoc.Dedh))
                {
                    QuotaInfo qi = TelneLix.QuotaLib.QuotaInfoDictionary[foBeDoc.Dedh];
                    //按定额选择取费文件
                    chkZhfy.Enabled = qi.Year == 2017 || qi.Year == 2024;
                    // Year 2011 is searched as "2012", and every other year as its own digits.
                    // With qi.Year 2011, each child of the first cost-module node whose text
                    // contains "2012" is expanded and all others are collapsed.
                    string year = qi.Year == 2011 ? "2012" : qi.Year.ToString();
                    foreach (TreeNode tnt in tvwCostModule.Nodes[0].Nodes)
                    {
                        if (tnt.Text.Contains(year))
                        {
                            tnt.ExpandAll();
                        }
                        else
                        {
                            tnt.Collapse();
                        }
                    }
                }

                lblGlf.Show();
                infGlf.Show();
                lblLr.Show();
                infLr.Show();
                lblCsf.Show();
                infCsf.Show();
                lblAqcs.Show();
                infAqcs.Show();
                lblGf.Show();
                infGf.Show();
                lblSj.Show();
                infSj.Show();
                // The Dwgc branch shows rows 2–4 at 26 each with a panel height of 190; the else
                // branch sets them to 0 and 112. Both branches must change together.
                tlpCalcInfo.RowStyles[2].Height = 26;
                tlpCalcInfo.RowStyles[3].Height = 26;
                tlpCalcInfo.RowStyles[4].Height = 26;
                tlpCalcInfo.Height = 190;
            }
            else
            {
                if (tvwCombine.Nodes["Other"] != null)
                {
                    tvwCombine.Nodes["Other"].Remove();
                    tvwCombine.Nodes["Equip"].Remove();
                }

                lblGlf.Hide();
                infGlf.Hide();
                lblLr.Hide();
                infLr.Hide();
                lblCsf.Hide();
                infCsf.Hide();
                lblAqcs.Hide();
                infAqcs.Hide();
                lblGf.Hide();
                infGf.Hide();
                lblSj.Hide();
                infSj.Hide();
                tlpCalcInfo.RowStyles[2].Height = 0;
                tlpCalcInfo.RowStyles[3].Height = 0;
                tlpCalcInfo.RowStyles[4].Height = 0;
                tlpCalcInfo.Height = 112;
            }

            // Requires a top node keyed "Combine" with a child keyed "cl"; if either key is
            // missing, the indexer returns null and .Nodes throws.
            tvwCombine.SelectedNode = tvwCombine.Nodes["Combine"].Nodes["cl"]; //选择材料节点

            // 移除合并树的标识（标识用来判断节点是否双击过）
            foreach (TreeNode tn in tvwCombine.Nodes)
            {
                // Clears the tags on every top-level node of the combine tree so that no node
                // counts as double-clicked for the new document.
                ClearTreeNodeTag(tn);
            }

            if (tvwReport.Nodes.Count > 0)
            {
                // The first report node is selected with AfterSelect detached, so
                // tvwReport_AfterSelect does not run during the load.
                tvwReport.AfterSelect -= this.tvwReport_AfterSelect;
                tvwReport.SelectedNode = tvwReport.Nodes[0];
                tvwReport.AfterSelect += this.tvwReport_AfterSelect;
            }


            txtGcmc.TextChanged += new EventHandler(this.txtGcmc_TextChanged);
            txtBdbh.TextChanged += new EventHandler(this.txtGcbh_TextChanged);
            cmbDedh.SelectedIndexChanged += new EventHandler(this.cmbDedh_SelectedIndexChanged);
            cmbWjlb.SelectedIndexChanged += new EventHandler(this.cmbWjlb_SelectedIndexChanged);
            cmbZybh.SelectedIndexChanged += new EventHandler(this.cmbZybh_SelectedIndexChanged);
            chkZrdw.CheckedChanged += new EventHandler(this.chkZrdw_CheckedChanged);
            chkZhfy.CheckedChanged += new EventHandler(this.chkZhfy_CheckedChanged);
            rdbIsss.CheckedChanged += new EventHandler(this.rdbIsss_CheckedChanged);
            rdbIstd.CheckedChanged += new EventHandler(this.rdbIstd_CheckedChanged);
            cmbZbmc.TextChanged += new EventHandler(this.cmbZbmc_TextChanged);
            txtJzmj.TextChanged += new EventHandler(this.txtJzmj_TextChanged);
            cmbZbdw.TextChanged += new EventHandler(this.cmbZbdw_TextChanged);
            nudHlws.ValueChanged += new EventHandler(this.nudHlws_ValueChanged);
            txtJsdw.TextChanged += new EventHandler(this.txtJsdw_TextChanged);
            txtSgqy.TextChanged += new EventHandler(this.txtSgqy_TextChanged);
            txtBzdw.TextChanged += new EventHandler(this.txtBzdw_TextChanged);
            txtShdw.TextChanged += new EventHandler(this.txtShdw_TextChanged);
            txtShje.TextChanged += new EventHandler(this.txtShje_TextChanged);
            txtSddw.TextChanged += new EventHandler(this.txtSddw_TextChanged);
            txtSdje.TextChanged += new EventHandler(this.txtSdje_TextChanged);
            txtGcxz.TextChanged += new EventHandler(this.txtGcxz_TextChanged);
            txtZjly.TextChanged += new EventHandler(this.txtZjly_TextChanged);
            txtGlms.TextChanged += new EventHandler(this.txtGlms_TextChanged);
            txtBeiz.TextChanged += new EventHandler(this.txtBeiz_TextChanged);
            txtOtherTitle.TextChanged += new EventHandler(this.txtOtherTitle_TextChanged);
            chkNoChange.CheckedChanged += new EventHandler(this.chkNoChange_CheckedChanged);
            chkNameTitle.CheckedChanged += new EventHandler(this.chkNameTitle_CheckedChanged);
            txtNameTitle.TextChanged += new EventHandler(this.txtNameTitle_TextChanged);
            chkPrintDate.CheckedChanged += new EventHandler(this.chkPrintDate_CheckedChanged);
            chkPrintSoft.CheckedChanged += new EventHandler(this.chkPrintSoft_CheckedChanged);
            chkPrintByB5.CheckedChanged += new EventHandler(this.chkPrintByB5_CheckedChanged);

            // Runs last because the title reads foLoadingNode.Gcmc, which is only set above.
            SetThisFormText();
        }

        /// <summary>
        /// 递归设置节点及子节点的图片索引
        /// </summary>
        /// <param name="node"></param>
        private void SetEngineeringImag(EngineeringNode node)
        {
            // Sets the image of the node itself, then walks all its descendants depth first.
            SetNodeImag(node);
            RecurseChildImag(node);
        }

        /// <summary>
        /// 设置子节点的图片索引
        /// </summary>
        /// <param name="node"></param>
        private void RecurseChildImag(EngineeringNode parent)
        {
            // A null parent ends the recursion quietly.
            if (parent != null)
            {
                foreach (EngineeringNode node in parent.Nodes)
                {
                    SetNodeImag(node);
                    RecurseChildImag(node);
                }
            }
        }

        /// <summary>
        /// 设置节点的图片索引
        /// </summary>
        /// <param name="node"></param>
        private void SetNodeImag(EngineeringNode node)
        {
            if (node != null)
            {
                // Builds the key from the lower-cased Type plus "_load" for the loaded node; a
                // Dxgc node gives "dxgc" or "dxgc_load". The image list needs both keys for every
                // type.
                string load = node == foLoadingNode ? "_load" : "";
                string key = node.Type.ToString().ToLower() + load;
                node.ImageKey = key;
                node.SelectedImageKey = key;
            }
        }

        /// <summary>
        /// 设置窗体的标题属性
        /// </summary>
        private void SetThisFormText()
        {
            // The title uses foManager.Engineering's file name when it is set. Otherwise it uses
            // the decompress directory's name unless that directory sits directly under
            // Global.TempDirection, in which case it stays 未命名. A full-width colon joins this name
            // to the loaded node's Gcmc.
            string en = "未命名";
            if (foManager.Engineering != "")
            {
                en = Path.GetFileName(foManager.Engineering);
            }
            else
            {
                DirectoryInfo di = new DirectoryInfo(foManager.DeCompressDirection);
                if (di.Parent.FullName != Global.TempDirection)
                {
                    en = di.Name;
                }
            }

            Text = string.Format("{0} ：{1}", en, foLoadingNode.Gcmc);
        }

        private void tsbManageLoad_Click(object sender, EventArgs e)
        {
            // Loads the selected node with a save prompt. The button is then disabled, matching
            // tvwManage_AfterSelect, which enables it only for nodes other than foLoadingNode.
            EngineeringNode en = (EngineeringNode)tvwManage.SelectedNode;
            LoadEngineering(en, true);
            tsbManageLoad.Enabled = false;
        }

        private void tsbManageDxgc_Click(object sender, EventArgs e)
        {
            EngineeringNode node = (EngineeringNode)tvwManage.SelectedNode;
            // Saves when the parent is the loaded node, before foManager.AddEngineering is called.
            // A null newNode leaves the tree and form unchanged. Otherwise the new node is loaded
            // and opened for label editing, and tvwManage_AfterLabelEdit switches LabelEdit off
            // again.
            if (node == foLoadingNode) foBeDoc.Save();
            EngineeringNode newNode = foManager.AddEngineering(node, EngineeringType.Dxgc, BeDoc.NeedCopyInfoFileds(), BeDoc.NeedSetDateFields());
            if (newNode != null)
            {
                node.Expand();
                tvwManage.SelectedNode = newNode;
                LoadEngineering(newNode, true);
                tvwManage.LabelEdit = true;
                newNode.BeginEdit();
            }
        }

        private void tsbManageDwgc_Click(object sender, EventArgs e)
        {
            EngineeringNode node = (EngineeringNode)tvwManage.SelectedNode;
            // No node can be added under a Dwgc node.
            if (node.Type != EngineeringType.Dwgc)
            {
                if (node == foLoadingNode)
                {
                    foBeDoc.Save();
                }

                //修改后的新建工程，继续继承上次BEC中的信息，除了单位工程名称，工程编号（统计表、总造价汇总表）和（建筑面积、规费、税金）
                EngineeringNode newNode = foManager.AddEngineering(node, EngineeringType.Dwgc,
                    BeDoc.NeedCopyInfoFileds(), BeDoc.NeedSetDateFields());
                if (newNode != null)
                {
                    node.Expand();
                    tvwManage.SelectedNode = newNode;
                    LoadEngineering(newNode, true);
                    tvwManage.LabelEdit = true;
                    newNode.BeginEdit();
                    // A new Dwgc with no Separate rows gets one separate at position 0 and one
                    // quota under that row's fbid. The document is then saved, so DrawSepQutGrid
                    // has a row to show.
                    if (foBeDoc.Ds.Tables["Separate"].Rows.Count == 0)
                    {
                        DataRow newRow = foBeDoc.AddSeparate(0);
                        if (newRow != null)
                        {
                            foBeDoc.AddQuota(0, (int)newRow["fbid"]);
                        }

                        foBeDoc.Save();
                    }

                    DrawSepQutGrid();
                }
            }
        }


        private void tsbManageDelete_Click(object sender, EventArgs e)
        {
            EngineeringNode node = (EngineeringNode)tvwManage.SelectedNode;
            // Find searches all descendants by Name, so these tests rely on node names being
            // unique in the tree. removeLoading is true when the node is the loaded one or lies
            // below it; loadingOwner is true when the loaded node is the node itself or lies
            // inside its subtree.
            bool removeLoading = //当前工程项是被删节点的父辈或自身
                foLoadingNode == node || foLoadingNode.Nodes.Find(node.Name, true).Length > 0;
            bool loadingOwner = //当前工程项被删除
                foLoadingNode == node || node.Nodes.Find(foLoadingNode.Name, true).Length > 0;
            string msg = "确定要删除单位工程「" + node.Gcmc + "」吗？";
            // The Dwgc prompt stays as the default. A non-Dwgc node with children gets a root- or
            // Dxgc-specific warning, and an empty non-Dwgc node gets no prompt and is deleted at
            // once.
            if (node.Type != EngineeringType.Dwgc)
            {
                if (node.Nodes.Count > 0)
                {
                    if (node.Type == EngineeringType.Root)
                    {
                        msg = "在项目的根上执行删除，将删除所有的单项、单位工程，仅保留根。确定要继续吗？";
                    }
                    else
                    {
                        msg = "单项工程「" + node.Gcmc + "」包含单位工程，确定要继续删除吗？";
                    }
                }
                else
                {
                    msg = "";
                }
            }

            DialogResult dr = DialogResult.OK;
            if (msg != "")
            {
                dr = MessageBox.Show(msg, "删除工程", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            }

            if (dr == DialogResult.OK)
            {
                // The open document is saved only when it is a Dwgc inside the subtree being
                // removed, before foManager.Remove moves the files to Global.RecycleDirection.
                if (loadingOwner && foLoadingNode.Type == EngineeringType.Dwgc)
                {
                    foBeDoc.Save();
                }

                foManager.Remove(node, Global.RecycleDirection);
                // Searching by the loaded node's name shows whether it survived the removal. If it
                // is gone, the selected node is loaded with no save prompt. If it survived and was
                // removeLoading, only foBeDoc is regathered and reloaded; the form's fields are
                // not reassigned as LoadEngineering does.
                TreeNode[] nodes = tvwManage.Nodes.Find(foLoadingNode.Name, true);

                if (nodes.Length == 0) //当前工程（nodes下标0节点）已经被删掉，加载选中的工程
                {
                    // Mono leaves no node selected when the selected one is removed; the root is loaded then.
                    if (tvwManage.SelectedNode == null) tvwManage.SelectedNode = foEngineeringRoot;
                    if ((EngineeringNode)tvwManage.SelectedNode != null)
                    {
                        LoadEngineering((EngineeringNode)tvwManage.SelectedNode, false);
                        tsbManageLoad.Enabled = false;
                    }
                }
                else if (removeLoading)
                {
                    foManager.GatherTree(foLoadingNode, ApplicationType.Be);
                    string filename = foManager.DeCompressDirection + "\\" + foLoadingNode.FileName;
                    foBeDoc.Load(filename, true);//加载单位工程BEC到窗体中
                }
            }
        }

        private void tsbManageCopy_Click(object sender, EventArgs e)
        {
            // 增加复制工程之前的加密狗验证
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (foDogLegal)
            {
                EngineeringNode source = tvwManage.SelectedNode as EngineeringNode;
                // The open document is saved before foManager.Copy when the source is the loaded
                // node or contains it.
                bool containLoading = //被粘贴的节点中包含当前工程节点
                    foLoadingNode == source || source.Nodes.Find(foLoadingNode.Name, true).Length > 0;
                if (containLoading)
                {
                    foBeDoc.Save();
                }

                // Copy writes into Global.PasteDirection, the same directory that
                // tsbManagePaste_Click later passes to foManager.Paste.
                foManager.Copy(source, Global.PasteDirection);
            }
            else
            {
                MessageBox.Show(@"      未发现好帮手软件加密狗，请正确插入！", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void tsbManageCut_Click(object sender, EventArgs e)
        {
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (foDogLegal)
            {
                EngineeringNode source = tvwManage.SelectedNode as EngineeringNode;
                bool containLoading = //被剪切的节点中包含当前工程节点
                    foLoadingNode == source || source.Nodes.Find(foLoadingNode.Name, true).Length > 0;
                bool loadingOwner = //当前工程节点是被剪切节点的父辈或自身
                    foLoadingNode == source || foLoadingNode.Nodes.Find(source.Name, true).Length > 0;
                if (containLoading)
                {
                    foBeDoc.Save();
                }

                // A cut is a Copy into the paste directory followed by a Remove into the recycle
                // directory. The reload logic after it matches tsbManageDelete_Click, with
                // loadingOwner here testing whether the source is the loaded node or lies below
                // it.
                foManager.Copy(source, Global.PasteDirection);
                foManager.Remove(source, Global.RecycleDirection);
                TreeNode[] nodes = tvwManage.Nodes.Find(foLoadingNode.Name, true);
                if (nodes.Length == 0)
                {
                    if (tvwManage.SelectedNode == null) tvwManage.SelectedNode = foEngineeringRoot;
                    if ((EngineeringNode)tvwManage.SelectedNode != null)
                    {
                        LoadEngineering((EngineeringNode)tvwManage.SelectedNode, false);
                        tsbManageLoad.Enabled = false;
                    }
                }
                else if (loadingOwner) //当前工程节点被剪切以后要重新加载
                {
                    foManager.GatherTree(foLoadingNode, ApplicationType.Be);
                    string filename = foManager.DeCompressDirection + "\\" + foLoadingNode.FileName;
                    foBeDoc.Load(filename, true); //加载单位工程BEC到窗体中
                }
            }
            else
            {
                MessageBox.Show(@"      未发现好帮手软件加密狗，请正确插入！", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void tsbManagePaste_Click(object sender, EventArgs e)
        {
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (foDogLegal)
            {
                EngineeringNode target = tvwManage.SelectedNode as EngineeringNode;
                // Pastes only into non-Dwgc targets. Image keys are reset over the whole target
                // subtree so pasted nodes get theirs, and foBeDoc is reloaded when the loaded node
                // is the root or the target.
                if (target.Type != EngineeringType.Dwgc)
                {
                    foManager.Paste(target, Global.PasteDirection);
                    SetEngineeringImag(target);
                    target.ExpandAll();
                    if (foLoadingNode == foEngineeringRoot || foLoadingNode == target)
                    {
                        foManager.GatherTree(foLoadingNode, ApplicationType.Be);
                        string filename = foManager.DeCompressDirection + "\\" + foLoadingNode.FileName;
                        foBeDoc.Load(filename, true);//加载单位工程BEC到窗
                                                     //因为粘贴时会修改定额库信息为当前计算机记录数最多的版本用于计算。
                                                     //故当前窗体加载应该是加载原始文件表。所以再加载一次当前编辑的文件。
                    }
                }
            }
            else
            {
                MessageBox.Show(@"      未发现好帮手软件加密狗，请正确插入！", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void tsbManageRecycle_Click(object sender, EventArgs e)
        {
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (foDogLegal)
            {
                EngineeringNode node = tvwManage.SelectedNode as EngineeringNode;
                if (node != null)
                {
                    // The dialog is built from foManager.RecyclingFileInfos and disposed by the
                    // using block. Each file chosen in it is recovered under the selected node,
                    // and nothing changes when the list is empty or the dialog is not confirmed.
                    using (RecycleDialog rfrm = new RecycleDialog(foManager.RecyclingFileInfos(Global.RecycleDirection)))
                    {
                        if (rfrm.ShowDialog() == DialogResult.OK)
                        {
                            List<string> recyclingFiles = rfrm.RecyclingFiles;
                            if (recyclingFiles.Count > 0)
                            {
                                foreach (string filename in recyclingFiles)
                                {
                                    foManager.Recovery(node, filename);
                                }

                                node.ExpandAll();
                                // Uses the same reload rule as paste: it applies only when the
                                // loaded node is the root or the node that received the files.
                                if (foLoadingNode == foEngineeringRoot || foLoadingNode == node) //被影响的是当前编辑工程
                                {
                                    foManager.GatherTree(foLoadingNode, ApplicationType.Be);
                                    string filename = foManager.DeCompressDirection + "\\" + foLoadingNode.FileName;
                                    foBeDoc.Load(filename, true);//加载单位工程BEC到窗
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(@"      未发现好帮手软件加密狗，请正确插入！", @"提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void tvwManage_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // In WinForms, Label is null when the edit is cancelled or unchanged. An empty label
            // is refused and editing restarts at once, keeping LabelEdit on. A non-empty label is
            // passed to txtGcmc, whose TextChanged handler takes it from there.
            if (e.Label != null)
            {
                if (e.Label.Length == 0)
                {
                    e.CancelEdit = true;
                    e.Node.BeginEdit();
                    return;
                }

                txtGcmc.Text = e.Label;
            }

            tvwManage.LabelEdit = false;
        }

        private void tvwManage_AfterSelect(object sender, TreeViewEventArgs e)
        {
            EngineeringNode node = e.Node as EngineeringNode;
            // dwgc holds Type != Dwgc, so adding a Dwgc, pasting and recycling are enabled only on
            // root and other container nodes, while adding a Dxgc is enabled only on the root.
            bool xmgc = node.Type == EngineeringType.Root;
            bool dwgc = node.Type != EngineeringType.Dwgc;
            tsbManageLoad.Enabled = node != foLoadingNode;
            tsbManageDxgc.Enabled = xmgc;
            tsbManageDwgc.Enabled = dwgc;
            tsbManagePaste.Enabled = dwgc;
            tsbManageRecycle.Enabled = dwgc;
            if (dwgc)
            {
                if (xmgc)
                {
                    tsbManageCopy.ToolTipText = "复制项目包含的所有单项工程及单位工程";
                    tsbManageCut.ToolTipText = "剪切项目包含的所有单项工程及单位工程";
                }
                else
                {
                    tsbManageCopy.ToolTipText = "复制此单项工程及其包含的全部单位工程";
                    tsbManageCut.ToolTipText = "剪切此单项工程及其包含的全部单位工程";
                }
            }
            else
            {
                tsbManageCopy.ToolTipText = "复制此单位工程";
                tsbManageCut.ToolTipText = "剪切此单位工程";
            }
        }

        private void tvwManage_Enter(object sender, EventArgs e)
        {
            // The form is registered as a message filter only while tvwManage has focus, and it is
            // removed again on Leave.
            Application.AddMessageFilter(this);
        }

        private void tvwManage_Leave(object sender, EventArgs e)
        {
            Application.RemoveMessageFilter(this);
        }

        private void tvwManage_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click first selects the node, so tvwManage_AfterSelect refreshes the
                // toolbar states that the menu items copy below. Up and Down depend on siblings
                // existing, and WholeCalc is enabled only on the loaded node when it is a Dwgc.
                tvwManage.SelectedNode = e.Node;
                EngineeringType et = (e.Node as EngineeringNode).Type;
                cmiManageLoad.Enabled = tsbManageLoad.Enabled;
                cmiManageDxgc.Enabled = tsbManageDxgc.Enabled;
                cmiManageDwgc.Enabled = tsbManageDwgc.Enabled;
                cmiManageDelete.Enabled = tsbManageDelete.Enabled;
                cmiManagerUp.Enabled = et != EngineeringType.Root && e.Node.PrevNode != null;
                cmiManagerDn.Enabled = et != EngineeringType.Root && e.Node.NextNode != null;
                cmiManageCopy.Enabled = tsbManageCopy.Enabled;
                cmiManagePaste.Enabled = tsbManagePaste.Enabled;
                cmiWholeCalc.Enabled = et == EngineeringType.Dwgc && e.Node == foLoadingNode;
                cmiManageRecycle.Enabled = tsbManageRecycle.Enabled;
                cmsManage.Show(MousePosition.X, MousePosition.Y);
            }
        }

        private void cmsManage_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The menu closes before the action runs. Most items forward to a toolbar button's
            // PerformClick, which raises Click only while that button is enabled, so the menu
            // follows the same state and handlers.
            cmsManage.Close();
            switch (e.ClickedItem.Name)
            {
                case "cmiManageLoad":
                    tsbManageLoad.PerformClick();
                    break;
                case "cmiManageDxgc":
                    tsbManageDxgc.PerformClick();
                    break;
                case "cmiManageDwgc":
                    tsbManageDwgc.PerformClick();
                    break;
                case "cmiManageDelete":
                    tsbManageDelete.PerformClick();
                    break;
                case "cmiManageExpand":
                    // Expands or collapses only the root's direct children, one level deep.
                    foreach (EngineeringNode node in foEngineeringRoot.Nodes)
                    {
                        node.Expand();
                    }

                    break;
                case "cmiManageCollapse":
                    foreach (EngineeringNode node in foEngineeringRoot.Nodes)
                    {
                        node.Collapse();
                    }

                    break;
                case "cmiManagerUp":
                    Manager_NodeUp();
                    break;
                case "cmiManagerDn":
                    Manager_NodeDn();
                    break;
                case "cmiManageCopy":
                    tsbManageCopy.PerformClick();
                    break;
                case "cmiManageCut":
                    tsbManageCut.PerformClick();
                    break;
                case "cmiManagePaste":
                    tsbManagePaste.PerformClick();
                    break;
                case "cmiWholeCalc":
                    // WholeCalc runs directly on the open document; the menu item is enabled only
                    // when the clicked node is the loaded Dwgc.
                    foBeDoc.WholeCalc();
                    break;
                case "cmiManageRecycle":
                    tsbManageRecycle.PerformClick();
                    break;
            }
        }
    }
}
