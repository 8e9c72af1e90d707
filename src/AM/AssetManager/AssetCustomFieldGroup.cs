/*
 * Named, sortable group of custom fields for one asset, tenant-scoped but not audited. It holds no
 * field list itself; fields are attached through AssetCustomFieldGroupDetail rows whose GroupId is
 * this group's Id.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace AM.AssetManager
{
    /// <summary>
    /// 资产自定义字段分组
    /// </summary>
    public class AssetCustomFieldGroup : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public int Sort { get; set; }

        public Guid? ParentId { get; set; }

        /// <summary>
        /// 派生来源的实例分组
        /// </summary>
        public Guid? InstanceCustomGroupId { get; set; }

        public Guid? RootestGroupId { get; set; }

        public AssetCustomFieldGroup()
        {
        }

        public AssetCustomFieldGroup(Guid id) : base(id)
        {
        }
    }
}
