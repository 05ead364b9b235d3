using System;
using System.Collections.Generic;

namespace TelneLix
{
    /// <summary>
    /// 基本工料机子项类
    /// </summary>
    [Serializable]
    public class BasicGlj
    {
        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        public BasicGlj(string clbh)
        {
            // The short form leaves Cljg at 0 and Iswz false and sets the flag to 3 (material).
            // Name and unit start as empty strings rather than null.
            this.Clbh = clbh;
            this.Clmc = "";
            this.Cldw = "";
            this.Clbz = 3;
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="clmc">材料名称</param>
        /// <param name="cldw">材料单位</param>
        /// <param name="cljg">材料价格</param>
        /// <param name="clbz">材料标志[1人工，2机械，3材料，4半成品]</param>
        /// <param name="iswz">是否为主材</param>
        public BasicGlj(string clbh, string clmc, string cldw, decimal cljg, byte clbz, bool iswz)
        {
            // Values are stored as given. Clbz is not checked against the 1 to 4 range, and null
            // strings are kept.
            this.Clbh = clbh;
            this.Clmc = clmc;
            this.Cldw = cldw;
            this.Cljg = cljg;
            this.Clbz = clbz;
            this.Iswz = iswz;
        }
        #endregion

        #region  属性
        /// <summary>
        /// 材料编号
        /// </summary>
        public string Clbh { get; set; }

        /// <summary>
        /// 材料名称
        /// </summary>
        public string Clmc { get; set; }

        /// <summary>
        /// 材料单位
        /// </summary>
        public string Cldw { get; set; }

        /// <summary>
        /// 材料价格
        /// </summary>
        public decimal Cljg { get; set; }

        /// <summary>
        /// 材料标志[1人工，2机械，3材料，4半成品]
        /// </summary>
        public byte Clbz { get; set; }

        /// <summary>
        /// 是否为主材
        /// </summary>
        public bool Iswz { get; set; }
        #endregion
    }

    /// <summary>
    /// 二次项类
    /// </summary>
    [Serializable]
    public class Erx : BasicGlj
    {
        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        public Erx(string clbh)
            : base(clbh)
        {
            // A short-built item starts with a quantity of 0 until the caller sets one.
            this.Clyl = 0;
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="clmc">材料名称</param>
        /// <param name="cldw">材料单位</param>
        /// <param name="cljg">材料价格</param>
        /// <param name="clyl">材料用量</param>
        /// <param name="clbz">材料标志[1人工，2机械，3材料，4半成品]</param>
        /// <param name="iswz">是否为主材</param>
        public Erx(string clbh, string clmc, string cldw, decimal cljg, decimal clyl, byte clbz, bool iswz)
            : base(clbh, clmc, cldw, cljg, clbz, iswz)
        {
            // The base constructor sets the shared fields first, then the quantity is added on
            // top.
            this.Clyl = clyl;
        }
        #endregion

        #region  属性
        /// <summary>
        /// 材料用量
        /// </summary>
        public decimal Clyl { get; set; }
        #endregion
    }

    /// <summary>
    /// 附加项类
    /// </summary>
    [Serializable]
    public class Fjx : Erx
    {
        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        public Fjx(string clbh)
            : base(clbh)
        {
            // Both constructors create Erxs, so a freshly built Fjx never has a null list. The
            // setter can still replace it.
            this.Isrs = false;
            this.Erxs = new List<Erx>();
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="clmc">材料名称</param>
        /// <param name="cldw">材料单位</param>
        /// <param name="cljg">材料价格</param>
        /// <param name="clyl">材料用量</param>
        /// <param name="clbz">材料标志[1人工，2机械，3材料，4半成品]</param>
        /// <param name="isrs">是否人双代体</param>
        /// <param name="iswz">是否为主材</param>
        public Fjx(string clbh, string clmc, string cldw, decimal cljg, decimal clyl, byte clbz, bool isrs, bool iswz)
            : base(clbh, clmc, cldw, cljg, clyl, clbz, iswz)
        {
            // Isrs is kept apart from Iswz: one marks the item as 人双代体, the other as a main
            // material.
            this.Isrs = isrs;
            this.Erxs = new List<Erx>();
        }
        #endregion

        #region  属性
        /// <summary>
        /// 是否人双代体
        /// </summary>
        public bool Isrs { get; set; }

        /// <summary>
        /// 二次项列表
        /// </summary>
        public List<Erx> Erxs { get; set; }
        #endregion
    }

    /// <summary>
    /// 半成品材料类
    /// </summary>
    [Serializable]
    public class Glj : BasicGlj
    {
        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        public Glj(string clbh)
            : base(clbh)
        {
            // Because this goes through BasicGlj(string), Clbz ends up as 3, not 4. Rgf, Clf and
            // Jxf stay 0, Isrs stays false, and Fjxs starts empty, not null.
            this.Tpbh = "";
            this.Fjxs = new List<Fjx>();
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="clmc">材料名称</param>
        /// <param name="cldw">材料单位</param>
        /// <param name="cljg">材料价格</param>
        /// <param name="clbz">材料标志[4半成品]</param>
        /// <param name="iswz">是否为主材</param>
        /// <param name="isrs">是否是人双代体</param>
        /// <param name="rgf">人工费</param>
        /// <param name="clf">材料费</param>
        /// <param name="jxf">机械费</param>
        /// <param name="tpbh">图片编号</param>
        public Glj(string clbh, string clmc, string cldw, decimal cljg, byte clbz, bool iswz, bool isrs, decimal rgf, decimal clf, decimal jxf, string tpbh)
            : base(clbh, clmc, cldw, cljg, clbz, iswz)
        {
            // The three fees are stored independently of Cljg. Nothing here keeps their sum equal
            // to the price.
            this.Isrs = isrs;
            this.Rgf = rgf;
            this.Clf = clf;
            this.Jxf = jxf;
            this.Tpbh = tpbh;
            // Fjxs is created here and not by the base class, so each Glj owns its own list.
            this.Fjxs = new List<Fjx>();
        }
        #endregion

        #region  属性
        /// <summary>
        /// 是否人双代体
        /// </summary>
        public bool Isrs { get; set; }

        /// <summary>
        /// 人工费
        /// </summary>
        public decimal Rgf { get; set; }

        /// <summary>
        /// 材料费
        /// </summary>
        public decimal Clf { get; set; }

        /// <summary>
        /// 机械费
        /// </summary>
        public decimal Jxf { get; set; }

        /// <summary>
        /// 图片编号
        /// </summary>
        public string Tpbh { get; set; }

        /// <summary>
        /// 附加材料列表
        /// </summary>
        public List<Fjx> Fjxs { get; set; }
        #endregion
    }

    /// <summary>
    /// 含量项类
    /// </summary>
    [Serializable]
    public class Hlx : Glj
    {
        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        public Hlx(string clbh)
            : base(clbh)
        {
            // A short-built Hlx defaults to Add (0), with Wjrx false and Clyl 0. Hlx derives from
            // Glj, not Erx, so this Clyl is its own property.
            this.Jsjs = "";
            this.Wjfs = UnaddExecuteMethod.Add;
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="clbh">材料编号</param>
        /// <param name="clmc">材料名称</param>
        /// <param name="cldw">材料单位</param>
        /// <param name="cljg">材料价格</param>
        /// <param name="jsjs">材料价格计算公式</param>
        /// <param name="clyl">材料用量</param>
        /// <param name="clbz">材料标志</param>
        /// <param name="iswz">是否为主材</param>
        /// <param name="isrs">是否人双代体</param>
        /// <param name="wjrx">是否未加入项</param>
        /// <param name="rgf">人工费</param>
        /// <param name="clf">材料费</param>
        /// <param name="jxf">机械费</param>
        /// <param name="tpbh">图片编号</param>
        /// <param name="wjfs">未加入项执行方法</param>
        public Hlx(string clbh, string clmc, string cldw, decimal cljg, string jsjs, decimal clyl, byte clbz, bool iswz, bool isrs, bool wjrx, decimal rgf, decimal clf, decimal jxf, string tpbh, UnaddExecuteMethod wjfs)
            : base(clbh, clmc, cldw, cljg, clbz, iswz, isrs, rgf, clf, jxf, tpbh)
        {
            // Fjxs has already been created by the Glj constructor. Only the Hlx-specific fields
            // are set here.
            this.Jsjs = jsjs;
            this.Clyl = clyl;
            this.Wjrx = wjrx;
            // Wjfs is stored whether or not wjrx is true.
            this.Wjfs = wjfs;
        }
        #endregion

        #region  属性
        /// <summary>
        /// 材料用量
        /// </summary>
        public decimal Clyl { get; set; }

        /// <summary>
        /// 材料价格计算公式
        /// </summary>
        public string Jsjs { get; set; }

        /// <summary>
        /// 是否为未加入项
        /// </summary>
        public bool Wjrx { get; set; }

        /// <summary>
        /// 未加入项执行方法
        /// </summary>
        public UnaddExecuteMethod Wjfs { get; set; }
        #endregion
    }
}
