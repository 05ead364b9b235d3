/*
 * Copies standard quota items between the library objects in TelneLix and the rows of the Ds data
 * set. ExtractQuotaItem reads a Quota row and its three levels of child rows (QuotaDetail, then
 * DetailResolve, then ResolveAgain) into a QuotaItem. InputQuotaItem goes the other way: it
 * overwrites a Quota row, rebuilds its child rows through InputHlx, InputFjx and InputErx,
 * reapplies prices from the Combine table and then recalculates. The Glj methods replace one
 * detail or resolve row with a single library material. AutoSetQuotaItem and ShowPromoteQuota
 * apply InputQuotaItem or entry copies to many list rows at once. Most entry points end with
 * CalcQuota or CalcPrice followed by QdGather.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using TelneLix;


namespace BelteVia
{
    internal partial class LeDoc : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns null when the row is null or does not belong to Ds.Tables["Quota"]. Otherwise it
        /// builds a QuotaItem holding one Hlx per QuotaDetail child, one Fjx per DetailResolve
        /// grandchild and one Erx per ResolveAgain row beneath that. Each code is read with "as
        /// string", so a DBNull becomes null. The other columns use direct casts, which throw
        /// InvalidCastException on DBNull.
        /// </summary>
        public TelneLix.QuotaItem ExtractQuotaItem(DataRow quota)
        {
            TelneLix.QuotaItem item = null;
            if (quota != null)
            {
                if (quota.Table == Ds.Tables["Quota"])
                {
                    item = new TelneLix.QuotaItem(quota["dedh"] as string);
                    item.Debh = (string)quota["bh"];
                    item.Xmmc = (string)quota["mc"];
                    item.Dedw = (string)quota["dw"];
                    item.Rgfc = (decimal)quota["rgfc"];
                    item.Clfc = (decimal)quota["clfc"];
                    item.Jxfc = (decimal)quota["jxfc"];
                    item.Zmlb = (byte)quota["zmlb"];
                    item.Csxm = (bool)quota["csxm"];
                    item.Tzxm = (bool)quota["tzxm"];
                    item.Deid = (int)quota["deid"];
                    item.Mlid = (int)quota["mlid"];
                    item.Chao = (byte)quota["chao"];
                    item.Xjws = (byte)quota["xjws"];
                    foreach (System.Data.DataRow det in quota.GetChildRows("QuotaDetail"))
                    {
                        TelneLix.Hlx hlx = new TelneLix.Hlx(det["clbh"] as string);
                        hlx.Clmc = (string)det["clmc"];
                        hlx.Cldw = (string)det["cldw"];
                        hlx.Cljg = (decimal)det["scjg"];
                        hlx.Jsjs = (string)det["jsjs"];
                        hlx.Clyl = (decimal)det["clyl"];
                        // A detail row stored with clbz 5 is loaded as clbz 3, and the Wjrx flag
                        // set below records the original 5. InputHlx reverses this: Wjrx true with
                        // Clbz 3 is written back as 5. For example, a stored 5 becomes Clbz 3 with
                        // Wjrx true, then 5 again on input.
                        hlx.Clbz = (byte)det["clbz"] == 5 ? Convert.ToByte(3) : (byte)det["clbz"];
                        hlx.Iswz = (bool)det["iswz"];
                        hlx.Isrs = (bool)det["isrs"];
                        hlx.Wjrx = (byte)det["clbz"] == 5;
								        hlx.Rgf = (decimal)det["rgf"];
								        hlx.Clf = (decimal)det["clf"];
									      hlx.Jxf = (decimal)det["jxf"];
									      hlx.Tpbh = (string)det["tpbh"];

                        item.Hlxs.Add(hlx);
                        foreach (System.Data.DataRow resolve in det.GetChildRows("DetailResolve"))
                        {
                            TelneLix.Fjx fjx = new TelneLix.Fjx(resolve["clbh"] as string);
                            fjx.Clmc = (string)resolve["clmc"];
                            fjx.Cldw = (string)resolve["cldw"];
                            fjx.Cljg = (decimal)resolve["scjg"];
                            fjx.Clyl = (decimal)resolve["clyl"];
                            fjx.Clbz = (byte)resolve["clbz"];
                            fjx.Iswz = (bool)resolve["iswz"];
                            fjx.Isrs = (bool)resolve["isrs"];
                            hlx.Fjxs.Add(fjx);
                            foreach (System.Data.DataRow again in resolve.GetChildRows("ResolveAgain"))
                            {
                                TelneLix.Erx erx = new TelneLix.Erx(again["clbh"] as string);
                                erx.Clmc = (string)again["clmc"];
                                erx.Cldw = (string)again["cldw"];
                                erx.Cljg = (decimal)again["scjg"];
                                erx.Clyl = (decimal)again["clyl"];
                                erx.Clbz = (byte)again["clbz"];
                                erx.Iswz = (bool)again["iswz"];
                                fjx.Erxs.Add(erx);
                            }
                        }
                    }
                    // Called only after every child level has been added, so the unit price it
                    // works out can include all Hlx, Fjx and Erx entries.
                    item.CalculateDedj();
                }
            }

            return item;
        }

        /// <summary>
        /// Does nothing if the row is null or deleted, or if the item is null. Otherwise the row's
        /// own fields, coefficients and detail rows are all replaced by the item's. When askUnadd
        /// or setAdjust is true, a modal dialog can open partway through. AutoSetQuotaItem passes
        /// false for both so that batch runs show no dialogs.
        /// </summary>
        public void InputQuotaItem(DataRow quota, TelneLix.QuotaItem item, bool askUnadd, bool setAdjust)
        {
            if (quota != null && quota.RowState != DataRowState.Deleted && item != null)
            {
                if (item.HasUnadd())
                {
                    // The table from UnaddTable is what AskUnadd edits. The same table is then
                    // given to SyncUnadd whether or not the dialog was shown, and the dialog's
                    // result is not checked.
                    System.Data.DataTable table = item.UnaddTable();
                  
                    if (askUnadd)
                    {
                        using (AskUnadd askDialog = new AskUnadd(table, item.Rate))
                        {
                            askDialog.ShowDialog();
                        }
                    }

                    item.SyncUnadd(table, TelneLix.UnaddExecuteMethod.BySet);
                }

                // The labour, material and machine coefficients are reset to 1 before the new item
                // is written, so factors from the previous item do not carry over.
                quota["rgxs"] = 1;
                quota["clxs"] = 1;
                quota["jxxs"] = 1;

                quota["dedh"] = item.Dedh;
                quota["bh"] = item.Debh;
                quota["mc"] = item.Xmmc;
                quota["dw"] = item.Dedw;
                quota["scrg"] = item.Derg;
                quota["sccl"] = item.Decl;
                quota["scjx"] = item.Dejx;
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

                // Deletes every current detail row of this quota, matched by zmid, before new ones
                // are added. Because the view uses CurrentRows, rows that are already deleted are
                // left out.
                string filter = string.Format("zmid = {0}", quota["zmid"]);
                using (DataView dv = new DataView(ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                    {
                        drv.Delete();
                    }
                }

                foreach (TelneLix.Hlx hlx in item.Hlxs)
                {
                    // Only Hlx entries whose Wjfs is Add get a detail row, so entries given
                    // another method by SyncUnadd are not written.
                    if (hlx.Wjfs == TelneLix.UnaddExecuteMethod.Add)
                    {
                        DataRow detail = AddDetail(quota, false);
                        InputHlx(detail, hlx);
                    }
                }

                // An item with Tzxm set skips both the quantity default and the price
                // reapplication below. Its only extra step is the optional SetAdjust dialog.
                if (item.Tzxm)
                {
                    if (setAdjust)
                    {
                        using (SetAdjust adjDialog = new SetAdjust(quota, ds))
                        {
                            adjDialog.ShowDialog();
                        }
                    }
                }
                else
                {
                    #region 设置第3-5章定额工程量的值
                    // A quantity is filled in only when the quota's gcyl is 0 and the parent list
                    // row's gcyl is not 0. It is the parent quantity scaled by the unit ratio from
                    // CalculateQdDeDwRatio. For example, a parent gcyl of 100 with a ratio of 0.01
                    // gives 1.
                    if ((decimal)quota["gcyl"] == 0)
                    {
                        DataRow drParent = quota.GetParentRow("ListQuota");
                        if ((decimal)drParent["gcyl"] != 0)
                        {
                            decimal ratio = CalculateQdDeDwRatio((string)drParent["dw"], (string)quota["dw"]);
                            quota["gcyl"] = (decimal)drParent["gcyl"] * ratio;
                        }
                    }
                    #endregion
                    #region 计算清单工料机价格
                    // The view holds Combine rows whose market price scjg differs from cljg and
                    // whose clbz is not 2, sorted on clbs so that Find can search by key. Each key
                    // has the form "Dedh.clbh". A material repriced earlier under the same quota
                    // library therefore has its scjg and iszc, iszg and ispb flags copied to the
                    // matching new rows.
                    using (DataView dv = new DataView(Ds.Tables["Combine"], "scjg<>cljg and clbz<>2", "clbs", DataViewRowState.CurrentRows))
                    {
                        if (dv.Count > 0)
                        {
                            string key = "";
                            byte clbz = (byte)1;
                            int idx = -1;
                            foreach (DataRow dtrow in quota.GetChildRows("QuotaDetail"))
                            {
                                clbz = (byte)dtrow["clbz"];
                                // A clbz of 2 or 4 sends the lookup down one level instead of
                                // repricing the row itself. A resolve row with 2 or 4 sends it
                                // down to its ResolveAgain rows, which CalcAgain then rolls up.
                                // All other rows at any level are looked up directly.
                                if (clbz==2 || clbz==4)
                                {
                                    foreach (DataRow ftrow in dtrow.GetChildRows("DetailResolve"))
                                    {
                                        clbz = (byte)ftrow["clbz"];
                                        if (clbz == 2 || clbz == 4)
                                        {
                                            foreach (DataRow srrow in ftrow.GetChildRows("ResolveAgain"))
                                            {
                                                key = string.Format("{0}.{1}", item.Dedh, srrow["clbh"]);
                                                idx = dv.Find(key);
                                                if (idx > -1)
                                                {
                                                    srrow["scjg"] = (decimal)dv[idx]["scjg"];
                                                    srrow["iszc"] = (bool)dv[idx]["iszc"];
                                                    srrow["iszg"] = (bool)dv[idx]["iszg"];
                                                    srrow["ispb"] = (bool)dv[idx]["ispb"];
                                                }
                                            }

                                            CalcAgain(ftrow, false);
                                        }
                                        else
                                        {
                                            key = string.Format("{0}.{1}", item.Dedh, ftrow["clbh"]);
                                            idx = dv.Find(key);
                                            if (idx > -1)
                                            {
                                                ftrow["scjg"] = (decimal)dv[idx]["scjg"];
                                                ftrow["iszc"] = (bool)dv[idx]["iszc"];
                                                ftrow["iszg"] = (bool)dv[idx]["iszg"];
                                                ftrow["ispb"] = (bool)dv[idx]["ispb"];
                                            }
                                        }
                                    }

                                    // Runs after all of this detail's resolve rows are updated, so
                                    // CalcPrice sees the new child prices.
                                    CalcPrice(dtrow, false);
                                }
                                else
                                {
                                    key = string.Format("{0}.{1}", item.Dedh, dtrow["clbh"]);
                                    idx = dv.Find(key);
                                    if (idx > -1)
                                    {
                                        dtrow["scjg"] = (decimal)dv[idx]["scjg"];
                                        dtrow["iszc"] = (bool)dv[idx]["iszc"];
                                        dtrow["iszg"] = (bool)dv[idx]["iszg"];
                                        dtrow["ispb"] = (bool)dv[idx]["ispb"];
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                // Runs in this order: CopyCostFromModule, then CalcQuota on this quota, then
                // QdGather. Every path through the method ends here, including items with Tzxm
                // set.
                CopyCostFromModule(quota, false);

                CalcQuota(quota);
                QdGather();
            }
        }

        /// <summary>
        /// Empties a quota row without deleting it. Its text fields become empty, its numbers and
        /// flags become 0 or false, its coefficients become 1, and dedh is set to the document's
        /// Dedh. Its detail rows are deleted in the same way as in InputQuotaItem, and then the
        /// totals are recalculated.
        /// </summary>
        private void ClearQuota(DataRow quota)
        {
            if (quota != null && quota.RowState != DataRowState.Deleted)
            {
                quota["rgxs"] = 1;
                quota["clxs"] = 1;
                quota["jxxs"] = 1;

                quota["dedh"] = Dedh;
                quota["bh"] = "";
                quota["mc"] = "";
                quota["dw"] = "";
                quota["scrg"] = 0;
                quota["sccl"] = 0;
                quota["scjx"] = 0;
                quota["rgfc"] = 0; ;
                quota["clfc"] = 0;
                quota["jxfc"] = 0;
                quota["zmlb"] = 0;
                quota["csxm"] = false;
                quota["tzxm"] = false;
                quota["deid"] = 0;
                quota["mlid"] = 0;
                quota["chao"] = 0;

                string filter = string.Format("zmid = {0}", quota["zmid"]);
                using (DataView dv = new DataView(ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                    {
                        drv.Delete();
                    }
                }

                CalcQuota(quota);
                QdGather();
            }
        }

        /// <summary>
        /// Recalculates only when the dialog closes with OK. Any other result leaves the row and
        /// the totals untouched.
        /// </summary>
        public void ShowSetAdjustDialog(DataRow adjust)
        {
            using (SetAdjust form = new SetAdjust(adjust, ds))
            {
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    CalcQuota(adjust);
                    QdGather();
                }
            }
        }

        /// <summary>
        /// Writes one Hlx onto an existing detail row, then replaces that row's Resolve children
        /// with new rows built from hlx.Fjxs. Both cljg and scjg start at the library price, so a
        /// new row does not match the Combine filter scjg&lt;&gt;cljg until its price is changed.
        /// </summary>
        private void InputHlx(DataRow detail, TelneLix.Hlx hlx)
        {
            if (detail != null && detail.RowState != DataRowState.Deleted)
            {
                detail["clbh"] = hlx.Clbh;
                detail["clmc"] = hlx.Clmc;
                detail["cldw"] = hlx.Cldw;
                detail["cljg"] = hlx.Cljg;
                detail["scjg"] = hlx.Cljg;
                detail["jsjs"] = hlx.Jsjs;
                detail["clyl"] = hlx.Clyl;
                detail["isrs"] = hlx.Isrs;
                detail["rgf"] = hlx.Rgf;
                detail["clf"] = hlx.Clf;
                detail["jxf"] = hlx.Jxf;
                detail["tpbh"] = hlx.Tpbh;
                detail["iswz"] = hlx.Iswz;

                if (hlx.Wjrx && hlx.Clbz == 3)
                {
                    detail["clbz"] = 5;
                    detail["iszc"] = true;
                }
                else
                {
                    detail["clbz"] = hlx.Clbz;
                }

                // The blog record is written for every code except "B", matched without regard to
                // case. It joins ten fields with semicolons and writes Rgf with four decimals and
                // Clf and Jxf with two. It takes clbz from the row after the 3-to-5 mapping above,
                // so a Wjrx entry is recorded as 5.
                if (hlx.Clbh.ToUpper() != "B")
                {
                    detail["blog"] = string.Format("{0};{1};{2};{3};{4};{5};{6};{7:F4};{8:F2};{9:F2}", hlx.Clbh, hlx.Clmc, hlx.Cldw, hlx.Cljg, hlx.Jsjs, hlx.Clyl, detail["clbz"], hlx.Rgf, hlx.Clf, hlx.Jxf);
                }

                // Existing resolve rows are matched by dtid and deleted before the new ones are
                // added, so entering the same Hlx twice does not duplicate its children.
                string filter = string.Format("dtid = {0}", detail["dtid"]);
                using (DataView dv = new DataView(ds.Tables["Resolve"], filter, "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView drv in dv)
                    {
                        drv.Delete();
                    }
                }

                foreach (TelneLix.Fjx fjx in hlx.Fjxs)
                {
                    System.Data.DataRow resolve = AddResolve(detail);
                    InputFjx(resolve, fjx);
                }
            }
        }

        /// <summary>
        /// Writes one Fjx onto a resolve row, including its blog record. It then replaces the
        /// ResolveAgain children with one row per Erx in fjx.Erxs. The children found through the
        /// relation are deleted before AddAgain adds the new ones.
        /// </summary>
        private void InputFjx(System.Data.DataRow resolve, TelneLix.Fjx fjx)
        {
            if (resolve != null && resolve.RowState != DataRowState.Deleted)
            {
                resolve["clbh"] = fjx.Clbh;
                resolve["clmc"] = fjx.Clmc;
                resolve["cldw"] = fjx.Cldw;
                resolve["cljg"] = fjx.Cljg;
                resolve["scjg"] = fjx.Cljg;
                resolve["clyl"] = fjx.Clyl;
                resolve["clbz"] = fjx.Clbz;
                resolve["isrs"] = fjx.Isrs;
                resolve["iswz"] = fjx.Iswz;
                resolve["blog"] = string.Format("{0};{1};{2};{3};{4};{5}", fjx.Clbh, fjx.Clmc, fjx.Cldw, fjx.Cljg, fjx.Clyl, fjx.Clbz);

                foreach (DataRow again in resolve.GetChildRows("ResolveAgain"))
                {
                    again.Delete();
                }

                foreach (TelneLix.Erx erx in fjx.Erxs)
                {
                    DataRow again = AddAgain(resolve);
                    InputErx(again, erx);
                }
            }
        }

        /// <summary>
        /// This is the lowest level: it copies the Erx fields and sets scjg equal to cljg. The row
        /// has no further children to rebuild.
        /// </summary>
        private void InputErx(DataRow again, TelneLix.Erx erx)
        {
            if (again != null && again.RowState != DataRowState.Deleted)
            {
                again["clbh"] = erx.Clbh;
                again["clmc"] = erx.Clmc;
                again["cldw"] = erx.Cldw;
                again["cljg"] = erx.Cljg;
                again["scjg"] = erx.Cljg;
                again["clyl"] = erx.Clyl;
                again["clbz"] = erx.Clbz;
                again["iswz"] = erx.Iswz;
            }
        }


        /// <summary>
        /// Replaces a detail row's material with a Glj and rebuilds its resolve rows from glj.Fjxs.
        /// The existing clyl and jsjs are kept because they are not assigned here. Afterwards it
        /// recalculates the parent quota through the QuotaDetail relation and runs QdGather.
        /// </summary>
        public void InputGljToDetail(DataRow detail, TelneLix.Glj glj)
        {
            if (glj != null && detail != null && detail.RowState != DataRowState.Deleted)
            {
                detail["clbh"] = glj.Clbh;
                detail["clmc"] = glj.Clmc;
                detail["cldw"] = glj.Cldw;
                detail["cljg"] = glj.Cljg;
                detail["scjg"] = glj.Cljg;
                detail["clbz"] = glj.Clbz;
                detail["iswz"] = glj.Iswz;
                detail["isrs"] = glj.Isrs;
                detail["rgf"] = glj.Rgf;
                detail["clf"] = glj.Clf;
                detail["jxf"] = glj.Jxf;
                detail["tpbh"] = glj.Tpbh;

                foreach (DataRow resolve in detail.GetChildRows("DetailResolve"))
                {
                    resolve.Delete();
                }

                foreach (TelneLix.Fjx fjx in glj.Fjxs)
                {
                    System.Data.DataRow resolve = AddResolve(detail);
                    InputFjx(resolve, fjx);
                }

                DataRow quota = detail.GetParentRow("QuotaDetail");
                CalcQuota(quota);
                QdGather();

                #region 审查
                // Looks up the review row by a two-part key: 0 and the detail's dtid. If a row is
                // found, have_tail is updated to show whether the detail still has resolve
                // children. The row's review rows are then cleared, and they are refilled only
                // when clps_hide is false.
                DataRow resolveRow = DetailResolveTable.Rows.Find(new object[] { 0, detail["dtid"] });
                if (resolveRow != null)
                {
                    DataRow[] resolves = detail.GetChildRows("DetailResolve");
                    resolveRow["have_tail"] = resolves.Length > 0;
                    ClearResolveRows(resolveRow);
                    if (!(bool)resolveRow["clps_hide"])
                    {
                        FillDtRsByResolve(resolveRow);
                    }
                }
                #endregion 审查
            }
        }

        /// <summary>
        /// Returns true only if the Glj was written. It must not be Iswz and its Clbz must be below
        /// 5. Under a parent detail with clbz 4, Bcp_IsPure decides. Under any other parent, only a
        /// Glj with Clbz 1 or 3 is accepted. For example, a Glj with Clbz 2 is accepted under a
        /// clbz-4 parent but rejected elsewhere.
        /// </summary>
        public bool InputGljToResolve(System.Data.DataRow resolve, TelneLix.Glj glj)
        {
            bool bln = false;
            if (glj != null && !glj.Iswz && glj.Clbz < 5)
            {
                DataRow detail = resolve.GetParentRow("DetailResolve");
                if ((byte)detail["clbz"] == 4) //复合材料
                {
                    if (Bcp_IsPure(glj))
                    {
                        GljWriteToResolve(resolve, glj);
                        bln = true;
                    }
                }
                else if (glj.Clbz == 1 || glj.Clbz == 3)
                {
                    GljWriteToResolve(resolve, glj);
                    bln = true;
                }
            }

            return bln;
        }

        /// <summary>
        /// Overwrites a resolve row with a Glj and clears its iszc and iszg flags. Its ResolveAgain
        /// children are rebuilt from glj.Fjxs inline rather than through InputErx, and these also
        /// get iszc and iszg set to false. Then the parent detail is repriced and QdGather is
        /// called.
        /// </summary>
        private void GljWriteToResolve(System.Data.DataRow resolve, TelneLix.Glj glj)
        {
            if (glj != null && resolve != null && resolve.RowState != DataRowState.Deleted)
            {
                resolve["clbh"] = glj.Clbh;
                resolve["clmc"] = glj.Clmc;
                resolve["cldw"] = glj.Cldw;
                resolve["cljg"] = glj.Cljg;
                resolve["scjg"] = glj.Cljg;
                resolve["clbz"] = glj.Clbz;
                resolve["isrs"] = glj.Isrs;
                resolve["iswz"] = glj.Iswz;
                resolve["iszc"] = false;
                resolve["iszg"] = false;

                foreach (DataRow again in resolve.GetChildRows("ResolveAgain"))
                {
                    again.Delete();
                }

                foreach (TelneLix.Fjx fjx in glj.Fjxs)
                {
                    DataRow again = AddAgain(resolve);
                    #region 单个再加工输入
                    again["clbh"] = fjx.Clbh;
                    again["clmc"] = fjx.Clmc;
                    again["cldw"] = fjx.Cldw;
                    again["cljg"] = fjx.Cljg;
                    again["scjg"] = fjx.Cljg;
                    again["clyl"] = fjx.Clyl;
                    again["clbz"] = fjx.Clbz;
                    again["iswz"] = fjx.Iswz;
                    again["iszc"] = false;
                    again["iszg"] = false;
                    #endregion
                }

                CalcPrice(resolve.GetParentRow("DetailResolve"));
                QdGather();
            }
        }

        /// <summary>
        /// Returns false only for a Glj with Clbz 4 that has at least one Fjx whose Clbz is not 3.
        /// A Glj with any other Clbz, or a Clbz 4 Glj with no Fjxs, counts as pure.
        /// </summary>
        private bool Bcp_IsPure(TelneLix.Glj glj)
        {
            bool bln = true;
            if ((byte)glj.Clbz == 4)
            {
                foreach (TelneLix.Fjx fjx in glj.Fjxs)
                {
                    if ((byte)fjx.Clbz != 3)
                    {
                        bln = false;
                        break;
                    }
                }
            }

            return bln;
        }

        /// <summary>
        /// When needAsk is true, asks for confirmation first, using a different prompt depending on
        /// whether any Quota rows exist, and returns on Cancel. It then walks every list row under
        /// every Separate row. For each guide entry it finds, it adds a quota and fills it with
        /// InputQuotaItem, without dialogs.
        /// </summary>
        public void AutoSetQuotaItem(bool needAsk)
        {
            DialogResult result;
            if (needAsk)
            {
                using (DataView dv = new DataView(Ds.Tables["Quota"], "", "", DataViewRowState.CurrentRows))
                {
                    string txt = dv.Count > 0 ? "   部分清单已套用定额，是否确定要执行自动套项？" : "   确认是否需要根据清单计价指引，自动套用定额？";
                    result = MessageBox.Show(txt,
                        "确认", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question);
                }
                if (result == DialogResult.Cancel)
                {
                    return;
                }
            }
            int cnt = 0;
            if (ProgressBarEvent != null)
            {
                // The first progress call uses a maximum of 100. Later calls use the row count of
                // the List table as the maximum and cnt as the position.
                ProgressBarEvent(true, 100, 0, "正在自动套项：");
            }
            TelneLix.ListBase listBase = Global.CreateListBase(Qdk);
            bool hasAdjust = false;
            using (DataView dv = new DataView(Ds.Tables["Separate"], "", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView ldrowview in dv)
                {
                    using (DataView view = ldrowview.CreateChildView("SeparateList"))
                    {
                        foreach (DataRowView ldrowview2 in view)
                        {
                            string bh = (string)ldrowview2["qdbm"];
                            // The code to look up is qdbm, or bh when qdbm is empty. Codes shorter
                            // than two characters skip the lookup but are still counted for
                            // progress.
                            if (bh == "")
                            {
                                bh = (string)ldrowview2["bh"];
                            }
                            if (bh.Length > 1)
                            {
                                int id = -1;

                                // A code starting with "ID" holds the list id directly, so "ID42"
                                // gives 42 through Convert.ToInt32. Any other code is turned into
                                // an id by listBase.QdidOfQdbm.
                                if (bh.Substring(0, 2) == "ID")
                                {
                                    id = Convert.ToInt32(bh.Substring(2));
                                }
                                else
                                {
                                    id = listBase.QdidOfQdbm(bh);
                                }
                                List<TelneLix.complexdebh> debhs = listBase.GuideForAutoSetQuotaItem(
                                    id, Zydh);
                                foreach (TelneLix.complexdebh comquota in debhs)
                                {
                                    int qdid = (int)ldrowview2["qdid"];
                                    // A new Quota row is added under the list's qdid before the
                                    // quota item is looked up. InputQuotaItem is called for that
                                    // row only when a quota item is found.
                                    DataRow quota = AddQuota(0, qdid);
                                    TelneLix.QuotaItem item = null;
                                    using (TelneLix.Quota qt = TelneLix.QuotaLib.CreateQuota(comquota.dedh))
                                    {
                                        if (qt != null)
                                        {
                                            // The standard library is searched first using Isss
                                            // and Istd. The user quota file for the same dedh is
                                            // searched only when that returns null.
                                            item = qt.FindQuotaItem(comquota.debh, Isss, Istd);
                                            if (item == null)
                                            {
                                                using (TelneLix.UserQuota userquota = new TelneLix.UserQuota(Global.UserQuotaFile(comquota.dedh)))
                                                {
                                                    item = userquota.FindQuotaItem(comquota.debh);
                                                }
                                            }

                                            if (item != null)
                                            {
                                                if (item.Tzxm)
                                                {
                                                    // Items with Tzxm set are not adjusted during the
                                                    // batch, because setAdjust is false. Instead, one
                                                    // message is shown at the end if any such item was
                                                    // applied.
                                                    hasAdjust = true;
                                                }
                                                InputQuotaItem(quota, item, false, false);
                                            }
                                        }
                                    }
                                }
                            }
                            cnt++;
                            if (ProgressBarEvent != null)
                            {
                                ProgressBarEvent(true, Ds.Tables["List"].Rows.Count, cnt, "正在自动套项：");
                            }
                        }
                    }
                }
            }
            if (ProgressBarEvent != null)
            {
                ProgressBarEvent(false, Ds.Tables["List"].Rows.Count, cnt, "正在自动套项：");
            }
            if (hasAdjust)
            {
                MessageBox.Show("    已套用的定额中包含有系统调整子目，请注意进行设置！",
                    "提示", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// If CanPromote is false, only a message is shown. If it is true and the dialog returns
        /// OK, copies of the promote row's quotas are pasted under each checked list. Their
        /// quantities are scaled by the ratio of the target list's gcyl to the source list's gcyl.
        /// WholeCalc then runs once after all targets are done.
        /// </summary>
        public void ShowPromoteQuota(DataRow promote)
        {
            using (PromoteQuota form = new PromoteQuota(promote, ds))
            {
                if (form.CanPromote())
                {
                    DialogResult result = form.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        // The source quotas are copied into QuotaEntry objects once, before any
                        // pasting, and every target receives copies of the same entries.
                        List<QuotaEntry> quotaEntries = new List<QuotaEntry>();
                        DataRow[] drc = promote.GetChildRows("ListQuota");
                        foreach (DataRow quota in drc)
                        {
                            QuotaEntry entry = CopyQuotaEntry(quota);
                            quotaEntries.Add(entry);
                        }

                        DataRow ld = null;
                        foreach (int qdid in form.CheckedQdids)
                        {
                            ld = Ds.Tables["List"].Rows.Find(qdid);

                            // The ratio stays 0 when the source gcyl is 0, so the pasted quotas
                            // get gcyl 0. For example, a source gcyl of 10, a target gcyl of 25
                            // and an entry gcyl of 4 give 2.5 × 4 = 10.
                            decimal ratio = 0m;
                            if ((decimal)promote["gcyl"] != 0)
                            {
                                ratio = (decimal)ld["gcyl"] / (decimal)promote["gcyl"];
                            }
                            // xh starts at 0 for each target. After each paste it holds that new
                            // row's zmid, which is passed to PasteQuotaEntry with the next entry.
                            int xh = 0;
                            foreach (QuotaEntry entry in quotaEntries)                     
                            {
                                DataRow quota = PasteQuotaEntry(entry, xh, qdid, false);
                                xh = (int)quota["zmid"];
                                quota["gcyl"] = entry.Gcyl * ratio;
                            }
                        }
                        WholeCalc();
                    }
                }
                else
                {
                    MessageBox.Show("     当前清单不具备推广条件（未套项或编码不足12位）。",
                        "提示", MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// 构造调整后的清单部分数据源。
        /// </summary>
        private void ConstructionSepLstQut()
        {
            using (tableSepLstQut = new DataTable("SepLstQut"))
            {
                // The primary key is band plus id, so the same id can appear once under each band
                // value. The default view sorts rows by fbxh, then qdxh, then zmxh.
                DataColumn bandColumn, idColumn;
                bandColumn = tableSepLstQut.Columns.Add("band", typeof(byte));
                idColumn = tableSepLstQut.Columns.Add("id", typeof(int));
                tableSepLstQut.Columns.Add("fbxh", typeof(Int16));
                tableSepLstQut.Columns.Add("qdxh", typeof(Int16));
                tableSepLstQut.Columns.Add("zmxh", typeof(Int16));
                tableSepLstQut.Columns.Add("bh", typeof(String));
                tableSepLstQut.Columns.Add("mc", typeof(String));
                tableSepLstQut.Columns.Add("dw", typeof(String));
                tableSepLstQut.Columns.Add("gcyl", typeof(decimal));
                tableSepLstQut.Columns.Add("dj", typeof(decimal));
                tableSepLstQut.Columns.Add("hj", typeof(decimal));
                tableSepLstQut.Columns.Add("beiz", typeof(string));
                tableSepLstQut.Columns.Add("tzxm", typeof(bool));
                tableSepLstQut.Columns.Add("fclr", typeof(int));
                tableSepLstQut.PrimaryKey = new DataColumn[] { bandColumn, idColumn };
                tableSepLstQut.DefaultView.Sort = "fbxh, qdxh, zmxh";
            }
        }
    }        
}
