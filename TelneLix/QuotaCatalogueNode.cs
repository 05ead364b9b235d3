using System;
using System.Windows.Forms;

namespace TelneLix
{
    /// <summary>
    /// 定额目录树节点类型枚举类
    /// </summary>
    public enum QuotaCatalogueNodeType : byte
    {
        /// <summary>
        /// 文本，如：“全部”节点
        /// </summary>
        Text = 0,
        /// <summary>
        /// 卷册，如：“装饰、措施、金属结构工程工料消耗量”
        /// </summary>
        Volume = 1,
        /// <summary>
        /// 章，如：“第一章 基础工程”
        /// </summary>
        Chapter = 2,
        /// <summary>
        /// 节，如：“第一节 土（石）方工程”
        /// </summary>
        Section = 3,
        /// <summary>
        /// 小节，如：“第一小节 土（石）方工程”
        /// </summary>
        SubSection = 4,
        /// <summary>
        /// 用户工料机库频道节点
        /// </summary>
        UserQuota = 5,
        /// <summary>
        /// 工料机库的节点
        /// </summary>
        Glj = 6
    }

    /// <summary>
    /// 定额目录节点类
    /// </summary>
    public class QuotaCatalogueNode : TreeNode
    {
        #region  构造器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="text">节点文本</param>
        /// <param name="dedh">定额编码</param>
        /// <param name="mlid">目录ID</param>
        /// <param name="type">节点类型</param>
        public QuotaCatalogueNode(string text, string dedh, int mlid, QuotaCatalogueNodeType type)
            : base(text)
        {
            // Dedh, Mlid and Type are fixed at construction because their setters are private.
            // Have stays false and Volume stays 0 until the caller fills them.
            this.Dedh = dedh;
            this.Mlid = mlid;
            this.Type = type;
        } 
        #endregion

        #region  属性
        /// <summary>
        /// 目录ID
        /// </summary>
        public int Mlid { get; private set; }

        /// <summary>
        /// 定额编码
        /// </summary>
        public string Dedh { get; private set; }

        /// <summary>
        /// 节点类型
        /// </summary>
        public QuotaCatalogueNodeType Type { get; private set; }

        /// <summary>
        /// 该节点下的定额是否存在（用于定额节点）
        /// </summary>
        public bool Have { get; set; }

        /// <summary>
        /// 该节点下的定额数量（用于定额节点）
        /// </summary>
        public int Volume { get; set; } 
        #endregion
    }
}
