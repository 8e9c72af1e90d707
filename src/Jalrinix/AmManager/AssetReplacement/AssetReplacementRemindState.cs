namespace Jalrinix.AmManager.AssetReplacement
{
    public enum AssetReplacementRemindState
    {
        /// <summary>
        /// Outstanding: no order made yet.
        /// </summary>
        未提醒 = 0,

        /// <summary>
        /// A replacement order was made for the asset.
        /// </summary>
        已派单 = 1,

        /// <summary>
        /// Voided by a later passing inspection.
        /// </summary>
        作废数据 = 2
    }
}
