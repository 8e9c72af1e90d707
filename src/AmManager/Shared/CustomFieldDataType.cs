namespace AmManager.Shared
{
    /// <summary>
    /// What an <c>AssetVersion</c> row is kept for.
    /// </summary>
    public enum CustomFieldDataType
    {
        /// <summary>
        /// 派生的资产
        /// </summary>
        Asset = 0,

        /// <summary>
        /// 复制的资产
        /// </summary>
        AssetAuto = 1
    }
}
