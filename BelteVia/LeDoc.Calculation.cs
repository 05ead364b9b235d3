/*
 * Recalculates prices and totals in the data set's tables from the bottom up. CalcAgain rolls
 * ResolveAgain rows into their resolve row, CalcPrice rolls resolve rows into their Detail row,
 * and CalcQuota rolls Detail rows into their Quota row through CalcGeneralQuota. The one-argument
 * overloads pass behindCalc as true, so a change climbs every level. CalcQuota then handles rows
 * with tzxm set: it reruns those whose tzxx list names the changed row, or computes the adjustment
 * directly when the row itself has tzxm set. Original values for reverting a row are read from the
 * semicolon-separated blog column. The remaining methods return filtered, sorted DataViews of
 * current rows.
 */
using System;
using System.Linq;
using System.Data;
using System.ComponentModel;
using TelneLix;

namespace BelteVia
{
    internal partial class LeDoc : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// 恢复分解到原始状态
        /// </summary>
        /// <param name="resolve"></param>
        public void RecoveryResolve(DataRow resolve)
        {
            // The resolve row is not in the Detail table, so its blog is read with the six-field
            // layout; a null result (wrong field count) leaves the row untouched.
            DetailOriginalValue dov = GetDetailOriginalValue(resolve);

            if (dov != null)
            {
                // The resolve row's parent Detail row and that row's parent Quota row are needed
                // for the recalculation and for the quota lookup in the other branch.
                DataRow dRow = resolve.GetParentRow("DetailResolve");
                DataRow qRow = dRow.GetParentRow("QuotaDetail");
                // With an unchanged clbh the stored values are written back in place; a different
                // clbh means the material was swapped, so the original item has to be fetched
                // again instead.
                if ((string)resolve["clbh"] == dov.Clbh)
                {
                    resolve["clmc"] = dov.Clmc;
                    resolve["cldw"] = dov.Cldw;
                    resolve["scjg"] = dov.Cljg;
                    resolve["clyl"] = dov.Clyl;
                    resolve["clbz"] = dov.Clbz;
                    // clbz is tested after it has been restored, so the original clbz decides
                    // whether the ResolveAgain rows are reset.
                    if ((byte)resolve["clbz"] == 4 || (byte)resolve["clbz"] == 2)
                    {
                        foreach (DataRow again in resolve.GetChildRows("ResolveAgain"))
                        {
                            // Each ResolveAgain row gets scjg equal to its cljg, which zeroes
                            // every price difference at that level; CalcAgain is not called,
                            // because scjg of the resolve row was itself just restored from
                            // dov.Cljg.
                            again["scjg"] = again["cljg"];
                        }
                    }
                    // CalcPrice runs with behindCalc true, so the Detail row, then its Quota row
                    // through CalcQuota, are recomputed before QdGather.
                    CalcPrice(dRow);
                    QdGather();
                    return;
                }
                else
                {
                    // The Quota object is built from the dedh code of the owning Quota row and is
                    // disposed when the block ends; the item is looked up by the original clbh.
                    // This branch calls neither CalcPrice nor QdGather.
                    using (Quota qt = QuotaLib.CreateQuota((string)qRow["dedh"]))
                    {
                        Glj gl = qt.FindGlj(dov.Clbh);
                        
                        InputGljToResolve(resolve, gl);
                    }
                }
            }
        }

        /// <summary>
        /// 从数据行获取原始数据值
        /// </summary>
        /// <param name="detailresolve"></param>
        /// <returns></returns>
        public DetailOriginalValue GetDetailOriginalValue(DataRow detailresolve)
        {
            // Returns null for a null row or a blog whose field count does not match the layout of
            // the row's table. blog must hold a string, because a DBNull value makes the cast
            // throw.
            DetailOriginalValue dov = null;

            if (detailresolve != null)
            {
                string[] sb = ((string)detailresolve["blog"]).Split(';');
                // Detail rows use a ten-field layout: clbh, clmc, cldw, cljg, jsjs, clyl, clbz,
                // rgf, clf, jxf. Index 4 is jsjs and index 3 is cljg, so the assignments below do
                // not follow index order.
                if (detailresolve.Table.Equals(Ds.Tables["Detail"]))
                {
                    if (sb.Length == 10)
                    {
                        dov = new DetailOriginalValue();
                        dov.Clbh = Convert.ToString(sb[0]);
                        dov.Clmc = Convert.ToString(sb[1]);
                        dov.Cldw = Convert.ToString(sb[2]);
                        dov.Jsjs = Convert.ToString(sb[4]);
                        dov.Cljg = Convert.ToDecimal(sb[3]);
                        dov.Clyl = Convert.ToDecimal(sb[5]);
                        dov.Clbz = Convert.ToByte(sb[6]);
                        dov.Rgf = Convert.ToDecimal(sb[7]);
                        dov.Clf = Convert.ToDecimal(sb[8]);
                        dov.Jxf = Convert.ToDecimal(sb[9]);
                    }
                }
                else if (sb.Length == 6)
                {
                    dov = new DetailOriginalValue();
                    dov.Clbh = Convert.ToString(sb[0]);
                    dov.Clmc = Convert.ToString(sb[1]);
                    dov.Cldw = Convert.ToString(sb[2]);
                    dov.Cljg = Convert.ToDecimal(sb[3]);
                    dov.Clyl = Convert.ToDecimal(sb[4]);
                    dov.Clbz = Convert.ToByte(sb[5]);
                }
            }

            return dov;
        }

        /// <summary>
        /// 获取费用数据视图
        /// </summary>
        /// <param name="zmid"></param>
        /// <returns></returns>
        public DataView GetCostView(int zmid)
        {
            // zmid is formatted into the RowFilter text; CurrentRows leaves deleted rows out, and
            // the rows are ordered by fyxh.
            string selCost = string.Format("zmid = {0}", zmid);
            DataView dvc = new DataView(ds.Tables["Cost"],
                selCost, "fyxh", DataViewRowState.CurrentRows);
            return dvc;
        }

        /// <summary>
        /// 获取工程量数据视图
        /// </summary>
        /// <param name="qdid"></param>
        /// <returns></returns>
        public DataView GetFeatureView(int qdid)
        {
            // Selects the Feature rows of one qdid, ordered by tzxh, without deleted rows.
            string selFeature = string.Format("qdid = {0}", qdid);
            DataView dvf = new DataView(ds.Tables["Feature"],
                selFeature, "tzxh", DataViewRowState.CurrentRows);
            return dvf;
        }

        /// <summary>
        /// 获取措施项目数据视图
        /// </summary>
        /// <returns></returns>
        public DataView GetMeasureView()
        {
            // The empty filter returns every current Measure row, sorted by csxh.
            return new DataView(ds.Tables["Measure"], "", "csxh", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// 获取其它项目子项数据视图
        /// </summary>
        /// <param name="otid">其它项目ID</param>
        /// <returns></returns>
        public DataView GetOtherSubView(int otid)
        {
            // For otid -3 the rows are built from Combine rows with iszg true instead of the
            // OtherSub table. When there are no such rows, control falls through to the ordinary
            // OtherSub query with otid = -3.
            if (otid == -3)
            {
                using (DataView dv = new DataView(Ds.Tables["Combine"],
                        "iszg = true", "", DataViewRowState.CurrentRows))
                {
                    if (dv.Count > 0)
                    {
                        // The detached table lives only in the returned view; its rows are copies,
                        // so edits could not reach Combine, and the view is set read-only.
                        DataTable dt = new DataTable();
                        dt.Columns.Add("xh", typeof(string));
                        dt.Columns.Add("bh", typeof(string));
                        dt.Columns.Add("mc", typeof(string));
                        dt.Columns.Add("dw", typeof(string));
                        dt.Columns.Add("dj", typeof(decimal));
                        dt.Columns.Add("beiz", typeof(string));
                        int xh = 0;
                        foreach (DataRowView drv in dv)
                        {
                            // Each of cj and cd gets a "；" separator only when it is non-empty.
                            // For example, cj "A", cd "" and beiz "B" give beiz "A；B".
                            string cj = (string)drv["cj"] + ((string)drv["cj"] != "" ? "；" : "");
                            string cd = (string)drv["cd"] + ((string)drv["cd"] != "" ? "；" : "");

                            string beiz = string.Format("{0}{1}{2}", cj, cd, drv["beiz"]);
                            // xh numbers the rows from 1 in the order of the Combine view; the int
                            // is converted into the string column when the row is added.
                            dt.Rows.Add(++xh, drv["clbh"], drv["clmc"], drv["cldw"], drv["scjg"], beiz);
                        }
                        dt.DefaultView.AllowEdit = false;
                        return dt.DefaultView;
                    }
                }
            }
            // Rows of one other item, ordered by the index column.
            return new DataView(ds.Tables["OtherSub"], string.Format("otid = {0}", otid), "index", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// Convenience overload that reads otid from the row; otid must be a non-null int column or
        /// the unboxing throws.
        /// </summary>
        public DataView GetOtherSubView(DataRow other)
        {
            return GetOtherSubView((int)other["otid"]);
        }

        /// <summary>
        /// 获取汇总视图
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public DataView GetCombineView(string type)
        {
            // An unknown or empty type keeps this default, so the view shows every Combine row
            // with nonzero clyl. Every case keeps the clyl <> 0 condition.
            string filter = "clyl <> 0";
            switch (type)
            {
                case "rg":
                    filter = "(clbz = 1) and (clyl <> 0)";
                    break;
                case "jx":
                    filter = "(clbz = 2) and (clyl <> 0)";
                    break;
                case "cl":
                    filter = "(clbz > 2) and (clyl <> 0)";
                    break;
                case "zc":
                    filter = "(iszc = true) and (clyl <> 0)";
                    break;
                case "zg":
                    filter = "(iszg = true) and (clyl <> 0)";
                    break;
                case "wj":
                    filter = "(clbz = 5) and (clyl <> 0)";
                    break;
                case "sb":
                    filter = "(clbz = 6) and (clyl <> 0)";
                    break;
                case "rl":
                    filter = "(isjx = true) and (clbz = 3) and (clyl <> 0)";
                    break;
                case "dy":
                    filter = "ispb = true and (clyl <> 0)";
                    break;
                case "jg":
                    filter = "isjg = true and (clyl <> 0)";
                    break;
            }
            // Both the typed and the default views are ordered by clbs, then cbid.
            return new DataView(Ds.Tables["Combine"], filter, "clbs,cbid", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// 获取零星集中视图
        /// </summary>
        /// <returns></returns>
        public DataView GetCollectView()
        {
            return new DataView(ds.Tables["Collect"], "", "index", DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// 重算分解中的再分解行
        /// </summary>
        /// <param name="resolve"></param>
        private void CalcAgain(DataRow resolve, bool behindCalc)
        {

            // Only a clbz 4 row with isrs set, or a clbz 2 row, is recomputed; any other row
            // leaves scjg as it is and only the cascade below runs.
            if ((byte)resolve["clbz"] == 4 && (bool)resolve["isrs"])//重分行
            {
                decimal rgf = 0;
                foreach (DataRow again in resolve.GetChildRows("ResolveAgain"))
                {
                    // scjg becomes the rounded sum of child scjg × clyl. For example, children 10
                    // × 1.5 and 4 × 0.25 give 15 + 1 = 16.00.
                    rgf += (decimal)again["scjg"] * (decimal)again["clyl"];
                }
                resolve["scjg"] = decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
            }
            else if ((byte)resolve["clbz"] == 2)//机械行
            {
                decimal sbf = 0;
                foreach (DataRow again in resolve.GetChildRows("ResolveAgain"))
                {
                    // For a clbz 2 row only the children's price differences are added to its own
                    // cljg. For example, cljg 100 and one child with scjg 12, cljg 10 and clyl 3
                    // give 100 + 6 = 106.00.
                    sbf += ((decimal)again["scjg"] - (decimal)again["cljg"]) * (decimal)again["clyl"];
                }
                resolve["scjg"] = (decimal)resolve["cljg"] + decimal.Round(sbf, 2, MidpointRounding.AwayFromZero);
            }
            // When behindCalc is false the caller must recompute the parent Detail row itself.
            if (behindCalc)
            {
                CalcPrice(resolve.GetParentRow("DetailResolve"));
            }
        }

        private void CalcAgain(DataRow resolve)
        {
            CalcAgain(resolve, true);
        }

        private void CalcPrice(DataRow detail, bool behindCalc)
        {

            // A clbz 4 Detail row splits its resolve children by their clbz: 1 goes to rgf, 2 to
            // jxf, and every other value to clf. Each sum is rounded to 2 places.
            if ((byte)detail["clbz"] == 4)//重分行
            {
                decimal rgf = 0, clf = 0, jxf = 0;
                foreach (DataRow reso in detail.GetChildRows("DetailResolve"))
                {
                    switch((byte)reso["clbz"])
                    {
                        case 1:
                            rgf += (decimal)reso["scjg"] * (decimal)reso["clyl"];
                            break;
                        case 2:
                            jxf += (decimal)reso["scjg"] * (decimal)reso["clyl"];
                            break;
                        default:
                            clf += (decimal)reso["scjg"] * (decimal)reso["clyl"];
                            break;
                    }
                }
                detail["rgf"] = decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
                detail["clf"] = decimal.Round(clf, 2, MidpointRounding.AwayFromZero);
                detail["jxf"] = decimal.Round(jxf, 2, MidpointRounding.AwayFromZero);
                // scjg is rebuilt from the three parts only when isrs is set; otherwise the row
                // keeps its own scjg and only the rgf, clf and jxf columns change.
                if ((bool)detail["isrs"])
                {
                    detail["scjg"] = (decimal)detail["rgf"] + (decimal)detail["clf"] + (decimal)detail["jxf"];
                }
            }
            else if ((byte)detail["clbz"] == 2)//机械行
            {
                // For a clbz 2 row, clbz 1 children feed rgf and clbz 3 children feed the clf
                // column. The local is named jxf, but the jxf column is never written here; its
                // stored value is still added into scjg.
                decimal rgf = 0, jxf = 0;
                foreach (DataRow reso in detail.GetChildRows("DetailResolve"))
                {
                    if ((byte)reso["clbz"] == 1)
                    {
                        rgf += (decimal)reso["scjg"] * (decimal)reso["clyl"];
                    }
                    else if ((byte)reso["clbz"] == 3)
                    {
                        jxf += (decimal)reso["scjg"] * (decimal)reso["clyl"];
                    }
                }
                detail["rgf"] = decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
                detail["clf"] = decimal.Round(jxf, 2, MidpointRounding.AwayFromZero);
                detail["scjg"] = (decimal)detail["rgf"] + (decimal)detail["clf"] + (decimal)detail["jxf"];
            }
            // CalcQuota returns at once when the Detail row has no QuotaDetail parent, so a
            // detached Detail row only updates itself.
            if (behindCalc)
            {
                CalcQuota(detail.GetParentRow("QuotaDetail"));
            }
        }

        private void CalcPrice(DataRow detail)
        {
            CalcPrice(detail, true);
        }

        /// <summary>
        /// 计算定额
        /// </summary>
        /// <param name="quota"></param>
        public void CalcQuota(DataRow quota)
        {
            // A null row is ignored. Otherwise the row's own totals come first, then the
            // adjustment pass, then the QuotaCalcCompleted event.
            if (quota != null)
            {
                CalcGeneralQuota(quota);
                if (!(bool)quota["tzxm"])//如果是一般项目,
                {
                    // A row without tzxm triggers a recalculation of every tzxm row whose tzxx
                    // list contains this zmid.
                    AdjustForQuotaChange((int)quota["zmid"]);//重新调整A类、C类定额
                }
                else
                {
                    // A tzxm row recomputes its own formula amounts from the rows listed in its
                    // tzxx.
                    CalcAdjustQuota(quota);//计算A类、C类定额
                }
                if (QuotaCalcCompleted != null)
                {
                    QuotaCalcCompleted(quota);
                }
            }
        }

        /// <summary>
        /// 计算一般定额(不包括A类、C类定额)
        /// </summary>
        /// <param name="quota"></param>
        private void CalcGeneralQuota(DataRow quota)
        {
            // A positive rgfc is moved onto the first Detail child with clbz 1 and iswz set, as a
            // unit rgf of rgfc / clyl rounded to 4 places. For example, rgfc 50 and clyl 2.5 give
            // rgf 20.0000; the loop below then adds 20 × 2.5 = 50 back into rgfSum.
            if ((decimal)quota["rgfc"] > 0)
            {
                DataRow clMain = null;
                foreach (DataRow detail in quota.GetChildRows("QuotaDetail"))
                {
                    if ((byte)detail["clbz"] == 1 && (bool)detail["iswz"])
                    {
                        clMain = detail;//参见91定额说明D.0.1
                        break;
                    }
                }
                // Without such a child, or when its clyl is zero, rgfc stays as it is and is added
                // to scrg below instead.
                if (clMain != null && (decimal)clMain["clyl"] != 0)
                {
                    clMain["rgf"] = decimal.Round((decimal)quota["rgfc"] / (decimal)clMain["clyl"], 
                        4, MidpointRounding.AwayFromZero);
                    quota["rgfc"] = 0;//参见91定额说明D.0.1
                }
            }

            decimal rgfSum = 0, clfSum = 0, jxfSum = 0, wcfSum = 0, zcfSum = 0,
                sbfSum = 0, gr = 0, rgjc = 0, jxjc = 0, rldljc = 0, jxrgjc = 0,
                jxrgf = 0, cljc = 0, zgj = 0;
            bool formulaChanged = false, tpChanged = false;
            string tp = "";


            // Only rows with an empty jsjs are summed here; rows with a formula in jsjs are
            // handled by CalcAdjustQuota.
            string sel = string.Format("zmid={0} And jsjs=''", quota["zmid"]);
            using (DataView dv = new DataView(Ds.Tables["Detail"], sel, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    decimal cljg = (decimal)drv["cljg"];
                    decimal scjg = (decimal)drv["scjg"];
                    decimal clyl = (decimal)drv["clyl"];
                    // feiy is the row's amount at scjg; price differences (the *jc sums) use scjg
                    // − cljg times clyl.
                    decimal feiy = scjg * clyl;
                    switch ((byte)drv["clbz"])
                    {
                        case 1:
                            // For an iswz row the base price is its rgf column, and a zero scjg
                            // falls back to that base, so the row still counts at the base price
                            // with no difference.
                            if ((bool)drv["iswz"])//如果是主材
                            {
                                cljg = (decimal)drv["rgf"];
                                if (scjg == 0)
                                {
                                    scjg = cljg;
                                }
                                feiy = scjg * clyl;
                            }
                            rgfSum += feiy;
                            gr += clyl;
                            rgjc += (scjg - cljg) * clyl;
                            break;
                        case 2:
                            jxfSum += feiy;
                            jxjc += (scjg - cljg) * clyl;
                            if ((bool)drv["isrs"])
                            {
                                // For a clbz 2 row with isrs set, GoDeepJx returns per-unit
                                // breakdowns from its resolve rows, which are scaled here by this
                                // row's clyl.
                                DetailDataExtract jdd = GoDeepJx(drv.Row);
                                zcfSum += jdd.zcf * clyl;
                                zgj += jdd.zgj * clyl;
                                rldljc += jdd.rldljc * clyl;
                                jxrgjc += jdd.jxrgjc * clyl;
                                jxrgf += jdd.jxrgf * clyl;
                            }
                            break;
                        case 3:
                            clfSum += feiy;
                            if ((bool)drv["iszc"])
                            {
                                zcfSum += feiy;
                            }
                            if ((bool)drv["iszg"])
                            {
                                zgj += feiy;
                            }
                            if (scjg != cljg)
                            {
                                cljc += (scjg - cljg) * clyl;
                            }
                            break;
                        case 4:
                            if ((bool)drv["isrs"])
                            {
                                // A clbz 4 row with isrs set contributes its already rolled-up
                                // rgf, clf and jxf columns; GoDeepBcp adds the finer breakdowns,
                                // all scaled by clyl.
                                rgfSum += (decimal)drv["rgf"] * clyl;
                                clfSum += (decimal)drv["clf"] * clyl;
                                jxfSum += (decimal)drv["jxf"] * clyl;
                                DetailDataExtract bdd = GoDeepBcp(drv.Row);
                                zcfSum += bdd.zcf * clyl;
                                zgj += bdd.zgj * clyl;
                                gr += bdd.gr * clyl;
                                rgjc += bdd.rgjc * clyl;
                                cljc += bdd.cljc * clyl;
                                jxjc += bdd.jxjc * clyl;
                                rldljc += bdd.rldljc * clyl;
                                jxrgjc += bdd.jxrgjc * clyl;
                                jxrgf += bdd.jxrgf * clyl;
                            }
                            else
                            {
                                // A clbz 4 row without isrs is summed like a plain clbz 3 row.
                                clfSum += feiy;
                                if ((bool)drv["iszc"])
                                {
                                    zcfSum += feiy;
                                }
                                if ((bool)drv["iszg"])
                                {
                                    zgj += feiy;
                                }
                                if (scjg != cljg)
                                {
                                    cljc += (scjg - cljg) * clyl;
                                }
                            }
                            break;
                        case 5:
                            clfSum += feiy;
                            wcfSum += feiy;
                            if ((bool)drv["iszc"])
                            {
                                zcfSum += feiy;
                            }
                            if ((bool)drv["iszg"])
                            {
                                zgj += feiy;
                            }
                            if (scjg != cljg)
                            {
                                cljc += (scjg - cljg) * clyl;
                            }
                            break;
                        case 6:
                            clfSum += feiy;
                            sbfSum += feiy;
                            if ((bool)drv["iszc"])
                            {
                                zcfSum += feiy;
                            }
                            if ((bool)drv["iszg"])
                            {
                                zgj += feiy;
                            }
                            if (scjg != cljg)
                            {
                                cljc += (scjg - cljg) * clyl;
                            }
                            break;
                    }
                    // blog keeps the original values in the ten-field layout: index 5 is the
                    // original clyl and index 0 the original clbh. A non-empty blog with fewer
                    // than six fields makes the indexing throw.
                    string s = (string)drv["blog"];
                    if (s != "")
                    {
                        string[] sb = s.Split(';');
                        // A clyl that differs from the original by more than 0.0001 counts as a
                        // formula change and later gives the "调" suffix.
                        if (Math.Abs((decimal)drv["clyl"] - Convert.ToDecimal(sb[5])) > 0.0001m)
                        {
                            formulaChanged = true;
                        }
                        if ((string)drv["clbh"] != Convert.ToString(sb[0]))
                        {
                            tpChanged = true;
                            // Each substituted row adds its non-empty tpbh to tp, joined by "/" in
                            // view order.
                            if ((string)drv["tpbh"] != "")
                            {
                                tp += (tp == "" ? "" : "/") + (string)drv["tpbh"];
                            }
                        }
                    }
                }
            }
            decimal rgxs = (decimal)quota["rgxs"];
            decimal clxs = (decimal)quota["clxs"];
            decimal jxxs = (decimal)quota["jxxs"];
            // QuotaColumn_Changed is detached while the computed columns are written, so writing
            // them does not fire it; it is attached again once the writes are done.
            Ds.Tables["Quota"].ColumnChanged -= QuotaColumn_Changed;
            // Each total is the coefficient times the raw sum, plus the matching rgfc, clfc or
            // jxfc for the three main totals. For example, rgfSum 100, rgfc 0 and rgxs 1.1 give
            // scrg 110.00. gr alone is rounded to 4 places.
            quota["scrg"] = decimal.Round((rgfSum + (decimal)quota["rgfc"]) * rgxs, 2, MidpointRounding.AwayFromZero);
            quota["sccl"] = decimal.Round((clfSum + (decimal)quota["clfc"]) * clxs, 2, MidpointRounding.AwayFromZero);
            quota["scjx"] = decimal.Round((jxfSum + (decimal)quota["jxfc"]) * jxxs, 2, MidpointRounding.AwayFromZero);
            quota["wcf"] = decimal.Round(wcfSum * clxs, 2, MidpointRounding.AwayFromZero);
            quota["sbf"] = decimal.Round(sbfSum * clxs, 2, MidpointRounding.AwayFromZero);
            quota["zcf"] = decimal.Round(zcfSum * clxs, 2, MidpointRounding.AwayFromZero);
            quota["zgj"] = decimal.Round(zgj * clxs, 2, MidpointRounding.AwayFromZero);
            quota["gr"] = decimal.Round(gr * rgxs, 4, MidpointRounding.AwayFromZero);
            quota["rgjc"] = decimal.Round(rgjc * rgxs, 2, MidpointRounding.AwayFromZero);
            quota["cljc"] = decimal.Round(cljc * clxs, 2, MidpointRounding.AwayFromZero);
            quota["jxjc"] = decimal.Round(jxjc * jxxs, 2, MidpointRounding.AwayFromZero);
            quota["rldljc"] = decimal.Round(rldljc * jxxs, 2, MidpointRounding.AwayFromZero);
            quota["jxrgjc"] = decimal.Round(jxrgjc * jxxs, 2, MidpointRounding.AwayFromZero);
            quota["jxrgf"] = decimal.Round(jxrgf * jxxs, 2, MidpointRounding.AwayFromZero);

            Ds.Tables["Quota"].ColumnChanged += QuotaColumn_Changed;

            // A sample label: rows with tpbh "A" and "B" and rgxs 1.1 give tp "换A/B/人工×1.1".
            if (tp != "")//如有发生换材，需更改定额编号
            {
                tp = "换" + tp;
            }
            // Any coefficient other than 1 also counts as a formula change, even if no clyl
            // changed.
            if (rgxs != 1 || clxs != 1 || jxxs != 1)//如有发生系数，需更改定额编号
            {
                formulaChanged = true;
                if (rgxs != 1)
                {
                    tp += (tp == "" ? "" : "/") + string.Format("人工×{0}", rgxs);
                }
                if (clxs != 1)
                {
                    tp += (tp == "" ? "" : "/") + string.Format("材料×{0}", clxs);
                }
                if (jxxs != 1)
                {
                    tp += (tp == "" ? "" : "/") + string.Format("机械×{0}", jxxs);
                }
            }
            string bh = (string)quota["bh"];
            // One trailing "换" or "调" is removed and written back first, so repeated runs do not
            // stack suffixes, and the suffix disappears once no change remains.
            if (bh.EndsWith("换") || bh.EndsWith("调"))
            {
                bh = bh.Substring(0, bh.Length - 1);
                quota["bh"] = bh;
            }
            // A bh of "B" in either case never gets a suffix; for other codes a substitution takes
            // precedence over a formula change.
            if (bh.ToUpper() != "B")
            {
                if (tpChanged)
                {
                    quota["bh"] = bh + "换";
                }
                else if (formulaChanged)
                {
                    quota["bh"] = bh + "调";
                }
            }
            string mc = (string)quota["mc"];
            // Any text from the first "[" on is dropped before the new tp is appended. For
            // example, mc "X [换A]" with an empty tp becomes "X".
            if (mc.Contains("["))
            {
                mc = mc.Substring(0, mc.IndexOf("[")).Trim();
            }
            if (tp != "")
            {
                quota["mc"] = mc + "[" + tp + "]";
            }
            else
            {
                quota["mc"] = mc;
            }
            // CalcCost runs last, after the rounded totals, bh and mc have been written.
            CalcCost(quota);
        }

        /// <summary>
        /// 获取补充机械详细
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        private DetailDataExtract GoDeepBcp(DataRow detail)
        {
            // Builds per-unit breakdowns for a clbz 4 Detail row. rgf, clf and jxf are not summed
            // here because the caller takes them from the row's own columns.
            DetailDataExtract bdd = new DetailDataExtract();
            foreach (DataRow reso in detail.GetChildRows("DetailResolve"))
            {
                decimal cljg = (decimal)reso["cljg"];
                decimal scjg = (decimal)reso["scjg"];
                decimal clyl = (decimal)reso["clyl"];
                decimal feiy = scjg * clyl;
                switch ((byte)reso["clbz"])
                {
                    case 1:
                        bdd.gr += clyl;
                        bdd.rgjc += (scjg - cljg) * clyl;
                        break;
                    case 2:
                        bdd.jxjc += (scjg - cljg) * clyl;
                        if ((bool)reso["isrs"])
                        {
                            foreach (DataRow again in reso.GetChildRows("ResolveAgain"))
                            {
                                // ResolveAgain amounts are multiplied by the clyl of their resolve
                                // row, so they are per unit of the Detail row. For example, scjg
                                // 5, clyl 2 and resolve clyl 3 give 30.
                                feiy = (decimal)again["scjg"] * (decimal)again["clyl"] * clyl;
                                if ((byte)again["clbz"] == 3)
                                {
                                    if ((bool)again["iszc"])
                                    {
                                        bdd.zcf += feiy;
                                    }
                                    if ((bool)again["iszg"])
                                    {
                                        bdd.zgj += feiy;
                                    }
                                    // Only clbz 3 and clbz 1 rows under a clbz 2 resolve row are
                                    // counted; other ResolveAgain rows add nothing.
                                    bdd.rldljc += ((decimal)again["scjg"] - (decimal)again["cljg"]) * (decimal)again["clyl"] * clyl;
                                }
                                else if ((byte)again["clbz"] == 1)
                                {
                                    bdd.jxrgf += feiy;
                                    bdd.jxrgjc += ((decimal)again["scjg"] - (decimal)again["cljg"]) * (decimal)again["clyl"] * clyl;
                                }
                            }
                        }
                        break;
                    case 4:
                        // With isrs set only the ResolveAgain children are counted and the resolve
                        // row's own amount is skipped, which avoids counting the same cost twice.
                        if ((bool)reso["isrs"])
                        {
                            foreach (DataRow again in reso.GetChildRows("ResolveAgain"))
                            {
                                feiy = (decimal)again["scjg"] * (decimal)again["clyl"] * clyl;
                                if ((bool)again["iszc"])
                                {
                                    bdd.zcf += feiy;
                                }
                                if ((bool)again["iszg"])
                                {
                                    bdd.zgj += feiy;
                                }
                                if ((decimal)again["scjg"] != (decimal)again["cljg"])
                                {
                                    bdd.cljc += ((decimal)again["scjg"] - (decimal)again["cljg"]) * (decimal)again["clyl"] * clyl;
                                }
                            }
                        }
                        else
                        {
                            if ((bool)reso["iszc"])
                            {
                                bdd.zcf += feiy;
                            }
                            if ((bool)reso["iszg"])
                            {
                                bdd.zgj += feiy;
                            }
                            if (scjg != cljg)
                            {
                                bdd.cljc += (scjg - cljg) * clyl;
                            }
                        }
                        break;
                    case 3:
                    // clbz 3, 5 and 6 resolve rows are treated alike: only zcf, zgj and the price
                    // difference are collected.
                    case 5:
                    case 6:
                        if ((bool)reso["iszc"])
                        {
                            bdd.zcf += feiy;
                        }
                        if ((bool)reso["iszg"])
                        {
                            bdd.zgj += feiy;
                        }
                        if (scjg != cljg)
                        {
                            bdd.cljc += (scjg - cljg) * clyl;
                        }
                        break;
                }
            }
            return bdd;
        }

        /// <summary>
        /// 获取机械详细
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        private DetailDataExtract GoDeepJx(DataRow detail)
        {
            // Only clbz 3 and clbz 1 resolve rows contribute, to zcf, zgj and rldljc, or to jxrgf
            // and jxrgjc. Any other clbz is ignored.
            DetailDataExtract jdd = new DetailDataExtract();
            foreach (DataRow reso in detail.GetChildRows("DetailResolve"))
            {
                decimal cljg = (decimal)reso["cljg"];
                decimal scjg = (decimal)reso["scjg"];
                decimal clyl = (decimal)reso["clyl"];
                decimal feiy = scjg * clyl;
                if ((byte)reso["clbz"] == 3)
                {
                    if ((bool)reso["iszc"])
                    {
                        jdd.zcf += feiy;
                    }
                    if ((bool)reso["iszg"])
                    {
                        jdd.zgj += feiy;
                    }
                    jdd.rldljc += (scjg - cljg) * clyl;
                }
                else if ((byte)reso["clbz"] == 1)
                {
                    jdd.jxrgf += feiy;
                    jdd.jxrgjc += (scjg - cljg) * clyl;
                }
            }
            return jdd;
        }

        /// <summary>
        /// 计算调整定额
        /// </summary>
        /// <param name="adjust"></param>
        private void CalcAdjustQuota(DataRow adjust)
        {
            decimal rgfSum = 0, clfSum = 0, zcfSum = 0, jxColumnSum = 0;
            // A one-row scratch table lets the jsjs text run as a DataColumn expression over named
            // sums. Zero is always 0 and serves as the fallback expression.
            DataTable table = new DataTable();
            DataColumn dc = table.Columns.Add("Formula", typeof(decimal));
            table.Columns.Add("人工费", typeof(decimal));
            table.Columns.Add("材料费", typeof(decimal));
            table.Columns.Add("机械费", typeof(decimal));
            table.Columns.Add("吊装机械费", typeof(decimal));
            table.Columns.Add("垂直机械费", typeof(decimal));
            table.Columns.Add("其它机械费", typeof(decimal));
            table.Columns.Add("Zero", typeof(decimal));
            DataRow row = table.Rows.Add(0, 0, 0, 0, 0, 0, 0, 0);

            // The item must be present in QuotaInfoDictionary, or the indexer throws. Jxjx is a
            // comma list of zmlb values; with a comma added on both sides, Contains matches whole entries.
            QuotaInfo qi = QuotaLib.QuotaInfoDictionary[(string)adjust["dedh"]];
            string jxColumn = qi.Jxjx;
            if (jxColumn.Length > 0)
            {
                jxColumn = "," + jxColumn + ",";
            }

            // tzxx is a comma list of zmid values; empty entries, for example from a trailing
            // comma, are skipped. Any other text that is not an integer makes Convert.ToInt32
            // throw.
            string[] zmids = adjust["tzxx"].ToString().Split(',');
            foreach (string id in zmids)
            {
                if (!string.IsNullOrEmpty(id))
                {
                    int zmid = Convert.ToInt32(id);
                    // Find searches the Quota table by its primary key. A listed row counts only
                    // if it still exists, has no tzxm, and has the same dedh and chao as this row.
                    DataRow quotaRow = ds.Tables["Quota"].Rows.Find(zmid);
                    if (quotaRow != null && quotaRow.RowState != DataRowState.Deleted &&
                            !(bool)quotaRow["tzxm"] && (string)quotaRow["dedh"] == (string)adjust["dedh"] &&
                                (byte)quotaRow["chao"] == (byte)adjust["chao"])
                    {
                        decimal gcyl = (decimal)quotaRow["gcyl"];
                        decimal feiy = (decimal)quotaRow["jxf"] * gcyl;
                        rgfSum += (decimal)quotaRow["rgf"] * gcyl;
                        clfSum += (decimal)quotaRow["clf"] * gcyl;
                        // Despite its name, zcfSum holds the jxf × gcyl total, which becomes 机械费.
                        // The part whose zmlb is listed in Jxjx goes into both 吊装机械费 and 垂直机械费.
                        zcfSum += feiy;
                        if (jxColumn.Contains("," + quotaRow["zmlb"] + ","))
                        {
                            jxColumnSum += feiy;
                        }
                    }
                }
            }

            row["人工费"] = rgfSum;
            row["材料费"] = clfSum;
            row["机械费"] = zcfSum;
            row["吊装机械费"] = jxColumnSum;
            row["垂直机械费"] = jxColumnSum;
            row["其它机械费"] = zcfSum - jxColumnSum;
            // The sums are reset so they can collect the formula results below.
            rgfSum = 0;
            clfSum = 0;
            decimal jxf = 0;
            string sel = string.Format("zmid={0} And jsjs<>''", adjust["zmid"]);
            using (DataView dv = new DataView(Ds.Tables["Detail"], sel, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    //开始计算调整项目
                    try
                    {
                        // Setting Expression recomputes Formula on the single row. An expression
                        // that fails to parse falls back to Zero, so that row adds 0.
                        dc.Expression = (string)drv["jsjs"];
                    }
                    catch
                    {
                        dc.Expression = "Zero";
                    }
                    if (!Convert.IsDBNull(row["Formula"]))
                    {
                        // The evaluated value is treated as a percentage of clyl. For example, 人工费
                        // 1000 with clyl 5 gives 50, which goes to rgfSum for clbz 1, to jxf for
                        // clbz 2, and to clfSum otherwise.
                        decimal sj = (decimal)row["Formula"] * (decimal)drv["clyl"] / 100;
                        switch ((byte)drv["clbz"])
                        {
                            case 1:
                                rgfSum += sj;
                                break;
                            case 2:
                                jxf += sj;
                                break;
                            default:
                                clfSum += sj;
                                break;
                        }
                    }
                }
                // The three formula totals are handed to CalcCostForAdjust only after every
                // formula row has been evaluated.
                CalcCostForAdjust(adjust, rgfSum, clfSum, jxf);
            }
        }

        /// <summary>
        /// 在定额子目变化后重新检查调整项目
        /// </summary>
        /// <param name="changedZmid"></param>
        private void AdjustForQuotaChange(int changedZmid)
        {
            using (DataView dv = new DataView(ds.Tables["Quota"],
                        "tzxm=true", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    // Each row with tzxm set is checked against its tzxx list. Array.IndexOf needs
                    // an exact string match, so "3,12,15" contains 12 but " 12" would not match.
                    string[] zmids = drv["tzxx"].ToString().Split(',');
                    int i = 0;
                    // With a changedZmid of zero or less, i stays 0, so every row with tzxm set is
                    // recalculated.
                    if (changedZmid > 0)
                    {
                        i = Array.IndexOf(zmids, changedZmid.ToString());
                    }
                    if (i > -1)//改变的定额是调整的子项,则个性化
                    {
                        // CalcGeneralQuota runs before CalcAdjustQuota so the row's ordinary
                        // totals are current when its adjustment is computed.
                        CalcGeneralQuota(drv.Row);
                        CalcAdjustQuota(drv.Row);
                    }
                }
            }
        }
    }
}
