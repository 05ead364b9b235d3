/*
 * Event handlers for the project-management tree, the project-info fields and the list/quota
 * browsing panes of the document form. Tree actions (recover from recycle bin, rename, move
 * up/down, context menu) go through foManager and may reload foLeDoc when they touch
 * foLoadingNode, the node whose file is currently loaded. Field editors write each value straight
 * into foLeDoc. Choosing a list spec in cmbQdgf cascades into cmbZydh, cmbZybh, cmbDedh, cmbList
 * and cmbQuota, so these handlers detach and reattach each other around repopulation to stop
 * intermediate states from firing the chain. Catalogue trees are filled lazily on expand.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using TelneLix;
using System.Collections.Generic;

namespace BelteVia
{
    partial class LeDocForm : IMessageFilter
    {
        /// <summary>
        /// 回收箱重现选中的文件
        /// </summary>
        private void tsbManageRecycle_Click(object sender, EventArgs e)
        {
            // The result of MainForm.DogLegal() is kept in the foDogLegal field and gates this
            // action, so recovery stops with a warning before any dialog is shown.
            foDogLegal = (MdiParent as MainForm).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("     未发现示例软件加密狗，请正确插入！  ", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Recovered files are attached under the selected node, so without a selection there
            // is nothing to recover into.
            EngineeringNode node = tvwManage.SelectedNode as EngineeringNode;
            if (node == null)
                return;
            // The dialog lists what foManager reports for Global.RecycleDirection, and the using
            // block disposes the dialog whatever the result.
            using (RecycleDialog recycleDialog = new RecycleDialog(foManager.RecyclingFileInfos(Global.RecycleDirection)))
            {
                if (recycleDialog.ShowDialog() == DialogResult.OK)
                {
                    List<string> recyclingFiles = recycleDialog.RecyclingFiles;
                    if (recyclingFiles.Count > 0)
                    {
                        // Each chosen file is recovered under the same node, in the order the
                        // dialog returns them.
                        foreach (string recyclingFile in recyclingFiles)
                        {
                            foManager.Recovery(node, recyclingFile);
                        }
                        node.ExpandAll();
                        // Reload only if the loaded node is the root or the node that just
                        // received files, because only then has the loaded content changed; a
                        // loaded unit under some other branch is left as it is.
                        if (foLoadingNode == foEngineeringRoot || foLoadingNode == node)
                        {
                            // GatherTree has to run before Load so that the file read on the next
                            // lines already contains the recovered entries.
                            foManager.GatherTree(foLoadingNode, ApplicationType.Le);  // 更新工程文件
                            // With DeCompressDirection D and FileName F this gives "D\F".
                            string path = string.Format(@"{0}\{1}", foManager.DeCompressDirection, foLoadingNode.FileName);
                            foLeDoc.Load(path, true);                     // 加载工程文件
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理项目结点标签编辑结束前的事件
        /// </summary>
        private void tvwManage_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Label is null when the user cancels the edit or leaves the text unchanged; that case
            // skips the update and just turns editing off.
            if (e.Label != null)
            {   // 标题不能为空
                if (e.Label.Length == 0)
                {
                    // An empty title is rejected by cancelling and reopening the editor, and the
                    // return keeps LabelEdit on until a non-empty name is entered.
                    e.CancelEdit = true;
                    e.Node.BeginEdit();
                    return;
                }
                // Setting this text fires txtGcmc_TextChanged, which writes the name into foLeDoc
                // and renames foLoadingNode through foManager.
                txtGcmc.Text = e.Label;
            }
            // Label editing is switched off after every finished edit, so it must be enabled again
            // before the next rename.
            tvwManage.LabelEdit = false;
        }

        /// <summary>
        /// 处理项目选中后的事件
        /// </summary>
        private void tvwManage_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Every node in tvwManage must be an EngineeringNode; any other node makes this null
            // and the next line throws.
            EngineeringNode node = e.Node as EngineeringNode;
            bool isRoot = node.Type == EngineeringType.Root;                // 是项目（根结点）
            // True for the root and for Dxgc nodes, false only for Dwgc.
            bool canSeparate = node.Type != EngineeringType.Dwgc;      // 非单位工程（项目或单项工程）
            // Load is disabled on the node that is already loaded, since loading it again would
            // change nothing.
            tsbManageLoad.Enabled = node != foLoadingNode;                  // 不是当前加载结点（加载）
            tsbManageDxgc.Enabled = isRoot;                                 // 是项目（单项工程）
            tsbManageDwgc.Enabled = canSeparate;                            // 单位工程
            tsbManagePaste.Enabled = canSeparate;                           // 单位工程
            tsbManageRecycle.Enabled = canSeparate;                         // 单位工程

            // Tooltips follow the three node kinds: the root copies or cuts everything, a Dxgc
            // node copies or cuts itself with its units, and a Dwgc node copies or cuts only
            // itself.
            if (canSeparate)
            {
                if (isRoot)
                {   // 是项目
                    tsbManageCopy.ToolTipText = "复制项目包含的所有单项工程及单位工程";
                    tsbManageCut.ToolTipText = "剪切项目包含的所有单项工程及单位工程";
                }
                else
                {   // 是单项工程
                    tsbManageCopy.ToolTipText = "复制此单项工程及其包含的全部单位工程";
                    tsbManageCut.ToolTipText = "剪切此单项工程及其包含的全部单位工程";
                }
            }
            else
            {   // 单位工程
                tsbManageCopy.ToolTipText = "复制此单位工程";
                tsbManageCut.ToolTipText = "剪切此单位工程";
            }
        }

        /// <summary>
        /// 处理项目进入状态事件
        /// </summary>
        private void tvwManage_Enter(object sender, EventArgs e)
        {
            // The form filters application messages only while the tree has focus; Enter and Leave
            // must stay paired or the filter stays registered.
            Application.AddMessageFilter(this);
        }

        /// <summary>
        /// 处理项目离开状态事件
        /// </summary>
        private void tvwManage_Leave(object sender, EventArgs e)
        {
            Application.RemoveMessageFilter(this);
        }

        /// <summary>
        /// 处理项目结点鼠标单击事件
        /// </summary>
        private void tvwManage_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Selecting first fires AfterSelect, which refreshes the toolbar Enabled states that
            // the menu items copy just below, so this order matters.
            if (e.Button == MouseButtons.Right)
            {   // 鼠标右键
                tvwManage.SelectedNode = e.Node;    // 选择当前所点结点
                EngineeringType nodeType = (e.Node as EngineeringNode).Type;
                cmiManageLoad.Enabled = tsbManageLoad.Enabled;
                cmiManageDxgc.Enabled = tsbManageDxgc.Enabled;
                cmiManageDwgc.Enabled = tsbManageDwgc.Enabled;
                cmiManageDelete.Enabled = tsbManageDelete.Enabled;
                cmiManageCopy.Enabled = tsbManageCopy.Enabled;
                cmiManagePaste.Enabled = tsbManagePaste.Enabled;
                cmiManageRecycle.Enabled = tsbManageRecycle.Enabled;
                // Whole calculation is offered only on the node whose file is loaded.
                cmiWholeCalc.Enabled = e.Node == foLoadingNode;
                // Up and down apply only to non-root nodes that have a sibling in that direction,
                // e.g. the first child cannot move up.
                cmiManagerUp.Enabled = nodeType != EngineeringType.Root && e.Node.PrevNode != null;
                cmiManagerDn.Enabled = nodeType != EngineeringType.Root && e.Node.NextNode != null;
                cmsManage.Show(Control.MousePosition.X, Control.MousePosition.Y);
            }
        }

        /// <summary>
        /// 项目管理右键菜单事件
        /// </summary>
        private void cmsManage_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The menu is closed before dispatching, so it is gone before any dialog or reload the
            // action starts.
            cmsManage.Close();
            // Items are matched by Name and forwarded to the toolbar button's PerformClick, so
            // menu and toolbar share one handler; the up/down items are not listed because they
            // have their own Click handlers.
            switch (e.ClickedItem.Name)
            {
                case "cmiManageLoad":                              // 加载
                    tsbManageLoad.PerformClick();
                    break;
                case "cmiManageDxgc":                              // 单项工程
                    tsbManageDxgc.PerformClick();
                    break;
                case "cmiManageDwgc":                              // 单位工程
                    tsbManageDwgc.PerformClick();
                    break;
                case "cmiManageDelete":                            // 删除
                    tsbManageDelete.PerformClick();
                    break;
                case "cmiManageCopy":                              // 复制
                    tsbManageCopy.PerformClick();
                    break;
                case "cmiManageCut":                              // 剪切
                    tsbManageCut.PerformClick();
                    break;
                case "cmiManagePaste":                            // 粘贴
                    tsbManagePaste.PerformClick();
                    break;
                case "cmiManageRecycle":                               // 回收
                    tsbManageRecycle.PerformClick();
                    break;
                case "cmiWholeCalc":                               // 全项计算
                    // Whole calculation has no toolbar button and calls foLeDoc directly.
                    foLeDoc.WholeCalc();
                    break;
            }
        }

        /// <summary>
        /// 处理项目菜单上移
        /// </summary>
        private void cmiManagerUp_Click(object sender, EventArgs e)
        {
            // EngineeringUp returns null when nothing moved; otherwise it returns the node to
            // select.
            EngineeringNode srcNode = (EngineeringNode)tvwManage.SelectedNode;
            EngineeringNode wNode = foManager.EngineeringUp(srcNode);
            if (wNode != null)
            {   // 改变了上下级工程 ，需要重新加载
                // After a move the tree nodes can be new objects, so foLoadingNode is found again
                // by Gcid among the root's children and the children of Dxgc nodes, two levels
                // deep. For example, a loaded unit with Gcid 7 under a Dxgc node is re-pointed to
                // the Gcid 7 node in the rebuilt branch. The inner break leaves only the inner
                // loop.
                foreach (EngineeringNode pNode in foEngineeringRoot.Nodes)
                {
                    if (pNode.Gcid == foLoadingNode.Gcid)
                    {
                        foLoadingNode = pNode;
                        break;
                    }
                    if (pNode.Type == EngineeringType.Dxgc)
                    {
                        foreach (EngineeringNode cNode in pNode.Nodes)
                        {
                            if (cNode.Gcid == foLoadingNode.Gcid)
                            {
                                foLoadingNode = cNode;
                                break;
                            }
                        }
                    }
                }

                // Selecting wNode fires AfterSelect, which refreshes the toolbar state for its new
                // position before its image is set.
                tvwManage.SelectedNode = wNode;
                SetEngineeringImag(wNode);
            }
        }

        /// <summary>
        /// 处理项目菜单下移
        /// </summary>
        private void cmiManagerDn_Click(object sender, EventArgs e)
        {
            EngineeringNode srcNode = (EngineeringNode)tvwManage.SelectedNode;
            // This mirrors the up move with EngineeringDn, including finding the loaded node again
            // by Gcid.
            EngineeringNode wNode = foManager.EngineeringDn(srcNode);
            if (wNode != null)
            {   // 改变了上下级工程 ，需要重新加载
                foreach (EngineeringNode pNode in foEngineeringRoot.Nodes)
                {
                    if (pNode.Gcid == foLoadingNode.Gcid)
                    {
                        foLoadingNode = pNode;
                        break;
                    }
                    if (pNode.Type == EngineeringType.Dxgc)
                    {
                        foreach (EngineeringNode cNode in pNode.Nodes)
                        {
                            if (cNode.Gcid == foLoadingNode.Gcid)
                            {
                                foLoadingNode = cNode;
                                break;
                            }
                        }
                    }
                }

                tvwManage.SelectedNode = wNode;
                SetEngineeringImag(wNode);
            }
        }

        /// <summary>
        /// Clears Tag on the node and on every descendant, depth first, with one recursion level
        /// per tree level.
        /// </summary>
        private void ClearTreeNodeTag(TreeNode node)
        {
            node.Tag = null;
            foreach (TreeNode cNode in node.Nodes)
            {
                ClearTreeNodeTag(cNode);
            }
        }
        #region 回调函数

        /// <summary>
        /// Called with the name of the changed project column; only "qfid" needs work, and it
        /// rebuilds the measure-rate list for the new Qfid and current Zybh.
        /// </summary>
        private void foLeDoc_EnginneringInfoChanged(string columnName)
        {
            switch (columnName)
            {
                case "qfid":
                    ListBase listBase = Global.CreateListBase(foLeDoc.Qdk);
                    List<FormulaRate> formulaRateList = listBase.MeasureFormulaRateList(foLeDoc.Qfid, foLeDoc.Zybh);
                    lvwMeasureRate.Items.Clear();
                    foreach (FormulaRate formulaRate in formulaRateList)
                    {
                        ListViewItem item = lvwMeasureRate.Items.Add(formulaRate.Name);
                        item.SubItems.Add(formulaRate.Formula);
                        // Rates show three decimals, e.g. 1.05 becomes "1.050"; the FormulaRate
                        // object is kept in Tag.
                        item.SubItems.Add(string.Format("{0:F3}", formulaRate.Rate));
                        item.Tag = formulaRate;
                    }
                    if (lvwMeasureRate.Items.Count > 0)
                    {
                        lvwMeasureRate.Items[0].Selected = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This runs on every keystroke, so each typed character renames the loaded node through
        /// foManager; with no loaded node only foLeDoc is updated.
        /// </summary>
        private void txtGcmc_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Gcmc = txtGcmc.Text;
            if (foLoadingNode != null)
            {
                foManager.RenameGcmc(foLoadingNode, txtGcmc.Text);
                foLoadingNode.Text = txtGcmc.Text;
                SetThisFormText();
            }
        }

        private void txtGcbh_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Bdbh = txtGcbh.Text;
        }

        private void cmbQdgf_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection occurs when the combo is cleared, and it is ignored.
            if (cmbQdgf.SelectedItem == null)
                return;     // 尚未选定规范的工程退回到空选时
            if (foLeDoc.Dwgc && foLeDoc.IsExistList())
            {   // 改变规范前要进行确认（只针对单位工程）
                const string warnInfo = "工程中已输入了清单项目，改变清单规范可能造成清单编码混乱，确定改变吗？";
                DialogResult result = MessageBox.Show(warnInfo, "确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Cancel)
                {
                    // The handler is detached while the old spec is restored, so the restore does
                    // not re-enter this method and ask again.
                    cmbQdgf.SelectedIndexChanged -= cmbQdgf_SelectedIndexChanged;
                    cmbQdgf.SelectedItem = foLeDoc.Qdk;
                    cmbQdgf.SelectedIndexChanged += cmbQdgf_SelectedIndexChanged;
                    return;
                }
            }
            using (ListBase listBase = Global.CreateListBase(cmbQdgf.SelectedItem as string))
            {
                // The search starts at the last guide chapter. An empty GuideArray makes Length -
                // 1 equal -1, which Convert.ToByte rejects with an OverflowException.
                string[] zylbArray = listBase.GuideArray();
                byte zydh = Convert.ToByte(zylbArray.Length - 1);

                // 查找属于指引章的指引作为指引定额
                DataTable dtbDedh = new DataTable();
                // The loop walks chapters downward and stops at the highest one that has default
                // quotas. For example, with 5 chapters where 4 and 3 are empty and 2 has rows,
                // zydh becomes 2.
                for (int zy = zydh; zy > -1; zy--)
                {
                    dtbDedh = listBase.DefaultQuotaTable((byte)zy);
                    if (dtbDedh.Rows.Count > 0)
                    {    // 找到了适当的指引定额
                        zydh = Convert.ToByte(zy);
                        break;
                    }
                }
                // No chapter with default quotas means the spec is unusable; in the else branch
                // the selection is set back to foLeDoc.Qdk, which re-enters this handler with the
                // old spec.
                if (dtbDedh.Rows.Count > 0)
                {
                    // Qdk is committed only after a usable chapter is found.
                    foLeDoc.Qdk = cmbQdgf.SelectedItem as string;

                    // These three handlers feed each other (Zybh and Zydh set Dedh, Dedh sets
                    // cmbQuota), so they are detached while all three combos are rebuilt and
                    // reattached afterwards.
                    cmbZybh.SelectedIndexChanged -= cmbZybh_SelectedIndexChanged;
                    cmbZydh.SelectedIndexChanged -= cmbZydh_SelectedIndexChanged;
                    cmbDedh.SelectedIndexChanged -= cmbDedh_SelectedIndexChanged;

                    //显示指引章节
                    cmbZydh.Items.Clear();
                    cmbZydh.Items.AddRange(zylbArray);
                    cmbZydh.SelectedIndex = zydh;           // 默认的指引章号

                    foLeDoc.Zydh = zydh;                    // 默认的指引通用节号
                    cmbZybh.ValueMember = "zybh";
                    cmbZybh.DisplayMember = "zylb";
                    cmbZybh.DataSource = listBase.ZybhZylbTable();
                    // The previous Zybh is kept if the new spec has it; otherwise the first row is
                    // taken and written back as a byte.
                    cmbZybh.SelectedValue = foLeDoc.Zybh;
                    if (cmbZybh.SelectedValue == null)
                    {  // 未找到对应指引工程专业
                        cmbZybh.SelectedIndex = 0;
                        foLeDoc.Zybh = Convert.ToByte(cmbZybh.SelectedValue);
                    }

                    //通用节
                    cmbDedh.DataSource = listBase.DefaultQuotaTable(foLeDoc.Zydh);
                    cmbDedh.ValueMember = "dedh";
                    cmbDedh.DisplayMember = "demc";
                    // The default Dedh for the current Zybh and Zydh is chosen; if the combo does
                    // not contain it, the first row is used instead.
                    foLeDoc.Dedh = listBase.DefaultQuota(foLeDoc.Zybh, foLeDoc.Zydh);
                    cmbDedh.SelectedValue = foLeDoc.Dedh;
                    if (cmbDedh.SelectedValue == null)
                    {   // 未找到对应指引通用节
                        cmbDedh.SelectedIndex = 0;
                        foLeDoc.Dedh = cmbDedh.SelectedValue as string;
                    }

                    cmbZybh.SelectedIndexChanged += cmbZybh_SelectedIndexChanged;
                    cmbZydh.SelectedIndexChanged += cmbZydh_SelectedIndexChanged;
                    cmbDedh.SelectedIndexChanged += cmbDedh_SelectedIndexChanged;

                    // The list, quota, measure and cost panes are filled only for a Dwgc document.
                    if (foLeDoc.Dwgc)
                    {   // 只在进行单位工程处理
                        cmbList.SelectedIndexChanged -= cmbList_SelectedIndexChanged;

                        // 清单指引章
                        cmbList.ValueMember = "zybh";
                        cmbList.DisplayMember = "zylb";
                        cmbList.DataSource = listBase.ZybhZylbTable();
                        // Resetting to -1 with the handler detached guarantees that the following
                        // assignment changes the index and fires cmbList_SelectedIndexChanged
                        // once. Both combos are bound to ZybhZylbTable, so the indices match; e.g.
                        // cmbZybh at 2 moves cmbList from -1 to 2 and loads that list catalogue.
                        cmbList.SelectedIndex = -1;                                     // 重置选定项为空
                        cmbList.SelectedIndexChanged += cmbList_SelectedIndexChanged;   // 发生事件
                        cmbList.SelectedIndex = cmbZybh.SelectedIndex;

                        cmbQuota.SelectedIndexChanged -= cmbQuota_SelectedIndexChanged;
                        // With chkAllQuota checked the whole QuotaTable is offered; otherwise only
                        // the optional quotas of chapter Zydh.
                        if (chkAllQuota.Checked)
                        {
                            cmbQuota.DataSource = QuotaLib.QuotaTable();          // 定额子目
                        }
                        else
                        {
                            cmbQuota.DataSource = listBase.OptionalQuotaTable(foLeDoc.Zydh);
                        }
                        cmbQuota.DisplayMember = "demc";
                        cmbQuota.ValueMember = "dedh";
                        cmbQuota.SelectedValue = foLeDoc.Dedh;
                        cmbQuota.SelectedIndexChanged += cmbQuota_SelectedIndexChanged;
                        // The cmbQuota handler is detached while binding, so the quota catalogue
                        // is shown explicitly once here for Dedh.
                        ShowQuotaCatalogue(foLeDoc.Dedh);

                        // 工程量计算式
                        tvwMeasure.Nodes.Clear();
                        // The children of the returned root become the top-level nodes of
                        // tvwMeasure.
                        TreeNode node = listBase.MeasureTree(-1);
                        foreach (TreeNode measureNode in node.Nodes)
                        {
                            tvwMeasure.Nodes.Add(measureNode);
                        }

                        // 工程量系数
                        lvwMeasureRate.Items.Clear();
                        // This is the same measure-rate fill as in the "qfid" callback, using the
                        // new spec.
                        List<FormulaRate> formulaRateList = listBase.MeasureFormulaRateList(foLeDoc.Qfid, foLeDoc.Zybh);
                        foreach (FormulaRate formulaRate in formulaRateList)
                        {
                            ListViewItem item = lvwMeasureRate.Items.Add(formulaRate.Name);
                            item.SubItems.Add(formulaRate.Formula);
                            item.SubItems.Add(string.Format("{0:F3}", formulaRate.Rate));
                            item.Tag = formulaRate;
                        }
                        if (lvwMeasureRate.Items.Count > 0)
                        {
                            lvwMeasureRate.Items[0].Selected = true;
                        }

                        // 取费专业树
                        tvwCollectModule.Nodes.Clear();
                        tvwCollectModule.Nodes.Add(listBase.CollectCatalogue());
                        tvwCollectModule.ExpandAll();
                        lblSelectCostRule.Enabled = false;
                    }
                }
                else
                {
                    MessageBox.Show("    未安装此清单规范对应的定额，此规范不可用！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    cmbQdgf.SelectedItem = foLeDoc.Qdk;
                }
            }
        }

        /// <summary>
        /// SelectedValue is unboxed to byte, so the zybh column must hold byte values.
        /// </summary>
        private void cmbZybh_SelectedIndexChanged(object sender, EventArgs e)
        {
            foLeDoc.Zybh = (byte)cmbZybh.SelectedValue;

            // 通用指引节号集合
            ListBase listBase = Global.CreateListBase(foLeDoc.Qdk);
            // When this changes the index, cmbDedh_SelectedIndexChanged writes foLeDoc.Dedh; Dedh
            // is set here directly only in the fallback to row 0.
            cmbDedh.SelectedValue = listBase.DefaultQuota(foLeDoc.Zybh, foLeDoc.Zydh);
            if (cmbDedh.SelectedValue == null)
            {
                cmbDedh.SelectedIndex = 0;
                foLeDoc.Dedh = cmbDedh.SelectedValue as string;
            }

            if (foLeDoc.Dwgc)
            {
                // Keeping cmbList on the same row fires its handler and reloads the list catalogue
                // for the new Zybh.
                cmbList.SelectedIndex = cmbZybh.SelectedIndex;
            }
        }

        private void cmbZydh_SelectedIndexChanged(object sender, EventArgs e)  // 指引章节
        {
            using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
            {
                // The combo index is used as the chapter number, and a chapter is accepted only if
                // it has default quotas.
                DataTable dtbDedh = listBase.DefaultQuotaTable((byte)cmbZydh.SelectedIndex);
                if (dtbDedh.Rows.Count > 0)
                {   // 找到对应指引节的指引定额
                    foLeDoc.Zydh = (byte)cmbZydh.SelectedIndex;
                    cmbDedh.DataSource = dtbDedh;
                    cmbDedh.ValueMember = "dedh";
                    cmbDedh.DisplayMember = "demc";
                    foLeDoc.Dedh = listBase.DefaultQuota(foLeDoc.Zybh, foLeDoc.Zydh);
                    cmbDedh.SelectedValue = foLeDoc.Dedh;
                    if (cmbDedh.SelectedValue == null)
                    {   // 未找到适当指引定额
                        cmbDedh.SelectedIndex = 0;
                        foLeDoc.Dedh = cmbDedh.SelectedValue as string;
                    }

                    // With all quotas shown the quota source does not depend on the chapter, so
                    // cmbQuota is rebuilt only for a Dwgc document with chkAllQuota cleared.
                    if (foLeDoc.Dwgc && !chkAllQuota.Checked)
                    {
                        cmbQuota.DataSource = listBase.OptionalQuotaTable(foLeDoc.Zydh);   // 可选的子目定额
                        cmbQuota.ValueMember = "dedh";
                        cmbQuota.DisplayMember = "demc";
                        cmbQuota.SelectedValue = foLeDoc.Dedh;
                        if (cmbQuota.SelectedValue == null)
                        {   // 未找到适当子目定额
                            cmbQuota.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    // The rejected chapter is undone by restoring foLeDoc.Zydh, which re-enters
                    // this handler with the previous chapter.
                    MessageBox.Show("    未安装此指引对应的定额，此指引不可用！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    cmbZydh.SelectedIndex = foLeDoc.Zydh;
                }
            }
        }

        private void cmbDedh_SelectedIndexChanged(object sender, EventArgs e)
        {
            foLeDoc.Dedh = cmbDedh.SelectedValue as string;
            // If cmbQuota contains this Dedh, its own handler then refreshes the quota catalogue.
            cmbQuota.SelectedValue = foLeDoc.Dedh;
        }

        private void rdbIsss_CheckedChanged(object sender, EventArgs e)
        {
            foLeDoc.Isss = rdbIsss.Checked;
        }

        private void rdbIstd_CheckedChanged(object sender, EventArgs e)
        {
            foLeDoc.Istd = rdbIstd.Checked;
        }

        private void nudHlws_ValueChanged(object sender, EventArgs e)
        {
            foLeDoc.Hlws = (byte)nudHlws.Value;
            // The format has positive and negative sections with Hlws zeros after the point, plus
            // a section for zero, e.g. Hlws 3 gives "0.000;-0.000;" followed by a backslash.
            dgvSepLstQut.Columns["slq_gcyl"].DefaultCellStyle.Format = string.Format("0.{0};-0.{0};\\", new string('0', foLeDoc.Hlws));
        }

        private void chkZrdw_CheckedChanged(object sender, EventArgs e)
        {
            foLeDoc.Zrdw = chkZrdw.Checked;
        }

        private void cmbZbmc_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zbmc = cmbZbmc.Text;
        }

        private void txtJzmj_TextChanged(object sender, EventArgs e)
        {
            // Text that does not parse as a decimal under the current culture, including empty
            // text, is replaced with the last accepted Jzmj in F2; e.g. typing "12a" after 12.5
            // restores "12.50", which fires this handler again with a valid value.
            try
            {
                foLeDoc.Jzmj = Convert.ToDecimal(txtJzmj.Text);
            }
            catch
            {
                txtJzmj.Text = string.Format("{0:F2}", foLeDoc.Jzmj);
            }
        }

        private void cmbZbdw_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zbdw = cmbZbdw.Text;
        }

        private void txtJsdw_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Jsdw = txtJsdw.Text;
        }

        private void txtJsfr_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Jsfr = txtJsfr.Text;
        }

        private void txtSgqy_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Sgqy = txtSgqy.Text;
        }

        private void txtSgfr_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Sgfr = txtSgfr.Text;
        }

        private void txtZjzx_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zjzx = txtZjzx.Text;
        }

        private void txtZxfr_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zxfr = txtZxfr.Text;
        }

        private void txtZjs_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zjs = txtZjs.Text;
        }

        private void txtZgzh_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zgzh = txtZgzh.Text;
        }

        private void txtZjy_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zjy = txtZjy.Text;
        }

        private void dtpBzrq_ValueChanged(object sender, EventArgs e)
        {
            foLeDoc.Bzrq = dtpBzrq.Value;
        }

        private void txtFhr_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Fhr = txtFhr.Text;
        }

        private void dtpFhrq_ValueChanged(object sender, EventArgs e)
        {
            foLeDoc.Fhrq = dtpFhrq.Value;
        }

        private void nudSggq_ValueChanged(object sender, EventArgs e)
        {
            foLeDoc.Sggq = Convert.ToInt32(nudSggq.Value);
        }

        private void cmbDblx_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The stored value is the item index; with no selection the index is -1, which
            // Convert.ToByte rejects with an OverflowException.
            foLeDoc.Dblx = Convert.ToByte(cmbDblx.SelectedIndex);
        }

        private void nudBzje_ValueChanged(object sender, EventArgs e)
        {
            foLeDoc.Bzje = Convert.ToDecimal(nudBzje.Value);
        }

        private void txtZlcn_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Zlcn = txtZlcn.Text;
        }

        private void txtXmjl_TextChanged(object sender, EventArgs e)
        {
            foLeDoc.Xmjl = txtXmjl.Text;
        }

        // 回车发送Tab键
        private void EnterSendTab(object sender, KeyPressEventArgs e)
        {
            // Enter moves focus to the next control as Tab would, and marking it handled keeps the
            // Return character from reaching the control.
            if (e.KeyChar == (char)Keys.Return)
            {
                SendKeys.Send("{Tab}");
                e.Handled = true;
            }
        }

        // 招标人信息展开
        private void lblBiddingExFd_Click(object sender, EventArgs e)
        {
            // The label text always describes the next click: hide when the panel is shown, expand
            // when it is hidden.
            tlpBiddingInfo.Visible = !tlpBiddingInfo.Visible;
            if (tlpBiddingInfo.Visible)
            {
                lblBiddingExFd.Text = "点击隐藏";
            }
            else
            {
                lblBiddingExFd.Text = "点击展开";
            }
        }
        #endregion

        private void rdbList_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the radio being unchecked, so only the newly checked
            // one acts. It brings the list combo and trees in front of the quota controls that
            // share the same area, and allows chkAllQuota only in quota mode.
            if (rdbList.Checked)
            {
                cmbList.BringToFront();
                tvwListCatalogue.BringToFront();
                tvwGuide.BringToFront();
                rdbList.ForeColor = SystemColors.ControlText;
                rdbQuota.ForeColor = SystemColors.ControlDark;
                chkAllQuota.Enabled = false;
            }
        }

        private void rdbQuota_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbQuota.Checked)
            {
                cmbQuota.BringToFront();
                tvwQuotaCatalogue.BringToFront();
                lvwQuotaItem.BringToFront();
                rdbList.ForeColor = SystemColors.ControlDark;
                rdbQuota.ForeColor = SystemColors.ControlText;
                chkAllQuota.Enabled = true;
            }
        }

        private void chkAllQuota_CheckedChanged(object sender, EventArgs e)
        {
            // The shown quota is remembered before the source is swapped, so the same quota stays
            // selected if the new table has it; otherwise foLeDoc.Dedh is used.
            string tempDedh = cmbQuota.SelectedValue as string;         // 之前显示的定额
            if (chkAllQuota.Checked)
            {
                cmbQuota.DataSource = QuotaLib.QuotaTable();          // 定额子目
            }
            else
            {   // 显示可选定额
                ListBase listBase = Global.CreateListBase(foLeDoc.Qdk);
                cmbQuota.DataSource = listBase.OptionalQuotaTable(foLeDoc.Zydh);          // 可选定额子目
            }
            cmbQuota.SelectedValue = tempDedh;       // 尽量显示之前的定额
            if (cmbQuota.SelectedValue == null) 
            {   // 之前定额不存在
                cmbQuota.SelectedValue = foLeDoc.Dedh;
            }
        }

        private void cmbList_SelectedIndexChanged(object sender, EventArgs e)   // 清单目录则切换
        {
            // Index -1 comes from the reset in cmbQdgf_SelectedIndexChanged and is ignored.
            if (cmbList.SelectedIndex > -1)
            {
                using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
                {
                    byte zybh = (byte)cmbList.SelectedValue;                    // 价格指引栏内的定额中的章号
                    ListCatalogueNode node = listBase.ListCatalogue(zybh);    // 清单树

                    // If no catalogue is returned the old list tree stays, but the guide list is
                    // cleared in either case.
                    if (node != null)
                    {
                        tvwListCatalogue.Nodes.Clear();
                        foreach (TreeNode subNode in node.Nodes)
                        {
                            tvwListCatalogue.Nodes.Add(subNode);
                        }
                    }
                }
                tvwGuide.Nodes.Clear();
            }
        }

        private void cmbQuota_SelectedIndexChanged(object sender, EventArgs e)
        {
            string dedh = cmbQuota.SelectedValue as string;
            // Only a non-null value causes the catalogue to be refreshed.
            if (dedh != null)
            {
                ShowQuotaCatalogue(dedh);
            }
        }

        private void ShowQuotaCatalogue(string dedh)
        {
            // CreateQuota can return null here, and then both panes are left as they are.
            using (Quota quota = QuotaLib.CreateQuota(dedh))
            {
                if (quota != null)
                {
                    QuotaCatalogueNode node = quota.QuotaCatalogue(false);
                    tvwQuotaCatalogue.Nodes.Clear();
                    foreach (TreeNode subNode in node.Nodes)
                    {
                        tvwQuotaCatalogue.Nodes.Add(subNode);
                    }
                    // Items from the previous catalogue no longer apply, so the item list is
                    // emptied until a catalogue node is selected.
                    lvwQuotaItem.Groups.Clear();
                    lvwQuotaItem.Items.Clear();
                }
            }
        }

        private void tvwListCatalogue_AfterExpand(object sender, TreeViewEventArgs e)
        {
            using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
            {
                ListCatalogueNode node = (ListCatalogueNode)e.Node;
                // Lazy loading: on expand, each child without nodes gets its next level, so the
                // expanded level always has one level loaded ahead and shows expand marks where
                // children exist.
                foreach (ListCatalogueNode subNode in node.Nodes)
                {
                    if (subNode.Nodes.Count == 0)
                    {   // 添加下一级节点
                        listBase.AddCatalogueNode(subNode);
                    }
                }
            }
        }

        private void tvwQuotaCatalogue_AfterExpand(object sender, TreeViewEventArgs e)
        {
            QuotaCatalogueNode node = (QuotaCatalogueNode)e.Node;
            using (Quota quota = QuotaLib.CreateQuota(node.Dedh))
            {
                foreach (QuotaCatalogueNode subNode in node.Nodes)
                {
                    // Children whose Have flag is set are skipped, as well as children that
                    // already have nodes.
                    if (subNode.Nodes.Count == 0 && !subNode.Have)
                    {   // 添加下一级节点
                        quota.AddCatalogueNode(subNode);
                    }
                }
            }
        }

        private void tvwListCatalogue_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ListCatalogueNode node = (ListCatalogueNode)e.Node;
            if (node.Type == ListCatalogueNodeType.List || node.Type == ListCatalogueNodeType.Measure)
            {   // 不是目录项清空Guide列表
                // The guide is loaded by the AsyncGuide background worker; while a run is in
                // progress, a new selection starts nothing.
                if (!AsyncGuide.IsBusy)
                {
                    AsyncGuide.RunWorkerAsync(node);
                }
            }
        }

        private void tvwQuotaCatalogue_AfterSelect(object sender, TreeViewEventArgs e)
        {
            QuotaCatalogueNode node = (QuotaCatalogueNode)e.Node;

            // Glj nodes list labour, material and machine items; all other nodes list quota items.
            // In both cases the first row is then selected.
            if (node.Type == QuotaCatalogueNodeType.Glj)
            {   // 是材料组成（工料机组成）
                ShowGljList(node);
            }
            else
            {
                ShowQuotaList(node);
            }
            if (lvwQuotaItem.Items.Count > 0)
            {
                lvwQuotaItem.Items[0].Selected = true;
            }
        }

        private void ShowQuotaList(QuotaCatalogueNode catalogueNode)
        {
            lvwQuotaItem.Groups.Clear();
            lvwQuotaItem.Items.Clear();
            // Column widths and the column 3 title are reset because the Glj view uses the same
            // ListView with its own layout.
            lvwQuotaItem.Columns[0].Width = 45;
            lvwQuotaItem.Columns[2].Width = 43;
            lvwQuotaItem.Columns[3].Width = 60;
            lvwQuotaItem.Columns[3].Text = "基价";
            List<BasicQuotaItem> basicQuotaItemList;
            QuotaViewItemType itemType;
            // User quotas are read from the file Global.UserQuotaFile gives for Dedh; other nodes
            // read from the quota library, restricted to this catalogue node.
            if (catalogueNode.Type == QuotaCatalogueNodeType.UserQuota)
            {
                itemType = QuotaViewItemType.UserQuota;
                using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(catalogueNode.Dedh)))
                {
                    basicQuotaItemList = userQuota.BasicQuotaItemList();
                }
            }
            else
            {
                itemType = QuotaViewItemType.Quota;
                using (Quota quota = QuotaLib.CreateQuota(catalogueNode.Dedh))
                {
                    basicQuotaItemList = quota.BasicQuotaItemList(catalogueNode);
                }
            }
            foreach (BasicQuotaItem basicQuotaItem in basicQuotaItemList)
            {
                QuotaViewItem item = new QuotaViewItem(basicQuotaItem.Debh, catalogueNode.Dedh, itemType)
                {
                    Name = string.Format("{0}", basicQuotaItem.Deid)
                };
                item.SubItems.Add(basicQuotaItem.Xmmc);
                item.SubItems.Add(basicQuotaItem.Dedw);
                item.SubItems.Add(basicQuotaItem.Dedj.ToString("f2"));
                // The tooltip is Gznr, followed by Xmzs on a new line only when Xmzs is not empty.
                item.ToolTipText = basicQuotaItem.Gznr + (basicQuotaItem.Xmzs.Length > 0 ? Environment.NewLine + basicQuotaItem.Xmzs : "");

                lvwQuotaItem.Items.Add(item);
            }
        }

        private void ShowGljList(QuotaCatalogueNode catalogueNode)
        {
            using (Quota quota = QuotaLib.CreateQuota(catalogueNode.Dedh))
            {
                // The list is built while the quota is still open, then passed with Dedh to the
                // ShowGljList overload that fills the view.
                List<BasicGlj> gljList = quota.BasicGljList(catalogueNode);
                ShowGljList(gljList, catalogueNode.Dedh);
            }
        }

    }
}
