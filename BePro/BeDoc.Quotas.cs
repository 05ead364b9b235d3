/*
 * Keeps a project's sections (Separate table) and their items (Quota table) in step with a flat
 * combined table, SeparateQuotaTable, where band 0 rows mirror sections found by fbid and band 1
 * rows mirror items found by zmid. The two column-change handlers copy edits from the source
 * tables into the mirror rows, detaching the mirror table's own handler while they write. Add,
 * delete and move operations renumber the fbxh and zmxh position columns so they stay consecutive,
 * then add or remove mirror rows and re-sort the mirror table. Most edits end with CalcQuota and
 * then Gather. Typing a code into an item's bh column looks it up, and InputQuotaItem copies the
 * found item, its detail lines and related other-material entries into the rows; ExtractQuotaItem
 * builds a QuotaItem back from the same rows.
 */
namespace BePro
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;
    using TelneLix;

    internal partial class BeDoc : IDisposable
    {
        #region 事件
        /// <summary>
        /// Copies a section column edit to the section's mirror row, but only for columns the
        /// mirror table also has. The mirror table's handler is removed first so that writing the
        /// mirror row does not run SeparateQuotaTableColumn_Changed and echo the change back into
        /// the source tables.
        /// </summary>
        private void SeparateColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (this.SeparateQuotaTable.Columns.Contains(e.Column.ColumnName))
            {
                this.SeparateQuotaTable.ColumnChanged -= new DataColumnChangeEventHandler(this.SeparateQuotaTableColumn_Changed);
                // A section's mirror row is found by the key band 0 plus the section's fbid; when
                // none exists, nothing is copied but the handler is still reattached below.
                DataRow mirror = this.SeparateQuotaTable.Rows.Find(new object[] { 0, e.Row["fbid"] });
                if (mirror != null)
                {
                    mirror[e.Column.ColumnName] = e.ProposedValue;
                    // The mirror row's xh and the column name are passed on, so the call follows
                    // the mirror write and sees the new value.
                    this.SepQutTableChangeEvent((int)mirror["xh"], e.Column.ColumnName);
                    // Item mirror rows also carry their section's fbxh, so a section position
                    // change must reach each child item's mirror row too, or the items would sort
                    // under the wrong section.
                    if (e.Column.ColumnName.ToLower() == "fbxh")
                    {
                        DataRow[] childRows = e.Row.GetChildRows(Ds.Relations["SeparateQuota"]);
                        foreach (DataRow child in childRows)
                        {
                            // Item mirror rows use the key band 1 plus zmid; the same mirror
                            // variable is reused for each child.
                            mirror = this.SeparateQuotaTable.Rows.Find(new object[] { 1, child["zmid"] });
                            mirror["fbxh"] = e.ProposedValue;
                        }
                    }
                }
                this.SeparateQuotaTable.ColumnChanged += new DataColumnChangeEventHandler(this.SeparateQuotaTableColumn_Changed);
            }
        }

        /// <summary>
        /// Same copy as SeparateColumn_Changed, but for item rows, found by band 1 plus zmid, and
        /// with no cascade to other rows.
        /// </summary>
        private void QuotaColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (this.SeparateQuotaTable.Columns.Contains(e.Column.ColumnName))
            {
                this.SeparateQuotaTable.ColumnChanged -= new DataColumnChangeEventHandler(this.SeparateQuotaTableColumn_Changed);
                DataRow mirror = this.SeparateQuotaTable.Rows.Find(new object[] { 1, e.Row["zmid"] });
                if (mirror != null)
                {
                    mirror[e.Column.ColumnName] = e.ProposedValue;
                    this.SepQutTableChangeEvent((int)mirror["xh"], e.Column.ColumnName);
                }
                this.SeparateQuotaTable.ColumnChanged += new DataColumnChangeEventHandler(this.SeparateQuotaTableColumn_Changed);
            }
        }

        /// <summary>
        /// Reacts to an edited section column: a new dedh only triggers Gather, and bh is
        /// normalised; other columns are ignored.
        /// </summary>
        private void DoSeparateChanged(DataRow changedRow, string changedColumnName)
        {
            switch (changedColumnName)
            {
                case "dedh":
                    this.Gather();
                    return;
                case "bh":
                    if ((string)changedRow["bh"] != "")
                    {
                        // All '#' and space characters are stripped, then one '#' is put in front
                        // if anything is left. For example " 3#A " becomes "3A" and then "#3A",
                        // while "# " becomes "".
                        string bh = ((string)changedRow["bh"]).Replace("#", "").Replace(" ", "");
                        changedRow["bh"] = (bh != "" ? "#" : "") + bh;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reacts to an edited item column: bh loads or clears a quota item, and gcyl rescales,
        /// rounds and recalculates the amount.
        /// </summary>
        private void DoQuotaChanged(DataRow changedRow, string changedColumnName)
        {
            switch (changedColumnName)
            {
                case "bh":
                    {
                        string debh = (string)changedRow["bh"];
                        // An empty code resets the item to a blank row instead of looking anything
                        // up.
                        if (string.IsNullOrEmpty(debh))
                        {
                            this.ClearQuota(changedRow);
                            return;
                        }
                        string dedh = (string)changedRow["dedh"];
                        // A row dedh that is not a known library code falls back to the document
                        // default this.Dedh, which also appears in the error message below.
                        if (!QuotaLib.QuotaInfoDictionary.ContainsKey(dedh))
                        {
                            dedh = this.Dedh;
                        }
                        // The typed code is split into the library code and item code actually
                        // used for the lookup, so analysed.dedh may differ from the row's dedh.
                        complexdebh analysed = QuotaLib.AnalyseDebh(debh, dedh);
                        QuotaItem item = null;
                        if (QuotaLib.QuotaInfoDictionary.ContainsKey(analysed.dedh))
                        {
                            // The library quota is searched first, with the Isss and Istd
                            // settings; the user quota file for the same library is consulted only
                            // when that finds nothing. Neither runs when analysed.dedh is not a
                            // known library.
                            using (Quota quota = QuotaLib.CreateQuota(analysed.dedh))
                            {
                                item = quota.FindQuotaItem(analysed.debh, this.Isss, this.Istd);
                            }
                            if (item == null)
                            {
                                using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(analysed.dedh)))
                                {
                                    item = userQuota.FindQuotaItem(analysed.debh);
                                }
                            }
                        }
                        if (item != null)
                        {
                            this.InputQuotaItem(changedRow, item, Global.MyUnaddExecuteMethod);
                            // Accepting here makes the loaded item the row's original version. A
                            // later invalid code returns to this item's original bh.
                            changedRow.AcceptChanges();
                            return;
                        }
                        string message = "    输入的定额编号不存在，请查证后重新输入，如需自补定额\r\n请在编号列输入\"B\"。";
                        // Only a Modified row has an Original version to go back to, so only it
                        // gets its previous bh restored and the more specific message. A newly
                        // added row keeps the invalid text and gets the general message.
                        if (changedRow.RowState == DataRowState.Modified)
                        {
                            debh = (string)changedRow["bh", DataRowVersion.Original];
                            changedRow["bh"] = debh;
                            message = string.Format("    输入的定额编号不存在，请查证后重新输入。本子目行的默认定额\r\n为\"{0}\"，如与期望的不一致，可在编号前明确输入想要定额的代号。", dedh);
                        }
                        MessageBox.Show(message, "编号错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                case "gcyl":
                    {
                        // gcyl is read after the edit, so this is the value the user typed.
                        decimal gcyl = (decimal)changedRow["gcyl"];
                        complexunit unit = new complexunit((string)changedRow["dw"]);
                        // With AutoTurnDorletor set and a unit multiplier above 1, the typed amount is
                        // divided by it. For example, 250 typed against a unit with sl 100 becomes
                        // 2.5.
                        if (Global.AutoTurnDorletor && unit.sl > 1m)
                        {
                            gcyl /= unit.sl;
                        }
                        // Rounded to Hlws decimals, with halves going away from zero, so 2.345
                        // with Hlws 2 becomes 2.35.
                        changedRow["gcyl"] = decimal.Round(gcyl, this.Hlws, MidpointRounding.AwayFromZero);
                        // The item is recalculated before Gather so that the totals use the new
                        // amount; related other entries are then synchronised with it.
                        this.CalcQuota(changedRow);
                        this.Gather();
                        this.SynchronizeRelatedOther_GcylChanged(changedRow);
                        // The integer check uses the local gcyl, which has been divided but not
                        // rounded, multiplied back by sl. Typing 250 against sl 100 with auto-turn
                        // on gives 2.5 × 100 = 250, so there is no warning, while 2.5 against sl 1
                        // gives 2.5 and a warning.
                        if (unit.IsInteger())
                        {
                            decimal total = gcyl * unit.sl;
                            if (decimal.Round(total, 0) != total)
                            {
                                string message = string.Format("『{0}』属于整数型计量单位，通常不应出现非整数量，建议检查确认。", unit.dw);
                                MessageBox.Show(message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                        break;
                    }
            }
        }
        #endregion

        /// <summary>
        /// Returns the xh of a section's own mirror row, or 0 when no current row matches. Section
        /// rows are the ones with zmxh 0, because items are always numbered from 1.
        /// </summary>
        public int GetSeparateXh(int fbxh)
        {
            int xh = 0;
            string filter = string.Format("fbxh={0} and zmxh=0", fbxh);
            using (DataView view = new DataView(this.SeparateQuotaTable, filter, "", DataViewRowState.CurrentRows))
            {
                if (view.Count > 0)
                {
                    xh = (int)view[0]["xh"];
                }
            }
            return xh;
        }

        /// <summary>
        /// Returns the xh of the last mirror row in a section, the one with the highest zmxh. When
        /// the section has no items this is the section's own row (zmxh 0), and it is 0 when the
        /// section is absent.
        /// </summary>
        public int GetCurrentSepLastXh(int fbxh)
        {
            int xh = 0;
            string filter = string.Format("fbxh={0}", fbxh);
            using (DataView view = new DataView(this.SeparateQuotaTable, filter, "zmxh desc", DataViewRowState.CurrentRows))
            {
                if (view.Count > 0)
                {
                    xh = (int)view[0]["xh"];
                }
            }
            return xh;
        }

        /// <summary>
        /// Inserts a new section after the one with the given fbid, or at the top when fbid is 0 or
        /// less (fbxh 0, so the new one is 1). It returns null when the given section is missing or
        /// deleted, and otherwise returns the new Separate row.
        /// </summary>
        public DataRow AddSeparate(int fbid)
        {
            DataRow separate;
            int fbxh = 0;
            if (fbid > 0)
            {
                separate = Ds.Tables["Separate"].Rows.Find(fbid);
                if ((separate == null) || (separate.RowState == DataRowState.Deleted))
                {
                    return null;
                }
                fbxh = (int)separate["fbxh"];
            }
            // Every later section moves down by one to free position fbxh + 1. For example,
            // inserting after section 2 turns 3, 4 into 4, 5.
            string filter = string.Format("fbxh > {0}", fbxh);
            using (DataView view = new DataView(Ds.Tables["Separate"], filter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView sectionView in view)
                {
                    sectionView["fbxh"] = (int)sectionView["fbxh"] + 1;
                }
            }
            // fbid is not assigned here; the mirror row below reads whatever value the table gave
            // the new row when it was added.
            separate = Ds.Tables["Separate"].NewRow();
            separate["fbxh"] = fbxh + 1;
            separate["dedh"] = "A";
            Ds.Tables["Separate"].Rows.Add(separate);
            // The values are positional and must follow the mirror table's column order: band 0,
            // fbid, fbxh, zmxh 0, and dedh "A" for a new section.
            this.SeparateQuotaTable.Rows.Add(new object[] { 0, separate["fbid"], separate["fbxh"], 0, 0, "A", "", "", "", 0, 0, 0, "", false, 0 });
            this.SortSeparateQuotaTable();
            return separate;
        }

        /// <summary>
        /// Deletes a section row and every current mirror row carrying its fbxh, which covers the
        /// section's own mirror and its items' mirrors. The section's Quota rows themselves are not
        /// deleted here.
        /// </summary>
        public void DelSeparate(DataRow deleted)
        {
            if ((deleted != null) && (deleted.RowState != DataRowState.Deleted))
            {
                // fbxh is read before Delete, because a deleted row's current values can no longer
                // be read.
                int fbxh = (int)deleted["fbxh"];
                deleted.Delete();
                string filter = string.Format("fbxh = {0}", fbxh);
                using (DataView view = new DataView(this.SeparateQuotaTable, filter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView mirrorView in view)
                    {
                        mirrorView.Delete();
                    }
                }
                // Sections from fbxh onward are renumbered consecutively to close the gap. Deleting
                // 3 from 1, 2, 4, 5 leaves 1, 2, 3, 4.
                filter = string.Format("fbxh >= {0}", fbxh);
                // Sorting by fbxh makes the renumbering follow the existing order.
                using (DataView laterView = new DataView(Ds.Tables["Separate"], filter, "fbxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView sectionView in laterView)
                    {
                        sectionView["fbxh"] = fbxh;
                        fbxh++;
                    }
                }
                this.Gather();
              
            }
        }
         

        /// <summary>
        /// Inserts a blank item and returns it, or null when the anchor item or section cannot be
        /// found. With zmid &gt; 0 the new item goes after that item in that item's section and
        /// tailAdd is ignored; otherwise fbid must be 1 or more and names the section.
        /// </summary>
        public DataRow AddQuota(int zmid, int fbid, bool tailAdd)
        {
            DataRow afterQuota;
            int zmxh = 0x0;
            if (zmid > 0x0)
            {
                afterQuota = Ds.Tables["Quota"].Rows.Find(zmid);
                if (afterQuota == null)
                {
                    return null;
                }
                zmxh = (int)afterQuota["zmxh"];
                fbid = (int)afterQuota["fbid"];
                tailAdd = false;
            }
            else
            {
                if (fbid < 0x1)
                {
                    return null;
                }
            }
            DataRow separate = Ds.Tables["Separate"].Rows.Find(fbid);
            if (separate == null)
            {
                return null;
            }
            int fbxh = (int)separate["fbxh"];
            if (tailAdd)
            {
                using (DataView view = new DataView(Ds.Tables["Quota"], string.Format("fbid={0}", fbid), "", DataViewRowState.CurrentRows))
                {
                    // A tail add takes the count of current items, so the new item gets count + 1.
                    // For example, with 3 items it becomes 4. This relies on the items being
                    // numbered 1..n with no gaps.
                    zmxh = view.Count;
                }
            }
            else
            {
                // Items after position zmxh move down by one and the new item takes zmxh + 1. With
                // zmid 0 and no tail add, zmxh is 0, so the item goes first.
                using (DataView laterView = new DataView(Ds.Tables["Quota"], string.Format("fbid={0} and zmxh>{1}", fbid, zmxh), "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView itemView in laterView)
                    {
                        itemView["zmxh"] = (int)itemView["zmxh"] + 1;
                    }
                }
            }
            DataRow quota = Ds.Tables["Quota"].NewRow();
            quota["zmxh"] = zmxh + 1;
            quota["fbid"] = fbid;
            quota["dedh"] = this.Dedh;
            Ds.Tables["Quota"].Rows.Add(quota);
            // The mirror row takes the section's fbxh and the new zmxh, so sorting places it under
            // its section; dedh is the document default.
            this.SeparateQuotaTable.Rows.Add(new object[] { 1, quota["zmid"], fbxh, quota["zmxh"], 0, this.Dedh, "", "", "", 0, 0, 0, "", false, 0 });
            this.SortSeparateQuotaTable();
            return quota;
        }

        public DataRow AddQuota(int zmid, int fbid)
        {
            return this.AddQuota(zmid, fbid, false);
        }

        /// <summary>
        /// Adds relative to a selected mirror row. A band 0 (section) row adds into that section,
        /// first or at the tail depending on tailAdd; any other band is an item, and the new item
        /// goes directly after it.
        /// </summary>
        public DataRow AddQuota(DataRowView current, bool tailAdd)
        {
            if ((byte)current["band"] == 0)
            {
                return this.AddQuota(0, (int)current["id"], tailAdd);
            }
            return this.AddQuota((int)current["id"], 0, tailAdd);
        }

        /// <summary>
        /// Deletes one item, closes the gap in its section's numbering, removes its mirror row,
        /// flags the parent section for gathering and clears the item's related other entries.
        /// </summary>
        private void DelQuota(DataRow deleted)
        {
            if ((deleted != null) && (deleted.RowState != DataRowState.Deleted))
            {
                // The key fields and the parent row are captured before Delete, because a deleted
                // row's current values and relations can no longer be read.
                int zmxh = (int)deleted["zmxh"];
                int zmid = (int)deleted["zmid"];
                int fbid = (int)deleted["fbid"];
                DataRow parentRow = deleted.GetParentRow("SeparateQuota");
                deleted.Delete();
                // Later items are taken in zmxh order and renumbered from the deleted position.
                // Deleting 2 from 1..4 turns 3, 4 into 2, 3.
                using (DataView view = new DataView(Ds.Tables["Quota"], string.Format("fbid={0} and zmxh>{1}", fbid, zmxh), "zmxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView itemView in view)
                    {
                        itemView["zmxh"] = zmxh;
                        zmxh++;
                    }
                }
                DataRow mirror = this.SeparateQuotaTable.Rows.Find(new object[] { 1, zmid });
                mirror.Delete();
                this.SortSeparateQuotaTable();
                // parentRow is taken from the relation named "SeparateQuota", the same one used
                // elsewhere to list a section's items.
                parentRow["gather"] = true;
                this.NeedAnalyse = true;
                this.ClearRelatedOther(zmid);
               
            }
        }

        /// <summary>
        /// Deletes a mixed selection of mirror rows, splitting them by band into sections (0) and
        /// items (other values).
        /// </summary>
        public void DelMultipleQuota(List<DataRowView> separateQuotas)
        {
            List<DataRow> separates = new List<DataRow>();
            List<DataRow> quotas = new List<DataRow>();
            foreach (DataRowView view in separateQuotas)
            {
                DataRow separateQuotaDataRow = GetSeparateQuotaDataRow(view);
                if ((byte)view["band"] == 0)
                {
                    separates.Add(separateQuotaDataRow);
                }
                else
                {
                    quotas.Add(separateQuotaDataRow);
                }
            }
            // A lone section chosen on its own is refused outright if any of its items has a code.
            if (((quotas.Count == 0) && (separates.Count == 1)) && (separates[0].GetChildRows("SeparateQuota").Length > 0))
            {
                foreach (DataRow quota in separates[0].GetChildRows("SeparateQuota"))
                {
                    if (((string)quota["bh"]) != "")
                    {
                        MessageBox.Show("    此分部包含有已录入的定额，如要删除请先删除其中的子目。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }
                }
            }
            // One confirmation covers the whole selection and is asked only if some chosen item
            // has a code. Answering No cancels everything, including the blank items; any other
            // answer stops the check and proceeds.
            foreach (DataRow quota in quotas)
            {
                if (((string)quota["bh"]) != "")
                {
                    if (MessageBox.Show("    是否确定要删除选择的行？", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.No)
                    {
                        break;
                    }
                    return;
                }
            }
            foreach (DataRow quota in quotas)
            {
                this.DelQuota(quota);
            }
            // For each chosen section, its items are deleted only when every one is blank, and the
            // section itself goes only once it has no items left. A section still holding coded
            // items is kept without a message.
            foreach (DataRow separate in separates)
            {
                if (separate.GetChildRows("SeparateQuota").Length > 0)
                {
                    bool allBlank = true;
                    foreach (DataRow quota in separate.GetChildRows("SeparateQuota"))
                    {
                        if (((string)quota["bh"]) != "")
                        {
                            allBlank = false;
                            break;
                        }
                    }
                    if (allBlank)
                    {
                        foreach (DataRow quota in separate.GetChildRows("SeparateQuota"))
                        {
                            this.DelQuota(quota);
                        }
                    }
                }
                if (separate.GetChildRows("SeparateQuota").Length == 0)
                {
                    this.DelSeparate(separate);
                }
            }
            // After the deletions every item flagged tzxm in the whole Quota table is
            // recalculated, before a final Gather.
            using (DataView tzxmView = new DataView(Ds.Tables["Quota"], "tzxm=true", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView tzxmRowView in tzxmView)
                {
                    this.CalcQuota(tzxmRowView.Row);
                }
            }
      
            this.Gather();
        }

        /// <summary>
        /// Fills an item row from a QuotaItem and does nothing if the row is null or deleted, or if
        /// the item is null. The steps run in order: optional unit conversion and resolving of the
        /// item's unadd lines, copying the header fields, replacing the detail lines, an optional
        /// adjustment dialog, and finally recalculation.
        /// </summary>
        public void InputQuotaItem(DataRow quota, QuotaItem item, UnaddExecuteMethod unaddExecuteMethod)
        {
            DataRow[] oldDetails;
            if (((quota != null) && (quota.RowState != DataRowState.Deleted)) && (item != null))
            {
                if (this.Zrdw)
                {
                    item.ConvertToZrdw();
                }
                if (item.HasUnadd())
                {
                    DataTable unaddTable = item.UnaddTable();
                    // The dialog is shown only for BySet; SyncUnadd runs for every method.
                    if (unaddExecuteMethod == UnaddExecuteMethod.BySet)
                    {
                        using (AskUnadd askUnadd = new AskUnadd(unaddTable, item.Rate))
                        {
                            askUnadd.ShowDialog();
                        }
                    }
                    item.SyncUnadd(unaddTable, unaddExecuteMethod);
                }
                // The three coefficients are reset to 1 so that a previous item's adjustments do
                // not carry over.
                quota["rgxs"] = 1;
                quota["clxs"] = 1;
                quota["jxxs"] = 1;
                quota["dedh"] = item.Dedh;
                quota["bh"] = item.Debh;
                quota["mc"] = item.Xmmc;
                quota["dw"] = item.Dedw;
                quota["rgfc"] = item.Rgfc;
                quota["clfc"] = item.Clfc;
                quota["jxfc"] = item.Jxfc;
                quota["zmlb"] = item.Zmlb;
                quota["csxm"] = item.Csxm;
                quota["tzxm"] = item.Tzxm;
                quota["deid"] = item.Deid;
                quota["mlid"] = item.Mlid;
                quota["chao"] = item.Chao;
                quota["xjws"] = item.Xjws;
                quota["qdbm"] = item.Qdbh;
                // For Isys items, the note has its "公告：" prefix removed and fclr is set to a fixed
                // value.
                if (item.Isys)
                {
                    quota["beiz"] = item.Xmzs.Replace("公告：", "");
                    quota["fclr"] = unchecked((int)0xffff0000);
                }
                // The old detail lines and related other entries are removed before the new lines
                // are added, so a reload does not double them.
                oldDetails = quota.GetChildRows("QuotaDetail");
                foreach (DataRow oldDetail in oldDetails)
                {
                    oldDetail.Delete();
                }
                this.ClearRelatedOther((int)quota["zmid"]);
                foreach (Hlx hlx in item.Hlxs)
                {
                    // Clbz 7 lines get a zero price unless Zhfy is set. The change is made on the
                    // Hlx object before it is written into the row.
                    if ((hlx.Clbz == 7) && !this.Zhfy)
                    {
                        hlx.Cljg = 0M;
                    }
                    // Lose lines are dropped. Other lines are added and also recorded
                    // through AddToRelatedOther.
                    if (hlx.Wjfs != UnaddExecuteMethod.Lose)
                    {
                        DataRow detail = this.AddDetail(quota, false);
                        // The last argument is true only for an item whose code is exactly "B".
                        this.InputHlx(detail, hlx, item.Debh == "B");
                        if (hlx.Wjfs == UnaddExecuteMethod.Other)
                        {
                            this.AddToRelatedOther(hlx, detail, quota);
                        }
                    }
                }
                // The adjustment dialog is modal and runs before CalcQuota, so its edits are
                // included in the calculation.
                if (item.Tzxm)
                {
                    using (SetAdjust adjust = new SetAdjust(quota, Ds))
                    {
                        adjust.ShowDialog();
                    }
                }
                this.CalcQuota(quota);
                this.Gather();
            }
        }

        /// <summary>
        /// Adds one detail line's quantity for an item into the shared other table. Lines matching
        /// on clmc, cldw and cljg are merged into one row that keeps a running blog of
        /// "unitAmount:amount:zmid;" entries.
        /// </summary>
        private void AddRelatedOther(Hlx hlx, DataRow quota, int rate)
        {
            // The per-unit quantity is Clyl / rate rounded to 4 places, and the amount is gcyl
            // times that, rounded to 3. For example, Clyl 12.5, rate 10 and gcyl 4 give 1.25 and
            // 5. A rate of 0 throws DivideByZeroException.
            decimal unitAmount = decimal.Round(hlx.Clyl / rate, 4, MidpointRounding.AwayFromZero);
            decimal amount = decimal.Round((decimal)quota["gcyl"] * unitAmount, 3, MidpointRounding.AwayFromZero);
            string blog = string.Format("{0}:{1}:{2};", unitAmount, amount, (int)quota["zmid"]);

            // Only rows with a non-empty blog are searched, so rows without a blog are never
            // merged into; the view's sort on clmc, cldw, cljg is what makes Find work.
            using (DataView view = new DataView(Ds.Tables["Other"], "blog <> ''", "clmc,cldw,cljg", DataViewRowState.CurrentRows))
            {
                int index = view.Find(new object[] { hlx.Clmc, hlx.Cldw, hlx.Cljg });
                if (index > -1)
                {
                    view[index]["clyl"] = (decimal)view[index]["clyl"] + amount;
                    view[index]["blog"] = (string)view[index]["blog"] + blog;
                }
                else
                {
                    DataRow other = this.AddOther(null);
                    other["clmc"] = hlx.Clmc;
                    other["cldw"] = hlx.Cldw;
                    other["cljg"] = hlx.Cljg;
                    other["clyl"] = amount;
                    other["blog"] = blog;
                }
            }
        }

        /// <summary>
        /// Resets an item row to a blank state on the document default dedh, deletes its Detail
        /// rows found by zmid, clears its related other entries and recalculates.
        /// </summary>
        private void ClearQuota(DataRow quota)
        {
            if ((quota != null) && (quota.RowState != DataRowState.Deleted))
            {
                quota["rgxs"] = 1;
                quota["clxs"] = 1;
                quota["jxxs"] = 1;
                quota["dedh"] = this.Dedh;
                quota["bh"] = "";
                quota["mc"] = "";
                quota["dw"] = "";
                quota["drgf"] = 0;
                quota["dclf"] = 0;
                quota["djxf"] = 0;
                quota["rgfc"] = 0;
                quota["clfc"] = 0;
                quota["jxfc"] = 0;
                quota["zmlb"] = 0;
                quota["csxm"] = false;
                quota["tzxm"] = false;
                quota["deid"] = 0;
                quota["mlid"] = 0;
                quota["chao"] = 0;
                string filter = string.Format("zmid={0}", quota["zmid"]);
                using (DataView view = new DataView(Ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView detailView in view)
                    {
                        detailView.Delete();
                    }
                }
                this.ClearRelatedOther((int)quota["zmid"]);
                this.CalcQuota(quota);
                this.Gather();
            }
        }

        /// <summary>
        /// Fills a detail line from a Glj and rebuilds its resolve lines; it does nothing when
        /// either argument is null or the row is deleted.
        /// </summary>
        public void InputGljToDetail(DataRow detail, Glj glj)
        {
            if (((glj != null) && (detail != null)) && (detail.RowState != DataRowState.Deleted))
            {
                detail["clbh"] = glj.Clbh;
                detail["clmc"] = glj.Clmc;
                detail["cldw"] = glj.Cldw;
                detail["cljg"] = glj.Cljg;
                detail["yssj"] = 0;
                // Clbz 5 is stored as 3, and ExtractQuotaItem reads a stored 5 back as 3 with Wjrx
                // set.
                detail["clbz"] = glj.Clbz == 5 ? 3 : glj.Clbz;
                detail["iswz"] = glj.Iswz;
                detail["isrs"] = glj.Isrs;
                detail["rgf"] = glj.Rgf;
                detail["clf"] = glj.Clf;
                detail["jxf"] = glj.Jxf;
                detail["tpbh"] = glj.Tpbh;
                // For Clbz 1, 3 and 4, yssj and iszc are copied from a matching row found by
                // MatchingGlj, when one exists; otherwise yssj stays 0.
                if (((glj.Clbz == 3) || (glj.Clbz == 1)) || (glj.Clbz == 4))
                {
                    DataRowView matchedGlj = this.MatchingGlj(glj);
                    if (matchedGlj != null)
                    {
                        detail["yssj"] = matchedGlj["yssj"];
                        detail["iszc"] = matchedGlj["iszc"];
                    }
                }
                // iszc stays true only on lines stored with clbz 3; any other value clears it,
                // even one just copied from the match.
                if ((byte)detail["clbz"] != 3)
                {
                    detail["iszc"] = false;
                }
                foreach (DataRow oldResolve in detail.GetChildRows("DetailResolve"))
                {
                    oldResolve.Delete();
                }
                foreach (Fjx fjx in glj.Fjxs)
                {
                    DataRow resolve = this.AddResolve(detail);
                    this.InputFjx(resolve, fjx);
                }
                // The parent item is recalculated before Gather so the totals use the new line.
                this.CalcQuota(detail.GetParentRow("QuotaDetail"));
                this.Gather();
                // The line's row in DetailResolveTable is found by key 0 plus dtid. When present,
                // it records whether resolve lines now exist, clears its shown resolve rows and
                // refills them unless clps_hide is set.
                DataRow detailResolveRow = DetailResolveTable.Rows.Find(new object[] { 0, detail["dtid"] });
                if (detailResolveRow != null)
                {
                    DataRow[] childRows = detail.GetChildRows("DetailResolve");
                    detailResolveRow["have_tail"] = (childRows.Length > 0);
                    this.ClearResolveRows(detailResolveRow);
                    if (!((bool)detailResolveRow["clps_hide"]))
                    {
                        this.FillDtRsByResolve(detailResolveRow);
                    }
                }
              
            }
        }

        /// <summary>
        /// Writes a Glj into a resolve line and returns true only if it was accepted. It is refused
        /// when the Glj is null, has Iswz set or has Clbz 5 or more. Under a clbz 4 detail it is
        /// accepted only when Bcp_IsPure holds; under any other detail it is accepted only for Clbz
        /// 1 or 3.
        /// </summary>
        public bool InputGljToResolve(DataRow resolve, Glj glj)
        {
            bool accepted = false;
            if (((glj != null) && !glj.Iswz) && (glj.Clbz < 5))
            {
                DataRow parentRow = resolve.GetParentRow("DetailResolve");
                if ((byte)parentRow["clbz"] == 4)
                {
                    if (this.Bcp_IsPure(glj))
                    {
                        this.GljWriteToResolve(resolve, glj);
                        accepted = true;
                    }
                    return accepted;
                }
                if ((glj.Clbz == 1) || (glj.Clbz == 3))
                {
                    this.GljWriteToResolve(resolve, glj);
                    accepted = true;
                }
            }
            return accepted;
        }

        /// <summary>
        /// Replaces a resolve line's fields and its ResolveAgain children with those of the Glj,
        /// then recalculates the parent detail's price. Because the Glj's Clbz is always below 5
        /// when called from InputGljToResolve, the 5-to-3 mapping has no effect on that path.
        /// </summary>
        private void GljWriteToResolve(DataRow resolve, Glj glj)
        {
            if (((glj != null) && (resolve != null)) && (resolve.RowState != DataRowState.Deleted))
            {
                resolve["clbh"] = glj.Clbh;
                resolve["clmc"] = glj.Clmc;
                resolve["cldw"] = glj.Cldw;
                resolve["cljg"] = glj.Cljg;
                resolve["yssj"] = 0;
                resolve["clbz"] = glj.Clbz == 5 ? 3 : glj.Clbz;
                resolve["isrs"] = glj.Isrs;
                resolve["iswz"] = glj.Iswz;
                resolve["iszc"] = false;
                foreach (DataRow oldAgain in resolve.GetChildRows("ResolveAgain"))
                {
                    oldAgain.Delete();
                }
                foreach (Fjx fjx in glj.Fjxs)
                {
                    DataRow again = this.AddAgain(resolve);
                    again["clbh"] = fjx.Clbh;
                    again["clmc"] = fjx.Clmc;
                    again["cldw"] = fjx.Cldw;
                    again["cljg"] = fjx.Cljg;
                    again["clyl"] = fjx.Clyl;
                    again["clbz"] = fjx.Clbz;
                    again["iswz"] = fjx.Iswz;
                    again["iszc"] = false;
                    // ysjg starts equal to the library price cljg.
                    again["ysjg"] = fjx.Cljg;
                }
                this.CalcPrice(resolve.GetParentRow("DetailResolve"));
                this.Gather();
            }
        }

        /// <summary>
        /// True for any Glj whose Clbz is not 4. For a Clbz 4 Glj it is true only when every Fjx
        /// has Clbz 3, and also when it has no Fjx at all.
        /// </summary>
        private bool Bcp_IsPure(Glj glj)
        {
            bool isPure = true;
            if (glj.Clbz == 4)
            {
                foreach (Fjx fjx in glj.Fjxs)
                {
                    if (fjx.Clbz != 3)
                    {
                        isPure = false;
                        break;
                    }
                }
            }
            return isPure;
        }

        /// <summary>
        /// Builds a QuotaItem from an item row and its three levels of child rows: details, their
        /// resolves and the resolves' ResolveAgain rows. It returns null unless the row belongs to
        /// the Quota table.
        /// </summary>
        public QuotaItem ExtractQuotaItem(DataRow quota)
        {
            QuotaItem item = null;
            if ((quota != null) && (quota.Table == Ds.Tables["Quota"]))
            {
                item = new QuotaItem(quota["dedh"] as string)
                {
                    Debh = (string)quota["bh"],
                    Xmmc = (string)quota["mc"],
                    Dedw = (string)quota["dw"],
                    Rgfc = (decimal)quota["rgfc"],
                    Clfc = (decimal)quota["clfc"],
                    Jxfc = (decimal)quota["jxfc"],
                    Zmlb = (byte)quota["zmlb"],
                    Csxm = (bool)quota["csxm"],
                    Tzxm = (bool)quota["tzxm"],
                    Deid = (int)quota["deid"],
                    Mlid = (int)quota["mlid"],
                    Chao = (byte)quota["chao"],
                    Xjws = (byte)quota["xjws"]
                };
                DataRow[] details = quota.GetChildRows("QuotaDetail");
                foreach (DataRow detail in details)
                {
                    // A stored clbz 5 comes back as Clbz 3 with Wjrx true, which reverses the
                    // mapping applied when a line is written.
                    Hlx hlx = new Hlx(detail["clbh"] as string)
                    {
                        Clmc = (string)detail["clmc"],
                        Cldw = (string)detail["cldw"],
                        Cljg = (decimal)detail["cljg"],
                        Jsjs = (string)detail["jsjs"],
                        Clyl = (decimal)detail["clyl"],
                        Clbz = (byte)detail["clbz"] == 5 ? Convert.ToByte(3) : (byte)detail["clbz"],
                        Iswz = (bool)detail["iswz"],
                        Isrs = (bool)detail["isrs"],
                        Wjrx = (byte)detail["clbz"] == 5,
                        Rgf = (decimal)detail["rgf"],
                        Clf = (decimal)detail["clf"],
                        Jxf = (decimal)detail["jxf"],
                        Tpbh = (string)detail["tpbh"]
                    };
                    item.Hlxs.Add(hlx);
                    foreach (DataRow resolve in detail.GetChildRows("DetailResolve"))
                    {
                        Fjx fjx = new Fjx(resolve["clbh"] as string)
                        {
                            Clmc = (string)resolve["clmc"],
                            Cldw = (string)resolve["cldw"],
                            Cljg = (decimal)resolve["cljg"],
                            Clyl = (decimal)resolve["clyl"],
                            Clbz = (byte)resolve["clbz"],
                            Iswz = (bool)resolve["iswz"],
                            Isrs = (bool)resolve["isrs"]
                        };
                        hlx.Fjxs.Add(fjx);
                        foreach (DataRow again in resolve.GetChildRows("ResolveAgain"))
                        {
                            Erx erx = new Erx(again["clbh"] as string)
                            {
                                Clmc = (string)again["clmc"],
                                Cldw = (string)again["cldw"],
                                Cljg = (decimal)again["cljg"],
                                Clyl = (decimal)again["clyl"],
                                Clbz = (byte)again["clbz"],
                                Iswz = (bool)again["iswz"]
                            };
                            fjx.Erxs.Add(erx);
                        }
                    }
                }
                // The unit price is calculated only after every line and sub-line has been added,
                // so it covers all of them.
                item.CalculateDedj();
            }
            return item;
        }

        /// <summary>
        /// Moves an item up one place in its section by swapping zmxh with the item just above it.
        /// It returns false for the first item (zmxh 1) and true otherwise.
        /// </summary>
        public bool QuotaMoveUp(DataRow current)
        {
            bool canMoveUp = false;
            int zmxh = (int)current["zmxh"];
            if (zmxh > 1)
            {
                DataRow previous = null;
                string filter = string.Format("fbid = {0}", (int)current["fbid"]);
                using (DataView view = new DataView(Ds.Tables["Quota"], filter, "zmxh", DataViewRowState.CurrentRows))
                {
                    // Find needs the view to be sorted on zmxh. When no item holds zmxh - 1,
                    // nothing is swapped, yet the table is still re-sorted and true returned.
                    int index = view.Find(zmxh - 1);
                    if (index > -1)
                    {
                        previous = view[index].Row;
                    }
                }
                if (previous != null)
                {
                    // A swap of current 3 with previous 2 gives previous 3 and current 2, so the
                    // numbers remain consecutive.
                    previous["zmxh"] = zmxh;
                    current["zmxh"] = zmxh - 1;
                }
                this.SortSeparateQuotaTable();
                canMoveUp = true;
            }
            return canMoveUp;
        }
    }
}
