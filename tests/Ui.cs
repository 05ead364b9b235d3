using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>What the tests do to the programs' forms as a user would: press a tool button, find a control, run a handler; and the Excel file a user would bring.</summary>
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

        public static void Click(Form form, string strip, string button)
        {
            Find<ToolStrip>(form, strip).Items[button].PerformClick();
            Application.DoEvents();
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
