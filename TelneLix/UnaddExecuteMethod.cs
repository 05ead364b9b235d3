namespace TelneLix
{
    /// <summary>
    /// 未加入项执行方法枚举类
    /// </summary>
    public enum UnaddExecuteMethod : byte
    {
        /// <summary>
        /// 加入
        /// </summary>
        Add = 0,
        /// <summary>
        /// 其他
        /// </summary>
        Other = 1,
        /// <summary>
        /// 舍弃
        /// </summary>
        Lose = 2,
        /// <summary>
        /// 按各项的设置执行
        /// </summary>
        BySet = 3
    }
}
