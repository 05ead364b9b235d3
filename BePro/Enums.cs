namespace BePro
{
    /// <summary>
    /// 明细展开表的行类别（band）：0 定额明细，1 展开
    /// </summary>
    public enum DetailOrResolve : byte
    {
        Detail = 0,
        Resolve = 1,
    }

    /// <summary>
    /// 明细展开表的显示块（band）：0 表头，1 费用
    /// </summary>
    public enum DetailBlock : byte
    {
        表头 = 0,
        费用 = 1,
    }

    /// <summary>
    /// 工料机材料标志（clbz），与 QuotaLib.ClbzEnumTable 同值
    /// </summary>
    public enum GljClbz : byte
    {
        Dgj = 1,    //人工
        Ecsb = 2,   //机械
        Cgl = 3,    //材料
        Zycl = 4,   //半成品（主要材料）
        Wjj = 5,    //未计价
    }

    /// <summary>
    /// 材料标志（clbz）；代码以 &lt; 比较，次序即数值
    /// </summary>
    public enum ParameterClbz : byte
    {
        人工 = 1,
        机械 = 2,
        材料 = 3,
        半成品 = 4,
        计入其它 = 5,
        设备 = 6,
        综合费用 = 7,
    }
}
