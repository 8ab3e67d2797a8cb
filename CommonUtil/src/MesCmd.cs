namespace CommonUtil
{
    /// <summary>
    /// Command codes; the explicit values must stay fixed because the numbers are what get
    /// compared.
    /// </summary>
    public enum MesCmd
    {
        /// <summary>
        /// 获取数据库
        /// </summary>
        GETDBSTRING=0,
        /// <summary>
        /// 获取文件版本
        /// </summary>
        GETFILEVER=1,
        GETFILE=2,
    }
    
}
