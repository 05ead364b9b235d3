/*
 * Event handlers for the materials grid and the cost summary page of the form. The FlexCell grid
 * grdCombine holds no data of its own: GetCellText reads each cell from the DataView that
 * foLeDoc.GetCombineView returns for the selected tvwCombine node, and SetCellText writes edits
 * back to that view. Selecting a row starts a background price query and shows that material's
 * stored history price. Price menus change the scjg column from history or from cljg. In
 * whole-project mode, changed rows are written back into every unit file listed by foManager, and
 * the totals are gathered again. The summary page places a small button over the current
 * dgvCollect cell to open the formula dialog or a pick list.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Collections.Generic;
using FlexCell;
using TelneLix;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.Util;
using NPOI.XSSF.UserModel;

namespace BelteVia
{
	internal partial class LeDocForm : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter
	{
		#region 控件事件处理程序
		/// <summary>
		/// Fills each cell on demand from the selected node's view. Grid row r maps to view row r-1
		/// because row 0 is the title row, so grid row 3 shows dv[2]. Rows past the end of the
		/// view, the title row and column 0 are left to the grid.
		/// </summary>
		private void CombineGrid_GetCellText(object Sender, FlexCell.Grid.GetCellTextEventArgs e)
		{
			if (e.Row > 0 && e.Col > 0) //排除标题行和序号列
			{
				decimal dm;
				string key = tvwCombine.SelectedNode.Name;
				DataView dv = foLeDoc.GetCombineView(key);
				// After a filter change the view can hold fewer rows than the grid still shows, so
				// rows past its end are skipped.
				if (e.Row - 1 < dv.Count)
				{
					DataRowView drv = dv[e.Row - 1];
					switch (e.Col)
					{
						case 1: //评*** -(1) 
							e.Text = (bool)drv["ispb"] ? "True" : "False";
							break;
						case 2: //编号***
							e.Text = (string)drv["clbh"];
							break;
						case 3: //名称***
							e.Text = (string)drv["clmc"];
							break;
						case 4: //单位***
							e.Text = (string)drv["cldw"];
							break;
						case 5: //量***
							dm = (decimal)drv["clyl"];
							// A zero quantity shows as an empty cell; 1.5 shows as "1.500".
							e.Text = dm == 0M ? "" : string.Format("{0:F3}", dm);
							break;
						case 6: //市场价***
							dm = (decimal)drv["cljg"];
							// A zero price shows as the mask text only when iswz is true and clbz
							// is 1; otherwise the cell stays empty.
							if (dm == 0M)
							{
								if ((bool)drv["iswz"] && (byte)drv["clbz"] == 1)
								{
									e.Text = "*****";
								}
							}
							else
							{
								e.Text = string.Format("{0:F2}", dm);
							}
							break;
						case 7: //实用价***
							dm = (decimal)drv["scjg"];
							if (dm == 0M)
							{
								if ((bool)drv["iswz"] && (byte)drv["clbz"] == 1)
								{
									e.Text = "*****";
								}
							}
							else
							{
								e.Text = string.Format("{0:F2}", dm);
							}
							break;
						case 8: //合价***
							// For rows that meet the same mask condition and have no scjg, the
							// total comes from CalcHjgrTotal instead of the stored schj value.
							if ((byte)drv["clbz"] == 1 && (bool)drv["iswz"] && (decimal)drv["scjg"] == 0M)
							{
								dm = (foLeDoc.CalcHjgrTotal(drv.Row));
							}
							else
							{
								dm = (decimal)drv["schj"];
							}
							e.Text = dm == 0M ? "" : string.Format("{0:F2}", dm);
							break;
						case 9: //作 -(2)***
							e.Text = (bool)drv["iszc"] ? "True" : "False";
							break;
						case 10: //作-(3)***
							e.Text = (bool)drv["iszg"] ? "True" : "False";
							break;
						case 11: //作-(4)***
							e.Text = (bool)drv["isjg"] ? "True" : "False";
							break;
						case 12: //含量***
							dm = (decimal)drv["jgyl"];
							e.Text = dm == 0M ? "" : string.Format("{0:F3}", dm);
							break;
						case 13: //厂家***
							e.Text = (string)drv["cj"];
							break;
						case 14: //产地***
							e.Text = (string)drv["cd"];
							break;
						case 15: //注***
							e.Text = (string)drv["beiz"];
							break;
					}
					// Tells FlexCell to use the supplied text in place of its own cell value.
					e.Changed = true;
				}
			}
		}

		/// <summary>
		/// Writes an edited cell back to the same DataView row that GetCellText read. Columns
		/// missing from the switch (name, unit, quantity, cljg, total) are never written here.
		/// </summary>
		private void CombineGrid_SetCellText(object Sender, FlexCell.Grid.SetCellTextEventArgs e)
		{
			if (e.Row > 0 && e.Col > 0) //排除标题行和序号列
			{
				TreeNode tvnSelect = tvwCombine.SelectedNode;
				DataView dv = foLeDoc.GetCombineView(tvnSelect.Name);
				if (e.Row - 1 < dv.Count)
				{
					string strValue;
					decimal dm = 0;
					DataRowView drv = dv[e.Row - 1];
					switch (e.Col)
					{
						case 1://差
							drv["ispb"] = e.Text == "True";
							// A row shown under the "dy" node can leave that node's filtered view
							// once its flag changes, so the grid is redrawn.
							if (tvnSelect.Name == "dy")
							{
								DrawCombineGrid(tvnSelect, false);
								// Keeps the cursor on the same grid row, or on the new last row if
								// the redraw shortened the grid. For example, after editing row 5
								// the redraw may leave 5 rows, header included; the cursor then
								// moves to row 4. Row 0 is the header, so the cursor is not set
								// when only the header remains.
								int row = e.Row < grdCombine.Rows ? e.Row : grdCombine.Rows - 1;
								if (row > 0)
								{
									grdCombine.Range(row, 1, row, 1).SelectCells();
								}
							}
							break;
						case 2: //编号
							drv["clbh"] = e.Text;
							break;
						case 7: //市场价
							// An empty cell is read as 0. Text that will not parse leaves the old
							// price unchanged.
							strValue = (e.Text == null || e.Text.Length == 0) ? "0" : e.Text;
							if (decimal.TryParse(strValue, out dm))
							{
								drv["scjg"] = dm;
							}
							break;
						case 9: //作-定
							drv["iszc"] = e.Text == "True";
							if (tvnSelect.Name == "zc")
							{
								DrawCombineGrid(tvnSelect, false);
								int row = e.Row < grdCombine.Rows ? e.Row : grdCombine.Rows - 1;
								if (row > 0)
								{
									grdCombine.Range(row, 9, row, 9).SelectCells();
								}
							}
							break;
						case 10: //作-产
							drv["iszg"] = e.Text == "True";
							if (tvnSelect.Name == "zg")
							{
								DrawCombineGrid(tvnSelect, false);
								int row = e.Row < grdCombine.Rows ? e.Row : grdCombine.Rows - 1;
								if (row > 0)
								{
									grdCombine.Range(row, 10, row, 10).SelectCells();
								}
							}
							break;
						case 11: //作-计
							drv["isjg"] = e.Text == "True";
							if (tvnSelect.Name == "jg")
							{
								DrawCombineGrid(tvnSelect, false);
								int row = e.Row < grdCombine.Rows ? e.Row : grdCombine.Rows - 1;
								if (row > 0)
								{
									grdCombine.Range(row, 11, row, 11).SelectCells();
								}
							}
							break;
						case 12: //含量
							strValue = (e.Text == null || e.Text.Length == 0) ? "0" : e.Text;
							if (decimal.TryParse(strValue, out dm))
							{
								drv["jgyl"] = dm;
							}
							break;
						case 13: //厂家
							drv["cj"] = e.Text;
							break;
						case 14: //产地
							drv["cd"] = e.Text;
							break;
						case 15: //注
							drv["beiz"] = e.Text;
							break;
					}
					// Column 8 is computed from scjg, so it is refreshed and the row style updated
					// after a price edit.
					if (e.Col == 7)
					{
						grdCombine.Cell(e.Row, 8).Refresh();
						SetCombineRowStyle(dv, e.Row);
					}
				}
			}
		}

		/// <summary>
		/// Runs when the active row changes. It starts a library price search for the row's
		/// material name, shows the stored history price, and records the row id and column on the
		/// node's Tag.
		/// </summary>
		private void CombineGrid_RowColChange(object Sender, FlexCell.Grid.RowColChangeEventArgs e)
		{
			DataView dv = foLeDoc.GetCombineView(tvwCombine.SelectedNode.Name);
			string strPrice = "";
			string blog = "";
			if (e.Row > 0)
			{
				DataRowView drv = dv[e.Row - 1];
				// A fixed marker is removed from the material name before it is used as the search
				// key.
				strPrice = ((string)drv["clmc"]).Replace("(机械中)", "");
				blog = (string)drv["blog"];
				// The search runs only when the name differs from the one already in txtSeekPrice.
				// Moving within one row, or between rows of the same material, starts no new
				// query.
				if (strPrice != txtSeekPrice.Text)
				{
					string clbh = (string)drv["clbh"];
					PriceLib.QueryArgs args = new PriceLib.QueryArgs(cmbPrice.Text, clbh, strPrice);
					// If a query is still running the new request is dropped, not queued. The
					// history text box is updated either way.
					if (!AsyncPrice.IsBusy)
					{
						AsyncPrice.RunWorkerAsync(args);
					}
					txtHistory.Text = HistoryPrice.ReadPrice(clbh);
				}
				// Saves the row's cbid and the column on the selected node, so the position
				// belongs to that node.
				tvwCombine.SelectedNode.Tag = new Point((int)drv["cbid"], e.Col);
			}
			else
			{
				txtHistory.Text = "";
				lvwPrice.Items.Clear();
			}
			txtSeekPrice.Text = strPrice;
			// At the header row blog stays empty, which disables the reverse-lookup button.
			tsbAntiLook.Enabled = (blog.Length > 0);
		}

		/// <summary>
		/// Fires after an edit is committed. A new column-7 price on a row with clbz 3 and a
		/// non-empty clbs is saved to price history, but only when it differs from cljg.
		/// </summary>
		private void CombineGrid_CellChange(object Sender, FlexCell.Grid.CellChangeEventArgs e)
		{
			grdCombine.Cell(e.Row, e.Col).Refresh();
			if (e.Row > 0 && e.Col == 7)
			{
				string key = tvwCombine.SelectedNode.Name;
				DataView dv = foLeDoc.GetCombineView(key);
				DataRowView drv = dv[e.Row - 1];
				string clbs = (string)drv["clbs"];
				if ((byte)drv["clbz"] == 3 && clbs.Length > 0)
				{
					decimal dm = (decimal)drv["scjg"];
					if (dm != (decimal)drv["cljg"])
					{
						HistoryPrice.SavePrice(clbs, dm);
					}
				}
			}
		}

		/// <summary>
		/// Clicking a column header while data rows exist moves the selection to row 1 of that
		/// column, so the header never holds the selection.
		/// </summary>
		private void CombineGrid_SelChange(object Sender, FlexCell.Grid.SelChangeEventArgs e)
		{
			if (grdCombine.MouseRow == 0 && grdCombine.MouseCol > 0 && grdCombine.Rows > 1)
			{
				grdCombine.Range(1, e.FirstCol, 1, e.FirstCol).SelectCells();
			}
		}

		private void CombineGrid_KeyDown(object Sender, System.Windows.Forms.KeyEventArgs e)
		{
			FlexCell.Grid grd = Sender as FlexCell.Grid;
			if (e.KeyCode == Keys.Delete)
			{
				FlexCell.Selection curSel = grd.Selection;
				// Marking Delete as handled over a multi-cell selection stops the grid from
				// clearing a whole block; a single cell can still be cleared.
				if (curSel.FirstRow != curSel.LastRow || curSel.FirstCol != curSel.LastCol)
				{
					e.Handled = true;
				}
			}
			else if (e.KeyCode == Keys.Return)
			{
				int iCol = grd.ActiveCell.Col;
				int iRow = grd.ActiveCell.Row;
				// Enter in the price column moves straight down one row, so prices can be typed in
				// one pass. The last row keeps the grid's default behaviour.
				if (iCol == 7 && iRow + 1 < grd.Rows)
				{
					grd.Range(iRow + 1, iCol, iRow + 1, iCol).SelectCells();
					e.Handled = true;
				}
			}
		}

		private void CombineGrid_MouseUp(object Sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				FlexCell.Selection curSel = grdCombine.Selection;
				// A mouse drag over several cells is replaced by the same rows in column 0 only.
				if (curSel.LastRow != curSel.FirstRow || curSel.LastCol != curSel.FirstCol)
				{
					grdCombine.Range(curSel.FirstRow, 0, curSel.LastRow, 0).SelectCells();
				}
			}
		}

		/// <summary>
		/// A right-click on a data row selects that cell and then shows the context menu. The
		/// history item is enabled only when a stored price exists and differs from scjg. The
		/// remove item is enabled only when scjg differs from cljg.
		/// </summary>
		private void CombineGrid_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				int RowPos = grdCombine.MouseRow;
				if (RowPos > 0 && RowPos < grdCombine.Rows)
				{
					int ColPos = grdCombine.MouseCol;
					grdCombine.Range(RowPos, ColPos, RowPos, ColPos).SelectCells();
					DataView dv = foLeDoc.GetCombineView(tvwCombine.SelectedNode.Name);
					DataRowView drv = dv[RowPos - 1];
					decimal dm = HistoryPrice.ReadPrice((string)drv["clbh"], (decimal)drv["scjg"]);
					ddiPriceHistory.Enabled = dm != 0M && dm != (decimal)drv["scjg"];
					ddiPriceRemove.Enabled = (decimal)drv["scjg"] != (decimal)drv["cljg"];
					cmsCombine.Show(MousePosition.X, MousePosition.Y);
				}
			}
		}

		/// <summary>
		/// Opens the AntiLook dialog for the active row. At the root, the list of unit files is
		/// passed as well. On OK, the chosen entry is found in SepLstQutTable and shown on the
		/// project tab.
		/// </summary>
		private void tsbAntiLook_Click(object sender, System.EventArgs e)
		{
			int row = grdCombine.ActiveCell.Row;
			if (row > 0)
			{
				DataView dv = foLeDoc.GetCombineView(tvwCombine.SelectedNode.Name);
				DataRowView drv = dv[row - 1];
				List<string> files = null;
				if (foLoadingNode.Type == EngineeringType.Root)
				{
					files = foManager.DwgcFileList();
				}
				using (AntiLook dlg = new AntiLook(drv.Row, files))
				{
					if (dlg.ShowDialog() == DialogResult.OK)
					{
						int mid = dlg.positioningZmid;
						// Finds the row by its primary key, 2 plus the chosen id, and then finds
						// its index in the default view by the fbxh, qdxh and zmxh sort key.
						DataRow dr = foLeDoc.SepLstQutTable.Rows.Find(new object[] { 2, mid });
						int iFoundIndex = foLeDoc.SepLstQutTable.DefaultView.Find(new object[] { dr["fbxh"], dr["qdxh"], dr["zmxh"] });
						dgvSepLstQut.CurrentCell = dgvSepLstQut.Rows[iFoundIndex].Cells["slq_bh"];
						int iDisplayRows = dgvSepLstQut.Rows.GetRowCount(DataGridViewElementStates.Displayed);
						// Scrolls so the found row sits near the middle. For example, index 40
						// with 20 rows on screen gives a first row of 30. A result of 0 or less
						// leaves the scroll position alone.
						int iFirstIndex = iFoundIndex - iDisplayRows / 2;
						if (iFirstIndex > 0)
						{
							dgvSepLstQut.FirstDisplayedScrollingRowIndex = iFirstIndex;
						}
						tabLeDoc.SelectedTab = tabLeDoc.TabPages["tbpProject"];
						dgvSepLstQut.CurrentRow.Selected = true;
					}
				}
			}
		}

		/// <summary>
		/// The labour price tool runs only for quota years 2008 to 2016 inclusive; other years get
		/// the message.
		/// </summary>
		private void tsbLabourPrice_Click(object sender, EventArgs e)
		{
			const string msg = "这是2008系列定额专用的人工单价调整工具，不适用其他定额。\n" +
				"2017定额人工费调整，请在取费中选择适当的人工费动态指数。";
			QuotaInfo qi = QuotaLib.QuotaInfoDictionary[foLeDoc.Dedh];
			if (qi.Year >= 2008 && qi.Year <= 2016)
			{
				// Moves the tree to the first child of the root before the dialog opens.
				if (tvwCombine.SelectedNode != tvwCombine.Nodes[0] && tvwCombine.Nodes[0].Nodes[0] != null)
				{
					tvwCombine.SelectedNode = tvwCombine.Nodes[0].Nodes[0];
				}
				// Passes the dialog only rows with clbz 1 and a non-zero quantity, sorted by clbs.
				using (DataView dv = new DataView(foLeDoc.Ds.Tables["Combine"], "(clbz=1) and (clyl<>0)", "clbs", DataViewRowState.CurrentRows))
				{
					using (LabourPrice dlg = new LabourPrice(dv))
					{
						if (dlg.ShowDialog() == DialogResult.OK)
						{
							foLeDoc.WriteBackCombine(dlg.ChangedLabours);
							// Inside a unit project, the changed labour prices are carried through
							// the full calculation chain in this order. At the root, only the grid
							// is redrawn.
							if (foLoadingNode.Type == EngineeringType.Dwgc)
							{
								foLeDoc.QdGather();
								foLeDoc.Analyse();
								foLeDoc.CalcMeasure();
								foLeDoc.CalcJgf();
								foLeDoc.CalcOther();
							}
						}
					}
				}
				DrawCombineGrid(tvwCombine.SelectedNode, true);
				grdCombine.Focus();
			}
			else
			{
				MessageBox.Show(msg, "消息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
		}

		/// <summary>
		/// In a unit project this saves and reloads the whole project at the root for combined
		/// editing. At the root, after confirmation, it writes the changes back to the unit files
		/// and then totals them again.
		/// </summary>
		private void tsbWholeCombine_Click(object sender, EventArgs e)
		{
			if (foLoadingNode.Type == EngineeringType.Dwgc)
			{
				Save();
				LoadEngineering(foEngineeringRoot, true);
				tvwManage.SelectedNode = foEngineeringRoot;
				tsbManageLoad.Enabled = false;
				tabLeDoc.SelectedTab = tabLeDoc.TabPages["tbpCombine"];
			}
			else if (foLoadingNode.Type == EngineeringType.Root)
			{
				if (MessageBox.Show("     你确定将已修改内容回写至单位工程，并重新汇总吗？  ", "整体工料机编辑", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
				{
					WholeCombineReWrite();
					WholeCombine();
					DrawCombineGrid(tvwCombine.SelectedNode, true);
				}
			}
		}

		/// <summary>
		/// Replaces the price list with the library search result for the text in the search box.
		/// The table is disposed once ShowPrice returns.
		/// </summary>
		private void btnSeekPrice_Click(object sender, System.EventArgs e)
		{
			lvwPrice.Items.Clear();
			using (DataTable dt = PriceLib.SeekPrice(cmbPrice.Text, txtSeekPrice.Text))
			{
				ShowPrice(dt);
			}
		}
		#endregion

		#region 处理菜单命令

		/// <summary>
		/// Analyse recalculates directly inside a unit project. At the root it needs the same
		/// confirm, write-back and re-total steps as the whole-materials toolbar button.
		/// </summary>
		private void cmsCombine_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			switch (e.ClickedItem.Name)
			{
				case "cmiCombineAnalyse":
					if (foLeDoc.Dwgc)
					{
						foLeDoc.Analyse();
					}
					else
					{
						if (MessageBox.Show("     你确定将已修改内容回写至单位工程，并重新汇总吗？  ", "整体工料机编辑", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
						{
							WholeCombineReWrite();
							WholeCombine();
						}
					}
					DrawCombineGrid(tvwCombine.SelectedNode, true);
					break;
				case "cmiAntiLook":
					tsbAntiLook.PerformClick();
					break;
			}
		}

		/// <summary>
		/// Price menu on the context menu. The first two items work on the active row only; the
		/// last two apply history prices to every matching row in the Combine table.
		/// </summary>
		private void cmiCombinePrice_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			DataView dv = foLeDoc.GetCombineView(tvwCombine.SelectedNode.Name);
			switch (e.ClickedItem.Name)
			{
				case "ddiPriceHistory":
				case "ddiPriceRemove":
					{
						int row = grdCombine.ActiveCell.Row;
						int col = grdCombine.ActiveCell.Col;
						if (row > 0)
						{
							DataRowView drv = dv[row - 1];
							if (e.ClickedItem.Name == "ddiPriceHistory")
							{
								// A history price of 0 means none is stored, so scjg is left as it
								// is.
								decimal dm = HistoryPrice.ReadPrice((string)drv["clbh"], 0M);
								if (dm != 0M)
								{
									drv["scjg"] = dm;
								}
							}
							else
							{
								drv["scjg"] = drv["cljg"];
							}
							grdCombine.Cell(row, 7).Refresh();
							grdCombine.Cell(row, 8).Refresh();
							SetCombineRowStyle(dv, row);
						}
					}
					break;
				case "ddiPriceAllHistory":
				case "ddiPriceZcHistory":
					Dictionary<int, decimal> changed = new Dictionary<int, decimal>();
					// "Main material" mode takes rows with iszc set; "all" mode takes rows with
					// clbz 3. Each cbid must appear only once, since Dictionary.Add throws on a
					// repeat.
					string rowFilter = (e.ClickedItem.Name == "ddiPriceZcHistory") ? "iszc=true" : "clbz=3";
					using (DataView view = new DataView(foLeDoc.Ds.Tables["Combine"], rowFilter, "", DataViewRowState.CurrentRows))
					{
						foreach (DataRowView drv in view)
						{
							decimal dm = HistoryPrice.ReadPrice((string)drv["clbh"], 0M);
							if (dm != 0M)
							{
								changed.Add((int)drv["cbid"], dm);
							}
						}
					}
					foLeDoc.WriteBackCombine(changed);
					// Only rows of the grid's current view that were updated are refreshed.
					// Updated rows outside the current filter are not redrawn here.
					for (int i = 0; i < dv.Count; i++)
					{
						if (changed.ContainsKey((int)dv[i]["cbid"]))
						{
							grdCombine.Cell(i + 1, 7).Refresh();
							grdCombine.Cell(i + 1, 8).Refresh();
							SetCombineRowStyle(dv, i + 1);
						}
					}
					break;
			}
		}

		private void cmsPrice_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			switch (e.ClickedItem.Name)
			{
				case "cmiPriceCopyName":
					// Assumes an item is selected in lvwPrice; SelectedItems[0] throws on an empty
					// selection.
					ListViewItem lvi = lvwPrice.SelectedItems[0];
					Clipboard.SetText(lvi.Text);
					break;
				case "cmiPriceUseBhsjg":
					UsePrice(true);
					break;
				case "cmiPriceUseHsjg":
					UsePrice(false);
					break;
			}
		}

		/// <summary>
		/// 用于整体工料机编辑的界面汇总
		/// </summary>
		private void WholeCombine()
		{
			// Totals all unit files again into this document through AnalyseMultiDwgc.
			List<string> files = foManager.DwgcFileList();
			foLeDoc.AnalyseMultiDwgc(files);
		}

		/// <summary>
		/// Copies every row marked changed in the combined table back into the unit files it came
		/// from, recalculates each file, and adds up their Zzj totals.
		/// </summary>
		private void WholeCombineReWrite()
		{
			using (DataTable dt = new DataTable())
			{
				dt.Columns.Add("gcid", typeof(int));
				dt.Columns.Add("cbid", typeof(int));
				dt.Columns.Add("scjg", typeof(decimal));
				dt.Columns.Add("ispb", typeof(bool));
				dt.Columns.Add("iszc", typeof(bool));
				dt.Columns.Add("iszg", typeof(bool));
				dt.Columns.Add("isjg", typeof(bool));
				dt.Columns.Add("clbh", typeof(string));
				dt.Columns.Add("cj", typeof(string));
				dt.Columns.Add("cd", typeof(string));
				dt.Columns.Add("beiz", typeof(string));
				using (DataView dvChanged = new DataView(foLeDoc.Ds.Tables["Combine"], "changed=true", "", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView drv in dvChanged)
					{
						// blog lists the file index and cbid pairs separated by ';', for example
						// "0:12;1:7;". That gives rows (gcid 0, cbid 12) and (gcid 1, cbid 7); the
						// empty piece after the last ';' is skipped.
						string[] refs = ((string)drv["blog"]).Split(';');
						foreach (string str in refs)
						{
							if (str.Length > 0)
							{
								string[] ids = str.Split(':');
								DataRow dr = dt.NewRow();
								dr["gcid"] = Convert.ToInt32(ids[0]);
								dr["cbid"] = Convert.ToInt32(ids[1]);
								dr["scjg"] = (decimal)drv["scjg"];
								dr["ispb"] = (bool)drv["ispb"];
								dr["iszc"] = (bool)drv["iszc"];
								dr["iszg"] = (bool)drv["iszg"];
								dr["isjg"] = (bool)drv["isjg"];
								dr["clbh"] = (string)drv["clbh"];
								dr["cj"] = (string)drv["cj"];
								dr["cd"] = (string)drv["cd"];
								dr["beiz"] = (string)drv["beiz"];
								dt.Rows.Add(dr);
							}
						}
					}
				}
				if (dt.Rows.Count > 0)
				{
					decimal zzj = 0;
					int i = 0;
					foLeDoc_ProgressBarEvent(true, dt.Rows.Count, 0, "回写工料机：");
					List<string> files = foManager.DwgcFileList();
					// gcid is matched against each file's position in DwgcFileList, so the list
					// order must match the order used when blog was built.
					for (int j = 0; j < files.Count; j++)
					{
						LeDoc doc = new LeDoc();
						doc.Load(files[j], false);
						using (DataView dvGroup = new DataView(dt, string.Format("gcid={0}", j), "", DataViewRowState.CurrentRows))
						{
							foreach (DataRowView drv in dvGroup)
							{
								// Looks up the row in that file's Combine table by cbid, its
								// primary key.
								DataRow dr = doc.Ds.Tables["Combine"].Rows.Find((int)drv["cbid"]);
								dr["scjg"] = (decimal)drv["scjg"];
								dr["ispb"] = (bool)drv["ispb"];
								dr["iszc"] = (bool)drv["iszc"];
								dr["iszg"] = (bool)drv["iszg"];
								dr["isjg"] = (bool)drv["isjg"];
								dr["clbh"] = (string)drv["clbh"];
								dr["cj"] = (string)drv["cj"];
								dr["cd"] = (string)drv["cd"];
								dr["beiz"] = (string)drv["beiz"];
								doc.WriteBackCombine(dr);
								i++;
								foLeDoc_ProgressBarEvent(true, dt.Rows.Count, i, "回写工料机：");
							}
						}
						// A file is re-analysed only when it reports NeedAnalyse. The cost steps
						// then run when the document has any changes.
						if (doc.NeedAnalyse)
						{
							doc.QdGather();
							doc.Analyse();
							doc.CalcMeasure();
						}
						if (doc.HasChanges())
						{
							doc.CalcJgf();
							doc.CalcCollect();
						}
						zzj += doc.Zzj;
						doc.Save();
						doc.Dispose();
					}
					// The root total becomes the sum of all unit totals. Every file is saved and
					// disposed, even those with no changed rows.
					foLeDoc.Zzj = zzj;
					foLeDoc_ProgressBarEvent(false, dt.Rows.Count, i, "回写工料机：");
				}
			}
		}
		#endregion

		#region 费用统计页面

		/// <summary>
		/// Assumes every tree node is a CostCatalogueNode. Choosing a rule is allowed only when the
		/// node's Have flag is set.
		/// </summary>
		private void tvwCollectModule_AfterSelect(object sender, TreeViewEventArgs e)
		{
			CostCatalogueNode node = e.Node as CostCatalogueNode;
			lblSelectCostRule.Enabled = node.Have;
			lblCollectModuleNote.Text = node.Notes;
		}

		/// <summary>
		/// Double-clicking a node does the same as the select-rule link: it copies the node's cost
		/// rule into the document with argument 0.
		/// </summary>
		private void tvwCollectModule_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			CostCatalogueNode node = tvwCollectModule.SelectedNode as CostCatalogueNode;
			if (node != null && node.Have)
			{
				using (ListBase lb = Global.CreateListBase(foLeDoc.Qdk))
				{
					CostRule cr = lb.GetCostRule(node);
					foLeDoc.CopyCollectRule(cr, 0);
				}
			}
		}

		private void lblSelectCostRule_Click(object sender, EventArgs e)
		{
			CostCatalogueNode node = tvwCollectModule.SelectedNode as CostCatalogueNode;
			if (node != null && node.Have)
			{
				using (ListBase lb = Global.CreateListBase(foLeDoc.Qdk))
				{
					CostRule cr = lb.GetCostRule(node);
					foLeDoc.CopyCollectRule(cr, 0);
				}
			}
		}

		private void chkNoChange_CheckedChanged(object sender, EventArgs e)
		{
			foLeDoc.Zjqz = chkNoChange.Checked;
		}

		/// <summary>
		/// Shows the overlay button only on the jsgs and fymc columns. Each column gets its own
		/// icon from imlCollapseExpand.
		/// </summary>
		private void dgvCollect_CurrentCellChanged(object sender, EventArgs e)
		{
			btnCollectGrid.Visible = false;
			if (dgvCollect.CurrentCell != null)
			{
				if (dgvCollect.CurrentCell.ColumnIndex == dgvCollect.Columns["jsgs"].Index ||
					dgvCollect.CurrentCell.ColumnIndex == dgvCollect.Columns["fymc"].Index)
				{
					if (dgvCollect.CurrentCell.ColumnIndex == dgvCollect.Columns["jsgs"].Index)
					{
						btnCollectGrid.Image = imlCollapseExpand.Images[3];
					}
					else
					{
						btnCollectGrid.Image = imlCollapseExpand.Images[2];
					}
					Rectangle rec = dgvCollect.GetCellDisplayRectangle(dgvCollect.CurrentCell.ColumnIndex, dgvCollect.CurrentCell.RowIndex, false);
					// Makes a square button as high as the cell, set against its right edge. For a
					// cell 22 pixels high, the button is 22 wide and starts 22 pixels left of the
					// cell's right edge.
					btnCollectGrid.Left = rec.Right - rec.Height;
					btnCollectGrid.Top = rec.Top - 1;
					btnCollectGrid.Width = rec.Height;
					btnCollectGrid.Height = rec.Height + 1;
					btnCollectGrid.Visible = true;
				}
			}
		}

		private void dgvCollect_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			if (btnCollectGrid != null && btnCollectGrid.Visible)
			{
				Rectangle rec = dgvCollect.GetCellDisplayRectangle(dgvCollect.CurrentCell.ColumnIndex, dgvCollect.CurrentCell.RowIndex, false);
				btnCollectGrid.Left = rec.Right - rec.Height;
				btnCollectGrid.Top = rec.Top - 1;
				btnCollectGrid.Width = rec.Height;
				btnCollectGrid.Height = rec.Height + 1;
				btnCollectGrid.Invalidate();
			}
			// Saves the column's new width to the layout store.
			LayoutLib.LayoutToXml(e.Column);
		}

		/// <summary>
		/// Keeps the overlay button on its cell while the grid scrolls.
		/// </summary>
		private void dgvCollect_Scroll(object sender, ScrollEventArgs e)
		{
			if (btnCollectGrid != null && btnCollectGrid.Visible)
			{
				Rectangle rec = dgvCollect.GetCellDisplayRectangle(dgvCollect.CurrentCell.ColumnIndex, dgvCollect.CurrentCell.RowIndex, false);
				btnCollectGrid.Left = rec.Right - rec.Height;
				btnCollectGrid.Top = rec.Top - 1;
				btnCollectGrid.Width = rec.Height;
				btnCollectGrid.Height = rec.Height + 1;
				btnCollectGrid.Invalidate();
			}
		}

		/// <summary>
		/// Handling this event stops the grid from showing its default data error dialog.
		/// </summary>
		private void dgvCollect_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			e.Cancel = false;
		}

		/// <summary>
		/// For jsgs this opens the formula builder on the bound row. For fymc it fills lvwEmbedded
		/// with fixed fee names and opens it over the cell.
		/// </summary>
		private void btnCollectGrid_Click(object sender, System.EventArgs e)
		{
			if (dgvCollect.CurrentRow != null)
			{
				DataRowView drv = dgvCollect.CurrentRow.DataBoundItem as DataRowView;
				if (dgvCollect.CurrentCell.ColumnIndex == dgvCollect.Columns["jsgs"].Index)
				{
					foLeDoc.ShowBuildFomulaDialog(drv.Row);
				}
				else if (dgvCollect.CurrentCell.ColumnIndex == dgvCollect.Columns["fymc"].Index)
				{
					lvwEmbedded.Items.Clear();
					lvwEmbedded.Items.Add("分部分项工程量清单计价合计");
					lvwEmbedded.Items.Add("  其中：人工费");
					lvwEmbedded.Items.Add("  其中：机械费");
					lvwEmbedded.Items.Add("措施项目清单计价合计");
					lvwEmbedded.Items.Add("其他项目清单计价合计");
					lvwEmbedded.Items.Add("税费前工程造价");
					lvwEmbedded.Items.Add("规费");
					lvwEmbedded.Items.Add("  工程排污费");
					lvwEmbedded.Items.Add("  社会保障费");
					lvwEmbedded.Items.Add("  住房公积金");
					lvwEmbedded.Items.Add("  危险作业意外伤害保险");
					lvwEmbedded.Items.Add("工程定额测定费");
					lvwEmbedded.Items.Add("税金");
					lvwEmbedded.Items.Add("工程造价");
					Rectangle rec = dgvCollect.GetCellDisplayRectangle(dgvCollect.CurrentCell.ColumnIndex, dgvCollect.CurrentCell.RowIndex, false);
					Point ptOrigin = dgvCollect.PointToScreen(rec.Location);
					lvwEmbedded.Left = ptOrigin.X - 3;
					// Sets the 150-pixel list 75 pixels above the cell's bottom edge, so it spans
					// the cell. The two extra columns are set to zero width and hidden.
					lvwEmbedded.Top = ptOrigin.Y + rec.Height - 75;
					lvwEmbedded.Size = new Size(rec.Width, 150);
					lvwEmbedded.Columns[0].Width = rec.Width - 25;
					lvwEmbedded.Columns[1].Width = 0;
					lvwEmbedded.Columns[2].Width = 0;
					lvwEmbedded.Tag = dgvCollect;
					lvwEmbedded.Visible = true;
					lvwEmbedded.BringToFront();
					lvwEmbedded.Items[0].Selected = true;
					lvwEmbedded.Select();
				}
			}
		}

		/// <summary>
		/// Attaches the selection handler to the combo editor of the code column each time an
		/// editor is shown.
		/// </summary>
		private void dgvCollect_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			if (dgvCollect.CurrentCell.RowIndex > -1 &&
				dgvCollect.CurrentCell.OwningColumn.Name == "code" &&
				e.Control is DataGridViewComboBoxEditingControl)
			{
				DataGridViewComboBoxEditingControl cbo = e.Control as DataGridViewComboBoxEditingControl;
				cbo.SelectedIndexChanged += new EventHandler(CollectComboBox_SelectedIndexChanged);
			}
		}

		/// <summary>
		/// Copies a string value into the cell at once. The handler then removes itself, so it
		/// fires once per editing session and repeated edits do not stack handlers.
		/// </summary>
		private void CollectComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			DataGridViewComboBoxEditingControl cmb = sender as DataGridViewComboBoxEditingControl;
			if ((cmb.SelectedValue != null) && (cmb.SelectedValue.GetType() == typeof(string)))
			{
				dgvCollect.CurrentCell.Value = Convert.ToString(cmb.SelectedValue);
			}
			cmb.SelectedIndexChanged -= CollectComboBox_SelectedIndexChanged;
		}
		#endregion
	}
}
