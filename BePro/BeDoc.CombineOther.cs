/*
 * Manages three tables of the document's DataSet Ds: Combine, Other and Equip. Combine can be
 * rebuilt by merging the Combine tables of several files, with each merged row's blog recording
 * which file and cbid each amount came from; WholeCombineReWrite later uses those records to write
 * edited scjg values back into each file and save it. Other rows are inserted, deleted, moved and
 * reordered by xhao, and linked Other rows tie quantities to Detail and quota rows through
 * "clyl:amount:dtid:zmid;" entries in blog. Column handlers are detached during bulk writes and
 * attached again afterwards, and totals are stored in the first Info row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BePro
{
    partial class BeDoc :IDisposable
    {     
        /// <summary>
        /// Appends a Combine row with clbz 0 and isdy true, then renumbers xhao across the whole
        /// table. Rows with clbz above zero come first in clbh order, then clbz 0 rows (the new one
        /// included) in cbid order. The row is returned so the caller can fill its remaining
        /// columns.
        /// </summary>
        public DataRow AddCombineRow()
        {
            DataRow newRow = Ds.Tables["Combine"].NewRow();
            newRow["clbz"] = (byte)0;
            newRow["isdy"] = true;
            Ds.Tables["Combine"].Rows.Add(newRow);

            // Both column handlers are detached while xhao is rewritten, so the renumbering does
            // not run CombineColumn_Changing or CombineColumn_Changed for each row; they are
            // attached again before returning.
            Ds.Tables["Combine"].ColumnChanging -= new DataColumnChangeEventHandler(CombineColumn_Changing);
            Ds.Tables["Combine"].ColumnChanged -= new DataColumnChangeEventHandler(CombineColumn_Changed);
            // Example: three clbz 1 rows with clbh "A", "B" and "C" get xhao 1, 2 and 3, then two
            // clbz 0 rows get 4 and 5 in cbid order.
            using (DataView dv = new DataView(Ds.Tables["Combine"], "clbz > 0", "clbh", DataViewRowState.CurrentRows))
            {
                int xhao = 0;
                foreach (DataRowView rowv in dv)
                {
                    rowv["xhao"] = ++xhao;
                }
                // Changing RowFilter and Sort re-evaluates the same view, and xhao keeps counting
                // from where the first pass stopped.
                dv.RowFilter = "clbz = 0";
                dv.Sort = "cbid";
                foreach (DataRowView rowv in dv)
                {
                    rowv["xhao"] = ++xhao;
                }
            }
            Ds.Tables["Combine"].ColumnChanging += new DataColumnChangeEventHandler(CombineColumn_Changing);
            Ds.Tables["Combine"].ColumnChanged += new DataColumnChangeEventHandler(CombineColumn_Changed);
            return newRow;
        }

        /// <summary>
        /// Only rows with clbz 0 are deleted; a null row or a row with any other clbz is ignored.
        /// After the delete, Info.Cc is summed again from the remaining rows instead of having this
        /// row's caic subtracted.
        /// </summary>
        public void DelCombineRow(DataRow deleted)
        {           
            if (deleted != null && ((byte)deleted["clbz"]) == 0)
            {
                deleted.Delete();
                decimal caic = 0;
                // CurrentRows leaves the row just deleted out of the sum; the caic <> 0 filter
                // only skips terms that add nothing.
                using (DataView dv = new DataView(Ds.Tables["Combine"], "caic <> 0", "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView rowv in dv)
                    {
                        caic += (decimal)rowv["caic"];
                    }
                }
                // ADO.NET column lookup by name falls back to a case-insensitive match, so "Cc"
                // here and "cc" in MergeMultiCombine refer to the same column unless both
                // spellings exist.
                Ds.Tables["Info"].Rows[0]["Cc"] = caic;
            }
        }

        /// <summary>
        /// Rebuilds Combine from scratch by reading one Combine XML file per path in listDwgc. Rows
        /// that agree on all nine sort columns are merged and their clyl summed, and each
        /// contributing source row appends "fileIndex:cbid:clyl:price;" to blog. Afterwards caic,
        /// isdy and xhao are recomputed and the caic total goes to Info.cc. WholeCombineReWrite
        /// treats the file index as a position in its own list, so both calls need the paths in the
        /// same order.
        /// </summary>
        public void MergeMultiCombine(List<string> listDwgc)
        {
            // The handlers stay detached for the whole merge, so per-cell recalculation does not
            // run on bulk-loaded rows; they are attached again at the end.
            Ds.Tables["Combine"].ColumnChanging -= new DataColumnChangeEventHandler(CombineColumn_Changing);
            Ds.Tables["Combine"].ColumnChanged -= new DataColumnChangeEventHandler(CombineColumn_Changed);
            
            Ds.Tables["Combine"].Rows.Clear();
            // Progress is reported as 0 of listDwgc.Count before the first file, after each file,
            // and once more with false when everything is finished.
            if (ProgressBarEvent != null)
            {
                ProgressBarEvent(true, listDwgc.Count, 0, "工料机汇总：");
            }

            // The sort columns also form the key for dv.Find, so the object array passed to Find
            // must list its values in exactly this order. Because the view stays live, rows added
            // during the loop can be matched by later rows and files.
            DataView dv = new DataView(Ds.Tables["Combine"], "", "clmc,cldw,cljg,scjg,clbz,iswz,isjx,iszc,isjg", DataViewRowState.CurrentRows);
            // Clone copies only the schema, so each file is read into a table with Combine's
            // columns. Clearing it before each ReadXml keeps the previous file's rows from being
            // merged a second time.
            using (DataTable dtCombine = Ds.Tables["Combine"].Clone())
            {
                for (int i = 0; i < listDwgc.Count; i++)
                {
                    dtCombine.Clear();
                    dtCombine.ReadXml(listDwgc[i]);
                    // Rows with clyl 0 are skipped, so they add no amount and no blog entry.
                    DataView dvCombine = new DataView(dtCombine, "clyl<>0", "", DataViewRowState.CurrentRows);
                    foreach (DataRowView rowv in dvCombine)
                    {
                        // cljg stays part of the match key, while cljg_hz is only written into
                        // blog. For clbz 1 rows with iswz set, cljg_hz comes from CalcHjgrPrice on
                        // the source row.
                        decimal cljg = Convert.ToDecimal(rowv["cljg"]);
                        decimal cljg_hz = cljg;
                        if (((byte)rowv["clbz"]) == 1 && ((bool)rowv["iswz"]))
                        {
                            cljg_hz = CalcHjgrPrice(rowv.Row);
                        }
                        // Find returns the view position of the row whose nine sort columns equal
                        // these values, or -1 when no such row has been added yet.
                        int rowIndex = dv.Find(new object[]{rowv["clmc"],rowv["cldw"],cljg,rowv["scjg"],
                        rowv["clbz"],rowv["iswz"],rowv["isjx"],rowv["iszc"],rowv["isjg"]});
                        if (rowIndex > -1)
                        {
                            // Example: file 0 has cbid 7 with clyl 1.5 and file 1 has cbid 3 with
                            // clyl 2.25, both with the same key values. They merge into one row
                            // with clyl 3.75 and blog "0:7:1.500:p;1:3:2.250:p;", where p is
                            // cljg_hz written with four decimals.
                            dv[rowIndex]["clyl"] = (decimal)dv[rowIndex]["clyl"] + (decimal)rowv["clyl"];
                            dv[rowIndex]["blog"] += string.Format("{0}:{1}:{2:F3}:{3:F4};",i,(int)rowv["cbid"],
                                (decimal)rowv["clyl"],cljg_hz);
                        }
                        else
                        {
                            // The first occurrence of a key copies its columns from the source
                            // row. yssj starts equal to scjg, and WholeCombineReWrite compares the
                            // two to find rows whose scjg was edited later.
                            DataRow newRow = Ds.Tables["Combine"].NewRow();
                            newRow["clbs"] = (string)rowv["clbs"];
                            newRow["clbh"] = (string)rowv["clbh"];
                            newRow["clmc"] = (string)rowv["clmc"];
                            newRow["cldw"] = (string)rowv["cldw"];
                            newRow["clyl"] = (decimal)rowv["clyl"];
                            newRow["cljg"] = cljg;
                            newRow["scjg"] = (decimal)rowv["scjg"];
                            newRow["yssj"] = (decimal)rowv["scjg"];
                            newRow["clbz"] = (byte)rowv["clbz"];
                            newRow["iswz"] = (bool)rowv["iswz"];
                            newRow["isjx"] = (bool)rowv["isjx"];
                            newRow["iszc"] = (bool)rowv["iszc"];
                            newRow["isjg"] = (bool)rowv["isjg"];
                            newRow["beiz"] = (string)rowv["beiz"];
                            newRow["blog"] = string.Format("{0}:{1}:{2:F3}:{3:F4};", i, 
                                (int)rowv["cbid"], (decimal)rowv["clyl"],cljg_hz);
                            Ds.Tables["Combine"].Rows.Add(newRow);
                        }
                    }
                    if (ProgressBarEvent != null)
                    {
                        ProgressBarEvent(true, listDwgc.Count, i + 1, "工料机汇总：");
                    }
                }
            }

            // Goes over clbz > 0 rows in clbh order. caic is (scjg - cljg) * clyl rounded to two
            // places away from zero; for example, scjg 12.50, cljg 10.00 and clyl 3.333 give
            // 8.3325, stored as 8.33. Rows with clbz 2 get no caic update and are left out of the
            // total, but they still receive xhao.
            using (DataView dvCombine = new DataView(Ds.Tables["Combine"], "clbz>0", "clbh", DataViewRowState.CurrentRows))
            {
                int xhao = 0;
                decimal totalCaic = 0;
                foreach (DataRowView rowv in dvCombine)
                {
                    decimal cljg = (decimal)rowv["cljg"];
                    decimal scjg = (decimal)rowv["scjg"];
                    if (((byte)rowv["clbz"]) != 2)
                    {
                        // For clbz 1 rows with iswz set, cljg is replaced by CalcHjgrPrice only
                        // when scjg is nonzero.
                        if (((byte)rowv["clbz"]) == 1 && ((bool)rowv["iswz"]) && scjg != 0)
                        {
                            cljg = CalcHjgrPrice(rowv.Row);
                        }
                        rowv["caic"] = decimal.Round((scjg - cljg)*((decimal)rowv["clyl"]), 2, MidpointRounding.AwayFromZero);
                        // For these rows isdy is true only when caic is nonzero; the clbz 0 rows
                        // below always get true.
                        rowv["isdy"] = ((decimal)rowv["caic"]) != 0;
                        totalCaic += (decimal)rowv["caic"];
                    }
                    rowv["xhao"] = ++xhao;
                }
                
                // clbz 0 rows are numbered after all others in cbid order, the same order
                // AddCombineRow uses, and their caic always counts toward the total.
                dvCombine.RowFilter = "clbz=0";
                dvCombine.Sort = "cbid";
                foreach (DataRowView row in dvCombine)
                {
                    row["caic"] = decimal.Round((((decimal)row["scjg"]) - ((decimal)row["cljg"]))*((decimal)row["clyl"]),2,MidpointRounding.AwayFromZero);
                    totalCaic += (decimal)row["caic"];
                    row["isdy"] = true;
                    row["xhao"] = ++xhao;
                }
                Ds.Tables["Info"].Rows[0]["cc"] = totalCaic;
            }
            if (ProgressBarEvent != null)
            {
                ProgressBarEvent(false, listDwgc.Count, listDwgc.Count, "工料机汇总：");
            }
            Ds.Tables["Combine"].ColumnChanged += new DataColumnChangeEventHandler(CombineColumn_Changed);
            Ds.Tables["Combine"].ColumnChanging += new DataColumnChangeEventHandler(this.CombineColumn_Changing);
        }

        /// <summary>
        /// Writes edited scjg values from the merged Combine table back into each source file.
        /// First, for every row whose scjg differs from yssj, it records one (gcid, cbid, scjg)
        /// entry per blog item and sets yssj to scjg so the row is not picked up again. Then, only
        /// if any entry exists, each path is loaded as its own BeDoc, its Combine rows are updated
        /// by cbid, and the document is recalculated and saved.
        /// </summary>
        public void WholeCombineReWrite(List<string> listDwgc)
        {
            using (DataTable dtCombine = new DataTable())
            {
                dtCombine.Columns.Add("gcid", typeof(int));
                dtCombine.Columns.Add("cbid", typeof(int));
                dtCombine.Columns.Add("scjg", typeof(decimal));

                foreach (DataRow rowCombine in Ds.Tables["Combine"].Rows)
                {
                    decimal scjg = (decimal)rowCombine["scjg"];
                    if (scjg != (decimal)rowCombine["yssj"])
                    {
                        // Example: blog "0:7:1.500:10.0000;1:3:2.250:10.0000;" yields entries for
                        // gcid 0 / cbid 7 and gcid 1 / cbid 3. The empty piece after the last ';'
                        // is skipped by the length check, and fields 2 and 3 are not read.
                        string[] listValue = ((string)rowCombine["blog"]).Split(new char[] { ';' });
                        foreach (string indexs in listValue)
                        {
                            if (indexs.Length > 0)
                            {
                                string[] listIndex = indexs.Split(new char[] { ':' });
                                DataRow newRow = dtCombine.NewRow();
                                newRow["gcid"] = Convert.ToInt32(listIndex[0]);
                                newRow["cbid"] = Convert.ToInt32(listIndex[1]);
                                newRow["scjg"] = (decimal)rowCombine["scjg"];
                                dtCombine.Rows.Add(newRow);
                            }
                        }
                         rowCombine["yssj"] = scjg;
                    }      
                }

                // When no scjg was changed, no file is loaded or saved and no progress is
                // reported.
                if (dtCombine.Rows.Count > 0)
                {
                    if (ProgressBarEvent != null)
                    {
                        ProgressBarEvent(true, listDwgc.Count, 0, "价格回写：");
                    }
                    for (int i = 0; i < listDwgc.Count; i++)
                    {
                        // Every path is loaded, recalculated and saved, including files that have
                        // no entries for their gcid.
                        BeDoc bedoc = new BeDoc();
                        bedoc.Load(listDwgc[i], false);

                        // gcid is the list index from MergeMultiCombine, so filtering on i selects
                        // the entries that came from this file.
                        using (DataView dv = new DataView(dtCombine, string.Format("gcid={0}", i), "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView rowv in dv)
                            {
                                // Rows.Find needs a primary key on the loaded Combine table; a
                                // cbid that is not found is skipped.
                                DataRow combineRow = bedoc.Ds.Tables["Combine"].Rows.Find((int)rowv["cbid"]);
                                if (combineRow != null)
                                {
                                    decimal newValue = (decimal)rowv["scjg"];
                                    combineRow["scjg"] = newValue;
                                    decimal cljg = (decimal)combineRow["cljg"];
                                    // Same price rule as the merge: for clbz 1 rows with iswz set
                                    // and a nonzero new price, CalcHjgrPrice replaces cljg.
                                    if (((byte)combineRow["clbz"]) == 1 && ((bool)combineRow["iswz"]) && newValue != 0)
                                    {
                                        cljg = CalcHjgrPrice(combineRow);
                                    }
                                    // isdy is only updated for clbz > 0. yssj becomes 0 when the
                                    // new price equals the compared price and the new price
                                    // otherwise; for example, newValue 12 with cljg 12 gives caic
                                    // 0 and yssj 0.
                                    combineRow["caic"] = decimal.Round((newValue - cljg) * ((decimal)combineRow["clyl"]),2,MidpointRounding.AwayFromZero );
                                    if (((byte)combineRow["clbz"]) > 0)
                                    {
                                        combineRow["isdy"] = ((decimal)combineRow["caic"]) != 0;
                                    }
                                    combineRow["yssj"]= newValue==cljg?0:newValue;

                                    // In the loaded file, each Combine blog entry begins with two
                                    // integers. The sign of the second one, dtid, picks the table:
                                    // non-negative means Detail; negative means Resolve when the
                                    // first field is positive, and Again otherwise. Example:
                                    // "5:-9:..." finds row 9 in Resolve, "0:-9:..." finds row 9 in
                                    // Again, and "3:9:..." finds row 9 in Detail. Each row found
                                    // gets this Combine row's yssj.
                                    string[] arrValue = ((string)combineRow["blog"]).Split(new char[] { ';' });
                                    foreach (string k in arrValue)
                                    {
                                        if (k.Length > 0)
                                        {
                                            string[] detail = k.Split(new char[] { ':' });
                                            int detId = Convert.ToInt32(detail[0]);
                                            int dtid = Convert.ToInt32(detail[1]);
                                            int detIndex = Math.Abs(dtid);
                                            DataTable dtDetail = bedoc.Ds.Tables["Detail"];
                                            if (dtid < 0)
                                            {
                                                if (detId > 0)
                                                {
                                                    dtDetail = bedoc.Ds.Tables["Resolve"];
                                                }
                                                else
                                                {
                                                    dtDetail = bedoc.Ds.Tables["Again"];
                                                }
                                            }
                                            DataRow detailRow = dtDetail.Rows.Find(Math.Abs(detIndex));
                                            if (detailRow != null)
                                            {
                                                detailRow["yssj"] = (decimal)combineRow["yssj"];
                                            }
                                        }
                                    }                                
                                }
                            }
                        }
                        // Recalculation runs once per file, after all of that file's entries have
                        // been applied and before Save writes it.
                        bedoc.CalcCaic();
                        bedoc.SummaryCollect();
                        bedoc.Save();
                        if (ProgressBarEvent != null)
                        {
                            ProgressBarEvent(true, listDwgc.Count, i + 1, "价格回写：");
                        }
                    }
                    if (ProgressBarEvent != null)
                    {
                        ProgressBarEvent(false, listDwgc.Count, listDwgc.Count, "价格回写：");
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers xhao for clbz &gt; 0 rows with nonzero clyl by descending cost, where cost is
        /// clyl times a price. The price is CalcHjgrPrice for clbz 1 rows with iswz set and cljg
        /// otherwise. Example: costs 50, 200 and 120 get xhao 3, 1 and 2. Rows outside the filter
        /// keep their previous xhao.
        /// </summary>
        public void CombineOrderByCost()
        {
            Dictionary<int, decimal> dicCost = new Dictionary<int, decimal>();
            using (DataView dvCombine = new DataView(Ds.Tables["Combine"]
                , "clbz>0 and clyl<>0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowv in dvCombine)
                {
                    decimal cljg = (decimal)rowv["cljg"];
                    if ((bool)rowv["iswz"] && ((byte)rowv["clbz"])==1)
                    {
                        cljg = CalcHjgrPrice(rowv.Row);
                    }
                    // Dictionary.Add throws on a repeated cbid, and cbid is also the key for
                    // Rows.Find below. The LINQ orderby sort is stable, so equal costs keep the
                    // order in which they were added.
                    dicCost.Add((int)rowv["cbid"], (decimal)(rowv["clyl"]) * cljg);
                }
            }

            var newCost = from pair in dicCost orderby pair.Value descending select pair;

            int xhao = 0;
            foreach (KeyValuePair<int, decimal> item in newCost)
            {
                DataRow row = Ds.Tables["Combine"].Rows.Find(item.Key);
                row["xhao"] = ++xhao;
            }
        }        

        /// <summary>
        /// Reacts to edits in the Other table and detaches itself while it writes, so its own
        /// assignments do not re-enter it. A null proposed clmc, cldw or beiz is replaced by "",
        /// and a DBNull cljg or clyl by 0. Edits to clmc, cldw or cljg on a row with a nonempty
        /// blog are pushed to the linked Detail rows. Edits to cljg or clyl recompute hjje and the
        /// Info.qtf total.
        /// </summary>
        private void OtherColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row != null)
            {
                this.Ds.Tables["Other"].ColumnChanged -= new DataColumnChangeEventHandler(this.OtherColumn_Changed);
                if ((((e.Column.ColumnName == "clmc") || (e.Column.ColumnName == "cldw")) || (e.Column.ColumnName == "beiz")) && (e.ProposedValue == null))
                {
                    e.Row[e.Column] = "";
                }
                else if ((((e.Column.ColumnName == "cljg") || (e.Column.ColumnName == "clyl")) && Convert.IsDBNull(e.ProposedValue)) && (e.ProposedValue != null))
                {
                    e.Row[e.Column] = 0;
                }
                if (((e.Column.ColumnName == "clmc") || (e.Column.ColumnName == "cldw")) || (e.Column.ColumnName == "cljg"))
                {
                    if (Convert.ToString(e.Row["blog"]) != "")
                    {
                        this.RelatedOther_To_Detail(e.Row);
                    }
                }
                if ((e.Column.ColumnName == "cljg") || (e.Column.ColumnName == "clyl"))
                {
                    // Example: cljg 2.35 and clyl 3 give hjje 7.05. qtf then sums hjje over every
                    // current Other row, not just this one.
                    e.Row["hjje"] = decimal.Round(Convert.ToDecimal(((decimal) e.Row["cljg"]) * ((decimal) e.Row["clyl"])), 2, MidpointRounding.AwayFromZero);
                    decimal qtf = 0M;
                    using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "", "xhao", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView otherView in dvOther)
                        {
                            qtf += (decimal) otherView["hjje"];
                        }
                    }
                    this.Ds.Tables["Info"].Rows[0]["qtf"] = qtf;
                }
                this.Ds.Tables["Other"].ColumnChanged += new DataColumnChangeEventHandler(this.OtherColumn_Changed);
            }
        }

        /// <summary>
        /// Inserts a new Other row directly after the given row, or appends one when other is null.
        /// Rows numbered above the anchor move up by one first: with rows 1..5 and an anchor at 3,
        /// rows 4 and 5 become 5 and 6 and the new row takes 4. For null, the new xhao is the row
        /// count plus one, which lands at the end only while xhao runs 1..n without gaps.
        /// </summary>
        public DataRow AddOther(DataRow other)
        {
            int prevXhao;
            this.Ds.Tables["Other"].ColumnChanged -= new DataColumnChangeEventHandler(this.OtherColumn_Changed);
            if (other != null)
            {
                prevXhao = Convert.ToInt32(other["xhao"]);
                using (DataView dvOther = new DataView(this.Ds.Tables["Other"], string.Format("xhao > {0}", prevXhao), "xhao", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView otherView in dvOther)
                    {
                        otherView["xhao"] = Convert.ToInt32(otherView["xhao"]) + 1;
                    }
                }
            }
            else
            {
                using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "", "", DataViewRowState.CurrentRows))
                {
                    prevXhao = dvOther.Count;
                }
            }
            DataRow newRow = this.Ds.Tables["Other"].NewRow();
            newRow["xhao"] = prevXhao + 1;
            this.Ds.Tables["Other"].Rows.Add(newRow);
            this.Ds.Tables["Other"].ColumnChanged += new DataColumnChangeEventHandler(this.OtherColumn_Changed);
            return newRow;
        }

        /// <summary>
        /// Deletes an Other row after first passing each Detail row named in its blog to DelDetail;
        /// that Detail row's dtid is the third field of the entry. Then xhao is renumbered 1..n in
        /// the existing xhao order and Info.qtf is summed again. Null rows and rows already deleted
        /// are ignored.
        /// </summary>
        public void DelOther(DataRow deleted)
        {
            if ((deleted != null) && (deleted.RowState != DataRowState.Deleted))
            {
                if (Convert.ToString(deleted["blog"]) != "")
                {
                    string[] blog = Convert.ToString(deleted["blog"]).Split(new char[] { ';' });
                    foreach (string j in blog)
                    {
                        if (j != "")
                        {
                            // Example: blog "0.5:1.250:42:17;" sends Detail row 42 to DelDetail.
                            DataRow detail = this.Ds.Tables["Detail"].Rows.Find(Convert.ToInt32(j.Split(new char[] { ':' })[2]));
                            if (detail != null)
                            {
                                this.DelDetail(detail);
                            }
                        }
                    }
                }
                deleted.Delete();
                int xhao = 1;
                decimal qtf = 0M;
                this.Ds.Tables["Other"].ColumnChanged -= new DataColumnChangeEventHandler(this.OtherColumn_Changed);
                using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "", "xhao", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView otherView in dvOther)
                    {
                        otherView["xhao"] = xhao;
                        xhao++;
                        qtf += (decimal) otherView["hjje"];
                    }
                }
                this.Ds.Tables["Other"].ColumnChanged += new DataColumnChangeEventHandler(this.OtherColumn_Changed);
                this.Ds.Tables["Info"].Rows[0]["qtf"] = qtf;
            }
        }

        /// <summary>
        /// Swaps xhao with the row numbered one lower. Returns false for xhao 1, or when no row
        /// holds xhao - 1. OtherColumn_Changed stays attached here, but xhao is not one of the
        /// columns it acts on.
        /// </summary>
        public bool OtherRowMoveUp(DataRow other)
        {
            int xhao = Convert.ToInt32(other["xhao"]);
            if (xhao > 1)
            {
                using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "", "xhao", DataViewRowState.CurrentRows))
                {
                    // Find searches on the view's sort column, so this looks up by xhao.
                    int index = dvOther.Find(xhao - 1);
                    if (index > -1)
                    {
                        dvOther[index]["xhao"] = xhao;
                        other["xhao"] = xhao - 1;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Counterpart of OtherRowMoveUp: swaps with the row numbered one higher. Returns false
        /// when no row holds xhao + 1, which includes the last row.
        /// </summary>
        public bool OtherRowMoveDn(DataRow other)
        {
            int xhao = Convert.ToInt32(other["xhao"]);
            using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "", "xhao", DataViewRowState.CurrentRows))
            {
                int index = dvOther.Find(xhao + 1);
                if (index > -1)
                {
                    dvOther[index]["xhao"] = xhao;
                    other["xhao"] = xhao + 1;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Renumbers Other rows so that linked rows follow quota order: Separate rows in fbxh
        /// order, then their quota rows in zmxh order, matched by the zmid in the fourth field of
        /// the first blog entry. Every xhao is first reset to 0. Rows that get no number that way,
        /// unlinked rows included, are numbered last in qtid order.
        /// </summary>
        public void OtherOrderByQuota()
        {
            this.Ds.Tables["Other"].ColumnChanged -= new DataColumnChangeEventHandler(this.OtherColumn_Changed);
            int xhao = 0;
            using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "", "qtid", DataViewRowState.CurrentRows))
            {
                // The dictionary is keyed by qtid, which is the view's sort column, so
                // dvOther.Find(pair.Key) locates the row. Several Other rows may share one zmid,
                // and each of them is numbered when that quota row is reached.
                Dictionary<int, int> zmidByQtid = new Dictionary<int, int>();
                foreach (DataRowView otherView in dvOther)
                {
                    otherView["xhao"] = 0;
                    if (Convert.ToString(otherView["blog"]) != "")
                    {
                        string[] entries = Convert.ToString(otherView["blog"]).Split(new char[] { ';' });
                        // Only the first blog entry is read, so a row linked to several quota rows
                        // is placed by its first link.
                        string[] fields = entries[0].Split(new char[] { ':' });
                        zmidByQtid.Add(Convert.ToInt32(otherView["qtid"]), Convert.ToInt32(fields[3]));
                    }
                }
                using (DataView dvSeparate = new DataView(this.Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
                {
                    try
                    {
                        foreach (DataRowView separateView in dvSeparate)
                        {
                            // CreateChildView follows the SeparateQuota relation, so only quota
                            // rows belonging to this Separate row are visited.
                            using (DataView dvQuota = separateView.CreateChildView("SeparateQuota"))
                            {
                                dvQuota.Sort = "zmxh";
                                foreach (DataRowView quotaView in dvQuota)
                                {
                                    int zmid = Convert.ToInt32(quotaView["zmid"]);
                                    if (zmidByQtid.ContainsValue(zmid))
                                    {
                                        foreach (KeyValuePair<int, int> pair in zmidByQtid)
                                        {
                                            if (pair.Value == zmid)
                                            {
                                                int index = dvOther.Find(pair.Key);
                                                if (index > -1)
                                                {
                                                    dvOther[index]["xhao"] = ++xhao;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        dvSeparate.Dispose();
                    }
                }
                // Rows still at 0 were matched to no quota row; they are numbered next in the
                // view's qtid order.
                dvOther.RowFilter = "xhao=0";
                foreach (DataRowView otherView in dvOther)
                {
                    otherView["xhao"] = ++xhao;
                }
            }
            this.Ds.Tables["Other"].ColumnChanged += new DataColumnChangeEventHandler(this.OtherColumn_Changed);
        }

        /// <summary>
        /// Adds a Hlx item's amount to the linked Other rows. The unit clyl is rounded to four
        /// places, then multiplied by the quota's gcyl and rounded to three. An entry
        /// "clyl:amount:dtid:zmid;" is appended to blog. An existing linked row with the same clmc,
        /// cldw and cljg absorbs the amount; otherwise a new row is added. Example: clyl 0.12345
        /// becomes 0.1235, and gcyl 10 gives 1.235, so with dtid 42 and zmid 17 the entry is
        /// "0.1235:1.235:42:17;".
        /// </summary>
        private void AddToRelatedOther(TelneLix.Hlx hlx, DataRow detail, DataRow quota)
        {
            decimal clyl = decimal.Round(hlx.Clyl, 4, MidpointRounding.AwayFromZero);
            decimal otherClyl = decimal.Round(Convert.ToDecimal(((decimal) quota["gcyl"]) * clyl), 3, MidpointRounding.AwayFromZero);
            string otherBlog = string.Format("{0}:{1}:{2}:{3};", new object[] { clyl, otherClyl, Convert.ToInt32(detail["dtid"]), Convert.ToInt32(quota["zmid"]) });
            using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "blog<>''", "clmc,cldw,cljg", DataViewRowState.CurrentRows))
            {
                // The Find values must follow the view's sort order clmc, cldw, cljg. Only rows
                // with a nonempty blog are candidates, so a hand-entered Other row is never merged
                // into.
                int index = dvOther.Find(new object[] { hlx.Clmc, hlx.Cldw, hlx.Cljg });
                if (index > -1)
                {
                    dvOther[index]["clyl"] = Convert.ToDecimal(dvOther[index]["clyl"]) + otherClyl;
                    dvOther[index]["blog"] = dvOther[index]["blog"] + otherBlog;
                }
                else
                {
                    // AddOther reattaches OtherColumn_Changed before it returns, so the cljg and
                    // clyl assignments below also recompute hjje and Info.qtf.
                    DataRow other = this.AddOther(null);
                    other["clmc"] = hlx.Clmc;
                    other["cldw"] = hlx.Cldw;
                    other["cljg"] = hlx.Cljg;
                    other["clyl"] = otherClyl;
                    other["blog"] = otherBlog;
                    other["beiz"] = "关联项";
                }
            }
        }

        /// <summary>
        /// Removes every blog entry whose fourth field equals zmid from the linked Other rows,
        /// subtracting the entry's second field from clyl. A row left with no entries is deleted,
        /// and if any row was deleted xhao is renumbered 1..n. Example: blog
        /// "0.5:1.250:42:17;0.2:0.400:43:9;" with zmid 17 lowers clyl by 1.250 and leaves
        /// "0.2:0.400:43:9;".
        /// </summary>
        private void ClearRelatedOther(int zmid)
        {
            bool deleted = false;
            using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "blog<>''", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView otherView in dvOther)
                {
                    // The Contains test on ":zmid;" only narrows the candidates; the decision for
                    // each entry is made on the parsed fourth field.
                    if (Convert.ToString(otherView["blog"]).Contains(string.Format(":{0};", zmid)))
                    {
                        string fix = "";
                        string[] entries = Convert.ToString(otherView["blog"]).Split(new char[] { ';' });
                        foreach (string entry in entries)
                        {
                            if (entry != "")
                            {
                                string[] fields = entry.Split(new char[] { ':' });
                                if (Convert.ToInt32(fields[3]) == zmid)
                                {
                                    decimal entryClyl = Convert.ToDecimal(fields[1]);
                                    otherView["clyl"] = Convert.ToDecimal(otherView["clyl"]) - entryClyl;
                                }
                                else
                                {
                                    fix = fix + entry + ";";
                                }
                            }
                        }
                        if (fix == "")
                        {
                            otherView.Delete();
                            deleted = true;
                        }
                        else
                        {
                            otherView["blog"] = fix;
                        }
                    }
                }
            }
            if (deleted)
            {
                using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "", "xhao", DataViewRowState.CurrentRows))
                {
                    int xhao = 1;
                    foreach (DataRowView otherView in dvOther)
                    {
                        otherView["xhao"] = xhao;
                        xhao++;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds linked Other rows after a quota's gcyl changes. For entries with this zmid, the
        /// stored unit amount (field one) times the new gcyl, rounded to three places, replaces
        /// field two; other entries keep theirs. clyl becomes the sum of field two over all
        /// entries. Example: "0.1235:1.235:42:17;" with gcyl 20 becomes "0.1235:2.470:42:17;".
        /// </summary>
        private void SynchronizeRelatedOther_GcylChanged(DataRow quota)
        {
            int zmid = Convert.ToInt32(quota["zmid"]);
            using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "blog <> ''", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView otherView in dvOther)
                {
                    if (Convert.ToString(otherView["blog"]).Contains(string.Format(":{0};", zmid)))
                    {
                        string blog = "";
                        decimal clyl = 0M;
                        string[] entries = Convert.ToString(otherView["blog"]).Split(new char[] { ';' });
                        foreach (string entry in entries)
                        {
                            if (entry != "")
                            {
                                string[] fields = entry.Split(new char[] { ':' });
                                if (Convert.ToInt32(fields[3]) == zmid)
                                {
                                    decimal unitClyl = Convert.ToDecimal(fields[0]);
                                    decimal entryClyl = decimal.Round(Convert.ToDecimal(((decimal) quota["gcyl"]) * unitClyl), 3, MidpointRounding.AwayFromZero);
                                    clyl += entryClyl;
                                    blog = blog + string.Format("{0}:{1}:{2}:{3};", new object[] { unitClyl, entryClyl, fields[2], zmid });
                                }
                                else
                                {
                                    clyl += Convert.ToDecimal(fields[1]);
                                    blog = blog + entry + ";";
                                }
                            }
                        }
                        otherView["clyl"] = clyl;
                        otherView["blog"] = blog;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds linked Other rows after a Detail row's clyl changes. A row qualifies only if
        /// its blog contains ":dtid:zmid;". Entries whose third field is dtid take the Detail clyl
        /// rounded to four places and its product with gcyl rounded to three; clyl is re-summed.
        /// The loop stops after the first matching Other row.
        /// </summary>
        private void SynchronizeRelatedOther_ClylChanged(DataRow _quota, DataRow detail)
        {
            int zmid = Convert.ToInt32(_quota["zmid"]);
            int dtid = Convert.ToInt32(detail["dtid"]);
            using (DataView dvOther = new DataView(this.Ds.Tables["Other"], "blog <> ''", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView otherView in dvOther)
                {
                    string blog;
                    if (Convert.ToString(otherView["blog"]).Contains(string.Format(":{0}:{1};", dtid, zmid)))
                    {
                        blog = "";
                        decimal clyl = 0M;
                        string[] entries = Convert.ToString(otherView["blog"]).Split(new char[] { ';' });
                        foreach (string entry in entries)
                        {
                            if (entry != "")
                            {
                                string[] fields = entry.Split(new char[] { ':' });
                                if (Convert.ToInt32(fields[2]) == dtid)
                                {
                                    decimal unitClyl = decimal.Round(Convert.ToDecimal(detail["clyl"]), 4, MidpointRounding.AwayFromZero);
                                    decimal entryClyl = decimal.Round(Convert.ToDecimal(((decimal) _quota["gcyl"]) * unitClyl), 3, MidpointRounding.AwayFromZero);
                                    clyl += entryClyl;
                                    blog = blog + string.Format("{0}:{1}:{2}:{3};", new object[] { unitClyl, entryClyl, dtid, zmid });
                                }
                                else
                                {
                                    clyl += Convert.ToDecimal(fields[1]);
                                    blog = blog + entry + ";";
                                }
                            }
                        }
                        otherView["clyl"] = clyl;
                        otherView["blog"] = blog;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies clmc, cldw and cljg from an Other row into each Detail row named by the third
        /// field of its blog entries. The Detail blog is rebuilt with GenerateDetailBlog from
        /// pieces 0 and 4 to 9 of the old one plus the new values, so that blog needs at least ten
        /// ';'-separated pieces. BeginEdit and EndEdit wrap the writes as one row edit.
        /// </summary>
        private void RelatedOther_To_Detail(DataRow other)
        {
            string[] blog = Convert.ToString(other["blog"]).Split(new char[] { ';' });
            foreach (string entry in blog)
            {
                if (entry != "")
                {
                    DataRow detail = this.Ds.Tables["Detail"].Rows.Find(Convert.ToInt32(entry.Split(new char[] { ':' })[2]));
                    if (detail != null)
                    {
                        string[] detBlog;
                        detail.BeginEdit();
                        detail["clmc"] = other["clmc"];
                        detail["cldw"] = other["cldw"];
                        detail["cljg"] = other["cljg"];
                        detBlog = Convert.ToString(detail["blog"]).Split(new char[] { ';' });
                        detail["blog"] = this.GenerateDetailBlog(detBlog[0], other["clmc"], other["cldw"], other["cljg"], detBlog[4], detBlog[5], detBlog[6], detBlog[7], detBlog[8], detBlog[9]);
                        detail.EndEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as OtherColumn_Changed, applied to the Equip table: the handler detaches
        /// itself, replaces null or DBNull values, and on cljg or clyl edits recomputes hjje and
        /// sums it over all Equip rows into Info.sbf. Unlike Other, it passes no changes on to
        /// Detail rows.
        /// </summary>
        private void EquipColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row != null)
            {
                this.Ds.Tables["Equip"].ColumnChanged -= new DataColumnChangeEventHandler(this.EquipColumn_Changed);
                if ((((e.Column.ColumnName == "clmc") || (e.Column.ColumnName == "cldw")) || (e.Column.ColumnName == "beiz")) && (e.ProposedValue == null))
                {
                    e.Row[e.Column] = "";
                }
                else if ((((e.Column.ColumnName == "cljg") || (e.Column.ColumnName == "clyl")) && Convert.IsDBNull(e.ProposedValue)) && (e.ProposedValue != null))
                {
                    e.Row[e.Column] = 0;
                }
                if ((e.Column.ColumnName == "cljg") || (e.Column.ColumnName == "clyl"))
                {
                    e.Row["hjje"] = decimal.Round(Convert.ToDecimal(((decimal) e.Row["cljg"]) * ((decimal) e.Row["clyl"])), 2, MidpointRounding.AwayFromZero);
                    decimal sbf = 0M;
                    using (DataView dvEquip = new DataView(this.Ds.Tables["Equip"], "", "xhao", DataViewRowState.CurrentRows))
                    {
                        foreach (DataRowView equipView in dvEquip)
                        {
                            sbf += (decimal) equipView["hjje"];
                        }
                    }
                    this.Ds.Tables["Info"].Rows[0]["sbf"] = sbf;
                }
                this.Ds.Tables["Equip"].ColumnChanged += new DataColumnChangeEventHandler(this.EquipColumn_Changed);
            }
        }
    }
}
