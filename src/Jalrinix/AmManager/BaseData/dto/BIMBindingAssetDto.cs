using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.BaseData.dto
{
    /// <summary>
    /// An asset's link to a BIM code.
    /// </summary>
    public class BIMBindingAssetDto : EntityDto<Guid>
    {
        public Guid AssetId { get; set; }

        public string BIMCode { get; set; }

        /// <summary>
        /// True while the code follows the model instance's BIM code.
        /// </summary>
        public bool IsInherit { get; set; }
    }
}
