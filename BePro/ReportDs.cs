using System;
using System.Data;

namespace BePro
{
    /// <summary>
    /// 报表数据集：FillReportTable / QuotaedPrice 按列序写入的各报表数据表
    /// </summary>
    internal class ReportDs : DataSet
    {
        public ReportDs()
        {
            DataSetName = "ReportDs";
            // Callers write rows by column order, so inserting or reordering a column shifts every
            // value after it.
            Add("Fyhz", "xsxh", "fymc", "jsgs", "rate:m", "fees:m", "code", "beiz", "band:b");
            Add("Qfcx", "xsxh", "fymc", "jsgs", "rate:m", "fees:m", "code", "clrow:b", "group:b");
            Add("Fbfx", "xh:i", "bh", "mc", "dw", "gcyl:m", "dj:m", "drgf:m", "dclf:m", "djxf:m", "hj:m", "hrgf:m", "hclf:m", "hjxf:m", "band:b");
            Add("Cljc", "xh:i", "clmc", "cldw", "clyl:m", "jcjg:m", "scjg:m", "jc:m", "caic:m");
            Add("Qtcl", "xh:i", "clmc", "cldw", "clyl:m", "cljg:m", "hjje:m");
            Add("Sbmx", "xh:i", "clmc", "cldw", "cljg:m", "clyl:m", "hjje:m");
            Add("Zycl", "clbh", "clmc", "cldw", "clyl:m", "scjg:m", "hjje:m");
            Add("Jgcl", "clbh", "clmc", "cldw", "clyl:m", "scjg:m", "hjje:m");
            Add("Cl_1", "clbh", "clmc", "cldw", "clyl:m", "scjg:m");
            // Cl_2 and Jx_2 hold two records per row, and the second record's column names end in
            // 2.
            Add("Cl_2", "clbh", "clmc", "cldw", "clyl:m", "scjg:m", "clbh2", "clmc2", "cldw2", "clyl2:m", "scjg2:m");
            Add("Jx_1", "clbh", "clmc", "cldw", "clyl:m", "cljg:m");
            Add("Jx_2", "clbh", "clmc", "cldw", "clyl:m", "cljg:m", "clbh2", "clmc2", "cldw2", "clyl2:m", "cljg2:m");
            Add("Gcmx", "xhao:i", "gcmc", "bzje:m", "shje:m", "hjje:m", "flag:b");
            Add("Dwbj", "xh:i", "bh", "mc", "dw", "gcyl:m", "hj:m", "hjzc:m", "hjaz:m", "cc:m", "dj:m", "djzc:m", "djaz:m", "band:b");
        }

        //列名后缀 :m decimal, :i int, :b byte，其余 string
        private void Add(string name, params string[] columns)
        {
            DataTable table = Tables.Add(name);
            foreach (string c in columns)
            {
                // Only the first suffix is read. Any suffix other than m or i, for example ":x",
                // gives byte, not string.
                string[] p = c.Split(':');
                Type type = p.Length == 1 ? typeof(string) : p[1] == "m" ? typeof(decimal) : p[1] == "i" ? typeof(int) : typeof(byte);
                // Repeating a column name in one table throws when the data set is constructed.
                table.Columns.Add(p[0], type);
            }
        }

        /// <summary>
        /// Every table is added in the constructor, so these accessors never return null.
        /// </summary>
        public DataTable Fyhz { get { return Tables["Fyhz"]; } }
        public DataTable Qfcx { get { return Tables["Qfcx"]; } }
        public DataTable Fbfx { get { return Tables["Fbfx"]; } }
        public DataTable Cljc { get { return Tables["Cljc"]; } }
        public DataTable Qtcl { get { return Tables["Qtcl"]; } }
        public DataTable Sbmx { get { return Tables["Sbmx"]; } }
        public DataTable Zycl { get { return Tables["Zycl"]; } }
        public DataTable Jgcl { get { return Tables["Jgcl"]; } }
        public DataTable Cl_1 { get { return Tables["Cl_1"]; } }
        public DataTable Cl_2 { get { return Tables["Cl_2"]; } }
        public DataTable Jx_1 { get { return Tables["Jx_1"]; } }
        public DataTable Jx_2 { get { return Tables["Jx_2"]; } }
        public DataTable Gcmx { get { return Tables["Gcmx"]; } }
        public DataTable Dwbj { get { return Tables["Dwbj"]; } }
    }
}
