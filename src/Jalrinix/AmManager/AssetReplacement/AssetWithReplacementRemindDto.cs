using System.Collections.Generic;
using Jalrinix.AmManager.AmAsset;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// An asset with its replacement reminds.
    /// </summary>
    public class AssetWithReplacementRemindDto
    {
        public AssetDto Asset { get; set; }

        public List<AssetReplacementRemindWithoutAssetDto> Reminds { get; set; } = new List<AssetReplacementRemindWithoutAssetDto>();

        /// <summary>
        /// Filled by the service, not mapped.
        /// </summary>
        public AssetTreeDto AssetTree { get; set; }
    }
}
