/*
 * Tenant-scoped record of a replacement work order for one asset and one remind. UpdateOrder
 * copies in the order's title, code, text status and handlers, while State tracks the record's own
 * progress and starts at Created. The remind manager creates these records when it dispatches an
 * order.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// 资产更换记录: the work order made for a remind.
    /// </summary>
    public class AssetReplacementRecord : CreationAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid AssetId { get; set; }

        public Guid RemindId { get; set; }

        public virtual AssetReplacementRemind Remind { get; set; }

        /// <summary>
        /// Protected setters mean the order fields change only through UpdateOrder, and State
        /// changes only through SetState.
        /// </summary>
        public string OrderTitle { get; protected set; }

        public string OrderCode { get; protected set; }

        /// <summary>
        /// The work order's status as text.
        /// </summary>
        public string OrderState { get; protected set; }

        public string OrderHandlers { get; protected set; }

        public bool Toxic { get; set; }

        public DateTime? PlanStopTime { get; set; }

        public DateTime? ReplacementTime { get; set; }

        public AssetReplacementRecordState State { get; protected set; }

        public AssetReplacementRecord()
        {
        }

        public AssetReplacementRecord(Guid id, Guid? tenantId, Guid assetId, Guid remindId, string orderTitle, string orderCode, string orderState, string orderHandlers, bool toxic)
            : base(id)
        {
            TenantId = tenantId;
            AssetId = assetId;
            RemindId = remindId;
            Toxic = toxic;
            State = AssetReplacementRecordState.Created;
            // Goes through UpdateOrder so the order fields are set in one place. State is assigned
            // first, and UpdateOrder does not touch it.
            UpdateOrder(orderTitle, orderCode, orderState, orderHandlers);
        }

        /// <summary>
        /// No transition check: any state can follow any other.
        /// </summary>
        public void SetState(AssetReplacementRecordState state)
        {
            State = state;
        }

        public void UpdateOrder(string title, string code, string state, string handlers)
        {
            OrderTitle = title;
            OrderCode = code;
            OrderState = state;
            OrderHandlers = handlers;
        }
    }
}
