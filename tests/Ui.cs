using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>What the tests do to the programs' forms as a user would: press a tool button, find a control, answer a file dialog, pick in a combo cell, run a handler; and the Excel file a user would bring.</summary>
    static class Ui
    {
        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static T Field<T>(object target, string name)
        {
            Type type = target.GetType();
            while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null) type = type.BaseType;
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        // Answers the next file dialog with a path, as typed into its file name box; offered gets the name the box showed.
        public static void OnFileDialog(string path, Action<string> offered = null)
        {
            Timer timer = new Timer { Interval = 300, Enabled = true };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
                if (form == null) return;
                timer.Dispose();
                ComboBox box = Field<ComboBox>(Field<FileDialog>(form, "owner"), "fileNameComboBox");
                offered?.Invoke(box.Text);
                box.Text = path;
                Field<Button>(Field<FileDialog>(form, "owner"), "openSaveButton").PerformClick();
            };
        }

        public static void Click(Form form, string strip, string button)
        {
            Find<ToolStrip>(form, strip).Items[button].PerformClick();
            Application.DoEvents();
        }

        // Picks the shown text in a grid's combo cell through its editing box, as a user picks it.
        public static void Pick(DataGridView grid, DataGridViewRow row, string column, string shown)
        {
            grid.CurrentCell = row.Cells[column];
            grid.BeginEdit(true);
            ComboBox box = (ComboBox)grid.EditingControl;
            box.SelectedIndex = box.FindStringExact(shown);
            grid.EndEdit();
        }

        /// <summary>Writes a new .xlsx in the temp folder with one sheet, a row per array: strings as text, others as numbers.</summary>
        public static string Workbook(string sheetName, params object[][] rows)
        {
            string xls = Path.Combine(Path.GetTempPath(), "bill" + Guid.NewGuid().ToString("N") + ".xlsx");
            NPOI.XSSF.UserModel.XSSFWorkbook book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet = book.CreateSheet(sheetName);
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] is string) (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue((string)rows[r][c]);
                    else (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c]));
            using (FileStream fs = File.Create(xls)) book.Write(fs);
            return xls;
        }
    }
}
