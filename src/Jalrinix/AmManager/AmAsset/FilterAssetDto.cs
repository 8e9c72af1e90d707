namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// A filter asset with its chain up to the root and its replacement state.
    /// </summary>
    public class FilterAssetDto
    {
        public AssetTreeDto AssetTree { get; set; }

        /// <summary>
        /// "需更换", "更换中" or null.
        /// </summary>
        public string State { get; set; }
    }
}
