using System;
using AmManager.Shared;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace AM.AssetManager
{
    /// <summary>
    /// The model instance version that an asset was last synchronized from.
    /// </summary>
    public class AssetVersion : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string Version { get; set; }

        public CustomFieldDataType DataType { get; set; }

        /// <summary>
        /// 资产Id
        /// </summary>
        public Guid DataKey { get; set; }

        public AssetVersion()
        {
        }

        public AssetVersion(Guid id) : base(id)
        {
        }
    }
}
