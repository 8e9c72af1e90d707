/*
 * Enum stored as AssetCustomField.DataType; the fixed numbers 0 to 3 identify each kind.
 */
namespace AmManager.Shared
{
    /// <summary>
    /// 自定义字段数据类型
    /// </summary>
    public enum DataType
    {
        Number = 0,
        Collect = 1,
        列表选择 = 2,
        固定样式 = 3
    }
}
