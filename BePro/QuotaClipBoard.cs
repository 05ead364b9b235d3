/*
 * A clipboard object holds a four-level tree of plain data records. QuotaClipBoard owns a list of
 * QuotaEntry, each QuotaEntry owns a list of HlxEntry, each HlxEntry owns a list of FjxEntry, and
 * each FjxEntry owns a list of ErxEntry. The only behaviour is in the constructors, which set
 * strings to empty, give some numeric fields fixed starting values and create each child list
 * empty, plus a Clear on the top level. DetailOriginalValue is a separate flat record that no tree
 * type here refers to.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BePro
{
    class QuotaClipBoard
    {
        /// <summary>
        /// The constructor creates this list, but the public setter lets callers replace it, and
        /// Clear works on whichever list is assigned at the time, so Clear needs it to be non-null.
        /// </summary>
        public List<QuotaEntry> QuotaEntryCollection { get; set; }

        public QuotaClipBoard()
        {
            this.QuotaEntryCollection = new List<QuotaEntry>();
        }
        /// <summary>
        /// Clear keeps the same list instance, so any other code holding this list sees it emptied
        /// too; the child lists inside the removed entries are left as they are.
        /// </summary>
        public void Clear() {
            this.QuotaEntryCollection.Clear();
        }
    }


    class QuotaEntry
    {
        /// <summary>
        /// Only Dedh comes from the caller. Rgxs, Clxs and Jxxs start at 1 and Xjws at 3, while the
        /// unset decimals, bytes, bools and ints keep their defaults of zero or false.
        /// </summary>
        public QuotaEntry(string dedh)
        {
            this.Dedh = dedh;
            this.Debh = "";
            this.Xmmc = "";
            this.Dedw = "";
            this.Ylgs = "";
            this.Beiz = "";
            this.Tzxx = "";
            this.Rgxs = 1;
            this.Clxs = 1;
            this.Jxxs = 1;
            this.Xjws = 3;
            Hlxs = new List<HlxEntry>();
        }

        public string Dedh { get; set; }
        public string Debh { get; set; }
        public string Xmmc { get; set; }
        public string Dedw { get; set; }
        public string Ylgs { get; set; }
        public decimal Gcyl { get; set; }
        public string Beiz { get; set; }
        public decimal Rgfc { get; set; }
        public decimal Clfc { get; set; }
        public decimal Jxfc { get; set; }
        public decimal Rgxs { get; set; }
        public decimal Clxs { get; set; }
        public decimal Jxxs { get; set; }
        public byte Zmlb { get; set; }
        public bool Csxm { get; set; }
        public bool Tzxm { get; set; }
        public string Tzxx { get; set; }
        public int Deid { get; set; }
        public int Mlid { get; set; }
        public byte Chao { get; set; }
        public byte Xjws { get; set; }

        /// <summary>
        /// Hlxs is internal rather than public, so it can be reached only from this assembly; it
        /// starts as an empty list.
        /// </summary>
        internal List<HlxEntry> Hlxs { get; set; }
    }

    class HlxEntry
    {
        /// <summary>
        /// Dtxh has a private setter, so the value given here stays fixed for the life of the
        /// entry. Clbz starts at 1, and Fjxs starts as an empty list.
        /// </summary>
        public HlxEntry(int dtxh)
        {
            this.Dtxh = dtxh;
            this.Clbh = "";
            this.Clmc = "";
            this.Cldw = "";
            this.Jsjs = "";
            this.Clbz = 1;
            this.Tpbh = "";
            this.Blog = "";
            Fjxs = new List<FjxEntry>();
        }

        public int Dtxh { get; private set; }
        public string Clbh { get; set; }
        public string Clmc { get; set; }
        public string Cldw { get; set; }
        public decimal Cljg { get; set; }
        public decimal Yssj { get; set; }
        public string Jsjs { get; set; }
        public decimal Clyl { get; set; }
        public byte Clbz { get; set; }
        public bool Iswz { get; set; }
        public bool Isrs { get; set; }
        public bool Iszc { get; set; }
        public decimal Rgf { get; set; }
        public decimal Clf { get; set; }
        public decimal Jxf { get; set; }
        public string Tpbh { get; set; }
        public string Blog { get; set; }

        internal List<FjxEntry> Fjxs { get; set; }
    }

    class FjxEntry
    {
        /// <summary>
        /// As with HlxEntry, Rsxh has a private setter and is fixed at construction. Clbz starts at
        /// 1, and Erxs starts as an empty internal list.
        /// </summary>
        public FjxEntry(int rsxh)
        {
            this.Rsxh = rsxh;
            this.Clbh = "";
            this.Clmc = "";
            this.Cldw = "";
            this.Clbz = 1;
            this.Blog = "";
            Erxs = new List<ErxEntry>();
        }

        public int Rsxh { get; private set; }
        public string Clbh { get; set; }
        public string Clmc { get; set; }
        public string Cldw { get; set; }
        public decimal Cljg { get; set; }
        public decimal Yssj { get; set; }
        public decimal Clyl { get; set; }
        public byte Clbz { get; set; }
        public bool Iswz { get; set; }
        public bool Isrs { get; set; }
        public bool Iszc { get; set; }
        public string Blog { get; set; }

        internal List<ErxEntry> Erxs { get; set; }
    }

    class ErxEntry
    {
        /// <summary>
        /// ErxEntry is the bottom of the tree: it has no child list and no sequence number.
        /// </summary>
        public ErxEntry()
        {
            this.Clbh = "";
            this.Clmc = "";
            this.Cldw = "";
            this.Clbz = 1;
        }

        public string Clbh { get; set; }
        public string Clmc { get; set; }
        public string Cldw { get; set; }
        public decimal Cljg { get; set; }
        public decimal Yssj { get; set; }
        public decimal Clyl { get; set; }
        public byte Clbz { get; set; }
        public bool Iswz { get; set; }
        public bool Iszc { get; set; }
    }

    class DetailOriginalValue
    {
        
        /// <summary>
        /// Clbz starts at 3 here, where the tree records start it at 1. The decimal amounts keep
        /// their default of zero.
        /// </summary>
        public DetailOriginalValue()
        {
            this.Clbh = "";
            this.Clmc = "";
            this.Cldw = "";
            this.Jsjs = "";
            this.Clbz = 3;
        }

        public string Clbh { get; set; }
        public string Clmc { get; set; }
        public string Cldw { get; set; }
        public string Jsjs { get; set; }
        public decimal Cljg { get; set; }
        public decimal Clyl { get; set; }
        public byte Clbz { get; set; }
        public decimal Rgf { get; set; }
        public decimal Clf { get; set; }
        public decimal Jxf { get; set; }
    }
}
