/*
 * Binds the grdSepQut grid to the rows of foBeDoc.SeparateQuotaTable.DefaultView without copying
 * any data. Grid row n shows view row n-1, row 0 holds the headers and column 0 the row numbers.
 * SepQutGrid_GetCellText pulls cell text on demand, SepQutGrid_SetCellText writes edits straight
 * back into the view, and the document's change event drives single-cell refreshes through
 * SepQutTableChanged. Rows whose band is 0 get different styles and editing rules from all other
 * rows; SetSepQutRowStyle applies them per row, and the add and delete handlers and the Separate
 * branch of the move handlers re-run it. InitializeSepQutGrid wires the handlers, DrawSepQutGrid
 * sizes and styles the grid, and the grid's Tag holds the key of the row last entered.
 */
namespace BePro {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using FlexCell;
    using static FlexCell.Grid;
    using TelneLix;

    internal partial class BeDocForm : Form, IMessageFilter
    {
        /// <summary>
        /// Sets up nine columns: column 0 holds row numbers and columns 1 to 8 mirror the view
        /// fields read in SepQutGrid_GetCellText. Column 5 is a numeric button cell whose button
        /// opens the formula dialog in SepQutGrid_ButtonClick. Columns 6 and 7 are locked because
        /// their values are only ever read from the view and never written back.
        /// </summary>
        private void InitializeSepQutGrid()
        {
            this.grdSepQut.Cols = 9;
            this.grdSepQut.ExtendLastCol = true;
            this.grdSepQut.BoldFixedCell = false;
            this.grdSepQut.DisplayRowNumber = true;
            this.grdSepQut.BackColorFixedSel = Color.LightGray;
            this.grdSepQut.SelectionBorderColor = Color.RoyalBlue;
            this.grdSepQut.AllowUserResizing = ResizeEnum.Both;
            // 0x15 is 21 pixels for data rows; the header row alone is made taller (30).
            this.grdSepQut.DefaultRowHeight = 0x15;
            this.grdSepQut.Row(0).Height = 30;
            this.grdSepQut.Column(1).Alignment = AlignmentEnum.CenterCenter;
            this.grdSepQut.Column(4).Alignment = AlignmentEnum.CenterCenter;
            this.grdSepQut.Column(5).Alignment = AlignmentEnum.RightCenter;
            this.grdSepQut.Column(6).Alignment = AlignmentEnum.RightCenter;
            this.grdSepQut.Column(7).Alignment = AlignmentEnum.RightCenter;
            this.grdSepQut.Column(5).CellType = CellTypeEnum.Button;
            this.grdSepQut.Column(5).Mask = MaskEnum.Numeric;
            this.grdSepQut.Column(6).Locked = true;
            this.grdSepQut.Column(7).Locked = true;
            this.grdSepQut.Column(0).Width = 40;
            this.grdSepQut.Column(1).Width = 70;
            this.grdSepQut.Column(2).Width = 100;
            this.grdSepQut.Column(3).Width = 420;
            this.grdSepQut.Column(4).Width = 50;
            this.grdSepQut.Column(5).Width = 0x5f;
            this.grdSepQut.Column(6).Width = 80;
            this.grdSepQut.Column(7).Width = 100;
            this.grdSepQut.Cell(0, 0).Text = "序号";
            this.grdSepQut.Cell(0, 1).Text = "类别";
            this.grdSepQut.Cell(0, 2).Text = "编号";
            this.grdSepQut.Cell(0, 3).Text = "名称";
            this.grdSepQut.Cell(0, 4).Text = "单位";
            this.grdSepQut.Cell(0, 5).Text = "工程量";
            this.grdSepQut.Cell(0, 6).Text = "基价";
            this.grdSepQut.Cell(0, 7).Text = "金额";
            this.grdSepQut.Cell(0, 8).Text = "备注";
            this.grdSepQut.Range(0, 0, 0, 8).Alignment = AlignmentEnum.CenterCenter;
            // Index 0 is the same shared combo editor that SepQutGrid_ComboDropDown fills with the
            // category labels.
            this.grdSepQut.ComboBox(0).Locked = true;
            // These two handlers make the grid virtual: text is supplied and captured per cell
            // instead of being stored in the grid.
            this.grdSepQut.GetCellText += new Grid.GetCellTextEventHandler(this.SepQutGrid_GetCellText);
            this.grdSepQut.SetCellText += new Grid.SetCellTextEventHandler(this.SepQutGrid_SetCellText);
            this.grdSepQut.SelChange += new Grid.SelChangeEventHandler(this.SepQutGrid_SelChange);
            this.grdSepQut.RowColChange += new Grid.RowColChangeEventHandler(this.SepQutGrid_RowColChange);
            this.grdSepQut.CellChange += new Grid.CellChangeEventHandler(this.SepQutGrid_CellChange);
            this.grdSepQut.CellChanging += new Grid.CellChangingEventHandler(this.SepQutGrid_CellChanging);
            this.grdSepQut.ComboDropDown += new Grid.ComboDropDownEventHandler(this.SepQutGrid_ComboDropDown);
            this.grdSepQut.ComboClick += new Grid.ComboClickEventHandler(this.SepQutGrid_ComboClik);
            this.grdSepQut.KeyDown += new Grid.KeyDownEventHandler(this.SepQutGrid_KeyDown);
            this.grdSepQut.ButtonClick += new Grid.ButtonClickEventHandler(this.SepQutGrid_ButtonClick);
            this.grdSepQut.ColWidthChange += new Grid.ColWidthChangeEventHandler(this.SepQutGrid_ColWidthChange);
            this.grdSepQut.MouseUp += new Grid.MouseUpEventHandler(this.SepQutGrid_MouseUp);
            this.grdSepQut.MouseClick += new MouseEventHandler(this.SepQutGrid_MouseClick);
            // The document reports field changes with a grid row index and a column name, so
            // SepQutTableChanged can refresh just the affected cell.
            this.foBeDoc.SepQutTableChangeEvent += new BeDoc.SepQutTableChangeEventHandler(this.SepQutTableChanged);
        }

        /// <summary>
        /// Rebuilds the grid from the current view. Drawing is suspended while every row is styled,
        /// so the grid repaints once at the end instead of once per row.
        /// </summary>
        private void DrawSepQutGrid()
        {
            this.grdSepQut.AutoRedraw = false;
            this.grdSepQut.Column(5).DecimalLength = this.foBeDoc.Hlws;
            // One extra row for the header; for example, 12 view rows give 13 grid rows, and rows
            // 1 to 12 are then styled.
            this.grdSepQut.Rows = this.foBeDoc.SeparateQuotaTable.DefaultView.Count + 1;
            for (int i = 1; i < this.grdSepQut.Rows; i++)
            {
                this.SetSepQutRowStyle(i);
            }
            this.grdSepQut.AutoRedraw = true;
            this.grdSepQut.Refresh();
        }

        /// <summary>
        /// Applies per-row cell styles, which are stored on the grid cells and not derived from the
        /// data, so callers must re-run this after rows are inserted, removed or reordered. A row
        /// index past the end of the view is ignored.
        /// </summary>
        private void SetSepQutRowStyle(int iRow)
        {
            if (iRow - 1 < this.foBeDoc.SeparateQuotaTable.DefaultView.Count)
            {
                DataRowView row = this.foBeDoc.SeparateQuotaTable.DefaultView[iRow - 1];
                // The unboxing cast requires band to hold a byte; any other stored type throws
                // InvalidCastException. A band 0 row gets an editable category combo in column 1,
                // a centred name, locked unit and quantity cells, and an orange background. Any
                // other band value gets the opposite settings on a white background.
                if (((byte) row["band"]) == 0)
                {
                    this.grdSepQut.Cell(iRow, 1).CellType = CellTypeEnum.ComboBox;
                    this.grdSepQut.Cell(iRow, 1).Locked = false;
                    this.grdSepQut.Cell(iRow, 3).Alignment = AlignmentEnum.CenterCenter;
                    this.grdSepQut.Range(iRow, 4, iRow, 5).Locked = true;
                    this.grdSepQut.Range(iRow, 1, iRow, 8).BackColor = Color.Orange;
                }
                else
                {
                    this.grdSepQut.Cell(iRow, 1).CellType = CellTypeEnum.TextBox;
                    this.grdSepQut.Cell(iRow, 1).Locked = true;
                    this.grdSepQut.Cell(iRow, 3).Alignment = AlignmentEnum.LeftCenter;
                    this.grdSepQut.Range(iRow, 4, iRow, 5).Locked = false;
                    this.grdSepQut.Range(iRow, 1, iRow, 8).BackColor = Color.White;
                }
                // fclr holds a packed ARGB integer, the same form tsbFontColor_Click writes with
                // Color.ToArgb.
                this.grdSepQut.Range(iRow, 1, iRow, 8).ForeColor = Color.FromArgb((int) row["fclr"]);
            }
        }

        /// <summary>
        /// Supplies display text for each data cell. Row 0 and column 0 are skipped, so the header
        /// captions and row numbers set on the grid stay as they are, and rows past the end of the
        /// view are left alone.
        /// </summary>
        private void SepQutGrid_GetCellText(object Sender, GetCellTextEventArgs e)
        {
            if ((e.Row > 0) && (e.Col > 0))
            {
                int index = e.Row - 1;
                if (index < this.foBeDoc.SeparateQuotaTable.DefaultView.Count)
                {
                    DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[index];
                    switch (e.Col)
                    {
                        case 1:
                            // A band 0 row maps its dedh letter A, B or C to a category label; any
                            // other letter leaves e.Text as the event supplied it. Other rows show
                            // a fixed label when tzxm is true and otherwise the dedh value itself.
                            if (((byte) drv["band"]) == 0)
                            {
                                switch ((string) drv["dedh"])
                                {
                                    case "A":
                                        e.Text = "直接费A";
                                        break;

                                    case "B":
                                        e.Text = "特直费B";
                                        break;

                                    case "C":
                                        e.Text = "措施费C";
                                        break;
                                }
                            }
                            else
                            {
                                e.Text = ((bool) drv["tzxm"]) ? "调整" : ((string) drv["dedh"]);
                            }
                            break;

                        case 2:
                            e.Text = (string) drv["bh"];
                            break;

                        case 3:
                            e.Text = (string) drv["mc"];
                            break;

                        case 4:
                            e.Text = (string) drv["dw"];
                            break;

                        case 5:
                        {
                            decimal quantity = (decimal) drv["gcyl"];
                            // Zero shows as an empty cell; otherwise four decimals are shown under
                            // the current culture, so 2.5 becomes "2.5000".
                            e.Text = (quantity == 0M) ? "" : ($"{quantity:F4}");
                            break;
                        }
                        case 6:
                        {
                            decimal price = (decimal) drv["dj"];
                            // Two decimals, so 1234.5 shows as "1234.50"; zero is blank, as in the
                            // amount column.
                            e.Text = (price == 0M) ? "" : ($"{price:F2}");
                            break;
                        }
                        case 7:
                        {
                            decimal amount = (decimal) drv["hj"];
                            e.Text = (amount == 0M) ? "" : ($"{amount:F2}");
                            break;
                        }
                        case 8:
                            e.Text = (string) drv["beiz"];
                            break;
                    }
                    // Set for every data cell handled here, including the unmatched category case
                    // above.
                    e.Changed = true;
                }
            }
        }

        /// <summary>
        /// Writes an edited cell back into the view row instead of letting the grid keep the text.
        /// The edit is intercepted only when DogIllegalAndQuotaTooMany returns false. Only columns
        /// 2, 3, 4, 5 and 8 are stored: column 1 changes through SepQutGrid_ComboClik, and columns
        /// 6 and 7 are locked.
        /// </summary>
        private void SepQutGrid_SetCellText(object Sender, SetCellTextEventArgs e)
        {
            if (((e.Row > 0) && (e.Col > 0)) && !this.DogIllegalAndQuotaTooMany())
            {
                DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[e.Row - 1];
                switch (e.Col)
                {
                    case 2:
                        drv["bh"] = e.Text;
                        // Clearing the number re-runs SepQutGridEnterRow, so the toolbar, side
                        // text box and detail tab are recomputed for the row.
                        if (e.Text == "")
                        {
                            this.SepQutGridEnterRow(drv);
                        }
                        break;

                    case 3:
                        drv["mc"] = e.Text;
                        break;

                    case 4:
                        drv["dw"] = e.Text;
                        break;

                    case 5:
                    {
                        // An empty cell stores zero, which SepQutGrid_GetCellText then shows as
                        // blank. Text that does not parse under the current culture, such as
                        // "abc", leaves gcyl unchanged.
                        string text = string.IsNullOrEmpty(e.Text) ? "0" : e.Text;
                        decimal result = 0M;
                        if (decimal.TryParse(text, out result))
                        {
                            drv["gcyl"] = result;
                        }
                        break;
                    }
                    case 8:
                        drv["beiz"] = e.Text;
                        break;
                }
                // Cancelling stops the grid from storing the typed text; the cell's text keeps
                // coming from the view through SepQutGrid_GetCellText.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// When the mouse is on the header row over a data column and at least one data row exists,
        /// the selection is replaced by the single cell in row 1 of that column.
        /// </summary>
        private void SepQutGrid_SelChange(object Sender, SelChangeEventArgs e)
        {
            if (((this.grdSepQut.MouseRow == 0) && (this.grdSepQut.MouseCol > 0)) && (this.grdSepQut.Rows > 1))
            {
                this.grdSepQut.Range(1, e.FirstCol, 1, e.FirstCol).SelectCells();
            }
        }

        /// <summary>
        /// Runs SepQutGridEnterRow only when the cursor moves to a different data row, so moving
        /// between columns of the same row does not reload the toolbar and detail pane.
        /// </summary>
        private void SepQutGrid_RowColChange(object Sender, RowColChangeEventArgs e)
        {
            if ((e.Row > 0) && (e.Row <= this.foBeDoc.SeparateQuotaTable.DefaultView.Count))
            {
                if (this.grdSepQut.Tag == null)
                {
                    // Starting at 0 makes the first row entered count as new unless its key is 0.
                    this.grdSepQut.Tag = 0;
                }
                DataRowView row = this.foBeDoc.SeparateQuotaTable.DefaultView[e.Row - 1];
                int rowKey = (int) row["id"];
                if (((byte) row["band"]) == 0)
                {
                    // Negating the id for band 0 rows keeps a band 0 row and another row with the
                    // same id apart; for example, id 7 gives key -7 for band 0 and 7 otherwise.
                    rowKey *= -1;
                }
                if (rowKey != ((int) this.grdSepQut.Tag))
                {
                    this.SepQutGridEnterRow(row);
                    this.grdSepQut.Tag = rowKey;
                }
            }
        }

        /// <summary>
        /// Repaints the changed cell so its text is fetched again through SepQutGrid_GetCellText.
        /// </summary>
        private void SepQutGrid_CellChange(object Sender, CellChangeEventArgs e)
        {
            this.grdSepQut.Cell(e.Row, e.Col).Refresh();
        }

        /// <summary>
        /// While column 8 is being edited, its current text is copied into the txtSepQutBeiz side
        /// box.
        /// </summary>
        private void SepQutGrid_CellChanging(object Sender, CellChangingEventArgs e)
        {
            if (e.Col == 8)
            {
                this.txtSepQutBeiz.Text = this.grdSepQut.Cell(e.Row, 8).Text;
            }
        }

        /// <summary>
        /// The shared combo is cleared and refilled with the three category labels on each
        /// drop-down in column 1, so items never accumulate.
        /// </summary>
        private void SepQutGrid_ComboDropDown(object Sender, ComboDropDownEventArgs e)
        {
            FlexCell.ComboBox box = this.grdSepQut.ComboBox(0);
            if (e.Col == 1)
            {
                box.DropDownWidth = 0;
                box.Items.Clear();
                box.Items.Add("直接费A");
                box.Items.Add("特直费B");
                box.Items.Add("措施费C");
            }
        }

        /// <summary>
        /// Stores the category letter picked in the combo as dedh for the active row.
        /// </summary>
        private void SepQutGrid_ComboClik(object Sender, ComboClickEventArgs e)
        {
            int activeRow = this.grdSepQut.ActiveCell.Row;
            DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[activeRow - 1];
            string displayText = this.grdSepQut.Cell(activeRow, 1).DisplayText;
            // The letter is the fourth character of each label, so "直接费A" yields "A", the same
            // letter SepQutGrid_GetCellText maps back to that label. A label shorter than four
            // characters would throw ArgumentOutOfRangeException.
            drv["dedh"] = displayText.Substring(3, 1);
        }

        /// <summary>
        /// Handles the button in the quantity column: it opens the formula dialog for the clicked
        /// row, then reselects that cell so the cursor stays on it.
        /// </summary>
        private void SepQutGrid_ButtonClick(object sender, ButtonClickEventArgs e)
        {
            if ((this.grdSepQut.ActiveCell.Row > 0) && !this.DogIllegalAndQuotaTooMany())
            {
                DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[e.Row - 1];
                this.foBeDoc.ShowDorletorFomulaDialog(drv);
                this.grdSepQut.Range(e.Row, e.Col, e.Row, e.Col).SelectCells();
            }
        }

        /// <summary>
        /// Passes the grid and the resized column to LayoutLib.LayoutToXml each time a column width
        /// changes.
        /// </summary>
        private void SepQutGrid_ColWidthChange(object sender, ColWidthChangeEventArgs e)
        {
            LayoutLib.LayoutToXml(this.grdSepQut, e.FirstCol);
        }

        /// <summary>
        /// Delete with more than one cell selected is swallowed, so only single-cell deletes reach
        /// the grid. Return moves the cursor according to the column, and in the quantity column it
        /// can append a row. Other keys and columns fall through to the grid's own handling.
        /// </summary>
        private void SepQutGrid_KeyDown(object Sender, KeyEventArgs e)
        {
            Grid grid = Sender as Grid;
            if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                Selection selection = grid.Selection;
                if ((selection.FirstRow != selection.LastRow) || (selection.FirstCol != selection.LastCol))
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                int col = grid.ActiveCell.Col;
                int row = grid.ActiveCell.Row;
                if (col == 2)
                {
                    DataRowView rowView = this.foBeDoc.SeparateQuotaTable.DefaultView[row - 1];
                    if (((byte) rowView["band"]) == 1)
                    {
                        // If the cell text differs from the stored bh, Enter moves to the quantity
                        // cell of the same row and re-enters the row so the toolbar and detail
                        // reflect it. If the text is unchanged, Enter jumps to the number cell of
                        // the next row. On the last row it falls through to the grid.
                        if (grid.ActiveCell.Text != ((string) rowView["bh"]))
                        {
                            grid.Range(row, 5, row, 5).SelectCells();
                            this.SepQutGridEnterRow(rowView);
                            e.Handled = true;
                            return;
                        }
                        // Applies to rows whose band is 1 only; for band 0 rows the number column
                        // gets the grid's default Enter behaviour.
                        if ((row + 1) < grid.Rows)
                        {
                            grid.Range(row + 1, 2, row + 1, 2).SelectCells();
                            e.Handled = true;
                            return;
                        }
                    }
                }
                else if (col == 5)
                {
                    if ((row + 1) < grid.Rows)
                    {
                        grid.Range(row + 1, 5, row + 1, 5).SelectCells();
                    }
                    else
                    {
                        DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[row - 1];
                        // On the last row, Enter asks the document to append a quota after this
                        // row. Only a non-null result grows the grid by one row, which is styled
                        // and receives the cursor. For example, with 10 data rows and the cursor
                        // on row 10, the grid grows to 12 rows and the cursor lands on cell (11,
                        // 2).
                        if (this.foBeDoc.AddQuota(drv, false) != null)
                        {
                            grid.Rows++;
                            this.SetSepQutRowStyle(row + 1);
                            grid.Range(row + 1, 2, row + 1, 2).SelectCells();
                            this.grdSepQut.Focus();
                        }
                    }
                    // Marked handled in both cases, so the grid does not also apply its own Enter
                    // movement after the cursor has been placed here.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// After a left-button drag over several cells, the selection is narrowed to the row-number
        /// cells of the same rows. The row-based handlers such as delete and font colour read only
        /// FirstRow and LastRow.
        /// </summary>
        private void SepQutGrid_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Selection selection = this.grdSepQut.Selection;
                if ((selection.LastRow != selection.FirstRow) || (selection.LastCol != selection.FirstCol))
                {
                    this.grdSepQut.Range(selection.FirstRow, 0, selection.LastRow, 0).SelectCells();
                }
            }
        }

        /// <summary>
        /// A right click on a data row shows the row context menu with items enabled to match the
        /// toolbar state.
        /// </summary>
        private void SepQutGrid_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                int mouseRow = this.grdSepQut.MouseRow;
                if (mouseRow > 0)
                {
                    Selection selection = this.grdSepQut.Selection;
                    // A click inside an existing multi-row selection keeps that selection for the
                    // menu; otherwise only the clicked row is selected.
                    if (((mouseRow < selection.FirstRow) || (mouseRow > selection.LastRow)) || (selection.FirstRow == selection.LastRow))
                    {
                        this.grdSepQut.Range(mouseRow, 0, mouseRow, 0).SelectCells();
                    }
                    this.cmiSetAdjust.Enabled = this.tsbSetAdjust.Enabled;
                    // The find, save and formula items all follow tsbSaveAsUserQuota, which
                    // SepQutGridEnterRow enables only for rows whose band is 1.
                    this.cmiFindQuotaInTree.Enabled = this.tsbSaveAsUserQuota.Enabled;
                    this.cmiSaveAsUserQuota.Enabled = this.tsbSaveAsUserQuota.Enabled;
                    this.cmiDorletorFormula.Enabled = this.tsbSaveAsUserQuota.Enabled;
                    // Compares the part of Dedh from index 2 onward, so a four-character value
                    // ending in "17" enables the item. A Dedh shorter than two characters throws
                    // ArgumentOutOfRangeException.
                    this.cmiZhfyInside.Enabled = this.foBeDoc.Dedh.Substring(2) == "17";
                    this.cmiZhfyInside.Text = this.foBeDoc.Zhfy ? "在子目基价中-排除-综合费用" : "在子目基价中-包含-综合费用";
                    this.cmsSeparateQuota.Show(Control.MousePosition.X, Control.MousePosition.Y);
                    // The menu handlers can read the clicked column from the menu's Tag.
                    this.cmsSeparateQuota.Tag = this.grdSepQut.MouseCol;
                }
            }
        }

        /// <summary>
        /// Refreshes everything that depends on the current row: toolbar buttons, the txtSepQutBeiz
        /// text, the detail tab and the status text. It is called from row changes, Enter, number
        /// clearing and deletion. Focus goes back to the grid at the end, so keyboard input stays
        /// there after the tab changes.
        /// </summary>
        private void SepQutGridEnterRow(DataRowView drv)
        {
            this.tsbSqRowUp.Enabled = true;
            this.tsbSqRowDn.Enabled = true;
            this.tsbAddQuota.Enabled = true;
            this.tsbSqDelete.Enabled = true;
            this.tsbQuotaCopy.Enabled = true;
            this.tsbFontColor.Enabled = true;
            // Adjust needs a row whose band is 1 and whose tzxm is true; saving and finding need
            // only band 1.
            this.tsbSetAdjust.Enabled = (((byte) drv["band"]) == 1) && ((bool) drv["tzxm"]);
            this.tsbSaveAsUserQuota.Enabled = ((byte) drv["band"]) == 1;
            this.tsbFindQuotaInTree.Enabled = this.tsbSaveAsUserQuota.Enabled;
            DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
            // The handler is detached while the text is loaded, so showing a row's remark does not
            // run SepQutBeizChanged as if the user had typed it.
            this.txtSepQutBeiz.TextChanged -= new EventHandler(this.SepQutBeizChanged);
            this.txtSepQutBeiz.Text = (string) separateQuotaDataRow["beiz"];
            this.txtSepQutBeiz.TextChanged += new EventHandler(this.SepQutBeizChanged);
            if (((byte) drv["band"]) == 0)
            {
                // A band 0 row hides the detail tab and instead shows three amounts from its data
                // row in the MDI parent's status label. The cast throws if the form's MDI parent
                // is not a MainForm.
                if (this.tbcDetail.TabPages.Contains(this.tpgDetail))
                {
                    this.tbcDetail.TabPages.Remove(this.tpgDetail);
                }
                MainForm parent = (MainForm) this.MdiParent;
                string format = "分部金额中［人工费：{0:N2}元   材料费：{1:N2}元  机械费：{2:N2}元］";
                // N2 formats with group separators and two decimals under the current culture, so
                // 1234.5 shows as "1,234.50".
                parent.slbGeneralNote.Text = string.Format(format, separateQuotaDataRow["hrgf"], separateQuotaDataRow["hclf"], separateQuotaDataRow["hjxf"]);
                this.SetDetailTool(null, null);
            }
            else
            {
                if (!this.tbcDetail.TabPages.Contains(this.tpgDetail))
                {
                    // The detail page is put back at the front only when missing, so repeated
                    // entries never add it twice.
                    this.tbcDetail.TabPages.Insert(0, this.tpgDetail);
                }
                this.tbcDetail.SelectTab(this.tpgDetail);
                this.tpgDetail.Show(); // Mono leaves a page inserted at the selected index hidden
                this.ShowQuotaRelatedInfo(separateQuotaDataRow);
                this.SetDetailTool(this.dgvDetail, this.dgvDetail.CurrentRow);
            }
            this.grdSepQut.Focus();
        }

        /// <summary>
        /// Handles the document's change event. iRow is a grid row, since the view index used is
        /// iRow - 1. Each known column name repaints its one cell, and unknown names are ignored.
        /// </summary>
        private void SepQutTableChanged(int iRow, string columnName)
        {
            // A change for a row the grid does not have yet is dropped. That row's text is read
            // through SepQutGrid_GetCellText once the grid has grown and the row is drawn.
            if (iRow >= this.grdSepQut.Rows)
            {
                return;
            }

            switch (columnName)
            {
                case "dedh":
                    this.grdSepQut.Cell(iRow, 1).Refresh();
                    return;

                case "bh":
                    this.grdSepQut.Cell(iRow, 2).Refresh();
                    return;

                case "mc":
                    this.grdSepQut.Cell(iRow, 3).Refresh();
                    return;

                case "dw":
                    this.grdSepQut.Cell(iRow, 4).Refresh();
                    return;

                case "gcyl":
                    this.grdSepQut.Cell(iRow, 5).Refresh();
                    return;

                case "dj":
                    this.grdSepQut.Cell(iRow, 6).Refresh();
                    return;

                case "hj":
                {
                    this.grdSepQut.Cell(iRow, 7).Refresh();
                    // A new amount also refreshes the value string, but only for the active row
                    // and only when its band is 1.
                    if (iRow != this.grdSepQut.ActiveCell.Row)
                    {
                        return;
                    }
                    DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[iRow - 1];
                    if (((byte) drv["band"]) == 1)
                    {
                        DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
                        this.ShowQuotaValueString(separateQuotaDataRow);
                    }
                    return;
                }
                case "beiz":
                    this.grdSepQut.Cell(iRow, 8).Refresh();
                    return;

                case "fclr":
                {
                    DataRowView rowView = this.foBeDoc.SeparateQuotaTable.DefaultView[iRow - 1];
                    // A colour change is a style rather than text, so a cell refresh would not
                    // show it; the foreground of columns 1 to 8 is set again directly.
                    this.grdSepQut.Range(iRow, 1, iRow, 8).ForeColor = Color.FromArgb((int) rowView["fclr"]);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds a new group after the active row's group, or as the first group when the grid has
        /// no data rows. The group is created together with one quota, and two grid rows are
        /// inserted to match.
        /// </summary>
        private void tsbAddSeparate_Click(object sender, EventArgs e)
        {
            DataRow newSeparate = null;
            // With data rows present but no active data row, nothing is added.
            if (this.grdSepQut.Rows > 1)
            {
                int activeRow = this.grdSepQut.ActiveCell.Row;
                if (activeRow > 0)
                {
                    DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[activeRow - 1];
                    DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
                    newSeparate = this.foBeDoc.AddSeparate((int) separateQuotaDataRow["fbid"]);
                }
            }
            else
            {
                newSeparate = this.foBeDoc.AddSeparate(0);
            }
            if (newSeparate != null)
            {
                // The new group gets one quota at once, so it occupies a band 0 row plus one item
                // row.
                this.foBeDoc.AddQuota(0, (int) newSeparate["fbid"]);
                int separateXh = this.foBeDoc.GetSeparateXh((int) newSeparate["fbxh"]);
                // GetSeparateXh turns the group's fbxh into its grid row. For example, a result of
                // 5 on a 9-row grid inserts rows 5 and 6 and puts the cursor on cell (6, 2). A
                // result of 9 instead grows the grid to 11 rows.
                if (separateXh < this.grdSepQut.Rows)
                {
                    this.grdSepQut.InsertRow(separateXh, 2);
                }
                else
                {
                    this.grdSepQut.Rows += 2;
                }
                this.SetSepQutRowStyle(separateXh);
                this.SetSepQutRowStyle(separateXh + 1);
                this.grdSepQut.Range(separateXh + 1, 2, separateXh + 1, 2).SelectCells();
            }
        }

        /// <summary>
        /// Adds a quota relative to the active row and inserts one matching grid row.
        /// </summary>
        private void tsbAddQuota_Click(object sender, EventArgs e)
        {
            int activeRow = this.grdSepQut.ActiveCell.Row;
            if (activeRow > 0)
            {
                DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[activeRow - 1];
                if (this.foBeDoc.AddQuota(drv, true) != null)
                {
                    int newRow = 0;
                    // On a band 0 row the new quota goes to the grid row that GetCurrentSepLastXh
                    // returns for that group. On any other row it goes directly below, so active
                    // row 4 inserts at row 5.
                    if (((byte) drv["band"]) == 0)
                    {
                        newRow = this.foBeDoc.GetCurrentSepLastXh((int) drv["fbxh"]);
                    }
                    else
                    {
                        newRow = activeRow + 1;
                    }
                    if (newRow < this.grdSepQut.Rows)
                    {
                        this.grdSepQut.InsertRow(newRow, 1);
                    }
                    else
                    {
                        this.grdSepQut.Rows++;
                    }
                    this.SetSepQutRowStyle(newRow);
                    this.grdSepQut.Range(newRow, 2, newRow, 2).SelectCells();
                }
            }
        }

        /// <summary>
        /// Deletes every row in the selection, then rebuilds the grid the same way DrawSepQutGrid
        /// does.
        /// </summary>
        private void tsbSqDelete_Click(object sender, EventArgs e)
        {
            if (this.grdSepQut.ActiveCell.Row > 0)
            {
                int row = this.grdSepQut.ActiveCell.Row;
                int col = this.grdSepQut.ActiveCell.Col;
                // The view rows are collected before anything is deleted, because deleting shifts
                // view indices and later positions would no longer match the selection.
                List<DataRowView> drvList = new List<DataRowView>();
                for (int i = this.grdSepQut.Selection.FirstRow; i <= this.grdSepQut.Selection.LastRow; i++)
                {
                    DataRowView selectedRow = this.foBeDoc.SeparateQuotaTable.DefaultView[i - 1];
                    drvList.Add(selectedRow);
                }
                this.foBeDoc.DelMultipleQuota(drvList);
                this.grdSepQut.AutoRedraw = false;
                this.grdSepQut.Rows = this.foBeDoc.SeparateQuotaTable.DefaultView.Count + 1;
                for (int j = 1; j < this.grdSepQut.Rows; j++)
                {
                    this.SetSepQutRowStyle(j);
                }
                if (this.grdSepQut.Rows > 1)
                {
                    // The cursor keeps its row when possible; for example, deleting the last of 8
                    // data rows leaves 7, and the cursor moves to row 7.
                    if (row >= this.grdSepQut.Rows)
                    {
                        row = this.grdSepQut.Rows - 1;
                    }
                    // When the selection was made through the row-number column, as
                    // SepQutGrid_MouseUp produces, the cursor goes to the number column without
                    // re-entering the row. Otherwise the row is entered explicitly so the toolbar
                    // matches it.
                    if (col == 0)
                    {
                        this.grdSepQut.Range(row, 2, row, 2).SelectCells();
                    }
                    else
                    {
                        this.grdSepQut.Range(row, col, row, col).SelectCells();
                        DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[row - 1];
                        this.SepQutGridEnterRow(drv);
                    }
                }
                else
                {
                    // With no data rows left, the row-based toolbar buttons are disabled.
                    this.tsbSqRowUp.Enabled = false;
                    this.tsbSqRowDn.Enabled = false;
                    this.tsbAddQuota.Enabled = false;
                    this.tsbSqDelete.Enabled = false;
                    this.tsbQuotaCopy.Enabled = false;
                    this.tsbFontColor.Enabled = false;
                }
                this.grdSepQut.AutoRedraw = true;
                this.grdSepQut.Refresh();
            }
        }

        /// <summary>
        /// Moves the active row up; the action depends on which table the underlying data row
        /// belongs to, and rows from any other table are ignored.
        /// </summary>
        private void tsbSqRowUp_Click(object sender, EventArgs e)
        {
            int activeRow = this.grdSepQut.ActiveCell.Row;
            if (activeRow > 0)
            {
                int col = this.grdSepQut.ActiveCell.Col;
                DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[activeRow - 1];
                DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
                string name = separateQuotaDataRow.Table.TableName;
                if (name != null)
                {
                    if (!(name == "Quota"))
                    {
                        if (name != "Separate")
                        {
                            return;
                        }
                    }
                    else
                    {
                        // QuotaMoveUp returns false when the quota cannot move. On success both
                        // rows' text is refreshed and the cursor follows the moved row.
                        if (!this.foBeDoc.QuotaMoveUp(separateQuotaDataRow))
                        {
                            return;
                        }
                        int prevRow = activeRow - 1;
                        for (int j = 1; j < this.grdSepQut.Cols; j++)
                        {
                            this.grdSepQut.Cell(activeRow, j).Refresh();
                            this.grdSepQut.Cell(prevRow, j).Refresh();
                        }
                        this.grdSepQut.Range(prevRow, col, prevRow, col).SelectCells();
                        return;
                    }
                    // GetSeparateXh of the previous fbxh gives the grid row where the previous
                    // group starts; a value of 0 or less means there is no group above, and
                    // nothing happens.
                    int firstRow = this.foBeDoc.GetSeparateXh((int) drv["fbxh"] - 1);
                    if (firstRow > 0)
                    {
                        int currentSepLastXh = this.foBeDoc.GetCurrentSepLastXh((int) drv["fbxh"]);
                        this.foBeDoc.SeparateMoveUp(separateQuotaDataRow);
                        this.grdSepQut.AutoRedraw = false;
                        // Every row from the previous group's start through the end of the current
                        // group changes position, so all of them are restyled. For example, a
                        // previous group starting at row 3 and a current group ending at row 10
                        // restyles rows 3 to 10, and the cursor goes to row 3.
                        for (int i = firstRow; i <= currentSepLastXh; i++)
                        {
                            this.SetSepQutRowStyle(i);
                        }
                        this.grdSepQut.Refresh();
                        this.grdSepQut.AutoRedraw = true;
                        this.grdSepQut.Range(firstRow, col, firstRow, col).SelectCells();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the active row down, mirroring tsbSqRowUp_Click for the same two tables.
        /// </summary>
        private void tsbSqRowDn_Click(object sender, EventArgs e)
        {
            int activeRow = this.grdSepQut.ActiveCell.Row;
            if (activeRow > 0)
            {
                int col = this.grdSepQut.ActiveCell.Col;
                DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[activeRow - 1];
                DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
                string name = separateQuotaDataRow.Table.TableName;
                if (name != null)
                {
                    if (!(name == "Quota"))
                    {
                        if (name != "Separate")
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (!this.foBeDoc.QuotaMoveDn(separateQuotaDataRow))
                        {
                            return;
                        }
                        int nextRow = activeRow + 1;
                        for (int j = 1; j < this.grdSepQut.Cols; j++)
                        {
                            this.grdSepQut.Cell(activeRow, j).Refresh();
                            this.grdSepQut.Cell(nextRow, j).Refresh();
                        }
                        this.grdSepQut.Range(nextRow, col, nextRow, col).SelectCells();
                        return;
                    }
                    // GetCurrentSepLastXh of the next fbxh gives the last grid row of the
                    // following group; a value of 0 or less means there is none.
                    int currentSepLastXh = this.foBeDoc.GetCurrentSepLastXh((int) drv["fbxh"] + 1);
                    if (currentSepLastXh > 0)
                    {
                        int ownSepLastXh = this.foBeDoc.GetCurrentSepLastXh((int) drv["fbxh"]);
                        this.foBeDoc.SeparateMoveDn(separateQuotaDataRow);
                        this.grdSepQut.AutoRedraw = false;
                        for (int i = activeRow; i <= currentSepLastXh; i++)
                        {
                            this.SetSepQutRowStyle(i);
                        }
                        this.grdSepQut.Refresh();
                        this.grdSepQut.AutoRedraw = true;
                        // The moved group shifts down by the size of the following group. For
                        // example, if this group ends at row 6 and the next ends at row 10, a
                        // group starting at row 3 now starts at row 3 + 4 = 7.
                        int row = activeRow + (currentSepLastXh - ownSepLastXh);
                        this.grdSepQut.Range(row, col, row, col).SelectCells();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the adjust dialog only for a row from the Quota table whose tzxm is true, the same
        /// condition SepQutGridEnterRow uses to enable the button.
        /// </summary>
        private void tsbSetAdjust_Click(object sender, EventArgs e)
        {
            int activeRow = this.grdSepQut.ActiveCell.Row;
            if (activeRow > 0)
            {
                DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[activeRow - 1];
                DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
                if (((separateQuotaDataRow != null) && (separateQuotaDataRow.Table.TableName == "Quota")) && ((bool) separateQuotaDataRow["tzxm"]))
                {
                    this.foBeDoc.ShowSetAdjustDialog(separateQuotaDataRow);
                }
            }
        }

        /// <summary>
        /// Saves the active quota row as a user quota after the SaveAsUserQuota dialog is
        /// confirmed.
        /// </summary>
        private void tsbSaveAsUserQuota_Click(object sender, EventArgs e)
        {
            int activeRow = this.grdSepQut.ActiveCell.Row;
            if (activeRow > 0)
            {
                DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[activeRow - 1];
                DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
                if ((separateQuotaDataRow != null) && (separateQuotaDataRow.Table.TableName == "Quota"))
                {
                    QuotaItem sourceItem = this.foBeDoc.ExtractQuotaItem(separateQuotaDataRow);
                    if (sourceItem != null)
                    {
                        using (SaveAsUserQuota saveDialog = new SaveAsUserQuota(sourceItem))
                        {
                            if (saveDialog.ShowDialog() == DialogResult.OK)
                            {
                                // When chkSync is checked, the row takes the item's Debh and Xmmc
                                // as they stand after the dialog closes.
                                if (saveDialog.chkSync.Checked)
                                {
                                    separateQuotaDataRow["bh"] = sourceItem.Debh;
                                    separateQuotaDataRow["mc"] = sourceItem.Xmmc;
                                }
                                // The item goes into the user quota file chosen by its Dedh, and
                                // UserQuota is disposed once Add and Save have run.
                                using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(sourceItem.Dedh)))
                                {
                                    userQuota.Add(sourceItem);
                                    userQuota.Save();
                                }
                                QuotaCatalogueNode selectedNode = this.tvwQuotaCatalogue.SelectedNode as QuotaCatalogueNode;
                                // The quota list is shown again only when the tree is on the
                                // user-quota node for the same Dedh, so the new item appears
                                // there.
                                if ((selectedNode != null) && ((selectedNode.Type == QuotaCatalogueNodeType.UserQuota) && (selectedNode.Dedh == sourceItem.Dedh)))
                                {
                                    this.ShowQuotaList(selectedNode);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The copy and paste toolbar buttons forward to CopyQuota and PasteQuota.
        /// </summary>
        private void tsbQuotaCopy_Click(object sender, EventArgs e)
        {
            this.CopyQuota();
        }

        private void tsbQuotaPaste_Click(object sender, EventArgs e)
        {
            this.PasteQuota();
        }

        /// <summary>
        /// Applies one chosen colour to every selected row by writing its ARGB value into fclr on
        /// the underlying data row. A selection starting on the header row changes nothing. This
        /// method does not repaint the grid itself; the fclr case of SepQutTableChanged is what
        /// recolours a row.
        /// </summary>
        private void tsbFontColor_Click(object sender, EventArgs e)
        {
            ColorDialog dialog = new ColorDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                int firstRow = this.grdSepQut.Selection.FirstRow;
                if (firstRow > 0)
                {
                    int lastRow = this.grdSepQut.Selection.LastRow;
                    for (int i = firstRow; i <= lastRow; i++)
                    {
                        DataRowView drv = this.foBeDoc.SeparateQuotaTable.DefaultView[i - 1];
                        DataRow separateQuotaDataRow = this.foBeDoc.GetSeparateQuotaDataRow(drv);
                        separateQuotaDataRow["fclr"] = dialog.Color.ToArgb();
                    }
                }
            }
        }
    }
}
