using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NPOI.SS.UserModel;
using TelneLix;

namespace BePro
{
    /// <summary>
    /// 窗体中已连接但未实现的事件处理与辅助方法
    /// </summary>
    internal partial class BeDocForm : Form, IMessageFilter
    {
        #region 工料机页面

        /// <summary>
        /// 节点对应的数据视图：其它材料、设备明细，或工料机分析结果的分类
        /// </summary>
        private DataView CmbOthView(string tableName)
        {
            if (tableName == "Other" || tableName == "Equip")
            {
                return new DataView(foBeDoc.Ds.Tables[tableName], "", "xhao", DataViewRowState.CurrentRows);
            }
            return foBeDoc.GetCombineView(tableName);
        }

        /// <summary>
        /// 按节点重画工料机网格；reload 时重设列（其它材料、设备明细为6列，其余为12列）并回到上次的单元格
        /// </summary>
        private void DrawCmbOthGrid(TreeNode node, bool reload)
        {
            DataView view = CmbOthView(node.Name);
            bool othEquip = node.Name == "Other" || node.Name == "Equip";
            grdCmbOth.AutoRedraw = false;
            if (reload)
            {
                string[] heads = othEquip
                    ? new string[] { "序号", "名称", "单位", "数量", "单价", "合价", "备注" }
                    : new string[] { "序号", "编号", "名称", "单位", "数量", "预算价", "市场价", "价差", "类别", "打印", "主材", "甲供", "备注" };
                int[] widths = othEquip
                    ? new int[] { 40, 300, 60, 90, 90, 100, 200 }
                    : new int[] { 40, 70, 260, 50, 90, 80, 80, 80, 50, 40, 40, 40, 200 };
                grdCmbOth.Rows = 1;
                grdCmbOth.Cols = heads.Length;
                grdCmbOth.DisplayRowNumber = true;
                grdCmbOth.ExtendLastCol = true;
                for (int i = 0; i < heads.Length; i++)
                {
                    grdCmbOth.Cell(0, i).Text = heads[i];
                    grdCmbOth.Column(i).Width = widths[i];
                    if (i == 0) continue;
                    grdCmbOth.Column(i).CellType = (!othEquip && i >= 9 && i <= 11) ? FlexCell.CellTypeEnum.CheckBox : FlexCell.CellTypeEnum.TextBox;
                    grdCmbOth.Column(i).Locked = othEquip ? i == 5 : (i == 1 || i == 7 || i == 8);
                    grdCmbOth.Column(i).Alignment = widths[i] >= 80 && widths[i] <= 100 ? FlexCell.AlignmentEnum.RightCenter : FlexCell.AlignmentEnum.LeftCenter;
                }
                grdCmbOth.Range(0, 0, 0, heads.Length - 1).Alignment = FlexCell.AlignmentEnum.CenterCenter;
            }
            grdCmbOth.Rows = view.Count + 1;
            for (int i = 1; i < grdCmbOth.Rows; i++)
            {
                SetCmbOthRowStyle(view, i);
            }
            grdCmbOth.AutoRedraw = true;
            grdCmbOth.Refresh();
            // 节点的 Tag 记着上次所在行的主键和列（CmbOthGrid_RowColChange）
            if (reload && node.Tag is Point)
            {
                Point last = (Point)node.Tag;
                string idName = (view.Table.TableName == "Combine") ? "cbid" : (view.Table.TableName == "Other") ? "qtid" : "sbid";
                for (int i = 0; i < view.Count; i++)
                {
                    if ((int)view[i][idName] == last.X)
                    {
                        grdCmbOth.Range(i + 1, last.Y, i + 1, last.Y).SelectCells();
                        break;
                    }
                }
            }
        }

        private void tvwCombine_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node == null) return;
            bool othEquip = e.Node.Name == "Other" || e.Node.Name == "Equip";
            tsbCombineRowUp.Enabled = othEquip;
            tsbCombineRowDn.Enabled = othEquip;
            tsbOrderByQuota.Enabled = e.Node.Name == "Other";
            tsbUserClb.Enabled = othEquip;
            tsbImportXls.Enabled = othEquip;
            DrawCmbOthGrid(e.Node, true);
        }

        /// <summary>
        /// 项目整体找差：汇总各单位工程的工料机
        /// </summary>
        private void MergeMultiCombine()
        {
            foBeDoc.MergeMultiCombine(foManager.DwgcFileList());
        }

        /// <summary>
        /// 项目整体找差：把修改的价格写回各单位工程；汇总表只是工作副本，随后清空
        /// </summary>
        private void WholeCombineReWrite()
        {
            tvwCombine.Focus();
            foBeDoc.WholeCombineReWrite(foManager.DwgcFileList());
            foBeDoc.Ds.Tables["Combine"].Clear();
        }

        private void tsbWholeCombine_Click(object sender, EventArgs e)
        {
            // 单位工程先离开工料机页面并保存，再载入项目根节点，进入其工料机页面时汇总
            if (foLoadingNode.Type == EngineeringType.Dwgc)
            {
                tabBeDoc.SelectedTab = tbpInfo;
                Save();
                LoadEngineering(foEngineeringRoot, true);
                tvwManage.SelectedNode = foEngineeringRoot;
                tsbManageLoad.Enabled = false;
                tabBeDoc.SelectedTab = foCombinePage;
            }
        }

        private void cmsCombine_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Name)
            {
                case "cmiCombineAnalyse":
                    if (foBeDoc.Dwgc)
                    {
                        foBeDoc.Analyse();
                    }
                    else if (MessageBox.Show("     你确定将已修改内容回写至单位工程，并重新汇总吗？  ", "整体工料机编辑", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                    {
                        WholeCombineReWrite();
                        MergeMultiCombine();
                    }
                    DrawCmbOthGrid(tvwCombine.SelectedNode, true);
                    break;
                case "cmiCombineOrderByCost":
                    foBeDoc.CombineOrderByCost();
                    DrawCmbOthGrid(tvwCombine.SelectedNode, true);
                    break;
            }
        }

        private void cmiCombinePrice_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            cmsCombine.Hide();
            DataView view = CmbOthView(tvwCombine.SelectedNode.Name);
            switch (e.ClickedItem.Name)
            {
                case "ddiPriceHistory":
                case "ddiPriceRemove":
                    int row = grdCmbOth.ActiveCell.Row;
                    if (row > 0)
                    {
                        DataRowView drv = view[row - 1];
                        drv["scjg"] = e.ClickedItem.Name == "ddiPriceHistory" ? HistoryPrice.ReadPrice((string)drv["clbh"], (decimal)drv["scjg"]) : drv["cljg"];
                        grdCmbOth.Cell(row, 6).Refresh();
                        grdCmbOth.Cell(row, 7).Refresh();
                        grdCmbOth.Cell(row, 9).Refresh();
                        SetCmbOthRowStyle(view, row);
                    }
                    break;
                case "ddiPriceAllHistory":
                case "ddiPriceZcHistory":
                    // 全部：材料行（clbz=3）；主材：iszc 行。只改有历史价格的行
                    string rowFilter = (e.ClickedItem.Name == "ddiPriceZcHistory") ? "iszc=true" : "clbz=3";
                    using (DataView dv = new DataView(foBeDoc.Ds.Tables["Combine"], rowFilter, "", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView drv in dv)
                        {
                            decimal dm = HistoryPrice.ReadPrice((string)drv["clbh"], 0M);
                            if (dm != 0M) drv["scjg"] = dm;
                        }
                    }
                    DrawCmbOthGrid(tvwCombine.SelectedNode, false);
                    break;
            }
        }

        private void tsbGljPaste_Click(object sender, EventArgs e)
        {
            string sType = tvwCombine.SelectedNode.Name;
            int iRow = grdCmbOth.ActiveCell.Row;
            DataRow curRow = (iRow > 0 && (sType == "Other" || sType == "Equip")) ? CmbOthView(sType)[iRow - 1].Row : null;
            foreach (Erx er in Program.ErxClipboard)
            {
                DataRow drNew = sType == "Other" ? foBeDoc.AddOther(curRow) : sType == "Equip" ? foBeDoc.AddEquip(curRow) : foBeDoc.AddCombineRow();
                drNew["clmc"] = er.Clmc;
                drNew["cldw"] = er.Cldw;
                drNew["cljg"] = er.Cljg;
                drNew["clyl"] = er.Clyl;
                curRow = (curRow != null) ? drNew : null;
            }
            DrawCmbOthGrid(tvwCombine.SelectedNode, false);
            grdCmbOth.Focus();
        }

        private void tsbUserClb_Click(object sender, EventArgs e)
        {
            BeDoc.AddOtherEquipHandler add = foBeDoc.AddOther;
            if (tvwCombine.SelectedNode.Name == "Equip")
            {
                add = foBeDoc.AddEquip;
            }
            using (UserClb dlg = new UserClb(add, () => DrawCmbOthGrid(tvwCombine.SelectedNode, false)))
            {
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// 导入外部材料或设备表：第一张工作表的各行按 名称、单位、数量、单价 列加入当前表
        /// </summary>
        private void tsbImportXls_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "电子表格(*.xls;*.xlsx)|*.xls;*.xlsx";
            dialog.Title = "选择文件";
            if (dialog.ShowDialog() != DialogResult.OK) return;
            IWorkbook book;
            using (FileStream fs = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read))
            {
                book = WorkbookFactory.Create(fs);
            }
            ISheet sheet = book.GetSheetAt(0);
            for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
            {
                IRow row = sheet.GetRow(i);
                decimal clyl, cljg;
                // 名称为空或数量、单价不是数值的行（如标题行）不导入
                if (row == null || Convert.ToString(row.GetCell(0)).Trim() == "" ||
                    !decimal.TryParse(Convert.ToString(row.GetCell(2)), out clyl) ||
                    !decimal.TryParse(Convert.ToString(row.GetCell(3)), out cljg))
                    continue;
                DataRow drNew = tvwCombine.SelectedNode.Name == "Equip" ? foBeDoc.AddEquip(null) : foBeDoc.AddOther(null);
                drNew["clmc"] = Convert.ToString(row.GetCell(0)).Trim();
                drNew["cldw"] = Convert.ToString(row.GetCell(1)).Trim();
                drNew["clyl"] = clyl;
                drNew["cljg"] = cljg;
            }
            DrawCmbOthGrid(tvwCombine.SelectedNode, false);
        }

        #endregion

        #region 材价查询

        /// <summary>
        /// 在价格列表中显示查到的价格；有增值税率（zzsl）的库价格不含税，含税价按税率折算
        /// </summary>
        private void ShowPrice(DataTable table)
        {
            bool noTax = table.Columns.Contains("zzsl");
            foreach (DataRow dr in table.Rows)
            {
                decimal scjg = Convert.ToDecimal(dr["scjg"]);
                decimal hsjg = noTax ? decimal.Round(scjg * (1 + Convert.ToDecimal(dr["zzsl"]) / 100), 2, MidpointRounding.AwayFromZero) : scjg;
                ListViewItem item = new ListViewItem(Convert.ToString(dr["clmc"]));
                item.SubItems.Add(Convert.ToString(dr["cldw"]));
                item.SubItems.Add(scjg.ToString("F2"));
                item.SubItems.Add(hsjg.ToString("F2"));
                lvwPrice.Items.Add(item);
            }
        }

        /// <summary>
        /// 选用价格列表中的价格：材料写入市场价，其它材料与设备写入单价
        /// </summary>
        private void UsePrice(bool bhsjg)
        {
            int row = grdCmbOth.ActiveCell.Row;
            if (lvwPrice.SelectedItems.Count == 0 || row < 1) return;
            decimal price = Convert.ToDecimal(lvwPrice.SelectedItems[0].SubItems[bhsjg ? 2 : 3].Text);
            string sType = tvwCombine.SelectedNode.Name;
            bool othEquip = sType == "Other" || sType == "Equip";
            CmbOthView(sType)[row - 1][othEquip ? "cljg" : "scjg"] = price;
            CmbOthGrid_CellChange(grdCmbOth, new FlexCell.Grid.CellChangeEventArgs(row, othEquip ? 4 : 6));
            grdCmbOth.Cell(row, othEquip ? 5 : 7).Refresh();
            SetCmbOthRowStyle(CmbOthView(sType), row);
        }

        private void cmbPrice_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbPrice.Text != "" && !AsyncPriceTree.IsBusy)
            {
                AsyncPriceTree.RunWorkerAsync(cmbPrice.Text);
            }
        }

        private void AsyncPriceTree_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = PriceLib.PriceCatalogue((string)e.Argument);
        }

        private void AsyncPriceTree_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            tvwPrice.Nodes.Clear();
            if (e.Error == null)
            {
                TreeNode root = (TreeNode)e.Result;
                TreeNode[] nodes = new TreeNode[root.Nodes.Count];
                root.Nodes.CopyTo(nodes, 0);
                root.Nodes.Clear();
                tvwPrice.Nodes.AddRange(nodes);
            }
        }

        private void AsyncPrice_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = PriceLib.SeekPrice((PriceLib.QueryArgs)e.Argument);
        }

        private void AsyncPrice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lvwPrice.Items.Clear();
            if (e.Error == null)
            {
                using (DataTable table = (DataTable)e.Result)
                {
                    ShowPrice(table);
                }
            }
        }

        private void tvwPrice_AfterSelect(object sender, TreeViewEventArgs e)
        {
            PriceLib.CatalogueNode node = e.Node as PriceLib.CatalogueNode;
            if (node != null && node.Have)
            {
                lvwPrice.Items.Clear();
                using (DataTable table = PriceLib.PriceTable(cmbPrice.Text, node.Mlid))
                {
                    ShowPrice(table);
                }
            }
        }

        private void lvwPrice_DoubleClick(object sender, EventArgs e)
        {
            UsePrice(true);
        }

        private void lvwPrice_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && lvwPrice.SelectedItems.Count > 0)
            {
                cmsPrice.Show(lvwPrice, e.Location);
            }
        }

        private void lvwPrice_Resize(object sender, EventArgs e)
        {
            // 名称列占用其余宽度（21 像素留给边框和滚动条），不小于 100
            int width = lvwPrice.Width - 21;
            for (int i = 1; i < lvwPrice.Columns.Count; i++)
            {
                width -= lvwPrice.Columns[i].Width;
            }
            if (width > 100)
            {
                lvwPrice.Columns[0].Width = width;
            }
        }

        private void cmsPrice_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Name)
            {
                case "cmiPriceCopyName":
                    Clipboard.SetText(lvwPrice.SelectedItems[0].Text);
                    break;
                case "cmiPriceUseBhsjg":
                    UsePrice(true);
                    break;
                case "cmiPriceUseHsjg":
                    UsePrice(false);
                    break;
            }
        }

        #endregion

        #region 含量表

        /// <summary>
        /// 设定含量页面的操作按钮：定额库带来的行（blog 非空）可还原，用户加的行与未计价材料可删除
        /// </summary>
        private void SetDetailTool(DataGridView grid, DataGridViewRow dgvr)
        {
            DataRowView drv = (grid != null && dgvr != null) ? dgvr.DataBoundItem as DataRowView : null;
            DataRow dr = null;
            if (drv != null)
            {
                dr = (byte)drv["band"] == (byte)DetailBlock.表头 ? foBeDoc.GetDetailRow((int)drv["id"]) : foBeDoc.GetResolveRow((int)drv["id"]);
            }
            tsbDrAppend.Enabled = grid != null;
            tsbInsUnadd.Enabled = grid != null;
            tsbDrDelete.Enabled = dr != null && (byte)drv["band"] == (byte)DetailBlock.表头 &&
                                  ((string)dr["blog"] == "" || (byte)dr["clbz"] == (byte)GljClbz.Wjj);
            tsbRecovery.Enabled = dr != null && (string)dr["blog"] != "";
        }

        /// <summary>
        /// 当前定额行（分部行返回 null）
        /// </summary>
        private DataRow CurrentQuotaRow()
        {
            int row = grdSepQut.ActiveCell.Row;
            if (row < 1) return null;
            DataRowView drv = foBeDoc.SeparateQuotaTable.DefaultView[row - 1];
            return (byte)drv["band"] == 1 ? foBeDoc.GetSeparateQuotaDataRow(drv) : null;
        }

        private void tsbDrAppend_Click(object sender, EventArgs e)
        {
            DataRow quota = CurrentQuotaRow();
            if (quota != null)
            {
                foBeDoc.AddDetail(quota, true);
                dgvDetail.CurrentCell = dgvDetail.Rows[dgvDetail.Rows.Count - 1].Cells["dr_clbh"];
                dgvDetail.Focus();
            }
        }

        private void tsbDrDelete_Click(object sender, EventArgs e)
        {
            if (dgvDetail.CurrentRow != null)
            {
                DataRowView drv = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
                foBeDoc.DelDetail(foBeDoc.GetDetailRow((int)drv["id"]));
                SetDetailTool(dgvDetail, dgvDetail.CurrentRow);
            }
        }

        private void tsbRecovery_Click(object sender, EventArgs e)
        {
            if (dgvDetail.CurrentRow != null)
            {
                DataRowView drv = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
                if ((byte)drv["band"] == (byte)DetailBlock.表头)
                {
                    foBeDoc.RecoveryDetail(foBeDoc.GetDetailRow((int)drv["id"]));
                }
                else
                {
                    foBeDoc.RecoveryResolve(foBeDoc.GetResolveRow((int)drv["id"]));
                }
                dgvDetail.Invalidate();
            }
        }

        /// <summary>
        /// 把定额库列表中选中的材料按「计入其它」方式作为未计价材料插入当前定额
        /// </summary>
        private void tsbInsUnadd_Click(object sender, EventArgs e)
        {
            DataRow quota = CurrentQuotaRow();
            QuotaViewItem viewItem = lvwQuotaItem.SelectedItems.Count > 0 ? lvwQuotaItem.SelectedItems[0] as QuotaViewItem : null;
            if (quota != null && viewItem != null && viewItem.Type == QuotaViewItemType.Glj)
            {
                Glj glj;
                using (Quota lib = QuotaLib.CreateQuota(viewItem.Dedh))
                {
                    glj = lib.FindGlj(viewItem.Text);
                }
                Hlx unadd = new Hlx(glj.Clbh, glj.Clmc, glj.Cldw, glj.Cljg, "", 0M, (byte)GljClbz.Wjj, false, false, true, 0M, 0M, 0M, "", UnaddExecuteMethod.Other);
                if (foBeDoc.InsUnaddToDetail(quota, unadd) > 0)
                {
                    foBeDoc.FillDtRsByDetail(quota);
                }
            }
        }

        private void dgvDetail_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            SetDetailTool(dgvDetail, dgvDetail.Rows[e.RowIndex]);
        }

        private void dgvDetail_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // 屏蔽表格默认的错误提示框；撤销无法转换的输入，单元格保留原值（Mono 不理会 Cancel）
            e.Cancel = false;
            dgvDetail.CancelEdit();
        }

        /// <summary>
        /// 半成品的名称格、无编号行的类别格上覆盖下拉框，列出可选的半成品型号或材料类别
        /// </summary>
        private void dgvDetail_CurrentCellChanged(object sender, EventArgs e)
        {
            cmbBcphs.SelectedIndexChanged -= new EventHandler(cmbBcphs_SelectedIndexChanged);
            cmbBcphs.DataSource = null;
            cmbBcphs.Visible = false;
            if (dgvDetail.CurrentCell == null) return;
            DataRowView rowview = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
            if (dgvDetail.CurrentCell.OwningColumn.Name == "dr_clmc" && (byte)rowview["clbz"] == (byte)ParameterClbz.半成品)
            {
                using (Quota quota = QuotaLib.CreateQuota((string)rowview["dedh"]))
                {
                    DataTable table = quota == null ? null : quota.RelatedGljTable((string)rowview["clbh"]);
                    if (table != null && table.Rows.Count > 0)
                    {
                        cmbBcphs.DataSource = table;
                        cmbBcphs.ValueMember = "clbh";
                        cmbBcphs.DisplayMember = "clmc";
                    }
                }
            }
            else if (dgvDetail.CurrentCell.OwningColumn.Name == "dr_clbz" && tsbDrDelete.Enabled && (string)rowview["clbh"] == "")
            {
                cmbBcphs.DataSource = new DataView(QuotaLib.ClbzEnumTable, "clbz<4", "", DataViewRowState.CurrentRows);
                cmbBcphs.ValueMember = "clbz";
                cmbBcphs.DisplayMember = "cllb";
            }
            if (cmbBcphs.DataSource != null)
            {
                cmbBcphs.Text = Convert.ToString(dgvDetail.CurrentCell.FormattedValue);
                cmbBcphs.SelectedIndexChanged += new EventHandler(cmbBcphs_SelectedIndexChanged);
                dgvDetail_Scroll(dgvDetail, null);
                cmbBcphs.Visible = true;
            }
        }

        private void cmbBcphs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbBcphs.SelectedValue == null) return;
            DataRowView rowview = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
            if (dgvDetail.CurrentCell.OwningColumn.Name == "dr_clmc")
            {
                rowview["clbh"] = cmbBcphs.SelectedValue.ToString();
            }
            else
            {
                rowview["clbz"] = Convert.ToByte(cmbBcphs.SelectedValue);
            }
            dgvDetail.InvalidateRow(dgvDetail.CurrentRow.Index);
        }

        private void dgvDetail_Scroll(object sender, ScrollEventArgs e)
        {
            // 下拉框不随表格滚动，按当前单元格重新定位
            if (cmbBcphs != null && dgvDetail.CurrentCell != null)
            {
                Rectangle rtgl = dgvDetail.GetCellDisplayRectangle(dgvDetail.CurrentCell.ColumnIndex, dgvDetail.CurrentCell.RowIndex, false);
                cmbBcphs.SetBounds(rtgl.Left - 1, rtgl.Top - 1, rtgl.Width, rtgl.Height);
            }
        }

        private void dgvDetail_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            dgvDetail_Scroll(dgvDetail, null);
            LayoutLib.LayoutToXml(e.Column);
        }

        private void dgvDetail_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is DataGridViewTextBoxEditingControl)
            {
                TextBox textBox = (TextBox)e.Control;
                // 编辑控件会被重用，先卸下再挂上，避免重复触发
                textBox.TextChanged -= new EventHandler(DetailTextBox_TextChanged);
                textBox.TextChanged += new EventHandler(DetailTextBox_TextChanged);
                if (Global.Os_is_Win7)
                {
                    string name = dgvDetail.CurrentCell.OwningColumn.Name;
                    textBox.ImeMode = (name == "dr_clmc" || name == "dr_cldw") ? ImeMode.OnHalf : ImeMode.Off;
                }
            }
            else if (e.Control is DataGridViewComboBoxEditingControl)
            {
                ComboBox comboBox = (ComboBox)e.Control;
                comboBox.SelectedIndexChanged -= new EventHandler(DetailComboBox_SelectedIndexChanged);
                comboBox.SelectedIndexChanged += new EventHandler(DetailComboBox_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// 名称格输入时在定额库中查找同名材料并列出；编号格输满4位即转到数量格
        /// </summary>
        private void DetailTextBox_TextChanged(object sender, EventArgs e)
        {
            if (dgvDetail.CurrentRow == null) return;
            DataRowView rowview = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
            string text = ((TextBox)sender).Text.Trim();
            if (dgvDetail.CurrentCell.OwningColumn.Name == "dr_clmc" && text != "")
            {
                using (Quota quota = QuotaLib.CreateQuota((string)rowview["dedh"]))
                {
                    if (quota != null)
                    {
                        ShowGljList(quota.BasicGljList(text), (string)rowview["dedh"]);
                    }
                }
            }
            else if (dgvDetail.CurrentCell.OwningColumn.Name == "dr_clbh" && text != (string)rowview["clbh"] && text.Length >= 4)
            {
                dgvDetail.CurrentCell = dgvDetail["dr_clyl", dgvDetail.CurrentRow.Index];
            }
        }

        private void DetailComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.SelectedValue is string)
            {
                dgvDetail.CurrentCell.Value = comboBox.SelectedValue;
            }
        }

        #endregion

        #region 工程造价页面

        private void tvwCostModule_AfterSelect(object sender, TreeViewEventArgs e)
        {
            CostModule.CatalogueNode node = e.Node as CostModule.CatalogueNode;
            lblSelectCostRule.Enabled = (node != null && node.Have) || e.Node is EngineeringNode || e.Node.Text == "其它项目...";
            lblCostModuleNote.Text = "说明：" + (node != null ? node.Notes : "");
        }

        /// <summary>
        /// 双击取费模板的目录项套用其取费程序；双击单位工程拷贝其取费表；
        /// 双击「其它项目...」打开另一个项目，把它的单位工程列在下面以便选取
        /// </summary>
        private void tvwCostModule_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            CostModule.CatalogueNode node = e.Node as CostModule.CatalogueNode;
            List<CostModule.CostRule> rules = null;
            if (node != null && node.Have)
            {
                rules = CostModule.GetCostRuleList(node);
            }
            else if (e.Node is EngineeringNode)
            {
                string direction = (e.Node.Parent.Tag as string) ?? foManager.DeCompressDirection;
                using (BeDoc doc = new BeDoc())
                {
                    doc.Load(direction + "\\" + ((EngineeringNode)e.Node).FileName, false);
                    rules = doc.ExtractCollectRules();
                }
            }
            else if (e.Node.Text == "其它项目...")
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "好帮手套价文档 (*.gtbx)|*.gtbx";
                dialog.InitialDirectory = Global.ReadOpenPath();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    EngineeringManage other = new EngineeringManage(dialog.FileName, Global.TempDirection + "\\" + Guid.NewGuid(),
                        foManager.DxgcTemplate, foManager.DwgcTemplate, ApplicationType.Be);
                    e.Node.Nodes.Clear();
                    e.Node.Tag = other.DeCompressDirection;
                    RecursiveDwgc(other.CreateEngineeringTree().Nodes, e.Node, "");
                    e.Node.Expand();
                }
            }
            if (rules != null && rules.Count > 0)
            {
                foBeDoc.CopyCostRules(rules);
                tvwCollectType.Nodes.Clear();
                tvwCollectType.Nodes.Add(foBeDoc.CollectTree());
                tvwCollectType.ExpandAll();
                tvwCollectType.SelectedNode = tvwCollectType.Nodes[0];
                tvwCollectType.Visible = foBeDoc.Ds.Tables["Data"].Select().Length > 0;
                lblCostNotes.Text = "说明：" + foBeDoc.Qfms;
            }
        }

        private void lblSelectCostRule_Click(object sender, EventArgs e)
        {
            if (tvwCostModule.SelectedNode != null)
            {
                tvwCostModule_NodeMouseDoubleClick(tvwCostModule, new TreeNodeMouseClickEventArgs(tvwCostModule.SelectedNode, MouseButtons.Left, 2, 0, 0));
            }
        }

        private void chkNoChange_CheckedChanged(object sender, EventArgs e)
        {
            foBeDoc.Zjqz = chkNoChange.Checked;
        }

        /// <summary>
        /// 名称格显示下拉按钮（btnCollectGrid），点击后列出费用名称供选取
        /// </summary>
        private void dgvCollect_CurrentCellChanged(object sender, EventArgs e)
        {
            btnCollectGrid.Visible = false;
            if (dgvCollect.CurrentCell != null && dgvCollect.CurrentCell.OwningColumn.Name == "fymc")
            {
                btnCollectGrid.ImageList = imlCollapseExpand;
                btnCollectGrid.ImageIndex = 2;
                btnCollectGrid.Visible = true;
                dgvCollect_Scroll(dgvCollect, null);
            }
        }

        private void dgvCollect_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            dgvCollect_Scroll(dgvCollect, null);
            LayoutLib.LayoutToXml(e.Column);
        }

        private void btnCollectGrid_Click(object sender, EventArgs e)
        {
            if (dgvCollect.CurrentCell == null) return;
            lvwEmbedded.Items.Clear();
            foreach (DataRow dr in foBeDoc.CollectCodeEnum.Rows)
            {
                lvwEmbedded.Items.Add((string)dr["describe"]);
            }
            Rectangle rec = dgvCollect.GetCellDisplayRectangle(dgvCollect.CurrentCell.ColumnIndex, dgvCollect.CurrentCell.RowIndex, false);
            Point origin = PointToClient(dgvCollect.PointToScreen(rec.Location));
            lvwEmbedded.SetBounds(origin.X, origin.Y + rec.Height, rec.Width, 150);
            lvwEmbedded.Columns[0].Width = rec.Width - 25;
            lvwEmbedded.Tag = dgvCollect;
            lvwEmbedded.Visible = true;
            lvwEmbedded.BringToFront();
            lvwEmbedded.Items[0].Selected = true;
            lvwEmbedded.Select();
        }

        /// <summary>
        /// 嵌入式选择列表：选中项写入 Tag 所指表格的当前单元格
        /// </summary>
        private void InitializeEmbeddedListView()
        {
            lvwEmbedded = new ListView();
            lvwEmbedded.View = View.Details;
            lvwEmbedded.HeaderStyle = ColumnHeaderStyle.None;
            lvwEmbedded.FullRowSelect = true;
            lvwEmbedded.MultiSelect = false;
            lvwEmbedded.Visible = false;
            lvwEmbedded.Columns.Add("");
            lvwEmbedded.ItemActivate += delegate
            {
                ((DataGridView)lvwEmbedded.Tag).CurrentCell.Value = lvwEmbedded.SelectedItems[0].Text;
                lvwEmbedded.Visible = false;
            };
            lvwEmbedded.Leave += delegate { lvwEmbedded.Visible = false; };
            Controls.Add(lvwEmbedded);
        }

        #endregion
    }
}
