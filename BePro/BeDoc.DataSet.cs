/*
 * Builds the empty schema a BeDoc works on: a new DataSet stored in Ds with eleven named tables,
 * each column typed and given a default so that a row from NewRow starts filled in. Every table
 * except Info gets a one-column primary key; those keys auto-increment everywhere except Data,
 * whose key is its string column type. Most tables then forbid DBNull in every column, while
 * Collect does so only for a few string columns. Only after all tables exist are four relations
 * added, chaining Separate, Quota, Detail, Resolve and Again parent to child by integer ids; the
 * other six tables stand alone and are reached by name through Ds.Tables.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace BePro
{
    partial class BeDoc : IDisposable
    {
        /// <summary>
        /// Replaces Ds with a freshly built, empty DataSet, so no tables or rows of the previous Ds
        /// are carried over, and any reference already taken to a table of the old set still points
        /// at that old set. The work runs table by table and the relations come last, because
        /// Relations.Add is given tables and columns looked up by name and needs every one of them
        /// to exist by then.
        /// </summary>
        private void ConstructionDataSet()
        {
            #region BeDoc 数据集

            // The name given here becomes DataSetName, which also serves as the root element name
            // when the set is written to or read from XML. Because Ds is new at this point, each
            // Tables.Add below gets a name not yet in the set; adding a second table with an
            // existing name would throw DuplicateNameException.
            Ds = new DataSet("TelneLix");


            #region 工程义件信息  表
            // Tables.Add with a name creates the table and attaches it to Ds in one step. The
            // using block only bounds the local variable: the relation code at the end finds
            // tables again through Ds.Tables by name, so it relies on each table still being in
            // the set after its block ends.
            using (DataTable infoTable = Ds.Tables.Add("Info"))
            {
                #region 工程义件信息 字段
                // dwgc and zhfy are the only bool columns in Info whose default is true; every
                // other bool column in this table starts false.
                DataColumn dwgc = infoTable.Columns.Add("dwgc", typeof(bool));
                dwgc.DefaultValue = true;

                DataColumn gcmc = infoTable.Columns.Add("gcmc", typeof(string));
                gcmc.DefaultValue = "";

                DataColumn bdbh = infoTable.Columns.Add("bdbh", typeof(string));
                bdbh.DefaultValue = "";

                // Assigning DefaultValue converts the value to the column's DataType, so the int
                // literal 0 is stored as a byte here, and the same happens for the decimal columns
                // below. A default that could not be converted would throw at this assignment
                // rather than later when a row is created.
                DataColumn zybh = infoTable.Columns.Add("zybh", typeof(byte));
                zybh.DefaultValue = 0;


                DataColumn wjlb = infoTable.Columns.Add("wjlb", typeof(string));
                wjlb.DefaultValue = "";

                DataColumn dedh = infoTable.Columns.Add("dedh", typeof(string));
                dedh.DefaultValue = "";

                DataColumn zrdw = infoTable.Columns.Add("zrdw", typeof(bool));
                zrdw.DefaultValue = false;

                DataColumn isss = infoTable.Columns.Add("isss", typeof(bool));
                isss.DefaultValue = false;

                DataColumn istd = infoTable.Columns.Add("istd", typeof(bool));
                istd.DefaultValue = false;

                DataColumn hlws = infoTable.Columns.Add("hlws", typeof(byte));
                // hlws starts at 4 rather than 0; as a byte column it can only hold whole values
                // from 0 to 255, and assigning anything outside that range to a row fails.
                hlws.DefaultValue = 4;

                DataColumn zbmc = infoTable.Columns.Add("zbmc", typeof(string)); ;
                // zbmc and zbdw are the only string columns in Info with non-empty default text;
                // every other string column in this table starts as an empty string.
                zbmc.DefaultValue = "建筑面积";

                DataColumn jzmj = infoTable.Columns.Add("jzmj", typeof(decimal));
                jzmj.DefaultValue = 0;

                DataColumn zbdw = infoTable.Columns.Add("zbdw", typeof(string));
                zbdw.DefaultValue = "平方米";

                // gxrq is the one Info column with no DefaultValue, so a new row holds DBNull
                // here. Once the loop below sets AllowDBNull to false, adding an Info row without
                // first assigning gxrq throws NoNullAllowedException.
                DataColumn gxrq = infoTable.Columns.Add("gxrq", typeof(DateTime));

                DataColumn zjqz = infoTable.Columns.Add("zjqz", typeof(bool));
                zjqz.DefaultValue = false;

                DataColumn qtbt = infoTable.Columns.Add("qtbt", typeof(string));
                qtbt.DefaultValue = "";

                DataColumn iszd = infoTable.Columns.Add("iszd", typeof(bool));
                iszd.DefaultValue = false;

                DataColumn zdbt = infoTable.Columns.Add("zdbt", typeof(string));
                zdbt.DefaultValue = "";

                DataColumn dyrq = infoTable.Columns.Add("dyrq", typeof(bool));
                dyrq.DefaultValue = false;

                DataColumn dyrj = infoTable.Columns.Add("dyrj", typeof(bool));
                dyrj.DefaultValue = false;

                DataColumn dyb5 = infoTable.Columns.Add("dyb5", typeof(bool));
                dyb5.DefaultValue = false;

                DataColumn zhfy = infoTable.Columns.Add("zhfy", typeof(bool));
                zhfy.DefaultValue = true;

                DataColumn jsdw = infoTable.Columns.Add("jsdw", typeof(string));
                jsdw.DefaultValue = "";

                DataColumn sgqy = infoTable.Columns.Add("sgqy", typeof(string));
                sgqy.DefaultValue = "";

                DataColumn bzdw = infoTable.Columns.Add("bzdw", typeof(string));
                bzdw.DefaultValue = "";

                DataColumn bzje = infoTable.Columns.Add("bzje", typeof(decimal));
                bzje.DefaultValue = 0;

                DataColumn shdw = infoTable.Columns.Add("shdw", typeof(string));
                shdw.DefaultValue = "";

                DataColumn shje = infoTable.Columns.Add("shje", typeof(decimal));
                shje.DefaultValue = 0;

                DataColumn sddw = infoTable.Columns.Add("sddw", typeof(string));
                sddw.DefaultValue = "";

                DataColumn sdje = infoTable.Columns.Add("sdje", typeof(decimal));
                sdje.DefaultValue = 0;

                DataColumn gcxz = infoTable.Columns.Add("gcxz", typeof(string));
                gcxz.DefaultValue = "";

                DataColumn zjly = infoTable.Columns.Add("zjly", typeof(string));
                zjly.DefaultValue = "";

                DataColumn glms = infoTable.Columns.Add("glms", typeof(string));
                glms.DefaultValue = "";

                DataColumn beiz = infoTable.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                DataColumn qfwj = infoTable.Columns.Add("qfwj", typeof(string));
                qfwj.DefaultValue = "";

                DataColumn qfid = infoTable.Columns.Add("qfid", typeof(int));
                qfid.DefaultValue = 0;

                DataColumn qfms = infoTable.Columns.Add("qfms", typeof(string));
                qfms.DefaultValue = "";

                // The decimal columns from a through zzj appear again, with the same names, order
                // and zero defaults, in the Data table below.
                DataColumn a = infoTable.Columns.Add("a", typeof(decimal));
                a.DefaultValue = 0;

                DataColumn a1 = infoTable.Columns.Add("a1", typeof(decimal));
                a1.DefaultValue = 0;

                DataColumn a2 = infoTable.Columns.Add("a2", typeof(decimal));
                a2.DefaultValue = 0;

                DataColumn a3 = infoTable.Columns.Add("a3", typeof(decimal));
                a3.DefaultValue = 0;

                DataColumn b = infoTable.Columns.Add("b", typeof(decimal));
                b.DefaultValue = 0;

                DataColumn c = infoTable.Columns.Add("c", typeof(decimal));
                c.DefaultValue = 0;

                DataColumn c1 = infoTable.Columns.Add("c1", typeof(decimal));
                c1.DefaultValue = 0;

                DataColumn c2 = infoTable.Columns.Add("c2", typeof(decimal));
                c2.DefaultValue = 0;

                DataColumn c3 = infoTable.Columns.Add("c3", typeof(decimal));
                c3.DefaultValue = 0;

                DataColumn scrg = infoTable.Columns.Add("scrg", typeof(decimal));
                scrg.DefaultValue = 0;

                DataColumn sccl = infoTable.Columns.Add("sccl", typeof(decimal));
                sccl.DefaultValue = 0;

                DataColumn scjx = infoTable.Columns.Add("scjx", typeof(decimal));
                scjx.DefaultValue = 0;

                DataColumn cc = infoTable.Columns.Add("cc", typeof(decimal));
                cc.DefaultValue = 0;

                DataColumn qtf = infoTable.Columns.Add("qtf", typeof(decimal));
                qtf.DefaultValue = 0;

                DataColumn sbf = infoTable.Columns.Add("sbf", typeof(decimal));
                sbf.DefaultValue = 0;

                DataColumn r = infoTable.Columns.Add("r", typeof(decimal));
                r.DefaultValue = 0;

                DataColumn fcsz = infoTable.Columns.Add("fcsz", typeof(decimal));
                fcsz.DefaultValue = 0;

                DataColumn glf = infoTable.Columns.Add("glf", typeof(decimal));
                glf.DefaultValue = 0;

                DataColumn lr = infoTable.Columns.Add("lr", typeof(decimal));
                lr.DefaultValue = 0;

                DataColumn csf = infoTable.Columns.Add("csf", typeof(decimal));
                csf.DefaultValue = 0;

                DataColumn aqcs = infoTable.Columns.Add("aqcs", typeof(decimal));
                aqcs.DefaultValue = 0;

                DataColumn gf = infoTable.Columns.Add("gf", typeof(decimal));
                gf.DefaultValue = 0;

                DataColumn sj = infoTable.Columns.Add("sj", typeof(decimal));
                sj.DefaultValue = 0;

                DataColumn zzj = infoTable.Columns.Add("zzj", typeof(decimal));
                zzj.DefaultValue = 0;

                // a123 is a string column with an empty default, unlike the decimal columns a, a1,
                // a2 and a3 above.
                DataColumn a123 = infoTable.Columns.Add("a123", typeof(string));
                a123.DefaultValue = "";

                DataColumn jjzb = infoTable.Columns.Add("jjzb", typeof(string));
                jjzb.DefaultValue = "";

                DataColumn zzjd = infoTable.Columns.Add("zzjd", typeof(string));
                zzjd.DefaultValue = "";

                #region 不允许为空的字段
                // This runs after every Info column has been added, so the non-null rule covers
                // all of them; a column added to Info after this loop would still accept DBNull.
                // Combined with the defaults, a row from NewRow already satisfies the rule
                // everywhere except gxrq.
                foreach (DataColumn column in infoTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 主表 表
            // Data has no auto-increment column; rows are identified only by the string in type.
            using (DataTable dataTable = Ds.Tables.Add("Data"))
            {

                #region 本期表字段
                DataColumn type = dataTable.Columns.Add("type", typeof(string));
                type.DefaultValue = "";
                // Setting PrimaryKey makes type unique and non-null. Because its default is the
                // empty string, two rows added without setting type would both hold "" and the
                // second Rows.Add would throw ConstraintException, so each row needs its own type
                // value. Rows.Find on this table takes a type string.
                dataTable.PrimaryKey = new DataColumn[1] { type };

                DataColumn name = dataTable.Columns.Add("name", typeof(string));
                name.DefaultValue = "";

                DataColumn expr = dataTable.Columns.Add("expr", typeof(string));
                expr.DefaultValue = "";

                // These decimal columns match Info's from a through zzj; all start at 0.
                DataColumn a = dataTable.Columns.Add("a", typeof(decimal));
                a.DefaultValue = 0;

                DataColumn a1 = dataTable.Columns.Add("a1", typeof(decimal));
                a1.DefaultValue = 0;

                DataColumn a2 = dataTable.Columns.Add("a2", typeof(decimal));
                a2.DefaultValue = 0;

                DataColumn a3 = dataTable.Columns.Add("a3", typeof(decimal));
                a3.DefaultValue = 0;

                DataColumn b = dataTable.Columns.Add("b", typeof(decimal));
                b.DefaultValue = 0;

                DataColumn c = dataTable.Columns.Add("c", typeof(decimal));
                c.DefaultValue = 0;

                DataColumn c1 = dataTable.Columns.Add("c1", typeof(decimal));
                c1.DefaultValue = 0;

                DataColumn c2 = dataTable.Columns.Add("c2", typeof(decimal));
                c2.DefaultValue = 0;

                DataColumn c3 = dataTable.Columns.Add("c3", typeof(decimal));
                c3.DefaultValue = 0;

                DataColumn scrg = dataTable.Columns.Add("scrg", typeof(decimal));
                scrg.DefaultValue = 0;

                DataColumn sccl = dataTable.Columns.Add("sccl", typeof(decimal));
                sccl.DefaultValue = 0;

                DataColumn scjx = dataTable.Columns.Add("scjx", typeof(decimal));
                scjx.DefaultValue = 0;

                DataColumn cc = dataTable.Columns.Add("cc", typeof(decimal));
                cc.DefaultValue = 0;

                DataColumn qtf = dataTable.Columns.Add("qtf", typeof(decimal));
                qtf.DefaultValue = 0;

                DataColumn sbf = dataTable.Columns.Add("sbf", typeof(decimal));
                sbf.DefaultValue = 0;

                DataColumn r = dataTable.Columns.Add("r", typeof(decimal));
                r.DefaultValue = 0;

                DataColumn fcsz = dataTable.Columns.Add("fcsz", typeof(decimal));
                fcsz.DefaultValue = 0;

                DataColumn glf = dataTable.Columns.Add("glf", typeof(decimal));
                glf.DefaultValue = 0;

                DataColumn lr = dataTable.Columns.Add("lr", typeof(decimal));
                lr.DefaultValue = 0;

                DataColumn csf = dataTable.Columns.Add("csf", typeof(decimal));
                csf.DefaultValue = 0;

                DataColumn aqcs = dataTable.Columns.Add("aqcs", typeof(decimal));
                aqcs.DefaultValue = 0;

                DataColumn gf = dataTable.Columns.Add("gf", typeof(decimal));
                gf.DefaultValue = 0;

                DataColumn sj = dataTable.Columns.Add("sj", typeof(decimal));
                sj.DefaultValue = 0;

                DataColumn zzj = dataTable.Columns.Add("zzj", typeof(decimal));
                zzj.DefaultValue = 0;

                // type is already non-nullable through PrimaryKey; this loop extends the rule to
                // name, expr and every decimal column.
                foreach (DataColumn column in dataTable.Columns)
                    column.AllowDBNull = false;

                #endregion
            }
            #endregion

            #region 分部表 表
            using (DataTable separateTable = Ds.Tables.Add("Separate"))
            {
                #region 分部表字段
                DataColumn fbxh = separateTable.Columns.Add("fbxh", typeof(int));
                fbxh.DefaultValue = 0;

                DataColumn dedh = separateTable.Columns.Add("dedh", typeof(string));
                // dedh starts as "A" here, whereas the columns of the same name in Info and Quota
                // start empty.
                dedh.DefaultValue = "A";

                DataColumn bh = separateTable.Columns.Add("bh", typeof(string));
                bh.DefaultValue = "";

                DataColumn mc = separateTable.Columns.Add("mc", typeof(string));
                mc.DefaultValue = "";

                DataColumn hj = separateTable.Columns.Add("hj", typeof(decimal));
                hj.DefaultValue = 0;

                DataColumn hrgf = separateTable.Columns.Add("hrgf", typeof(decimal));
                hrgf.DefaultValue = 0;

                DataColumn hclf = separateTable.Columns.Add("hclf", typeof(decimal));
                hclf.DefaultValue = 0;

                DataColumn hjxf = separateTable.Columns.Add("hjxf", typeof(decimal));
                hjxf.DefaultValue = 0;

                DataColumn beiz = separateTable.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                DataColumn fbid = separateTable.Columns.Add("fbid", typeof(int));
                // AutoIncrement with the default seed 0 and step 1 gives the first Separate row
                // fbid 0, the next 1, and so on. No DefaultValue is set, since an auto-increment
                // column cannot also carry one. As the primary key, fbid is the parent side of the
                // SeparateQuota relation.
                fbid.AutoIncrement = true;
                separateTable.PrimaryKey = new DataColumn[1] { fbid };


                DataColumn fclr = separateTable.Columns.Add("fclr", typeof(int));
                fclr.DefaultValue = 0;

                DataColumn gather = separateTable.Columns.Add("gather", typeof(bool));
                gather.DefaultValue = false;
                #region
                // The loop also covers fbid, which PrimaryKey has already made non-nullable, and
                // gather, the last column added.
                foreach (DataColumn column in separateTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 造么表 表
            using (DataTable quotaTable = Ds.Tables.Add("Quota"))
            {
                #region 增么表字段
                DataColumn zmxh = quotaTable.Columns.Add("zmxh", typeof(int));
                zmxh.DefaultValue = 0;

                DataColumn dedh = quotaTable.Columns.Add("dedh", typeof(string));
                dedh.DefaultValue = "";

                DataColumn bh = quotaTable.Columns.Add("bh", typeof(string));
                bh.DefaultValue = "";

                DataColumn mc = quotaTable.Columns.Add("mc", typeof(string));
                mc.DefaultValue = "";

                DataColumn dw = quotaTable.Columns.Add("dw", typeof(string));
                dw.DefaultValue = "";

                DataColumn ylgs = quotaTable.Columns.Add("ylgs", typeof(string));
                ylgs.DefaultValue = "";

                DataColumn gcyl = quotaTable.Columns.Add("gcyl", typeof(decimal));
                gcyl.DefaultValue = 0;

                DataColumn dj = quotaTable.Columns.Add("dj", typeof(decimal));
                dj.DefaultValue = 0;

                DataColumn drgf = quotaTable.Columns.Add("drgf", typeof(decimal));
                drgf.DefaultValue = 0;

                DataColumn dclf = quotaTable.Columns.Add("dclf", typeof(decimal));
                dclf.DefaultValue = 0;

                DataColumn djxf = quotaTable.Columns.Add("djxf", typeof(decimal));
                djxf.DefaultValue = 0;

                DataColumn hj = quotaTable.Columns.Add("hj", typeof(decimal));
                hj.DefaultValue = 0;

                DataColumn hrgf = quotaTable.Columns.Add("hrgf", typeof(decimal));
                hrgf.DefaultValue = 0;

                DataColumn hclf = quotaTable.Columns.Add("hclf", typeof(decimal));
                hclf.DefaultValue = 0;

                DataColumn hjxf = quotaTable.Columns.Add("hjxf", typeof(decimal));
                hjxf.DefaultValue = 0;

                DataColumn beiz = quotaTable.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                DataColumn zmid = quotaTable.Columns.Add("zmid", typeof(int));
                // zmid counts up from 0 in the same way as fbid in Separate, and it is the parent
                // key that Detail rows refer to through their own zmid.
                zmid.AutoIncrement = true;
                quotaTable.PrimaryKey = new DataColumn[1] { zmid };

                // fbid here is the child side of SeparateQuota. Its default 0 equals the id the
                // first Separate row receives, so with constraints enforced a Quota row left at
                // the default needs a Separate row with fbid 0 to exist; otherwise Rows.Add throws
                // InvalidConstraintException.
                DataColumn fbid = quotaTable.Columns.Add("fbid", typeof(int));
                fbid.DefaultValue = 0;

                DataColumn rgfc = quotaTable.Columns.Add("rgfc", typeof(decimal));
                rgfc.DefaultValue = 0;

                DataColumn clfc = quotaTable.Columns.Add("clfc", typeof(decimal));
                clfc.DefaultValue = 0;

                DataColumn jxfc = quotaTable.Columns.Add("jxfc", typeof(decimal));
                jxfc.DefaultValue = 0;

                // rgxs, clxs and jxxs start at 1, the only decimal columns in Quota whose default
                // is not 0.
                DataColumn rgxs = quotaTable.Columns.Add("rgxs", typeof(decimal));
                rgxs.DefaultValue = 1;

                DataColumn clxs = quotaTable.Columns.Add("clxs", typeof(decimal));
                clxs.DefaultValue = 1;

                DataColumn jxxs = quotaTable.Columns.Add("jxxs", typeof(decimal));
                jxxs.DefaultValue = 1;

                DataColumn zmlb = quotaTable.Columns.Add("zmlb", typeof(byte));
                zmlb.DefaultValue = 0;

                DataColumn csxm = quotaTable.Columns.Add("csxm", typeof(bool));
                csxm.DefaultValue = false;

                DataColumn tzxm = quotaTable.Columns.Add("tzxm", typeof(bool));
                tzxm.DefaultValue = false;

                DataColumn tzxx = quotaTable.Columns.Add("tzxx", typeof(string));
                tzxx.DefaultValue = "";

                DataColumn qdbm = quotaTable.Columns.Add("qdbm", typeof(string));
                qdbm.DefaultValue = "";

                DataColumn deid = quotaTable.Columns.Add("deid", typeof(int));
                deid.DefaultValue = 0;

                DataColumn mlid = quotaTable.Columns.Add("mlid", typeof(int));
                mlid.DefaultValue = 0;

                // chao and xjws are byte columns, so their values are limited to 0 through 255.
                DataColumn chao = quotaTable.Columns.Add("chao", typeof(byte));
                chao.DefaultValue = 0;

                DataColumn xjws = quotaTable.Columns.Add("xjws", typeof(byte));
                xjws.DefaultValue = 0;

                DataColumn fclr = quotaTable.Columns.Add("fclr", typeof(int));
                fclr.DefaultValue = 0;


                DataColumn hzbz = quotaTable.Columns.Add("hzbz", typeof(bool));
                hzbz.DefaultValue = false;
                #region
                // Runs after hzbz, the last Quota column, so every column including the two id
                // columns rejects DBNull.
                foreach (DataColumn column in quotaTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 详细表 表
            using (DataTable detailTable = Ds.Tables.Add("Detail"))
            {
                #region 详细表字段
                // dtxh starts at 0; nothing in this schema makes it unique.
                DataColumn dtxh = detailTable.Columns.Add("dtxh", typeof(int));
                dtxh.DefaultValue = 0;

                DataColumn clbh = detailTable.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = detailTable.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = detailTable.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = detailTable.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn yssj = detailTable.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                DataColumn jsjs = detailTable.Columns.Add("jsjs", typeof(string));
                jsjs.DefaultValue = "";

                DataColumn clyl = detailTable.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                // clbz defaults to 3 here but to 0 in Resolve, Again and Combine, so a new row's
                // clbz differs between these tables unless it is set explicitly.
                DataColumn clbz = detailTable.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 3;

                DataColumn iswz = detailTable.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn isrs = detailTable.Columns.Add("isrs", typeof(bool));
                isrs.DefaultValue = false;

                DataColumn iszc = detailTable.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                DataColumn dtid = detailTable.Columns.Add("dtid", typeof(int));
                // dtid counts up from 0 and is the parent key for Resolve rows through
                // DetailResolve.
                dtid.AutoIncrement = true;
                detailTable.PrimaryKey = new DataColumn[1] { dtid };

                // zmid is the child side of QuotaDetail; left at 0 it must match a Quota row whose
                // zmid is 0, or adding the row fails while constraints are enforced.
                DataColumn zmid = detailTable.Columns.Add("zmid", typeof(int));
                zmid.DefaultValue = 0;

                DataColumn rgf = detailTable.Columns.Add("rgf", typeof(decimal));
                rgf.DefaultValue = 0;

                DataColumn clf = detailTable.Columns.Add("clf", typeof(decimal));
                clf.DefaultValue = 0;

                DataColumn jxf = detailTable.Columns.Add("jxf", typeof(decimal));
                jxf.DefaultValue = 0;

                DataColumn tpbh = detailTable.Columns.Add("tpbh", typeof(string));
                tpbh.DefaultValue = "";

                DataColumn blog = detailTable.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                #region
                foreach (DataColumn column in detailTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 分解表 表
            // Resolve has the material columns of Detail apart from jsjs, rgf, clf, jxf and tpbh,
            // and links upward by dtid.
            using (DataTable resolveTable = Ds.Tables.Add("Resolve"))
            {
                #region 分解表字段
                DataColumn rsxh = resolveTable.Columns.Add("rsxh", typeof(int));
                rsxh.DefaultValue = 0;

                DataColumn clbh = resolveTable.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = resolveTable.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = resolveTable.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = resolveTable.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn yssj = resolveTable.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                DataColumn clyl = resolveTable.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn clbz = resolveTable.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 0;

                DataColumn iswz = resolveTable.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn isrs = resolveTable.Columns.Add("isrs", typeof(bool));
                isrs.DefaultValue = false;

                DataColumn iszc = resolveTable.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                DataColumn rsid = resolveTable.Columns.Add("rsid", typeof(int));
                // rsid counts up from 0 and is the parent key for Again rows through ResolveAgain.
                rsid.AutoIncrement = true;
                resolveTable.PrimaryKey = new DataColumn[1] { rsid };

                // dtid is the child side of DetailResolve, so its value must match an existing
                // Detail row's dtid while constraints are enforced; the default 0 matches only the
                // first Detail row.
                DataColumn dtid = resolveTable.Columns.Add("dtid", typeof(int));
                dtid.DefaultValue = 0;

                DataColumn blog = resolveTable.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                #region 不允许为空的字段
                foreach (DataColumn column in resolveTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion



            #region 再分解表 表
            // Again repeats most of Resolve's material columns but has no rsxh, isrs, dtid or blog
            // column, and adds the decimal ysjg.
            using (DataTable againTable = Ds.Tables.Add("Again"))
            {
                #region 再分解表字段
                DataColumn clbh = againTable.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = againTable.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = againTable.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = againTable.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn yssj = againTable.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                DataColumn clyl = againTable.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn clbz = againTable.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 0;

                DataColumn iswz = againTable.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn iszc = againTable.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                // agid is the key of the last table in the chain; no relation uses it as a parent.
                DataColumn agid = againTable.Columns.Add("agid", typeof(int));
                agid.AutoIncrement = true;
                againTable.PrimaryKey = new DataColumn[1] { agid };

                // rsid is the child side of ResolveAgain and links each Again row to one Resolve
                // row.
                DataColumn rsid = againTable.Columns.Add("rsid", typeof(int));
                rsid.DefaultValue = 0;

                DataColumn ysjg = againTable.Columns.Add("ysjg", typeof(decimal));
                ysjg.DefaultValue = 0;
                #region 不允许为空的字段
                foreach (DataColumn column in againTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion


            #region 合造么表 表
            // Combine has an auto-increment key but takes part in no relation, so nothing in this
            // schema ties its rows to Quota, Detail or the tables below it.
            using (DataTable combineTable = Ds.Tables.Add("Combine"))
            {

                #region 合造么表 字段
                DataColumn xhao = combineTable.Columns.Add("xhao", typeof(int));
                xhao.DefaultValue = 0;

                DataColumn clbs = combineTable.Columns.Add("clbs", typeof(string));
                clbs.DefaultValue = "";

                DataColumn clbh = combineTable.Columns.Add("clbh", typeof(string));
                clbh.DefaultValue = "";

                DataColumn clmc = combineTable.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = combineTable.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn clyl = combineTable.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn cljg = combineTable.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn scjg = combineTable.Columns.Add("scjg", typeof(decimal));
                scjg.DefaultValue = 0;

                DataColumn caic = combineTable.Columns.Add("caic", typeof(decimal));
                caic.DefaultValue = 0;

                DataColumn clbz = combineTable.Columns.Add("clbz", typeof(byte));
                clbz.DefaultValue = 0;

                DataColumn iswz = combineTable.Columns.Add("iswz", typeof(bool));
                iswz.DefaultValue = false;

                DataColumn isjx = combineTable.Columns.Add("isjx", typeof(bool));
                isjx.DefaultValue = false;

                DataColumn iszc = combineTable.Columns.Add("iszc", typeof(bool));
                iszc.DefaultValue = false;

                DataColumn isdy = combineTable.Columns.Add("isdy", typeof(bool));
                isdy.DefaultValue = false;

                DataColumn isjg = combineTable.Columns.Add("isjg", typeof(bool));
                isjg.DefaultValue = false;


                DataColumn yssj = combineTable.Columns.Add("yssj", typeof(decimal));
                yssj.DefaultValue = 0;

                DataColumn cbid = combineTable.Columns.Add("cbid", typeof(int));
                cbid.AutoIncrement = true;
                // cbid counts up from 0 like the other auto-increment keys, and making it the
                // primary key also makes it unique and non-null.
                combineTable.PrimaryKey = new DataColumn[1] { cbid };

                DataColumn beiz = combineTable.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                DataColumn blog = combineTable.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";
                #region 不允许为空的字段
                foreach (DataColumn column in combineTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                #endregion
            }
            #endregion

            #region 其他表 表
            // Other and Equip share the columns xhao, clmc, cldw, cljg, clyl, hjje and beiz; Other
            // also has blog, and each has its own key name.
            using (DataTable otherTable = Ds.Tables.Add("Other"))
            {
                #region 其他表 字段
                DataColumn xhao = otherTable.Columns.Add("xhao", typeof(int));
                xhao.DefaultValue = 0;

                DataColumn clmc = otherTable.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = otherTable.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = otherTable.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn clyl = otherTable.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn hjje = otherTable.Columns.Add("hjje", typeof(decimal));
                hjje.DefaultValue = 0;

                DataColumn qtid = otherTable.Columns.Add("qtid", typeof(int));
                qtid.AutoIncrement = true;
                otherTable.PrimaryKey = new DataColumn[1] { qtid };

                DataColumn blog = otherTable.Columns.Add("blog", typeof(string));
                blog.DefaultValue = "";

                DataColumn beiz = otherTable.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                #region 不允许为空的字段
                foreach (DataColumn column in otherTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion

                // DefaultView.Sort orders the table's default view by xhao ascending, while Rows
                // itself stays in insertion order, so only code reading through DefaultView sees
                // the sorted order. Rows left at the default xhao of 0 sort ahead of any with a
                // positive xhao. The sort is set after the columns exist, since a sort on an
                // unknown column name throws.
                otherTable.DefaultView.Sort = "xhao";
                #endregion
            }
            #endregion

            #region 机械表 表
            using (DataTable equipTable = Ds.Tables.Add("Equip"))
            {
                #region 机械表 字段
                DataColumn xhao = equipTable.Columns.Add("xhao", typeof(int));
                xhao.DefaultValue = 0;

                DataColumn clmc = equipTable.Columns.Add("clmc", typeof(string));
                clmc.DefaultValue = "";

                DataColumn cldw = equipTable.Columns.Add("cldw", typeof(string));
                cldw.DefaultValue = "";

                DataColumn cljg = equipTable.Columns.Add("cljg", typeof(decimal));
                cljg.DefaultValue = 0;

                DataColumn clyl = equipTable.Columns.Add("clyl", typeof(decimal));
                clyl.DefaultValue = 0;

                DataColumn hjje = equipTable.Columns.Add("hjje", typeof(decimal));
                hjje.DefaultValue = 0;

                DataColumn sbid = equipTable.Columns.Add("sbid", typeof(int));
                sbid.AutoIncrement = true;
                // sbid counts up from 0 and is Equip's only unique column.
                equipTable.PrimaryKey = new DataColumn[1] { sbid };

                DataColumn beiz = equipTable.Columns.Add("beiz", typeof(string));
                beiz.DefaultValue = "";

                #region 不允许为空的字段
                foreach (DataColumn column in equipTable.Columns)
                {
                    column.AllowDBNull = false;
                }
                #endregion
                // Same sort rule as Other: rows read through DefaultView come out ordered by xhao
                // ascending.
                equipTable.DefaultView.Sort = "xhao";
                #endregion
            }
            #endregion

            #region 费用表
            // Collect skips the table-wide non-null loop: only fymc, jsgs, code, beiz and xsxh get
            // AllowDBNull false, so its int, decimal and bool columns accept DBNull when it is
            // assigned, though new rows still start from their defaults.
            using (DataTable collectTable = Ds.Tables.Add("Collect"))
            {
                #region 费用表字段
                DataColumn fyxh = collectTable.Columns.Add("fyxh", typeof(int));
                fyxh.DefaultValue = 0;

                DataColumn fymc = collectTable.Columns.Add("fymc", typeof(string));
                fymc.DefaultValue = "";
                fymc.AllowDBNull = false;

                DataColumn jsgs = collectTable.Columns.Add("jsgs", typeof(string));
                jsgs.DefaultValue = "";
                jsgs.AllowDBNull = false;

                // jsjs is decimal here, while Detail has a string column of the same name.
                DataColumn jsjs = collectTable.Columns.Add("jsjs", typeof(decimal));
                jsjs.DefaultValue = 0;

                DataColumn rate = collectTable.Columns.Add("rate", typeof(decimal));
                rate.DefaultValue = 0;

                DataColumn fees = collectTable.Columns.Add("fees", typeof(decimal));
                fees.DefaultValue = 0;

                DataColumn code = collectTable.Columns.Add("code", typeof(string));
                code.DefaultValue = "";
                code.AllowDBNull = false;

                DataColumn beiz = collectTable.Columns.Add("beiz", typeof(string)); ;
                beiz.DefaultValue = "";
                beiz.AllowDBNull = false;

                DataColumn isxs = collectTable.Columns.Add("isxs", typeof(bool));
                isxs.DefaultValue = false;

                DataColumn isdy = collectTable.Columns.Add("isdy", typeof(bool));
                isdy.DefaultValue = false;

                DataColumn fyid = collectTable.Columns.Add("fyid", typeof(int));
                fyid.AutoIncrement = true;
                // Seed 1 makes the first Collect row's fyid 1 instead of the 0 that the other
                // auto-increment keys start from; the step stays 1, so ids run 1, 2, 3 and so on.
                fyid.AutoIncrementSeed = 1;
                collectTable.PrimaryKey = new DataColumn[1] { fyid };

                DataColumn dady = collectTable.Columns.Add("dady", typeof(int));
                dady.DefaultValue = 0;

                // Here type is an ordinary column, not a key as in Data, so duplicate and empty
                // values are allowed, and because it is left out of the non-null rule it also
                // accepts DBNull.
                DataColumn type = collectTable.Columns.Add("type", typeof(string));
                type.DefaultValue = "";

                DataColumn xsxh = collectTable.Columns.Add("xsxh", typeof(string));
                xsxh.DefaultValue = "";
                xsxh.AllowDBNull = false;

                DataColumn index = collectTable.Columns.Add("index", typeof(int));
                index.DefaultValue = 0;

                DataColumn error = collectTable.Columns.Add("error", typeof(bool));
                error.DefaultValue = false;
                #endregion
            }
            #endregion

            //工程信息表和工程量计算表，无关联
            //工程量计算表和分部数据表
            Ds.Relations.Add("SeparateQuota", Ds.Tables["Separate"].Columns["fbid"], Ds.Tables["Quota"].Columns["fbid"]);
            // Each Relations.Add also adds a ForeignKeyConstraint on the child column, and its
            // default delete and update rules are Cascade: removing a Quota row removes its Detail
            // rows and, through the next two relations, their Resolve and Again rows; removing a
            // Separate row starts the same cascade one level higher. Parent and child columns are
            // all int, which a relation requires to match. A misspelled table or column name would
            // make the lookup return null and Relations.Add fail.
            Ds.Relations.Add("QuotaDetail", Ds.Tables["Quota"].Columns["zmid"], Ds.Tables["Detail"].Columns["zmid"]);
            // With constraints enforced, a Resolve row can only be added when its dtid matches a
            // Detail row's dtid. Calling GetChildRows with "DetailResolve" on a Detail row returns
            // its Resolve rows.
            Ds.Relations.Add("DetailResolve", Ds.Tables["Detail"].Columns["dtid"], Ds.Tables["Resolve"].Columns["dtid"]);
            // ResolveAgain closes the chain, so GetChildRows with these four relation names can
            // walk from a Separate row down through Quota, Detail and Resolve to Again rows, and
            // GetParentRow walks back up.
            Ds.Relations.Add("ResolveAgain", Ds.Tables["Resolve"].Columns["rsid"], Ds.Tables["Again"].Columns["rsid"]);


            #endregion
        }
    }
}
