/*
 * Tenant-scoped reminder that one property of an asset needs replacing, holding the property's
 * name, its value as text and when the reminder was raised. It starts as 未提醒, and only SetState
 * changes its state.
 */
using System;
using AM.AssetManager;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// 资产更换提醒: an asset's property reached a replacement warning.
    /// </summary>
    public class AssetReplacementRemind : CreationAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid AssetId { get; set; }

        public virtual Asset Asset { get; set; }

        /// <summary>
        /// The expiry checker writes "有效期" here and the expiry date as yyyy-MM-dd text into Value,
        /// with Time set to the moment of the check.
        /// </summary>
        public string PropertyName { get; set; }

        public string Value { get; set; }

        public DateTime Time { get; set; }

        public AssetReplacementRemindState State { get; protected set; }

        public AssetReplacementRemind()
        {
        }

        public AssetReplacementRemind(Guid id, Guid? tenantId, Guid assetId, string propertyName, string value, DateTime time)
            : base(id)
        {
            TenantId = tenantId;
            AssetId = assetId;
            PropertyName = propertyName;
            Value = value;
            Time = time;
            State = AssetReplacementRemindState.未提醒;
        }

        public void SetState(AssetReplacementRemindState state)
        {
            State = state;
        }
    }
}
