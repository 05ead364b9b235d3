/*
 * Builds small code/description lookup tables, and copies bill rows ("List") or quota rows between
 * the document's DataSet and a ListQuotaClipBoard. Copying walks each selected row and its child
 * relations into entry objects. A list entry holds its features and quotas. A quota entry holds
 * its detail rows, their resolve rows and a further resolve level. Pasting rebuilds the same tree
 * through AddList, AddQuota, AddDetail, AddResolve and AddAgain, then passes the id of each
 * inserted row into the next insert. The Unit struct splits a leading quantity off a unit string
 * such as "100m3".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelneLix;
using System.Data;
using System.Windows.Forms;




namespace BelteVia
{
    partial class LeDoc : IDisposable,System.ComponentModel.INotifyPropertyChanged
    {

        #region 事件声明部分
        public delegate void ProgressBarEventHandler(bool visible, int maximum, int value, string label);
        public delegate void EnginneringInfoChangedEventHandler(string columnName);
        /// <summary>
        /// 定额计算事件
        /// </summary>
        public delegate void QuotaCalcCompletedEventHandler(DataRow quota);
        #endregion

        #region 构造、析构方法
        /// <summary>
        /// Fills CostCodeEnum with ten rows, each pairing a short cost code such as "RGF" with its
        /// Chinese label, in the column pair "code"/"describe".
        /// </summary>
        private void ConstructionCostCodeEnum()
        {
            using (CostCodeEnum = new DataTable())
            {
                CostCodeEnum.Columns.Add("code",typeof(string));
                CostCodeEnum.Columns.Add("describe",typeof(string));
                CostCodeEnum.Rows.Add(new Object[]{ "RGF","人工费"});
                CostCodeEnum.Rows.Add(new Object[]{ "CLF","材料费"});
                CostCodeEnum.Rows.Add(new Object[]{ "JXF","机械费"});
                CostCodeEnum.Rows.Add(new Object[]{ "GLF","管理费"});
                CostCodeEnum.Rows.Add(new Object[]{ "LR","利  润"});
                CostCodeEnum.Rows.Add(new Object[]{ "GF","规  费"});
                CostCodeEnum.Rows.Add(new Object[]{ "SJ","税  金"});
                CostCodeEnum.Rows.Add(new Object[]{ "FX","风  险"});
                CostCodeEnum.Rows.Add(new Object[]{ "DJ","单  价"});
                CostCodeEnum.Rows.Add(new Object[]{ "HJ","合  价"});
            }
        }
        /// <summary>
        /// Fills TzxmJsjsEnum with five rows whose "jsjs" and "describe" columns hold the same
        /// text. Any consumer matching on either column therefore gets the same value back.
        /// </summary>
        private void ConstructionTzxmJsjsEnum()
        {
            using (TzxmJsjsEnum = new DataTable())
            {
                TzxmJsjsEnum.Columns.Add("jsjs", typeof(string));
                TzxmJsjsEnum.Columns.Add("describe", typeof(string));
                TzxmJsjsEnum.Rows.Add(new Object[] { "人工费", "人工费" });
                TzxmJsjsEnum.Rows.Add(new Object[] { "机械费", "机械费" });
                TzxmJsjsEnum.Rows.Add(new Object[] { "吊装机械费", "吊装机械费" });
                TzxmJsjsEnum.Rows.Add(new Object[] { "垂直机械费", "垂直机械费" });
                TzxmJsjsEnum.Rows.Add(new Object[] { "其它机械费", "其它机械费" });
            }
        }
        /// <summary>
        /// Fills CollectCodeEnum with a row whose code and description are both blank, followed by
        /// fourteen code/label pairs. The blank row is always the first row of the table.
        /// </summary>
        private void ConstructionCollectCodeEnum()
        {
            using (CollectCodeEnum = new DataTable())
            {
                CollectCodeEnum.Columns.Add("code", typeof(string));
                CollectCodeEnum.Columns.Add("describe", typeof(string));
                CollectCodeEnum.Rows.Add(new Object[] { "", "" });
                CollectCodeEnum.Rows.Add(new Object[] { "GF", "规费*" });
                CollectCodeEnum.Rows.Add(new Object[] { "SJ", "税金*" });
                CollectCodeEnum.Rows.Add(new Object[] { "AQWM", "安全文明*" });
                CollectCodeEnum.Rows.Add(new Object[] { "ZZJ", "工程造价*" });
                CollectCodeEnum.Rows.Add(new Object[] { "SQZJ", "税前工程造价" });
                CollectCodeEnum.Rows.Add(new Object[] { "DECD", "定额测定费" });
                CollectCodeEnum.Rows.Add(new Object[] { "QT-N", "造价内其它" });
                CollectCodeEnum.Rows.Add(new Object[] { "QT-W", "造价外其它" });
                CollectCodeEnum.Rows.Add(new Object[] { "GFPW", "工程排污费" });
                CollectCodeEnum.Rows.Add(new Object[] { "GFSB", "社会保障费" });
                CollectCodeEnum.Rows.Add(new Object[] { "GFZF", "住房公积金" });
                CollectCodeEnum.Rows.Add(new Object[] { "GFYW", "意外伤害保险" });
                CollectCodeEnum.Rows.Add(new Object[] { "GFGS", "工伤保险" });
                CollectCodeEnum.Rows.Add(new Object[] { "RGTZ", "人工费调增" });
            }
        }
        /// <summary>
        /// 需要从"新施工企业信息表"复制到"施工企业信息表"的字段名
        /// </summary>
        /// <returns>需要复制的字段名</returns>
        public static String[] NeedCopyInfoFileds()
        {
            // A new array is built on every call, so a caller may change the returned array
            // without affecting later callers.
            return new string[] {"gcmc","bdbh","qdk","zybh","zydh","dedh","zrdw","isss","istd","hlws","zbmc","jzmj","zbdw","zjqz","jsdw","jsfr","sgqy","sgfr","zjzx","zxfr","zjs","zgzh","zjy","fhr"};
        }
        /// <summary>
        /// 需要设置日期格式的字段名
        /// </summary>
        /// <returns>需要设置日期格式的字段名</returns>
        public static String[] NeedSetDateFields()
        {
            // Like NeedCopyInfoFileds, this returns a fresh two-element array on each call.
            return new string[] { "bzrq", "fhrq" };
        }
        #endregion

        #region 公开方法
        //取定稿件(LeDoc)的子目复制到剪贴板(ListQuotaClipBoard)上。
        public void ListQuotaClipBoard_Copy(List<DataRow> selectedRows, ListQuotaClipBoard clipBoard)
        {
            // With an empty selection the clipboard is left exactly as it was, including its
            // previous contents and Qdk.
            if (selectedRows.Count > 0)
            {
                clipBoard.Clear();
                // The source document's Qdk is stored with the entries so the paste side can tell
                // which base they came from.
                clipBoard.Qdk = Qdk;

                foreach (DataRow row in selectedRows)
                {
                    // Only rows from the "List" table are copied in this pass. If the selection
                    // mixes List rows with other rows, the other rows are dropped.
                    if (row.Table.TableName == "List")
                    {
                        ListEntry entry = CopyListEntry(row);
                        clipBoard.ListEntryCollection.Add(entry);
                    }
                }

                // The quota pass runs only when no List row was selected. It then copies every
                // selected row as a quota, so each row must carry the Quota columns read by
                // CopyQuotaEntry.
                if (clipBoard.ListEntryCollection.Count == 0)
                {
                    foreach (DataRow row in selectedRows)
                    {
                        QuotaEntry entry = CopyQuotaEntry(row);
                        clipBoard.QuotaEntryCollection.Add(entry);
                    }
                }
            }
        }
        //将剪贴板(ListQuotaClipBoard)上的子目粘贴到定稿件(LeDoc)。
        public void ListQuotaClipBoard_Paste(ListQuotaClipBoard clipBoard, int fbid, int qdid, int zmid)
        {
            // List entries take precedence. When the clipboard holds any, the quota collection is
            // not pasted at all.
            if (clipBoard.ListEntryCollection.Count > 0)
            {
                using (LQPasteDialog dialog = new LQPasteDialog())
                {
                    // Cancelling the dialog pastes nothing. On OK, the dialog's isNewLsh and
                    // isCopyGcyl flags apply to every entry in the batch.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (ListEntry entry in clipBoard.ListEntryCollection)
                        {
                            DataRow list = PasteListEntry(entry, qdid, fbid, dialog.isNewLsh, dialog.isCopyGcyl);
                            // Only the first entry receives the caller's fbid. Each later entry
                            // gets fbid 0 and the qdid of the list row pasted just before it.
                            // Example: for entries A, B and C with fbid 5 and qdid 10, A is added
                            // with (10, 5), B with (A's qdid, 0) and C with (B's qdid, 0).
                            fbid = 0;
                            qdid = (int)list["qdid"];
                        }
                    }
                }
            }
            else
            {   //定额子目
                //2015-1-26:询问是否复制「工程量」
                string inputBoxText = "    粘贴子目时，是否复制「工程量」？";
                // The Yes/No answer is asked once and applied to every quota entry. It is asked
                // even when the quota collection is empty, in which case nothing is pasted.
                DialogResult box = MessageBox.Show(inputBoxText,
                                                  "询问",
                                                  MessageBoxButtons.YesNo,
                                                  MessageBoxIcon.Question);
                foreach (QuotaEntry entry in clipBoard.QuotaEntryCollection)
                {
                    DataRow quota = PasteQuotaEntry(entry, zmid, qdid, box == DialogResult.Yes);
                    // This chains the same way as the list branch. Only the first quota gets the
                    // caller's qdid; each later quota gets qdid 0 and the zmid of the quota pasted
                    // before it.
                    qdid = 0;
                    zmid = (int)quota["zmid"];
                }
            }
        }
        #endregion
        //将定额库子目列表框剪贴板('ListQuotaClipBoard')上的子目复制到定稿件(LeDoc)。
        #region 私有方法

        private ListEntry CopyListEntry(DataRow list)
        {
            // Every column is unboxed with a direct cast. A DBNull value, or a column of another
            // type, throws InvalidCastException and stops the whole copy.
            ListEntry entry = new ListEntry((string)list["bh"]);
            entry.Qdmc = (string)list["mc"];
            entry.Qddw = (string)list["dw"];
            entry.Ylgs = (string)list["ylgs"];
            entry.Gcyl = (decimal)list["gcyl"];
            entry.Dj = (decimal)list["dj"];
            entry.Hj = (decimal)list["hj"];
            entry.Rgf = (decimal)list["rgf"];
            entry.Clf = (decimal)list["clf"];
            entry.Jxf = (decimal)list["jxf"];
            entry.Glf = (decimal)list["glf"];
            entry.Lr = (decimal)list["lr"];
            entry.Gf = (decimal)list["gf"];
            entry.Sj = (decimal)list["sj"];
            entry.Fx = (decimal)list["fx"];
            entry.Beiz = (string)list["beiz"];
            entry.Gcnr = (string)list["gcnr"];
            entry.Qdbm = (string)list["qdbm"];
            // The "tzxm" column is kept in Csxm. PasteListEntry writes Csxm back into "tzxm", so
            // the value survives a round trip.
            entry.Csxm = (bool)list["tzxm"];
            foreach (DataRow row in list.GetChildRows("ListFeature"))
            {
                FeatureEntry feature = new FeatureEntry();
                feature.Tzmc = (string)row["tzmc"];
                feature.Tzms = (string)row["tzms"];
                entry.FeatureList.Add(feature);
            }
            // Each child quota goes through CopyQuotaEntry, so a list entry carries its full quota
            // tree down to the ResolveAgain level.
            foreach (DataRow row in list.GetChildRows("ListQuota"))
            {
                QuotaEntry quota = CopyQuotaEntry(row);
                entry.QuotaList.Add(quota);
            }
            return entry;
        }
        private QuotaEntry CopyQuotaEntry(DataRow quota)
        {
            // The quota's "dedh" value goes into the constructor; the "bh" column is kept
            // separately in Debh.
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
            entry.Sdqf = (bool)quota["sdqf"];
            foreach (DataRow row in quota.GetChildRows("QuotaDetail"))
            {
                // The dtxh column is unboxed as short. A detail table that stores it as another
                // integer type would fail here.
                HlxEntry hlx = new HlxEntry((short)row["dtxh"]);
                hlx.Clbh = (string)row["clbh"];
                hlx.Clmc = (string)row["clmc"];
                hlx.Cldw = (string)row["cldw"];
                hlx.Cljg = (decimal)row["cljg"];
                hlx.Scjg = (decimal)row["scjg"];
                hlx.Jsjs = (string)row["jsjs"];
                hlx.Clyl = (decimal)row["clyl"];
                hlx.Clbz = (byte)row["clbz"];
                hlx.Iswz = (bool)row["iswz"];
                hlx.Isrs = (bool)row["isrs"];
                hlx.Iszc = (bool)row["iszc"];
                hlx.Iszg = (bool)row["iszg"];
                hlx.Rgf = (decimal)row["rgf"];
                hlx.Clf = (decimal)row["clf"];
                hlx.Jxf = (decimal)row["jxf"];
                hlx.Tpbh = (string)row["tpbh"];
                hlx.Blog = (string)row["blog"];
                // The detail is added to the entry before its children are read. This still works
                // because hlx is the same object the loop below fills.
                entry.Hlxs.Add(hlx);
                foreach (DataRow child in row.GetChildRows("DetailResolve"))
                {
                    FjxEntry fjx = new FjxEntry((short)child["rsxh"]);
                    fjx.Clbh = (string)child["clbh"];
                    fjx.Clmc = (string)child["clmc"];
                    fjx.Cldw = (string)child["cldw"];
                    fjx.Cljg = (decimal)child["cljg"];
                    fjx.Scjg = (decimal)child["scjg"];
                    fjx.Clyl = (decimal)child["clyl"];
                    fjx.Clbz = (byte)child["clbz"];
                    fjx.Iswz = (bool)child["iswz"];
                    fjx.Isrs = (bool)child["isrs"];
                    fjx.Iszc = (bool)child["iszc"];
                    fjx.Iszg = (bool)child["iszg"];
                    fjx.Blog = (string)child["blog"];
                    hlx.Fjxs.Add(fjx);
                    foreach (DataRow detail in child.GetChildRows("ResolveAgain"))
                    {
                        // Second-level resolve rows have no sequence number and no isrs value, so
                        // only the ten fields below travel with them.
                        ErxEntry erx = new ErxEntry();
                        erx.Clbh = (string)detail["clbh"];
                        erx.Clmc = (string)detail["clmc"];
                        erx.Cldw = (string)detail["cldw"];
                        erx.Cljg = (decimal)detail["cljg"];
                        erx.Scjg = (decimal)detail["scjg"];
                        erx.Clyl = (decimal)detail["clyl"];
                        erx.Clbz = (byte)detail["clbz"];
                        erx.Iswz = (bool)detail["iswz"];
                        erx.Iszc = (bool)detail["iszc"];
                        erx.Iszg = (bool)detail["iszg"];
                        fjx.Erxs.Add(erx);
                    }
                }
            }
            return entry;
        }
        private DataRow PasteListEntry(ListEntry entry, int qdid, int fbid, bool differentLsh, bool copygcyl)
        {
            // AddList creates and inserts the row. Every value below overwrites whatever AddList
            // put there, except ylgs and gcyl when copygcyl is false.
            DataRow list = AddList(qdid, fbid);
            list["bh"] = entry.Qdbh;
            list["mc"] = entry.Qdmc;
            list["dw"] = entry.Qddw;
            if (copygcyl)
            {
                list["ylgs"] = entry.Ylgs;
                list["gcyl"] = entry.Gcyl;
            }
            list["dj"] = entry.Dj;
            list["hj"] = entry.Hj;
            list["rgf"] = entry.Rgf;
            list["clf"] = entry.Clf;
            list["jxf"] = entry.Jxf;
            list["glf"] = entry.Glf;
            list["lr"] = entry.Lr;
            list["gf"] = entry.Gf;
            list["sj"] = entry.Sj;
            list["fx"] = entry.Fx;
            list["beiz"] = entry.Beiz;
            list["gcnr"] = entry.Gcnr;
            list["qdbm"] = entry.Qdbm;
            list["tzxm"] = entry.Csxm;
            // When new numbering is requested, the copied "bh" is replaced. The code first looks
            // for a matching item in the list base and falls back to a free number in this
            // document.
            if (differentLsh)
            {
                using (TelneLix.ListBase listbase = Global.CreateListBase(Qdk))
                {
                    TelneLix.ListItem item = null;
                    // A non-empty Qdbm is looked up as it is. Otherwise the code tries Qdbh
                    // without its last three characters, then the whole Qdbh. Example: "010101001"
                    // is tried first as "010101" and then as "010101001".
                    if (entry.Qdbm != "")
                    {
                        item = listbase.ListItem(-1, entry.Qdbm);
                    }
                    else
                    {
                        if (entry.Qdbh.Length > 3)
                        {
                            string premise = entry.Qdbh.Substring(0, entry.Qdbh.Length - 3);
                            item = listbase.ListItem(-1, premise);
                        }
                        if (item == null)
                        {
                            item = listbase.ListItem(-1, entry.Qdbh);
                        }
                    }

                    if (item != null)
                    {
                        // A list-base match hands numbering to WithLsh, and the search below is
                        // skipped.
                        list["bh"] = WithLsh(item, list);
                    }
                    else
                    {
                        // With no match, the last three characters of Qdbh are read as a starting
                        // number. If they are not numeric, the whole Qdbh becomes the prefix and
                        // counting starts at 1. A Qdbh of three characters or fewer also starts at
                        // 1, so "A1" gives "A1001".
                        string premise = entry.Qdbh;
                        int number = 1;
                        if (premise.Length > 3)
                        {
                            try
                            {
                                number = Convert.ToInt32(premise.Substring(premise.Length - 3));
                                premise = premise.Substring(0, premise.Length - 3);
                            }
                            catch
                            {
                                premise = entry.Qdbh;
                                number = 1;
                            }
                        }
                        // This tries prefix plus number until no other List row (qdid differs from
                        // the new row) has that bh. Example: with "010101001" and "010101002"
                        // taken, "010101001" yields "010101003". The "000" format is a minimum
                        // width, so 1000 prints as four digits.
                        while (true)
                        {
                            string bh = string.Format("{0}{1:000}", premise, number);
                            // Single quotes are doubled so a quote inside bh cannot end the string
                            // literal in the DataTable.Select filter.
                            string criteria = string.Format("qdid <> {0} And bh = '{1}'", list["qdid"], bh.Replace("'", "''"));
                            DataRow[] lists = Ds.Tables["List"].Select(criteria);
                            if (lists.Length == 0)
                            {
                                list["bh"] = bh;
                                break;
                            }
                            number += 1;
                        }
                    }
                }
            }
            foreach (FeatureEntry featureEntry in entry.FeatureList)
            {
                DataRow feature = AddFeature(list);
                feature["tzmc"] = featureEntry.Tzmc;
                feature["tzms"] = featureEntry.Tzms;
            }
            // Quotas chain under the new list row. The first gets zmid 0, and each later one gets
            // the zmid of the quota pasted before it.
            int z = 0;

            foreach (QuotaEntry quotaEntry in entry.QuotaList)
            {
                // The same copygcyl choice passes down, so a list pasted without quantities also
                // drops ylgs and gcyl on each of its quotas.
                DataRow quota = PasteQuotaEntry(quotaEntry, z, (int)list["qdid"], copygcyl);
                z = (int)quota["zmid"];
            }
            return list;
        }//在定稿件中粘贴一个子目(List)
        private DataRow PasteQuotaEntry(QuotaEntry entry, int zmid, int qdid, bool copygcyl)
        {
            // Like PasteListEntry, ylgs and gcyl keep AddQuota's values when copygcyl is false.
            DataRow quota = AddQuota(zmid, qdid);
            quota["dedh"] = entry.Dedh;
            quota["bh"] = entry.Debh;
            quota["mc"] = entry.Xmmc;
            quota["dw"] = entry.Dedw;
            if (copygcyl)
            {
                quota["ylgs"] = entry.Ylgs;
                quota["gcyl"] = entry.Gcyl;
            }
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
            quota["sdqf"] = entry.Sdqf;
            foreach (HlxEntry hlxEntry in entry.Hlxs)
            {
                // The tree is rebuilt top-down, mirroring CopyQuotaEntry. Each detail row is
                // created under the new quota, each resolve row under its detail, and each further
                // row under its resolve.
                DataRow hlx = AddDetail(quota, false);
                hlx["dtxh"] = hlxEntry.Dtxh;
                hlx["clbh"] = hlxEntry.Clbh;
                hlx["clmc"] = hlxEntry.Clmc;
                hlx["cldw"] = hlxEntry.Cldw;
                hlx["cljg"] = hlxEntry.Cljg;
                hlx["scjg"] = hlxEntry.Scjg;
                hlx["jsjs"] = hlxEntry.Jsjs;
                hlx["clyl"] = hlxEntry.Clyl;
                hlx["clbz"] = hlxEntry.Clbz;
                hlx["iswz"] = hlxEntry.Iswz;
                hlx["isrs"] = hlxEntry.Isrs;
                hlx["iszc"] = hlxEntry.Iszc;
                hlx["iszg"] = hlxEntry.Iszg;
                hlx["rgf"] = hlxEntry.Rgf;
                hlx["clf"] = hlxEntry.Clf;
                hlx["jxf"] = hlxEntry.Jxf;
                hlx["tpbh"] = hlxEntry.Tpbh;
                hlx["blog"] = hlxEntry.Blog;
                foreach (FjxEntry fjxEntry in hlxEntry.Fjxs)
                {
                    DataRow fjx = AddResolve(hlx);
                    fjx["rsxh"] = fjxEntry.Rsxh;
                    fjx["clbh"] = fjxEntry.Clbh;
                    fjx["clmc"] = fjxEntry.Clmc;
                    fjx["cldw"] = fjxEntry.Cldw;
                    fjx["cljg"] = fjxEntry.Cljg;
                    fjx["scjg"] = fjxEntry.Scjg;
                    fjx["clyl"] = fjxEntry.Clyl;
                    fjx["clbz"] = fjxEntry.Clbz;
                    fjx["iswz"] = fjxEntry.Iswz;
                    fjx["isrs"] = fjxEntry.Isrs;
                    fjx["iszc"] = fjxEntry.Iszc;
                    fjx["iszg"] = fjxEntry.Iszg;
                    fjx["blog"] = fjxEntry.Blog;
                    foreach (ErxEntry erxEntry in fjxEntry.Erxs)
                    {
                        DataRow erx = AddAgain(fjx);
                        erx["clbh"] = erxEntry.Clbh;
                        erx["clmc"] = erxEntry.Clmc;
                        erx["cldw"] = erxEntry.Cldw;
                        erx["cljg"] = erxEntry.Cljg;
                        erx["scjg"] = erxEntry.Scjg;
                        erx["clyl"] = erxEntry.Clyl;
                        erx["clbz"] = erxEntry.Clbz;
                        erx["iswz"] = erxEntry.Iswz;
                        erx["iszc"] = erxEntry.Iszc;
                        erx["iszg"] = erxEntry.Iszg;
                    }
                }
            }
            // This runs once, after the whole detail tree for the new quota has been added.
            CopyCostFromModule(quota, true);
            return quota;
        }//在定稿件中粘贴一个定额(Quota)
        #endregion

        #region 定额计算部分
        delegate void CalcInsideQuota(DataRow row);
        /// <summary>
        /// Holds decimal amounts as public fields. A default instance starts every field at zero.
        /// </summary>
        private struct DetailDataExtract
        {
            public decimal zcf;
            public decimal zgj;
            public decimal gr;
            public decimal rgjc;//人工调差金额
            public decimal cljc;//材料价差
            public decimal jxjc;//机械价差
            public decimal rldljc;//人工临时工和电力价差
            public decimal jxrgjc;//机械和人工们价差之和
            public decimal jxrgf;//机械工日
        }

        /// <summary>
        /// Splits a unit string into a leading quantity (sl) and the remaining unit text (dw).
        /// </summary>
        private struct Unit
        {
            public decimal sl;
            public string dw;
            public Unit(string dw)
            {
                this.sl = 1;
                this.dw = dw;
                // Only the local copy loses its spaces; this.dw already holds the original string.
                // Spaces are therefore removed from the stored unit only when a number prefix is
                // found.
                dw = dw.Replace(" ", "");
                for (int i = 0; i < dw.Length; ++i)
                {
                    if (!Char.IsDigit(dw, i))
                    {
                        // Example: "100 m3" becomes "100m3", the first non-digit is at index 3, so
                        // sl is 100 and dw is "m3". For "M2" the first character is a non-digit,
                        // so sl stays 1 and dw stays "M2".
                        if (i > 0)
                        {
                            this.sl = Convert.ToDecimal(dw.Substring(0, i));
                            this.dw = dw.Substring(i);
                        }
                        break;
                    }
                }
                // Lower-casing always runs. "M2" ends as "m2", and a string made only of digits,
                // such as "100", keeps sl 1 and dw "100".
                this.dw = this.dw.ToLower();
            }
        }
        #endregion
    }
}
