using System;

namespace AmManager.AssetProperty.Dto
{
    /// <summary>
    /// Copies the field order of a model instance onto the assets derived from it.
    /// </summary>
    public class UpdateAssetFiledSortFromInstanceModelDto
    {
        public Guid InstanceModelId { get; set; }
    }
}
