/*
 * Drives the editable grid grdCmbOth, whose rows come from the DataView that CmbOthView returns
 * for the name of the selected tvwCombine node. FlexCell's text events do the data binding:
 * GetCellText reads each cell's text from the row on demand, and SetCellText parses edits back
 * into the same row. The "Other" and "Equip" views use a six-column layout. Every other view uses
 * a twelve-column layout driven by the byte column clbz, which SetCmbOthRowStyle turns into
 * per-row colors and locks. Grid row r always maps to view row r-1, because row 0 is the header.
 * Toolbar handlers change rows through foBeDoc, then redraw with DrawCmbOthGrid and reselect a
 * cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace BePro
{
    internal partial class BeDocForm : Form, IMessageFilter
    {

        /// <summary>
        /// Sets the colors, locks, underline and tooltip of one grid row from its DataRowView.
        /// CmbOthGrid_SetCellText calls this method, so the handler is detached at the start and
        /// attached again at the end; without the -= step, each call would add another subscription
        /// of the same handler.
        /// </summary>
        private void SetCmbOthRowStyle(DataView CmbOthView, int iRow) {
            grdCmbOth.SetCellText -= CmbOthGrid_SetCellText;
            // Skips the header row and any grid row past the end of the view; for example, grid
            // row 4 reads view index 3.
            if (iRow > 0 && iRow - 1 < CmbOthView.Count) {
                if (CmbOthView.Table.TableName == "Other" || CmbOthView.Table.TableName == "Equip") {
                    grdCmbOth.Range(iRow, 3, iRow, 5).ForeColor = Color.Blue;
                    grdCmbOth.Cell(iRow, 5).BackColor = Color.WhiteSmoke;
                    if (CmbOthView.Table.TableName == "Other") {
                        // A non-empty blog value underlines column 3 and locks it; an empty string
                        // leaves column 3 editable.
                        string blog = (string)CmbOthView[iRow - 1]["blog"];
                        grdCmbOth.Cell(iRow, 3).FontUnderline = (blog.Length > 0);
                        grdCmbOth.Cell(iRow, 3).Locked = (blog.Length > 0);
                    }
                }
                else {
                    grdCmbOth.Cell(iRow, 7).BackColor = Color.WhiteSmoke;
                    DataRowView dr = CmbOthView[iRow - 1];
                    byte clbz = (byte)dr["clbz"];
                    bool isjx = (bool)dr["isjx"];
                    bool iswz = (bool)dr["iswz"];
                    // True when scjg differs from cljg; this drives the blue text in columns 6-7
                    // and the lock on column 9 below.
                    bool cljg_ifDifferent = ((decimal)dr["scjg"] != (decimal)dr["cljg"]);
                    // iswz rows with clbz of 2 or 3 lock columns 2 to 11 outright, and none of the
                    // finer rules below apply to them.
                    if (iswz && clbz > 1)
						grdCmbOth.Range(iRow, 2, iRow, 11).Locked = true;
					else {
						grdCmbOth.Range(iRow, 6, iRow, 7).ForeColor = (cljg_ifDifferent) ? Color.Blue : Color.Black;
						grdCmbOth.Range(iRow, 2, iRow, 5).Locked = (clbz > 0);	//定额所带材料以及甲方材料不能修改
						grdCmbOth.Cell(iRow, 6).Locked = (clbz == 2);		//机械只可修改为‘机械中’
						// Worked case: clbz 3 with scjg equal to cljg gives false || false ||
						// false, so column 9 stays editable; clbz 0 or 2, or any price difference,
						// locks it.
						grdCmbOth.Cell(iRow, 9).Locked = (cljg_ifDifferent || clbz == 0 || clbz == 2);
						// Columns 10 and 11 are editable only for clbz 3; column 10 also needs
						// isjx to be false.
						grdCmbOth.Cell(iRow, 10).Locked = (clbz < 3) ? true : isjx;					//价格锁定后不能定为指导价
						grdCmbOth.Cell(iRow, 11).Locked = (clbz < 3);
					}
					// The average is recomputed through foBeDoc.CalcHjgrPrice every time such a
					// row is restyled, and it is shown only as the comment on column 5, never
					// stored in the row.
					if (iswz && clbz == 1) {	//意外收获:有了平均价，承包可以自行取舍
						decimal avgPrice = foBeDoc.CalcHjgrPrice(dr.Row);
						grdCmbOth.Cell(iRow, 5).Comment = string.Format("平均价格={0}元", avgPrice);
					}
                }
            }
            grdCmbOth.SetCellText += CmbOthGrid_SetCellText;
        }

        /// <summary>
        /// Supplies the display text for a cell on request, looking up the view again on every call
        /// from the selected node's name. A decimal value of zero shows as blank; quantities get
        /// three decimals and money gets two, so clyl 1.5 shows as "1.500" and cljg 12 as "12.00".
        /// </summary>
        private void CmbOthGrid_GetCellText(object Sender, FlexCell.Grid.GetCellTextEventArgs e) {
            if (e.Row > 0 && e.Col > 0) {
                decimal tmpdec;
                string sType = tvwCombine.SelectedNode.Name;
                DataView viewSource = CmbOthView(sType);
                if (e.Row - 1 < viewSource.Count) {
                    DataRowView drCmbOth = viewSource[e.Row - 1];
                    if (sType == "Other" || sType == "Equip") {
                        switch (e.Col) {
                        case 1:
                            e.Text = (string)drCmbOth["clmc"];
                            break;
                        case 2:
                            e.Text = (string)drCmbOth["cldw"];
                            break;
                        case 3:
                            tmpdec = (decimal)drCmbOth["clyl"];
                            e.Text = (tmpdec == (decimal)0) ? "" : string.Format("{0:F3}", tmpdec);
                            break;
                        case 4:
                            tmpdec = (decimal)drCmbOth["cljg"];
                            e.Text = (tmpdec == (decimal)0) ? "" : string.Format("{0:F2}", tmpdec);
                            break;
                        case 5:
                            tmpdec = (decimal)drCmbOth["hjje"];
                            e.Text = (tmpdec == (decimal)0) ? "" : string.Format("{0:F2}", tmpdec);
                            break;
                        case 6:
                            e.Text = (string)drCmbOth["beiz"];
                            break;
                        }
                        // Changed is set even when the column matched no case.
                        e.Changed = true;
                    }
					else {
                        switch (e.Col) {
                        case 1:
                            e.Text = (string)drCmbOth["clbs"];
                            break;
                        case 2:
                            e.Text = (string)drCmbOth["clmc"];
                            break;
                        case 3:
                            e.Text = (string)drCmbOth["cldw"];
                            break;
                        case 4:
                            tmpdec = (decimal)drCmbOth["clyl"];
                            e.Text = (tmpdec == (decimal)0) ? "" : string.Format("{0:F3}", tmpdec);
                            break;
                        case 5:
                            tmpdec = (decimal)drCmbOth["cljg"];
                            // A zero price shows "*****" only on iswz rows with clbz 1; any other
                            // zero price leaves e.Text as the grid passed it in.
                            if (tmpdec == (decimal)0) {
                                if ((bool)drCmbOth["iswz"] && (byte)drCmbOth["clbz"] == 1) {
                                    e.Text = "*****";
                                }
                            }
                            else {
                                e.Text = string.Format("{0:F2}", tmpdec);
                            }
                            break;
                        case 6:
                            tmpdec = (decimal)drCmbOth["scjg"];
                            if (tmpdec == (decimal)0) {
                                if ((bool)drCmbOth["iswz"] && (byte)drCmbOth["clbz"] == 1) {
                                    e.Text = "*****";
                                }
                            }
                            else {
                                e.Text = string.Format("{0:F2}", tmpdec);
                            }
                            break;
                        case 7:
                            tmpdec = (decimal)drCmbOth["caic"];
                            e.Text = (tmpdec == (decimal)0) ? "" : string.Format("{0:F2}", tmpdec);
                            break;
                        case 8:
                            // Only clbz values 0 to 3 have a label; any other value leaves the
                            // cell text unchanged.
                            switch ((byte)drCmbOth["clbz"]) {
                            case 0:
                                e.Text = "附加";
                                break;
                            case 1:
                                e.Text = "人工";
                                break;
                            case 2:
                                e.Text = "机械";
                                break;
                            case 3:
                                e.Text = "材料";
                                break;
                            }
                            break;
                        case 9:
                            // The flags are written as the strings "True" and "False", and
                            // CmbOthGrid_SetCellText compares against exactly "True" when it reads
                            // them back.
                            e.Text = (bool)drCmbOth["isdy"] ? "True" : "False";
                            break;
                        case 10:
                            e.Text = (bool)drCmbOth["iszc"] ? "True" : "False";
                            break;
                        case 11:
                            e.Text = (bool)drCmbOth["isjg"] ? "True" : "False";
                            break;
                        case 12:
                            e.Text = (string)drCmbOth["beiz"];
                            break;
                        }
                        e.Changed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes an edited cell back into its view row, using the same column layouts as
        /// CmbOthGrid_GetCellText. For numeric columns, empty input is stored as 0. Text that
        /// decimal.TryParse (current culture) rejects is dropped, so the row keeps its old value.
        /// </summary>
        private void CmbOthGrid_SetCellText(object Sender, FlexCell.Grid.SetCellTextEventArgs e) {
            if (e.Row > 0 && e.Col > 0) {
                string sType = tvwCombine.SelectedNode.Name;
                DataView viewSource = CmbOthView(sType);
                if (e.Row - 1 < viewSource.Count) {
                    decimal tmpPrice = 0;
                    DataRowView drCmbOth = viewSource[e.Row - 1];
                    string sInput;	//输入的字符串有效性检测
                    if (sType == "Other" || sType == "Equip") {
                        switch (e.Col) {
                        case 1:	//名称
                            drCmbOth["clmc"] = e.Text;
                            break;
                        case 2:	//单位
                            drCmbOth["cldw"] = e.Text;
                            break;
                        case 3:	//数量
                            sInput = string.IsNullOrEmpty(e.Text) ? "0" : e.Text;
                            if (decimal.TryParse(sInput, out tmpPrice)) {
                                drCmbOth["clyl"] = tmpPrice;
                            }
                            break;
                        case 4:	//单价
                            sInput = string.IsNullOrEmpty(e.Text) ? "0" : e.Text;
                            if (decimal.TryParse(sInput, out tmpPrice)) {
                                drCmbOth["cljg"] = tmpPrice;
                            }
                            break;
                        case 6:	//备注
                            drCmbOth["beiz"] = e.Text;
                            break;
                        }
                        // Column 5 (hjje) is never written here; refreshing it makes the grid ask
                        // CmbOthGrid_GetCellText for its text again after a quantity or price
                        // edit.
                        if (e.Col == 3 || e.Col == 4)
							grdCmbOth.Cell(e.Row, 5).Refresh();
                    }
					else {
                        switch (e.Col) {
                        case 2:	//名称
                            drCmbOth["clmc"] = e.Text;
                            break;
                        case 3:	//单位
                            drCmbOth["cldw"] = e.Text;
                            break;
                        case 4:	//数量
                            sInput = string.IsNullOrEmpty(e.Text) ? "0" : e.Text;
                            if (decimal.TryParse(sInput, out tmpPrice)) {
                                drCmbOth["clyl"] = tmpPrice;
                            }
                            break;
                        case 5:	//价格
                            sInput = string.IsNullOrEmpty(e.Text) ? "0" : e.Text;
                            if (decimal.TryParse(sInput, out tmpPrice)) {
                                drCmbOth["cljg"] = tmpPrice;
                            }
                            break;
                        case 6:	//实际价格
                            sInput = string.IsNullOrEmpty(e.Text) ? "0" : e.Text;
                            if (decimal.TryParse(sInput, out tmpPrice)) {
                                drCmbOth["scjg"] = tmpPrice;
                            }
                            break;
                        case 9:	//抵档
                            // Any text other than exactly "True" stores false.
                            drCmbOth["isdy"] = (e.Text == "True");
                            break;
                        case 10:	//暂存
                            drCmbOth["iszc"] = (e.Text == "True");
                            // In the "zc" view, toggling iszc redraws the whole grid. The focus
                            // then returns to column 10 on the same row, or on the last row if
                            // fewer rows remain; for example, editing row 5 when the grid now has
                            // 5 rows (header plus 4) selects row 4.
                            if (sType == "zc") {
                                DrawCmbOthGrid(tvwCombine.SelectedNode, false);
								int iRow = (e.Row < grdCmbOth.Rows) ? e.Row : (grdCmbOth.Rows - 1);
                                if (iRow > 0) {
                                    grdCmbOth.Range(iRow, 10, iRow, 10).SelectCells();
                                }
                            }
                            break;
                        case 11:	//价格锁定
                            drCmbOth["isjg"] = (e.Text == "True");
                            break;
                        case 12:	//备注
                            drCmbOth["beiz"] = e.Text;
                            break;
                        }
                        // Edits to columns 4-6 refresh columns 7 and 9 and restyle the row,
                        // because the colors and the column 9 lock depend on whether scjg equals
                        // cljg.
                        if (e.Col > 3 && e.Col < 7) {	//数量、单价变动
                            grdCmbOth.Cell(e.Row, 7).Refresh();
                            grdCmbOth.Cell(e.Row, 9).Refresh();
                            SetCmbOthRowStyle(viewSource, e.Row);
                        }
                    }
                }
            }
        }

        private void CmbOthGrid_RowColChange(object Sender, FlexCell.Grid.RowColChangeEventArgs e) {
            // The id column is cbid for the "Combine" table, qtid for "Other" and sbid for any
            // other table.
            DataView viewSource = CmbOthView(tvwCombine.SelectedNode.Name);
            string idName = (viewSource.Table.TableName == "Combine") ? "cbid" : (viewSource.Table.TableName == "Other") ? "qtid" : "sbid";
            string strSeek = "";
            string blogValue = "";
            // Starts at 1 so the header row disables row deletion; non-Combine rows use 0 below,
            // and Combine rows use their own clbz.
            byte clbz = 1;
            if (e.Row > 0) {
                DataRowView dr = viewSource[e.Row - 1];
                // The literal "(机械中)" marker is removed from clmc before the name is used as a
                // search term.
                strSeek = ((string)dr["clmc"]).Replace("(机械中)", "");
                clbz = (idName == "cbid") ? (byte)dr["clbz"] : (byte)0;
                blogValue = (idName != "sbid") ? (string)dr["blog"] : "";
                // A new lookup starts only when the search name differs from the current one; if
                // AsyncPrice is still busy, the query is dropped rather than queued, but the
                // history text is still refreshed.
                if (strSeek != txtSeekPrice.Text) {
                    string clbh = (idName == "cbid") ? (string)dr["clbh"] : "";
                    TelneLix.PriceLib.QueryArgs args = new TelneLix.PriceLib.QueryArgs(cmbPrice.Text, clbh, strSeek);
                    if (!AsyncPrice.IsBusy) {
                        AsyncPrice.RunWorkerAsync(args);
                    }
                    txtHistory.Text = TelneLix.HistoryPrice.ReadPrice(clbh);
                }
                // The selected tree node remembers the row's id and the current column as a Point
                // (X = id, Y = column).
                tvwCombine.SelectedNode.Tag = new Point((int)dr[idName], e.Col);
            }
            else {
                txtHistory.Text = "";
                lvwPrice.Items.Clear();
            }
            txtSeekPrice.Text = strSeek;
            // Only rows with clbz 0 can be deleted, which matches the filter in
            // tsbCombineRowDel_Click.
            tsbCombineRowDel.Enabled = (clbz == 0);
            tsbAntiLook.Enabled = (blogValue.Length > 0);
        }

        /// <summary>
        /// Refreshes the changed cell. In the twelve-column views, a change to column 6 of a clbz 3
        /// row that has a non-empty clbh saves scjg to TelneLix.HistoryPrice, but only when scjg
        /// differs from cljg.
        /// </summary>
        private void CmbOthGrid_CellChange(object Sender, FlexCell.Grid.CellChangeEventArgs e) {
            grdCmbOth.Cell(e.Row, e.Col).Refresh();
            string sType = tvwCombine.SelectedNode.Name;
            if (sType != "Other" && sType != "Equip") {
                if (e.Row > 0 && e.Col == 6) {	//实际价格变动，修改历史记录
                    DataView viewCmbOth = CmbOthView(sType);
                    DataRowView drCmbOth = viewCmbOth[e.Row - 1];
                    byte clbz = (byte)drCmbOth["clbz"];
					string gljbh = (string)drCmbOth["clbh"];
                    if (clbz == 3 && gljbh.Length > 0) {
                        decimal curSCJG = (decimal)drCmbOth["scjg"];
                        decimal curCLJG = (decimal)drCmbOth["cljg"];
                        if (curSCJG != curCLJG)
							TelneLix.HistoryPrice.SavePrice(gljbh, curSCJG);
					}
                }
            }
        }

        /// <summary>
        /// A click on a header cell selects row 1 of that column instead, provided at least one
        /// data row exists.
        /// </summary>
        private void CmbOthGrid_SelChange(object Sender, FlexCell.Grid.SelChangeEventArgs e) {
            if (grdCmbOth.MouseRow == 0 && grdCmbOth.MouseCol > 0 && grdCmbOth.Rows > 1) {
				grdCmbOth.Range(1, e.FirstCol, 1, e.FirstCol).SelectCells();
            }
        }

        private void CmbOthGrid_ColWidthChange(object Sender, FlexCell.Grid.ColWidthChangeEventArgs e) {
        }

        /// <summary>
        /// Delete is swallowed when more than one cell is selected. Return in column 4 of the
        /// six-column views jumps to column 6 on the same row. In the other views, Return in column
        /// 6 moves down one row unless that row is the last.
        /// </summary>
        private void CmbOthGrid_KeyDown(object Sender, KeyEventArgs e) {
            FlexCell.Grid grid = Sender as FlexCell.Grid;
            if (e.KeyCode == Keys.Delete) {
                FlexCell.Selection si = grid.Selection;
                if (si.FirstRow != si.LastRow || si.FirstCol != si.LastCol) {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.KeyCode == Keys.Return) {
                int iCol = grid.ActiveCell.Col;
                int iRow = grid.ActiveCell.Row;
                if (tvwCombine.SelectedNode.Name == "Other" || tvwCombine.SelectedNode.Name == "Equip") {
                    if (iCol == 4) {
                        grid.Range(iRow, 6, iRow, 6).SelectCells();
                        e.Handled = true;
                        return;
                    }
                }
				else if (iCol == 6 && iRow + 1 < grid.Rows) {
                    grid.Range(iRow + 1, iCol, iRow + 1, iCol).SelectCells();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// When a left-drag ends with more than one cell selected, the selection is replaced by
        /// column 0 over the same rows.
        /// </summary>
        private void CmbOthGrid_MouseUp(object Sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                FlexCell.Selection si = grdCmbOth.Selection;
                if (si.LastRow != si.FirstRow || si.LastCol != si.FirstCol) {
                    grdCmbOth.Range(si.FirstRow, 0, si.LastRow, 0).SelectCells();
                }
            }
        }

        /// <summary>
        /// A right-click selects the cell under the mouse and, in the twelve-column views, opens
        /// cmsCombine. The history item is enabled only when a non-zero stored price exists that
        /// differs from scjg. The remove item is enabled only when scjg differs from cljg.
        /// </summary>
        private void CmbOthGrid_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                int iRow = grdCmbOth.MouseRow;
                if (iRow > 0 && iRow < grdCmbOth.Rows) {
                    int iCol = grdCmbOth.MouseCol;
                    grdCmbOth.Range(iRow, iCol, iRow, iCol).SelectCells();
                    if (tvwCombine.SelectedNode.Name != "Other" && tvwCombine.SelectedNode.Name != "Equip") {
                        DataView viewSource = CmbOthView(tvwCombine.SelectedNode.Name);
                        DataRowView dr = viewSource[iRow - 1];
                        decimal hisPrice = TelneLix.HistoryPrice.ReadPrice((string)dr["clbh"], (decimal)dr["scjg"]);
                        ddiPriceHistory.Enabled = (hisPrice != 0 && hisPrice != (decimal)dr["scjg"]);
                        ddiPriceRemove.Enabled = ((decimal)dr["scjg"] != (decimal)dr["cljg"]);
                        cmsCombine.Show(Control.MousePosition.X, Control.MousePosition.Y);
                    }
                }
            }
        }

        /// <summary>
        /// In "Other" and "Equip", the active row is passed to foBeDoc (null when the header is
        /// active), and the row just below it is selected after the redraw: active row 3 selects
        /// row 4, and row 0 selects row 1. Other views append through AddCombineRow and select
        /// column 2 of the last grid row.
        /// </summary>
        private void tsbCombineRowAdd_Click(object sender, EventArgs e) {
            string sType = tvwCombine.SelectedNode.Name;
            if (sType == "Other" || sType == "Equip") {
                DataRow curRow = null;
                int iRow = grdCmbOth.ActiveCell.Row;
                if (iRow > 0) {
                    curRow = CmbOthView(sType)[iRow - 1].Row;
                }
                DataRow drNew = null;
                if (sType == "Other") {
                    drNew = foBeDoc.AddOther(curRow);
                }
                else {
                    drNew = foBeDoc.AddEquip(curRow);
                }
                if (drNew != null) {
                    DrawCmbOthGrid(tvwCombine.SelectedNode, false);
                    iRow++;
                    grdCmbOth.Range(iRow, 1, iRow, 1).SelectCells();
                }
            }
            else {
                DataRow drNew = foBeDoc.AddCombineRow();
                if (drNew != null) {
                    DrawCmbOthGrid(tvwCombine.SelectedNode, false);
                    int iRow = grdCmbOth.Rows - 1;
                    grdCmbOth.Range(iRow, 2, iRow, 2).SelectCells();
                }
            }
            grdCmbOth.Focus();
        }

        /// <summary>
        /// Collects the DataRowViews of every selected row before deleting any of them, so the
        /// deletions cannot shift the view indices being walked. Afterwards the grid is redrawn and
        /// selection goes to the first deleted row's position, or to the last row if the grid
        /// became shorter.
        /// </summary>
        private void tsbCombineRowDel_Click(object sender, EventArgs e) {
            string sType = tvwCombine.SelectedNode.Name;
            if (sType == "Other" || sType == "Equip") {
                List<DataRowView> lstDelRow = new List<DataRowView>();
                bool blogIfWithSub = false;
                int iStart = grdCmbOth.Selection.FirstRow;
                DataView viewSource = CmbOthView(tvwCombine.SelectedNode.Name);
                for (int i = iStart; i <= grdCmbOth.Selection.LastRow; i++) {
                    lstDelRow.Add(viewSource[i - 1]);
                    // Only "Other" rows are checked for a non-empty blog; one such row is enough
                    // to ask for confirmation, and answering No deletes nothing.
                    if (tvwCombine.SelectedNode.Name == "Other" && !blogIfWithSub) {
                        if ((string)viewSource[i - 1]["blog"] != "")
                            blogIfWithSub = true;
                    }
                }
                if (lstDelRow.Count > 0) {
                    if (blogIfWithSub) {
                        if (MessageBox.Show("        选择要删除的行包含有子目关联项（计入其它材料表的未计价材料），\r\n删除它将一并删除含量中对应的未计价项，确认要删除吗？", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) {
                            return;
                        }
                    }
                    // A single delegate is chosen once, so the loop below is the same for "Other"
                    // and "Equip".
                    OtherEquipDelRowHandler delHandler = foBeDoc.DelOther;
                    if (tvwCombine.SelectedNode.Name == "Equip") {
                        delHandler = foBeDoc.DelEquip;
                    }
                    foreach (DataRowView dr in lstDelRow) {
                        delHandler(dr.Row);
                    }
                    DrawCmbOthGrid(tvwCombine.SelectedNode, false);
                    int iRow = (iStart < grdCmbOth.Rows) ? iStart : grdCmbOth.Rows - 1;
                    grdCmbOth.Range(iRow, 1, iRow, 1).SelectCells();
                }
            }
            else {
                List<DataRowView> lstDelRow = new List<DataRowView>();
                int iStart = grdCmbOth.Selection.FirstRow;
                DataView viewSource = CmbOthView(tvwCombine.SelectedNode.Name);
                for (int i = iStart; i <= grdCmbOth.Selection.LastRow; i++) {
                    // Only rows with clbz 0 are collected; if none are selected, nothing is
                    // deleted and an information box is shown instead.
                    if ((byte)viewSource[i - 1]["clbz"] == 0) {
                        lstDelRow.Add(viewSource[i - 1]);
                    }
                }
                if (lstDelRow.Count > 0) {
                    foreach (DataRowView dr in lstDelRow) {
                        foBeDoc.DelCombineRow(dr.Row);
                    }
                    DrawCmbOthGrid(tvwCombine.SelectedNode, false);
                    int iRow = (iStart < grdCmbOth.Rows) ? iStart : grdCmbOth.Rows - 1;
                    grdCmbOth.Range(iRow, 2, iRow, 2).SelectCells();
                }
                else {
					MessageBox.Show("  选择删除的行中没有附加材料，此表中只有附加材料才能删除。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            grdCmbOth.Focus();
        }

        /// <summary>
        /// Moves the active "Other" or "Equip" row up one place through foBeDoc. On success, both
        /// swapped grid rows are refreshed across all data columns, and the selection follows the
        /// moved row in the same column. Other views ignore the button.
        /// </summary>
        private void tsbCombineRowUp_Click(object sender, EventArgs e) {
            string sType = tvwCombine.SelectedNode.Name;
            if (sType == "Other" || sType == "Equip") {
                int iRow = grdCmbOth.ActiveCell.Row;
                if (iRow > 0) {
                    int iCol = grdCmbOth.ActiveCell.Col;
                    // With the in-place editor open, the active cell is reselected before the row
                    // is moved.
                    if (grdCmbOth.EditorVisible) {
                        grdCmbOth.Range(iRow, iCol, iRow, iCol).SelectCells();
                    }
                    bool blsSuc = false;
                    DataRowView dr = CmbOthView(sType)[iRow - 1];
                    if (sType == "Other") {
                        blsSuc = foBeDoc.OtherRowMoveUp(dr.Row);
					}
					else {
                        blsSuc = foBeDoc.EquipRowMoveUp(dr.Row);
                    }
                    if (blsSuc) {
                        int iFocus = iRow - 1;
                        for (int i = 1; i < grdCmbOth.Cols; i++) {
                            grdCmbOth.Cell(iRow, i).Refresh();
                            grdCmbOth.Cell(iFocus, i).Refresh();
                        }
                        grdCmbOth.Range(iFocus, iCol, iFocus, iCol).SelectCells();
                    }
                }
            }
            grdCmbOth.Focus();
        }

        /// <summary>
        /// Mirrors tsbCombineRowUp_Click with the row below; foBeDoc's return value decides whether
        /// anything is refreshed.
        /// </summary>
        private void tsbCombineRowDn_Click(object sender, EventArgs e) {
            string sType = tvwCombine.SelectedNode.Name;
            if (sType == "Other" || sType == "Equip") {
                int iRow = grdCmbOth.ActiveCell.Row;
                if (iRow > 0) {
                    int iCol = grdCmbOth.ActiveCell.Col;
                    if (grdCmbOth.EditorVisible) {
                        grdCmbOth.Range(iRow, iCol, iRow, iCol).SelectCells();
                    }
                    bool blsSuc = false;
                    DataRowView dr = CmbOthView(sType)[iRow - 1];
                    if (tvwCombine.SelectedNode.Name == "Other") {
                        blsSuc = foBeDoc.OtherRowMoveDn(dr.Row);
					}
					else {
                        blsSuc = foBeDoc.EquipRowMoveDn(dr.Row);
                    }
                    if (blsSuc) {
                        int iFocus = iRow + 1;
                        for (int i = 1; i < grdCmbOth.Cols; i++) {
                            grdCmbOth.Cell(iRow, i).Refresh();
                            grdCmbOth.Cell(iFocus, i).Refresh();
                        }
                        grdCmbOth.Range(iFocus, iCol, iFocus, iCol).SelectCells();
                    }
                }
            }
            grdCmbOth.Focus();
        }

        /// <summary>
        /// Reordering applies only to the "Other" view; the grid is then redrawn with true as the
        /// second argument.
        /// </summary>
        private void tsbOrderByQuota_Click(object sender, EventArgs e) {
            TreeNode nodeCurrent = tvwCombine.SelectedNode;
            if (nodeCurrent.Name == "Other") {
                foBeDoc.OtherOrderByQuota();
                DrawCmbOthGrid(nodeCurrent, true);
            }
            grdCmbOth.Focus();
        }

        /// <summary>
        /// For a non-"Equip" row with a non-empty blog, opens AntiLook on that row and
        /// foBeDoc.SeparateQuotaTable. Only an OK result switches to tbpProject and positions on
        /// the entry the dialog returns.
        /// </summary>
        private void tsbAntiLook_Click(object sender, EventArgs e) {
            if (tvwCombine.SelectedNode.Name != "Equip") {
                if (grdCmbOth.ActiveCell.Row > 0) {
                    DataView viewSource = CmbOthView(tvwCombine.SelectedNode.Name);
                    DataRowView dr = viewSource[grdCmbOth.ActiveCell.Row - 1];
                    if ((string)dr["blog"] != "") {
                        using (AntiLook dlg = new AntiLook(dr.Row, foBeDoc.SeparateQuotaTable)) {
                            if (dlg.ShowDialog() == DialogResult.OK) {
                                tabBeDoc.SelectTab(tbpProject);
                                PositioningSq_Dr(dlg.Positioning_zmxh, dlg.Positioning_dtid);     
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Selects row positioning_zmxh in grdSepQut and scrolls so that row sits near the middle,
        /// with redraw suspended while moving. It then highlights in dgvDetail each entry listed in
        /// positioning_dtid: the first match becomes the current cell, and later matches are added
        /// by marking their cell selected.
        /// </summary>
        private void PositioningSq_Dr(int positioning_zmxh, string positioning_dtid) {
            FlexCell.Grid grid = grdSepQut;
            grid.AutoRedraw = false;
            grid.Range(positioning_zmxh, 0, positioning_zmxh, 0).SelectCells();
            // Worked example: height 400, header 20 and default row height 20 give 19 visible
            // rows, so target row 30 gets top row 30 - 9 = 21; target row 5 gives -4, which is
            // clamped to top row 1.
            int iVisbileCount = (grid.Height - grid.Row(0).Height) / grid.DefaultRowHeight;
            int iTopRow = positioning_zmxh - iVisbileCount / 2;
            if (iTopRow > 0) {
                grid.TopRow = iTopRow;
            }
            else {
                grid.TopRow = 1;
            }
            grid.AutoRedraw = true;
            grid.Refresh();
            bool blsFirstAch = true;
            foreach (string strId in positioning_dtid.Split(',')) {
                // Each comma-separated part must parse as an int; its sign chooses the lookup
                // path.
                int iId = Convert.ToInt32(strId);
                if (iId > 0) {
                    // DetailResolveTable is keyed on (type, id); positive ids are looked up with
                    // type 0.
                    DataRow drTarget = foBeDoc.DetailResolveTable.Rows.Find(new object[] { 0 /*type=0, qt_glf*/,  iId });
                    foreach (DataGridViewRow dgvRow in dgvDetail.Rows) {
                        DataRow dr = (dgvRow.DataBoundItem as DataRowView).Row;
                        if (dr == drTarget) {
                            if (blsFirstAch) {
                                dgvDetail.CurrentCell = dgvRow.Cells["dr_clmc"];
                                blsFirstAch = false;
								break;
                            }
                            dgvRow.Cells["dr_clmc"].Selected = true;
							break;
                        }
                    }
                }
                else {     //未计价材料，包含附属未计材料
                    // A non-positive id holds a Resolve row id as its absolute value. That Resolve
                    // row's dtid finds the type-0 parent, and the id itself is then looked up with
                    // type 1.
                    int dtrsId = Math.Abs(iId);
                    DataRow drBedocRs = foBeDoc.Ds.Tables["Resolve"].Rows.Find(dtrsId);
                    iId = (int)drBedocRs["dtid"];
                    DataRow drParent = foBeDoc.DetailResolveTable.Rows.Find(new object[] { 0 /*type=0, qt_glf*/, iId });
                    if ((bool)drParent["clps_hide"]) {
                        drParent["clps_hide"] = false;			//聚焦目标项隐藏时，强制显示并重新分解含量，避免无焦点情形
                        // The parent's resolved rows are refilled after un-hiding, so the type-1
                        // row can be found on the lookup that follows.
                        foBeDoc.FillDtRsByResolve(drParent);
                    }

                    drParent = foBeDoc.DetailResolveTable.Rows.Find(new object[] { 1 /*type=1, dt_rs*/, dtrsId });
                    foreach (DataGridViewRow dgvRow in dgvDetail.Rows) {
                        DataRow dr = (dgvRow.DataBoundItem as DataRowView).Row;
                        if (dr == drParent) {
                            if (blsFirstAch) {
                                dgvDetail.CurrentCell = dgvRow.Cells["dr_clmc"];
                                blsFirstAch = false;
                                break;
                            }
                            dgvRow.Cells["dr_clmc"].Selected = true;
                            break;
                        }
                    }
                }
            }
        }

        private void tsbLabourPrice_Click(object sender, EventArgs e) {
			// Only quota sets whose Year is from 2008 to 2016 inclusive run the rewrite; any other
			// year shows an information message and changes nothing.
			TelneLix.QuotaInfo quotaInfo = TelneLix.QuotaLib.QuotaInfoDictionary[foBeDoc.Dedh];
			if (quotaInfo.Year >= 2008 && quotaInfo.Year <= 2016) {
            // When the selection is not on the root node, it is moved to the root's first child
            // before the prices are rewritten and the grid is redrawn.
            if (tvwCombine.SelectedNode != tvwCombine.Nodes[0] && tvwCombine.Nodes[0].Nodes[0] != null) {
                tvwCombine.SelectedNode = tvwCombine.Nodes[0].Nodes[0];
            }
            foBeDoc.RewriteLabourPrice();
            DrawCmbOthGrid(tvwCombine.SelectedNode, true);
            grdCmbOth.Focus();
			} else {
				string c_msg = "这是2008系列定额专用的人工单价调整工具，不适用其他定额。\n2017定额人工费调整，请在取费中选择适当的人工费动态指数。";
				MessageBox.Show(c_msg, "消息", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
        }

        /// <summary>
        /// Runs a synchronous search with the price source in cmbPrice and the text in
        /// txtSeekPrice; the result table is disposed once ShowPrice has read it.
        /// </summary>
        private void btnSeekPrice_Click(object sender, EventArgs e) {
            lvwPrice.Items.Clear();
            using (DataTable tblSeek = TelneLix.PriceLib.SeekPrice(cmbPrice.Text, txtSeekPrice.Text)) {
                ShowPrice(tblSeek);
            }
        }

        /// <summary>
        /// Replaces Program.ErxClipboard with one Erx per selected grid row. When the selection
        /// starts on the header row, the clipboard is left untouched.
        /// </summary>
        private void tsbGljCopy_Click(object sender, EventArgs e) {	//拷贝当前工料机
            FlexCell.Selection selectRange = grdCmbOth.Selection;
            if (selectRange.FirstRow > 0) {
                Program.ErxClipboard.Clear();
                DataView viewCmbOth = CmbOthView(tvwCombine.SelectedNode.Name);
                // clbs is copied into Clbh only when the view's table has that column; otherwise
                // Clbh keeps the value the Erx constructor set.
                bool blsValidClbs = viewCmbOth.Table.Columns.Contains("clbs");
                for (int i = selectRange.FirstRow; i <= selectRange.LastRow; i++) {
                    DataRow drCmbOth = viewCmbOth[i - 1].Row;
                    TelneLix.Erx er = new TelneLix.Erx("");
                    if (blsValidClbs)
						er.Clbh = (string)drCmbOth["clbs"];
					er.Clmc = (string)drCmbOth["clmc"];
                    er.Cldw = (string)drCmbOth["cldw"];
                    er.Cljg = (decimal)drCmbOth["cljg"];
                    er.Clyl = (decimal)drCmbOth["clyl"];
                    Program.ErxClipboard.Add(er);
                }
            }
        }
    }
}
