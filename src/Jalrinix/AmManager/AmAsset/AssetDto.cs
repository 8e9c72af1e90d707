/*
 * Transfer shape of an Asset, with the audit fields inherited from AuditedEntityDto. TenantId is
 * not carried, and Tags flattens the entity's AssetTag objects to their texts.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// An asset; every member but Tags maps from the Asset entity.
    /// </summary>
    public class AssetDto : AuditedEntityDto<Guid>
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Specification { get; set; }

        public string Sequence { get; set; }

        public string Image { get; set; }

        public string Image1 { get; set; }

        public string Image2 { get; set; }

        public string Image3 { get; set; }

        public string ParentCode { get; set; }

        public int Level { get; set; }

        public bool Crucial { get; set; }

        /// <summary>
        /// Months that AssetManager.ResetAssetPropertityAsync adds to the reset time to get
        /// ExpireDate; for example, 24 gives two years.
        /// </summary>
        public int ValidOfMonth { get; set; }

        public DateTime? EnableDate { get; set; }

        /// <summary>
        /// Nullable; an asset without an expiry date is never picked up by the replacement checker.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public Guid? LbmId { get; set; }

        public Guid? PositionId { get; set; }

        public Guid? GridId { get; set; }

        public Guid? DepartmentId { get; set; }

        /// <summary>
        /// Non-nullable as on Asset, so a DTO built without DeviceGroupId or DeviceStatuId carries
        /// Guid.Empty.
        /// </summary>
        public Guid DeviceGroupId { get; set; }

        public Guid DeviceStatuId { get; set; }

        public Guid? FromModelInstanceId { get; set; }

        public string SystemType { get; set; }

        public string SystemTypeName { get; set; }

        /// <summary>
        /// The tags' texts.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();
    }
}
