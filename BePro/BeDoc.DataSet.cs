using System;
using System.Data;
using System.Windows.Forms;

namespace BePro
{
    partial class BeDoc : IDisposable
    {
        /// <summary>
        /// Builds the in-memory schema: ten tables with keys, defaults and non-null rules. The
        /// Separate, Quota, Detail, Resolve and Again tables are chained by relations added at the
        /// end, while Info, Data, Combine, Other, Equip and Collect stand alone. It has to run
        /// before any code reads Ds.Tables by name, since the tables do not exist until then.
        /// </summary>
        private void ConstructionDataSet()
        {
            #region BeDoc 数据集

            // Each call builds a new DataSet. Rows, views and relations from an earlier call are
            // dropped, and anything still holding the old Ds or its tables keeps the old objects.
            Ds = new DataSet("TelneLix");


            #region 工程义件信息  表
            using (DataTable table1 = Ds.Tables.Add("Info"))
            {
                #region 工程义件信息 字段
                DataColumn dwgc = table1.Columns.Add("dwgc", typeof(bool));
                dwgc.DefaultValue = true;

                DataColumn gcmc = table1.Columns.Add("gcmc", typeof(string));
                gcmc.DefaultValue = "";

                DataColumn bdbh = table1.Columns.Add("bdbh", typeof(string));
                bdbh.DefaultValue = "";

                // The DefaultValue setter converts the int literal to the column's type, so this
                // column stores byte 0. The decimal columns below receive 0m the same way.
                DataColumn zybh = table1.Columns.Add("zybh", typeof(byte));
                zybh.DefaultValue = 0;


                DataColumn wjlb = table1.Columns.Add("wjlb", typeof(string));
                wjlb.DefaultValue = "";

                DataColumn dedh = table1.Columns.Add("dedh", typeof(string));
                dedh.DefaultValue = "";

                DataColumn zrdw = table1.Columns.Add("zrdw", typeof(bool));
                zrdw.DefaultValue = false;

                DataColumn isss = table1.Columns.Add("isss", typeof(bool));
                isss.DefaultValue = false;

                DataColumn istd = table1.Columns.Add("istd", typeof(bool));
                istd.DefaultValue = false;

                // A byte column holds only 0 to 255, and a value outside that range is rejected
                // when written. New rows start at 4.
                DataColumn hlws = table1.Columns.Add("hlws", typeof(byte));
                hlws.DefaultValue = 4;

                DataColumn zbmc = table1.Columns.Add("zbmc", typeof(string)); ;
                // zbmc and zbdw default to non-empty text, so a fresh Info row already carries
                // this label and unit.
                zbmc.DefaultValue = "建筑面积";

                DataColumn jzmj = table1.Columns.Add("jzmj", typeof(decimal));
                jzmj.DefaultValue = 0;

                DataColumn zbdw = table1.Columns.Add("zbdw", typeof(string));
                zbdw.DefaultValue = "平方米";

                // This column has no default, and the loop below forbids nulls. Adding an Info row
                // without first setting gxrq therefore throws NoNullAllowedException.
                DataColumn gxrq = table1.Columns.Add("gxrq", typeof(DateTime));

                DataColumn zjqz = table1.Columns.Add("zjqz", typeof(bool));
                zjqz.DefaultValue = false;

                DataColumn qtbt = table1.Columns.Add("qtbt", typeof(string));
                qtbt.DefaultValue = "";

                DataColumn iszd = table1.Columns.Add("iszd", typeof(bool));
                iszd.DefaultValue = false;

                DataColumn zdbt = table1.Columns.Add("zdbt", typeof(string));
                zdbt.DefaultValue = "";

                DataColumn dyrq = table1.Columns.Add("dyrq", typeof(bool));
                dyrq.DefaultValue = false;

                DataColumn dyrj = table1.Columns.Add("dyrj", typeof(bool));
                dyrj.DefaultValue = false;

                DataColumn dyb5 = table1.Columns.Add("dyb5", typeof(bool));
                dyb5.DefaultValue = false;

                DataColumn zhfy = table1.Columns.Add("zhfy", typeof(bool));
                zhfy.DefaultValue = true;

                DataColumn jsdw = table1.Columns.Add("jsdw", typeof(string));
                jsdw.DefaultValue = "";

                DataColumn sgqy = table1.Columns.Add("sgqy", typeof(string));
                sgqy.DefaultValue = "";

                DataColumn bzdw = table1.Columns.Add("bzdw", typeof(string));
                bzdw.DefaultValue = "";

                DataColumn bzje = table1.Columns.Add("bzje", typeof(decimal));
                bzje.DefaultValue = 0;

                DataColumn shdw = table1.Columns.Add("shdw", typeof(string));
                shdw.DefaultValue = "";

                DataColumn shje = table1.Columns.Add("shje", typeof(decimal));
                shje.DefaultValue = 0;

                DataColumn sddw = table1.Columns.Add("sddw", typeof(string));
                sddw.DefaultValue = "";

                DataColumn sdje = table1.Columns.Add("sdje", typeof(decimal));
                sdje.DefaultValue = 0;

                DataColumn gcxz = table1.Columns.Add("gcxz", typeof(string));
                gcxz.DefaultValue = "";

                DataColumn zjly = table1.Columns.Add("zjly", typeof(string));
                zjly.DefaultValue = "";

                DataColumn glms = table1.Columns.Add("glms", typeof(string));
                glms.DefaultValue = "";

                DataColumn beiz = table1.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                DataColumn qfwj = table1.Columns.Add("qfwj", typeof(string));
                qfwj.DefaultValue = "";

                DataColumn qfid = table1.Columns.Add("qfid", typeof(int));
                qfid.DefaultValue = 0;

                DataColumn qfms = table1.Columns.Add("qfms", typeof(string));
                qfms.DefaultValue = "";

                DataColumn a = table1.Columns.Add("a", typeof(decimal));
                a.DefaultValue = 0;

                DataColumn a1 = table1.Columns.Add("a1", typeof(decimal));
                a1.DefaultValue = 0;

                DataColumn a2 = table1.Columns.Add("a2", typeof(decimal));
                a2.DefaultValue = 0;

                DataColumn a3 = table1.Columns.Add("a3", typeof(decimal));
                a3.DefaultValue = 0;

                DataColumn b = table1.Columns.Add("b", typeof(decimal));
                b.DefaultValue = 0;

                DataColumn c = table1.Columns.Add("c", typeof(decimal));
                c.DefaultValue = 0;

                DataColumn c1 = table1.Columns.Add("c1", typeof(decimal));
                c1.DefaultValue = 0;

                DataColumn c2 = table1.Columns.Add("c2", typeof(decimal));
                c2.DefaultValue = 0;

                DataColumn c3 = table1.Columns.Add("c3", typeof(decimal));
                c3.DefaultValue = 0;

                DataColumn scrg = table1.Columns.Add("scrg", typeof(decimal));
                scrg.DefaultValue = 0;

                DataColumn sccl = table1.Columns.Add("sccl", typeof(decimal));
                sccl.DefaultValue = 0;

                DataColumn scjx = table1.Columns.Add("scjx", typeof(decimal));
                scjx.DefaultValue = 0;

                DataColumn cc = table1.Columns.Add("cc", typeof(decimal));
                cc.DefaultValue = 0;

                DataColumn qtf = table1.Columns.Add("qtf", typeof(decimal));
                qtf.DefaultValue = 0;

                DataColumn sbf = table1.Columns.Add("sbf", typeof(decimal));
                sbf.DefaultValue = 0;

                DataColumn r = table1.Columns.Add("r", typeof(decimal));
                r.DefaultValue = 0;

                DataColumn fcsz = table1.Columns.Add("fcsz", typeof(decimal));
                fcsz.DefaultValue = 0;

                DataColumn glf = table1.Columns.Add("glf", typeof(decimal));
                glf.DefaultValue = 0;

                DataColumn lr = table1.Columns.Add("lr", typeof(decimal));
                lr.DefaultValue = 0;

                DataColumn csf = table1.Columns.Add("csf", typeof(decimal));
                csf.DefaultValue = 0;

                DataColumn aqcs = table1.Columns.Add("aqcs", typeof(decimal));
                aqcs.DefaultValue = 0;

                DataColumn gf = table1.Columns.Add("gf", typeof(decimal));
                gf.DefaultValue = 0;

                DataColumn sj = table1.Columns.Add("sj", typeof(decimal));
                sj.DefaultValue = 0;

                DataColumn zzj = table1.Columns.Add("zzj", typeof(decimal));
                zzj.DefaultValue = 0;

                DataColumn a123 = table1.Columns.Add("a123", typeof(string));
                a123.DefaultValue = "";

                DataColumn jjzb = table1.Columns.Add("jjzb", typeof(string));
                jjzb.DefaultValue = "";

                DataColumn zzjd = table1.Columns.Add("zzjd", typeof(string));
                zzjd.DefaultValue = "";

                #region 不允许为空的字段
                // The loop runs after every column is added, so it covers them all; a column added
                // after it would stay nullable. Because almost every column has a default, rows
                // from NewRow hold no DBNull. The one exception is a column without a default,
                // which must be set by hand.
                foreach (DataColumn column in table1.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 主表 表
            using (DataTable table2 = Ds.Tables.Add("Data"))
            {

                #region 本期表字段
                DataColumn type = table2.Columns.Add("type", typeof(string));
                type.DefaultValue = "";
                // Making type the primary key also makes it unique and non-null. With the default
                // "", at most one row can keep the default; a second row left at "" raises
                // ConstraintException. Rows can be looked up by type with Rows.Find.
                table2.PrimaryKey = new DataColumn[1] { type };

                DataColumn name = table2.Columns.Add("name", typeof(string));
                name.DefaultValue = "";

                DataColumn expr = table2.Columns.Add("expr", typeof(string));
                expr.DefaultValue = "";

                DataColumn a = table2.Columns.Add("a", typeof(decimal));
                a.DefaultValue = 0;

                DataColumn a1 = table2.Columns.Add("a1", typeof(decimal));
                a1.DefaultValue = 0;

                DataColumn a2 = table2.Columns.Add("a2", typeof(decimal));
                a2.DefaultValue = 0;

                DataColumn a3 = table2.Columns.Add("a3", typeof(decimal));
                a3.DefaultValue = 0;

                DataColumn b = table2.Columns.Add("b", typeof(decimal));
                b.DefaultValue = 0;

                DataColumn c = table2.Columns.Add("c", typeof(decimal));
                c.DefaultValue = 0;

                DataColumn c1 = table2.Columns.Add("c1", typeof(decimal));
                c1.DefaultValue = 0;

                DataColumn c2 = table2.Columns.Add("c2", typeof(decimal));
                c2.DefaultValue = 0;

                DataColumn c3 = table2.Columns.Add("c3", typeof(decimal));
                c3.DefaultValue = 0;

                DataColumn scrg = table2.Columns.Add("scrg", typeof(decimal));
                scrg.DefaultValue = 0;

                DataColumn sccl = table2.Columns.Add("sccl", typeof(decimal));
                sccl.DefaultValue = 0;

                DataColumn scjx = table2.Columns.Add("scjx", typeof(decimal));
                scjx.DefaultValue = 0;

                DataColumn cc = table2.Columns.Add("cc", typeof(decimal));
                cc.DefaultValue = 0;

                DataColumn qtf = table2.Columns.Add("qtf", typeof(decimal));
                qtf.DefaultValue = 0;

                DataColumn sbf = table2.Columns.Add("sbf", typeof(decimal));
                sbf.DefaultValue = 0;

                DataColumn r = table2.Columns.Add("r", typeof(decimal));
                r.DefaultValue = 0;

                DataColumn fcsz = table2.Columns.Add("fcsz", typeof(decimal));
                fcsz.DefaultValue = 0;

                DataColumn glf = table2.Columns.Add("glf", typeof(decimal));
                glf.DefaultValue = 0;

                DataColumn lr = table2.Columns.Add("lr", typeof(decimal));
                lr.DefaultValue = 0;

                DataColumn csf = table2.Columns.Add("csf", typeof(decimal));
                csf.DefaultValue = 0;

                DataColumn aqcs = table2.Columns.Add("aqcs", typeof(decimal));
                aqcs.DefaultValue = 0;

                DataColumn gf = table2.Columns.Add("gf", typeof(decimal));
                gf.DefaultValue = 0;

                DataColumn sj = table2.Columns.Add("sj", typeof(decimal));
                sj.DefaultValue = 0;

                DataColumn zzj = table2.Columns.Add("zzj", typeof(decimal));
                zzj.DefaultValue = 0;

                // The primary key column is already non-null, and this loop extends the rule to
                // every other column.
                foreach (DataColumn dc in table2.Columns)
                    dc.AllowDBNull = false;

                #endregion
            }
            #endregion

            #region 分部表 表
            using (DataTable table3 = Ds.Tables.Add("Separate"))
            {
                #region 分部表字段
                DataColumn fbxh = table3.Columns.Add("fbxh", typeof(int));
                fbxh.DefaultValue = 0;

                DataColumn dedh = table3.Columns.Add("dedh", typeof(string));
                // New Separate rows get dedh "A", while new Quota rows start with an empty dedh.
                dedh.DefaultValue = "A";

                DataColumn bh = table3.Columns.Add("bh", typeof(string));
                bh.DefaultValue = "";

                DataColumn mc = table3.Columns.Add("mc", typeof(string));
                mc.DefaultValue = "";

                DataColumn hj = table3.Columns.Add("hj", typeof(decimal));
                hj.DefaultValue = 0;

                DataColumn hrgf = table3.Columns.Add("hrgf", typeof(decimal));
                hrgf.DefaultValue = 0;

                DataColumn hclf = table3.Columns.Add("hclf", typeof(decimal));
                hclf.DefaultValue = 0;

                DataColumn hjxf = table3.Columns.Add("hjxf", typeof(decimal));
                hjxf.DefaultValue = 0;

                DataColumn beiz = table3.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                DataColumn fbid = table3.Columns.Add("fbid", typeof(int));
                // With no seed set, AutoIncrement numbers rows 0, 1, 2 and so on. No DefaultValue
                // is given here, because ADO.NET refuses AutoIncrement on a column that already
                // has one. As the primary key the column is also unique and non-null.
                fbid.AutoIncrement = true;
                table3.PrimaryKey = new DataColumn[1] { fbid };


                DataColumn fclr = table3.Columns.Add("fclr", typeof(int));
                fclr.DefaultValue = 0;

                DataColumn gather = table3.Columns.Add("gather", typeof(bool));
                gather.DefaultValue = false;
                #region
                // Runs after the key and all other columns exist. A column added after this point
                // would still accept DBNull.
                foreach (DataColumn column in table3.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 造么表 表
            // Each Quota row belongs to one Separate row through fbid, and its own zmid is the
            // parent key for Detail rows.
            using (DataTable table4 = Ds.Tables.Add("Quota"))
            {
                #region 增么表字段
                DataColumn zmxh = table4.Columns.Add("zmxh", typeof(int));
                zmxh.DefaultValue = 0;

                DataColumn dedh = table4.Columns.Add("dedh", typeof(string));
                dedh.DefaultValue = "";

                DataColumn bh = table4.Columns.Add("bh", typeof(string));
                bh.DefaultValue = "";

                DataColumn mc = table4.Columns.Add("mc", typeof(string));
                mc.DefaultValue = "";

                DataColumn dw = table4.Columns.Add("dw", typeof(string));
                dw.DefaultValue = "";

                DataColumn ylgs = table4.Columns.Add("ylgs", typeof(string));
                ylgs.DefaultValue = "";

                DataColumn gcyl = table4.Columns.Add("gcyl", typeof(decimal));
                gcyl.DefaultValue = 0;

                DataColumn dj = table4.Columns.Add("dj", typeof(decimal));
                dj.DefaultValue = 0;

                DataColumn drgf = table4.Columns.Add("drgf", typeof(decimal));
                drgf.DefaultValue = 0;

                DataColumn dclf = table4.Columns.Add("dclf", typeof(decimal));
                dclf.DefaultValue = 0;

                DataColumn djxf = table4.Columns.Add("djxf", typeof(decimal));
                djxf.DefaultValue = 0;

                DataColumn hj = table4.Columns.Add("hj", typeof(decimal));
                hj.DefaultValue = 0;

                DataColumn hrgf = table4.Columns.Add("hrgf", typeof(decimal));
                hrgf.DefaultValue = 0;

                DataColumn hclf = table4.Columns.Add("hclf", typeof(decimal));
                hclf.DefaultValue = 0;

                DataColumn hjxf = table4.Columns.Add("hjxf", typeof(decimal));
                hjxf.DefaultValue = 0;

                DataColumn beiz = table4.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                // Numbered from 0 like the other AutoIncrement keys. Detail rows refer to this
                // value through their zmid column.
                DataColumn zmid = table4.Columns.Add("zmid", typeof(int));
                zmid.AutoIncrement = true;
                table4.PrimaryKey = new DataColumn[1] { zmid };

                // The default 0 refers to the first Separate row, because that table's
                // AutoIncrement numbers from 0. If a new Quota row keeps this default while no
                // Separate row with fbid 0 exists, the foreign key check fails when the row is
                // added.
                DataColumn fbid = table4.Columns.Add("fbid", typeof(int));
                fbid.DefaultValue = 0;

                DataColumn rgfc = table4.Columns.Add("rgfc", typeof(decimal));
                rgfc.DefaultValue = 0;

                DataColumn clfc = table4.Columns.Add("clfc", typeof(decimal));
                clfc.DefaultValue = 0;

                DataColumn jxfc = table4.Columns.Add("jxfc", typeof(decimal));
                jxfc.DefaultValue = 0;

                // rgxs, clxs and jxxs start at 1, while every other numeric column in this table
                // starts at 0.
                DataColumn rgxs = table4.Columns.Add("rgxs", typeof(decimal));
                rgxs.DefaultValue = 1;

                DataColumn clxs = table4.Columns.Add("clxs", typeof(decimal));
                clxs.DefaultValue = 1;

                DataColumn jxxs = table4.Columns.Add("jxxs", typeof(decimal));
                jxxs.DefaultValue = 1;

                DataColumn zmlb = table4.Columns.Add("zmlb", typeof(byte));
                zmlb.DefaultValue = 0;

                DataColumn csxm = table4.Columns.Add("csxm", typeof(bool));
                csxm.DefaultValue = false;

                DataColumn tzxm = table4.Columns.Add("tzxm", typeof(bool));
                tzxm.DefaultValue = false;

                DataColumn tzxx = table4.Columns.Add("tzxx", typeof(string));
                tzxx.DefaultValue = "";

                DataColumn qdbm = table4.Columns.Add("qdbm", typeof(string));
                qdbm.DefaultValue = "";

                DataColumn deid = table4.Columns.Add("deid", typeof(int));
                deid.DefaultValue = 0;

                DataColumn mlid = table4.Columns.Add("mlid", typeof(int));
                mlid.DefaultValue = 0;

                DataColumn chao = table4.Columns.Add("chao", typeof(byte));
                chao.DefaultValue = 0;

                DataColumn xjws = table4.Columns.Add("xjws", typeof(byte));
                xjws.DefaultValue = 0;

                DataColumn fclr = table4.Columns.Add("fclr", typeof(int));
                fclr.DefaultValue = 0;


                DataColumn hzbz = table4.Columns.Add("hzbz", typeof(bool));
                hzbz.DefaultValue = false;
                #region
                foreach (DataColumn column in table4.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 详细表 表
            // Each Detail row belongs to one Quota row through zmid, and its own dtid is the
            // parent key for Resolve rows.
            using (DataTable table5 = Ds.Tables.Add("Detail"))
            {
                #region 详细表字段
                DataColumn dtxh = table5.Columns.Add("dtxh", typeof(int));
                dtxh.DefaultValue = 0;

                DataColumn clbh = table5.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = table5.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = table5.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = table5.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn yssj = table5.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                DataColumn jsjs = table5.Columns.Add("jsjs", typeof(string));
                jsjs.DefaultValue = "";

                DataColumn clyl = table5.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn clbz = table5.Columns.Add("clbz", typeof(byte));
                // Unlike clbz in Resolve, Again and Combine, which default to 0, new Detail rows
                // start at 3.
                clbz.DefaultValue = 3;

                DataColumn iswz = table5.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn isrs = table5.Columns.Add("isrs", typeof(bool));
                isrs.DefaultValue = false;

                DataColumn iszc = table5.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                // Numbered from 0, and Resolve rows refer to it through dtid. Deleting a Detail
                // row cascades to those Resolve rows.
                DataColumn dtid = table5.Columns.Add("dtid", typeof(int));
                dtid.AutoIncrement = true;
                table5.PrimaryKey = new DataColumn[1] { dtid };

                DataColumn zmid = table5.Columns.Add("zmid", typeof(int));
                // The default 0 links to the Quota row whose zmid is 0. If that row is absent, a
                // Detail row added with the default breaks the QuotaDetail constraint.
                zmid.DefaultValue = 0;

                DataColumn rgf = table5.Columns.Add("rgf", typeof(decimal));
                rgf.DefaultValue = 0;

                DataColumn clf = table5.Columns.Add("clf", typeof(decimal));
                clf.DefaultValue = 0;

                DataColumn jxf = table5.Columns.Add("jxf", typeof(decimal));
                jxf.DefaultValue = 0;

                DataColumn tpbh = table5.Columns.Add("tpbh", typeof(string));
                tpbh.DefaultValue = "";

                DataColumn blog = table5.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                #region
                foreach (DataColumn column in table5.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 分解表 表
            // Each Resolve row belongs to one Detail row through dtid, and its own rsid is the
            // parent key for Again rows.
            using (DataTable table6 = Ds.Tables.Add("Resolve"))
            {
                #region 分解表字段
                DataColumn rsxh = table6.Columns.Add("rsxh", typeof(int));
                rsxh.DefaultValue = 0;

                DataColumn clbh = table6.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = table6.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = table6.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = table6.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn yssj = table6.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                DataColumn clyl = table6.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn clbz = table6.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 0;

                DataColumn iswz = table6.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn isrs = table6.Columns.Add("isrs", typeof(bool));
                isrs.DefaultValue = false;

                DataColumn iszc = table6.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                // Numbered from 0, and Again rows refer to it through rsid.
                DataColumn rsid = table6.Columns.Add("rsid", typeof(int));
                rsid.AutoIncrement = true;
                table6.PrimaryKey = new DataColumn[1] { rsid };

                DataColumn dtid = table6.Columns.Add("dtid", typeof(int));
                // The default 0 links to the Detail row whose dtid is 0. The same foreign key rule
                // applies as for the other child tables.
                dtid.DefaultValue = 0;

                DataColumn blog = table6.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                #region 不允许为空的字段
                foreach (DataColumn column in table6.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion



            #region 再分解表 表
            // Again has no isrs column and adds ysjg, so its columns differ from Resolve's. Code
            // that copies rows between the two cannot assume the same column set.
            using (DataTable table6 = Ds.Tables.Add("Again"))
            {
                #region 再分解表字段
                DataColumn clbh = table6.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = table6.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = table6.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = table6.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn yssj = table6.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                DataColumn clyl = table6.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn clbz = table6.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 0;

                DataColumn iswz = table6.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn iszc = table6.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                // Numbered from 0. No table links to this key.
                DataColumn agid = table6.Columns.Add("agid", typeof(int));
                agid.AutoIncrement = true;
                table6.PrimaryKey = new DataColumn[1] { agid };

                DataColumn rsid = table6.Columns.Add("rsid", typeof(int));
                // The default 0 links to the Resolve row whose rsid is 0. The ResolveAgain
                // constraint rejects the row if no such parent exists.
                rsid.DefaultValue = 0;

                DataColumn ysjg = table6.Columns.Add("ysjg", typeof(decimal));
                ysjg.DefaultValue = 0;
                #region 不允许为空的字段
                foreach (DataColumn column in table6.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion


            #region 合造么表 表
            using (DataTable table7 = Ds.Tables.Add("Combine"))
            {

                #region 合造么表 字段
                DataColumn xhao = table7.Columns.Add("xhao", typeof(int));
                xhao.DefaultValue = 0;

                DataColumn clbs = table7.Columns.Add("clbs", typeof(string));
                clbs.DefaultValue = "";

                DataColumn clbh = table7.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = table7.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = table7.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn clyl = table7.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn cljg = table7.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn scjg = table7.Columns.Add("scjg", typeof(decimal));
                scjg.DefaultValue = 0;

                DataColumn caic = table7.Columns.Add("caic", typeof(decimal));
                caic.DefaultValue = 0;

                DataColumn clbz = table7.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 0;

                DataColumn iswz = table7.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn isjx = table7.Columns.Add("isjx", typeof(bool));
                isjx.DefaultValue = false;

                DataColumn iszc = table7.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                DataColumn isdy = table7.Columns.Add("isdy", typeof(bool));
                isdy.DefaultValue = false;

                DataColumn isjg = table7.Columns.Add("isjg", typeof(bool));
                isjg.DefaultValue = false;


                DataColumn yssj = table7.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                // Numbered from 0. No relation uses this key, so deleting a Combine row affects no
                // other table.
                DataColumn cbid = table7.Columns.Add("cbid", typeof(int));
                cbid.AutoIncrement = true;
                table7.PrimaryKey = new DataColumn[1] { cbid };

                DataColumn beiz = table7.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                DataColumn blog = table7.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                #region 不允许为空的字段
                foreach (DataColumn column in table7.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 其他表 表
            using (DataTable table8 = Ds.Tables.Add("Other"))
            {
                #region 其他表 字段
                DataColumn xhao = table8.Columns.Add("xhao", typeof(int));
                xhao.DefaultValue = 0;

                DataColumn clmc = table8.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = table8.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = table8.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn clyl = table8.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn hjje = table8.Columns.Add("hjje", typeof(decimal));
                hjje.DefaultValue = 0;

                // Numbered from 0. This table has no relation to any other.
                DataColumn qtid = table8.Columns.Add("qtid", typeof(int));
                qtid.AutoIncrement = true;
                table8.PrimaryKey = new DataColumn[1] { qtid };

                DataColumn blog = table8.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";

                DataColumn beiz = table8.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                #region 不允许为空的字段
                foreach (DataColumn column in table8.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion

                // Views bound through DefaultView list rows by xhao in ascending order, while the
                // table keeps its insertion order. A new row left at xhao 0 shows before rows
                // numbered 1, 2, 3.
                table8.DefaultView.Sort = "xhao";
                #endregion
            }
            #endregion

            #region 机械表 表
            using (DataTable table9 = Ds.Tables.Add("Equip"))
            {
                #region 机械表 字段
                DataColumn xhao = table9.Columns.Add("xhao", typeof(int));
                xhao.DefaultValue = 0;

                DataColumn clmc = table9.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = table9.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = table9.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn clyl = table9.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn hjje = table9.Columns.Add("hjje", typeof(decimal));
                hjje.DefaultValue = 0;

                // Numbered from 0. This table has no relation to any other.
                DataColumn sbid = table9.Columns.Add("sbid", typeof(int));
                sbid.AutoIncrement = true;
                table9.PrimaryKey = new DataColumn[1] { sbid };

                DataColumn beiz = table9.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                #region 不允许为空的字段
                foreach (DataColumn column in table9.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                // Same ordering rule as the Other table. Rows with the default xhao 0 come first
                // in the view.
                table9.DefaultView.Sort = "xhao";
                #endregion
            }
            #endregion

            #region 费用表
            using (DataTable table10 = Ds.Tables.Add("Collect"))
            {
                #region 费用表字段
                // Only the string columns marked below forbid DBNull in this table. The numeric
                // and flag columns start from their defaults on new rows but can still be set to
                // DBNull, so readers must test for it before casting.
                DataColumn fyxh = table10.Columns.Add("fyxh", typeof(int));
                fyxh.DefaultValue = 0;

                DataColumn fymc = table10.Columns.Add("fymc", typeof(string));
                fymc.DefaultValue = "";
                // Together with jsgs, code, beiz and xsxh, this is one of the few Collect columns
                // that reject DBNull.
                fymc.AllowDBNull = false;

                DataColumn jsgs = table10.Columns.Add("jsgs", typeof(string));
                jsgs.DefaultValue = "";
                jsgs.AllowDBNull = false;

                DataColumn jsjs = table10.Columns.Add("jsjs", typeof(decimal));
                jsjs.DefaultValue = 0;

                DataColumn rate = table10.Columns.Add("rate", typeof(decimal));
                rate.DefaultValue = 0;

                DataColumn fees = table10.Columns.Add("fees", typeof(decimal));
                fees.DefaultValue = 0;

                DataColumn code = table10.Columns.Add("code", typeof(string));
                code.DefaultValue = "";
                code.AllowDBNull = false;

                DataColumn beiz = table10.Columns.Add("beiz", typeof(string)); ;
                beiz.DefaultValue = "";
                beiz.AllowDBNull = false;

                DataColumn isxs = table10.Columns.Add("isxs", typeof(bool));
                isxs.DefaultValue = false;

                DataColumn isdy = table10.Columns.Add("isdy", typeof(bool));
                isdy.DefaultValue = false;

                DataColumn fyid = table10.Columns.Add("fyid", typeof(int));
                fyid.AutoIncrement = true;
                // With seed 1 the first fee row gets fyid 1, then 2, 3 and so on. Unlike the other
                // keyed tables, no auto-assigned fyid is ever 0.
                fyid.AutoIncrementSeed = 1;
                table10.PrimaryKey = new DataColumn[1] { fyid };

                DataColumn dady = table10.Columns.Add("dady", typeof(int));
                // Unlike fyid, this is a plain int with default 0. No relation ties it to any
                // other column.
                dady.DefaultValue = 0;

                DataColumn type = table10.Columns.Add("type", typeof(string));
                type.DefaultValue = "";

                DataColumn xsxh = table10.Columns.Add("xsxh", typeof(string));
                xsxh.DefaultValue = "";
                xsxh.AllowDBNull = false;

                DataColumn index = table10.Columns.Add("index", typeof(int));
                index.DefaultValue = 0;

                DataColumn error = table10.Columns.Add("error", typeof(bool));
                error.DefaultValue = false;
                #endregion
            }
            #endregion

            //工程信息表和工程量计算表，无关联
            //工程量计算表和分部数据表
            Ds.Relations.Add("SeparateQuota", Ds.Tables["Separate"].Columns["fbid"], Ds.Tables["Quota"].Columns["fbid"]);
            // Each Relations.Add also puts a unique constraint on the parent key and a foreign key
            // constraint on the child column. Both update and delete cascade by default. Deleting
            // one Separate row therefore removes its Quota rows, their Detail rows, their Resolve
            // rows and their Again rows in one step, and changing a parent key value rewrites the
            // link column in its children. Parent and child columns must share the int type, and
            // both tables must already exist when the relation is added.
            Ds.Relations.Add("QuotaDetail", Ds.Tables["Quota"].Columns["zmid"], Ds.Tables["Detail"].Columns["zmid"]);
            // While constraints are enforced, a child row is accepted only if its link value
            // matches an existing parent key. The link columns forbid DBNull, so a child row
            // cannot be left unlinked. Data has to be filled in the order Separate, Quota, Detail,
            // Resolve, Again, or the foreign key check throws on the first orphan.
            Ds.Relations.Add("DetailResolve", Ds.Tables["Detail"].Columns["dtid"], Ds.Tables["Resolve"].Columns["dtid"]);
            Ds.Relations.Add("ResolveAgain", Ds.Tables["Resolve"].Columns["rsid"], Ds.Tables["Again"].Columns["rsid"]);


            #endregion
        }
    }
}
