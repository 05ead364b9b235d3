/*
 * Holds an in-memory construction cost document in the DataSet Ds: a single-row Info table whose
 * columns back the typed properties, plus detail tables that Load reads from and Save writes to an
 * XML file. Load clears Ds, reads the file, and, for a unit-project document (Dwgc), derives
 * equipment cost, reseeds row ids and builds SeparateQuotaTable, a flat grid that merges Separate
 * and Quota rows. Column-change handlers are detached during loading and optionally re-attached
 * afterwards, so edits made through the grid are copied back into the Separate and Quota tables.
 * Some setters and Save trigger recalculation only when Dwgc is true, and WholeCalc runs the full
 * calculation chain in a fixed order.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace BePro
{
    internal partial class BeDoc : IDisposable
    {
        public event ProgressBarEventHandler ProgressBarEvent;

        public event SepQutTableChangeEventHandler SepQutTableChangeEvent;

        /// <summary>
        /// The document's tables, including Info, Separate, Quota, Detail, Resolve, Again, Combine,
        /// Other, Equip and Collect, linked by the relation SeparateQuota; every property in the
        /// region below reads or writes Rows[0] of Info, so Info must hold a row before any of them
        /// is used.
        /// </summary>
        public DataSet Ds { get; private set; }

        /// <summary>
        /// Flattened grid in which band 0 rows mirror Separate rows and band 1 rows mirror Quota
        /// rows; Load rebuilds it only for Dwgc documents.
        /// </summary>
        public DataTable SeparateQuotaTable { get; private set; }

        public DataTable DetailResolveTable { get; private set; }

        public DataTable CollectCodeEnum { get; private set; }

        public DataTable TzxmJsjsEnum { get; private set; }

        /// <summary>
        /// Checked by Save, which runs Analyse before SummaryCollect only when this is true.
        /// </summary>
        public bool NeedAnalyse { get; private set; }

        #region 属性
        /// <summary>
        /// Gates the recalculation done by the Zybh, Dedh, Jzmj and Zjqz setters, and by Load, Save
        /// and WholeCalc.
        /// </summary>
        public bool Dwgc
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["dwgc"]); }
        }

        public string Gcmc
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["gcmc"]); }
            set
            {
                // Remembers whether the document was already dirty; if it was clean, AcceptChanges
                // afterwards keeps a rename alone from leaving HasChanges true.
                bool dsHasChanges = Ds.HasChanges();
                Ds.Tables["Info"].Rows[0]["gcmc"] = value;
                if (!dsHasChanges) Ds.AcceptChanges();
            }
        }

        public string Bdbh
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["bdbh"]); }
            set { Ds.Tables["Info"].Rows[0]["bdbh"] = value; }
        }

        public byte Zybh
        {
            get { return Convert.ToByte(Ds.Tables["Info"].Rows[0]["zybh"]); }
            set
            {
                // Writes only on a real change, so SummaryCollect does not run again when the same
                // value is assigned.
                if (value != Convert.ToByte(Ds.Tables["Info"].Rows[0]["zybh"]))
                {
                    Ds.Tables["Info"].Rows[0]["zybh"] = value;
                    if (Dwgc) SummaryCollect();
                }
            }
        }

        public string Wjlb
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["wjlb"]); }
            set { Ds.Tables["Info"].Rows[0]["wjlb"] = value; }
        }

        public string Dedh
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["dedh"]); }
            set
            {
                // For a unit project, the new code is pushed to every current Quota row whose bh
                // is an empty string; rows with their own bh, or a null bh (null = '' is false in
                // a row filter), keep their dedh.
                if (value != Convert.ToString(Ds.Tables["Info"].Rows[0]["dedh"]))
                {
                    Ds.Tables["Info"].Rows[0]["dedh"] = value;
                    if (Dwgc)
                    {
                        // Each assignment raises Quota's ColumnChanged, so QuotaColumn_Changed
                        // also runs when Load attached it.
                        using (DataView dv = new DataView(Ds.Tables["Quota"], "bh=''", "", DataViewRowState.CurrentRows))
                            foreach (DataRowView drv in dv) drv["dedh"] = value;
                    }
                }
            }
        }

        public bool Zrdw
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["zrdw"]); }
            set { Ds.Tables["Info"].Rows[0]["zrdw"] = value; }
        }

        public bool Isss
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["isss"]); }
            set { Ds.Tables["Info"].Rows[0]["isss"] = value; }
        }

        public bool Istd
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["istd"]); }
            set { Ds.Tables["Info"].Rows[0]["istd"] = value; }
        }

        public byte Hlws
        {
            get { return Convert.ToByte(Ds.Tables["Info"].Rows[0]["hlws"]); }
            set { Ds.Tables["Info"].Rows[0]["hlws"] = value; }
        }

        public string Zbmc
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["zbmc"]); }
            set { Ds.Tables["Info"].Rows[0]["zbmc"] = value; }
        }

        public Decimal Jzmj
        {
            // An unboxing cast, not Convert: it throws InvalidCastException if the cell holds
            // DBNull or any type other than Decimal; the other Decimal properties follow the same
            // rule.
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["jzmj"]; }
            set
            {
                Ds.Tables["Info"].Rows[0]["jzmj"] = value;
                // For a unit project, SummaryCollect handles the change; otherwise only the jjzb
                // text is rebuilt here.
                if (Dwgc)
                {
                    SummaryCollect();
                }
                else
                {
                    // Cost per unit of area to two decimals, e.g. Zzj 100000 and Jzmj 250 give
                    // "400.00元/" followed by Zbdw; an area of zero or less leaves the number
                    // empty. The table name "info" resolves to Info because a DataSet table lookup
                    // falls back to a case-insensitive match.
                    String jzmjs = Jzmj > 0 ? String.Format("{0:F2}", Zzj / Jzmj) : "";
                    Ds.Tables["info"].Rows[0]["jjzb"] = String.Format("{0}元/{1}", jzmjs, Zbdw);
                }
            }
        }

        public string Zbdw
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["zbdw"]); }
            set
            {
                Ds.Tables["Info"].Rows[0]["zbdw"] = value;
                // Rebuilds jjzb whatever Dwgc is; the test here is Jzmj != 0, so a negative area
                // gives a negative figure, whereas the Jzmj setter tests Jzmj > 0 and leaves the
                // figure empty.
                string jzmjs = (Jzmj != 0) ? String.Format("{0:F2}", Zzj / Jzmj) : "";
                Ds.Tables["info"].Rows[0]["jjzb"] = String.Format("{0}元/{1}", jzmjs, Zbdw);
            }
        }

        public DateTime Gxrq
        {
            get { return Convert.ToDateTime(Ds.Tables["Info"].Rows[0]["gxrq"]); }
            set { Ds.Tables["Info"].Rows[0]["gxrq"] = value; }
        }

        public bool Zjqz
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["zjqz"]); }
            set
            {
                Ds.Tables["Info"].Rows[0]["zjqz"] = value;
                // As with Zybh and Jzmj, a unit project re-summarises immediately; other documents
                // only store the flag.
                if (Dwgc) SummaryCollect();
            }
        }

        public string Qtbt
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["qtbt"]); }
            set { Ds.Tables["Info"].Rows[0]["qtbt"] = value; }
        }

        public bool Iszd
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["iszd"]); }
            set { Ds.Tables["Info"].Rows[0]["iszd"] = value; }
        }

        public string Zdbt
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["zdbt"]); }
            set { Ds.Tables["Info"].Rows[0]["zdbt"] = value; }
        }

        public bool Dyrq
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["dyrq"]); }
            set { Ds.Tables["Info"].Rows[0]["dyrq"] = value; }
        }

        public bool Dyrj
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["dyrj"]); }
            set { Ds.Tables["Info"].Rows[0]["dyrj"] = value; }
        }

        public bool Dyb5
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["dyb5"]); }
            set { Ds.Tables["Info"].Rows[0]["dyb5"] = value; }
        }

        public bool Zhfy
        {
            get { return Convert.ToBoolean(Ds.Tables["Info"].Rows[0]["zhfy"]); }
            set { Ds.Tables["Info"].Rows[0]["zhfy"] = value; }
        }

        public string Jsdw
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["jsdw"]); }
            set { Ds.Tables["Info"].Rows[0]["jsdw"] = value; }
        }

        public string Sgqy
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["sgqy"]); }
            set { Ds.Tables["Info"].Rows[0]["sgqy"] = value; }
        }

        public string Bzdw
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["bzdw"]); }
            set { Ds.Tables["Info"].Rows[0]["bzdw"] = value; }
        }

        public Decimal Bzje
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["bzje"]; }
            set { Ds.Tables["Info"].Rows[0]["bzje"] = value; }
        }

        public string Shdw
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["shdw"]); }
            set { Ds.Tables["Info"].Rows[0]["shdw"] = value; }
        }

        public Decimal Shje
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["shje"]; }
            set { Ds.Tables["Info"].Rows[0]["shje"] = value; }
        }

        public string Sddw
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["sddw"]); }
            set { Ds.Tables["Info"].Rows[0]["sddw"] = value; }
        }

        public Decimal Sdje
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["sdje"]; }
            set { Ds.Tables["Info"].Rows[0]["sdje"] = value; }
        }

        public string Gcxz
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["gcxz"]); }
            set { Ds.Tables["Info"].Rows[0]["gcxz"] = value; }
        }

        public string Zjly
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["zjly"]); }
            set { Ds.Tables["Info"].Rows[0]["zjly"] = value; }
        }

        public string Glms
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["glms"]); }
            set { Ds.Tables["Info"].Rows[0]["glms"] = value; }
        }

        public string Beiz
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["beiz"]); }
            set { Ds.Tables["Info"].Rows[0]["beiz"] = value; }
        }

        public string Qfwj
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["qfwj"]); }
            set { Ds.Tables["Info"].Rows[0]["qfwj"] = value; }
        }

        public int QfID
        {
            get { return Convert.ToInt32(Ds.Tables["Info"].Rows[0]["qfid"]); }
            set { Ds.Tables["Info"].Rows[0]["qfid"] = value; }
        }

        public string Qfms
        {
            get { return Convert.ToString(Ds.Tables["Info"].Rows[0]["qfms"]); }
            set { Ds.Tables["Info"].Rows[0]["qfms"] = value; }
        }

        public Decimal A
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["a"]; }
            set { Ds.Tables["Info"].Rows[0]["a"] = value; }
        }

        public Decimal A1
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["a1"]; }
            set { Ds.Tables["Info"].Rows[0]["a1"] = value; }
        }

        public Decimal A2
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["a2"]; }
            set { Ds.Tables["Info"].Rows[0]["a2"] = value; }
        }

        public Decimal A3
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["a3"]; }
            set { Ds.Tables["Info"].Rows[0]["a3"] = value; }
        }

        public Decimal B
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["b"]; }
            set { Ds.Tables["Info"].Rows[0]["b"] = value; }
        }

        public Decimal C
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["c"]; }
            set { Ds.Tables["Info"].Rows[0]["c"] = value; }
        }

        public Decimal C1
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["c1"]; }
            set { Ds.Tables["Info"].Rows[0]["c1"] = value; }
        }

        public Decimal C2
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["c2"]; }
            set { Ds.Tables["Info"].Rows[0]["c2"] = value; }
        }

        public Decimal C3
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["c3"]; }
            set { Ds.Tables["Info"].Rows[0]["c3"] = value; }
        }

        public Decimal Scrg
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["scrg"]; }
            set { Ds.Tables["Info"].Rows[0]["scrg"] = value; }
        }

        public Decimal Sccl
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["sccl"]; }
            set { Ds.Tables["Info"].Rows[0]["sccl"] = value; }
        }

        public Decimal Scjx
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["scjx"]; }
            set { Ds.Tables["Info"].Rows[0]["scjx"] = value; }
        }

        public Decimal R
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["r"]; }
            set { Ds.Tables["Info"].Rows[0]["r"] = value; }
        }

        public Decimal Cc
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["cc"]; }
            set { Ds.Tables["Info"].Rows[0]["cc"] = value; }
        }

        public Decimal Qtf
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["qtf"]; }
            set { Ds.Tables["Info"].Rows[0]["qtf"] = value; }
        }

        public Decimal Sbf
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["sbf"]; }
            set { Ds.Tables["Info"].Rows[0]["sbf"] = value; }
        }

        public Decimal Fcsz
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["fcsz"]; }
            set { Ds.Tables["Info"].Rows[0]["fcsz"] = value; }
        }

        public Decimal Glf
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["glf"]; }
            set { Ds.Tables["Info"].Rows[0]["glf"] = value; }
        }

        public Decimal Lr
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["lr"]; }
            set { Ds.Tables["Info"].Rows[0]["lr"] = value; }
        }

        public Decimal Csf
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["csf"]; }
            set { Ds.Tables["Info"].Rows[0]["csf"] = value; }
        }

        public Decimal Aqcs
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["aqcs"]; }
            set { Ds.Tables["Info"].Rows[0]["aqcs"] = value; }
        }

        public Decimal Gf
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["gf"]; }
            set { Ds.Tables["Info"].Rows[0]["gf"] = value; }
        }

        public Decimal Sj
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["sj"]; }
            set { Ds.Tables["Info"].Rows[0]["sj"] = value; }
        }

        public Decimal Zzj
        {
            get { return (Decimal)Ds.Tables["Info"].Rows[0]["zzj"]; }
            set { Ds.Tables["Info"].Rows[0]["zzj"] = value; }
        }

        public string Zzjd
        {
            // A direct cast, unlike the Convert.ToString getters: a DBNull cell throws here
            // instead of reading as an empty string, and the same holds for A123 and Jjzb.
            get { return (string)Ds.Tables["Info"].Rows[0]["zzjd"]; }
            set { Ds.Tables["Info"].Rows[0]["zzjd"] = value; }
        }

        public string A123
        {
            get { return (string)Ds.Tables["Info"].Rows[0]["a123"]; }
            set { Ds.Tables["Info"].Rows[0]["a123"] = value; }
        }

        public string Jjzb
        {
            get { return (string)Ds.Tables["Info"].Rows[0]["jjzb"]; }
            set { Ds.Tables["Info"].Rows[0]["jjzb"] = value; }
        }

        #endregion

        /// <summary>
        /// Load detaches handlers from the Ds tables and from both derived tables, so these
        /// construction calls must run before any Load.
        /// </summary>
        public BeDoc()
        {
            ConstructionDataSet();
            ConstructionCollectCodeEnum();
            ConstructionTzxmJsjsEnum();
            ConstructionSeparateQuotaTable();
            ConstructionDetailResolveTable();
        }

        public string BeDocPath { get; private set; }

        /// <summary>
        /// The handlers are removed first so that Clear, ReadXml and the derived writes below do
        /// not fire them, and so that a repeated Load cannot subscribe them twice; removing a
        /// handler that was never added does nothing.
        /// </summary>
        public void Load(string bedocPath, bool enableColumnChangedEvents)
        {
            BeDocPath = bedocPath;

            Ds.Tables["Separate"].ColumnChanged -= new DataColumnChangeEventHandler(SeparateColumn_Changed);
            Ds.Tables["Quota"].ColumnChanged -= new DataColumnChangeEventHandler(QuotaColumn_Changed);
            Ds.Tables["Detail"].ColumnChanged -= new DataColumnChangeEventHandler(DetailColumn_Changed);
            Ds.Tables["Resolve"].ColumnChanged -= new DataColumnChangeEventHandler(ResolveColumn_Changed);
            Ds.Tables["Combine"].ColumnChanging -= new DataColumnChangeEventHandler(CombineColumn_Changing);
            Ds.Tables["Combine"].ColumnChanged -= new DataColumnChangeEventHandler(CombineColumn_Changed);
            Ds.Tables["Other"].ColumnChanged -= new DataColumnChangeEventHandler(OtherColumn_Changed);
            Ds.Tables["Equip"].ColumnChanged -= new DataColumnChangeEventHandler(EquipColumn_Changed);
            Ds.Tables["Collect"].ColumnChanged -= new DataColumnChangeEventHandler(CollectColumn_Changed);
            SeparateQuotaTable.ColumnChanged -= SeparateQuotaTableColumn_Changed;
            DetailResolveTable.ColumnChanged -= DetailResolveColumn_Changed;

            Ds.Clear();
            // IgnoreSchema keeps the schema Ds already has and skips XML content that does not
            // match it, so the file cannot add tables or columns.
            Ds.ReadXml(BeDocPath, XmlReadMode.IgnoreSchema);
            if (Dwgc)
            {
                // 计算设备费
                Decimal sbf = 0;
                // Sums hjje over the current Equip rows; for example, rows of 1200.50 and 300
                // store 1500.50 in sbf. A DBNull hjje makes the cast throw.
                using (DataView dv = new DataView(Ds.Tables["Equip"], "", "", DataViewRowState.CurrentRows))
                    foreach (DataRowView drv in dv)
                        sbf += (Decimal)drv["hjje"];
                Ds.Tables["info"].Rows[0]["sbf"] = sbf;

                // 设置自动编号
                SetTableAutoIncrement("Separate", "fbid");
                SetTableAutoIncrement("Quota", "zmid");
                SetTableAutoIncrement("Detail", "dtid");
                SetTableAutoIncrement("Resolve", "rsid");
                SetTableAutoIncrement("Again", "agid");
                SetTableAutoIncrement("Combine", "cbid");
                SetTableAutoIncrement("Other", "qtid");
                SetTableAutoIncrement("Equip", "sbid");

                // Runs while the grid handler is still detached, so the xh numbering it writes is
                // not copied back into Separate or Quota.
                FillSeparateQuotaTable();
            }

            // 在此之后，如果Quota表的Rows有增删改动作，BeProDoc事件中都要维护SeparateQuotaTable
            if (enableColumnChangedEvents)
            {
                // Attached only on request; without them, edits to the tables or the grid are not
                // cross-maintained.
                Ds.Tables["Separate"].ColumnChanged += new DataColumnChangeEventHandler(SeparateColumn_Changed);
                Ds.Tables["Quota"].ColumnChanged += new DataColumnChangeEventHandler(QuotaColumn_Changed);
                Ds.Tables["Detail"].ColumnChanged += new DataColumnChangeEventHandler(DetailColumn_Changed);
                Ds.Tables["Resolve"].ColumnChanged += new DataColumnChangeEventHandler(ResolveColumn_Changed);
                Ds.Tables["Combine"].ColumnChanging += new DataColumnChangeEventHandler(CombineColumn_Changing);
                Ds.Tables["Combine"].ColumnChanged += new DataColumnChangeEventHandler(CombineColumn_Changed);
                Ds.Tables["Other"].ColumnChanged += new DataColumnChangeEventHandler(OtherColumn_Changed);
                Ds.Tables["Equip"].ColumnChanged += new DataColumnChangeEventHandler(EquipColumn_Changed);
                Ds.Tables["Collect"].ColumnChanged += new DataColumnChangeEventHandler(CollectColumn_Changed);
                SeparateQuotaTable.ColumnChanged += new DataColumnChangeEventHandler(SeparateQuotaTableColumn_Changed);
                DetailResolveTable.ColumnChanged += new DataColumnChangeEventHandler(DetailResolveColumn_Changed);
            }

            // Marks everything loaded, including the sbf value written above, as unchanged, so
            // HasChanges is false straight after Load.
            Ds.AcceptChanges();
        }

        /// <summary>
        /// Recalculation runs before writing, so the file holds the refreshed summaries; with no
        /// BeDocPath the data is still recalculated and pruned, but nothing is written and the
        /// changes stay pending.
        /// </summary>
        public void Save()
        {
            // 如果是单位工程，就维护人材机价差表，维护划分项目表里面的设备费
            if (Dwgc)
            {
                // 重新分析，计算人材机价差表
                if (NeedAnalyse) Analyse();

                // 根据特征字符，重新汇总人材机价格表
                SummaryCollect();
            }

            // 按主表字段Clbz>0却Clyl=0反查
            using (DataView dv = new DataView(Ds.Tables["Combine"], "clbz>0 And clyl=0", "", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dv) drv.Delete();
               
            // 如果造价文件的文件名不为空（文件名才有存盘路径），则将数据集写入相应的文件中
            if (BeDocPath != null)
            {
                // Set before WriteXml so the saved file records the save time.
                Gxrq = DateTime.Now;
                // WriteXml without DiffGram writes only current rows, so the Combine rows deleted
                // above are left out of the file, and AcceptChanges then removes them from memory.
                Ds.WriteXml(BeDocPath);
                Ds.AcceptChanges();
            }
        }

        public bool HasChanges()
        {
            // True after any edit made since the last Load or successful Save, including edits
            // made by recalculation.
            return Ds.HasChanges();
        }

        /// <summary>
        /// Finds the highest value by sorting the current rows descending; e.g. ids 3, 7 and 5 give
        /// seed 8, and an empty table gives seed 1. The seed only affects rows added later.
        /// </summary>
        private void SetTableAutoIncrement(string tableName, string fieldName)
        {
            using (DataTable dt = Ds.Tables[tableName])
            {
                DataRow[] drs = dt.Select("", fieldName + " DESC");
                int fieldId = 0;
                if (drs.Count() > 0) fieldId = Convert.ToInt32(drs[0][fieldName]);

                dt.Columns[fieldName].AutoIncrementSeed = fieldId + 1;
                dt.Columns[fieldName].AutoIncrementStep = 1;
            }
        }

        public void Dispose()
        {
            // Releases only Ds; SeparateQuotaTable and the other derived tables are not disposed
            // here.
            Ds.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing for a non-unit project. For a unit project, every current Quota row is
        /// priced first, then rows flagged tzxm are adjusted, and only after that do Gather,
        /// Analyse and SummaryCollect run.
        /// </summary>
        public void WholeCalc()
        {
            if (Dwgc)
            {
                // 计算定额价格
                using (DataView dv = new DataView(Ds.Tables["Quota"], "", "", DataViewRowState.CurrentRows))
                    foreach (DataRowView drv in dv)
                        CalcGeneralQuota(drv.Row);

                // 计算定额价格
                // 由于在此不进行数据库维护取费标准，所以在此还是需要判断的
                using (DataView dv = new DataView(Ds.Tables["Quota"], "tzxm = true", "", DataViewRowState.CurrentRows))
                    foreach (DataRowView drv in dv)
                        CalcAdjustQuota(drv.Row);

                // 汇总表格
                Gather();

                // 分析和汇总
                Analyse();
                SummaryCollect();
            }
        }

        #region 分部
        /// <summary>
        /// The key is (band, id) because Separate ids (fbid) and Quota ids (zmid) come from
        /// separate sequences and can share a value. The default view orders rows by part number
        /// and then item number.
        /// </summary>
        private void ConstructionSeparateQuotaTable()
        {
            using (SeparateQuotaTable = new DataTable("SeparateQuota"))
            {
                DataColumn colBand, colId;

                colBand = SeparateQuotaTable.Columns.Add("band", typeof(byte));
                colId = SeparateQuotaTable.Columns.Add("id", typeof(int));
                SeparateQuotaTable.Columns.Add("fbxh", typeof(int));
                SeparateQuotaTable.Columns.Add("zmxh", typeof(int));
                SeparateQuotaTable.Columns.Add("xh", typeof(int));
                SeparateQuotaTable.Columns.Add("dedh", typeof(string));
                SeparateQuotaTable.Columns.Add("bh", typeof(string));
                SeparateQuotaTable.Columns.Add("mc", typeof(string));
                SeparateQuotaTable.Columns.Add("dw", typeof(string));
                SeparateQuotaTable.Columns.Add("gcyl", typeof(decimal));
                SeparateQuotaTable.Columns.Add("dj", typeof(decimal));
                SeparateQuotaTable.Columns.Add("hj", typeof(decimal));
                SeparateQuotaTable.Columns.Add("beiz", typeof(string));
                SeparateQuotaTable.Columns.Add("tzxm", typeof(bool));
                SeparateQuotaTable.Columns.Add("fclr", typeof(int));

                // Adding two rows with the same band and id throws ConstraintException.
                SeparateQuotaTable.PrimaryKey = new DataColumn[] { colBand, colId };
                SeparateQuotaTable.DefaultView.Sort = "fbxh, zmxh";
                SeparateQuotaTable.DefaultView.RowStateFilter = DataViewRowState.CurrentRows;
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: each Separate row becomes a band 0 row with zmxh 0 and
        /// an empty unit, a zero quantity and a zero price, and is followed by its Quota children,
        /// which inherit the parent's fbxh. Values are passed to Rows.Add in the column order set
        /// by ConstructionSeparateQuotaTable.
        /// </summary>
        private void FillSeparateQuotaTable()
        {
            SeparateQuotaTable.Clear();

            // 填充分部部分
            using (DataView dvSeparate = new DataView(Ds.Tables["Separate"]))
                foreach (DataRowView drvSeparate in dvSeparate)
                {
                    int fbxh = Convert.ToInt32(drvSeparate["fbxh"]);
                    SeparateQuotaTable.Rows.Add(0, drvSeparate["fbid"], fbxh, 0, 0,
                        drvSeparate["dedh"], drvSeparate["bh"], drvSeparate["mc"],
                        "", 0, 0, drvSeparate["hj"], drvSeparate["beiz"], false, drvSeparate["fclr"]);

                    // Child rows come through the SeparateQuota relation, so a Quota row whose
                    // parent is missing never appears in the grid.
                    DataView dvQuota = drvSeparate.CreateChildView(Ds.Relations["SeparateQuota"]);
                    foreach (DataRowView drvQuota in dvQuota)
                    {
                        int zmxh = Convert.ToInt32(drvQuota["zmxh"]);
                        SeparateQuotaTable.Rows.Add(1, drvQuota["zmid"], fbxh, zmxh, 0,
                            drvQuota["dedh"], drvQuota["bh"], drvQuota["mc"], drvQuota["dw"],
                            drvQuota["gcyl"], drvQuota["dj"], drvQuota["hj"], drvQuota["beiz"],
                            drvQuota["tzxm"], drvQuota["fclr"]);
                    }
                }

            // 填充序号字段
            int xh = 0;
            // Numbers rows from 1 in fbxh, zmxh order; e.g. a part 1 with items 1 and 2, then a
            // part 2 with item 1, gives xh 1 to 5, and each part row comes ahead of its items as
            // long as their zmxh is positive.
            using (DataView dvQuota = new DataView(SeparateQuotaTable, "", "fbxh, zmxh", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dvQuota)
                    drv["xh"] = ++xh;
        }

        /// <summary>
        /// The handler is detached because every xh write would otherwise reach
        /// SeparateQuotaTableColumn_Changed, which forwards any column also found in Separate or
        /// Quota. It is re-attached afterwards whether or not it was attached before.
        /// </summary>
        private void SortSeparateQuotaTable()
        {
            SeparateQuotaTable.ColumnChanged -= SeparateQuotaTableColumn_Changed;

            int xh = 0;
            using (DataView dvQuota = new DataView(SeparateQuotaTable, "", "fbxh, zmxh", DataViewRowState.CurrentRows))
                foreach (DataRowView drv in dvQuota)
                    drv["xh"] = ++xh;

            SeparateQuotaTable.ColumnChanged += SeparateQuotaTableColumn_Changed;
        }

        /// <summary>
        /// Copies an edit made in the grid to its source row: band 0 goes to Separate and band 1 to
        /// Quota, looked up by primary key with id. Columns that the target table lacks, and any
        /// other band, are ignored.
        /// </summary>
        private void SeparateQuotaTableColumn_Changed(object sender, DataColumnChangeEventArgs e)
        {
            int band = Convert.ToByte(e.Row["band"]);
            int id = Convert.ToInt32(e.Row["id"]);
            switch (band)
            {
                case 0:
                    if (Ds.Tables["Separate"].Columns.Contains(e.Column.ColumnName))
                    {
                        DataRow drSeparate = Ds.Tables["Separate"].Rows.Find(id);
                        // The target's own handler is detached during the write so that
                        // SeparateColumn_Changed does not run for it; DoSeparateChanged is then
                        // called once, explicitly, with the row and column name.
                        Ds.Tables["Separate"].ColumnChanged -= SeparateColumn_Changed;
                        drSeparate[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
                        Ds.Tables["Separate"].ColumnChanged += SeparateColumn_Changed;
                        DoSeparateChanged(drSeparate, e.Column.ColumnName);
                    }
                    break;
                case 1:
                    if (Ds.Tables["Quota"].Columns.Contains(e.Column.ColumnName))
                    {
                        DataRow drQuota = Ds.Tables["Quota"].Rows.Find(id);
                        // Same pattern for Quota: QuotaColumn_Changed is skipped for this write,
                        // and DoQuotaChanged applies the consequences of the change instead.
                        Ds.Tables["Quota"].ColumnChanged -= QuotaColumn_Changed;
                        drQuota[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
                        Ds.Tables["Quota"].ColumnChanged += QuotaColumn_Changed;
                        DoQuotaChanged(drQuota, e.Column.ColumnName);
                    }
                    break;
            }
        }
        #endregion
    }
}
