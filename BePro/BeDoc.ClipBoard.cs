/*
 * Copies quota rows, with their three nested levels of material rows, into a clipboard object and
 * writes them back into the Quota table of the shared Ds data set. Copy turns each selected row
 * into a QuotaEntry tree through CopyQuotaEntry. Paste picks or creates a target row for each
 * entry, fills it through PasteQuotaEntry, then recalculates it with CalcQuota. To find blank rows
 * it may reuse, paste reads the Quota table's fbid, zmxh, zmid and bh columns. The file also
 * builds two small lookup tables and returns the field-name lists used when project information is
 * copied.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using FlexCell;
using TelneLix;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
namespace BePro
{
    partial class BeDoc : System.IDisposable
    {
        #region BeDoc委托
        /// <summary>
        /// Process委托
        /// </summary>
        /// <param name="visible">是否显示进度条</param>
        /// <param name="maximum">最大值</param>
        /// <param name="value">当前值</param>
        /// <param name="label">增加的表单名称</param>
        public delegate void ProgressBarEventHandler(bool visible, int maximum, int value, string label);
        private delegate void CalcInsideQuota(DataRow dataRow);
        public delegate DataRow AddOtherEquipHandler(DataRow dataRow);
        /// <summary>
        /// 分部分项工程量表数据发生变化委托
        /// </summary>
        /// <param name="row">行号</param>
        /// <param name="columnName">列名</param>
        public delegate void SepQutTableChangeEventHandler(int row, string columnName);
        #endregion
        #region BeDoc枚举
        public enum CollectClassification
        {
            summary = 0,
            bytype = 1,
        }
        /// <summary>
        /// 收藏代码枚举
        /// </summary>
        private void ConstructionCollectCodeEnum()
        {
            // Assigns CollectCodeEnum a table with two string columns, code and describe, then
            // adds one row per collect code in a fixed order.
            using (CollectCodeEnum = new DataTable())
            {
                CollectCodeEnum.Columns.Add("code", typeof(string));
                CollectCodeEnum.Columns.Add("describe", typeof(string));
                CollectCodeEnum.Rows.Add(new object[] { "GLF", "企业管理费" });
                CollectCodeEnum.Rows.Add(new object[] { "LR", "利润" });
                CollectCodeEnum.Rows.Add(new object[] { "CSF", "措施项目费" });
                CollectCodeEnum.Rows.Add(new object[] { "AQCS", "安全措施费" });
                CollectCodeEnum.Rows.Add(new object[] { "RGTZ", "人工费调增" });
                CollectCodeEnum.Rows.Add(new object[] { "GF", "规费" });
                CollectCodeEnum.Rows.Add(new object[] { "SJ", "税金" });
                CollectCodeEnum.Rows.Add(new object[] { "ZZJ", "工程造价" });
            }
        }
        /// <summary>
        /// 投资计算基数枚举
        /// </summary>
        private void ConstructionTzxmJsjsEnum()
        {
            // Assigns TzxmJsjsEnum a table whose jsjs and describe columns hold the same text in
            // every row, one row per calculation base.
            using (TzxmJsjsEnum = new DataTable())
            {
                TzxmJsjsEnum.Columns.Add("jsjs", typeof(string));
                TzxmJsjsEnum.Columns.Add("describe", typeof(string));
                TzxmJsjsEnum.Rows.Add(new object[] { "人工费", "人工费" });
                TzxmJsjsEnum.Rows.Add(new object[] { "机械费", "机械费" });
                TzxmJsjsEnum.Rows.Add(new object[] { "吊装机械费", "吊装机械费" });
                TzxmJsjsEnum.Rows.Add(new object[] { "垂直机械费", "垂直机械费" });
                TzxmJsjsEnum.Rows.Add(new object[] { "其它机械费", "其它机械费" });
            }
        }
        #endregion
        #region 静态方法
        /// <summary>
        /// 工程信息中需要复制的字段
        /// </summary>
        /// <returns>array of strings</returns>
        public static string[] NeedCopyInfoFileds()
        {
            // A new array is built on every call, so a caller may change the returned array
            // without affecting later calls.
            return new string[] { "gcmc", "bdbh", "zybh", "wjlb", "dedh", "zrdw", "isss",
                "istd", "hlws", "zbmc", "jzmj", "zbdw", "zjqz", "iszd", "zdbt", "dyrq",
                "dyrj", "jsdw", "sgqy", "bzdw", "shdw", "sddw", "gcxz", "zjly", "glms", "beiz" };
        }
        /// <summary>
        /// 工程信息中需要赋值当前时间的字段
        /// </summary>
        /// <returns></returns>
        public static string[] NeedSetDateFields()
        {
            // Only the gxrq field is listed, so only that field gets the current time.
            return new string[] { "gxrq" };
        }
        #endregion
        /// <summary>
        /// 公共复制功能
        /// </summary>
        /// <param name="selectedRows">复制的数据行集合</param>
        /// <param name="clipBoard">剪贴板</param>
        public void QuotaClipBoard_Copy(List<DataRow> selectedRows, QuotaClipBoard clipBoard)
        {
            // An empty selection leaves the clipboard untouched, so whatever was copied before can
            // still be pasted.
            if (selectedRows.Count > 0)
            {
                // The clipboard is cleared first so that it holds only this selection, in the
                // order of selectedRows.
                clipBoard.Clear();
                foreach (DataRow row in selectedRows)
                {
                    QuotaEntry entry = CopyQuotaEntry(row);
                    clipBoard.QuotaEntryCollection.Add(entry);
                }
            }
        }
        /// <summary>
        /// 公共粘贴功能
        /// </summary>
        /// <param name="clipBoard">剪贴板</param>
        /// <param name="display">粘贴接收DataRowView</param>
        /// <param name="pasteGcyl">是否粘贴工程用量</param>
        /// <returns>粘贴后的第一行DataRow</returns>
        public DataRow QuotaClipBoard_Paste(QuotaClipBoard clipBoard, DataRowView display, bool pasteGcyl)
        {
            DataRow firstAdded = null;
            DataRow quota = null;
            // createTag turns true once a new quota row has been added. From then on the loop
            // stops looking for a blank next row and adds a fresh row whenever the current one has
            // a bh.
            bool createTag = false;
            if (display != null)
            {
                // For a band 0 row, its id is used as fbid. The first row under it (zmxh=1) is
                // reused only if its bh is empty; otherwise a new quota row is added with
                // AddQuota(0, fbid).
                if ((byte)display["band"] == 0)
                {
                    int fbid = (int)display["id"];
                    using (DataView view = new DataView(Ds.Tables["Quota"], string.Format("fbid={0} and zmxh=1", fbid), "", DataViewRowState.CurrentRows))
                    {
                        if (view.Count > 0 && (string)view[0].Row["bh"] == "")
                        {
                            quota = view[0].Row;
                        }
                    }
                    if (quota == null)
                    {
                        quota = AddQuota(0, fbid);
                        createTag = true;
                    }
                }
                else
                {
                    // For any other band, the row returned by GetSeparateQuotaDataRow is the
                    // starting target, and it may already be filled.
                    quota = GetSeparateQuotaDataRow(display);
                }
            }
            else
            {
                // With no display row, a new separate row and a first quota row under its fbid are
                // added, so pasting always has a target.
                DataRow sep = AddSeparate(0);
                quota = AddQuota(0, (int)sep["fbid"]);
                createTag = true;
            }
            foreach (QuotaEntry entry in clipBoard.QuotaEntryCollection)
            {
                // Example: the target fbid=7, zmxh=1 row was reused and now holds entry 1. For
                // entry 2 the loop looks at the fbid=7, zmxh=2 row, reuses it if its bh is empty,
                // and otherwise falls through to AddQuota below.
                if ((string)quota["bh"] != "" && !createTag)
                {
                    string fliter = string.Format("fbid={0} and zmxh={1}", quota["fbid"], (int)quota["zmxh"] + 1);
                    using (DataView view = new DataView(Ds.Tables["Quota"], fliter, "", DataViewRowState.CurrentRows))
                    {
                        if (view.Count > 0 && (string)view[0].Row["bh"] == "")
                        {
                            quota = view[0].Row;
                        }
                    }
                }
                // A row with a non-empty bh is never overwritten; a new row is added using the
                // current row's zmid and fbid instead.
                if ((string)quota["bh"] != "")
                {
                    quota = AddQuota((int)quota["zmid"], (int)quota["fbid"]);
                    createTag = true;
                }
                PasteQuotaEntry(entry, quota, pasteGcyl);
                // CalcQuota runs after PasteQuotaEntry, so the recalculation sees the pasted
                // detail rows.
                CalcQuota(quota);
                // Only the first target row is kept, so the caller can select or scroll to the
                // start of the pasted block.
                if (firstAdded == null)
                {
                    firstAdded = quota;
                }
            }
            // Gather runs once after the whole loop rather than once per entry, and only when
            // quantities were pasted.
            if (pasteGcyl)
            {
                Gather();
            }
            // With an empty clipboard, null is returned even though a blank separate or quota row
            // may already have been added above.
            return firstAdded;
        }
        #region 复制定额库表剪贴板相关方法
        /// <summary>
        /// Builds a QuotaEntry tree from a quota row: QuotaDetail children become HlxEntry objects,
        /// their DetailResolve children become FjxEntry objects, and those rows' ResolveAgain
        /// children become ErxEntry objects. Every column is read with a direct cast, so each
        /// copied column must hold a non-null value of the cast type; a DBNull value makes the cast
        /// throw InvalidCastException. gcyl is always copied, and PasteQuotaEntry decides whether
        /// to use it.
        /// </summary>
        private QuotaEntry CopyQuotaEntry(DataRow quota)
        {
            QuotaEntry entry = new QuotaEntry((string)quota["dedh"]);
            entry.Debh = (string)quota["bh"];
            entry.Xmmc = (string)quota["mc"];
            entry.Dedw = (string)quota["dw"];
            entry.Ylgs = (string)quota["ylgs"];
            entry.Gcyl = (decimal)quota["gcyl"];
            entry.Beiz = (string)quota["beiz"];
            entry.Rgfc = (decimal)quota["rgfc"];
            entry.Clfc = (decimal)quota["clfc"];
            entry.Jxfc = (decimal)quota["jxfc"];
            entry.Rgxs = (decimal)quota["rgxs"];
            entry.Clxs = (decimal)quota["clxs"];
            entry.Jxxs = (decimal)quota["jxxs"];
            entry.Zmlb = (byte)quota["zmlb"];
            entry.Csxm = (bool)quota["csxm"];
            entry.Tzxm = (bool)quota["tzxm"];
            entry.Tzxx = (string)quota["tzxx"];
            entry.Deid = (int)quota["deid"];
            entry.Mlid = (int)quota["mlid"];
            entry.Chao = (byte)quota["chao"];
            entry.Xjws = (byte)quota["xjws"];
            // Child rows are visited in the order GetChildRows returns them, and the same order is
            // used when pasting. The dtxh and rsxh indexes are carried across so the pasted rows
            // keep their numbering.
            foreach (DataRow row in quota.GetChildRows("QuotaDetail"))
            {
                HlxEntry hlx = new HlxEntry((int)row["dtxh"]);
                hlx.Clbh = (string)row["clbh"];
                hlx.Clmc = (string)row["clmc"];
                hlx.Cldw = (string)row["cldw"];
                hlx.Cljg = (decimal)row["cljg"];
                hlx.Yssj = (decimal)row["yssj"];
                hlx.Jsjs = (string)row["jsjs"];
                hlx.Clyl = (decimal)row["clyl"];
                hlx.Clbz = (byte)row["clbz"];
                hlx.Iswz = (bool)row["iswz"];
                hlx.Isrs = (bool)row["isrs"];
                hlx.Iszc = (bool)row["iszc"];
                hlx.Rgf = (decimal)row["rgf"];
                hlx.Clf = (decimal)row["clf"];
                hlx.Jxf = (decimal)row["jxf"];
                hlx.Tpbh = (string)row["tpbh"];
                hlx.Blog = (string)row["blog"];
                entry.Hlxs.Add(hlx);
                foreach (DataRow crow in row.GetChildRows("DetailResolve"))
                {
                    FjxEntry fjx = new FjxEntry((int)crow["rsxh"]);
                    fjx.Clbh = (string)crow["clbh"];
                    fjx.Clmc = (string)crow["clmc"];
                    fjx.Cldw = (string)crow["cldw"];
                    fjx.Cljg = (decimal)crow["cljg"];
                    fjx.Yssj = (decimal)crow["yssj"];
                    fjx.Clyl = (decimal)crow["clyl"];
                    fjx.Clbz = (byte)crow["clbz"];
                    fjx.Iswz = (bool)crow["iswz"];
                    fjx.Isrs = (bool)crow["isrs"];
                    fjx.Iszc = (bool)crow["iszc"];
                    fjx.Blog = (string)crow["blog"];
                    hlx.Fjxs.Add(fjx);
                    // The third level keeps fewer fields than the levels above: it has no index
                    // and no isrs flag.
                    foreach (DataRow erow in crow.GetChildRows("ResolveAgain"))
                    {
                        ErxEntry erx = new ErxEntry();
                        erx.Clbh = (string)erow["clbh"];
                        erx.Clmc = (string)erow["clmc"];
                        erx.Cldw = (string)erow["cldw"];
                        erx.Cljg = (decimal)erow["cljg"];
                        erx.Yssj = (decimal)erow["yssj"];
                        erx.Clyl = (decimal)erow["clyl"];
                        erx.Clbz = (byte)erow["clbz"];
                        erx.Iswz = (bool)erow["iswz"];
                        erx.Iszc = (bool)erow["iszc"];
                        fjx.Erxs.Add(erx);
                    }
                }
            }
            return entry;
        }
        /// <summary>
        /// Writes a QuotaEntry onto the quota row and then adds new child rows for each detail,
        /// resolve and resolve-again entry. No existing child rows are removed here, so a reused
        /// row gains the pasted children in addition to any it already had.
        /// </summary>
        private void PasteQuotaEntry(QuotaEntry entry, DataRow quota, bool pasteGcyl)
        {
            quota["dedh"] = entry.Dedh;
            quota["bh"] = entry.Debh;
            quota["mc"] = entry.Xmmc;
            quota["dw"] = entry.Dedw;
            quota["ylgs"] = entry.Ylgs;
            quota["beiz"] = entry.Beiz;
            quota["rgfc"] = entry.Rgfc;
            quota["clfc"] = entry.Clfc;
            quota["jxfc"] = entry.Jxfc;
            quota["rgxs"] = entry.Rgxs;
            quota["clxs"] = entry.Clxs;
            quota["jxxs"] = entry.Jxxs;
            quota["zmlb"] = entry.Zmlb;
            quota["csxm"] = entry.Csxm;
            quota["tzxm"] = entry.Tzxm;
            quota["tzxx"] = entry.Tzxx;
            quota["deid"] = entry.Deid;
            quota["mlid"] = entry.Mlid;
            quota["chao"] = entry.Chao;
            quota["xjws"] = entry.Xjws;
            // Without pasteGcyl, the target keeps its own gcyl. This lets rows be pasted into
            // place without changing their quantities.
            if (pasteGcyl)
            {
                quota["gcyl"] = entry.Gcyl;
            }
            foreach (HlxEntry hlx in entry.Hlxs)
            {
                // AddDetail creates the child row. The second argument is passed as false, and the
                // copied values are written onto the row afterwards.
                DataRow hrow = AddDetail(quota, false);
                hrow["dtxh"] = hlx.Dtxh;
                hrow["clbh"] = hlx.Clbh;
                hrow["clmc"] = hlx.Clmc;
                hrow["cldw"] = hlx.Cldw;
                hrow["cljg"] = hlx.Cljg;
                // yssj is kept only for clbz above 2. For example, clbz 2 with yssj 1.5 is stored
                // as 0, while clbz 3 with yssj 1.5 keeps 1.5.
                hrow["yssj"] = hlx.Clbz > 2 ? hlx.Yssj : 0;
                hrow["jsjs"] = hlx.Jsjs;
                hrow["clyl"] = hlx.Clyl;
                hrow["clbz"] = hlx.Clbz;
                hrow["iswz"] = hlx.Iswz;
                hrow["isrs"] = hlx.Isrs;
                hrow["iszc"] = hlx.Iszc;
                hrow["rgf"] = hlx.Rgf;
                hrow["clf"] = hlx.Clf;
                hrow["jxf"] = hlx.Jxf;
                hrow["tpbh"] = hlx.Tpbh;
                hrow["blog"] = hlx.Blog;
                // Detail rows with Clbz 5 are also registered through AddToRelatedOther, with Wjrx
                // set and Wjfs set to Lose, so the related entry follows this row.
                if (hlx.Clbz == 5)
                {
                    TelneLix.Hlx ghlx = new TelneLix.Hlx(hlx.Clbh);
                    ghlx.Clmc = hlx.Clmc;
                    ghlx.Cldw = hlx.Cldw;
                    ghlx.Cljg = hlx.Cljg;
                    ghlx.Clyl = hlx.Clyl;
                    ghlx.Clbz = hlx.Clbz;
                    ghlx.Wjrx = true;
                    ghlx.Wjfs=TelneLix.UnaddExecuteMethod.Lose;
                    AddToRelatedOther(ghlx, hrow, quota);
                }
                // Resolve rows are added under the new detail row hrow, not under the source row,
                // so the pasted tree mirrors the copied one level by level.
                foreach (FjxEntry fjx in hlx.Fjxs)
                {
                    DataRow frow = AddResolve(hrow);
                    frow["rsxh"] = fjx.Rsxh;
                    frow["clbh"] = fjx.Clbh;
                    frow["clmc"] = fjx.Clmc;
                    frow["cldw"] = fjx.Cldw;
                    frow["cljg"] = fjx.Cljg;
                    // This uses the same clbz rule as the detail level, applied to the resolve
                    // entry's own clbz.
                    frow["yssj"] = fjx.Clbz > 2 ? fjx.Yssj : 0;
                    frow["clyl"] = fjx.Clyl;
                    frow["clbz"] = fjx.Clbz;
                    frow["iswz"] = fjx.Iswz;
                    frow["isrs"] = fjx.Isrs;
                    frow["iszc"] = fjx.Iszc;
                    frow["blog"] = fjx.Blog;
                    foreach (ErxEntry erx in fjx.Erxs)
                    {
                        // Each resolve-again row is created by AddAgain under the new resolve row
                        // frow, and its yssj also follows the clbz above 2 rule.
                        DataRow erow = AddAgain(frow);
                        erow["clbh"] = erx.Clbh;
                        erow["clmc"] = erx.Clmc;
                        erow["cldw"] = erx.Cldw;
                        erow["cljg"] = erx.Cljg;
                        erow["yssj"] = erx.Yssj;
                        erow["yssj"] = erx.Clbz > 2 ? erx.Yssj : 0;
                        erow["clyl"] = erx.Clyl;
                        erow["clbz"] = erx.Clbz;
                        erow["iswz"] = erx.Iswz;
                        erow["iszc"] = erx.Iszc;
                    }
                }
            }
        }
        #endregion
    }
}
