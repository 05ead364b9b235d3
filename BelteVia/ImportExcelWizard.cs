using System.Data;
using System.Windows.Forms;
using TelneLix;

namespace BelteVia
{
    /// <summary>
    /// Excel清单导入：选择 Excel 工程量清单，把数据行读入调用者的表（序号、项目编码、定额编号、项目名称、项目特征、计量单位、工程量）；
    /// chkUsingQuota 让调用者在导入后自动套用定额。
    /// </summary>
    class ImportExcelWizard : ImportExcel
    {
        internal CheckBox chkUsingQuota;

        /// <summary>
        /// This passes null as the path, and adds the checkbox to the base's button panel.
        /// </summary>
        public ImportExcelWizard(DataTable table) : base(table, null)
        {
            chkUsingQuota = new CheckBox { Text = "导入后自动套用定额", AutoSize = true, Margin = new Padding(3, 8, 24, 3) };
            pnlButtons.Controls.Add(chkUsingQuota);
            Text = "导入Excel工程量清单";
        }
    }
}
