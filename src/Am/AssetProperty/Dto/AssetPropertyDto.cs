using Jalrinix.AmManager.AmAsset;
using Jalrinix.AmManager.BaseData.dto;

namespace Am.AssetProperty.Dto
{
    /// <summary>
    /// An asset with the names of the base data it refers to, as the asset pages show it.
    /// </summary>
    public class AssetPropertyDto : AssetDto
    {
        /// <summary>
        /// The model instance has a newer version than the asset.
        /// </summary>
        public bool IsUpdate { get; set; }

        public BIMBindingAssetDto BIMBindingAssetDto { get; set; }

        public string LbmName { get; set; }

        public string PositionName { get; set; }

        public string GridName { get; set; }

        public string DeviceStatuName { get; set; }

        public string DeviceStateValue { get; set; }
    }
}
