/*
 * Plain in-memory data classes that nest into a tree: a ListEntry owns its FeatureEntry and
 * QuotaEntry lists, each QuotaEntry owns HlxEntry items in Hlxs, each HlxEntry owns FjxEntry items
 * in Fjxs, and each FjxEntry owns ErxEntry items in Erxs. Every constructor sets its strings to
 * empty and its lists to new empty lists, so code that fills or walks the tree can add and iterate
 * without null checks. ListQuotaClipBoard holds a Qdk string beside flat lists of ListEntry and
 * QuotaEntry, and OptionalItem is a ListView row carrying two extra values. No class here holds
 * logic beyond these defaults.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelteVia
{
    /// <summary>
    /// 列表定额剪切板类
    /// </summary>
    class ListQuotaClipBoard
    {
        public String Qdk { get; set; }
        public List<ListEntry> ListEntryCollection { get; set; }
        public List<QuotaEntry> QuotaEntryCollection { get; set; }
        /// <summary>
        /// Starts with empty collections rather than null, so Clear and callers can use both lists
        /// right away.
        /// </summary>
        public ListQuotaClipBoard()
        {
            Qdk = "";
            ListEntryCollection = new List<ListEntry>();
            QuotaEntryCollection = new List<QuotaEntry>();
        }

        /// <summary>
        /// Empties the existing list instances instead of replacing them, so any code still holding
        /// ListEntryCollection or QuotaEntryCollection sees them emptied too; Qdk returns to the
        /// empty string the constructor sets.
        /// </summary>
        public void Clear()
        {
            Qdk = "";
            ListEntryCollection.Clear();
            QuotaEntryCollection.Clear();
        }

    }

    /// <summary>
    /// 列表结构
    /// </summary>
    class ListEntry
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="qdbh">列表编号</param>
         public ListEntry(String qdbh)
        {
            Qdbh = qdbh;
            Qdmc = "";
            Qddw = "";
            Ylgs = "";
            Beiz = "";
            Gcnr = "";
            Qdbm = "";
            Csxm = false;
            // Both child lists start empty and are not null after construction; the decimal
            // amounts below are left at their default of zero.
            FeatureList = new List<FeatureEntry>();
            QuotaList = new List<QuotaEntry>();

        }
        /// <summary>
        /// Qdbh can only be set through the constructor, so it stays fixed for the entry's
        /// lifetime.
        /// </summary>
        public String Qdbh { get; private set; }
        public String Qdmc { get; set; }
        public String Qddw { get; set; }
        public String Ylgs { get; set; }
        public Decimal Gcyl { get; set; }
        public Decimal Dj { get; set; }
        public Decimal Hj { get; set; }
        public Decimal Rgf { get; set; }
        public Decimal Clf { get; set; }
        public Decimal Jxf { get; set; }
        public Decimal Glf { get; set; }
        public Decimal Lr { get; set; }
        public Decimal Gf { get; set; }
        public Decimal Sj { get; set; }
        public Decimal Fx { get; set; }
        public String Beiz { get; set; }
        public String Gcnr { get; set; }
        public String Qdbm { get; set; }
        public Boolean Csxm { get; set; }
        /// <summary>
        /// FeatureList holds the FeatureEntry items and QuotaList the QuotaEntry items nested under
        /// this entry.
        /// </summary>
        internal List<FeatureEntry> FeatureList { get; set; }
        internal List<QuotaEntry> QuotaList { get; set; }
    }


    /// <summary>
    /// 定额实体类
    /// </summary>
    class QuotaEntry
    {
        public QuotaEntry(String dedh)
        {
            Dedh = dedh;
            Debh = "";
            Xmmc = "";
            Dedw = "";
            Ylgs = "";
            Beiz = "";
            Tzxx = "";
            // Rgxs, Clxs and Jxxs start at 1 rather than the zero every other decimal here gets,
            // and Xjws starts at 3.
            Rgxs = 1;
            Clxs = 1;
            Jxxs = 1;
            Xjws = 3;
            // Hlxs starts empty; each HlxEntry added to it carries its own Fjxs list, which forms
            // the next level of the tree.
            Hlxs = new List<HlxEntry>();
        }
        /// <summary>
        /// Unlike Qdbh on ListEntry, Dedh has a public setter and can be changed after
        /// construction.
        /// </summary>
        public String Dedh { get; set; }
        public String Debh { get; set; }
        public String Xmmc { get; set; }
        public String Dedw { get; set; }
        public String Ylgs { get; set; }
        public Decimal Gcyl { get; set; }
        public String Beiz { get; set; }
        public Decimal Rgfc { get; set; }
        public Decimal Clfc { get; set; }
        public Decimal Jxfc { get; set; }
        public Decimal Rgxs { get; set; }
        public Decimal Clxs { get; set; }
        public Decimal Jxxs { get; set; }
        public Byte Zmlb { get; set; }
        public Boolean Csxm { get; set; }
        public Boolean Tzxm { get; set; }
        public String Tzxx { get; set; }
        public int Deid { get; set; }
        public int Mlid { get; set; }
        public Byte Chao { get; set; }
        public Byte Xjws { get; set; }
        public Boolean Sdqf { get; set; }
        internal List<HlxEntry> Hlxs { get; set; }
    }
  
    class HlxEntry
    {
        /// <summary>
        /// Dtxh is passed in and has a private setter, so it is fixed once the item is built; Clbz
        /// defaults to 1.
        /// </summary>
        public HlxEntry(Int16 dtxh)
        {
            Dtxh = dtxh;
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Jsjs = "";
            Clbz = 1;
            Tpbh = "";
            Blog = "";
            Fjxs = new List<FjxEntry>();
        }
        public Int16 Dtxh { get; private set; }
        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Scjg { get; set; }
        public String Jsjs { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Boolean Iswz { get; set; }
        public Boolean Isrs { get; set; }
        public Boolean Iszc { get; set; }
        public Boolean Iszg { get; set; }
        public Decimal Rgf { get; set; }
        public Decimal Clf { get; set; }
        public Decimal Jxf { get; set; }
        public String Tpbh { get; set; }
        public String Blog { get; set; }

        internal List<FjxEntry> Fjxs { get; set; }



    }


    class FjxEntry
    {
        /// <summary>
        /// Same pattern one level down: Rsxh is fixed at construction, Clbz starts at 1, and Erxs
        /// starts empty.
        /// </summary>
        public FjxEntry(Int16 rsxh)
        {
            Rsxh = rsxh;
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Clbz = 1;
            Blog = "";
            Erxs = new List<ErxEntry>();
        }
        public Int16 Rsxh { get; private set; }
        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Scjg { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Boolean Iswz { get; set; }
        public Boolean Isrs { get; set; }
        public Boolean Iszc { get; set; }
        public Boolean Iszg { get; set; }
        public String Blog { get; set; }
        internal List<ErxEntry> Erxs { get; set; }
    }
  
    /// <summary>
    /// Leaf of the tree: it takes no identifier argument and has no child list, only string fields
    /// set to empty and Clbz set to 1.
    /// </summary>
    class ErxEntry
    {
        public ErxEntry()
        {
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Clbz = 1;
        }

        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Scjg { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Boolean Iswz { get; set; }
        public Boolean Iszc { get; set; }
        public Boolean Iszg { get; set; }

    }

    /// <summary>
    /// Holds a pair of strings, Tzmc and Tzms, both starting empty; ListEntry keeps these in
    /// FeatureList.
    /// </summary>
    class FeatureEntry
    {
        public FeatureEntry()
        {
            Tzmc = "";
            Tzms = "";
        }
        public string Tzmc { get; set; }
        public string Tzms { get; set; }
    }

    /// <summary>
    /// Stands apart from the tree, since no other class here holds one, and its Clbz default is 3
    /// rather than the 1 used by HlxEntry, FjxEntry and ErxEntry.
    /// </summary>
    class DetailOriginalValue
    {
        public DetailOriginalValue()
        {
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Jsjs = "";
            Clbz = 3;
        }

        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public String Jsjs { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Decimal Rgf { get; set; }
        public Decimal Clf { get; set; }
        public Decimal Jxf { get; set; }
    }

    /// <summary>
    /// 可选菜单项带有分部分项数据
    /// </summary>
    class OptionalItem : ListViewItem
    {
        /// <summary>
        /// Passes the cell texts and group straight to the ListViewItem constructor, then sets Band
        /// to 1 and Lnid to 0.
        /// </summary>
        public OptionalItem(String[] items, ListViewGroup group)
            : base(items, group)
        {
            Band = 1;
            Lnid = 0;
        }

        /// <summary>
        /// Extra values the row carries beyond its displayed text; Band is a Byte, so it holds 0 to
        /// 255.
        /// </summary>
        public Byte Band{ get; set; }
        public int Lnid { get; set; }
    }
}
