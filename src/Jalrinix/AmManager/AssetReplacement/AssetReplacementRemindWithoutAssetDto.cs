using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// A replacement remind: an asset's property value that reached a replacement warning.
    /// </summary>
    public class AssetReplacementRemindWithoutAssetDto : CreationAuditedEntityDto<Guid>
    {
        public Guid AssetId { get; set; }

        public string PropertyName { get; set; }

        public string Value { get; set; }

        public DateTime Time { get; set; }

        public AssetReplacementRemindState State { get; set; }
    }
}
