namespace Jalrinix.AmManager.AssetReplacement
{
    public enum AssetReplacementRecordState
    {
        /// <summary>
        /// The order is made but not yet published.
        /// </summary>
        Created = 0,

        Started = 1,

        ReplacementCompleted = 2
    }
}
