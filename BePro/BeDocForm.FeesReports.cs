/*
 * Runs two tabs of the document form: an editable fee summary grid and a report tree that drives a
 * report viewer. Choosing a node in the fee type tree binds the grid to a view from foBeDoc, and
 * the toolbar handlers hand row edits to foBeDoc and then look for the affected row again to make
 * it current. BuildReportTree rebuilds the report tree from ReportTree's template for the current
 * report type and adds one child per unit project with a nonzero total. It then restores the
 * earlier selection, and that selection renders through ShowReport. Check changes spread through
 * the tree and are saved back to ReportTree. All of this shares foBeDoc, foLoadingNode and the
 * foEnteredReportPage flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TelneLix;
using System.Drawing.Printing;

namespace BePro
{
    internal partial class BeDocForm : Form, IMessageFilter
    {
        #region 费用汇总

        #region Events

        /// <summary>
        /// Keeps the grid button on the current cell while scrolling, as a square as wide as the
        /// cell is tall, flush with its right edge. For example, a cell with Right 300, Top 40 and
        /// Height 22 puts the button at Left 278, Top 39, size 22 by 23, so it covers the cell's
        /// top border by one pixel.
        /// </summary>
        private void dgvCollect_Scroll(object sender, ScrollEventArgs e)
        {
            if (btnCollectGrid != null && btnCollectGrid.Visible)
            {
                Rectangle r = this.dgvCollect.GetCellDisplayRectangle(dgvCollect.CurrentCell.ColumnIndex, dgvCollect.CurrentCell.RowIndex, false);

                btnCollectGrid.Left = r.Right - r.Height;
                btnCollectGrid.Top = r.Top - 1;
                btnCollectGrid.Width = r.Height;
                btnCollectGrid.Height = r.Height + 1;
                btnCollectGrid.Invalidate();
            }
        }

        /// <summary>
        /// Sets the input method by column for text editors, but only when Global.Os_is_Win7 is
        /// set: off for the jsgs and rate columns, half-width on for fymc and beiz, and unchanged
        /// for other columns.
        /// </summary>
        private void dgvCollect_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is DataGridViewTextBoxEditingControl)
            {
                if (Global.Os_is_Win7)
                {
                    DataGridViewTextBoxEditingControl tb = e.Control as DataGridViewTextBoxEditingControl;

                    string ColName = this.dgvCollect.CurrentCell.OwningColumn.Name;
                    if (ColName == "jsgs" || ColName == "rate")
                    {
                        tb.ImeMode = ImeMode.Off;
                    }
                    else if (ColName == "fymc" || ColName == "beiz")
                    {
                        tb.ImeMode = ImeMode.OnHalf;
                    }
                }
            }
            else if (e.Control is DataGridViewComboBoxEditingControl)
            {
                DataGridViewComboBoxEditingControl cb = e.Control as DataGridViewComboBoxEditingControl;
                // The grid reuses its combo box editing control, so the handler is removed before
                // it is added again; without this, each edit would attach one more copy and the
                // handler would run several times per change.
                cb.SelectedIndexChanged -= new EventHandler(CollectComboBox_SelectedIndexChanged);
                cb.SelectedIndexChanged += new EventHandler(CollectComboBox_SelectedIndexChanged);
            }
        }

        /// <summary>
        /// Only rows bound to data are styled, which skips the header row (index -1) and the
        /// new-row placeholder. Column 1 is bold when the row's code is "ZZJ"; a code that is not a
        /// string gives regular text. Column 2 turns red when the row's error flag is true.
        /// </summary>
        private void dgvCollect_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0 && this.dgvCollect.Rows[e.RowIndex].DataBoundItem != null)
            {
                if (e.ColumnIndex == 1)
                {
                    DataRowView dro = (DataRowView)this.dgvCollect.Rows[e.RowIndex].DataBoundItem;
                    e.CellStyle.Font = new Font(this.dgvCollect.Font, ((dro["code"] as string) == "ZZJ") ? FontStyle.Bold : FontStyle.Regular);
                }
                else if (e.ColumnIndex == 2)
                {
                    DataRowView dro = (DataRowView)this.dgvCollect.Rows[e.RowIndex].DataBoundItem;
                    e.CellStyle.ForeColor = (bool)dro["error"] ?	Color.Red : Color.Black;
                }
            }
        }

        /// <summary>
        /// Writes the chosen value into the cell as soon as the selection changes, instead of
        /// waiting for the edit to commit. It then repaints the row so that CellFormatting runs
        /// again with the new value. Only editing controls of exactly this type are handled, and
        /// only string values are written.
        /// </summary>
        private void CollectComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(DataGridViewComboBoxEditingControl))
            {
                DataGridViewComboBoxEditingControl cbo = (DataGridViewComboBoxEditingControl)sender;
                if (cbo.SelectedValue != null && cbo.SelectedValue.GetType() == typeof(string))
                {
                    string code = Convert.ToString(cbo.SelectedValue);
                    this.dgvCollect.CurrentCell.Value = code;
                    this.dgvCollect.InvalidateRow(this.dgvCollect.CurrentRow.Index);
                }
            }
        }

        /// <summary>
        /// With a handler attached, the grid does not show its default data error dialog. This
        /// handler only leaves Cancel false.
        /// </summary>
        private void dgvCollect_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.Cancel = false;
        }

        /// <summary>
        /// The node's Name selects the view. Only a leaf node, one with no children, enables the
        /// toolbar and the grid button and makes the grid editable; a branch node shows its view
        /// read-only.
        /// </summary>
        private void tvwCollectType_AfterSelect(object sender, TreeViewEventArgs e)
        {
            string type = e.Node.Name;
            this.dgvCollect.DataSource = foBeDoc.GetCollectView(type);

            this.tlsCost.Enabled = e.Node.Nodes.Count == 0;
            btnCollectGrid.Enabled = e.Node.Nodes.Count == 0;
            this.dgvCollect.ReadOnly = e.Node.Nodes.Count > 0;

            // These two columns are set read-only again after every rebinding, so they stay locked
            // even when a leaf node makes the rest of the grid editable.
            this.dgvCollect.Columns["xsxh"].ReadOnly = true;
            this.dgvCollect.Columns["fees"].ReadOnly = true;
        }

        private void tsbCollectInsertRow_Click(object sender, EventArgs e)
        {
            DataRowView drv = this.dgvCollect.CurrentRow.DataBoundItem as DataRowView;

            if (drv != null)
            {
                // The index is taken before AddCollectRow runs, because that call can rebind the
                // grid and change CurrentRow. The search below only moves downward from this
                // index, so the new row becomes current only if it ends up at or after it. The
                // column stays the same. A null result means no row was added and nothing moves.
                int rowindex = this.dgvCollect.CurrentRow.Index;
                DataRow dr = foBeDoc.AddCollectRow(drv.Row);
                if (dr != null)
                {
                    //DataGridView重新绑定数据后将其设置为当前行
                    for (int i = rowindex; i < this.dgvCollect.Rows.Count; i++)
                    {
                        drv = this.dgvCollect.Rows[i].DataBoundItem as DataRowView;
                        if (drv.Row == dr)
                        {
                            int ColIndex = this.dgvCollect.CurrentCell.ColumnIndex;
                            this.dgvCollect.CurrentCell = this.dgvCollect.Rows[i].Cells[ColIndex];
                            break;
                        }
                    }
                }
            }
        }

        private void tsbCollectInsertSubRow_Click(object sender, EventArgs e)
        {
            DataRowView drv = this.dgvCollect.CurrentRow.DataBoundItem as DataRowView;

            if (drv != null)
            {
                // Works the same way as inserting a row: the index is saved before
                // AddCollectSubRow, then the search moves forward to the returned row and makes it
                // current in the same column.
                int rowindex = this.dgvCollect.CurrentRow.Index;
                DataRow dr = foBeDoc.AddCollectSubRow(drv.Row);
                if (dr != null)
                {
                    for (int i = rowindex; i < this.dgvCollect.Rows.Count; i++)
                    {
                        drv = this.dgvCollect.Rows[i].DataBoundItem as DataRowView;
                        if (drv.Row == dr)
                        {
                            int ColIndex = this.dgvCollect.CurrentCell.ColumnIndex;
                            this.dgvCollect.CurrentCell = this.dgvCollect.Rows[i].Cells[ColIndex];
                            break;
                        }
                    }
                }
            }
        }

        private void tsbCollectDeleteRow_Click(object sender, EventArgs e)
        {
            DataRowView drv = this.dgvCollect.CurrentRow.DataBoundItem as DataRowView;

            if (drv != null)
            {
                // Removal is left entirely to foBeDoc; the current cell is not set again
                // afterwards.
                foBeDoc.DelCollectRow(drv.Row);
            }
        }

        private void tsbCollectRowMoveUp_Click(object sender, EventArgs e)
        {
            DataRowView drv = this.dgvCollect.CurrentRow.DataBoundItem as DataRowView;

            if (drv != null)
            {
                // A row moved up can only land at or above its old index, so the search below
                // walks upward from there. It compares each row with the DataRowView taken before
                // the move and keeps the current column.
                int rowindex = this.dgvCollect.CurrentRow.Index;
                foBeDoc.CollectRowMoveUp(drv.Row);

                for (int i = rowindex; i >= 0; i--)
                {
                    DataRowView nowdrv = this.dgvCollect.Rows[i].DataBoundItem as DataRowView;
                    if (nowdrv == drv)
                    {
                        int ColIndex = this.dgvCollect.CurrentCell.ColumnIndex;
                        this.dgvCollect.CurrentCell = this.dgvCollect.Rows[i].Cells[ColIndex];
                        break;
                    }
                }
            }
        }

        private void tsbCollectRowMoveDn_Click(object sender, EventArgs e)
        {
            DataRowView drv = this.dgvCollect.CurrentRow.DataBoundItem as DataRowView;

            if (drv != null)
            {
                // Mirrors moving up: a row moved down can only land at or below its old index, so
                // the search walks forward from there.
                int rowindex = this.dgvCollect.CurrentRow.Index;
                foBeDoc.CollectRowMoveDn(drv.Row);

                for (int i = rowindex; i < this.dgvCollect.Rows.Count; i++)
                {
                    DataRowView nowdrv = this.dgvCollect.Rows[i].DataBoundItem as DataRowView;
                    if (nowdrv == drv)
                    {
                        int ColIndex = this.dgvCollect.CurrentCell.ColumnIndex;
                        this.dgvCollect.CurrentCell = this.dgvCollect.Rows[i].Cells[ColIndex];
                        break;
                    }
                }
            }
        }
        #endregion

        #endregion

        #region 报表显示
        #region Events

        /// <summary>
        /// 重建报表Tree
        /// </summary>
        private void BuildReportTree()
        {
            // Remembers the selection as a position: X is the index of the top-level node and Y is
            // the child index, or -1 when a top-level node is selected. A selected node whose
            // table is "Dwbj" is not remembered, so the default (0, -1) later selects the first
            // node.
            Point SelectPoint = new Point(0, -1);
            if (tvwReport.SelectedNode != null)
            {
                ReportNode node = (ReportNode)tvwReport.SelectedNode;
                if (node.Table != "Dwbj")
                {
                    if (node.Level == 0)
                    {
                        SelectPoint.X = node.Index;
                        SelectPoint.Y = -1;
                    }
                    else
                    {
                        SelectPoint.X = node.Parent.Index;
                        SelectPoint.Y = node.Index;
                    }
                }
            }

            // Dwgc is compared with true, so any other value chooses between the Xm and Dx types,
            // depending on whether the loaded node is the engineering root.
            ReportType _type = ReportType.Dw;
            if (foBeDoc.Dwgc != true)
            {
                _type = foLoadingNode == foEngineeringRoot ? ReportType.Xm : ReportType.Dx;
            }

            tvwReport.Nodes.Clear();

            ReportNode root = ReportTree.ReportNode(_type);
            foreach (ReportNode node in root.Nodes)
            {
                if (node.Table == "Fyhz")
                {
                    // Only Data rows with a nonzero zzj count as unit projects for the fee summary
                    // branch.
                    using (DataView dv = new DataView(this.foBeDoc.Ds.Tables["Data"], "zzj<>0", "", DataViewRowState.CurrentRows))
                    {
                        if (dv.Count == 0)
                        {
                            // Without such rows the branch becomes a fee calculation table
                            // labelled with the last two segments of Qfms: "a/b/c/d" gives "c/d",
                            // and a value with at most two segments is used whole. The template
                            // child is removed in either case, even when Qfms is empty and the
                            // text stays as it was.
                            if (!String.IsNullOrEmpty(foBeDoc.Qfms))
                            {
                                string qfms = foBeDoc.Qfms;
                                string[] ms = foBeDoc.Qfms.Split('/');
                                if (ms.Length > 2)
                                {
                                    qfms = string.Format("{0}/{1}", ms[ms.Length - 2], ms[ms.Length - 1]);
                                }
                                node.Text = string.Format("工程取费表（{0}）", qfms);
                            }
                            node.Nodes[0].Remove();
                        }
                        else
                        {
                            // The label uses the text after the last '/': "a/b/c" gives "c", and a
                            // value with no slash is used whole because LastIndexOf returns -1.
                            node.Text = String.Format("费用汇总表（{0}）"
                                , foBeDoc.Qfms.Substring(foBeDoc.Qfms.LastIndexOf('/') + 1));
                            // The first child acts as a template. A null Tag marks it as unused,
                            // so the first row fills the template itself, and each later row gets
                            // a copy with the same Rdlc, Table, Infeed and Gcyl. Tag stores the
                            // row's type, and each child takes the branch's checked state.
                            ReportNode templateNode = (ReportNode)node.Nodes[0];
                            foreach (DataRowView drv in dv)
                            {
                                string name = string.Format("单位工程费用表（{0}）", drv["name"]);

                                if (templateNode.Tag == null)
                                {
                                    templateNode.Tag = (string)drv["type"];
                                    templateNode.Text = name;
                                    templateNode.Checked = node.Checked;
                                }
                                else
                                {
                                    ReportNode copyNode = new ReportNode(name
                                        , templateNode.Rdlc, templateNode.Table, templateNode.Infeed, templateNode.Gcyl);
                                    copyNode.Tag = (string)drv["type"];
                                    copyNode.Checked = node.Checked;
                                    node.Nodes.Add(copyNode);
                                }
                            }
                        }
                    }
                }
                this.tvwReport.Nodes.Add(node);
            }
            // For a single unit project, these top-level branches are checked only when there is
            // content: a nonzero other fee or equipment fee, or Combine rows flagged as main or
            // supplied materials with a nonzero quantity.
            if (foBeDoc.Dwgc == true)
            {
                foreach (ReportNode topNode in root.Nodes)
                {
                    if (topNode.Table == "Qtcl")
                    {
                        topNode.Checked = foBeDoc.Qtf != 0;
                    }
                    else if (topNode.Table == "Sbmx")
                    {
                        topNode.Checked = foBeDoc.Sbf != 0;
                    }
                    else if (topNode.Table == "Zycl")
                    {
                        using (DataView dv = new DataView(this.foBeDoc.Ds.Tables["Combine"], "iszc=true And clyl<>0", "xhao", DataViewRowState.CurrentRows))
                        {
                            topNode.Checked = dv.Count > 0;
                        }
                    }
                    else if (topNode.Table == "Jgcl")
                    {
                        using (DataView dv = new DataView(this.foBeDoc.Ds.Tables["Combine"], "isjg=true And clyl<>0", "xhao", DataViewRowState.CurrentRows))
                        {
                            topNode.Checked = dv.Count > 0;
                        }
                    }
                }
            }

            // Setting SelectedNode raises AfterSelect, so restoring the selection here can also
            // render the report. The child position is used only if it still exists under the
            // restored top-level node. If nothing could be restored, the first node is selected.
            if (SelectPoint.X < this.tvwReport.Nodes.Count)
            {
                this.tvwReport.SelectedNode = this.tvwReport.Nodes[SelectPoint.X];
            }
            if (SelectPoint.Y > -1 && this.tvwReport.SelectedNode != null && SelectPoint.Y < this.tvwReport.SelectedNode.Nodes.Count)
            {
                this.tvwReport.SelectedNode = this.tvwReport.Nodes[SelectPoint.X].Nodes[SelectPoint.Y];
            }
            if (this.tvwReport.SelectedNode == null)
            {
                this.tvwReport.SelectedNode = this.tvwReport.Nodes[0];
            }

            this.tvwReport.ExpandAll();
        }

        /// <summary>
        /// 报表选择状态更改事件
        /// </summary>
        private void tvwReport_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // The handler detaches itself while it changes other nodes, so that those Checked
            // changes do not call it again. The descendants are updated first, then the ancestors
            // and their siblings.
            tvwReport.AfterCheck -= new TreeViewEventHandler(tvwReport_AfterCheck);

            CheckReportNode_Children(e.Node as ReportNode);
            CheckReportNode_ParentBrother(e.Node as ReportNode);

            ReportType _type = ReportType.Dw;
            if (foBeDoc.Dwgc != true)
            {
                _type = foLoadingNode == foEngineeringRoot ? ReportType.Xm : ReportType.Dx;
            }

            // Cascades stop at the top-level node, because that node has no parent. All changed
            // nodes therefore lie in one top-level branch, and saving only that branch records
            // every change.
            ReportNode father_root = e.Node as ReportNode;
            while (father_root.Level > 0)
            {
                father_root = (ReportNode)father_root.Parent;
            }
            SaveReportNodeChecked(_type, father_root);
            tvwReport.AfterCheck += new TreeViewEventHandler(tvwReport_AfterCheck);
        }

        /// <summary>
        /// 报表一个选项时，子节点自动变为一致
        /// </summary>
        /// <param name="node"></param>
        private void CheckReportNode_Children(ReportNode node)
        {
            // A checked Only node clears all its descendants; an unchecked one leaves them as
            // they are.
            if (node.CheckMode == CheckMode.Only)
            {
                if (node.Checked)
                {
                    foreach (ReportNode child in node.Nodes)
                    {
                        child.Checked = false;
                        CheckReportNode_Children(child);
                    }
                }
            }
            else if (node.CheckMode == CheckMode.All)
            {
                // In All mode every descendant copies the node's state. Checking a branch checks
                // its whole subtree, and unchecking it clears the subtree.
                foreach (ReportNode child in node.Nodes)
                {
                    child.Checked = node.Checked;
                    CheckReportNode_Children(child);
                }
            }
        }

        /// <summary>
        /// 报表一个选项时，父节点兄弟自动变为选项与状态一致
        /// </summary>
        /// <param name="node"></param>
        private void CheckReportNode_ParentBrother(ReportNode node)
        {
            // Top-level nodes have no parent, which ends the upward recursion. In Only mode,
            // unchecking a child changes no other node.
            ReportNode type_rn = node.Parent as ReportNode;
            if (type_rn != null)
            {
                if (type_rn.CheckMode == CheckMode.Only)
                {
                    if (node.Checked)
                    {
                        // In Only mode a checked child clears its parent and every sibling, so
                        // at most one entry under that parent stays ticked.
                        type_rn.Checked = false;

                        foreach (ReportNode child in type_rn.Nodes)
                        {
                            if (child != node)
                            {
                                child.Checked = false;
                                CheckReportNode_Children(child);
                            }
                        }
                    }
                }
                else if (type_rn.CheckMode == CheckMode.All)
                {
                    // In All mode the parent and all siblings follow the changed node, so the
                    // whole group is either ticked or unticked together.
                    type_rn.Checked = node.Checked;

                    foreach (ReportNode child in type_rn.Nodes)
                    {
                        if (child != node)
                        {
                            child.Checked = node.Checked;
                            CheckReportNode_Children(child);
                        }
                    }
                }

                // After the parent changes, the same rule is applied one level up, so a change can
                // reach every ancestor group.
                CheckReportNode_ParentBrother(type_rn);
            }
        }

        /// <summary>
        /// 在某报表的选择状态改变后保存至ReportTree
        /// </summary>
        /// <param name="type">报表类型</param>
        /// <param name="parent">报表树节点</param>
        private void SaveReportNodeChecked(ReportType type, ReportNode parent)
        {
            // Saves each node's state under the report type and its Rdlc, walking the branch
            // parent first. Template copies share the template's Rdlc, so they are all saved under
            // the same key.
            ReportTree.SaveCheck(type, parent.Rdlc, parent.Checked);
            foreach (ReportNode node in parent.Nodes)
            {
                SaveReportNodeChecked(type, node);
            }
        }

        /// <summary>
        /// 报表选择事件
        /// </summary>
        private void tvwReport_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The first AfterSelect after the flag is cleared does nothing and only sets the flag;
            // later selections render without setting report parameters.
            if (foEnteredReportPage)
            {
                ShowReport(e.Node as ReportNode, false);
            }
            foEnteredReportPage = true;
        }

        private void ShowReport(ReportNode node, bool setParameter)
        {
            reportViewer.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);

            PageSettings pageSettings = new PageSettings();
            // PaperSize and Margins are in hundredths of an inch. Infeed reports use landscape A4
            // (11.69 by 8.27 in) with 0.59 in left and top margins; the others use portrait A4
            // with a 0.78 in top margin.
            if (node.Infeed)
            {
                pageSettings.PaperSize = new PaperSize("A4", 1169, 827);
                pageSettings.Margins = new Margins(59, 39, 59, 39);
            }
            else
            {
                pageSettings.PaperSize = new PaperSize("A4", 827, 1169);
                pageSettings.Margins = new Margins(39, 39, 78, 39);
            }

            reportViewer.SetPageSettings(pageSettings);

            // The embedded resource is cleared so the report loads from the file path set below.
            reportViewer.LocalReport.ReportEmbeddedResource = null;

            // For example, Rdlc "Fyhz" gives "<ReportDirection>\Fyhz.rdlc". For Gcyl reports the
            // file's gcyl format is reset with Hlws, converted to int, before the path is
            // assigned, so the viewer loads the file after it has been rewritten.
            string path = string.Format(@"{0}\{1}.rdlc", Global.ReportDirection, node.Rdlc);
            if (node.Gcyl)
            {
                Common.ResetRdlcFormat(path, "gcyl", (int)foBeDoc.Hlws);
            }
            reportViewer.LocalReport.ReportPath = path;

            if (setParameter)
            {
                SetReportParameters(reportViewer.LocalReport);
            }

            // The old sources are cleared, and the one source is named after node.Table. The
            // dataset in the RDLC file must have the same name, or the report finds no data.
            reportViewer.LocalReport.DataSources.Clear();
            reportViewer.LocalReport.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource(node.Table, ReportDs.Tables[node.Table]));

            reportViewer.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;

            // FillReportTable runs after the data source is attached and before RefreshReport,
            // which renders from whatever the source holds at that moment.
            FillReportTable(node);
            reportViewer.RefreshReport();
        }
        #endregion

        #endregion
    }
}
