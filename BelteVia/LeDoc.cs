/*
 * Wraps one project file as a DataSet. Load clears the set, reads the XML into the existing schema
 * and upgrades older LN2017 files whose Info has no csf1_1 element. For files where Dwgc is true
 * it also resumes id numbering and fills the display tables, then optionally wires the per-table
 * ColumnChanged handlers before accepting all changes. Save deletes Combine rows with zero clyl
 * and writes the XML back to the path Load recorded. Most properties read or write a column of the
 * first Info row. The cost methods copy rule rows between TelneLix.CostRule objects and the
 * CostType and CostModule tables.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace BelteVia
{
    /// <summary>
    /// 封装处理工程文件
    /// </summary>
    internal partial class LeDoc : IDisposable, INotifyPropertyChanged
    {
        #region 事件委托

        /// <summary>
        /// 工程信息改变事件委托
        /// </summary>
        public event EnginneringInfoChangedEventHandler EnginneringInfoChanged;

        /// <summary>
        /// 清单计价完成事件
        /// </summary>
        public event QuotaCalcCompletedEventHandler QuotaCalcCompleted;

        /// <summary>
        /// 进度条事件
        /// </summary>
        public event ProgressBarEventHandler ProgressBarEvent;

        #endregion

        #region 构造函数

        /// <summary>
        /// Runs the six set-up steps in this order. Load afterwards dereferences ds, SepLstQutTable
        /// and DetailResolveTable directly, so those must exist before Load is called.
        /// </summary>
        public LeDoc()
        {
            ConstructionDataSet();
            ConstructionCostCodeEnum();
            ConstructionTzxmJsjsEnum();
            ConstructionCollectCodeEnum();
            ConstructionSepLstQut();
            ConstructionDetailResolve();
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="ledocPath">文件路径</param>
        /// <param name="enableColumnChangedEvents">表列的更改事件标记</param>
        public void Load(string ledocPath, bool enableColumnChangedEvents)
        {
            // Stored first because both ReadXml and the XElement check below read the file through
            // LeDocPath. Save also relies on it, so Save writes nothing until Load has run once.
            leDocPath = ledocPath;

            //关闭表列的更改事件
            ds.Tables["Info"].ColumnChanged -= InfoColumn_Changed;
            // Every handler is detached before reading, so that neither the bulk load nor the
            // recalculations below fire per-cell change logic. Removing a handler that is not
            // attached does nothing. Detaching first also keeps a second Load from attaching each
            // handler twice.
            ds.Tables["Separate"].ColumnChanged -= SeparateColumn_Changed;
            ds.Tables["List"].ColumnChanged -= ListColumn_Changed;
            ds.Tables["Feature"].ColumnChanged -= FeatureColumn_Changed;
            ds.Tables["Quota"].ColumnChanged -= QuotaColumn_Changed;
            ds.Tables["Detail"].ColumnChanged -= DetailColumn_Changed;
            ds.Tables["Resolve"].ColumnChanged -= ResolveColumn_Changed;
            ds.Tables["Cost"].ColumnChanged -= CostColumn_Changed;
            ds.Tables["Measure"].ColumnChanged -= MeasureColumn_Changed;
            ds.Tables["Other"].ColumnChanged -= OtherColumn_Changed;
            // Other and OtherSub share one handler, so it has to cope with rows of both tables.
            ds.Tables["OtherSub"].ColumnChanged -= OtherColumn_Changed;
            ds.Tables["Combine"].ColumnChanged -= CombineColumn_Changed;
            ds.Tables["Collect"].ColumnChanged -= CollectColumn_Changed;
            SepLstQutTable.ColumnChanged -= SepLstQutColumn_Changed;
            DetailResolveTable.ColumnChanged -= DetailResolveColumn_Changed;

            //读取工程文件
            Ds.Clear();
            // IgnoreSchema skips any inline schema in the file and fills the schema already built
            // in the DataSet. Elements in the file with no matching table or column are dropped.
            // Ds.Clear just before this keeps rows from an earlier Load from mixing in.
            Ds.ReadXml(LeDocPath, System.Data.XmlReadMode.IgnoreSchema);
            //LN2017清单库的旧文件，按调整后的措施费重新计算
            if (Dwgc && Qdk == "LN2017")
            {
                // The raw XML is read a second time because the DataSet schema already has a
                // csf1_1 column (Csf1_1 reads it). Only the file itself shows whether the element
                // was actually saved.
                XElement xmlDoc = XElement.Load(LeDocPath);
                XElement xmlInfo = xmlDoc.Element("Info");
                // Only files whose Info element lacks csf1_1 are upgraded. The steps run in a
                // fixed order: QdGather, then CalcMeasure, then the jsgs rewrite, then
                // CalcCollect, so the Collect totals are recalculated after the formulas change.
                if (xmlInfo.Element("csf1_1") == null)
                {
                    //计算清单综合单价
                    QdGather();
                    //重新计算工程量
                    CalcMeasure();
                    //费率数据修改为调整后的
                    using (DataView dvCollect = new DataView(Ds.Tables["Collect"], "jsgs='CSF1' Or jsgs='CSF2'", "", DataViewRowState.CurrentRows))
                    {
                        // The view selects Collect rows whose jsgs is exactly CSF1 or CSF2, among
                        // current (not deleted) rows.
                        foreach (DataRowView drvCollect in dvCollect)
                        {
                            // The old value is captured before any assignment, so each row gets at
                            // most one rewrite. A row with "CSF1" becomes "CSF1_1". A row with
                            // "CSF2" becomes "CSF-CSF1_1". Other values are left unchanged.
                            string jsgs = (string)drvCollect["jsgs"];
                            if (jsgs == "CSF1")
                            {
                                drvCollect["jsgs"] = "CSF1_1";
                            }
                            if (jsgs == "CSF2")
                            {
                                drvCollect["jsgs"] = "CSF-CSF1_1";
                            }
                        }
                    }
                    //工料机统计
                    CalcCollect();
                }
            }

            // Dwgc reads the first Info row, so Info must contain at least one row after ReadXml.
            // When Dwgc is false, no id seeding and no display-table filling happen.
            if (Dwgc)
            {
                //设置自动增量取值
                SetTableAutoIncrement("Separate", "fbid");
                // Each id column continues numbering after the highest id already loaded. New rows
                // then do not reuse an id from the file.
                SetTableAutoIncrement("List", "qdid");
                SetTableAutoIncrement("Feature", "tzid");
                SetTableAutoIncrement("Quota", "zmid");
                SetTableAutoIncrement("Detail", "dtid");
                SetTableAutoIncrement("Resolve", "rsid");
                SetTableAutoIncrement("Again", "agid");
                SetTableAutoIncrement("Cost", "fyid");
                SetTableAutoIncrement("Measure", "csid");
                SetTableAutoIncrement("Other", "otid");
                SetTableAutoIncrement("OtherSub", "osid");
                SetTableAutoIncrement("Combine", "cbid");
                //填充显示专用的表格
                FillSepLstQutTable();
                OrderOther(0, "", 0);
            }

            //打开表列的更改事件
            if (enableColumnChangedEvents == true)
            {
                // Handlers are attached only after all loading and recalculation are done. If
                // enableColumnChangedEvents is false, the tables stay unhooked until some other
                // code attaches them.
                ds.Tables["Info"].ColumnChanged += InfoColumn_Changed;
                ds.Tables["Separate"].ColumnChanged += SeparateColumn_Changed;
                ds.Tables["List"].ColumnChanged += ListColumn_Changed;
                ds.Tables["Feature"].ColumnChanged += FeatureColumn_Changed;
                ds.Tables["Quota"].ColumnChanged += QuotaColumn_Changed;
                ds.Tables["Detail"].ColumnChanged += DetailColumn_Changed;
                ds.Tables["Resolve"].ColumnChanged += ResolveColumn_Changed;
                ds.Tables["Cost"].ColumnChanged += CostColumn_Changed;
                ds.Tables["Measure"].ColumnChanged += MeasureColumn_Changed;
                ds.Tables["Other"].ColumnChanged += OtherColumn_Changed;
                ds.Tables["OtherSub"].ColumnChanged += OtherColumn_Changed;
                ds.Tables["Combine"].ColumnChanged += CombineColumn_Changed;
                ds.Tables["Collect"].ColumnChanged += CollectColumn_Changed;
                SepLstQutTable.ColumnChanged += SepLstQutColumn_Changed;
                DetailResolveTable.ColumnChanged += DetailResolveColumn_Changed;
            }

            // Everything read and recalculated above is marked unchanged. HasChanges therefore
            // returns false straight after Load, and the LN2017 upgrade only counts as an edit if
            // something changes later.
            Ds.AcceptChanges();

            //工程数据初始化
            Qdrj = Rgf + Jxf;
            // These three values live in fields, not in the DataSet, so setting them after
            // AcceptChanges marks nothing as changed. They only raise PropertyChanged. For
            // example, Rgf 1000 and Jxf 200 give Qdrj 1200. Zzjd is whatever
            // TelneLix.Common.ConvertToCapitalRMB returns for Zzj.
            Jjzb = CalcJjzb();
            Zzjd = TelneLix.Common.ConvertToCapitalRMB(Zzj);
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        public void Save()
        {
            //实际人材机统计数量为0
            using (DataView dvCombine = new DataView(ds.Tables["Combine"], "clyl = 0", "", DataViewRowState.CurrentRows))
            {
                // The view picks current Combine rows whose clyl equals 0. Delete only marks each
                // row as deleted. WriteXml below then leaves it out, and AcceptChanges removes it
                // for good.
                foreach (DataRowView drvSetArea in dvCombine)
                {
                    drvSetArea.Delete();
                }
            }

            //保存文件
            if (LeDocPath != null)
            {
                // WriteXml with no mode writes data only, with no schema. This matches Load, which
                // reads with IgnoreSchema into the built-in schema. If LeDocPath is null, the
                // deleted Combine rows stay pending and HasChanges remains true.
                Ds.WriteXml(LeDocPath);
                Ds.AcceptChanges();
            }
        }

        /// <summary>
        /// 内容是否更改
        /// </summary>
        /// <returns></returns>
        public bool HasChanges()
        {
            // True after any row add, delete or cell edit since the last AcceptChanges from Load,
            // Save or the Gcmc setter.
            return Ds.HasChanges();
        }

        /// <summary>
        /// 设置表自动增量
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="fieldName">字段名</param>
        private void SetTableAutoIncrement(string tableName, string fieldName)
        {
            // Works on the table looked up by name in Ds. fieldName must be a column of that table
            // and hold integer-convertible values.
            using (DataTable table = Ds.Tables[tableName])
            {
                //设置表的自动增量取值
                DataRow[] rows = table.Select("", fieldName + " DESC");
                int seedNumber = 0;
                if (rows.Count() > 0)
                {
                    // Math.Max keeps the seed at 0 or more when the largest stored id is negative.
                    // For example, ids 3, 7 and 5 give seedNumber 7, so the next new row gets 8.
                    // An empty table starts at 1.
                    seedNumber = Math.Max(0, Convert.ToInt32(rows[0][fieldName]));
                }
                // Seed and step apply to rows added after this call. Rows already loaded keep
                // their ids.
                table.Columns[fieldName].AutoIncrementSeed = seedNumber + 1;
                table.Columns[fieldName].AutoIncrementStep = 1;
            }
        }

        #endregion

        #region IDisposable成员

        /// <summary>
        /// 销毁对象
        /// </summary>
        public void Dispose()
        {
            // Disposes the current DataSet instance. After this, the tables and the properties
            // below are not usable.
            Ds.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region 属性定义

        //文件路径
        private string leDocPath;
        public string LeDocPath
        {
            // Read-only from outside. Only Load sets it.
            get { return leDocPath; }
        }

        //整体数据集
        private DataSet ds;
        public DataSet Ds
        {
            // Same field that Load, Save and every Info property use as ds. Assigning a new
            // DataSet here makes them all work on that instance.
            get { return ds; }
            set { ds = value; }
        }

        //专用的按工程量计算显示的表，分部分项及措施费清单表
        private DataTable tableSepLstQut;
        /// <summary>
        /// Filled by FillSepLstQutTable during Load, and has its own ColumnChanged handler separate
        /// from the DataSet tables.
        /// </summary>
        public DataTable SepLstQutTable
        {
            get { return tableSepLstQut; }
        }

        //专用的按详细计价问题显示的表
        private DataTable tableDetailResolve;
        public DataTable DetailResolveTable
        {
            get { return tableDetailResolve; }
        }

        //安装专业常用的费用代码枚举
        public DataTable CostCodeEnum { get; private set; }

        //投资项目阶段枚举
        public DataTable TzxmJsjsEnum { get; private set; }

        //工料机费率枚举
        public DataTable CollectCodeEnum { get; private set; }

        //需要重新计价，否则竣工模式无法显示
        public bool NeedAnalyse { get; private set; }

        //读取Info表中关键字段
        public bool Dwgc
        {
            get
            {
                // Convert.ToBoolean throws on DBNull, so the dwgc cell must hold a value. Every
                // Info property here reads row 0 and fails if Info has no rows.
                return Convert.ToBoolean(ds.Tables["Info"].Rows[0]["dwgc"]);
            }
        }

        public string Gcmc
        {
            get
            {
                return Convert.ToString(Ds.Tables["Info"].Rows[0]["gcmc"]);
            }
            set
            {
                // The pending-changes state is taken before the write. If the set was clean,
                // AcceptChanges after the write keeps it clean, so renaming alone never makes
                // HasChanges true. If edits were already pending, the rename simply joins them.
                // ColumnChanged still fires for the write.
                bool changesYn = Ds.HasChanges();
                Ds.Tables["Info"].Rows[0]["gcmc"] = value;
                if (changesYn == false)
                {
                    Ds.AcceptChanges();
                }
            }
        }

        public string Bdbh
        {
            get
            {
                // Convert.ToString turns DBNull into an empty string, so the string properties
                // never return null for an empty cell.
                return Convert.ToString(ds.Tables["Info"].Rows[0]["bdbh"]);
            }
            set
            {
                // Unlike Gcmc, this and the other plain setters leave the row modified. They also
                // fire InfoColumn_Changed when Load attached it.
                ds.Tables["Info"].Rows[0]["bdbh"] = value;
            }
        }

        public string Qdk
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["qdk"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["qdk"] = value;
            }
        }

        public byte Zybh
        {
            get
            {
                return Convert.ToByte(ds.Tables["Info"].Rows[0]["zybh"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zybh"] = value;
            }
        }

        public byte Zydh
        {
            get
            {
                return Convert.ToByte(ds.Tables["Info"].Rows[0]["zydh"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zydh"] = value;
            }
        }

        public string Dedh
        {
            get
            {
                return Convert.ToString(Ds.Tables["Info"].Rows[0]["dedh"]);
            }
            set
            {
                Ds.Tables["Info"].Rows[0]["dedh"] = value;
            }
        }

        public bool Zrdw
        {
            get
            {
                return Convert.ToBoolean(ds.Tables["Info"].Rows[0]["zrdw"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zrdw"] = value;
            }
        }

        public bool Isss
        {
            get
            {
                return Convert.ToBoolean(ds.Tables["Info"].Rows[0]["isss"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["isss"] = value;
            }
        }

        public bool Istd
        {
            get
            {
                return Convert.ToBoolean(ds.Tables["Info"].Rows[0]["istd"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["istd"] = value;
            }
        }

        public byte Hlws
        {
            get
            {
                return Convert.ToByte(ds.Tables["Info"].Rows[0]["hlws"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["hlws"] = value;
            }
        }

        public string Zbmc
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zbmc"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zbmc"] = value;
            }
        }

        public decimal Jzmj
        {
            get
            {
                // A direct unbox: the cell must hold a boxed decimal. DBNull or any other numeric
                // type throws InvalidCastException. Every decimal property below reads its column
                // the same way.
                return (decimal)(ds.Tables["Info"].Rows[0]["jzmj"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jzmj"] = value;
            }
        }

        public string Zbdw
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zbdw"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zbdw"] = value;
            }
        }

        public bool Zjqz
        {
            get
            {
                return Convert.ToBoolean(ds.Tables["Info"].Rows[0]["zjqz"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zjqz"] = value;
            }
        }

        public int Qfid
        {
            get
            {
                // Convert.ToInt32 accepts any convertible numeric or numeric string, but throws on
                // DBNull.
                return Convert.ToInt32(ds.Tables["Info"].Rows[0]["qfid"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["qfid"] = value;
            }
        }

        public string Qfms
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["qfms"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["qfms"] = value;
            }
        }

        public bool Drgc
        {
            get
            {
                return Convert.ToBoolean(ds.Tables["Info"].Rows[0]["drgc"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["drgc"] = value;
            }
        }

        public bool Qfy
        {
            get
            {
                return Convert.ToBoolean(ds.Tables["Info"].Rows[0]["qfy"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["qfy"] = value;
            }
        }

        public string Jsdw
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["jsdw"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jsdw"] = value;
            }
        }

        public string Jsfr
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["jsfr"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jsfr"] = value;
            }
        }

        public string Sgqy
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["sgqy"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["sgqy"] = value;
            }
        }

        public string Sgfr
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["sgfr"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["sgfr"] = value;
            }
        }

        public string Zjzx
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zjzx"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zjzx"] = value;
            }
        }

        public string Zxfr
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zxfr"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zxfr"] = value;
            }
        }

        public string Zjs
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zjs"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zjs"] = value;
            }
        }

        public string Zgzh
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zgzh"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zgzh"] = value;
            }
        }

        public string Zjy
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zjy"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zjy"] = value;
            }
        }

        public DateTime Bzrq
        {
            get
            {
                // Convert.ToDateTime throws on DBNull, so bzrq must be filled for this getter to
                // work.
                return Convert.ToDateTime(ds.Tables["Info"].Rows[0]["bzrq"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["bzrq"] = value;
            }
        }

        public string Fhr
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["fhr"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["fhr"] = value;
            }
        }

        public DateTime Fhrq
        {
            get
            {
                return Convert.ToDateTime(ds.Tables["Info"].Rows[0]["fhrq"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["fhrq"] = value;
            }
        }

        public int Sggq
        {
            get
            {
                return Convert.ToInt32(ds.Tables["Info"].Rows[0]["sggq"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["sggq"] = value;
            }
        }

        public decimal Bzje
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["bzje"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["bzje"] = value;
            }
        }

        public string Zlcn
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["zlcn"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zlcn"] = value;
            }
        }

        public byte Dblx
        {
            get
            {
                return Convert.ToByte(ds.Tables["Info"].Rows[0]["dblx"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["dblx"] = value;
            }
        }

        public string Xmjl
        {
            get
            {
                return Convert.ToString(ds.Tables["Info"].Rows[0]["xmjl"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["xmjl"] = value;
            }
        }

        public decimal Qdf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["qdf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["qdf"] = value;
            }
        }

        public decimal Rgf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["rgf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["rgf"] = value;
            }
        }

        public decimal Clf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["clf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["clf"] = value;
            }
        }

        public decimal Jxf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["jxf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jxf"] = value;
            }
        }

        public decimal Glf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["glf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["glf"] = value;
            }
        }

        public decimal Lr
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["lr"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["lr"] = value;
            }
        }

        public decimal Fx
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["fx"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["fx"] = value;
            }
        }

        public decimal Wcf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["wcf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["wcf"] = value;
            }
        }

        public decimal Sbf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["sbf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["sbf"] = value;
            }
        }

        public decimal Zcf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["zcf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zcf"] = value;
            }
        }

        public decimal Zgj
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["zgj"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zgj"] = value;
            }
        }

        public decimal Gr
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["gr"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["gr"] = value;
            }
        }

        public decimal Rgjc
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["rgjc"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["rgjc"] = value;
            }
        }

        public decimal Cljc
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["cljc"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["cljc"] = value;
            }
        }

        public decimal Jxjc
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["jxjc"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jxjc"] = value;
            }
        }

        public decimal Rldljc
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["rldljc"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["rldljc"] = value;
            }
        }

        public decimal Jxrgjc
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["jxrgjc"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jxrgjc"] = value;
            }
        }

        public decimal Jxrgf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["jxrgf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jxrgf"] = value;
            }
        }

        public decimal Csf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["csf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["csf"] = value;
            }
        }

        public decimal Csf1
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["csf1"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["csf1"] = value;
            }
        }

        public decimal Csf1_1
        {
            get
            {
                // Files upgraded in Load may have no value saved for csf1_1, so this cast depends
                // on what the later recalculation writes into the cell.
                return (decimal)(ds.Tables["Info"].Rows[0]["csf1_1"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["csf1_1"] = value;
            }
        }

        public decimal Csf2
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["csf2"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["csf2"] = value;
            }
        }

        public decimal Aqwm
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["aqwm"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["aqwm"] = value;
            }
        }

        public decimal Qtf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["qtf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["qtf"] = value;
            }
        }

        public decimal Zygczgj
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["zygczgj"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zygczgj"] = value;
            }
        }

        public decimal Gf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["gf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["gf"] = value;
            }
        }

        public decimal Sj
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["sj"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["sj"] = value;
            }
        }

        public decimal Jgf
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["jgf"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["jgf"] = value;
            }
        }

        public decimal Zzj
        {
            get
            {
                return (decimal)(ds.Tables["Info"].Rows[0]["zzj"]);
            }
            set
            {
                ds.Tables["Info"].Rows[0]["zzj"] = value;
            }
        }

        public string CalcJjzb()
        {
            // Stays empty when Jzmj is 0, which avoids dividing by zero. Jjzb then becomes an
            // empty string.
            string result = "";
            if (Jzmj != 0)
            {
                // Rounds half away from zero to two places before formatting. For example, Zzj
                // 123456.785 and Jzmj 100 give 1234.56785, which becomes "1234.57元/" followed by
                // Zbdw. A negative Jzmj gives a negative figure.
                result = String.Format("{0:F2}元/{1}", decimal.Round(Zzj / Jzmj, 2, MidpointRounding.AwayFromZero), Zbdw);
            }
            return result;
        }

        /// <summary>
        /// 属性值改变事件，仅用于数据绑定显示
        /// </summary>
        private PropertyChangedEventHandler propertyChanged = (sender, e) => { };
        /// <summary>
        /// The backing delegate starts as a no-op lambda. The setters below can therefore invoke it
        /// without a null check, even when nobody subscribes. Removing subscribers never removes
        /// that initial no-op.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Delegate.Combine adds the handler to the end of the list, so handlers run in
                // subscription order. Adding the same handler twice makes it run twice.
                this.propertyChanged = (PropertyChangedEventHandler)System.Delegate.Combine(this.propertyChanged, value);
            }
            remove
            {
                this.propertyChanged = (PropertyChangedEventHandler)System.Delegate.Remove(this.propertyChanged, value);
            }
        }

        //清单单方人材费
        private decimal qdrj;
        public decimal Qdrj
        {
            get
            {
                return qdrj;
            }
            set
            {
                // PropertyChanged fires only on a real change, so assigning an equal total again
                // does not refresh bindings.
                if (qdrj != value)
                {
                    qdrj = value;
                    propertyChanged(this, new PropertyChangedEventArgs("Qdrj"));
                }
            }
        }

        //总造价大写
        private string zzjd;
        public string Zzjd
        {
            get
            {
                return zzjd;
            }
            set
            {
                // String comparison is by value, so the same amount text again does nothing.
                if (zzjd != value)
                {
                    zzjd = value;
                    propertyChanged(this, new PropertyChangedEventArgs("Zzjd"));
                }
            }
        }

        //建价指标
        private string jjzb;
        public string Jjzb
        {
            get
            {
                return jjzb;
            }
            set
            {
                if (jjzb != value)
                {
                    jjzb = value;
                    propertyChanged(this, new PropertyChangedEventArgs("Jjzb"));
                }
            }
        }

        private void InfoColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            // Only changes to jzmj, zjqz, zbdw and dedh trigger a full Collect recalculation. Any
            // other Info column goes straight to the event below.
            if (e.Column.ColumnName == "jzmj" ||
                e.Column.ColumnName == "zjqz" ||
                e.Column.ColumnName == "zbdw" ||
                e.Column.ColumnName == "dedh")
            {
                // The Collect handler is detached while CalcCollect writes, so the recalculated
                // cells do not each start Collect change logic. It is attached again afterwards.
                Ds.Tables["Collect"].ColumnChanged -= CollectColumn_Changed;
                CalcCollect();
                Ds.Tables["Collect"].ColumnChanged += CollectColumn_Changed;
            }

            // Raised for every Info column change, including the four above, with the changed
            // column's name. It is raised after any recalculation has finished.
            EnginneringInfoChanged(e.Column.ColumnName);
        }

        #endregion

        #region 形成安装工程成本

        //根据成本模板规则记录来复制到工程上
        public void CopyCostRuleToModule(TelneLix.CostRule costrule)
        {
            // Every existing module row is replaced. Qfid and Qfms go through the Info setters, so
            // with handlers attached they raise EnginneringInfoChanged but cause no Collect
            // recalculation.
            Ds.Tables["CostModule"].Clear();
            Qfid = costrule.CatalogueID;
            Qfms = costrule.CataloguePath;
            foreach (DataRow dr in costrule.Table.Rows)
            {
                string formula = dr["formula"].ToString();
                // The values are positional, so their order must match the CostModule column
                // order. The first value is always 0 here, while CopyCostRulesToModule puts each
                // rule's CatalogueID there. ToString turns a DBNull formula into an empty string.
                Ds.Tables["CostModule"].Rows.Add(new object[] { 0, dr["sn"], dr["name"], formula, dr["rate"], dr["feecode"] });
            }
        }

        //规则记录也复制到工程上
        public void CopyCostRulesToModule(System.Collections.Generic.List<TelneLix.CostRule> rules)
        {
            // Both tables are emptied even when rules is empty. Unlike the single-rule copy, Qfid
            // and Qfms are left untouched.
            Ds.Tables["CostType"].Clear();
            Ds.Tables["CostModule"].Clear();
            foreach (TelneLix.CostRule costrule in rules)
            {
                // One CostType row per rule. Its module rows below carry the same CatalogueID as
                // their first value, which ties them to this type row.
                Ds.Tables["CostType"].Rows.Add(new object[] { costrule.CatalogueID, costrule.TypeName, costrule.TypeAlias, costrule.TypeFilter, costrule.Notes });
                foreach (DataRow dr in costrule.Table.Rows)
                {
                    string formula = dr["formula"].ToString();
                    string feecode = dr["feecode"].ToString();
                    // Like the formula, feecode is converted with ToString, so DBNull becomes an
                    // empty string.
                    Ds.Tables["CostModule"].Rows.Add(new object[] { costrule.CatalogueID, dr["sn"], dr["name"], formula, dr["rate"], feecode });
                }
            }
        }

        //根据工程上的规则来拼出模板规则记录
        public TelneLix.CostRule ExtractCostRuleFromModule()
        {
            // Builds a new rule whose catalogue fields come from Qfid and Qfms, not from the
            // CostModule rows.
            TelneLix.CostRule costrule = new TelneLix.CostRule();
            costrule.CatalogueID = this.Qfid;
            costrule.CataloguePath = this.Qfms;
            // Numbering restarts at 1 for each call and follows the row order of CostModule. For
            // example, three module rows get 1, 2 and 3.
            int sn = 0;
            // Every CostModule row is taken, whatever its first column holds. After
            // CopyCostRulesToModule, rows from several catalogues all end up in one rule.
            foreach (DataRow dr in Ds.Tables["CostModule"].Rows)
            {
                sn++;
                // Reads the fyxh, fymc, jsgs, rate and code columns by name. The values are added
                // in order, followed by an empty string, the running sn and 0, so this order must
                // match the CostRule table's columns.
                costrule.Table.Rows.Add(new object[] { dr["fyxh"], dr["fymc"], dr["jsgs"], dr["rate"], dr["code"], "", sn, 0 });
            }
            return costrule;
        }

        #endregion

    }
}
