using System.Collections.Generic;
using Am.AssetProperty.Dto;

namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// An asset with its custom fields and its parent, up to the root.
    /// </summary>
    public class AssetTreeDto
    {
        public AssetDto Asset { get; set; }

        public List<AssetCustomFieldDto> Fileds { get; set; }

        public AssetTreeDto Parent { get; set; }
    }
}
