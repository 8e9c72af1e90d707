/*
 * Copies work order status changes onto the matching asset replacement record. Inside the event's
 * tenant, it finds the record by order code and turns the status into its display text. It then
 * builds a handler list from all users and writes title, code, status and handlers to the record.
 * When the order reaches 已完成, it also stamps the replacement time, marks the record completed and
 * resets the asset's properties before one save. Events whose order code has no record change
 * nothing.
 */
using Jalrinix.WorkOrder.Orders;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Timing;
using DataPipeline.Application.Contracts.Users;
using Jalrinix.AmManager.AmAsset;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// 工单状态改变事件
    /// </summary>
    public class OrderChangedDistributedEventHandler : IDistributedEventHandler<OrderChangedEto>, ITransientDependency
    {
        private readonly IAssetReplacementRecordRepository _assetReplacementRecordRepository;
        protected IHdUserAppService UserAppService { get; }
        IAssetManager _assetManager;
        protected IClock Clock { get; }
        protected ICurrentTenant CurrentTenant { get; }

        public OrderChangedDistributedEventHandler(
            IAssetReplacementRecordRepository assetReplacementRecordRepository,
            IAssetManager assetManager,
            IHdUserAppService hdUserAppService,
            IClock clock,
            ICurrentTenant currentTenant)
        {
            _assetReplacementRecordRepository = assetReplacementRecordRepository;
            _assetManager = assetManager;
            UserAppService = hdUserAppService;
            Clock = clock;
            CurrentTenant = currentTenant;
        }

        [UnitOfWork]
        public async Task HandleEventAsync(OrderChangedEto eventData)
        {
            // The tenant switch comes first, so the record lookup and the user list below use the
            // tenant carried by the event.
            using (CurrentTenant.Change(eventData.TenantId))
            {
                var record = await _assetReplacementRecordRepository.FindByOrderCodeAsync(eventData.Code);
                if (record != null)
                {
                    // Any status not handled by the switch keeps this default, 处理中.
                    var state =  "处理中";
                    switch (eventData.Status)
                    {
                        case OrderStatus.待处理:
                            state = "待处理";
                            break;
                        case OrderStatus.处理中:
                            state = "处理中";
                            break;
                        case OrderStatus.已处理:
                            state = "已处理";
                            break;
                        case OrderStatus.已回访:
                            state = "已回访";
                            break;
                        case OrderStatus.已完成:
                            state = "已完成";
                            break;
                        case OrderStatus.暂停中:
                            state = "暂停中";
                            break;
                        case OrderStatus.已关闭:
                            state = "已关闭";
                            break;
                    }
                    var handlers = "";
                    // Every user is loaded, and those whose id is in CurrentHandlers are kept.
                    // Each one becomes the full name plus the phone in parentheses when present,
                    // and all are joined with "|". For example, two handlers give "A(123)|B". Ids
                    // with no matching user are dropped, and no handlers leaves an empty string.
                    if (eventData.CurrentHandlers.Any())
                    {
                        handlers = (await UserAppService.GetListAllAsync()).Items
                            .Where(x => eventData.CurrentHandlers.Contains(x.Id)).Select(x =>
                            x.GetFullName() + (!x.PhoneNumber.IsNullOrEmpty() ? $"({x.PhoneNumber})" : "")
                            ).JoinAsString("|");
                    }
                    record.UpdateOrder(eventData.Title, eventData.Code, state, handlers);
                    // 工单完成后记录更换时间并重置资产属性
                    if (eventData.Status == OrderStatus.已完成)
                    {
                        // This runs on every 已完成 event, so a repeated completion event moves
                        // ReplacementTime again and resets the asset's properties again.
                        record.ReplacementTime = Clock.Now;
                        record.SetState(AssetReplacementRecordState.ReplacementCompleted);
                        await _assetManager.ResetAssetPropertityAsync(record.AssetId);
                    }
                    // One save covers both the order fields and the completion changes.
                    await _assetReplacementRecordRepository.UpdateAsync(record);
                }
            }
        }
    }
}
