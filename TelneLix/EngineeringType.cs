namespace TelneLix
{
    /// <summary>
    /// 应用系统类别
    /// </summary>
    public enum ApplicationType
    {
        Be,
        Le
    }

    /// <summary>
    /// 工程类型
    /// </summary>
    public enum EngineeringType
    {
        /// <summary>
        /// The lowercased member name becomes the extension in EngineeringNode.FileName.
        /// </summary>
        Root,
        Dxgc,
        Dwgc
    }
}
