using System;
using AmManager.Shared;
using Volo.Abp.Application.Dtos;

namespace AmManager.CommenDrive.Dto
{
    /// <summary>
    /// The model instance version an asset was last synchronized from.
    /// </summary>
    public class AssetVersionDto : EntityDto<Guid>
    {
        public string Version { get; set; }

        public CustomFieldDataType DataType { get; set; }

        /// <summary>
        /// The asset id.
        /// </summary>
        public Guid DataKey { get; set; }
    }
}
