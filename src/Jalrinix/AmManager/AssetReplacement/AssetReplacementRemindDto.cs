using Jalrinix.AmManager.AmAsset;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// A replacement remind with its asset and the asset's chain up to the root.
    /// </summary>
    public class AssetReplacementRemindDto : AssetReplacementRemindWithoutAssetDto
    {
        public AssetDto Asset { get; set; }

        /// <summary>
        /// Filled by the service, not mapped.
        /// </summary>
        public AssetTreeDto AssetTree { get; set; }
    }
}
