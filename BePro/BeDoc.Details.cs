/*
 * Keeps the ordering of quotas and separates, and edits a quota's materials at three levels:
 * detail rows, their resolve rows and those rows' again rows. A display table, keyed by band plus
 * id, puts Detail and Resolve rows into one list. Three ColumnChanged handlers copy edits in both
 * directions between it and the Detail and Resolve tables. Each handler unhooks the opposite
 * handler while it writes. Edits made in the display table are forwarded and then sent to
 * DoDetailChanged or DoResolveChanged, which recalculate with CalcQuota or CalcPrice plus Gather,
 * or set NeedAnalyse. The Input methods fill Detail from Hlx, Resolve from Fjx and Again from Erx,
 * replacing each row's old children.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using FlexCell;
using TelneLix;

namespace BePro
{
    internal partial class BeDoc
    {
        #region 定额移动定额
        /// <summary>
        /// Swaps zmxh with the quota in the same fbid whose zmxh is exactly one higher. For
        /// example, zmxh 3 in fbid 7 finds 4, then the neighbour gets 3 and the current quota gets
        /// 4. Returns false and changes nothing when there is no such row, either because the quota
        /// is last or because the numbering has a gap.
        /// </summary>
        public bool QuotaMoveDn(DataRow current)
        {
            bool result = false;
            int currentSort = (int)current["zmxh"];
            DataRow neighbor = null;
            string filter = string.Format("fbid = {0}", (int)current["fbid"]);
            // The view is sorted by zmxh so that Find searches that key, and it holds only current
            // rows so that deleted quotas are never matched.
            using (DataView dv = new DataView(Ds.Tables["Quota"], filter, "zmxh",DataViewRowState.CurrentRows))
            {
                int i = dv.Find(currentSort + 1);
                if (i > -1)
                {
                    neighbor = dv[i].Row;
                }
            }
            if (neighbor != null)
            {
                neighbor["zmxh"] = currentSort;
                current["zmxh"] = currentSort + 1;
                // The re-sort runs only after both numbers are written, so the shown order
                // reflects the finished swap.
                SortSeparateQuotaTable();
                result = true;
            }
            return result;
        }
        #endregion

        #region 分部移动和工料机组合分部适用系数

        #region 分部移动
        /// <summary>
        /// Does the same swap as QuotaMoveDn on fbxh, but over the whole Separate table with no
        /// filter. When no row has fbxh one lower, nothing happens, and the caller gets no result
        /// saying so.
        /// </summary>
        public void SeparateMoveUp(DataRow current)
        {
            int currentSort = (int)current["fbxh"];
            DataRow neighbor = null;
            using (DataView dv = new DataView(Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
            {
                int i = dv.Find(currentSort - 1);
                if (i > -1)
                {
                    neighbor = dv[i].Row;
                }
            }
            if (neighbor != null)
            {
                neighbor["fbxh"] = currentSort;
                current["fbxh"] = currentSort - 1;
                SortSeparateQuotaTable();
            }
        }

        /// <summary>
        /// Mirror of SeparateMoveUp toward a higher fbxh. The return value reports whether a
        /// neighbour was found and swapped.
        /// </summary>
        public bool SeparateMoveDn(DataRow current)
        {
            int currentSort = (int)current["fbxh"];
            DataRow neighbor = null;
            using (DataView dv = new DataView(Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
            {
                int i = dv.Find(currentSort + 1);
                if (i > -1)
                {
                    neighbor = dv[i].Row;
                }
            }
            if (neighbor != null)
            {
                neighbor["fbxh"] = currentSort;
                current["fbxh"] = currentSort + 1;
                SortSeparateQuotaTable();
            }
            return neighbor != null;
        }
        #endregion
        #endregion

        #region 调定义
        /// <summary>
        /// The dialog gets the adjust row and the dataset. The quota is recalculated and totals
        /// gathered only when the dialog closes with OK. Any other result skips the recalculation.
        /// </summary>
        public void ShowSetAdjustDialog(DataRow adjust)
        {
            using (SetAdjust f = new SetAdjust(adjust, Ds))
            {
                DialogResult result = f.ShowDialog();
                if (result == DialogResult.OK)
                {
                    CalcQuota(adjust);
                    Gather();
                }
            }
        }
        #endregion

        #region 工料费算式
        /// <summary>
        /// The view row is resolved to its underlying quota or separate row, and separate rows are
        /// left alone. On OK the formula text is stored in ylgs, and the value computed by the
        /// dialog goes into gcyl.
        /// </summary>
        public void ShowDorletorFomulaDialog(DataRowView currentRow)
        {
            DataRow currentDataRow = GetSeparateQuotaDataRow(currentRow);
            if(currentDataRow.Table.TableName != "Separate")
            {
                using (DorletorFormula f = new DorletorFormula((string)currentDataRow["ylgs"]))
                {
                    DialogResult result = f.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        currentDataRow["ylgs"] = f.txtDorletorFomula.Text;
                        // gcyl is written through the view row, not through the resolved data row.
                        currentRow["gcyl"] = f.Value;
                    }
                }
            }
        }
        #endregion

        #region 材料定额明细表
        #region 材料定额明细表生成、加载、更新
        /// <summary>
        /// 创建并初始化定额明细及定额展开表格
        /// </summary>
        private void ConstructionDetailResolveTable()
        {
            // Builds the combined display table. band tells whether a row mirrors a Detail row or
            // a Resolve row, and id holds the matching dtid or rsid.
            using (DetailResolveTable = new DataTable("DetailResolve"))
            {
                DataColumn band = DetailResolveTable.Columns.Add("band", typeof(Byte));
                DataColumn id = DetailResolveTable.Columns.Add("id", typeof(Int32));
                DetailResolveTable.Columns.Add("dtxh", typeof(Int32));
                DetailResolveTable.Columns.Add("rsxh", typeof(Int32));
                DetailResolveTable.Columns.Add("clbh", typeof(string));
                DetailResolveTable.Columns.Add("clmc", typeof(string));
                DetailResolveTable.Columns.Add("cldw", typeof(string));
                DetailResolveTable.Columns.Add("cljg", typeof(Decimal));
                DetailResolveTable.Columns.Add("yssj", typeof(Decimal));
                DetailResolveTable.Columns.Add("jsjs", typeof(string));
                DetailResolveTable.Columns.Add("clyl", typeof(Decimal));
                DetailResolveTable.Columns.Add("clbz", typeof(Byte));
                DetailResolveTable.Columns.Add("isrs", typeof(Boolean));
                DetailResolveTable.Columns.Add("iszc", typeof(Boolean));
                DetailResolveTable.Columns.Add("iswz", typeof(Boolean));
                DetailResolveTable.Columns.Add("dedh", typeof(string));
                DetailResolveTable.Columns.Add("have_tail", typeof(Boolean));
                DetailResolveTable.Columns.Add("clps_hide", typeof(Boolean));
                // The key includes band because dtid and rsid come from different tables and can
                // have the same value. Every Find on this table passes both values.
                DetailResolveTable.PrimaryKey = new DataColumn[] { band, id };
                // A detail row carries rsxh 0, so the sort puts it before its resolve rows, which
                // carry rsxh 1..n and the same dtxh. For example, the order is 2/0, 2/1, 2/2, then
                // 3/0.
                DetailResolveTable.DefaultView.Sort = "dtxh, rsxh";
            }
        }
        /// <summary>
        /// 从定额明细加载材料定额明细表
        /// </summary>
        public void FillDtRsByDetail(DataRow quota)
        {
            // Loads only the detail level. Resolve rows are added afterwards, one detail at a
            // time, by FillDtRsByResolve.
            DetailResolveTable.Clear();
            foreach (DataRow rowDt in quota.GetChildRows("QuotaDetail"))
            {
                int dtxh = (int)rowDt["dtxh"];
                DataRow[] rowRsList = rowDt.GetChildRows("DetailResolve");
                // have_tail marks a detail that has resolve children.
                bool have_tail = rowRsList.Length > 0;
                // The values follow the column order set in ConstructionDetailResolveTable: rsxh
                // is 0 and clps_hide is true for detail rows.
                DetailResolveTable.Rows.Add(new object[]
                {
                    DetailOrResolve.Detail,rowDt["dtid"],dtxh,0,rowDt["clbh"],rowDt["clmc"],
                    rowDt["cldw"],rowDt["cljg"],rowDt["yssj"],rowDt["jsjs"],rowDt["clyl"],
                    rowDt["clbz"],rowDt["isrs"],rowDt["iszc"],rowDt["iswz"],(string)quota["dedh"],have_tail,true
                });
            }
        }
        /// <summary>
        /// 从定额展开加载材料定额明细表
        /// </summary>
        public void FillDtRsByResolve(DataRow dtrs)
        {
            // Acts only on rows of the detail band. A resolve row passed in adds nothing.
            if ((byte)dtrs["band"] == (byte)DetailOrResolve.Detail)
            {
                int dtxh = (int)dtrs["dtxh"];
                string dedh = (string)dtrs["dedh"];
                bool clps_hide = (bool)dtrs["clps_hide"];
                string filter = string.Format("dtid = {0}", (int)dtrs["id"]);
                using (DataView dv = new DataView(Ds.Tables["Resolve"], filter, "rsxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowView in dv)
                    {
                        int rsxh = (int)rowView["rsxh"];
                        // is_end holds only when rsxh equals the number of resolve rows, which
                        // assumes they are numbered 1..Count. With rows 1, 2 and 3, only row 3 is
                        // flagged. The flag is stored in the have_tail column.
                        bool is_end = rsxh == dv.Count;
                        // Resolve rows take the parent's dtxh so that the sort keeps them under
                        // it. Their jsjs is blank, and dedh and clps_hide are copied from the
                        // parent display row.
                        DetailResolveTable.Rows.Add(new object[]
                        {
                            DetailOrResolve.Resolve,rowView["rsid"],dtxh,rsxh,rowView["clbh"],rowView["clmc"],
                            rowView["cldw"],rowView["cljg"],rowView["yssj"],"",rowView["clyl"],
                            rowView["clbz"],rowView["isrs"],rowView["iszc"],rowView["iswz"],dedh,is_end,clps_hide
                        });
                    }
                }
            }
        }

        private void ClearResolveRows(DataRow detail)
        {
            // Removes only the displayed resolve rows of this detail, matched by its dtxh with the
            // literal band 1. The Resolve table itself is untouched.
            if ((byte)detail["band"] == (byte)DetailOrResolve.Detail)
            {
                string filter = string.Format("band = 1 and dtxh = {0}", (int)detail["dtxh"]);
                using (DataView dv = new DataView(DetailResolveTable, filter,"",DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowView in dv)
                    {
                        rowView.Delete();
                    }
                }
            }
        }
        #endregion

        #region 材料定额展开表修改数据处理
        /// <summary>
        /// changedRow is a Detail row, and its quota is reached through the QuotaDetail relation.
        /// Each edited column gets its own reaction; columns not listed are ignored.
        /// </summary>
        private void DoDetailChanged(DataRow changedRow, string changedColumnName, object original)
        {
            DataRow quotaRow = changedRow.GetParentRow("QuotaDetail");
            switch (changedColumnName)
            {
                case "clbh":
                    // The new code is looked up in the library of the quota's dedh. It is accepted
                    // only when found, not iswz, and with clbz below 6; otherwise the old code is
                    // written back.
                    using (Quota quota = QuotaLib.CreateQuota((string)quotaRow["dedh"]))
                    {
                        Glj rowGlj = quota.FindGlj((string)changedRow["clbh"]);
                        if (rowGlj != null && !rowGlj.Iswz && rowGlj.Clbz < 6)
                        {
                            InputGljToDetail(changedRow, rowGlj);
                        }
                        else
                        {
                            // DetailColumn_Changed is already re-attached when this runs, so the
                            // restored code is mirrored into the display row.
                            changedRow["clbh"] = original;
                        }
                    }
                    break;
                case "cljg":
                    // For clbz 2, jxf is derived as cljg minus rgf minus clf. For example, 100 −
                    // 30 − 50 gives 20. The quota is recalculated afterwards.
                    if ((byte)changedRow["clbz"] == 2)
                    {
                        changedRow["jxf"] = (decimal)changedRow["cljg"] - (decimal)changedRow["rgf"] - (decimal)changedRow["clf"];
                    }
                    CalcQuota(quotaRow);
                    Gather();
                    break;
                case "clyl":
                    // A clbz 5 row hands the change to SynchronizeRelatedOther_ClylChanged instead
                    // of recalculating here.
                    if ((byte)changedRow["clbz"] == 5)
                    {
                        SynchronizeRelatedOther_ClylChanged(quotaRow, changedRow);
                    }
                    else
                    {
                        CalcQuota(quotaRow);
                        Gather();
                    }
                    break;
                case "jsjs":
                    CalcQuota(quotaRow);
                    Gather();
                    break;
                case "clbz":
                    // Switching a row to clbz 2 zeroes its yssj before the recalculation.
                    if ((byte)changedRow["clbz"] == 2)
                    {
                        changedRow["yssj"] = 0;
                    }
                    CalcQuota(quotaRow);
                    Gather();
                    break;
                case "isrs":
                    // Turning isrs on for a clbz 4 row clears iszc and rebuilds cljg as rgf + clf
                    // + jxf. For example, 30 + 50 + 20 gives 100. Turning isrs off only
                    // recalculates.
                    if ((bool)changedRow["isrs"])
                    {
                        if ((byte)changedRow["clbz"] == 4)//主要材料 二设（合）
                        {
                            changedRow["iszc"] = false;
                            changedRow["cljg"] = (decimal)changedRow["rgf"] + (decimal)changedRow["clf"] + (decimal)changedRow["jxf"];
                        }
                    }
                    CalcQuota(quotaRow);
                    Gather();
                    break;
                // iszc and yssj are copied to every row with the same material identity. These,
                // like clmc and cldw, only set NeedAnalyse and cause no recalculation.
                case "iszc":
                    SynchronizeIszc(changedRow);
                    NeedAnalyse = true;
                    break;
                case "yssj":
                    SynchronizeYssj(changedRow);
                    NeedAnalyse = true;
                    break;
                case "clmc":
                case "cldw":
                    NeedAnalyse = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 触发Resolve表里字段变化相关事件
        /// </summary>
        /// <param name="changedRow"></param>
        /// <param name="changedColumnName"></param>
        /// <param name="original"></param>
        private void DoResolveChanged(DataRow changedRow, string changedColumnName, object original)
        {
            // changedRow is a Resolve row. Its detail is one level up through DetailResolve, and
            // its quota is one level above that.
            DataRow parentRow = changedRow.GetParentRow("DetailResolve");
            DataRow quotaRow = parentRow.GetParentRow("QuotaDetail");
            switch (changedColumnName)
            {
                case "clbh":
                    using (Quota quota = QuotaLib.CreateQuota((string)quotaRow["dedh"]))
                    {
                        Glj rowGlj = quota.FindGlj((string)changedRow["clbh"]);
                        // InputGljToResolve decides whether the looked-up item is accepted. When
                        // it returns false, the previous code is restored.
                        bool inputed = InputGljToResolve(changedRow, rowGlj);
                        if (!inputed)
                        {
                            changedRow["clbh"] = original;
                        }
                    }
                    break;
                case "cljg":
                case "clyl":
                case "clbz":
                    // Price, quantity and flag changes recalculate the parent detail through
                    // CalcPrice rather than the whole quota, then gather.
                    CalcPrice(parentRow);
                    Gather();
                    break;
                case "isrs":
                    // For clbz 4 with isrs turned on, iszc is cleared and CalcAgain works on this
                    // row. Otherwise the quota is recalculated. Gather runs in both cases.
                    if ((bool)changedRow["isrs"] && (byte)changedRow["clbz"] == 4)//主要材料 二设（合）
                    {
                        changedRow["iszc"] = false;
                        CalcAgain(changedRow);
                    }
                    else
                    {
                        CalcQuota(quotaRow);
                    }
                    Gather();
                    break;
                case "iszc":
                    SynchronizeIszc(changedRow);
                    NeedAnalyse = true;
                    break;
                case "yssj":
                    SynchronizeYssj(changedRow);
                    NeedAnalyse = true;
                    break;
                case "clmc":
                case "cldw":
                    NeedAnalyse = true;
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region 材料表定额展开表的数据更改触发修改事件
        /// <summary>
        /// 材料定额表定义材料时的已有值直接触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DetailResolveColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            // Forwards a display-table edit to the Detail or Resolve row with the same id, chosen
            // by band. Columns that exist only in the display table, such as have_tail or
            // clps_hide, are not forwarded.
            int band = (byte)e.Row["band"];
            int id = (int)e.Row["id"];
            switch (band)
            {
                case (int)DetailOrResolve.Detail://define
                    if (Ds.Tables["Detail"].Columns.Contains(e.Column.ColumnName))
                    {
                        // The lookup uses the Detail table's primary key, so id must hold the
                        // dtid.
                        DataRow rowDetail = Ds.Tables["Detail"].Rows.Find(id);
                        // DetailColumn_Changed is unhooked only for the write, so the edit is not
                        // echoed back into the display row that is being changed. It is re-hooked
                        // before DoDetailChanged runs, so that method's own writes are mirrored
                        // again.
                        Ds.Tables["Detail"].ColumnChanged -= new DataColumnChangeEventHandler(DetailColumn_Changed);
                        object original = rowDetail[e.Column.ColumnName];//触发变更前初始值
                        //需要比较时将DBNull替换为默认值
                        rowDetail[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
                        Ds.Tables["Detail"].ColumnChanged += new DataColumnChangeEventHandler(DetailColumn_Changed);
                        // The captured original is passed on so that a rejected edit, such as an
                        // unknown clbh, can be written back.
                        if (original != rowDetail[e.Column.ColumnName])
                        {
                            DoDetailChanged(rowDetail, e.Column.ColumnName, original);
                        }
                    }
                    break;
                case (int)DetailOrResolve.Resolve:
                    if (Ds.Tables["Resolve"].Columns.Contains(e.Column.ColumnName))
                    {
                        DataRow rowResolve = Ds.Tables["Resolve"].Rows.Find(id);
                        // The same unhook, write and re-hook sequence as the detail branch, this
                        // time around ResolveColumn_Changed.
                        Ds.Tables["Resolve"].ColumnChanged -= new DataColumnChangeEventHandler(ResolveColumn_Changed);
                        object original = rowResolve[e.Column.ColumnName];
                        rowResolve[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
                        Ds.Tables["Resolve"].ColumnChanged += new DataColumnChangeEventHandler(ResolveColumn_Changed);
                        if (original != rowResolve[e.Column.ColumnName])
                        {
                            DoResolveChanged(rowResolve, e.Column.ColumnName, original);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// 材料定额展开表修改材料定额表项后触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DetailColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            // Copies a Detail edit into its display row, keyed as (0, dtid).
            // DetailResolveColumn_Changed is detached meanwhile so that the copy is not forwarded
            // back to Detail.
            if (DetailResolveTable.Columns.Contains(e.Column.ColumnName))
            {
                DetailResolveTable.ColumnChanged -= new DataColumnChangeEventHandler(DetailResolveColumn_Changed);
                DataRow findRow = DetailResolveTable.Rows.Find(new object[] { 0, e.Row["dtid"] });
                if (findRow != null)
                {
                    findRow[e.Column.ColumnName] = e.ProposedValue;
                    // A changed dtxh is also written to the displayed resolve rows, keyed as (1,
                    // rsid), so that the sort on dtxh, rsxh keeps them under their detail.
                    if(e.Column.ColumnName == "dtxh")
                    {
                        DataRow[] rowRsArray = e.Row.GetChildRows(Ds.Relations["DetailResolve"]);
                        foreach(DataRow rowRs in rowRsArray)
                        {
                            findRow = DetailResolveTable.Rows.Find(new object[] { 1, rowRs["rsid"] });
                            if(findRow != null)
                            {
                                findRow["dtxh"] = e.ProposedValue;
                            }
                        }
                    }
                }
                DetailResolveTable.ColumnChanged += new DataColumnChangeEventHandler(DetailResolveColumn_Changed);
            }
        }
        /// <summary>
        /// 材料定额展开表修改材料明细表后触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResolveColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            //在表名字段变化时同步到材料表细表上
            if (DetailResolveTable.Columns.Contains(e.Column.ColumnName))
            {
                DetailResolveTable.ColumnChanged -= new DataColumnChangeEventHandler(DetailResolveColumn_Changed);
                // Resolve edits update only their own display row, keyed as (1, rsid), again with
                // the reverse handler detached during the write.
                DataRow findRow = DetailResolveTable.Rows.Find(new object[] { 1, e.Row["rsid"] });
                if (findRow != null)
                {
                    findRow[e.Column.ColumnName] = e.ProposedValue;
                }
                DetailResolveTable.ColumnChanged += new DataColumnChangeEventHandler(DetailResolveColumn_Changed);
            }
        }
        #endregion

        #region 材料定额展开表的维持修改触发事件
        /// <summary>
        /// 同步材料的预算价
        /// </summary>
        /// <param name="changedRow">DetailResolve表中已发生改变的数据行</param>
        private void SynchronizeYssj(DataRow changedRow)
        {
            // Rows count as the same material when clbz, cljg, clmc and cldw are equal. Single
            // quotes are doubled for the filter literal, so a name a'b becomes 'a''b'.
            string filter = string.Format("clbz={0} and cljg={1} and clmc='{2}' and cldw='{3}'",
                changedRow["clbz"], changedRow["cljg"],
                changedRow["clmc"].ToString().Replace("'", "''"), changedRow["cldw"].ToString().Replace("'", "''"));
            // yssj is copied into matching rows at all three levels, including the changed row
            // itself.
            foreach (DataTable table in new DataTable[] { Ds.Tables["Detail"], Ds.Tables["Resolve"], Ds.Tables["Again"] })
            {
                using (DataView dv = new DataView(table, filter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowV in dv)
                    {
                        rowV["yssj"] = changedRow["yssj"];
                    }
                }
            }
        }
        /// <summary>
        /// 同步主材或二次设备是否暂估
        /// </summary>
        /// <param name="changedRow">DetailResolve表中已发生改变的数据行</param>
        private void SynchronizeIszc(DataRow changedRow)
        {
            // Detail rows are updated only when isrs is off. Resolve rows are updated only when
            // their parent detail has clbz 4 and isrs is off. Again rows are updated only when
            // their parent resolve row, reached through ResolveAgain, has clbz 4.
            string filter = string.Format("clbz={0} and cljg={1} and clmc='{2}' and cldw='{3}'",
                changedRow["clbz"], changedRow["cljg"],
                changedRow["clmc"].ToString().Replace("'", "''"), changedRow["cldw"].ToString().Replace("'", "''"));

            //同步定额明细表中的数据
            using (DataView dv = new DataView(Ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowV in dv)
                {
                    if (!(bool)rowV["isrs"])
                    {
                        rowV["iszc"] = changedRow["iszc"];
                    }
                }
            }
            //同步二次制定表中的数据
            using (DataView dv = new DataView(Ds.Tables["Resolve"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowV in dv)
                {
                    DataRow rowParent = rowV.Row.GetParentRow("DetailResolve");
                    if ((byte)rowParent["clbz"] == 4 && !(bool)rowV["isrs"])
                    {
                        rowV["iszc"] = changedRow["iszc"];
                    }
                }
            }
            using (DataView dv = new DataView(Ds.Tables["Again"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowV in dv)
                {
                    DataRow rowGrandParent = rowV.Row.GetParentRow("ResolveAgain");
                    if ((byte)rowGrandParent["clbz"] == 4)
                    {
                        rowV["iszc"] = changedRow["iszc"];
                    }
                }
            }
        }
        /// <summary>
        /// Walks the same three tables, but ignores isrs and writes only rows whose iszc differs.
        /// Returns the given quota first, then each other quota owning a changed row, each listed
        /// once, found by walking up from Again to Resolve to Detail to Quota.
        /// </summary>
        private List<DataRow> SynchronizeIszc(DataRow changedRow, DataRow quota)
        {
            List<DataRow> muQuotas = new List<DataRow>();
            muQuotas.Add(quota);

            string filter = string.Format("clbz={0} and cljg={1} and clmc='{2}' and cldw='{3}'",
    changedRow["clbz"], changedRow["cljg"],
    changedRow["clmc"].ToString().Replace("'", "''"), changedRow["cldw"].ToString().Replace("'", "''"));

            //同步定额--明细表中的数据
            using (DataView dv = new DataView(Ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowV in dv)
                {
                    if ((bool)rowV["iszc"] != (bool)changedRow["iszc"])
                    {
                        rowV["iszc"] = changedRow["iszc"];
                        DataRow muQuota = rowV.Row.GetParentRow("QuotaDetail");
                        if (!muQuotas.Contains(muQuota))
                        {
                            muQuotas.Add(muQuota);
                        }
                    }
                }
            }
            //同步二次制定表中的数据
            using (DataView dv = new DataView(Ds.Tables["Resolve"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowV in dv)
                {
                    DataRow rowDt = rowV.Row.GetParentRow("DetailResolve");
                    if ((byte)rowDt["clbz"] == 4 && (bool)rowV["iszc"] != (bool)changedRow["iszc"])
                    {
                        rowV["iszc"] = changedRow["iszc"];
                        DataRow muQuota = rowDt.GetParentRow("QuotaDetail");
                        if (!muQuotas.Contains(muQuota))
                        {
                            muQuotas.Add(muQuota);
                        }
                    }
                }
            }
            using (DataView dv = new DataView(Ds.Tables["Again"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowV in dv)
                {
                    DataRow rowGrandParent = rowV.Row.GetParentRow("ResolveAgain");
                    if ((byte)rowGrandParent["clbz"] == 4 && (bool)rowV["iszc"] != (bool)changedRow["iszc"])
                    {
                        rowV["iszc"] = changedRow["iszc"];
                        DataRow dtRow = rowGrandParent.GetParentRow("DetailResolve");
                        DataRow muQuota = dtRow.GetParentRow("QuotaDetail");
                        if (!muQuotas.Contains(muQuota))
                        {
                            muQuotas.Add(muQuota);
                        }
                    }
                }
                return muQuotas;
            }
        }
        #endregion

        #region 增删定额明细表数据
        /// <summary>
        /// 添加定额细表数据
        /// </summary>
        /// <param name="quota">要添加到的定额</param>
        /// <param name="show">是否在展开表中展现添加的行--省略以加快展开表data表更新速度</param>
        /// <returns>添加到的明细行DataRow</returns>
        /// <remarks>用于工程量输入和一般添加明细</remarks>
        public DataRow AddDetail(DataRow quota, bool show)
        {
            // The new row is appended at dtxh count + 1, which assumes contiguous numbering: 4
            // existing details give 5.
            DataRow[] rowList = quota.GetChildRows("QuotaDetail");
            int count = rowList.Length;
            DataRow rowDt = Ds.Tables["Detail"].NewRow();
            rowDt["dtxh"] = count + 1;
            rowDt["zmid"] = (int)quota["zmid"];
            Ds.Tables["Detail"].Rows.Add(rowDt);
            if (show)
            {
                // With show set, a blank display row is added: empty texts, zero amounts, clbz Cgl
                // and clps_hide true. Passing false skips it for callers that refill the display
                // table later.
                DetailResolveTable.Rows.Add(new object[]
                {
                    DetailOrResolve.Detail,
                    rowDt["dtid"],
                    rowDt["dtxh"],
                    0,
                    "","","",0,0,"",0,
                    (byte)GljClbz.Cgl,
                    false,false,false,(string)quota["dedh"],false,true
                });
            }
            return rowDt;
        }

        /// <summary>
        /// 添加未计价材料到明细
        /// </summary>
        /// <param name="quota"></param>
        /// <param name="unadd"></param>
        /// <returns>在定额明细表中的序号，若不能添加，返回0</returns>
        /// <remarks>在工程量输入和一般添加明细时，不考虑未计价材料序号不连续</remarks>
        public int InsUnaddToDetail(DataRow quota, Hlx unadd)
        {
            // Only Wjj items whose Wjfs is Other are inserted. Otherwise the method returns 0,
            // which no detail can carry because dtxh starts at 1.
            int result = 0;
            if (unadd.Clbz == (byte)GljClbz.Wjj && unadd.Wjfs == UnaddExecuteMethod.Other)
            {
                // The row is inserted among existing details, filled with isUserQuota false so
                // that a blog is generated, and then handed to AddToRelatedOther.
                DataRow detailRow = InsDetail(quota);
                InputHlx(detailRow, unadd,false);
                AddToRelatedOther(unadd, detailRow, quota);
                result = (int)detailRow["dtxh"];
            }
            return result;
        }
        /// <summary>
        /// 插入材料定额细表数据
        /// </summary>
        /// <param name="quota">要插入的定额</param>
        /// <returns>插入到的明细行DataRow</returns>
        private DataRow InsDetail(DataRow quota)
        {
            // The new row takes the dtxh of the first detail, in dtxh order, whose clbz is not
            // Dgj. That row and every later one move up by one. For example, with 1 and 2 Dgj and
            // 3 Cgl, the new row gets 3 and the old 3 and 4 become 4 and 5.
            int pos = 0;
            using (DataView dv_old = new DataView(Ds.Tables["Detail"], string.Format("zmid={0}", quota["zmid"]), "dtxh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowView in dv_old)
                {
                    if (pos == 0 && (byte)rowView["clbz"] != (byte)GljClbz.Dgj)
                    {
                        pos = (int)rowView["dtxh"];
                    }
                    if (pos > 0)
                    {
                        rowView["dtxh"] = (int)rowView["dtxh"] + 1;
                    }
                }
                // When no row qualifies, because all are Dgj or there are none, the new row is
                // appended after the last.
                if (pos == 0)
                {
                    pos = dv_old.Count + 1;
                }
            }
            DataRow rowDt = Ds.Tables["Detail"].NewRow();
            rowDt["dtxh"] = pos;
            rowDt["zmid"] = (int)quota["zmid"];
            Ds.Tables["Detail"].Rows.Add(rowDt);
            return rowDt;
        }
        #endregion

        #region 增删定额展开表数据
        /// <summary>
        /// 添加材料定额展开细表数据
        /// </summary>
        /// <param name="detail">要添加到的材料定额细表详细</param>
        /// <returns>添加到的材料定额展开细表行DataRow</returns>
        public DataRow AddResolve(DataRow detail)
        {
            // Numbered after the detail's existing resolve rows. No display row is added here.
            DataRow[] rowList = detail.GetChildRows("DetailResolve");
            int count = rowList.Length;
            DataRow rowRs = Ds.Tables["Resolve"].NewRow();
            rowRs["rsxh"] = count + 1;
            rowRs["dtid"] = (int)detail["dtid"];
            Ds.Tables["Resolve"].Rows.Add(rowRs);
            return rowRs;
        }

        /// <summary>
        /// 添加材料定额细表二次制定数据
        /// </summary>
        /// <param name="resolve">要添加到的材料定额细表二次制定</param>
        /// <returns>添加到的材料定额细表二次制定行DataRow</returns>
        public DataRow AddAgain(DataRow resolve)
        {
            // Again rows carry no sequence number, only the rsid link to their resolve row.
            DataRow newRow = Ds.Tables["Again"].NewRow();
            newRow["rsid"] = (int)resolve["rsid"];
            Ds.Tables["Again"].Rows.Add(newRow);
            return newRow;
        }
        #endregion

        #region 删除材料细表
        /// <summary>
        /// 删除材料定额表中的数据
        /// </summary>
        /// <param name="deleted">要删除的材料定额表数据</param>
        public void DelDetail(DataRow deleted)
        {
            // Null or already deleted rows are ignored. Only rows with an empty blog, or Wjj rows,
            // are deleted. Rows filled by InputHlx for non-user quotas carry a blog and stay.
            if (deleted != null && deleted.RowState != DataRowState.Deleted)
            {
                byte clbz = (byte)deleted["clbz"];
                if ((string)deleted["blog"] == "" || clbz == (byte)GljClbz.Wjj)
                {
                    // Key values and the parent quota are read before Delete, because a deleted
                    // row's current values can no longer be read.
                    int dtxh = (int)deleted["dtxh"];
                    int zmid = (int)deleted["zmid"];
                    int dtid = (int)deleted["dtid"];
                    DataRow currentQuota = deleted.GetParentRow("QuotaDetail");
                    // Displayed resolve rows are cleared while the display detail row still
                    // exists, because ClearResolveRows reads its dtxh.
                    DataRow shownDetail = DetailResolveTable.Rows.Find(new object[] { DetailOrResolve.Detail, dtid });
                    if (shownDetail != null)
                    {
                        ClearResolveRows(shownDetail);
                    }
                    deleted.Delete();

                    // The following details are renumbered from the deleted number upward.
                    // Deleting 2 of 1..4 turns 3 and 4 into 2 and 3. Each write is mirrored by
                    // DetailColumn_Changed.
                    using (DataView dv = new DataView(Ds.Tables["Detail"], string.Format("zmid={0} and dtxh>={1}", zmid, dtxh), "dtxh", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView rowV in dv)
                        {
                            rowV["dtxh"] = dtxh;
                            dtxh++;
                        }
                    }
                    if (clbz != (int)GljClbz.Wjj)//未计价材料不参与定额计算
                    {
                        CalcQuota(currentQuota);
                        Gather();
                    }
                    // The detail's own display row is removed last.
                    DataRow findRow = DetailResolveTable.Rows.Find(new object[] { DetailOrResolve.Detail, dtid });
                    if (findRow != null)
                    {
                        findRow.Delete();
                    }
                }
            }
        }
        #endregion

        #region 定额明细单条录入函数
        /// <summary>
        /// 录入明细表
        /// </summary>
        /// <param name="detail"></param>
        /// <param name="hlx"></param>
        private void InputHlx(DataRow detail, Hlx hlx,bool isUserQuota)
        {
            // Copies one library item into a detail row, then rebuilds its resolve rows. Null or
            // deleted rows are skipped.
            if (detail != null && detail.RowState != DataRowState.Deleted)
            {
                // A Wjrx item with Wjfs Other is stored as Wjj with isrs off. These values are set
                // on hlx before it is copied.
                if (hlx.Wjrx && hlx.Wjfs == UnaddExecuteMethod.Other)
                {
                    hlx.Clbz = (byte)GljClbz.Wjj;
                    hlx.Isrs = false;
                }

                decimal yssj = 0.00M;
                bool iszc = false;
                // Only Cgl, Dgj and Zycl items look up yssj and iszc through MatchingGlj. Other
                // items, or items with no match, get 0 and false.
                if (hlx.Clbz == (byte)GljClbz.Cgl || hlx.Clbz == (byte)GljClbz.Dgj || hlx.Clbz == (byte)GljClbz.Zycl)
                {
                    DataRowView rowView = MatchingGlj(hlx);
                    if (rowView != null)
                    {
                        yssj = (decimal)rowView["yssj"];
                        iszc = (bool)rowView["iszc"];
                    }
                }
                detail["clbh"] = hlx.Clbh;
                detail["clmc"] = hlx.Clmc;
                detail["cldw"] = hlx.Cldw;
                detail["cljg"] = hlx.Cljg;
                detail["yssj"] = yssj;
                detail["jsjs"] = hlx.Jsjs;
                detail["clyl"] = hlx.Clyl;
                detail["clbz"] = hlx.Clbz;
                detail["isrs"] = hlx.Isrs;
                detail["iszc"] = iszc;
                detail["rgf"] = hlx.Rgf;
                detail["clf"] = hlx.Clf;
                detail["jxf"] = hlx.Jxf;
                detail["tpbh"] = hlx.Tpbh;
                detail["iswz"] = hlx.Iswz;
                // User quotas get no blog, so DelDetail's empty-blog test lets their rows be
                // deleted.
                if (!isUserQuota)
                {
                    detail["blog"] = GenerateDetailBlog(hlx.Clbh, hlx.Clmc, hlx.Cldw, hlx.Cljg,
                        hlx.Jsjs, hlx.Clyl, hlx.Clbz, hlx.Rgf, hlx.Clf, hlx.Jxf);
                }
                // Existing resolve rows of this detail are deleted first, so entering an item
                // again replaces its expansion instead of adding to it.
                string filter = string.Format("dtid = {0}", detail["dtid"]);
                using (DataView dv = new DataView(Ds.Tables["Resolve"], filter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rv in dv)
                    {
                        rv.Delete();
                    }
                }
                // Only Zycl and Ecsb items get resolve rows, one per Fjx, each filled through
                // InputFjx.
                if (hlx.Clbz == (byte)GljClbz.Zycl || hlx.Clbz == (byte)GljClbz.Ecsb)
                {
                    foreach (Fjx fjx in hlx.Fjxs)
                    {
                        DataRow rowResolve = AddResolve(detail);
                        InputFjx(rowResolve, fjx);
                    }
                }
            }
        }

        /// <summary>
        /// 录入定额展开表
        /// </summary>
        /// <param name="resolve"></param>
        /// <param name="fjx"></param>
        private void InputFjx(DataRow resolve, Fjx fjx)
        {
            // Ecsb items skip the lookup. iszc becomes true only when the matched item is flagged
            // and the parent detail is Zycl.
            if (resolve != null && resolve.RowState != DataRowState.Deleted)
            {
                decimal yssj = 0.00M;
                bool iszc = false;
                if (fjx.Clbz != (byte)GljClbz.Ecsb)
                {
                    DataRowView rowView = MatchingGlj(fjx);
                    if (rowView != null)
                    {
                        yssj = (decimal)rowView["yssj"];
                        if ((bool)rowView["iszc"])
                        {
                            DataRow parentRow = resolve.GetParentRow("DetailResolve");
                            if ((byte)parentRow["clbz"] == (byte)GljClbz.Zycl)
                            {
                                iszc = true;
                            }
                        }
                    }
                }
                resolve["clbh"] = fjx.Clbh;
                resolve["clmc"] = fjx.Clmc;
                resolve["cldw"] = fjx.Cldw;
                resolve["cljg"] = fjx.Cljg;
                resolve["yssj"] = yssj;
                resolve["clyl"] = fjx.Clyl;
                resolve["clbz"] = fjx.Clbz;
                resolve["isrs"] = fjx.Isrs;
                resolve["iswz"] = fjx.Iswz;
                resolve["iszc"] = iszc;
                // Unlike details, resolve rows always get a blog.
                resolve["blog"] = GenerateResolveBlog(fjx.Clbh, fjx.Clmc, fjx.Cldw, fjx.Cljg,
                        fjx.Clyl, fjx.Clbz);
                // Old again rows are deleted before one row is added for each Erx.
                foreach (DataRow deleted in resolve.GetChildRows("ResolveAgain"))
                {
                    deleted.Delete();
                }
                foreach (Erx erx in fjx.Erxs)
                {
                    DataRow rowAgain = AddAgain(resolve);
                    InputErx(rowAgain, erx);
                }
            }
        }

        /// <summary>
        /// 录入定额二次制定表
        /// </summary>
        /// <param name="again"></param>
        /// <param name="erx"></param>
        private void InputErx(DataRow again, Erx erx)
        {
            // The parent found through ResolveAgain is the resolve row. iszc becomes true only
            // when the matched item is flagged and that parent is Zycl. ysjg starts equal to cljg.
            if (again != null && again.RowState != DataRowState.Deleted)
            {
                decimal yssj = 0.00M;
                bool iszc = false;
                DataRowView rowView = MatchingGlj(erx);
                if (rowView != null)
                {
                    yssj = (decimal)rowView["yssj"];
                    if ((bool)rowView["iszc"])
                    {
                        DataRow rowParent = again.GetParentRow("ResolveAgain");
                        if ((byte)rowParent["clbz"] == (byte)GljClbz.Zycl)
                        {
                            iszc = true;
                        }
                    }
                }
                again["clbh"] = erx.Clbh;
                again["clmc"] = erx.Clmc;
                again["cldw"] = erx.Cldw;
                again["cljg"] = erx.Cljg;
                again["yssj"] = yssj;
                again["clyl"] = erx.Clyl;
                again["clbz"] = erx.Clbz;
                again["iswz"] = erx.Iswz;
                again["iszc"] = iszc;
                again["ysjg"] = erx.Cljg;
            }
        }

        private string GenerateDetailBlog(Object clbh, Object clmc, Object cldw, Object cljg,
            Object jsjs, Object clyl, Object clbz, Object rgf, Object clf, Object jxf)
        {
            // Semicolon-joined fingerprint of the detail values. rgf has four decimals and clf and
            // jxf have two, so an rgf of 1.5 prints as 1.5000.
            return string.Format("{0};{1};{2};{3};{4};{5};{6};{7:F4};{8:F2};{9:F2}",
                                clbh, clmc, cldw, cljg, jsjs, clyl, clbz, rgf, clf, jxf);
        }
        private string GenerateResolveBlog(Object clbh, Object clmc, Object cldw, Object cljg,
            Object clyl, Object clbz)
        {
            // The resolve fingerprint leaves out jsjs, rgf, clf and jxf, and applies no fixed
            // number formats.
            return string.Format("{0};{1};{2};{3};{4};{5}",
                                clbh, clmc, cldw, cljg, clyl, clbz);
        }
        #endregion
        #endregion
    }
}
