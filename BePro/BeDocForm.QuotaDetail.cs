/*
 * Handles quota-related work on the document form: it searches quota databases by keyword into
 * lvwQuotaItem, copies and pastes whole quota rows through a clipboard held on the MDI parent, and
 * finds the active quota row in the catalogue tree. It also imports a spreadsheet budget into the
 * document's Separate and Quota tables, routes the grid's context menu, and drives the detail
 * DataGridView's edit rules, virtual values, colouring and custom painting. Grid row N of
 * grdSepQut maps to foBeDoc.SeparateQuotaTable.DefaultView[N - 1], because row 0 is the fixed
 * heading row. Most paths read and change the shared foBeDoc document, and some also use state on
 * the MainForm parent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using FlexCell;
using TelneLix;
using System.IO;
using System.Drawing;
namespace BePro
{
    internal partial class BeDocForm
    {
        #region 菜单、工具条事件

        #region 查询定额(QuotaImport)

        /// <summary>
        /// Opens QuotaFind seeded with the current cmbQuota value. On OK, it builds the list of
        /// database keys to search and fills lvwQuotaItem with every match from each of them.
        /// </summary>
        private void tsbQuotaFind_Click(object sender, EventArgs e)
        {
            using (QuotaFind frm = new QuotaFind((string)cmbQuota.SelectedValue))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    List<string> databases = new List<string>();
                    // In by-quota mode the combo value is cast to string and used as the single
                    // key. In the other mode it is cast to int and treated as a year, so the
                    // combo's value type must match the radio choice or the cast throws.
                    if (frm.rdbByQuota.Checked) databases.Add((string)frm.cmbQuotaYear.SelectedValue);
                    else
                    {
                        int year = (int)frm.cmbQuotaYear.SelectedValue;
                        // Every dictionary entry whose QuotaInfo.Year equals the chosen year adds
                        // its key, so one year can expand to several databases.
                        foreach (KeyValuePair<string, QuotaInfo> item in QuotaLib.QuotaInfoDictionary)
                        {
                            if (item.Value.Year == year)
                                databases.Add(item.Key);
                        }
                    }
                    // Clears the groups and items and resets the widths and the heading of column
                    // 3 before filling, so results from an earlier search never mix with these.
                    lvwQuotaItem.Groups.Clear();
                    lvwQuotaItem.Items.Clear();
                    lvwQuotaItem.Columns[0].Width = 45;
                    lvwQuotaItem.Columns[2].Width = 43;
                    lvwQuotaItem.Columns[3].Width = 60;
                    lvwQuotaItem.Columns[3].Text = "基价";

                    foreach (string db in databases)
                    {
                        ListViewGroup group = new ListViewGroup (db);
                        // Groups are attached only when more than one database is searched, so a
                        // single-database search shows a flat list.
                        if (databases.Count > 1) this.lvwQuotaItem.Groups.Add(group);
                        // Each Quota is created per database and disposed as soon as its search is
                        // done.
                        using (Quota quota = QuotaLib.CreateQuota(db))
                        {
                            List<BasicQuotaItem> items = quota.FindQuotaByWord(frm.txtFindText.Text);
                            foreach (BasicQuotaItem item in items)
                            {
                                QuotaViewItem viIt = new QuotaViewItem(item.Debh, db, QuotaViewItemType.Quota);
                                if (databases.Count > 1) viIt.Group = group;
                                viIt.SubItems.Add(item.Xmmc);
                                viIt.SubItems.Add(item.Dedw);
                                viIt.SubItems.Add(item.Dedj.ToString("f2"));
                                // The tooltip is Gznr alone, or Gznr plus a new line and Xmzs when
                                // Xmzs is non-empty.
                                viIt.ToolTipText = item.Gznr + (item.Xmzs.Length > 0 ? Environment.NewLine + item.Xmzs : "");
                                // Items with Isys set are drawn with a strikeout font.
                                if (item.Isys)
                                {
                                    viIt.Font = new Font("宋体", 9, FontStyle.Strikeout);
                                }
                                // Name carries Deid as text. FindQuotaInTree locates list items by
                                // this key through Items.Find.
                                viIt.Name = string.Format("{0}", item.Deid);
                                viIt.Xmzs = item.Xmzs;
                                this.lvwQuotaItem.Items.Add(viIt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The toolbar button and the context menu both reach the same routine.
        /// </summary>
        private void tsbFindQuotaInTree_Click(object sender, EventArgs e)
        {
            FindQuotaInTree();
        }
        #endregion

        #region Excel预算工程(XlsBudget)
        /// <summary>
        /// Delegates to XlsBudget, which the context menu also calls.
        /// </summary>
        private void tsbXlsBudget_Click(object sender, EventArgs e)
        {
            XlsBudget();
        }
        #endregion

        #region 子目操作与相关子程序
        /// <summary>
        /// 子目操作与相关子程序(复制、粘贴、查询子目、准换Excel表格进预算表)
        /// </summary>

        #region 复制整行子目至剪切板(CopyQuota)
        private void CopyQuota()
        {
            // Needs an active data row (row 0 is the heading), but the rows actually copied come
            // from the selection range, not from the active cell.
            if (grdSepQut.ActiveCell.Row > 0)
            {
                List<DataRow> qutRows = new List<DataRow>();
                for (int i = grdSepQut.Selection.FirstRow; i <= grdSepQut.Selection.LastRow; i++)
                {
                    // Grid row i maps to view index i - 1. GetSeparateQuotaDataRow resolves the
                    // view row to its underlying row, which can belong to either the Separate or
                    // the Quota table.
                    DataRowView drv = foBeDoc.SeparateQuotaTable.DefaultView[i - 1];
                    DataRow sqRow = foBeDoc.GetSeparateQuotaDataRow(drv);
                    // Only rows from the Quota table with a non-empty bh are kept, so section rows
                    // and blank quota rows in the selection are skipped.
                    if (sqRow.Table.TableName == "Quota" && (string)sqRow["bh"] != "")
                        qutRows.Add(sqRow);
                }
                // The clipboard lives on MainForm, so rows copied in one document form can be
                // pasted into another.
                QuotaClipBoard board = ((MainForm)MdiParent).global_QuotaClipBoard;
                foBeDoc.QuotaClipBoard_Copy(qutRows, board);
            }
        }
        #endregion

        #region 粘贴整行子目(PasteQuota)
        private void PasteQuota()
        {
            // The DogLegal check runs again on every paste and its result is cached in foDogLegal.
            // When it fails, a warning is shown and nothing is pasted.
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("      未发现本软件加密狗，请正确插入！", "提示", MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                return;
            }
            QuotaClipBoard board = ((MainForm)MdiParent).global_QuotaClipBoard;
            // An empty clipboard makes the paste do nothing, including not asking the question
            // below.
            if (board.QuotaEntryCollection.Count > 0)
            {
                DialogResult FolWk = System.Windows.Forms.MessageBox.Show("      粘贴子目时，是否复制「工程量」？ ", "询问",
                                    System.Windows.Forms.MessageBoxButtons.YesNo,
                                    System.Windows.Forms.MessageBoxIcon.Question);
                // A Yes answer makes QuotaClipBoard_Paste copy the quantities as well.
                bool copyFolWk = FolWk == System.Windows.Forms.DialogResult.Yes;
                DataRowView drv = null;
                // With the heading row active, drv stays null and QuotaClipBoard_Paste receives
                // null as the position.
                int i = grdSepQut.ActiveCell.Row;
                if (i > 0)
                {
                    drv = foBeDoc.SeparateQuotaTable.DefaultView[i - 1];
                }
                // dr is the row QuotaClipBoard_Paste returns. It is used below to find where the
                // pasted block landed in the grid.
                DataRow dr = foBeDoc.QuotaClipBoard_Paste(board, drv, copyFolWk);
                // Redraw is suspended while the row count and every row style are rebuilt, then
                // turned back on and refreshed once at the end.
                grdSepQut.AutoRedraw = false;
                // The grid row count is the view count plus one heading row. Every row is restyled
                // because the paste shifts all rows below it.
                this.grdSepQut.Rows = foBeDoc.SeparateQuotaTable.DefaultView.Count + 1;
                for (int j = 1; j < this.grdSepQut.Rows; j++) SetSepQutRowStyle(j);
                // Scans from the active row (at least 1) for the grid row holding dr, then selects
                // column 0 from that row down across the number of pasted entries. For example, 3
                // entries found at row 5 select rows 5 to 7.
                for (int j = Math.Max(i, 1); j < this.grdSepQut.Rows; j++)
                {
                    DataRowView sqdrv = foBeDoc.SeparateQuotaTable.DefaultView[j - 1];
                    DataRow sqdr = foBeDoc.GetSeparateQuotaDataRow(sqdrv);
                    if (sqdr == dr)
                    {
                        int lastOffset = board.QuotaEntryCollection.Count - 1;
                        grdSepQut.Range(j, 0, j + lastOffset, 0).SelectCells();
                    }
                }
                grdSepQut.AutoRedraw = true;
                grdSepQut.Refresh();
            }
        }
        #endregion

        #region 在树形子目库中查询子目(FindQuotaInTree)
        /// <summary>
        /// Works only when the active row is a Quota row with a non-empty bh. Its dedh must name a
        /// database that QuotaLib.IsExist accepts, and cmbQuota is switched to that database first.
        /// </summary>
        private void FindQuotaInTree()
        {
            int i = grdSepQut.ActiveCell.Row;
            if (i > 0)
            {
                DataRowView drv = foBeDoc.SeparateQuotaTable.DefaultView[i - 1];
                DataRow dr = foBeDoc.GetSeparateQuotaDataRow(drv);
                if (dr.Table.TableName == "Quota" && (string)dr["bh"] != "")
                {
                    string dedh = (string)dr["dedh"];
                    if (QuotaLib.IsExist(dedh))
                    {
                        this.cmbQuota.SelectedValue = dedh;
                        QuotaCatalogueNode node = null;
                        using (Quota quota = QuotaLib.CreateQuota(dedh))
                        {
                            int deml = (int)dr["mlid"];
                            // GetDemlPath returns a stack of catalogue ids that is popped in
                            // order. Each id is looked up in tvwQuotaCatalogue by node key,
                            // searching all levels.
                            Stack<int> path = quota.GetDemlPath(deml);
                            while (path.Count > 0)
                            {
                                deml = path.Pop();
                                TreeNode[] nodes = this.tvwQuotaCatalogue.Nodes.Find(string.Format("{0}", deml), true);
                                // When an id is not in the tree yet but an earlier one was found,
                                // that earlier node is passed to AddCatalogueNode and the search
                                // is retried. When the very first id is missing, node stays null
                                // and the walk stops.
                                if (nodes.Length > 0) node = nodes[0] as QuotaCatalogueNode;
                                else if (node != null)
                                {
                                    quota.AddCatalogueNode(node);
                                    nodes = this.tvwQuotaCatalogue.Nodes.Find(string.Format("{0}", deml), true);
                                    if (nodes.Length > 0) node = nodes[0] as QuotaCatalogueNode;
                                }
                                if (node == null) break;
                            }
                        }
                        // After the deepest node found is selected, lvwQuotaItem is searched for
                        // an item named by deid. The method returns only when one is found.
                        if (node != null)
                        {
                            this.tvwQuotaCatalogue.SelectedNode = node;
                            node.EnsureVisible();
                            int deid = (int)dr["deid"];
                            ListViewItem[] items = this.lvwQuotaItem.Items.Find(string.Format("{0}", deid), false);
                            if (items.Length > 0)
                            {
                                items[0].Selected = true;
                                items[0].EnsureVisible();
                                return;
                            }
                        }
                        // Reached both when no tree node was matched and when the list has no item
                        // for the deid.
                        MessageBox.Show("未在定额库中查找到指定的定额子目。", "消息",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }
        #endregion

        #region Excel预算工程(ImportXlsBudget)
        /// <summary>
        /// Excel预算工程
        /// </summary>
        private void XlsBudget()
        {
            // The current tscUnaddMothed index is kept in unaddMethod and written back at the end
            // of the method. While the import runs, index 3 is replaced by 0.
            int unaddMethod = ((MainForm)MdiParent).tscUnaddMothed.SelectedIndex;
            if (unaddMethod == 3)
            {
                ((MainForm)MdiParent).tscUnaddMothed.SelectedIndex = 0;
            }
            OpenFileDialog OpenFileDg = new OpenFileDialog();
            OpenFileDg.Filter = "电子表格(*.xls;*.xlsx)|*.xls;*.xlsx";
            OpenFileDg.FilterIndex = 1;
            OpenFileDg.Title = "选择文件";
            if (OpenFileDg.ShowDialog() == DialogResult.OK)
            {
                string filepath = OpenFileDg.FileName;
                try
                { 
                    // Opening the file for reading is only a probe. Any exception, whether a
                    // sharing conflict or any other open failure, is reported with the same in-use
                    // message and ends the import.
                    FileStream filetest = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                    filetest.Close();
                    filetest.Dispose();
                }
                catch
                {
                    MessageBox.Show("      此文件已被其它程序打开，请关闭后重试。", "占用提醒", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    return;
                }
                // This schema is handed to the ImportXlsBudget dialog, which fills rows into it.
                // Column names and types must match the reads in ImportExternalBudget.
                DataTable xlsData = new DataTable();
                xlsData.Columns.Add("xhao", typeof(int));
                xlsData.Columns.Add("debh", typeof(string));
                xlsData.Columns.Add("xmmc", typeof(string));
                xlsData.Columns.Add("dedw", typeof(string));
                xlsData.Columns.Add("gcyl", typeof(decimal));
                xlsData.Columns.Add("djje", typeof(decimal));
                xlsData.Columns.Add("djrg", typeof(decimal));
                xlsData.Columns.Add("djcl", typeof(decimal));
                xlsData.Columns.Add("djjx", typeof(decimal));
                xlsData.Columns.Add("hjje", typeof(decimal));
                xlsData.Columns.Add("hjrg", typeof(decimal));
                xlsData.Columns.Add("hjcl", typeof(decimal));
                xlsData.Columns.Add("hjjx", typeof(decimal));
                using (ImportXlsBudget dlg = new ImportXlsBudget(filepath, xlsData))
                {
                    dlg.ShowDialog();
                    if (dlg.DialogResult == DialogResult.OK)
                    {
                        // Replaces DBNull with "" for string columns and 0 for the others. This
                        // lets the later (string) and (decimal) casts in ImportExternalBudget read
                        // every cell.
                        foreach (DataRow dr in xlsData.Rows)
                        {
                            for (int i = 0; i < xlsData.Columns.Count; i++)
                            {
                                if (Convert.IsDBNull(dr[i]))
                                {
                                    if(xlsData.Columns[i].DataType == typeof(string))
                                        dr[i] = "";
                                    else
                                        dr[i] = 0;
                                }
                            }
                        }

                        // Deletes every current Separate row through DelSeparate. Together with
                        // the Other rows removed next, this makes the import replace the existing
                        // budget rather than add to it.
                        using (DataView dv = new DataView(foBeDoc.Ds.Tables["Separate"], "", "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dv)
                            {
                                foBeDoc.DelSeparate(drv.Row);
                            }
                        }
                        using (DataView dvother = new DataView(foBeDoc.Ds.Tables["Other"], "", "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView drv in dvother)
                            {
                                // Only Other rows with a non-empty blog are deleted. The rest are
                                // kept.
                                if ((string)drv["blog"] != "")
                                    foBeDoc.DelOther(drv.Row);
                            }
                        }
                        // The grid is cut back to the heading row before the import, and
                        // DrawSepQutGrid rebuilds it from the new data afterwards.
                        grdSepQut.Rows = 1;
                        int UnimportQuotaCount = ImportExternalBudget(xlsData);
                        DrawSepQutGrid();
                        if (grdSepQut.Rows > 1)
                        {
                            // When any data row exists, column 3 of the first data row is
                            // selected.
                            grdSepQut.Range(1, 3, 1, 3).SelectCells();
                        }
                        // Rows that could not be matched to a library item are counted by
                        // ImportExternalBudget and reported here. Their red colour comes from
                        // fclr.
                        if (UnimportQuotaCount > 0)
                        {
                            string Info = string.Format("    有 {0} 项子目没有正确导入，显示为红色，请手动输入。", UnimportQuotaCount);
                            MessageBox.Show(Info, "消息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }           
            }
            ((MainForm)MdiParent).tscUnaddMothed.SelectedIndex = unaddMethod;
        }

        /// <summary>
        /// 把外部Excel数据表源换成内部数据表源
        /// </summary>
        /// <param name="external">Excel数据表源</param>
        private int ImportExternalBudget(DataTable external)
        {
            // Walks the sheet rows in order. fbid is the current Separate id and zmid is the Quota
            // row after which the next one is added, so quotas keep the sheet's order within each
            // section.
            int count = 0;
            DataRow Fb = null;
            int fbid = 0;
            int zmid = 0;
            foreach (DataRow dr in external.Rows)
            {
                // A debh containing the section marker starts a new Separate after the current
                // one, named from xmmc. zmid is reset so the next quota becomes the first in that
                // section.
                if (((string)dr["debh"]).Contains("分部"))
                {
                    Fb = foBeDoc.AddSeparate(fbid);
                    Fb["mc"] = dr["xmmc"];
                    fbid = (int)Fb["fbid"];
                    zmid = 0;
                    continue;
                }
                // Quota rows that appear before any section marker get an unnamed Separate created
                // on demand.
                if (Fb == null)
                {
                    Fb = foBeDoc.AddSeparate(fbid);
                    fbid = (int)Fb["fbid"];
                    zmid = 0;
                }

                DataRow qutRow = foBeDoc.AddQuota(zmid, fbid);
                zmid = (int)qutRow["zmid"];
                qutRow["gcyl"] = dr["gcyl"];
                // Starts from the document's default database key. A bracketed tag in xmmc swaps
                // the key's first two characters for another prefix: with a key of "XX2017" and
                // "(装饰)" in the name, the key becomes "Zs2017". The key must be at least two
                // characters long.
                string dedh = foBeDoc.Dedh;
                string xmmc = (string)dr["xmmc"];
                // Full-width parentheses are normalised first, so tags written with either kind of
                // bracket match.
                xmmc = xmmc.Replace("（", "(");
                xmmc = xmmc.Replace("）", ")");
                if (xmmc.Contains("(土建)"))
                {
                    dedh = "Tj" + dedh.Substring (2);
                }
                else if (xmmc.Contains("(装饰)"))
                {
                    dedh = "Zs" + dedh.Substring(2);
                }
                else if (xmmc.Contains("(安装)"))
                {
                    dedh = "Az" + dedh.Substring(2);
                }
                else if (xmmc.Contains("(市政)"))
                {
                    dedh = "Sz" + dedh.Substring(2);
                }
                else if (xmmc.Contains("(园林)"))
                {
                    dedh = "Yl" + dedh.Substring(2);
                }
                string debh = (string)dr["debh"];
                // Strips the 换 and 调 markers from the code used for the lookup. An unmatched row
                // still shows the original debh.
                debh = debh.Replace("换", "");
                debh = debh.Replace("调", "");
                QuotaItem qutIt = null;
                using (Quota quota = QuotaLib.CreateQuota(dedh))
                {
                    // The lookup also depends on the document's Isss and Istd flags.
                    qutIt = quota.FindQuotaItem(debh, foBeDoc.Isss, foBeDoc.Istd);
                }
                // When no item is found, the raw code, name and unit are copied in and the row's
                // font colour is set to red as an ARGB value.
                if (qutIt == null)
                {
                    count++;
                    qutRow["bh"] = dr["debh"];
                    qutRow["mc"] = dr["xmmc"];
                    qutRow["dw"] = dr["dedw"];
                    qutRow["fclr"] = Color.Red.ToArgb();
                }
                else
                {
                    // When an item is found, InputQuotaItem fills the row from the library. The
                    // sheet's name then overwrites the library name.
                    foBeDoc.InputQuotaItem(qutRow, qutIt, Global.MyUnaddExecuteMethod);
                    qutRow["mc"] = dr["xmmc"];
                    // The sheet's prices replace the library ones only when its labour, material
                    // and machine unit values add up to non-zero. For example, 10 + 0 + 0 replaces
                    // them, while all zeros keep the library prices.
                    if ((decimal)dr["djrg"] + (decimal)dr["djcl"] + (decimal)dr["djjx"] != 0)
                    {
                        qutRow["dj"] = dr["djje"];
                        qutRow["hj"] = dr["hjje"];
                        qutRow["drgf"] = dr["djrg"];
                        qutRow["dclf"] = dr["djcl"];
                        qutRow["djxf"] = dr["djjx"];
                        qutRow["hrgf"] = dr["hjrg"];
                        qutRow["hclf"] = dr["hjcl"];
                        qutRow["hjxf"] = dr["hjjx"];
                    }
                }
            }
            // Every current Separate row gets gather set to true before foBeDoc.Gather runs.
            using (DataView dv = new DataView(foBeDoc.Ds.Tables["Separate"], "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    drv["gather"] = true;
                }
            }
            foBeDoc.Gather();
            return count;
        }
        #endregion
        

        /// <summary>
        /// 菜单项目点击事件
        /// </summary>
        private void cmsSeparateQuota_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            bool refreshEdit = false;
            cmsSeparateQuota.Close();
            switch (e.ClickedItem.Name)
            {
                case "cmiAddSeparate": tsbAddSeparate.PerformClick(); break;
                case "cmiAddQuota": tsbAddQuota.PerformClick(); break;
                case "cmiSepQutDelete": tsbSqDelete.PerformClick(); break;
                case "cmiSepQutRowUp": tsbSqRowUp.PerformClick(); break;
                case "cmiSepQutRowDn": tsbSqRowDn.PerformClick(); break;
                case "cmiSetAdjust": tsbSetAdjust.PerformClick(); break;
                case "cmiFindQuotaInTree": FindQuotaInTree(); break;
                case "cmiDorletorFormula":
                    // Builds a button-click event for column 5 of the active row and calls the
                    // grid's button handler directly.
                    Grid.ButtonClickEventArgs buttonArgs = new Grid.ButtonClickEventArgs(this.grdSepQut.ActiveCell.Row, 5);
                    SepQutGrid_ButtonClick(this.grdSepQut, buttonArgs);
                    break;
                case "cmiSaveAsUserQuota": tsbSaveAsUserQuota.PerformClick(); break;
                case "cmiCopyQuota": CopyQuota(); break;
                case "cmiPasteQuota": PasteQuota(); break;
                case "cmiFontColor": tsbFontColor.PerformClick(); break;
                case "cmiQuotaFind": tsbQuotaFind.PerformClick();refreshEdit = true; break;
                case "cmiZhfyInside":
                    // The note is shown every time before ZhfyInside runs, whatever the current
                    // setting.
                    string message = "　　2017定额的子目基价虽然默认包含综合费用（按基础费率计取的企业" +
                        "管理费和利润），但实际取费时仍然按分部分项汇总的人、材、机值重新计算各项" +
                        "费用，因此子目基价中无论是否包含综合费用都不影响工程造价。\n" +
                        "　　用户可根据自己需要选择包含或者排除。";
                    MessageBox.Show(message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    foBeDoc.ZhfyInside();
                    refreshEdit = true; 
                    break;
                case "cmiXlsBudget": XlsBudget();refreshEdit = true; break;
            }
            // After a find, ZhfyInside or an import, the active row is reselected at the column
            // stored in the menu's Tag. The Tag must hold an int whenever it is set.
            if (refreshEdit && cmsSeparateQuota.Tag != null)
            {
                int Col = (int)cmsSeparateQuota.Tag;
                int Row = this.grdSepQut.ActiveCell.Row;
                this.grdSepQut.Range(Row, Col, Row, Col).SelectCells () ;
            }
        }

        #endregion

        #region 工料明细
        /// <summary>
        /// Cancels editing of cells the row's kind does not allow. The checks run in priority
        /// order: iswz rows, then rows with a non-empty jsjs, then 计入其它, then 综合费用, then per-column
        /// rules.
        /// </summary>
        private void dgvDetail_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                DataRowView drv = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;
                
                if ((bool)drv["iswz"])
                {
                    // For iswz rows the method returns here either way. 人工 rows may edit only the
                    // name, unit, quantity and yssj columns.
                    if ((byte)drv["clbz"] == (byte)ParameterClbz.人工)
                    {
                        if (e.ColumnIndex != dgvDetail.Columns["dr_clmc"].Index  &&
                            e.ColumnIndex != dgvDetail.Columns["dr_cldw"].Index  &&
                            e.ColumnIndex != dgvDetail.Columns["dr_clyl"].Index  &&
                            e.ColumnIndex != dgvDetail.Columns["dr_yssj"].Index) 
                        e.Cancel = true;
                        return;
                    }
                    else if (e.ColumnIndex != dgvDetail.Columns["dr_clmc"].Index &&
                             e.ColumnIndex != dgvDetail.Columns["dr_cldw"].Index)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if ((string)drv["jsjs"] != "")
                {
                    // Rows with a non-empty jsjs may edit only the jsjs and quantity columns.
                    if (e.ColumnIndex != dgvDetail.Columns["dr_jsjs"].Index  &&
                        e.ColumnIndex != dgvDetail.Columns["dr_clyl"].Index)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if ((byte)drv["clbz"] == (byte)ParameterClbz.计入其它)
                {
                    // 计入其它 rows may edit only the quantity column.
                    if (e.ColumnIndex != dgvDetail.Columns["dr_clyl"].Index)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    // 综合费用 rows are fully read-only.
                    if ((byte)drv["clbz"] == (byte)ParameterClbz.综合费用)
                    {
                        e.Cancel = true;
                        return;
                    }                    
                    switch (dgvDetail.Columns[e.ColumnIndex].Name)
                    {
                        case "dr_cljg":
                            e.Cancel = (byte)drv["clbz"] == (byte)ParameterClbz.半成品 && (bool)drv["isrs"];
                            break;
                        case "dr_jsjs":
                            // Only rows with an empty jsjs reach this point, so this cancels every
                            // time.
                            e.Cancel = (string)drv["jsjs"] == "";
                            break;
                        case "dr_isrs":
                            // The isrs checkbox is editable only for 机械 and 半成品 rows.
                            e.Cancel = (byte)drv["clbz"] != (byte)ParameterClbz.机械 && 
                                       (byte)drv["clbz"] != (byte)ParameterClbz.半成品;
                            break;
                        case "dr_iszc":
                            // iszc is blocked for clbz values ordered below 机械, and for rows with
                            // isrs set. On 费用 band rows, the parent detail row (reached through
                            // the DetailResolve relation) must also have isrs set and must not be
                            // 机械.
                            e.Cancel = (byte)drv["clbz"] < (byte)ParameterClbz.机械 || (bool)drv["isrs"];
                            if (!e.Cancel && (byte)drv["band"] == (byte)DetailBlock.费用)
                            {
                                DataRow drResolve = foBeDoc.GetResolveRow((int)drv["id"]);
                                DataRow drDetail = drResolve.GetParentRow("DetailResolve");
                                e.Cancel = !(bool)drDetail["isrs"] || (byte)drDetail["clbz"] == (byte)ParameterClbz.机械;
                            }
                            break;
                        case "dr_yssj":
                            // yssj is blocked for 半成品 rows with isrs set and for all 机械 rows.
                            e.Cancel = (byte)drv["clbz"] == (byte)ParameterClbz.半成品 && (bool)drv["isrs"] ||
                                       (byte)drv["clbz"] == (byte)ParameterClbz.机械;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Supplies values for the unbound columns. dr_imag gets the expand or collapse image, and
        /// dr_clbz gets the category text.
        /// </summary>
        private void dgvDetail_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                DataRowView drv = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;
                if (dgvDetail.Columns[e.ColumnIndex].Name == "dr_imag")
                {
                    if ((bool)drv["have_tail"])
                    {
                        // Image 0 is used while the tail rows are hidden and image 1 while they
                        // are shown. Rows without a tail get a 1x1 bitmap, so the cell looks
                        // empty.
                        if ((bool)drv["clps_hide"]) e.Value = imlCollapseExpand.Images[0];
                        else e.Value = imlCollapseExpand.Images[1];
                    }
                    else e.Value = new Bitmap(1, 1); 
                }
                else if (dgvDetail.Columns[e.ColumnIndex].Name == "dr_clbz")
                {
                    // clbz values outside the listed members leave e.Value unset.
                    switch ((byte)drv["clbz"])
                    {
                        case (byte)ParameterClbz.人工: e.Value = "人工"; break;
                        case (byte)ParameterClbz.机械: e.Value = "机械"; break;
                        case (byte)ParameterClbz.材料: e.Value = "材料"; break;
                        case (byte)ParameterClbz.半成品: e.Value = "半成品"; break;
                        case (byte)ParameterClbz.计入其它: e.Value = "计入其它"; break;
                        case (byte)ParameterClbz.设备: e.Value = "设备"; break;
                        case (byte)ParameterClbz.综合费用: e.Value = "综合费用"; break;
                    }                  
                }
            }
        }

        /// <summary>
        /// Invalidating the row makes the formatting and post-paint colouring run again for the new
        /// value.
        /// </summary>
        private void dgvDetail_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1)
            {
                dgvDetail.InvalidateRow(e.RowIndex);
            }
        }
        /// <summary>
        /// For iswz rows, the price cell shows asterisks instead of the stored value.
        /// </summary>
        private void dgvDetail_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                DataRowView drv = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;

                if ((bool)drv["iswz"])
                {
                    if ( dgvDetail.Columns[e.ColumnIndex].Name == "dr_cljg")
                    { e.Value = "*****"; }
                }
            }
        }

        /// <summary>
        /// Commits any pending cell edit when focus leaves the grid.
        /// </summary>
        private void dgvDetail_Leave(object sender, EventArgs e)
        {
            dgvDetail.EndEdit();
        }

        #region 用不同颜色显示已修改的条目，表头1。

        /// <summary>
        /// Colours each cell red where the current value differs from the stored original values.
        /// 表头 rows compare the detail row, and all other rows compare the resolve row.
        /// </summary>
        private void dgvDetail_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            DataRowView drv = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;
            if ((byte)drv["band"] == (byte)DetailBlock.表头)
            {
                dgvDetail.Rows[e.RowIndex].DefaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
                
                Color normalColor = SystemColors.WindowText;
                // 计入其它 rows use a grey normal text colour instead of the window text colour.
                if ((byte)drv["clbz"] == (byte)ParameterClbz.计入其它)
                    normalColor = Color.LightSlateGray;
          
                // Only categories ordered below 综合费用 are compared. A row with no original values
                // is drawn brown as a whole.
                if ((byte)drv["clbz"] < (byte)ParameterClbz.综合费用)
                {
                    DataRow drDetail = foBeDoc.GetDetailRow((int)drv["id"]);
                    DetailOriginalValue orival = foBeDoc.GetDetailOriginalValue(drDetail);
                    if (orival != null)
                    {
                        dgvDetail["dr_clbh", e.RowIndex].Style.ForeColor = (string)drDetail["clbh"] == (string)orival.Clbh ? normalColor : Color.Red;
                        dgvDetail["dr_clmc", e.RowIndex].Style.ForeColor = (string)drDetail["clmc"] == (string)orival.Clmc ? normalColor : Color.Red;
                        dgvDetail["dr_cldw", e.RowIndex].Style.ForeColor = (string)drDetail["cldw"] == (string)orival.Cldw ? normalColor : Color.Red;
                        dgvDetail["dr_jsjs", e.RowIndex].Style.ForeColor = (string)drDetail["jsjs"] == (string)orival.Jsjs ? normalColor : Color.Red;
                        dgvDetail["dr_cljg", e.RowIndex].Style.ForeColor = (decimal)drDetail["cljg"] == (decimal)orival.Cljg ? normalColor : Color.Red;
                        dgvDetail["dr_clyl", e.RowIndex].Style.ForeColor = (decimal)drDetail["clyl"] == (decimal)orival.Clyl ? normalColor : Color.Red;
                        dgvDetail["dr_clbz", e.RowIndex].Style.ForeColor = (byte)drDetail["clbz"] == (byte)orival.Clbz ? normalColor : Color.Red;
                    }
                    else dgvDetail.Rows[e.RowIndex].DefaultCellStyle.ForeColor = Color.Brown;
                }
            }
            else // 表尾1(DetailBlock.费用) 
            {
                // 费用 rows get a grey background and always use the window text colour for
                // unchanged cells.
                dgvDetail.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Gainsboro;
                DataRow drExpense = foBeDoc.GetResolveRow((int)drv["id"]);
                DetailOriginalValue orival = foBeDoc.GetDetailOriginalValue(drExpense);
                if (orival != null)
                {
                    dgvDetail["dr_clbh", e.RowIndex].Style.ForeColor = (string)drExpense["clbh"] == orival.Clbh ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clmc", e.RowIndex].Style.ForeColor = (string)drExpense["clmc"] == orival.Clmc ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_cldw", e.RowIndex].Style.ForeColor = (string)drExpense["cldw"] == orival.Cldw ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_cljg", e.RowIndex].Style.ForeColor = (decimal)drExpense["cljg"] == orival.Cljg ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clyl", e.RowIndex].Style.ForeColor = (decimal)drExpense["clyl"] == orival.Clyl ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clbz", e.RowIndex].Style.ForeColor = (byte)drExpense["clbz"] == orival.Clbz ? SystemColors.WindowText : Color.Red;                    
                }               
            }         
        }
        #endregion

        #region 单元格按钮事件
        /// <summary>
        /// Handles clicks on the expand image and on the two checkbox columns.
        /// </summary>
        private void dgvDetail_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                switch (dgvDetail.Columns[e.ColumnIndex].Name)
                {
                    case "dr_imag":
                        {
                            DataRowView drv = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;
                            // Only 表头 rows that have tail rows toggle. The new clps_hide value is
                            // stored on the row itself, which also drives the image in
                            // CellValueNeeded.
                            if ((byte)drv["band"] == (byte)DetailBlock.表头 && (bool)drv["have_tail"])
                            {
                                bool hidden = !(bool)drv["clps_hide"];
                                drv["clps_hide"] = hidden;
                                if (hidden) // 隐藏
                                {
                                    // Hiding repeatedly deletes the next row while it shares this
                                    // row's dtxh. Each delete moves the following row up into the
                                    // same position, so the loop ends at the first row of another
                                    // group or at the grid's end.
                                    for (;;)
                                    {
                                        if (e.RowIndex + 1 < dgvDetail.Rows.Count &&
                                            (int)((DataRowView)dgvDetail.Rows[e.RowIndex + 1].DataBoundItem)["dtxh"] == (int)drv["dtxh"])
                                        {
                                            DataRowView drvtail = (DataRowView)dgvDetail.Rows[e.RowIndex + 1].DataBoundItem;
                                            drvtail.Delete();
                                        }
                                        else break;
                                    }
                                }
                                else // 展开
                                {
                                    // Showing asks foBeDoc.FillDtRsByResolve to add the tail rows
                                    // back for this row.
                                    foBeDoc.FillDtRsByResolve(drv.Row);
                                }
                            }
                        }
                        break;
                    case "dr_isrs":
                        // Commits the checkbox value immediately instead of when the cell is left.
                        // The row is redrawn because isrs changes how other cells in it are shown
                        // and what can be edited.
                        dgvDetail.CommitEdit(DataGridViewDataErrorContexts.Commit);
                        dgvDetail.InvalidateRow(e.RowIndex);
                        break;
                    case "dr_iszc":
                        // Commits iszc immediately in the same way, without redrawing the row.
                        dgvDetail.CommitEdit(DataGridViewDataErrorContexts.Commit);
                        break;
                }
                
            }
        }
        #endregion

        #region 表身下划线

        /// <summary>
        /// Paints the dr_imag cell of 费用 rows itself and sets Handled so the default painting is
        /// skipped.
        /// </summary>
        private void dgvDetail_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (dgvDetail.Columns["dr_imag"].Index == e.ColumnIndex && e.RowIndex >= 0)
            {
                DataRowView drv = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;
                if ((byte)drv["band"] == (byte)DetailBlock.费用)
                {
                    using (SolidBrush cellBackgroundBrush = new SolidBrush(Color.White))
                    {
                        e.Graphics.FillRectangle(cellBackgroundBrush, e.CellBounds);
                    }
                    using (Pen gridLinePen = new Pen(dgvDetail.GridColor))
                    {
                        using (Pen dottedPen = new Pen(dgvDetail.GridColor))
                        {
                            dottedPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                            e.Graphics.DrawLine(gridLinePen, e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Left, e.CellBounds.Bottom - 1);
                            e.Graphics.DrawLine(gridLinePen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                            e.Graphics.DrawLine(dottedPen, e.CellBounds.Right - 9, e.CellBounds.Bottom - 11, e.CellBounds.Right - 1, e.CellBounds.Bottom - 11);
                            // Without a tail the dotted line runs the full height. With a tail it
                            // stops 10 pixels above the bottom, and a solid bottom border closes
                            // the cell.
                            if (!(bool)drv["have_tail"])
                            {
                                e.Graphics.DrawLine(dottedPen, e.CellBounds.Right - 11, e.CellBounds.Top, e.CellBounds.Right - 11, e.CellBounds.Bottom);
                            }
                            else
                            {
                                e.Graphics.DrawLine(dottedPen, e.CellBounds.Right - 11, e.CellBounds.Top, e.CellBounds.Right - 11, e.CellBounds.Bottom - 10);
                                e.Graphics.DrawLine(gridLinePen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
        }
        #endregion

        #endregion
        #endregion
    }
}
