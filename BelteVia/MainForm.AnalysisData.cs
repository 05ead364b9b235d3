/*
 * Recomputes a quota item's consumption factor by walking from the second-conversion row up
 * through its parent rows and multiplying the factors they carry. Each level's blank blog sets the
 * result to zero.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace BelteVia
{
    #region 主窗体程序
    internal partial class MainForm : Form
    {
        #region 复算定额消耗量
        //复算定额资源消耗量
        private decimal OriginalQuotaDosage(DataSet ds, int hlid, byte band)  //复算时计算各定额子项的消耗量（含换算／和或差换算）
        {
            // Neutral factor, so levels that are skipped leave the product unchanged.
            decimal dl = 1;
            DataRow ra = null;
            DataRow rr = null;
            DataRow rd = null;
            if (band > 1) //复算能用于2次换算的定额，在换里的
            {
                ra = ds.Tables["Again"].Rows.Find(hlid);
                dl = (decimal)ra["clyl"];
            }
            if (band > 0) //复算能用于一次换算的定额，且为换入
            {
                // Go through the relation when a second-conversion row exists; otherwise look up
                // the conversion row directly by hlid.
                if (ra != null)
                    rr = ra.GetParentRow("ResolveAgain");
                else
                    rr = ds.Tables["Resolve"].Rows.Find(hlid);
                if (rr != null)
                {
                    if ((string)rr["blog"] != "")
                    {
                        string[] bg = ((string)rr["blog"]).Split(';');
                        // The fifth semicolon-separated field is this level's multiplier; for
                        // example, clyl 2 times 1.5 gives 3.
                        dl *= Convert.ToDecimal(bg[4]);
                    }
                    else
                        dl = 0;
                }
            }
            if (rr != null)
                rd = rr.GetParentRow("DetailResolve");
            else
                rd = ds.Tables["Detail"].Rows.Find(hlid);
            if (rd != null)
            {
                if ((string)rd["blog"] != "")
                {
                    string[] bg = ((string)rd["blog"]).Split(';');
                    // The sixth field of the detail row's blog multiplies in last; for example, 3
                    // times 0.3 gives 0.9.
                    dl *= Convert.ToDecimal(bg[5]);
                }
                else
                    dl = 0;
            }
            // Midpoints round outward, so 0.12345 becomes 0.1235.
            return Math.Round(dl, 4, MidpointRounding.AwayFromZero);
        }
        #endregion
    }
    #endregion
}
