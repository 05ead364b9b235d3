// A small working replacement for the FlexCell grid control, written from the project's calls:
// the cell, range, column, row, selection and drop-down list objects of Grid, and its enums.
using System.Drawing;
using System.Windows.Forms;

namespace FlexCell
{
    public enum ResizeEnum { None, Both }

    // The values are those of DataGridViewContentAlignment.
    public enum AlignmentEnum { LeftCenter = 16, CenterCenter = 32, RightCenter = 64 }

    public enum CellTypeEnum { TextBox, ComboBox, CheckBox, Button }

    public enum MaskEnum { None, Numeric }

    public class Cell
    {
        private readonly Grid grid;

        internal Cell(Grid grid, int row, int col)
        {
            this.grid = grid;
            Row = row;
            Col = col;
        }

        public int Row { get; }

        public int Col { get; }

        public string Text
        {
            get { return grid.TextOf(Row, Col); }
            set
            {
                if (Row == 0 || Col == 0) grid.Dgc(Row, Col).Value = value;
                else grid.CellInfo(Row, Col).Text = value;
                Refresh();
            }
        }

        public string DisplayText
        {
            get { return grid.TextOf(Row, Col); }
        }

        public AlignmentEnum Alignment
        {
            set { grid.Dgc(Row, Col).Style.Alignment = (DataGridViewContentAlignment)value; }
        }

        public Color BackColor
        {
            set { grid.Dgc(Row, Col).Style.BackColor = value; }
        }

        // Colours come as ARGB numbers whose alpha may be 0 (e.g. 0 for black); text is drawn opaque.
        public Color ForeColor
        {
            set { grid.Dgc(Row, Col).Style.ForeColor = Color.FromArgb(255, value); }
        }

        public CellTypeEnum CellType
        {
            set
            {
                grid.CellInfo(Row, Col).Type = value;
                grid.Dgc(Row, Col).Style.Padding = Column.ButtonPadding(value);
            }
        }

        public string Comment
        {
            set { grid.Dgc(Row, Col).ToolTipText = value; }
        }

        public bool FontUnderline
        {
            set { grid.Dgc(Row, Col).Style.Font = value ? new Font(grid.DefaultFont, FontStyle.Underline) : null; }
        }

        public bool Locked
        {
            set { grid.CellInfo(Row, Col).Locked = value; }
        }

        /// <summary>
        /// Repaints the cell, asking GetCellText again; a cell past the grid's end is skipped.
        /// </summary>
        public void Refresh()
        {
            if (Row < grid.Rows && Col < grid.Cols)
            {
                grid.dgv.InvalidateCell(Col - 1, Row - 1);
            }
        }
    }

    public class Range
    {
        private readonly Grid grid;
        private readonly int row1, col1, row2, col2;

        internal Range(Grid grid, int row1, int col1, int row2, int col2)
        {
            this.grid = grid;
            this.row1 = row1;
            this.col1 = col1;
            this.row2 = System.Math.Min(row2, grid.Rows - 1);
            this.col2 = System.Math.Min(col2, grid.Cols - 1);
        }

        public AlignmentEnum Alignment
        {
            set { ForEach(cell => cell.Alignment = value); }
        }

        public Color BackColor
        {
            set { ForEach(cell => cell.BackColor = value); }
        }

        public Color ForeColor
        {
            set { ForEach(cell => cell.ForeColor = value); }
        }

        public bool Locked
        {
            set { ForEach(cell => cell.Locked = value); }
        }

        /// <summary>
        /// Commits a pending edit, makes the first cell active and selects the range. A range in
        /// column 0 selects its rows whole; a range starting at the header row selects nothing.
        /// </summary>
        public void SelectCells()
        {
            DataGridView dgv = grid.dgv;
            grid.EndCombo(true, false);
            dgv.EndEdit();
            if (row1 < 1 || row1 > row2)
            {
                return;
            }
            grid.selecting = true;
            try
            {
                dgv.CurrentCell = dgv[System.Math.Max(col1, 1) - 1, row1 - 1];
                dgv.ClearSelection();
                for (int r = row1; r <= row2; r++)
                {
                    if (col1 == 0)
                    {
                        dgv.Rows[r - 1].Selected = true;
                    }
                    for (int c = System.Math.Max(col1, 1); c <= col2; c++)
                    {
                        dgv[c - 1, r - 1].Selected = true;
                    }
                }
            }
            finally
            {
                grid.selecting = false;
            }
            grid.RaiseSelChange();
        }

        private void ForEach(System.Action<Cell> action)
        {
            for (int r = row1; r <= row2; r++)
            {
                for (int c = col1; c <= col2; c++)
                {
                    action(grid.Cell(r, c));
                }
            }
        }
    }

    public class Column
    {
        private readonly Grid grid;
        private readonly int col;

        internal Column(Grid grid, int col)
        {
            this.grid = grid;
            this.col = col;
        }

        // A button cell keeps its text clear of the button drawn at its right end.
        internal static Padding ButtonPadding(CellTypeEnum type)
        {
            return type == CellTypeEnum.Button ? new Padding(0, 0, Grid.ButtonWidth, 0) : Padding.Empty;
        }

        public AlignmentEnum Alignment
        {
            set { grid.dgv.Columns[col - 1].DefaultCellStyle.Alignment = (DataGridViewContentAlignment)value; }
        }

        public CellTypeEnum CellType
        {
            set
            {
                grid.ColInfo(col).Type = value;
                grid.dgv.Columns[col - 1].DefaultCellStyle.Padding = ButtonPadding(value);
            }
        }

        public int DecimalLength
        {
            set { grid.ColInfo(col).Decimals = value; }
        }

        public bool Locked
        {
            set { grid.ColInfo(col).Locked = value; }
        }

        public MaskEnum Mask
        {
            set { grid.ColInfo(col).Mask = value; }
        }

        public int Width
        {
            get { return col == 0 ? grid.dgv.RowHeadersWidth : grid.dgv.Columns[col - 1].Width; }
            set
            {
                grid.settingWidth = true;
                if (col == 0) grid.dgv.RowHeadersWidth = value;
                else grid.dgv.Columns[col - 1].Width = value;
                grid.settingWidth = false;
            }
        }
    }

    public class Row
    {
        private readonly Grid grid;
        private readonly int row;

        internal Row(Grid grid, int row)
        {
            this.grid = grid;
            this.row = row;
        }

        public int Height
        {
            get { return row == 0 ? grid.dgv.ColumnHeadersHeight : grid.dgv.Rows[row - 1].Height; }
            set
            {
                if (row == 0) grid.dgv.ColumnHeadersHeight = value;
                else grid.dgv.Rows[row - 1].Height = value;
            }
        }
    }

    public class Selection
    {
        internal Selection(int firstRow, int firstCol, int lastRow, int lastCol)
        {
            FirstRow = firstRow;
            FirstCol = firstCol;
            LastRow = lastRow;
            LastCol = lastCol;
        }

        public int FirstRow { get; }

        public int FirstCol { get; }

        public int LastRow { get; }

        public int LastCol { get; }
    }

    /// <summary>
    /// The drop-down list Grid shows over a combo cell being edited.
    /// </summary>
    public class ComboBox
    {
        internal readonly System.Windows.Forms.ComboBox Box = new System.Windows.Forms.ComboBox();
        internal int dropDownWidth;

        internal ComboBox(Grid grid)
        {
            Box.Visible = false;
            grid.dgv.Controls.Add(Box);
            Box.SelectionChangeCommitted += (s, e) => grid.EndCombo(true, true);
            Box.Leave += (s, e) => grid.EndCombo(true, false);
        }

        // A locked list takes only its items, no typed text.
        public bool Locked
        {
            set { Box.DropDownStyle = value ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        // 0 makes the list as wide as the cell.
        public int DropDownWidth
        {
            set { dropDownWidth = value; }
        }

        public System.Windows.Forms.ComboBox.ObjectCollection Items
        {
            get { return Box.Items; }
        }
    }
}
