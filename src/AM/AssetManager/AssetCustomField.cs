/*
 * Per-asset custom field: AssetId ties it to one asset, DataType and the list, unit and validation
 * members describe its value, and Value holds that value as a string whatever the type. Grouping
 * goes through AssetCustomFieldGroupDetail rows, and UnitDetailValue rows point back at it through
 * CustomFieldId.
 */
using System;
using AmManager.Shared;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace AM.AssetManager
{
    /// <summary>
    /// 资产自定义字段
    /// </summary>
    public class AssetCustomField : AuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public DataType DataType { get; set; }

        public string ListValue { get; set; }

        public string ListCategory { get; set; }

        public int BaseType { get; set; }

        /// <summary>
        /// 计量单位（基础数据）
        /// </summary>
        public Guid? Unit { get; set; }

        public int Sort { get; set; }

        public Guid? CommonDataId { get; set; }

        public string Description { get; set; }

        public Guid? DeviceGroupId { get; set; }

        public Guid? DeviceStatuId { get; set; }

        public string Validation { get; set; }

        public bool Editabled { get; set; }

        /// <summary>
        /// 禁止同步
        /// </summary>
        public bool IsBanSync { get; set; }

        /// <summary>
        /// Kept as text for every DataType, so whoever reads a Number field's value has to parse
        /// it.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 派生来源的实例字段
        /// </summary>
        public Guid? InstanceCustomFieldId { get; set; }

        public Guid? RootestFieldId { get; set; }

        public AssetCustomField()
        {
        }

        public AssetCustomField(Guid id) : base(id)
        {
        }
    }
}
