using System;
using System.Windows.Forms;

namespace TelneLix
{
    /// <summary>
    /// 定额项类型枚举类
    /// </summary>
    public enum QuotaViewItemType : byte
    {
        /// <summary>
        /// 标准定额项
        /// </summary>
        Quota = 0,
        /// <summary>
        /// 用户定额项
        /// </summary>
        UserQuota = 1,
        /// <summary>
        /// 工料机项（用于材料分析中的材料定位功能）
        /// </summary>
        Glj = 2
    }

    /// <summary>
    /// 定额项类
    /// </summary>
    public class QuotaViewItem : ListViewItem
    {
        #region  构造器
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="text">定额名称</param>
        /// <param name="dedh">定额编码</param>
        /// <param name="type">项类型</param>
        public QuotaViewItem(string text, string dedh, QuotaViewItemType type)
            : base(text)
        {
            // The text becomes the ListViewItem text. Xmzs stays null until assigned, and Dedh and
            // Type can be changed later.
            this.Dedh = dedh;
            this.Type = type;
        } 
        #endregion

        #region  属性
        /// <summary>
        /// 定额编号（Debh）
        /// </summary>
        public string Dedh { get; set; }

        /// <summary>
        /// 项类型
        /// </summary>
        public QuotaViewItemType Type { get; set; }

        /// <summary>
        /// 项目注释，用于存贮定额编号
        /// </summary>
        public string Xmzs { get; set; } 
        #endregion
    }
}
