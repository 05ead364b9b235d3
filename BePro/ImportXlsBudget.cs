using System.Data;
using TelneLix;

namespace BePro
{
    /// <summary>
    /// Excel预算导入：把所选 Excel 预算表的数据行读入调用者的 xlsData（序号、定额编号、项目名称、单位、工程量、单价及其人材机、合价及其人材机）。
    /// </summary>
    class ImportXlsBudget : ImportExcel
    {
        /// <summary>
        /// The base takes the table first and the path second.
        /// </summary>
        public ImportXlsBudget(string path, DataTable xlsData) : base(xlsData, path)
        {
            Text = "导入Excel预算表";
        }
    }
}
