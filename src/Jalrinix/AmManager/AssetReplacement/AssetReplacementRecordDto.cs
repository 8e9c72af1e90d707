using System;
using Jalrinix.AmManager.AmAsset;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// A replacement record: the work order made for a remind.
    /// </summary>
    public class AssetReplacementRecordDto : CreationAuditedEntityDto<Guid>
    {
        public Guid AssetId { get; set; }

        public Guid RemindId { get; set; }

        public AssetReplacementRemindDto Remind { get; set; }

        public string OrderTitle { get; set; }

        public string OrderCode { get; set; }

        public string OrderState { get; set; }

        public string OrderHandlers { get; set; }

        public bool Toxic { get; set; }

        public DateTime? PlanStopTime { get; set; }

        public DateTime? ReplacementTime { get; set; }

        public AssetReplacementRecordState State { get; set; }

        /// <summary>
        /// Filled by the service, not mapped.
        /// </summary>
        public AssetTreeDto AssetTree { get; set; }
    }
}
