using System;
using System.Data;

namespace BelteVia
{
    /// <summary>
    /// 报表数据集：报表(.rdlc)与导出Excel(ExportExcel.xml)按表名取用，由 LeDocForm.FillReportTable 填充。
    /// 每表都有 group（连续打印分组）列；Fbfx 另有 band（0 分部、1 清单）列。
    /// </summary>
    internal class ReportDs : DataSet
    {
        private static readonly string[] Schema =
        {
            "Fbfx:group,band:byte,xh,bh,mc,tzms,dw,gcyl:decimal,dj:decimal,hj:decimal,zgj:decimal,beiz",
            "Csxm:group,xh,mc,gs,js:decimal,bl:decimal,je:decimal,beiz",
            "Qtxm:group,xh,mc,dw,je:decimal,beiz",
            "Qtmx:group,otid:int,xh,bh,mc,dw,sl:decimal,dj:decimal,je:decimal,beiz",
            "Rcj:group,xh,clbh,clmc,cldw,clyl:decimal,scjg:decimal,schj:decimal,beiz",
            "Fyhz:group,xsxh,fymc,jsgs,rate:decimal,fees:decimal,beiz",
            "Gcxm:group,xh,gcmc,zzj:decimal,aqwm:decimal,gf:decimal,zgj:decimal"
        };

        public ReportDs()
        {
            DataSetName = "ReportDs";
            foreach (string spec in Schema)
            {
                DataTable table = Tables.Add(spec.Substring(0, spec.IndexOf(':')));
                foreach (string col in spec.Substring(spec.IndexOf(':') + 1).Split(','))
                {
                    string[] nt = col.Split(':');
                    Type type = nt.Length == 1 ? (nt[0] == "group" ? typeof(int) : typeof(string))
                        : nt[1] == "byte" ? typeof(byte) : nt[1] == "int" ? typeof(int) : typeof(decimal);
                    table.Columns.Add(nt[0], type).DefaultValue = nt[0] == "group" ? (object)0 : DBNull.Value;
                }
            }
        }
    }
}
