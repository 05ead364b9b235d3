/*
 * Handles the catalogue, guide and search panes of the project editing window and the bill grid
 * they feed. Double-clicks on list catalogue nodes, guide nodes and quota list entries look up an
 * item through ListBase, Quota or UserQuota. The item then goes to WriteListItem, WriteQuotaItem
 * or foLeDoc's detail input methods. The two writers reuse an empty row or add one, fill it, then
 * move the grid's current cell down to the quantity cell of the matching band. Entering a bill
 * row, either through the RowEnter handler or through those writers, runs SepLstQutRowEnter, which
 * sets toolbar buttons, swaps the right-hand tab pages by band and refreshes the detail panes.
 * Band values 0, 1 and 2 mark title, list and quota rows throughout, and foLeDoc holds the data
 * set every handler reads and writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using TelneLix;

namespace BelteVia
{
  /// <summary>
  /// 工程编辑窗口
  /// </summary>
  partial class LeDocForm : Form, IMessageFilter
  {
    #region 查询、筛选窗口

    /// <summary>
    /// 显示满足查询条件（或筛选）的人材机列表
    /// </summary>
    /// <param name="basicGljList"></param>
    /// <param name="dedh"></param>
    private void ShowGljList(List<BasicGlj> basicGljList, string dedh)
    {
      // Clearing groups and items first makes each call replace the previous result rather than
      // append to it.
      lvwQuotaItem.Groups.Clear();
      lvwQuotaItem.Items.Clear();

      // Column 3 is renamed to 单价 here because the same list view also holds quota and user quota
      // items, which the handlers below tell apart by QuotaViewItemType.
      lvwQuotaItem.Columns[0].Width = 45;
      lvwQuotaItem.Columns[2].Width = 43;
      lvwQuotaItem.Columns[3].Width = 60;

      lvwQuotaItem.Columns[3].Text = "单价";

      QuotaViewItem item;

      foreach (BasicGlj glj in basicGljList)
      {
        // Each item keeps the code as its Text and the dedh passed in, so the double-click handler
        // can later find the record again with FindGlj(item.Text) in that library.
        item = new QuotaViewItem(glj.Clbh, dedh, QuotaViewItemType.Glj);
        item.SubItems.Add(glj.Clmc);
        item.SubItems.Add(glj.Cldw);
        // Price column: for Iswz entries no price is shown and the text depends only on Clbz
        // ("*****" when it is 1, "?  " otherwise). Any other entry with a zero price shows "-  ",
        // and a nonzero price is formatted to two decimals, e.g. 7.5 becomes "7.50".
        if (glj.Iswz)
          item.SubItems.Add(glj.Clbz == 1 ? "*****" : "?  ");
        else if (glj.Cljg == 0)
          item.SubItems.Add("-  ");
        else
          item.SubItems.Add(string.Format("{0:F2}", glj.Cljg));


        lvwQuotaItem.Items.Add(item);
      }
    }

    /// <summary>
    /// 转到清单目录树
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tvwListCatalogue_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      // The cast requires every node in this tree to be a ListCatalogueNode. Only nodes of type
      // List are written; double-clicking any other node does nothing.
      ListCatalogueNode selectNode = (ListCatalogueNode)e.Node;

      if (selectNode.Type == ListCatalogueNodeType.List)
      {
        // The list base is opened from the document's Qdk for this one lookup and disposed right
        // after it. When ListItem returns null, nothing is written.
        using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
        {
          ListItem item = listBase.ListItem(selectNode.ID, selectNode.Qdbm);

          if (item != null)
          {
            WriteListItem(item);
          }
        }
      }
    }

    /// <summary>
    /// 转到指引树
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tvwGuide_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      // The exact type comparisons mean only these two node classes react; any other node in the
      // guide tree is ignored.
      if (e.Node.GetType()==typeof(GuideCkzmNode))
      {
        GuideCkzmNode ckzmNode = (GuideCkzmNode)e.Node;
        using (Quota quota = QuotaLib.CreateQuota(ckzmNode.Dedh))
        {
          // The lookup passes the document's Isss and Istd flags with the code, in the same way as
          // the quota list handlers, and a null result writes nothing.
          QuotaItem quotaItem = quota.FindQuotaItem(
            ckzmNode.Debh, foLeDoc.Isss, foLeDoc.Istd);
          if (quotaItem != null) WriteQuotaItem(quotaItem);
        }
      }
      else if (e.Node.GetType() == typeof(MeasureNode))
      {
        MeasureNode measureNode = e.Node as MeasureNode;
        // Measure nodes carry their item in Csxm and go straight to WriteListItem, whose type test
        // routes a MeasureItem to the two-argument InputListItem overload.
        WriteListItem(measureNode.Csxm);
      }
    }

    /// <summary>
    /// 在清单定额列表中转到指引
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lvwQuotaItem_DoubleClick(object sender, EventArgs e)
    {
      // Quota and user quota entries are written into the bill through WriteQuotaItem, while GLJ
      // entries go into the detail grid of the current quota instead.
      QuotaViewItem item = lvwQuotaItem.SelectedItems[0] as QuotaViewItem;

      switch (item.Type)
      {
        case QuotaViewItemType.Quota: 
          using (Quota quota = QuotaLib.CreateQuota(item.Dedh))
          {
            QuotaItem quotaItem = quota.FindQuotaItem(item.Text, foLeDoc.Isss, foLeDoc.Istd);
            if (quotaItem != null) WriteQuotaItem(quotaItem);
          }
          break;
        case QuotaViewItemType.UserQuota:
          // User quotas are read from a file that Global.UserQuotaFile resolves from the item's
          // dedh, and the lookup takes only the code.
          using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(item.Dedh)))
          {
            QuotaItem quotaItem = userQuota.FindQuotaItem(item.Text);
            if (quotaItem != null) WriteQuotaItem(quotaItem);
          }
          break;
        case QuotaViewItemType.Glj:
          // The quota library is disposed before the grid is touched, so only the found Glj object
          // is used afterwards.
          Glj glj = null;
          using (Quota quota = QuotaLib.CreateQuota(item.Dedh))
          {
            glj = quota.FindGlj(item.Text);
          }
          // The current detail row's band chooses the target: band 0 adds the glj through a detail
          // row and band 1 through a resolve row. Other bands change no data, but the row is still
          // repainted and focus still moves.
          DataRowView current = dgvDetail.CurrentRow.DataBoundItem as DataRowView;
          switch ((byte)current["band"])
          {
            case 0://定额行
              DataRow quota_row = foLeDoc.GetDetailRow((int)current["id"]);
              foLeDoc.InputGljToDetail(quota_row, glj);
              break;
            case 1://组价方式行
              DataRow resolve_row = foLeDoc.GetResolveRow((int)current["id"]);
              foLeDoc.InputGljToResolve(resolve_row, glj);
              break;
          }
          // After input the row is repainted and the cursor is placed on its dr_clyl cell, whose
          // number format ShowQuotaRelatedInfo sets from xjws.
          dgvDetail.InvalidateRow(dgvDetail.CurrentRow.Index);
          dgvDetail.CurrentCell = dgvDetail.CurrentRow.Cells["dr_clyl"];
          dgvDetail.Focus();
          break;
      }
    }

    /// <summary>
    /// 将清单项目写入工程文件
    /// </summary>
    /// <param name="item"></param>
    private void WriteListItem(BasicListItem item)
    {
      
      // Without a current bill row nothing is written.
      if (dgvSepLstQut.CurrentRow != null)
      {
        int rowidx = dgvSepLstQut.CurrentRow.Index;

        DataRowView row = (DataRowView)dgvSepLstQut.CurrentRow.DataBoundItem;
        // GetSlqDataRow maps the grid's view row to the document row behind it, and that row's
        // table name tells which kind of row is current.
        DataRow slqRow = foLeDoc.GetSlqDataRow(row);

        DataRow listRow = null;
        int qdid = 0, fbid = 0;
        // A Separate row supplies only fbid and leaves qdid at 0; any other row supplies qdid and
        // leaves fbid at 0. A List row with an empty bh is reused as the target instead of adding
        // a new list.
        if (slqRow.Table.TableName == "Separate")
        {
          fbid = (int)slqRow["fbid"];  //取所在分部ID
        }
        else
        {
          qdid = (int)slqRow["qdid"];  //取所在清单ID

          if (slqRow.Table.TableName == "List" && (string)slqRow["bh"] == "")
            listRow = slqRow;
        }

        //如果工程分部分项表没有清单，则加入一个
        if (listRow == null)
        {
          // The new list is added with the ids gathered above. rowidx moves one row down so the
          // cursor search below starts after the current grid row.
          listRow = foLeDoc.AddList(qdid, fbid);
          rowidx++;
        }

        // Exact type checks: a ListItem is written with true as the third argument, and a
        // MeasureItem uses the two-argument overload. Any other BasicListItem type writes nothing,
        // but the cursor still moves.
        if (item.GetType() == typeof(ListItem))
          foLeDoc.InputListItem(listRow, (ListItem)item, true);
        else if (item.GetType() == typeof(MeasureItem))
          foLeDoc.InputListItem(listRow, (MeasureItem)item);


        //当前光标移到工程量行
        DataRowView newRow = (DataRowView)dgvSepLstQut.Rows[rowidx].DataBoundItem;
        // The search walks down from rowidx to the first band 1 row. If it reaches the last grid
        // row first, the method returns without moving the cursor or focus. Example: from row 4 a
        // list is added, rowidx becomes 5, and the search stops at row 5 if that row is band 1.
        while ((byte)newRow["band"] != 1)
        {
          if (rowidx == dgvSepLstQut.Rows.Count - 1)
            return;
          rowidx++;
          newRow = (DataRowView)dgvSepLstQut.Rows[rowidx].DataBoundItem;
        }
        
        // slq_gcyl is the quantity cell, so the user can type the quantity of the written item
        // next.
        dgvSepLstQut.CurrentCell = dgvSepLstQut.Rows[rowidx].Cells["slq_gcyl"];
        dgvSepLstQut.InvalidateRow(rowidx);
        dgvSepLstQut.Focus();

        //首次追加时OnRowEnter不执行
        if (dgvSepLstQut.Rows[rowidx].DataBoundItem == row)
          SepLstQutRowEnter(row);
      }
    }

    /// <summary>
    /// 将定额项目写入工程文件
    /// </summary>
    /// <param name="quotaItem"></param>
    private void WriteQuotaItem(QuotaItem quotaItem)
    {
      // Without a current bill row nothing is written and no message is shown.
      if (dgvSepLstQut.CurrentRow != null)
      {
        int rowidx = dgvSepLstQut.CurrentRow.Index;

        DataRowView row = (DataRowView)dgvSepLstQut.CurrentRow.DataBoundItem;
        DataRow slqRow = foLeDoc.GetSlqDataRow(row);

        DataRow quotaRow = null;
        // On a Separate row neither branch below runs, so both ids stay 0 and a new quota is
        // always added.
        int qdid = 0, zmid = 0;
        // On a List row the target is the list's quota with zmxh 1, taken only when it is the
        // single match and its bh is empty. rowidx then steps one row down to it.
        if (slqRow.Table.TableName == "List")
        {
          qdid = (int)slqRow["qdid"];  //取所在清单ID

          // The filter reads like "qdid=12 And zmxh=1" and is applied to current rows only, so
          // deleted rows never match.
          string filter = string.Format("qdid={0} And zmxh=1", qdid);

          using (DataView view = new DataView(foLeDoc.Ds.Tables["Quota"], filter, string.Empty, DataViewRowState.CurrentRows))
          {
            if (view.Count == 1 && (string)view[0]["bh"] == "")
            {
              quotaRow = view[0].Row;
              rowidx++;
            }
          }
        }
        else if (slqRow.Table.TableName == "Quota")
        {
          // On a Quota row with an empty bh that row itself is reused. Otherwise the next sequence
          // number under the same list is tried: zmxh 3 gives the filter "qdid=12 And zmxh=4", and
          // that row is reused only if its bh is empty.
          zmid = (int)slqRow["zmid"];  //取所在子目ID

          if ((string)slqRow["bh"] == "")
            quotaRow = slqRow;
          else
          {
            //is add at next line if the next is empty
            string filter = string.Format("qdid={0} And zmxh={1}",
              (int)slqRow["qdid"], (short)slqRow["zmxh"] + 1);
            using (DataView view = new DataView(foLeDoc.Ds.Tables["Quota"], filter, string.Empty, DataViewRowState.CurrentRows))
            {
              if (view.Count == 1 && (string)view[0]["bh"] == "")
              {
                quotaRow = view[0].Row;
                rowidx++;
              }
            }
          }
        }

        //如果工程文件中没有子目，则加入一个
        if (quotaRow == null)
        {
          // When no empty row was found, a quota is added for the gathered ids and rowidx moves
          // down one row.
          quotaRow = foLeDoc.AddQuota(zmid, qdid);
          rowidx++;
        }

        // Only a null result from AddQuota leads to the message below.
        if (quotaRow  != null)
        {
          foLeDoc.InputQuotaItem(quotaRow, quotaItem, true, true);

          #region 增加智能补列工作
          // If the quota carries a Qdbh and its parent list row, reached through the ListQuota
          // relation, still has an empty bh, that list is filled by code from the list base. Here
          // -1 is passed as the id and false as the flag, unlike the catalogue double-click, which
          // passes the node's ID and true.
          if (!string.IsNullOrEmpty(quotaItem.Qdbh))
          {
            DataRow listRow = quotaRow.GetParentRow("ListQuota");
            if ((string)listRow["bh"] == "")
            {
              using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
              {
                ListItem listItem = listBase.ListItem(-1, quotaItem.Qdbh);
                foLeDoc.InputListItem(listRow, listItem, false);
              }
            }
          }
          #endregion //增加智能补列工作

          //当前光标移到工程量行
          DataRowView newRow = (DataRowView)dgvSepLstQut.Rows[rowidx].DataBoundItem;
          // The same downward search as in WriteListItem, but it stops at the first band 2 row.
          while ((byte)newRow["band"] != 2)
          {
            if (rowidx == dgvSepLstQut.Rows.Count - 1)
              return;
            rowidx++;
            newRow = (DataRowView)dgvSepLstQut.Rows[rowidx].DataBoundItem;
          }

          dgvSepLstQut.CurrentCell = dgvSepLstQut.Rows[rowidx].Cells["slq_gcyl"];
          dgvSepLstQut.InvalidateRow(rowidx);
          dgvSepLstQut.Focus();

          //首次追加时OnRowEnter不执行
          if (dgvSepLstQut.Rows[rowidx].DataBoundItem == row)
            SepLstQutRowEnter(row);
        }
        else
        {
          MessageBox.Show("请先在分部分项表中指定要写入定额的清单或子目。", "提示",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
    }
    #endregion //查询、筛选窗口

    #region 左区事件

    /// <summary>
    /// 在定额列表中显示选中项目的详细信息
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lvwQuotaItem_MouseClick(object sender, MouseEventArgs e)
    {
      // A right-click opens a modal preview of the selected quota or user quota entry. GLJ entries
      // find no quota item, so nothing opens for them.
      if (e.Button == MouseButtons.Right)
      {
        QuotaViewItem item = lvwQuotaItem.SelectedItems[0] as QuotaViewItem;

        QuotaItem quotaItem = null;
        if (item.Type == QuotaViewItemType.Quota)
        {
          using (Quota quota = QuotaLib.CreateQuota(item.Dedh))
          {
            quotaItem = quota.FindQuotaItem(item.Text, foLeDoc.Isss, foLeDoc.Istd);
          }
        }
        else if (item.Type == QuotaViewItemType.UserQuota)
        {
          using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(item.Dedh)))
          {
            quotaItem = userQuota.FindQuotaItem(item.Text);
          }
        }

        if (quotaItem != null)
        {
          using (QuotaPreview preview = new QuotaPreview(quotaItem))
          {
            preview.Left = Control.MousePosition.X;
            // The preview is placed at the pointer, 230 pixels above it.
            preview.Top = Control.MousePosition.Y - 230;
            preview.ShowDialog();
          }
        }

      }
    }

    /// <summary>
    /// 在指引树中显示选中项目的详细信息
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void tvwGuide_MouseClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // The node under the pointer is selected first, so the preview belongs to that node rather
        // than to the earlier selection.
        tvwGuide.SelectedNode = tvwGuide.GetNodeAt(e.X, e.Y);
        if (tvwGuide.SelectedNode != null && tvwGuide.SelectedNode.GetType() == typeof(GuideCkzmNode))
        {
          GuideCkzmNode node = tvwGuide.SelectedNode as GuideCkzmNode;
          using (Quota quota = QuotaLib.CreateQuota(node.Dedh))
          {
            QuotaItem quotaItem = quota.FindQuotaItem(node.Debh, foLeDoc.Isss, foLeDoc.Istd);
            if (quotaItem != null)
            {
              using (QuotaPreview preview = new QuotaPreview(quotaItem))
              {
                preview.Left = Control.MousePosition.X;
                preview.Top = Control.MousePosition.Y - 230;
                preview.ShowDialog();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// 在状态栏中显示项目名称
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lvwQuotaItem_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
      if (e.IsSelected)
      {
        // The status label shows the item's tooltip text with line breaks removed, so it fits on
        // one line. The parent window is expected to be a MainForm.
        MainForm parentForm = MdiParent as MainForm;
        parentForm.StatusLabel.Text = e.Item.ToolTipText.Replace(Environment.NewLine, "");
      }
    }
    #endregion //左区事件

    #region 用户定额删除

    /// <summary>
    /// 选中要删除的用户定额后按“Del”键
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lvwQuotaItem_KeyDown(object sender, KeyEventArgs e)
    {
      // Delete acts only on user quota entries, and only after a Yes on the warning. The code is
      // removed from the user quota file and the file is saved before the list item is removed. If
      // the code is no longer in the file, nothing changes and the entry stays in the list.
      if (e.KeyCode == Keys.Delete && lvwQuotaItem.SelectedItems.Count > 0)
      {
        QuotaViewItem item = lvwQuotaItem.SelectedItems[0] as QuotaViewItem;
        if (item.Type == QuotaViewItemType.UserQuota)
        {
          string msg = "是否确认要删除此项用户定额？ ";

          DialogResult result = MessageBox.Show(msg, "确认",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

          if (result == DialogResult.Yes)
          {
            using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(item.Dedh)))
            {
              if (userQuota.Exists(item.Text))
              {
                userQuota.Remove(item.Text);
                userQuota.Save();
                item.Remove();
              }
            }
          }
        }
      }
    }
    #endregion //用户定额删除

    #region 清单定额目录树区事件

    /// <summary>
    /// Right-clicking a catalogue node extracts its explanation to an HTML file in the temp
    /// directory and shows it modally. The file is deleted once the preview closes. An empty path
    /// means there is nothing to show.
    /// </summary>
    private void tvwQuotaCatalogue_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        tvwQuotaCatalogue.SelectedNode = e.Node;

        QuotaCatalogueNode node = e.Node as QuotaCatalogueNode;

        using (Quota quota = QuotaLib.CreateQuota(node.Dedh))
        {
          string htmlFile = quota.ExtractExplain(node.Mlid, Global.TempDirection);
          if (!htmlFile.Equals(""))
          {
            using (ExplainPreview preview = new ExplainPreview(htmlFile))
            {
              preview.Left = Control.MousePosition.X;
              preview.Top = Control.MousePosition.Y - 40;
              preview.ShowDialog();
            }
            if (File.Exists(htmlFile)) File.Delete(htmlFile);
          }
        }
      }
    }
    #endregion //清单定额目录树区事件

    #region SplitContainer 事件

    /// <summary>
    /// 分隔条被移动时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
    {
      // Each splitter move saves the current layout through LayoutLib.LayoutToXml.
      System.Windows.Forms.SplitContainer splitContainer = (System.Windows.Forms.SplitContainer)sender;
      LayoutLib.LayoutToXml(splitContainer);
    }
    #endregion 

    #region 异步读取分部分项显示列表学习指引

    /// <summary>
    /// 异步读取学习指引
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AsyncGuide_DoWork(object sender, DoWorkEventArgs e)
    {
      // Runs on the worker thread and touches no control. It only reads the list base and hands a
      // TreeNode back as the result. The argument must be a ListCatalogueNode: List nodes get the
      // guide tree for the document's Zydh, and all others get the measure tree.
      ListCatalogueNode node = (ListCatalogueNode)e.Argument;
      using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
      {
        if (node.Type == ListCatalogueNodeType.List)
          e.Result = listBase.GuideTree(node.ID, foLeDoc.Zydh);
        else
          e.Result = listBase.MeasureTree(node.ID);
      }
    }

    /// <summary>
    /// 读取学习指引完成
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AsyncGuide_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // The old guide is cleared even when the result is null. The nodes under the returned root
      // are moved into tvwGuide, and the root itself is not shown.
      tvwGuide.Nodes.Clear();
      TreeNode result = (TreeNode)e.Result;
      if (result != null)
      {
        foreach (TreeNode node in result.Nodes)
          tvwGuide.Nodes.Add(node);

        // The guide is expanded only when it has one top node and fewer than 20 nodes in total.
        // For example, one root with 12 descendants opens fully, while two roots stay collapsed.
        if (tvwGuide.Nodes.Count == 1 && tvwGuide.GetNodeCount(true) < 20)
          tvwGuide.ExpandAll();
      }
    }

    #endregion //异步读取学习指引

    #region “分部分项”表格事件

    /// <summary>
    /// 可以在编辑前检索行数据，以确定是否可编辑。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
      // Editing rules by band: title rows allow only slq_mc, slq_bh and slq_beiz. List rows gate
      // only slq_gcyl. Quota rows block slq_dj and gate slq_gcyl. All other columns of list and
      // quota rows stay editable.
      if (e.RowIndex >= 0)
      {
        DataRowView rowItem = dgvSepLstQut.Rows[e.RowIndex].DataBoundItem as DataRowView;
        switch ((byte)rowItem["band"])
        {
          case 0:   //项目标题行
            if (e.ColumnIndex == dgvSepLstQut.Columns["slq_mc"].Index
              || e.ColumnIndex == dgvSepLstQut.Columns["slq_bh"].Index
              || e.ColumnIndex == dgvSepLstQut.Columns["slq_beiz"].Index)
              ;
            else
              e.Cancel = true;
            break;
          case 1:     //清单汇总行
            if (e.ColumnIndex == dgvSepLstQut.Columns["slq_gcyl"].Index)
            {
              //修改工程量前先检查当前项下是否已两行及以上定额，有则阻止修改
              bool overflow = DogIllegalAndListRowsMore();
              
              // On a list row the quantity is also locked when tzxm is set.
              e.Cancel = overflow || (bool)rowItem["tzxm"];
            }
            break;
          case 2:    //定额行
            if (e.ColumnIndex == dgvSepLstQut.Columns["slq_dj"].Index)
              e.Cancel = true;
            else if (e.ColumnIndex == dgvSepLstQut.Columns["slq_gcyl"].Index)
            {
              //修改工程量前先检查当前项下是否已两行及以上定额，有则阻止修改
              e.Cancel = DogIllegalAndListRowsMore();
            }
            break;
        }
      }
    }

    /// <summary>
    /// 可以更改正在编辑的控件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
    {
      // The IME mode is changed only when Os_is_Win7 is set: it is turned off for the code and
      // quantity columns, and set to half-width on for the name, unit and remark columns.
      if (Global.Os_is_Win7 && e.Control is DataGridViewTextBoxEditingControl)
      {
        DataGridViewTextBoxEditingControl editingControl = e.Control as DataGridViewTextBoxEditingControl;
        string columnName=dgvSepLstQut.CurrentCell.OwningColumn.Name;
        if (columnName == "slq_bh" || columnName == "slq_gcyl")
          editingControl.ImeMode = ImeMode.Off;
        else if (columnName == "slq_mc" || columnName == "slq_dw" ||
          columnName == "slq_beiz")
          editingControl.ImeMode = ImeMode.OnHalf;
      }
    }

    /// <summary>
    /// 行绘制完成后发生
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
    {
      // The stored fclr integer is read as ARGB and its alpha is forced to 255. A value such as
      // 0x00FF0000 would otherwise be fully transparent red; here it becomes opaque red.
      if (e.RowIndex > -1)
      {
        DataRowView rowItem = dgvSepLstQut.Rows[e.RowIndex].DataBoundItem as DataRowView;

        //前景色
        dgvSepLstQut.Rows[e.RowIndex].DefaultCellStyle.ForeColor= Color.FromArgb(255, Color.FromArgb((Int32)rowItem["fclr"]));

        //背景色
        switch ((byte)rowItem["band"])
        {
          case 0:
            dgvSepLstQut.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.FromArgb(244, 155, 24);
            break;
          case 1:
            dgvSepLstQut.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.FromArgb(206, 206, 255);
            break;
          case 2:
            dgvSepLstQut.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
            break;
        }
        // Each row is resized to fit its content after it is painted.
        dgvSepLstQut.AutoResizeRow(e.RowIndex);
      }
    }

    /// <summary>
    /// 单元格显示其内容时发生
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
      if (e.RowIndex >= 0)
      {
        // Columns 1 and 3 are filled on demand from the table's DefaultView at the same index,
        // which relies on the grid rows following that view's order. Column 1 shows qdxh only on
        // list rows. Column 3 shows a label chosen by band and tzxm.
        DataView view = foLeDoc.SepLstQutTable.DefaultView;
        if (e.RowIndex < view.Count)
        {
          switch (e.ColumnIndex)
          {
            case 1://清单序号
              if ((byte)view[e.RowIndex]["band"] == 1)
                e.Value = (Int16)(view[e.RowIndex]["qdxh"]);
              break;
            case 3://行类别
              switch ((byte)view[e.RowIndex]["band"])
              {
                case 0:
                  e.Value = (bool)view[e.RowIndex]["tzxm"] ? "措施分部" : "清单分部";
                  break;
                case 1:
                  e.Value = (bool)view[e.RowIndex]["tzxm"] ? "措施" : "清单";
                  break;
                case 2:
                  e.Value = (bool)view[e.RowIndex]["tzxm"] ? "调整" : "子目";
                  break;
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// 行发生改变时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_RowEnter(object sender, DataGridViewCellEventArgs e)
    {
      // The handler is detached while it runs so that grid changes made by SepLstQutRowEnter
      // cannot raise it again, and it is reattached at the end.
      dgvSepLstQut.RowEnter -= new DataGridViewCellEventHandler(dgvSepLstQut_RowEnter);

      // Mono raises RowEnter after CurrentRow has moved, so the row entered last is kept: a row
      // other than it marks a real move; a repeat entry into the same row is ignored.
      DataRowView rowItem = dgvSepLstQut.Rows[e.RowIndex].DataBoundItem as DataRowView;
      if (rowItem != null && rowItem.Row != foSlqEnteredRow)
      {
        foSlqEnteredRow = rowItem.Row;
        SepLstQutRowEnter(rowItem);
      }

      dgvSepLstQut.RowEnter += new DataGridViewCellEventHandler(dgvSepLstQut_RowEnter);
    }

    //To overcome the auto correction problem from illegal numbers.
    private void dgvSepLstQut_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
      // Handling this event keeps the grid from showing its default error dialog when a cell value
      // cannot be stored.
      e.Cancel = false;
    }

    /// <summary>
    /// 鼠标进入单元格时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
    {
      // Tooltips are turned on only over slq_bh in rows whose type text is 子目 or 调整, which are the
      // band 2 labels produced in CellValueNeeded.
      if (e.RowIndex > 0 && e.ColumnIndex > -1)
      {
        string columnName = dgvSepLstQut.Columns[e.ColumnIndex].Name;
        string bandText = dgvSepLstQut["slq_band", e.RowIndex].Value as string;
        if (bandText == "子目" || bandText == "调整")
        {
          if (columnName == "slq_bh")
            dgvSepLstQut.ShowCellToolTips = true;
          else
            dgvSepLstQut.ShowCellToolTips = false;
        }
        else
          dgvSepLstQut.ShowCellToolTips = false;
      }
    }

    /// <summary>
    /// 单元格中显示指针悬停时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
    {
      // On quota rows the tooltip is the quota's dedh. When no quota row is found, the tooltip
      // text is left unchanged.
      if (e.RowIndex > -1 && e.ColumnIndex > -1 && dgvSepLstQut.Columns[e.ColumnIndex].Name == "slq_bh")
      {
        DataRowView rowItem = dgvSepLstQut.Rows[e.RowIndex].DataBoundItem as DataRowView;
        if ((byte)rowItem["band"] == 2)
        {
          DataRow quotaRow = foLeDoc.GetQuotaRow((int)rowItem["id"]);
          if(quotaRow!=null)
            e.ToolTipText = (string)quotaRow["dedh"];
        }
      }
    }

    /// <summary>
    /// 当单元格值更新时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dgvSepLstQut_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      // Repainting the row makes RowPostPaint recolour it and makes CellValueNeeded supply its
      // computed columns again.
      dgvSepLstQut.InvalidateRow(e.RowIndex);
    }
    #endregion //“分部分项”表格事件

    #region 右区事件

    #region 当前行变化

    /// <summary>
    /// 分部分项行发生改变时（包括添加空白行）
    /// </summary>
    /// <param name="row"></param>
    private void SepLstQutRowEnter(DataRowView row)
    {
      // These buttons are enabled for every row; the buttons below depend on the band.
      tsbAddList.Enabled = true;
      tsbSlqDelete.Enabled = true;
      tsbSlqRowUp.Enabled = true;
      tsbSlqRowDn.Enabled = true;
      tsbFontColor.Enabled = true;
      tsbCopyListQuota.Enabled = true;
      tsbAutoSetQuotaItem.Enabled = true;

      // For example, on a list row AddQuota, FindListInTree and PromoteQuota are enabled, while
      // SetAdjust, SaveAsUserQuota and FindQuotaInTree are disabled. SetAdjust is enabled only on
      // quota rows with tzxm set.
      tsbAddQuota.Enabled = (byte)row["band"] != 0;
      tsbSetAdjust.Enabled = (byte)row["band"] == 2 && (bool)row["tzxm"];
      tsbSaveAsUserQuota.Enabled = (byte)row["band"] == 2;
      tsbFindListInTree.Enabled = (byte)row["band"] != 0;
      tsbFindQuotaInTree.Enabled = (byte)row["band"] == 2;
      tsbPromoteQuota.Enabled = (byte)row["band"] != 0;
      switch ((byte)row["band"])
      {
        case 0: //项目行
          // Title rows drop the detail, cost and feature pages and keep the notes page. Their
          // details are shown directly, and no detail grid is given to SetDetailTool.
          if (tabProject.TabPages.Contains(tpgDetail))
            tabProject.TabPages.Remove(tpgDetail);
          if (tabProject.TabPages.Contains(tpgCost))
            tabProject.TabPages.Remove(tpgCost);
          if (tabProject.TabPages.Contains(tpgFeature))
            tabProject.TabPages.Remove(tpgFeature);
          if(!tabProject.TabPages.Contains(tpgNotes))
            tabProject.TabPages.Add(tpgNotes);

          DataRow slqRow = foLeDoc.GetSlqDataRow(row);
          ShowSlqDetailedValue(slqRow);

          SetDetailTool(null, null);
          break;
        case 1: //清单行
          if (tabProject.TabPages.Contains(tpgDetail))
            tabProject.TabPages.Remove(tpgDetail);
          if (tabProject.TabPages.Contains(tpgCost))
            tabProject.TabPages.Remove(tpgCost);

          // The feature page goes to position 0 and notes to position 1, so foList_DefaultTabIndex
          // refers to them in that order.
          if (!tabProject.TabPages.Contains(tpgFeature))
            tabProject.TabPages.Insert(0, tpgFeature);
          if (!tabProject.TabPages.Contains(tpgNotes))
            tabProject.TabPages.Insert(1, tpgNotes);

          tabProject.SelectTab(foList_DefaultTabIndex);

          int listId = (Int32)row["id"];
          dgvFeature.DataSource = foLeDoc.GetFeatureView(listId);

          DataRow listRow = foLeDoc.GetListRow(listId);
          if (listRow != null)
          {
            //工程内容、计算规则         
            string qdbm = (string)listRow["qdbm"];
            // The calculation rule stays empty when the list has no qdbm. The label then shows
            // only the gcnr text and an empty rule.
            string jsgz = string.Empty;
            if (!string.IsNullOrEmpty(qdbm))
            {
              using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
              {
                jsgz = listBase.GetJsgz(qdbm);
              }
            }
            lblJsgz.Text = string.Format("工程内容：\n    {0}\n\n计算规则：\n    {1}",
              listRow["gcnr"],jsgz);

            ShowSlqDetailedValue(listRow);
          }

          // The detail tool follows the default tab: the feature grid when it is tab 0, and none
          // otherwise.
          if (foList_DefaultTabIndex == 0)
            SetDetailTool(dgvFeature, dgvFeature.CurrentRow);
          else
            SetDetailTool(null, null);
          break;
        // Band 2 rows, and any other band value, take this branch.
        default: //定额行
          if (tabProject.TabPages.Contains(tpgFeature))
            tabProject.TabPages.Remove(tpgFeature);
          if (tabProject.TabPages.Contains(tpgNotes))
            tabProject.TabPages.Remove(tpgNotes);

          // Both branches end with the detail page before the cost page when both were missing. In
          // the second branch, cost is inserted at 0 and then detail at 0, which pushes cost to 1.
          if (foQuotaDefaultTabIndex == 0)
          {
            if (!tabProject.TabPages.Contains(tpgDetail))
              tabProject.TabPages.Insert(0, tpgDetail);
            if (!tabProject.TabPages.Contains(tpgCost))
              tabProject.TabPages.Insert(1, tpgCost);
          }
          else
          {
            if (!tabProject.TabPages.Contains(tpgCost))
              tabProject.TabPages.Insert(0, tpgCost);
            if (!tabProject.TabPages.Contains(tpgDetail))
              tabProject.TabPages.Insert(0, tpgDetail);
          }

          tabProject.SelectTab(foQuotaDefaultTabIndex);

          DataRow quota = foLeDoc.GetSlqDataRow(row);
          ShowQuotaRelatedInfo(quota);

          ShowSlqDetailedValue(quota);

          if (foQuotaDefaultTabIndex == 0)
            SetDetailTool(dgvDetail, dgvDetail.CurrentRow);
          else
            SetDetailTool(dgvCost, dgvCost.CurrentRow);
          break;
      }
      dgvSepLstQut.Focus();
    }

    /// <summary>
    /// 显示子目相关信息
    /// </summary>
    /// <param name="quota"></param>
    private void ShowQuotaRelatedInfo(DataRow quota)
    {
      // With a null quota nothing changes. The dr_jsjs column is shown only for tzxm rows, and the
      // quantity format gets as many decimal places as xjws holds, so an xjws of 3 gives three
      // decimals.
      if (quota != null)
      {
        //详细表
        dgvDetail.Columns["dr_jsjs"].Visible = (bool)quota["tzxm"];

        //量格式
        dgvDetail.Columns["dr_clyl"].DefaultCellStyle.Format =
          string.Format("0.{0};-0.{0};\\", new string('0', (byte)quota["xjws"]));

        foLeDoc.FillDtRsByDetail(quota);
        dgvDetail.Invalidate();

        //定额类型
        cmbZmlb.SelectedIndexChanged -= new EventHandler(ZmlbChanged);
        // The change handlers are detached while values are loaded from the row, so loading a
        // quota is not treated as a user edit. The rate and lock controls below use the same
        // pattern.
        cmbZmlb.SelectedIndex = (byte)quota["zmlb"];
        cmbZmlb.SelectedIndexChanged += new EventHandler(ZmlbChanged);
        // The quota type cannot be changed on tzxm rows.
        cmbZmlb.Enabled = !(bool)quota["tzxm"];

        //定额系数
        nudRgxs.ValueChanged -= new EventHandler(QuotaRateChanged);
        nudClxs.ValueChanged -= new EventHandler(QuotaRateChanged);
        nudJxxs.ValueChanged -= new EventHandler(QuotaRateChanged);
        nudRgxs.Value = (decimal)quota["rgxs"];
        nudClxs.Value = (decimal)quota["clxs"];
        nudJxxs.Value = (decimal)quota["jxxs"];
        nudRgxs.ValueChanged += new EventHandler(QuotaRateChanged);
        nudClxs.ValueChanged += new EventHandler(QuotaRateChanged);
        nudJxxs.ValueChanged += new EventHandler(QuotaRateChanged);

        //单价计算表
        dgvCost.DataSource = foLeDoc.GetCostView((Int32)quota["zmid"]);

        //锁定手动调整
        chkLockCost.CheckedChanged -= new EventHandler(LockCostChanged);
        chkLockCost.Checked = (bool)quota["sdqf"];
        chkLockCost.CheckedChanged += new EventHandler(LockCostChanged);
      }
    }

    /// <summary>
    /// 显示清单/子目详细值
    /// </summary>
    /// <param name="slq"></param>
    private void ShowSlqDetailedValue(DataRow slq)
    {
      if (slq != null)
      {
        // The multiplier stays 1 for list and title rows and for tzxm quota rows. Other quota rows
        // scale each value by their gcyl. Each key of foExInfoDict names a column and its value is
        // the label shown. Example: 1.235 times a gcyl of 2 gives 2.47, and a result of 0 shows
        // "——".
        decimal gcyl = 1;

        if (slq.Table.Equals(foLeDoc.Ds.Tables["Quota"]) && (!(bool)slq["tzxm"]))
        {
          gcyl = (decimal)slq["gcyl"];
        }

        lvwDetailedValue.Items.Clear();
        decimal workload;
        foreach (KeyValuePair<string, string> kvp in foExInfoDict)
        {
          workload = decimal.Round((decimal)slq[kvp.Key] * gcyl, 2, MidpointRounding.AwayFromZero);
          lvwDetailedValue.Items.Add(new ListViewItem(new string[] { 
            kvp.Value,workload== 0 ? "——" : string.Format("{0:F2}",workload)}));
        }
      }
    }
    #endregion //当前行变化

    #region 定额计算完毕事件处理
    /// <summary>
    /// 当定额计算完毕时
    /// </summary>
    /// <param name="quota"></param>
    private void foLeDoc_QuotaCalcCompleted(DataRow quota)
    {
      // Only the shown figures are refreshed, and only when the finished quota is the one being
      // shown; errors while refreshing are dropped so the calculation event does not fail. An
      // empty bill (the Excel import deletes all sections first) shows none.
      if (dgvSepLstQut.CurrentRow == null)
        return;
      // The detail values are refreshed only when the finished quota is the same DataRow object as
      // the one behind the current grid row.
      DataRowView row = (DataRowView)dgvSepLstQut.CurrentRow.DataBoundItem;
      DataRow slq = foLeDoc.GetSlqDataRow(row);
      if (slq == quota)
      {
        try
        {
          ShowSlqDetailedValue(quota);
        }
        catch { }
      }
    }
    #endregion //定额计算完毕事件
    #endregion //右区事件
  }
}
