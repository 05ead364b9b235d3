namespace BelteVia {
    /// <summary>
    /// 表示计算文件的类
    /// </summary>
    internal partial class LeDoc {
        private void ConstructionDataSet() {
            ds = new System.Data.DataSet("TelneLix");
            #region 数据表结构
            #region 基本信息
            using (System.Data.DataTable table = ds.Tables.Add("Info")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("dwgc", typeof(bool));
                dc.DefaultValue = true;
                dc = table.Columns.Add("gcmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("bdbh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("qdk", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zybh", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("zydh", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("dedh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zrdw", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("isss", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("istd", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("hlws", typeof(byte));
                dc.DefaultValue = 4;
                dc = table.Columns.Add("zbmc", typeof(string));
                dc.DefaultValue = "建筑面积";
                dc = table.Columns.Add("jzmj", typeof(decimal));
                dc.DefaultValue = 0M;
                dc = table.Columns.Add("zbdw", typeof(string));
                dc.DefaultValue = "平方米";
                dc = table.Columns.Add("zjqz", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("qfid", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("qfms", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("drgc", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("qfy", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("fjxx", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("jsdw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("jsfr", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("sgqy", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("sgfr", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zjzx", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zxfr", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zjs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zgzh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zjy", typeof(string));
                dc.DefaultValue = "";
                table.Columns.Add("bzrq", typeof(System.DateTime));
                dc = table.Columns.Add("fhr", typeof(string));
                dc.DefaultValue = "";
                table.Columns.Add("fhrq", typeof(System.DateTime));
                dc = table.Columns.Add("sggq", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("bzje", typeof(decimal));
                dc.DefaultValue = 0.0M;
                dc = table.Columns.Add("zlcn", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("dblx", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("xmjl", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zzj", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("qdf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("rgf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("clf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("jxf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("glf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("lr", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("fx", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("wcf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("sbf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("zcf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("zgj", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("gr", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("rgjc", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("cljc", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("jxjc", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("rldljc", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("jxrgjc", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("jxrgf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("csf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("csf1", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("csf1_1", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("csf2", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("aqwm", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("qtf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("zygczgj", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("gf", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("sj", typeof(decimal));
                dc.DefaultValue = 0m;
                dc = table.Columns.Add("jgf", typeof(decimal));
                dc.DefaultValue = 0m;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 基本信息
            #endregion
            #region 分部表结构
            using (System.Data.DataTable table = ds.Tables.Add("Separate")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("fbxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("bh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("mc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("hj", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rgf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("clf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("glf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("lr", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("gf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("sj", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("fx", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("wcf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("sbf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("zcf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("zgj", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("gr", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rgjc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("cljc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxjc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rldljc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxrgjc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxrgf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("fbid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("tzxm", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("fclr", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("gather", typeof(bool));
                dc.DefaultValue = false;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 分部表结构
            #endregion
            #region 清单表结构
            using (System.Data.DataTable table = ds.Tables.Add("List")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("qdxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("bh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("mc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("dw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("ylgs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("gcyl", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("dj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("hj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("rgf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("jxf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("glf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("lr", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("gf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("sj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("fx", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("wcf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("sbf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("zcf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("zgj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("gr", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("rgjc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("cljc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("jxjc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("rldljc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("jxrgjc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("jxrgf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("qdid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("fbid", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("gcnr", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("jsgz", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("qdbm", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("tzxm", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("fclr", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("gather", typeof(bool));
                dc.DefaultValue = false;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 清单表结构
            #endregion
            #region 子目表结构
            using (System.Data.DataTable table = ds.Tables.Add("Quota")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("zmxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("dedh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("bh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("mc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("dw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("ylgs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("gcyl", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("dj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("hj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("rgf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("jxf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("glf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("lr", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("gf", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("sj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("fx", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zmid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("qdid", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("scrg", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("sccl", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("scjx", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("wcf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("sbf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("zcf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("zgj", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("gr", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rgjc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("cljc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxjc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rldljc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxrgjc", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxrgf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rgfc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clfc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("jxfc", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("rgxs", typeof(decimal));
                dc.DefaultValue = 1;
                dc = table.Columns.Add("clxs", typeof(decimal));
                dc.DefaultValue = 1;
                dc = table.Columns.Add("jxxs", typeof(decimal));
                dc.DefaultValue = 1;
                dc = table.Columns.Add("ctbm", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("zmlb", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("csxm", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("tzxm", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("tzxx", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("deid", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("mlid", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("chao", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("xjws", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("sdqf", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("fclr", typeof(int));
                dc.DefaultValue = 0;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 子目表结构
            #endregion
            #region 定额表结构
            using (System.Data.DataTable table = ds.Tables.Add("Detail")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("dtxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("clbh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cldw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cljg", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("scjg", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("jsjs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clyl", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clbz", typeof(byte));
                dc.DefaultValue = 3;
                dc = table.Columns.Add("iswz", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("isrs", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("iszc", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("iszg", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("ispb", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("dtid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("zmid", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rgf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("clf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("jxf", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("tpbh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("blog", typeof(string));
                dc.DefaultValue = "";
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 定额表结构
            #endregion
            #region 解析表结构
            using (System.Data.DataTable table = ds.Tables.Add("Resolve")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("rsxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("clbh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cldw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cljg", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("scjg", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clyl", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clbz", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("iswz", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("isrs", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("iszc", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("iszg", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("ispb", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("rsid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("dtid", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("blog", typeof(string));
                dc.DefaultValue = "";
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 解析表结构
            #endregion
            #region 二次解析表结构
            using (System.Data.DataTable table = ds.Tables.Add("Again")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("clbh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cldw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cljg", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("scjg", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clyl", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("clbz", typeof(byte));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("iswz", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("iszc", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("iszg", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("ispb", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("agid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("rsid", typeof(int));
                dc.DefaultValue = 0;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } //二次解析表结构
            #endregion
            #region 费用表结构
            using (System.Data.DataTable table = ds.Tables.Add("Cost")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("fyxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("fymc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("jsgs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("rate", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("fees", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("code", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("fyid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("zmid", typeof(int));
                dc.DefaultValue = 0;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 费用表结构
            #endregion
            #region 结构特征表结构
            using (System.Data.DataTable table = ds.Tables.Add("Feature")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("tzxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("tzmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("tzms", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("tzid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("qdid", typeof(int));
                dc.DefaultValue = 0;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 结构特征表结构
            #endregion
            #region 费用类型表结构
            using (System.Data.DataTable table = ds.Tables.Add("CostType")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("ctid", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("ctmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("ctbm", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("expr", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 费用类型表结构
            #endregion
            #region 费用模板表结构
            using (System.Data.DataTable table = ds.Tables.Add("CostModule")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("ctid", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("fyxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("fymc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("jsgs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("rate", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("code", typeof(string));
                dc.DefaultValue = "";
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 费用模板表结构
            #endregion

            #region 使用表结构生成不同属性的类型表
            //清单
            ds.Relations.Add("SeparateList", ds.Tables["Separate"].Columns["fbid"], ds.Tables["List"].Columns["fbid"]);
            ds.Relations.Add("ListQuota", ds.Tables["List"].Columns["qdid"], ds.Tables["Quota"].Columns["qdid"]);
            //定额子目
            ds.Relations.Add("QuotaDetail", ds.Tables["Quota"].Columns["zmid"], ds.Tables["Detail"].Columns["zmid"]);
            //定额
            ds.Relations.Add("DetailResolve", ds.Tables["Detail"].Columns["dtid"], ds.Tables["Resolve"].Columns["dtid"]);
            //解析人材机
            ds.Relations.Add("ResolveAgain", ds.Tables["Resolve"].Columns["rsid"], ds.Tables["Again"].Columns["rsid"]);
            //结构特征
            ds.Relations.Add("ListFeature", ds.Tables["List"].Columns["qdid"], ds.Tables["Feature"].Columns["qdid"]);
            //费用
            ds.Relations.Add("QuotaCost", ds.Tables["Quota"].Columns["zmid"], ds.Tables["Cost"].Columns["zmid"]);
            #endregion
            #endregion
            #region 措施表结构
            using (System.Data.DataTable table = ds.Tables.Add("Measure")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("csxh", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("bm", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("mc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("gs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("js", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("bl", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("je", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("aqwm", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("csid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 措施表结构
            #endregion
            #region 其他表结构
            using (System.Data.DataTable table = ds.Tables.Add("Other")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("xh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("mc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("dw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("je", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("otid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("dady", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("otxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("index", typeof(short));
                dc.DefaultValue = 0;
                table.DefaultView.Sort = "index";
                dc = table.Columns.Add("have", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("double", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("hcalc", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("percent", typeof(bool));
                dc.DefaultValue = false;
                dc = table.Columns.Add("gather", typeof(bool));
                dc.DefaultValue = true;
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 其他表结构
            using (System.Data.DataTable table = ds.Tables.Add("OtherSub")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("xh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("bh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("mc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("dw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("sl", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("dj", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("je", typeof(decimal));
                dc.DefaultValue = (decimal)0;
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("osid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("dady", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("osxh", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("index", typeof(short));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("otid", typeof(int));
                dc.DefaultValue = 0;
                table.DefaultView.Sort = "index";
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } // end 其他表结构
            ds.Relations.Add("OtherPriSub", ds.Tables["Other"].Columns["otid"], ds.Tables["OtherSub"].Columns["otid"]);
            #endregion
            #region 材料组合表结构
            using (System.Data.DataTable table = ds.Tables.Add("Combine")) { //构建材料组合表
                System.Data.DataColumn dc;
                //存储记录唯一ID（增加记录时产生）
                dc = table.Columns.Add("cbid", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                //所属 　（0-人工，1-材料，2-机械）
                dc = table.Columns.Add("clbs", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //材料编号
                dc = table.Columns.Add("clbh", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //材料名称
                dc = table.Columns.Add("clmc", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //计量单位
                dc = table.Columns.Add("cldw", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //材料数量
                dc = table.Columns.Add("clyl", typeof(decimal));
                dc.DefaultValue = 0.0m;
                //材料价格
                dc = table.Columns.Add("cljg", typeof(decimal));
                dc.DefaultValue = 0.0m;
                //市场价格
                dc = table.Columns.Add("scjg", typeof(decimal));
                dc.DefaultValue = 0.0m;
                //市场合价
                dc = table.Columns.Add("schj", typeof(decimal));
                dc.DefaultValue = 0.0m;
                dc.Expression = "scjg * clyl";
                //类别
                dc = table.Columns.Add("clbz", typeof(byte));
                dc.DefaultValue = 3;
                //是否为未组价材料
                dc = table.Columns.Add("iswz", typeof(bool));
                dc.DefaultValue = false;
                //是否为机械 
                dc = table.Columns.Add("isjx", typeof(bool));
                dc.DefaultValue = false;
                //是否为主材
                dc = table.Columns.Add("iszc", typeof(bool));
                dc.DefaultValue = false;
                //是否为主工
                dc = table.Columns.Add("iszg", typeof(bool));
                dc.DefaultValue = false;
                //是否为配比
                dc = table.Columns.Add("ispb", typeof(bool));
                dc.DefaultValue = false;
                //是否为基价（配合价差分析使用，得到基价项目）
                dc = table.Columns.Add("isjg", typeof(bool));
                dc.DefaultValue = false;
                //系数（配合价差分析时使用，用于确定基价项目所处的系数）
                dc = table.Columns.Add("jgyl", typeof(decimal));
                dc.DefaultValue = 0m;
                //厂家与型号
                dc = table.Columns.Add("cj", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //产地
                dc = table.Columns.Add("cd", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //备注
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //标识
                dc = table.Columns.Add("blog", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                //指示该记录是否被改变，当用户通过此记录进行修改时，改变
                dc = table.Columns.Add("changed", typeof(bool));
                dc.DefaultValue = false;
            } // end 材料组合表结构
            #endregion

            #region 费用汇总表结构
            using (System.Data.DataTable table = ds.Tables.Add("Collect")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("fyxh", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("fymc", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                dc = table.Columns.Add("jsgs", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                dc = table.Columns.Add("jsjs", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("rate", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("fees", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("code", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                dc = table.Columns.Add("fyid", typeof(int));
                dc.AutoIncrement = true;
                dc.AutoIncrementSeed = 1L;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("dady", typeof(int));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("expd", typeof(bool));
                dc.DefaultValue = true;
                dc = table.Columns.Add("xsxh", typeof(string));
                dc.DefaultValue = "";
                dc.AllowDBNull = false;
                dc = table.Columns.Add("index", typeof(int));
                dc.DefaultValue = 0;
            } // end 费用汇总表结构
            #endregion
            #region 分部间的人材机表结构
            using (System.Data.DataTable table = ds.Tables.Add("Fbrgycl")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("clxh", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("clbh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cldw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clyl", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("scjg", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("schj", typeof(decimal));
                dc.DefaultValue = 0;
                dc.Expression = "scjg * clyl";
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } //end 分部间人材机表结构
            #endregion
            #region 暂估材料存储表结构
            using (System.Data.DataTable table = ds.Tables.Add("ZyclSb")) {
                System.Data.DataColumn dc;
                dc = table.Columns.Add("clxh", typeof(int));
                dc.AutoIncrement = true;
                table.PrimaryKey = new System.Data.DataColumn[] { dc };
                dc = table.Columns.Add("clbh", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clmc", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("gycs", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("cldw", typeof(string));
                dc.DefaultValue = "";
                dc = table.Columns.Add("clyl", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("scjg", typeof(decimal));
                dc.DefaultValue = 0;
                dc = table.Columns.Add("schj", typeof(decimal));
                dc.DefaultValue = 0;
                dc.Expression = "scjg * clyl";
                dc = table.Columns.Add("beiz", typeof(string));
                dc.DefaultValue = "";
                foreach (System.Data.DataColumn col in table.Columns) {
                    col.AllowDBNull = false;
                }
            } //end 暂估材料存储表结构
            #endregion
        }
    }
}
