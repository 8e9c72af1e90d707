/*
 * Asset aggregate: a tenant-scoped, audited record of one asset with its codes, images, location
 * references, validity period and a list of tag objects. AddTag keeps that list free of duplicate
 * texts. AssetManager and the replacement checker read ValidOfMonth and ExpireDate from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace AM.AssetManager
{
    /// <summary>
    /// 资产
    /// </summary>
    public class Asset : AuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Specification { get; set; }

        public string Sequence { get; set; }

        public string Image { get; set; }

        public string Image1 { get; set; }

        public string Image2 { get; set; }

        public string Image3 { get; set; }

        /// <summary>
        /// 上级资产编码
        /// </summary>
        public string ParentCode { get; set; }

        public int Level { get; set; }

        /// <summary>
        /// 关键资产
        /// </summary>
        public bool Crucial { get; set; }

        /// <summary>
        /// 有效期（月）
        /// </summary>
        public int ValidOfMonth { get; set; }

        public DateTime? EnableDate { get; set; }

        /// <summary>
        /// AssetManager.ResetAssetPropertityAsync sets this to the reset time plus ValidOfMonth
        /// months. The replacement checker only looks at assets where it has a value.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public Guid? LbmId { get; set; }

        public Guid? PositionId { get; set; }

        public Guid? GridId { get; set; }

        public Guid? DepartmentId { get; set; }

        public Guid DeviceGroupId { get; set; }

        public Guid DeviceStatuId { get; set; }

        /// <summary>
        /// 派生来源的模型实例
        /// </summary>
        public Guid? FromModelInstanceId { get; set; }

        public string SystemType { get; set; }

        public string SystemTypeName { get; set; }

        /// <summary>
        /// Starts empty rather than null, so AddTag can call Any on a newly built asset.
        /// </summary>
        public List<AssetTag> Tags { get; set; } = new List<AssetTag>();

        public Asset()
        {
        }

        /// <summary>
        /// The tenant is fixed at construction; a null tenantId leaves the asset with no tenant.
        /// </summary>
        public Asset(Guid id, Guid? tenantId) : base(id)
        {
            TenantId = tenantId;
        }

        public void SetCode(string code)
        {
            Code = code;
        }

        /// <summary>
        /// Adds the tag unless the asset already has it.
        /// </summary>
        public void AddTag(string text)
        {
            // Exact, case-sensitive text comparison. With a tag "Pump" present, AddTag("Pump")
            // does nothing, but AddTag("pump") adds a second tag.
            if (Tags.Any(x => x.Text == text))
            {
                return;
            }
            Tags.Add(new AssetTag(text));
        }
    }
}
