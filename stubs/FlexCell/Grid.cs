// A small working replacement for the FlexCell grid control, written from the project's calls.
// Grid hosts a DataGridView in virtual mode: grid row 0 is its column header row and grid column 0
// its row header column, so grid cell (r, c) is DataGridView cell (c - 1, r - 1). The text of a
// cell comes from GetCellText when the owner supplies it, else from the grid's own store.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FlexCell
{
    public class Grid : UserControl
    {
        public delegate void GetCellTextEventHandler(object Sender, GetCellTextEventArgs e);
        public delegate void SetCellTextEventHandler(object Sender, SetCellTextEventArgs e);
        public delegate void SelChangeEventHandler(object Sender, SelChangeEventArgs e);
        public delegate void RowColChangeEventHandler(object Sender, RowColChangeEventArgs e);
        public delegate void CellChangeEventHandler(object Sender, CellChangeEventArgs e);
        public delegate void CellChangingEventHandler(object Sender, CellChangingEventArgs e);
        public delegate void ComboDropDownEventHandler(object Sender, ComboDropDownEventArgs e);
        public delegate void ComboClickEventHandler(object Sender, ComboClickEventArgs e);
        public delegate void ButtonClickEventHandler(object Sender, ButtonClickEventArgs e);
        public delegate void ColWidthChangeEventHandler(object Sender, ColWidthChangeEventArgs e);
        public delegate void KeyDownEventHandler(object Sender, KeyEventArgs e);
        public delegate void MouseUpEventHandler(object Sender, MouseEventArgs e);

        public class GetCellTextEventArgs : EventArgs
        {
            public GetCellTextEventArgs(int row, int col, string text) { Row = row; Col = col; Text = text; }
            public int Row { get; }
            public int Col { get; }
            public string Text { get; set; }
            public bool Changed { get; set; }
        }

        public class SetCellTextEventArgs : EventArgs
        {
            public SetCellTextEventArgs(int row, int col, string text) { Row = row; Col = col; Text = text; }
            public int Row { get; }
            public int Col { get; }
            public string Text { get; }
            public bool Cancel { get; set; }
        }

        public class SelChangeEventArgs : EventArgs
        {
            public SelChangeEventArgs(int firstCol) { FirstCol = firstCol; }
            public int FirstCol { get; }
        }

        public class RowColChangeEventArgs : EventArgs
        {
            public RowColChangeEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; }
            public int Col { get; }
        }

        public class CellChangeEventArgs : EventArgs
        {
            public CellChangeEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; }
            public int Col { get; }
        }

        public class CellChangingEventArgs : EventArgs
        {
            public CellChangingEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; }
            public int Col { get; }
        }

        public class ComboDropDownEventArgs : EventArgs
        {
            public ComboDropDownEventArgs(int col) { Col = col; }
            public int Col { get; }
        }

        public class ComboClickEventArgs : EventArgs
        {
        }

        public class ButtonClickEventArgs : EventArgs
        {
            public ButtonClickEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; }
            public int Col { get; }
        }

        public class ColWidthChangeEventArgs : EventArgs
        {
            public ColWidthChangeEventArgs(int firstCol) { FirstCol = firstCol; }
            public int FirstCol { get; }
        }

        public event GetCellTextEventHandler GetCellText;
        public event SetCellTextEventHandler SetCellText;
        public event SelChangeEventHandler SelChange;
        public event RowColChangeEventHandler RowColChange;
        public event CellChangeEventHandler CellChange;
        public event CellChangingEventHandler CellChanging;
        public event ComboDropDownEventHandler ComboDropDown;
        public event ComboClickEventHandler ComboClick;
        public event ButtonClickEventHandler ButtonClick;
        public event ColWidthChangeEventHandler ColWidthChange;
        public new event KeyDownEventHandler KeyDown;
        public new event MouseUpEventHandler MouseUp;

        // Text, lock and cell type of a cell or column, kept in its Tag.
        internal class Info
        {
            public string Text = "";
            public bool? Locked;
            public CellTypeEnum? Type;
            public MaskEnum Mask;
            public int Decimals = -1;
        }

        internal const int ButtonWidth = 18;
        internal readonly DataGridView dgv = new DataGridView();
        private readonly Dictionary<int, ComboBox> boxes = new Dictionary<int, ComboBox>();
        private ComboBox editBox;
        private int editRow, editCol;
        private string editStart;
        private bool extendLastCol;
        internal bool selecting, settingWidth, settingRows;
        private Rectangle lastSel;
        private Point dragFrom, dragTo;

        public Grid()
        {
            dgv.Dock = DockStyle.Fill;
            dgv.VirtualMode = true;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AllowUserToResizeColumns = false;
            dgv.AllowUserToResizeRows = false;
            dgv.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            dgv.EnableHeadersVisualStyles = false;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            Controls.Add(dgv);
            dgv.CellValueNeeded += (s, e) => e.Value = FetchText(e.RowIndex + 1, e.ColumnIndex + 1);
            dgv.CellValuePushed += (s, e) => Commit(e.RowIndex + 1, e.ColumnIndex + 1, Round(e.ColumnIndex + 1, Convert.ToString(e.Value)));
            dgv.CellBeginEdit += OnCellBeginEdit;
            dgv.CellMouseClick += OnCellMouseClick;
            dgv.EditingControlShowing += OnEditingControlShowing;
            dgv.CurrentCellChanged += (s, e) =>
            {
                dgv.Invalidate(); // moves the border drawn round the active cell
                if (!settingRows) RowColChange?.Invoke(this, new RowColChangeEventArgs(dgv.CurrentCellAddress.Y + 1, dgv.CurrentCellAddress.X + 1));
            };
            dgv.SelectionChanged += (s, e) => { if (!selecting) RaiseSelChange(); };
            dgv.CellPainting += OnCellPainting;
            dgv.RowPostPaint += OnRowPostPaint;
            // Widths the user drags are reported; those set through Column(c).Width are not.
            dgv.ColumnWidthChanged += (s, e) =>
            {
                if (!settingWidth && e.Column.AutoSizeMode != DataGridViewAutoSizeColumnMode.Fill) ColWidthChange?.Invoke(this, new ColWidthChangeEventArgs(e.Column.Index + 1));
            };
            dgv.RowHeadersWidthChanged += (s, e) => { if (!settingWidth) ColWidthChange?.Invoke(this, new ColWidthChangeEventArgs(0)); };
            dgv.MouseUp += (s, e) => MouseUp?.Invoke(this, e);
            dgv.CellMouseDown += (s, e) => dragFrom = dragTo = new Point(e.ColumnIndex, e.RowIndex);
            dgv.CellMouseMove += OnCellMouseMove;
            dgv.MouseClick += (s, e) => OnMouseClick(e);
        }

        public int Rows
        {
            get { return dgv.RowCount + 1; }
            // Rows set by the program move the active cell without a RowColChange: the user did not move.
            set { settingRows = true; dgv.RowCount = Math.Max(value - 1, 0); settingRows = false; }
        }

        public int Cols
        {
            get { return dgv.ColumnCount + 1; }
            set
            {
                dgv.ColumnCount = value - 1;
                foreach (DataGridViewColumn col in dgv.Columns) col.SortMode = DataGridViewColumnSortMode.NotSortable;
                ApplyExtendLastCol();
            }
        }

        public Cell ActiveCell
        {
            get { return new Cell(this, dgv.CurrentCellAddress.Y + 1, dgv.CurrentCellAddress.X + 1); }
        }

        // The DataGridView paints once the caller is done anyway; turning redraw back on repaints.
        public bool AutoRedraw
        {
            // Setting false is ignored here, so painting is not held back as it is in FlexCell
            // until AutoRedraw is set true again.
            set { if (value) dgv.Invalidate(); }
        }

        public ResizeEnum AllowUserResizing
        {
            set { dgv.AllowUserToResizeColumns = dgv.AllowUserToResizeRows = value == ResizeEnum.Both; }
        }

        public Color BackColorFixedSel
        {
            set { dgv.ColumnHeadersDefaultCellStyle.SelectionBackColor = dgv.RowHeadersDefaultCellStyle.SelectionBackColor = value; }
        }

        public bool BoldFixedCell
        {
            set { dgv.ColumnHeadersDefaultCellStyle.Font = dgv.RowHeadersDefaultCellStyle.Font = new Font(DefaultFont, value ? FontStyle.Bold : FontStyle.Regular); }
        }

        public Image CheckedImage { get; set; }

        public Image UncheckedImage { get; set; }

        public int DefaultRowHeight
        {
            get { return dgv.RowTemplate.Height; }
            set { dgv.RowTemplate.Height = value; }
        }

        public new Font DefaultFont
        {
            get { return dgv.DefaultCellStyle.Font ?? Font; }
            set { dgv.DefaultCellStyle.Font = value; }
        }

        public bool DisplayRowNumber { get; set; }

        public bool EditorVisible
        {
            get { return dgv.IsCurrentCellInEditMode || editBox != null; }
        }

        public bool ExtendLastCol
        {
            set { extendLastCol = value; ApplyExtendLastCol(); }
        }

        public Color GridColor
        {
            get { return dgv.GridColor; }
            set { dgv.GridColor = value; }
        }

        public int MouseRow
        {
            get { return MouseHit().RowIndex + 1; }
        }

        public int MouseCol
        {
            get { return MouseHit().ColumnIndex + 1; }
        }

        public int TopRow
        {
            get { return dgv.FirstDisplayedScrollingRowIndex + 1; }
            set { if (value > 0 && value < Rows) dgv.FirstDisplayedScrollingRowIndex = value - 1; }
        }

        public Color SelectionBorderColor { get; set; }

        /// <summary>
        /// The rectangle spanned by the selected cells, or the active cell when none is selected.
        /// </summary>
        public Selection Selection
        {
            get
            {
                int r1 = int.MaxValue, c1 = int.MaxValue, r2 = -1, c2 = -1;
                foreach (DataGridViewCell cell in dgv.SelectedCells)
                {
                    r1 = Math.Min(r1, cell.RowIndex + 1);
                    c1 = Math.Min(c1, cell.ColumnIndex + 1);
                    r2 = Math.Max(r2, cell.RowIndex + 1);
                    c2 = Math.Max(c2, cell.ColumnIndex + 1);
                }
                if (r2 < 0)
                {
                    r1 = r2 = dgv.CurrentCellAddress.Y + 1;
                    c1 = c2 = dgv.CurrentCellAddress.X + 1;
                }
                return new Selection(r1, c1, r2, c2);
            }
        }

        public Cell Cell(int row, int col)
        {
            return new Cell(this, row, col);
        }

        public Range Range(int row1, int col1, int row2, int col2)
        {
            return new Range(this, row1, col1, row2, col2);
        }

        public Column Column(int col)
        {
            return new Column(this, col);
        }

        public Row Row(int row)
        {
            return new Row(this, row);
        }

        /// <summary>
        /// The drop-down list of column col; ComboBox(0) is the list shared by every combo cell of a
        /// column that has none of its own, and it is emptied before each ComboDropDown.
        /// </summary>
        public ComboBox ComboBox(int col)
        {
            ComboBox box;
            if (!boxes.TryGetValue(col, out box))
            {
                boxes[col] = box = new ComboBox(this);
            }
            return box;
        }

        public void InsertRow(int row, int count)
        {
            dgv.Rows.Insert(row - 1, count);
        }

        // The DataGridView cell behind grid cell (r, c), header cells included.
        internal DataGridViewCell Dgc(int r, int c)
        {
            if (r == 0)
            {
                return c == 0 ? dgv.TopLeftHeaderCell : dgv.Columns[c - 1].HeaderCell;
            }
            return c == 0 ? dgv.Rows[r - 1].HeaderCell : dgv.Rows[r - 1].Cells[c - 1];
        }

        internal Info CellInfo(int r, int c)
        {
            DataGridViewCell cell = Dgc(r, c);
            return (Info)(cell.Tag ?? (cell.Tag = new Info()));
        }

        internal Info ColInfo(int c)
        {
            DataGridViewColumn col = dgv.Columns[c - 1];
            return (Info)(col.Tag ?? (col.Tag = new Info()));
        }

        internal bool Locked(int r, int c)
        {
            return CellInfo(r, c).Locked ?? ColInfo(c).Locked ?? false;
        }

        internal CellTypeEnum TypeOf(int r, int c)
        {
            return CellInfo(r, c).Type ?? ColInfo(c).Type ?? CellTypeEnum.TextBox;
        }

        // The text shown in a cell: the editor's while it is being edited, else the owner's.
        internal string TextOf(int r, int c)
        {
            if (editBox != null && r == editRow && c == editCol)
            {
                return editBox.Box.Text;
            }
            if (dgv.IsCurrentCellInEditMode && dgv.CurrentCellAddress == new Point(c - 1, r - 1))
            {
                return dgv.EditingControl.Text;
            }
            return (r == 0 || c == 0) ? Convert.ToString(Dgc(r, c).Value) : FetchText(r, c);
        }

        private string FetchText(int r, int c)
        {
            string text = CellInfo(r, c).Text;
            if (GetCellText != null)
            {
                GetCellTextEventArgs e = new GetCellTextEventArgs(r, c, text);
                GetCellText(this, e);
                if (e.Changed)
                {
                    return e.Text;
                }
            }
            return text;
        }

        // A user's edit: the owner may take it and cancel the grid's own store.
        private void Commit(int r, int c, string text)
        {
            SetCellTextEventArgs e = new SetCellTextEventArgs(r, c, text);
            SetCellText?.Invoke(this, e);
            if (!e.Cancel && r < Rows && c < Cols)
            {
                CellInfo(r, c).Text = text;
            }
            CellChange?.Invoke(this, new CellChangeEventArgs(r, c));
        }

        // A numeric column keeps DecimalLength decimals of what is typed.
        private string Round(int c, string text)
        {
            Info info = ColInfo(c);
            decimal value;
            if (info.Mask == MaskEnum.Numeric && info.Decimals >= 0 && decimal.TryParse(text, out value))
            {
                return Math.Round(value, info.Decimals).ToString();
            }
            return text;
        }

        internal void RaiseSelChange()
        {
            Selection s = Selection;
            Rectangle rect = Rectangle.FromLTRB(s.FirstCol, s.FirstRow, s.LastCol, s.LastRow);
            if (rect != lastSel)
            {
                lastSel = rect;
                SelChange?.Invoke(this, new SelChangeEventArgs(s.FirstCol));
            }
        }

        private DataGridView.HitTestInfo MouseHit()
        {
            Point p = dgv.PointToClient(MousePosition);
            return dgv.HitTest(p.X, p.Y);
        }

        private void ApplyExtendLastCol()
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                col.AutoSizeMode = (extendLastCol && col.Index == dgv.ColumnCount - 1) ? DataGridViewAutoSizeColumnMode.Fill : DataGridViewAutoSizeColumnMode.NotSet;
            }
        }

        private void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            int r = e.RowIndex + 1, c = e.ColumnIndex + 1;
            CellTypeEnum type = TypeOf(r, c);
            if (Locked(r, c) || type == CellTypeEnum.CheckBox || type == CellTypeEnum.ComboBox)
            {
                e.Cancel = true;
                if (!Locked(r, c) && type == CellTypeEnum.ComboBox) ShowCombo(r, c);
            }
        }

        private void OnCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            int r = e.RowIndex + 1, c = e.ColumnIndex + 1;
            if (r < 1 || c < 1 || e.Button != MouseButtons.Left || dragTo != dragFrom || Locked(r, c))
            {
                return;
            }
            switch (TypeOf(r, c))
            {
                case CellTypeEnum.CheckBox:
                    Commit(r, c, FetchText(r, c) == "True" ? "False" : "True");
                    Cell(r, c).Refresh();
                    break;
                case CellTypeEnum.ComboBox:
                    ShowCombo(r, c);
                    break;
                case CellTypeEnum.Button:
                    if (e.X >= dgv.Columns[c - 1].Width - ButtonWidth) ButtonClick?.Invoke(this, new ButtonClickEventArgs(r, c));
                    break;
            }
        }

        // Mono's DataGridView does not select by dragging: the cells a left-button drag spans are
        // selected here.
        private void OnCellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            Point to = new Point(e.ColumnIndex, e.RowIndex);
            if (e.Button != MouseButtons.Left || dragFrom.X < 0 || dragFrom.Y < 0 || to.X < 0 || to.Y < 0 || to == dragTo || EditorVisible)
            {
                return;
            }
            dragTo = to;
            selecting = true;
            dgv.ClearSelection();
            for (int r = Math.Min(dragFrom.Y, to.Y); r <= Math.Max(dragFrom.Y, to.Y); r++)
            {
                for (int c = Math.Min(dragFrom.X, to.X); c <= Math.Max(dragFrom.X, to.X); c++)
                {
                    dgv[c, r].Selected = true;
                }
            }
            selecting = false;
            RaiseSelChange();
        }

        private void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            e.Control.KeyPress -= OnEditorKeyPress;
            e.Control.KeyPress += OnEditorKeyPress;
            e.Control.TextChanged -= OnEditorTextChanged;
            e.Control.TextChanged += OnEditorTextChanged;
        }

        private void OnEditorKeyPress(object sender, KeyPressEventArgs e)
        {
            char ch = e.KeyChar;
            if (ColInfo(dgv.CurrentCellAddress.X + 1).Mask == MaskEnum.Numeric && !char.IsControl(ch) && !char.IsDigit(ch) && ch != '.' && ch != '-')
            {
                e.Handled = true;
            }
        }

        private void OnEditorTextChanged(object sender, EventArgs e)
        {
            if (dgv.IsCurrentCellInEditMode)
            {
                CellChanging?.Invoke(this, new CellChangingEventArgs(dgv.CurrentCellAddress.Y + 1, dgv.CurrentCellAddress.X + 1));
            }
        }

        // Opens the drop-down list over a combo cell.
        private void ShowCombo(int r, int c)
        {
            ComboBox box;
            if (!boxes.TryGetValue(c, out box))
            {
                box = ComboBox(0);
                box.Items.Clear();
            }
            ComboDropDown?.Invoke(this, new ComboDropDownEventArgs(c));
            Rectangle rect = dgv.GetCellDisplayRectangle(c - 1, r - 1, false);
            box.Box.SetBounds(rect.X, rect.Y, rect.Width, rect.Height);
            box.Box.DropDownWidth = box.dropDownWidth > 0 ? box.dropDownWidth : Math.Max(rect.Width, 1);
            editStart = FetchText(r, c);
            editBox = box;
            editRow = r;
            editCol = c;
            box.Box.SelectedIndex = box.Box.FindStringExact(editStart);
            if (box.Box.DropDownStyle != ComboBoxStyle.DropDownList) box.Box.Text = editStart;
            box.Box.Visible = true;
            box.Box.Focus();
        }

        // Closes the drop-down list; a changed pick is reported by ComboClick while the list still
        // shows it, then committed like a typed text.
        internal void EndCombo(bool commit, bool refocus)
        {
            ComboBox box = editBox;
            if (box == null)
            {
                return;
            }
            bool changed = commit && box.Box.Text != editStart;
            if (changed) ComboClick?.Invoke(this, new ComboClickEventArgs());
            editBox = null;
            if (refocus) dgv.Focus();
            box.Box.Visible = false;
            if (changed)
            {
                Commit(editRow, editCol, box.Box.Text);
                Cell(editRow, editCol).Refresh();
            }
        }

        // Focus leaving the grid commits a pending edit.
        protected override void OnLeave(EventArgs e)
        {
            dgv.EndEdit();
            EndCombo(true, false);
            base.OnLeave(e);
        }

        // The owner sees every key first, from the grid and from its editors; a key it handles
        // goes no further. Delete empties the selected cells the user may edit.
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            KeyEventArgs e = new KeyEventArgs(keyData);
            KeyDown?.Invoke(this, e);
            if (e.Handled)
            {
                return true;
            }
            if (editBox != null && (keyData == Keys.Enter || keyData == Keys.Escape))
            {
                EndCombo(keyData == Keys.Enter, true);
                return true;
            }
            if (keyData == Keys.Delete && !EditorVisible)
            {
                List<Point> cells = new List<Point>();
                foreach (DataGridViewCell cell in dgv.SelectedCells)
                {
                    cells.Add(new Point(cell.ColumnIndex + 1, cell.RowIndex + 1));
                }
                foreach (Point p in cells)
                {
                    if (p.Y < Rows && !Locked(p.Y, p.X) && TypeOf(p.Y, p.X) != CellTypeEnum.CheckBox) Commit(p.Y, p.X, "");
                }
                dgv.Invalidate();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                // Mono draws header text to the left whatever its style says, so it is drawn here.
                DataGridViewContentAlignment a = e.CellStyle.Alignment;
                TextFormatFlags flags = a == DataGridViewContentAlignment.MiddleCenter ? TextFormatFlags.HorizontalCenter
                    : a == DataGridViewContentAlignment.MiddleRight ? TextFormatFlags.Right : TextFormatFlags.Left;
                e.Paint(e.ClipBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
                TextRenderer.DrawText(e.Graphics, Convert.ToString(e.FormattedValue), e.CellStyle.Font, e.CellBounds, e.CellStyle.ForeColor, flags | TextFormatFlags.VerticalCenter);
                e.Handled = true;
                return;
            }
            if (e.ColumnIndex < 0)
            {
                return;
            }
            int r = e.RowIndex + 1, c = e.ColumnIndex + 1;
            CellTypeEnum type = TypeOf(r, c);
            Rectangle b = e.CellBounds;
            if (type == CellTypeEnum.CheckBox)
            {
                e.Paint(e.ClipBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
                bool on = Convert.ToString(e.Value) == "True";
                Rectangle box = new Rectangle(b.X + (b.Width - 13) / 2, b.Y + (b.Height - 13) / 2, 13, 13);
                Image image = on ? CheckedImage : UncheckedImage;
                if (image != null) e.Graphics.DrawImage(image, box);
                else ControlPaint.DrawCheckBox(e.Graphics, box, on ? ButtonState.Checked : ButtonState.Normal);
            }
            else
            {
                e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
            }
            if (type == CellTypeEnum.Button && !Locked(r, c))
            {
                Rectangle button = new Rectangle(b.Right - ButtonWidth - 1, b.Y, ButtonWidth, b.Height - 1);
                ControlPaint.DrawButton(e.Graphics, button, ButtonState.Normal);
                TextRenderer.DrawText(e.Graphics, "...", Font, button, ForeColor);
            }
            if (dgv.CurrentCellAddress == new Point(e.ColumnIndex, e.RowIndex))
            {
                using (Pen pen = new Pen(SelectionBorderColor, 2))
                {
                    e.Graphics.DrawRectangle(pen, b.X + 1, b.Y + 1, b.Width - 3, b.Height - 3);
                }
            }
            e.Handled = true;
        }

        private void OnRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            if (DisplayRowNumber)
            {
                Rectangle header = new Rectangle(e.RowBounds.X, e.RowBounds.Y, dgv.RowHeadersWidth, e.RowBounds.Height);
                TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), Font, header, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
