using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using NPOI.SS.UserModel;

namespace TelneLix
{
    /// <summary>
    /// 导入Excel：读出一张 .xls/.xlsx 工作表，由用户指定数据起始行及各项对应的列，把数据行写入调用者给出的表。
    /// The caller's table decides what is read: each of its columns gets a column of the sheet
    /// (by default the one at the same position), strings are taken as text and numeric columns
    /// as numbers. Rows whose chosen cells are all empty are skipped. The two programs' import
    /// dialogs (ImportXlsBudget, ImportExcelWizard) are this form on their own tables.
    /// </summary>
    public class ImportExcel : Form
    {
        private static readonly Dictionary<string, string> captions = new Dictionary<string, string>
        {
            { "xhao", "序号" }, { "qdbh", "项目编码" }, { "debh", "定额编号" }, { "xmmc", "项目名称" }, { "tzms", "项目特征" },
            { "dedw", "单位" }, { "jldw", "计量单位" }, { "gcyl", "工程量" }, { "djje", "单价" }, { "djrg", "单价人工费" },
            { "djcl", "单价材料费" }, { "djjx", "单价机械费" }, { "hjje", "合价" }, { "hjrg", "合价人工费" }, { "hjcl", "合价材料费" }, { "hjjx", "合价机械费" }
        };

        private DataTable target;
        private IWorkbook workbook;
        private IFormulaEvaluator evaluator;
        private DataTable sheetTable;
        private TextBox txtFile;
        private Button btnBrowse;
        private ComboBox cmbSheet;
        private NumericUpDown nudFirstRow;
        private FlowLayoutPanel pnlColumns;
        private ComboBox[] cmbColumns;
        private DataGridView dgvPreview;
        protected FlowLayoutPanel pnlButtons;
        private Button btnOK;
        private Button btnCancel;

        public ImportExcel(DataTable target, string path)
        {
            this.target = target;
            InitializeComponent();
            if (!string.IsNullOrEmpty(path))
                OpenWorkbook(path);
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(900, 460);
            Panel pnlFile = new Panel { Dock = DockStyle.Top, Height = 32 };
            txtFile = new TextBox { Location = new Point(50, 6), Size = new Size(420, 21), ReadOnly = true };
            btnBrowse = new Button { Text = "浏览…", Location = new Point(476, 4), Size = new Size(60, 24) };
            btnBrowse.Click += btnBrowse_Click;
            cmbSheet = new ComboBox { Location = new Point(590, 6), Size = new Size(120, 20), DropDownStyle = ComboBoxStyle.DropDownList };
            cmbSheet.SelectedIndexChanged += (s, e) => { if (cmbSheet.SelectedIndex >= 0) ReadSheet(); };
            nudFirstRow = new NumericUpDown { Location = new Point(790, 6), Size = new Size(60, 21), Minimum = 1, Maximum = 1048576 };
            pnlFile.Controls.AddRange(new Control[] { new Label { Text = "文件：", Location = new Point(8, 9), AutoSize = true }, txtFile, btnBrowse,
                new Label { Text = "工作表：", Location = new Point(542, 9), AutoSize = true }, cmbSheet,
                new Label { Text = "数据起始行：", Location = new Point(716, 9), AutoSize = true }, nudFirstRow });
            pnlColumns = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 50 };
            cmbColumns = new ComboBox[target.Columns.Count];
            for (int i = 0; i < target.Columns.Count; i++)
            {
                string name = target.Columns[i].ColumnName;
                cmbColumns[i] = new ComboBox { Dock = DockStyle.Bottom, DropDownStyle = ComboBoxStyle.DropDownList };
                Panel pnlColumn = new Panel { Size = new Size(66, 42), Margin = new Padding(1) };
                pnlColumn.Controls.Add(cmbColumns[i]);
                pnlColumn.Controls.Add(new Label { Text = captions.ContainsKey(name) ? captions[name] : name, Dock = DockStyle.Top });
                pnlColumns.Controls.Add(pnlColumn);
            }
            dgvPreview = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
            btnCancel = new Button { Text = "取消", Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            btnOK = new Button { Text = "导入", Size = new Size(75, 24) };
            btnOK.Click += btnOK_Click;
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOK });
            Controls.Add(dgvPreview);
            Controls.Add(pnlColumns);
            Controls.Add(pnlFile);
            Controls.Add(pnlButtons);
            CancelButton = btnCancel;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "导入Excel数据";
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "电子表格(*.xls;*.xlsx)|*.xls;*.xlsx", Title = "选择文件" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    OpenWorkbook(dialog.FileName);
            }
        }

        private void OpenWorkbook(string path)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    workbook = WorkbookFactory.Create(stream);
                evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            }
            catch (Exception)
            {
                MessageBox.Show("      无法读取此文件，请确认它是Excel电子表格。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            txtFile.Text = path;
            cmbSheet.Items.Clear();
            for (int i = 0; i < workbook.NumberOfSheets; i++)
                cmbSheet.Items.Add(workbook.GetSheetName(i));
            cmbSheet.SelectedIndex = workbook.NumberOfSheets > 0 ? workbook.ActiveSheetIndex : -1;
        }

        /// <summary>
        /// Loads the chosen sheet into the preview (column "行" is the sheet's row number, then one
        /// column per sheet column A, B, ...), offers its columns to each item and guesses the
        /// first data row as the first row whose column A holds a number (序号 comes first).
        /// </summary>
        private void ReadSheet()
        {
            ISheet sheet = workbook.GetSheetAt(cmbSheet.SelectedIndex);
            sheetTable = new DataTable();
            sheetTable.Columns.Add("行", typeof(int));
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                    continue;
                while (sheetTable.Columns.Count <= row.LastCellNum)
                    sheetTable.Columns.Add(ColumnName(sheetTable.Columns.Count - 1), typeof(object));
                DataRow dr = sheetTable.Rows.Add(r + 1);
                for (int c = 0; c < row.LastCellNum; c++)
                    dr[c + 1] = CellValue(row.GetCell(c), evaluator);
            }
            dgvPreview.DataSource = sheetTable;
            for (int i = 0; i < cmbColumns.Length; i++)
            {
                cmbColumns[i].Items.Clear();
                cmbColumns[i].Items.Add("（无）");
                for (int c = 1; c < sheetTable.Columns.Count; c++)
                    cmbColumns[i].Items.Add(sheetTable.Columns[c].ColumnName);
                cmbColumns[i].SelectedIndex = i + 1 < cmbColumns[i].Items.Count ? i + 1 : 0;
            }
            nudFirstRow.Value = 1;
            foreach (DataRow dr in sheetTable.Rows)
            {
                if (sheetTable.Columns.Count > 1 && dr[1] is decimal)
                {
                    nudFirstRow.Value = (int)dr[0];
                    break;
                }
            }
        }

        private static string ColumnName(int index)
        {
            return index < 26 ? ((char)('A' + index)).ToString() : ColumnName(index / 26 - 1) + (char)('A' + index % 26);
        }

        private static object CellValue(ICell cell, IFormulaEvaluator evaluator)
        {
            if (cell == null)
                return DBNull.Value;
            // Formulas are worked out again, as a file need not hold their results.
            if (cell.CellType == CellType.Formula)
            {
                try { evaluator.EvaluateFormulaCell(cell); }
                catch (Exception) { }
            }
            switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
            {
                case CellType.Numeric:
                    return (decimal)cell.NumericCellValue;
                case CellType.String:
                    string text = cell.StringCellValue.Trim();
                    return text == "" ? (object)DBNull.Value : text;
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
                default:
                    return DBNull.Value;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (sheetTable == null)
            {
                MessageBox.Show("      请先选择要导入的Excel文件。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            foreach (DataRow row in sheetTable.Rows)
            {
                if ((int)row[0] < nudFirstRow.Value)
                    continue;
                DataRow dr = target.NewRow();
                bool any = false;
                for (int i = 0; i < cmbColumns.Length; i++)
                {
                    object value = cmbColumns[i].SelectedIndex > 0 ? row[cmbColumns[i].SelectedIndex] : DBNull.Value;
                    Type type = target.Columns[i].DataType;
                    decimal number = 0;
                    if (value is DBNull)
                        continue;
                    if (type == typeof(string))
                        dr[i] = Convert.ToString(value, CultureInfo.CurrentCulture);
                    else if (value is decimal || decimal.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out number))
                    {
                        // A number too large for the item (e.g. a code in the 序号 column) is left out.
                        try { dr[i] = Convert.ChangeType(value is decimal ? value : number, type); }
                        catch (OverflowException) { continue; }
                    }
                    else
                        continue;
                    any = true;
                }
                if (any)
                    target.Rows.Add(dr);
            }
            DialogResult = DialogResult.OK;
        }
    }
}
