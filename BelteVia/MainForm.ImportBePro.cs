/*
 * Copies an enterprise-quota project held in a DataSet into a LeDoc budget document and handles
 * the main form's menu commands. Per-row methods (info, unit, list, quota, detail, resolve) each
 * copy one source row into a destination row the caller passes in. ImportBeProDetail derives
 * prices from the resolve rows already attached under the destination's DetailResolve relation,
 * and ImportBeProResolve expands clbz 2 and 4 items from the quota library. Whole-table passes
 * write Combine scjg values back into the source Detail and Resolve tables, append extra materials
 * and equipment, rebuild measure items from the cost table, and remap old zmid values through an
 * old-to-new dictionary. The menu handlers forward to Run_ methods, Close, LayoutMdi or the about
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Linq;
using TelneLix;

namespace BelteVia
{
    internal partial class MainForm : Form
    {
        #region 导入工程

        /// <summary>导入企业定额工程（基价）</summary>
        /// <param name="ds">企业定额工程</param>
        private void ImportBeProFeedbackPrice(DataSet ds)
        {
            //合并至清单
            using (DataView dvDetail = new DataView(ds.Tables["Detail"], "", "dtid", DataViewRowState.CurrentRows))
            using (DataView dvResolve = new DataView(ds.Tables["Resolve"], "", "rsid", DataViewRowState.CurrentRows))
            using (DataView dvCombine = new DataView(ds.Tables["Combine"], "clbz > 0 And scjg <> cljg", "", DataViewRowState.CurrentRows))
            {
                // The view keeps only Combine rows with clbz > 0 whose scjg differs from cljg.
                // Each blog field is a comma-separated list of entries, and only the text before
                // the colon in each entry is used.
                foreach (DataRowView drv in dvCombine)
                {
                    decimal scjg = (decimal)drv["scjg"];
                    string[] blog = ((string)drv["blog"]).Split(',');
                    foreach (string str in blog)
                    {
                        string[] _blog = str.Split(':');
                        string[] id = _blog[0].Split('.');
                        // The number after the first dot is a signed id. A positive value searches
                        // Detail, sorted on dtid; zero or a negative value searches Resolve,
                        // sorted on rsid, with the sign dropped. For example, "x.-12:..." looks up
                        // rsid 12. An entry with no dot or a non-numeric id throws.
                        int ID = Convert.ToInt32(id[1]);
                        DataView dvBlog = ID > 0 ? dvDetail : dvResolve;
                        int index = dvBlog.Find(Math.Abs(ID));
                        // Ids that are not found are skipped silently. A found row takes the
                        // Combine row's scjg, and cljg is left unchanged.
                        if (index > -1) { dvBlog[index]["scjg"] = scjg; }
                    }
                }
            }
        }

        /// <summary>导入企业定额工程（资源）-附加、补充</summary>
        /// <param name="ds">企业定额工程</param>
        /// <param name="ledoc">预算文件</param>
        /// <param name="fbid">分部编号</param>
        private void ImportBeProAddition(DataSet ds, LeDoc ledoc, int fbid)
        {
            //添加单位工程“材料或设备差价”
            DataRow drSeparate = ledoc.AddSeparate(fbid);
            // Every list added below hangs under this unit. If none is added, the unit is deleted
            // again at the end, so this name only shows when at least one section had rows.
            drSeparate["mc"] = "添加的材料或设备";
            //工料机分析表中附加定项材料
            int qdid = 0;
            // Combine rows with clbz = 0 become quotas under one shared list, and each quota gets
            // a single detail row.
            using (DataView dvCombine = new DataView(ds.Tables["Combine"], "clbz = 0", "", DataViewRowState.CurrentRows))
            {
                if (dvCombine.Count > 0)
                {
                    // The list is created only when there are rows. Otherwise qdid stays 0, and
                    // that 0 is what the next section passes to AddList.
                    DataRow drList = ledoc.AddList(0, (int)drSeparate["fbid"]);
                    drList["mc"] = "工料机分析表中附加材料";
                    drList["dw"] = "项";
                    drList["gcyl"] = 1;
                    // qdid is carried forward, so the Other and Sbb sections pass the most
                    // recently created list id, or 0, as AddList's first argument.
                    qdid = (int)drList["qdid"];
                }
                //插入所需数据
                int zmid = 0;
                foreach (DataRowView drv in dvCombine)
                {
                    // Quotas are chained: each AddQuota call receives the previous quota's zmid (0
                    // for the first), and the returned zmid feeds the next call.
                    DataRow drQuota = ledoc.AddQuota(zmid, qdid);
                    zmid = (int)drQuota["zmid"];
                    drQuota["mc"] = drv["clmc"];
                    drQuota["dw"] = drv["cldw"];
                    drQuota["gcyl"] = drv["clyl"];
                    DataRow drDetail = ledoc.AddDetail(drQuota, false);
                    drDetail["clmc"] = drv["clmc"];
                    drDetail["cldw"] = drv["cldw"];
                    // Only the price difference is stored. For example, scjg 12.50 with cljg 10.00
                    // gives 2.50. The detail's clyl is fixed at 1, and the quantity sits on the
                    // quota's gcyl.
                    drDetail["scjg"] = (decimal)drv["scjg"] - (decimal)drv["cljg"];
                    drDetail["clyl"] = 1;
                }
            }
            //已有件中添加的材料
            using (DataView dvOther = new DataView(ds.Tables["Other"], "zmid = 0", "xh", DataViewRowState.CurrentRows))
            {
                // Only Other rows with zmid = 0, ordered by xh, are handled here. Rows with a
                // positive zmid are attached to existing quotas by TakebackRelatedOther.
                if (dvOther.Count > 0)
                {
                    // Here qdid is either the Combine list's id or 0 when that section was empty.
                    DataRow drList = ledoc.AddList(qdid, (int)drSeparate["fbid"]);
                    drList["mc"] = "其它材料表中添加的材料";
                    drList["dw"] = "项";
                    drList["gcyl"] = 1;
                    qdid = (int)drList["qdid"];
                }
                //插入所需数据
                int zmid = 0;
                foreach (DataRowView drv in dvOther)
                {
                    DataRow drQuota = ledoc.AddQuota(zmid, qdid);
                    zmid = (int)drQuota["zmid"];
                    drQuota["mc"] = drv["clmc"];
                    drQuota["dw"] = drv["cldw"];
                    drQuota["gcyl"] = drv["clyl"];
                    DataRow drDetail = ledoc.AddDetail(drQuota, false);
                    drDetail["clmc"] = drv["clmc"];
                    drDetail["cldw"] = drv["cldw"];
                    // Unlike the Combine section, the full cljg becomes scjg rather than a
                    // difference.
                    drDetail["scjg"] = drv["cljg"];
                    drDetail["clyl"] = 1;
                }
            }
            //设备明细表中添加的设备
            using (DataView dvSbb = new DataView(ds.Tables["Sbb"], "", "xh", DataViewRowState.CurrentRows))
            {
                // Every Sbb row is taken, with no filter, ordered by xh, and mapped the same way
                // as Other rows.
                if (dvSbb.Count > 0)
                {
                    DataRow drList = ledoc.AddList(qdid, (int)drSeparate["fbid"]);
                    drList["mc"] = "设备明细";
                    drList["dw"] = "项";
                    drList["gcyl"] = 1;
                    qdid = (int)drList["qdid"];
                }
                //插入所需数据
                int zmid = 0;
                foreach (DataRowView drv in dvSbb)
                {
                    DataRow drQuota = ledoc.AddQuota(zmid, qdid);
                    zmid = (int)drQuota["zmid"];
                    drQuota["mc"] = drv["clmc"];
                    drQuota["dw"] = drv["cldw"];
                    drQuota["gcyl"] = drv["clyl"];
                    DataRow drDetail = ledoc.AddDetail(drQuota, false);
                    drDetail["clmc"] = drv["clmc"];
                    drDetail["cldw"] = drv["cldw"];
                    drDetail["scjg"] = drv["cljg"];
                    drDetail["clyl"] = 1;
                }
            }
            //兼容性检查：删除单位工程“材料或设备差价”
            if (drSeparate.GetChildRows("SeparateList").Length == 0) { drSeparate.Delete(); }
        }

        #region 综合取费项目
        /// <summary>枚举费用目录节点</summary>
        /// <param name="parent">费用目录节点</param>
        /// <param name="haveccns">已经定义的费用目录节点</param>
        private void ImportBeProEnumerateCostCatalogueNode(TelneLix.CostCatalogueNode parent, List<TelneLix.CostCatalogueNode> haveccns)
        {
            // This is a depth-first, pre-order walk. Each descendant with Have set is appended
            // before its own children, and the starting node itself is never tested.
            foreach (TelneLix.CostCatalogueNode node in parent.Nodes)
            {
                if (node.Have) { haveccns.Add(node); }
                ImportBeProEnumerateCostCatalogueNode(node, haveccns);
            }
        }
        #endregion

        /// <summary>导入工程信息</summary>
        /// <param name="_info">企业定额工程</param>
        /// <param name="ledoc">预算文件</param>
        private void ImportBeProInfo(DataRow _info, LeDoc ledoc)
        {
            //工程信息（变更后）
            ledoc.Gcmc = (string)_info["gcmc"];
            // Direct casts throw InvalidCastException on DBNull or on a column of another type.
            // jzmj alone goes through Convert.ToDecimal and so accepts any numeric type.
            ledoc.Bdbh = (string)_info["gcbh"];
            ledoc.Zybh = (byte)_info["zybh"];
            ledoc.Dedh = (string)_info["dedh"];
            ledoc.Zrdw = (bool)_info["zrdw"];	//区分总预算和施工图
            ledoc.Isss = (bool)_info["isss"];	//含税工程
            ledoc.Istd = (bool)_info["istd"];
            ledoc.Hlws = (byte)_info["hlws"];
            ledoc.Zbmc = (string)_info["zbmc"];
            ledoc.Jzmj = Convert.ToDecimal(_info["jzmj"]);
            ledoc.Zbdw = (string)_info["zbdw"];
            ledoc.Zjqz = (bool)_info["zjqz"];
            ledoc.Jsdw = (string)_info["jsdw"];
            ledoc.Sgqy = (string)_info["sgqy"];
            ledoc.Zjzx = (string)_info["bzdw"];
            ledoc.Zjs = (string)_info["bzrn"];
            ledoc.Zgzh = (string)_info["bzzh"];
            ledoc.Bzrq = (DateTime)_info["bzrq"];
            ledoc.Fhr = (string)_info["shrn"];
            ledoc.Fhrq = (DateTime)_info["shrq"];

            //专业代号/清单库（缺省时）
            int v = Convert.ToInt32(ledoc.Dedh.Substring(2));
            if (v != 17)	//房屋修缮除外
            {
                // When v is 17, neither Qdk nor Zydh is touched. Any other v sets Qdk, but Zydh
                // changes only for 16, 11 and 10; every other value keeps the Zydh already held.
                ledoc.Qdk = "LN2008";
                switch (v)
                {
                    case 16:	//仿古复建
                        ledoc.Zydh = 3;
                        break;
                    case 11:	//绿化工程
                        ledoc.Zydh = 2;
                        break;
                    case 10:	//建筑工程
                        ledoc.Zydh = 1;
                        break;
                }
            }
        }

        /// <summary>导入单位工程</summary>
        /// <param name="_separate">企业定额工程的单位工程</param>
        /// <param name="separate">预算文件的单位工程</param>
        private void ImportBeProSeparate(DataRowView _separate, DataRow separate)
        {
            // A DBNull mc or bz becomes an empty string. hzfx is cast directly, so a null there
            // throws.
            separate["mc"] = _separate["mc"] is DBNull ? "" : _separate["mc"];
            separate["beiz"] = _separate["bz"] is DBNull ? "" : _separate["bz"];
            string hzfx = (string)_separate["hzfx"];
            if (hzfx == "措施费C")  //措施费C变为特征项目
            {
                separate["tzxm"] = true;
            }
            // The two checks are independent: a "措施费C" value is flagged via tzxm but does not
            // start with "#", so it does not reach bh.
            if (hzfx.StartsWith("#")) //综合费用项目
            {
                separate["bh"] = hzfx;
            }
        }

        /// <summary>导入清单分项</summary>
        /// <param name="_quota">企业定额工程的定额</param>
        /// <param name="list">预算文件的清单</param>
        private void ImportBeProList(DataRowView _quota, DataRow list, TelneLix.ListBase listBase, LeDoc ledoc)
        {
            // An empty bm falls back to a code chosen by Zybh; for example, Zybh 2 gives "CB". A
            // Zybh above 4 throws IndexOutOfRangeException.
            string bm = (string)_quota["bm"];
            if (bm == "")
            {
                string[] CodeZyxs = { "AB", "BB", "CB", "DB", "EB" };
                bm = CodeZyxs[ledoc.Zybh];
            }

            string bh = bm;
            // If the list base knows bm, bh comes from WithLsh and gcnr is copied. Otherwise bh
            // stays equal to bm, while qdbm always keeps the plain code.
            TelneLix.ListItem li = listBase.ListItem(-1, bm);
            if (li != null)
            {
                bh = ledoc.WithLsh(li, list);
                list["gcnr"] = li.Gcnr;
            }
            list["bh"] = bh;
            list["mc"] = _quota["mc"];
            list["dw"] = _quota["dw"];
            // Rows flagged tzxm get gcyl 1 whatever their dorletor value; other rows take
            // dorletor.
            list["gcyl"] = (bool)_quota["tzxm"] ? 1 : _quota["dorletor"];
            list["qdbm"] = bm;
        }

        /// <summary>导入定额分项</summary>
        /// <param name="_quota">企业定额工程的定额</param>
        /// <param name="quota">预算文件的定额</param>
        private void ImportBeProQuota(DataRowView _quota, DataRow quota)
        {
            // This is a straight column copy. Only bz and tzxx map DBNull to an empty string;
            // every other DBNull is written through as is.
            quota["dedh"] = _quota["dedh"];
            quota["bh"] = _quota["debh"];
            quota["mc"] = _quota["mc"];
            quota["dw"] = _quota["dw"];
            quota["gcyl"] = _quota["dorletor"];
            quota["beiz"] = _quota["bz"] is DBNull ? "" : _quota["bz"];
            quota["rgfc"] = _quota["rgfc"];
            quota["clfc"] = _quota["clfc"];
            quota["jxfc"] = _quota["jxfc"];
            quota["rgxs"] = _quota["rgxs"];
            quota["clxs"] = _quota["clxs"];
            quota["jxxs"] = _quota["jxxs"];
            quota["zmlb"] = _quota["zmlb"];
            quota["csxm"] = _quota["csxm"];
            quota["tzxm"] = _quota["tzxm"];
            quota["tzxx"] = _quota["tzxx"] is DBNull ? "" : _quota["tzxx"];
            quota["deid"] = _quota["deid"];
            quota["mlid"] = _quota["mlid"];
            quota["chao"] = _quota["chao"];
            quota["xjws"] = _quota["xjws"];
        }

        #region 定额构成明细
        /// <summary>导入定额构成明细</summary>
        /// <param name="_detail">企业定额工程的定额构成明细</param>
        /// <param name="detail">预算文件的定额构成明细</param>
        private void ImportBeProDetail(DataRowView _detail, DataRow detail)
        {
            // A zero scjg falls back to cljg, so an unpriced source row starts with scjg equal to
            // cljg.
            decimal cljg = Convert.ToDecimal(_detail["cljg"]);
            decimal scjg = Convert.ToDecimal(_detail["scjg"]);
            if (scjg == 0) { scjg = cljg; }

            decimal clyl = Convert.ToDecimal(_detail["clyl"]);

            detail["clbh"] = _detail["clbh"];
            detail["clmc"] = _detail["clmc"];
            detail["cldw"] = _detail["cldw"];
            detail["cljg"] = cljg;
            detail["scjg"] = scjg;
            detail["jsjs"] = _detail["jsjs"];
            detail["clyl"] = clyl;
            detail["clbz"] = _detail["clbz"];
            detail["iswz"] = _detail["iswz"];
            detail["isrs"] = _detail["isrs"];
            detail["iszc"] = _detail["iszc"];
            detail["rgf"] = _detail["rgf"];
            detail["clf"] = _detail["clf"];
            detail["jxf"] = _detail["jxf"];
            detail["tpbh"] = _detail["tpbh"];
            // blog is a semicolon-joined record of ten fields, with cljg, rgf, clf and jxf written
            // to two decimals. It is rebuilt below when clbz is 2, or when clbz is 4 with isrs
            // set.
            detail["blog"] = string.Format("{0};{1};{2};{3:F2};{4};{5};{6};{7:F2};{8:F2};{9:F2}"
                , detail["clbh"], detail["clmc"], detail["cldw"], cljg, detail["jsjs"], clyl, detail["clbz"]
                , detail["rgf"], detail["clf"], detail["jxf"]);

            //计算相关数据
            if ((byte)detail["clbz"] == 2)	//混合费用项目
            {
                // For clbz 2, the child resolve rows are split by their own clbz. Children with
                // clbz 1 sum into the j pair, children with clbz 3 sum into the c1 pair, and any
                // other clbz is ignored. A child with zero scjg counts at its cljg.
                decimal cljgj = 0, cljgc1 = 0, scjgj = 0, scjgc1 = 0;
                foreach (DataRow dr in detail.GetChildRows("DetailResolve"))
                {
                    decimal _clyl = Convert.ToDecimal(dr["clyl"]);
                    decimal _cljg = Convert.ToDecimal(dr["cljg"]);
                    decimal _scjg = Convert.ToDecimal(dr["scjg"]);
                    if (_scjg == 0) { _scjg = _cljg; }
                    switch ((byte)dr["clbz"])
                    {
                        case 1:
                            cljgj += _cljg * _clyl;
                            scjgj += _scjg * _clyl;
                            break;
                        case 3:
                            cljgc1 += _cljg * _clyl;
                            scjgc1 += _scjg * _clyl;
                            break;
                    }
                }
                // Each sum is rounded to two places once, after all children are added.
                // AwayFromZero makes 1.005 become 1.01.
                cljgj = decimal.Round(cljgj, 2, MidpointRounding.AwayFromZero);
                cljgc1 = decimal.Round(cljgc1, 2, MidpointRounding.AwayFromZero);
                // The residual is the part of cljg not covered by the two groups. For example,
                // cljg 100.00 with cljgj 30.00 and cljgc1 50.00 gives 20.00, which stays at cljg
                // price in jxf and in scjg.
                decimal cljgj2 = cljg - cljgj - cljgc1;
                scjgj = decimal.Round(scjgj, 2, MidpointRounding.AwayFromZero);
                scjgc1 = decimal.Round(scjgc1, 2, MidpointRounding.AwayFromZero);

                detail["rgf"] = scjgj;
                detail["clf"] = scjgc1;
                detail["jxf"] = cljgj2;
                // cljg itself is left at its source value. blog records the cljg-based parts,
                // while rgf, clf and scjg take the scjg-based parts.
                detail["scjg"] = scjgj + scjgc1 + cljgj2;
                detail["blog"] = string.Format("{0};{1};{2};{3:F2};{4};{5};{6};{7:F2};{8:F2};{9:F2}"
                    , detail["clbh"], detail["clmc"], detail["cldw"], cljg, detail["jsjs"], clyl, detail["clbz"]
                    , cljgj, cljgc1, cljgj2);
            }
            if ((byte)detail["clbz"] == 4 && (bool)detail["isrs"])
            {
                // For clbz 4 the children are grouped differently: clbz 1 goes to rgf1/scjgj, clbz
                // 2 goes to rgf2/scjgc1, and every other clbz goes to cljgj at cljg and cljgc1 at
                // scjg. A zero child scjg again falls back to cljg.
                decimal rgf1 = 0, rgf2 = 0, cljgj = 0, cljgc1 = 0, scjgj = 0, scjgc1 = 0;
                foreach (DataRow dr in detail.GetChildRows("DetailResolve"))
                {
                    decimal _clyl = Convert.ToDecimal(dr["clyl"]);
                    decimal _cljg = Convert.ToDecimal(dr["cljg"]);
                    decimal _scjg = Convert.ToDecimal(dr["scjg"]);
                    if (_scjg == 0) { _scjg = _cljg; }
                    switch ((byte)dr["clbz"])
                    {
                        case 1:
                            rgf1 += _cljg * _clyl;
                            scjgj += _scjg * _clyl;
                            break;
                        case 2:
                            rgf2 += _cljg * _clyl;
                            scjgc1 += _scjg * _clyl;
                            break;
                        default:
                            cljgj += _cljg * _clyl;
                            cljgc1 += _scjg * _clyl;
                            break;
                    }
                }
                rgf1 = decimal.Round(rgf1, 2, MidpointRounding.AwayFromZero);
                rgf2 = decimal.Round(rgf2, 2, MidpointRounding.AwayFromZero);
                cljgj = decimal.Round(cljgj, 2, MidpointRounding.AwayFromZero);
                cljgc1 = decimal.Round(cljgc1, 2, MidpointRounding.AwayFromZero);
                scjgj = decimal.Round(scjgj, 2, MidpointRounding.AwayFromZero);
                scjgc1 = decimal.Round(scjgc1, 2, MidpointRounding.AwayFromZero);

                // rgf, clf and jxf receive the scjg-based sums for groups 1, "other" and 2
                // respectively, and scjg is their total.
                detail["rgf"] = scjgj;
                detail["clf"] = cljgc1;
                detail["jxf"] = scjgc1;
                detail["scjg"] = scjgj + cljgc1 + scjgc1;
                // Unlike clbz 2, cljg is replaced by the children's cljg total. For example, parts
                // of 10, 5 and 20 give cljg 35.00 whatever the source said. blog uses this new
                // cljg but the original clyl.
                detail["cljg"] = rgf1 + cljgj + rgf2;
                detail["blog"] = string.Format("{0};{1};{2};{3:F2};{4};{5};{6};{7:F2};{8:F2};{9:F2}"
                    , detail["clbh"], detail["clmc"], detail["cldw"], detail["cljg"], detail["jsjs"], clyl, detail["clbz"]
                    , rgf1, cljgj, rgf2);
            }
        }
        #endregion

        #region 用量分析
        /// <summary>导入定额构成明细</summary>
        /// <param name="_resolve">企业定额工程的定额构成明细</param>
        /// <param name="resolve">预算文件的定额构成明细</param>
        /// <param name="dedh">企业定额定额代号</param>
        /// <param name="ledoc">预算文件</param>
        private void ImportBeProResolve(DataRowView _resolve, DataRow resolve, string dedh, LeDoc ledoc, DataTable _combine)
        {
            // cljg and scjg are cast directly, so those source columns must hold decimal. clyl
            // goes through Convert and accepts any numeric type.
            string clbh = (string)_resolve["clbh"];
            byte clbz = (byte)_resolve["clbz"];
            decimal cljg = (decimal)_resolve["cljg"];
            decimal scjg = (decimal)_resolve["scjg"];
            if (scjg == 0) { scjg = cljg; }
            decimal clyl = Convert.ToDecimal(_resolve["clyl"]);

            resolve["clbh"] = clbh;
            resolve["clmc"] = _resolve["clmc"];
            resolve["cldw"] = _resolve["cldw"];
            resolve["cljg"] = cljg;
            resolve["scjg"] = scjg;
            resolve["clyl"] = clyl;
            resolve["clbz"] = clbz;
            resolve["iswz"] = _resolve["iswz"];
            // isrs is derived from clbz rather than copied, and it matches the items expanded
            // below.
            resolve["isrs"] = clbz == 2 || clbz == 4;
            resolve["iszc"] = _resolve["iszc"];
            resolve["blog"] = string.Format("{0};{1};{2};{3:F2};{4};{5}"
                , clbh, resolve["clmc"], resolve["cldw"], cljg, clyl, clbz);

            //再次分解
            if (clbz == 2 || clbz == 4)
            {
                // clbz 2 and 4 items are broken down again from the quota library. Each Erx under
                // clbh becomes an "again" row priced at cljg, unless Combine holds a row keyed
                // "dedh.clbh".
                decimal sub = 0;
                // A Quota object is created for dedh and disposed on every call, even when it
                // yields no items.
                using (TelneLix.Quota qdd = TelneLix.QuotaLib.CreateQuota(dedh))
                {
                    List<TelneLix.Erx> erxs = qdd.Erxs(clbh);
                    // A null list adds no rows and leaves sub at 0, so scjg below is reset to
                    // plain cljg.
                    if (erxs != null)
                    {
                        foreach (TelneLix.Erx erx in erxs)
                        {
                            DataRow drAgain = ledoc.AddAgain(resolve);
                            drAgain["clbh"] = erx.Clbh;
                            drAgain["clmc"] = erx.Clmc;
                            drAgain["cldw"] = erx.Cldw;
                            drAgain["cljg"] = erx.Cljg;
                            drAgain["scjg"] = erx.Cljg;
                            drAgain["clyl"] = erx.Clyl;
                            drAgain["clbz"] = erx.Clbz;
                            drAgain["iswz"] = erx.Iswz;

                            string id = string.Format("{0}.{1}", dedh, erx.Clbh);
                            // A new view sorted on clbh is built for each item, because Find
                            // searches the sort key. The first matching index is used.
                            using (DataView dv = new DataView(_combine, "", "clbh", DataViewRowState.CurrentRows))
                            {
                                int index = dv.Find(id);
                                if (index > -1)
                                {
                                    drAgain["scjg"] = (decimal)dv[index]["scjg"];
                                    // sub adds (Combine scjg - cljg) * Erx clyl. For example, cljg
                                    // 8, Combine scjg 10 and clyl 3 add 6.
                                    sub += ((decimal)drAgain["scjg"] - (decimal)drAgain["cljg"]) * erx.Clyl;
                                }
                            }
                        }
                    }
                }
                // This overrides the scjg written earlier: it becomes cljg plus sub rounded to two
                // places. For example, cljg 50 and sub 6.004 give 56.00. Items with no Combine
                // match add nothing.
                resolve["scjg"] = cljg + decimal.Round(sub, 2, MidpointRounding.AwayFromZero);
            }
        }
        #endregion

        /// <summary>导入工程措施项目表</summary>
        /// <param name="tableCost">企业定额工程的费用表</param>
        /// <param name="ledoc">预算文件当前的单位工程</param>
        /// <param name="fyid">费用文件代码</param>
        private void ImportBeProMeasureItem(DataTable tableCost, LeDoc ledoc, TelneLix.ListBase listBase, int fyid)
        {
            // root is the first top-level row (ParentID 0) whose name contains "措施". With no such
            // row, or an ID of 0 or less, no measure items are added.
            int root = 0;
            using (DataView dv = new DataView(tableCost, "ParentID = 0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    if (((string)drv["name"]).Contains("措施"))
                    {
                        root = (int)drv["ID"];
                        break;
                    }
                }
            }
            if (root > 0)
            {
                // Keywords are tried in array order, and the first one found in a name wins.
                string[] exceptions = { "安全", "夜间", "白天", "二次", "冬雨", "冬期", "雨季", "干扰", "保护" };
                List<TelneLix.FormulaRate> frs = listBase.MeasureFormulaRateList(fyid, ledoc.Zybh);

                DataTable tableMeasure = new DataTable();
                tableMeasure.Columns.Add("fymc", typeof(string));
                tableMeasure.Columns.Add("jsgs", typeof(string));
                tableMeasure.Columns.Add("rate", typeof(decimal));
                tableMeasure.Columns.Add("fees", typeof(decimal));
                // The cost tree below root is flattened into leaf rows of name, formula, rate and
                // fee.
                ImportBeProMeasureRecurse(tableCost, root, tableMeasure);

                string fyxmmc, jsgs;
                decimal jsbl;
                foreach (DataRow dr in tableMeasure.Rows)
                {
                    fyxmmc = "";
                    // fyxmmc ends up as the first keyword contained in fymc, or stays empty when
                    // none matches.
                    foreach (string str in exceptions)
                    {
                        if (((string)dr["fymc"]).Contains(str))
                        {
                            fyxmmc = str;
                            break;
                        }
                    }
                    jsgs = "";
                    if (fyxmmc != "")
                    {
                        // The first FormulaRate whose Name contains the keyword supplies the
                        // formula. A keyword with no matching rate leaves jsgs empty.
                        foreach (TelneLix.FormulaRate fr in frs)
                        {
                            if (fr.Name.Contains(fyxmmc))
                            {
                                jsgs = fr.Formula;
                                break;
                            }
                        }
                    }
                    jsbl = (decimal)dr["rate"];
                    // When there is no formula and fees is nonzero, the fee becomes a fixed text
                    // amount at rate 100. For example, 1234.5 becomes "1234.50". Otherwise bl is
                    // the leaf's own rate, and gs may stay empty.
                    if (jsgs == "" && (decimal)dr["fees"] != 0)
                    {
                        jsgs = string.Format("{0:F2}", dr["fees"]);
                        jsbl = 100;
                    }

                    DataRow drMeasure = ledoc.AddMeasure(null);
                    drMeasure["mc"] = dr["fymc"];
                    drMeasure["gs"] = jsgs;
                    drMeasure["bl"] = jsbl;
                    // aqwm is set only when the matched keyword is exactly "安全".
                    drMeasure["aqwm"] = fyxmmc == "安全";
                }
            }
        }

        #region 措施项目表
        /// <summary>
        /// This walks depth-first in SN order and records only leaves. A row is added only if
        /// recursing into it added no rows, so for A with leaf children B and C, only B and C are
        /// recorded. The starting parent itself is never added.
        /// </summary>
        private void ImportBeProMeasureRecurse(DataTable tableCost, int parent, DataTable tableMeasure)
        {
            using (DataView dv = new DataView(tableCost, string.Format("ParentID = {0}", parent), "SN", DataViewRowState.CurrentRows))
            {
                int count;
                string mc, formula;
                decimal rate, fee;
                foreach (DataRowView drv in dv)
                {
                    count = tableMeasure.Rows.Count;  //仅取末级费用
                    ImportBeProMeasureRecurse(tableCost, (int)drv["ID"], tableMeasure);

                    if (tableMeasure.Rows.Count == count)
                    {
                        mc = (string)drv["name"];
                        formula = (string)drv["formula"];
                        rate = Convert.ToDecimal(drv["rate"]);
                        fee = Convert.ToDecimal(drv["fee"]);
                        // The name is trimmed. rate and fee go through Convert.ToDecimal, which
                        // throws on DBNull.
                        tableMeasure.Rows.Add(new object[] { mc.Trim(), formula, rate, fee });
                    }
                }
            }
        }
        #endregion

        /// <summary>预算特征现象转换</summary>
        /// <param name="ledoc">预算文件</param>
        /// <param name="dictionaryZmid">清单分项ID对应字典</param>
        private void ImportBeProConvertTzxx(LeDoc ledoc, Dictionary<int, int> dictionaryZmid)
        {
            // Each ledoc quota with tzxm set has a comma list of old zmid values. Each value is
            // mapped through the dictionary, and empty pieces and unknown ids are dropped while
            // order is kept. For example, "3,,7,9" with {3→21, 9→40} gives "21,40".
            using (DataView dv = new DataView(ledoc.Ds.Tables["Quota"], "tzxm = true", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drv in dv)
                {
                    string tzxx = "";
                    string[] tzxx_old = ((string)drv["tzxx"]).Split(',');
                    foreach (string str in tzxx_old)
                    {
                        if (str != "")
                        {
                            int zmid_old = Convert.ToInt32(str);
                            if (dictionaryZmid.ContainsKey(zmid_old))
                            {
                                int zmid_new = dictionaryZmid[zmid_old];
                                tzxx += (tzxx == "" ? "" : ",") + zmid_new.ToString();
                            }
                        }
                    }
                    // Writing through the DataRowView updates the underlying Quota row, so the
                    // filtered view keeps the row.
                    drv["tzxx"] = tzxx;
                }
            }
        }

        /// <summary>接回相关的其它项目或特征项目</summary>
        /// <param name="ds">企业定额工程</param>
        /// <param name="ledoc">预算文件</param>
        /// <param name="dictionaryZmid">清单分项ID对应字典</param>
        private void TakebackRelatedOther(DataSet ds, LeDoc ledoc, Dictionary<int, int> dictionaryZmid)
        {
            // Every Other row with zmid > 0 must have its old zmid in the dictionary, or the
            // lookup throws KeyNotFoundException. The new detail is added under the remapped
            // quota.
            using (DataView dvOther = new DataView(ds.Tables["Other"], "zmid > 0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView drvOther in dvOther)
                {
                    int zmid = dictionaryZmid[(int)drvOther["zmid"]];
                    DataRow drQuota = ledoc.GetQuotaRow(zmid);
                    DataRow drDetail = ledoc.AddDetail(drQuota, false);
                    string dedh = (string)drQuota["dedh"];
                    string clbh = (string)drvOther["clbh"];
                    // A nine-character clbh that starts with the quota's dedh plus "." is stored
                    // without that prefix. Any other clbh is not written, so the column keeps
                    // whatever AddDetail gave it.
                    if (clbh.Length == 9 && clbh.StartsWith(dedh + "."))
                    {
                        drDetail["clbh"] = clbh.Replace(dedh + ".", "");
                    }
                    drDetail["clmc"] = drvOther["clmc"];
                    drDetail["cldw"] = drvOther["cldw"];
                    drDetail["cljg"] = drvOther["cljg"];
                    // scjg is set equal to cljg, and the quantity comes from ylyz. clbz is fixed
                    // at 5 and iszc at true, so blog carries an empty jsjs slot, a literal 5 and
                    // zero rgf, clf and jxf.
                    drDetail["scjg"] = drvOther["cljg"];
                    drDetail["clyl"] = drvOther["ylyz"];
                    drDetail["clbz"] = 5;
                    drDetail["iszc"] = true;
                    drDetail["blog"] = string.Format("{0};{1};{2};{3};;{4};5;0.00;0.00;0.00"
                        , drDetail["clbh"], drDetail["clmc"], drDetail["cldw"]
                        , drDetail["cljg"], drDetail["clyl"]);
                }
            }
        }
        #endregion

        #region 主菜单
        #region 文件
        /// <summary>菜单【文件】/【新建】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuFile_New_Click(object sender, EventArgs e)
        {
            // Each menu handler only forwards to its Run_ method, so the behaviour lives there.
            Run_New();
        }

        /// <summary>菜单【文件】/【打开】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuFile_Open_Click(object sender, EventArgs e)
        {
            Run_Open();
        }

        /// <summary>菜单【文件】/【保存】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuFile_Save_Click(object sender, EventArgs e)
        {
            Run_Save();
        }

        /// <summary>菜单【文件】/【退出】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuFile_Exit_Click(object sender, EventArgs e)
        {
            // Close starts the form's normal closing sequence, including any FormClosing handling.
            Close();
        }
        #endregion

        #region 工具
        /// <summary>菜单【工具】/【数据接口】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuTool_EpImport_Click(object sender, EventArgs e)
        {
            // This forwards the data-interface menu item to Run_EpImport.
            Run_EpImport();
        }

        /// <summary>菜单【工具】/【导出临定价表格】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuTool_ExportLntb_Click(object sender, EventArgs e)
        {
            Run_ExportLntb();
        }

        /// <summary>菜单【工具】/【导出临定价指标】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuTool_ExportLnzb_Click(object sender, EventArgs e)
        {
            Run_ExportLnzb();
        }

        /// <summary>菜单【工具】/【导入企业定额】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuTool_ImportBePro_Click(object sender, EventArgs e)
        {
            // The enterprise-quota import goes through Run_ImportBePro, which lies outside these
            // methods.
            Run_ImportBePro();
        }
        #endregion

        #region 窗口
        /// <summary>菜单【窗口】/【层叠排列】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuWindow_Cascade_Click(object sender, EventArgs e)
        {
            // LayoutMdi rearranges the MDI child windows inside this form.
            LayoutMdi(MdiLayout.Cascade);
        }

        /// <summary>菜单【窗口】/【水平平铺】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuWindow_TileHorizontal_Click(object sender, EventArgs e)
        {
            LayoutMdi(MdiLayout.TileHorizontal);
        }

        /// <summary>菜单【窗口】/【垂直平铺】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuWindow_TileVertical_Click(object sender, EventArgs e)
        {
            LayoutMdi(MdiLayout.TileVertical);
        }
        #endregion

        #region 帮助
        /// <summary>菜单【帮助】/【关于】</summary>
        /// <param name="sender">事件原发者</param>
        /// <param name="e">事件数据</param>
        private void mnuHelp_About_Click(object sender, EventArgs e)
        {
            // The dialog is shown modally, and the using block disposes it once ShowDialog
            // returns.
            using (AboutBox dlg = new AboutBox())
            {
                dlg.ShowDialog();
            }
        }
        #endregion
        #endregion
    }
}
