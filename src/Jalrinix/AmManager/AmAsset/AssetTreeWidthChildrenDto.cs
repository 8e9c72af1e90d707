using System.Collections.Generic;
using Am.AssetProperty.Dto;

namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// An asset with its custom fields and its whole subtree.
    /// </summary>
    public class AssetTreeWidthChildrenDto
    {
        public AssetDto Asset { get; set; }

        public List<AssetCustomFieldDto> Fileds { get; set; }

        public List<AssetTreeWidthChildrenDto> Children { get; set; }
    }
}
