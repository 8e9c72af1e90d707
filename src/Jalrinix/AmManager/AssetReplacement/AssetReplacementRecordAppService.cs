/*
 * Serves paged asset replacement records and schedules the work order tied to a record. The list
 * method runs a count query and a page query with the same filter values. It maps each entity to a
 * DTO and then makes one asset tree call per row, using the code of the reminded asset. The
 * scheduling method checks the record's planned stop time against the clock, then either publishes
 * the order or moves its planned start. Last, it marks the record started and copies the new start
 * time into the stop time.
 */
using Jalrinix.AmManager.AmAsset;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Jalrinix.WorkOrder.Orders;
using Volo.Abp;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// 资产更换记录相关MAsset/RemindList/AssetReplacementRecord/AssetReplacementRecordAppService
    /// </summary>
	[RemoteService(false)]
    [Authorize("AmManager.AssetReplacement")]
    public class AssetReplacementRecordAppService : AmManagerAppService, IAssetReplacementRecordAppService
    {
        IAssetRepository _assetRepository;
        IOrderAppService _orderAppService;
        IAssetAppService _assetAppService;

        IAssetReplacementRecordRepository _assetReplacementRecordRepository;
        public AssetReplacementRecordAppService(
            IAssetRepository assetRepository,
            IAssetReplacementRecordRepository assetReplacementRecordRepository,
            IAssetAppService assetAppService,
            IOrderAppService orderAppService
            )
        {
            _assetRepository = assetRepository;
            _assetAppService = assetAppService;
            _orderAppService = orderAppService;
            _assetReplacementRecordRepository = assetReplacementRecordRepository;
        }
        /// <summary>
        /// Count and page share the same filters, so total_count covers the whole filtered set
        /// while resultList holds at most MaxResultCount rows. Sorting and skipping apply only to
        /// the page query.
        /// </summary>
        public async Task<PagedResultDto<AssetReplacementRecordDto>> GetListAsync(GetAssetReplacementRecordInput input)
        {
            var total_count = await _assetReplacementRecordRepository.GetCountAsync(
                input.Filter,
                input.Tags,
                input.ParentCode,
                input.ExpireDateMax,
                input.ExpireDateMin,
                input.State
                );
            var entityList = await _assetReplacementRecordRepository.GetListAsync(
                input.Filter,
                input.Tags,
                input.ParentCode,
                input.ExpireDateMax,
                input.ExpireDateMin,
                input.State,
                input.Sorting,
                input.SkipCount,
                input.MaxResultCount
                );
            var resultList = entityList.Select(x =>
            {
                return ObjectMapper.Map<AssetReplacementRecord, AssetReplacementRecordDto>(x);
            }).ToList();
            // Trees are fetched one awaited call at a time, so a page of 20 rows makes 20 calls in
            // a row. item.Remind.Asset has to be mapped, or dereferencing it throws.
            foreach (var item in resultList)
            {
                var tree = await _assetAppService.GetAssetTreeAsync(item.Remind.Asset.Code);
                item.AssetTree = tree;
            }

            return new PagedResultDto<AssetReplacementRecordDto>(total_count, resultList);
        }

        [Authorize("AmManager.AssetReplacement.ReplacementDispatch.UpdateOrderExecTime")]
        public async Task SetOrderExecTimeAsync(SetOrderExecTimeDto input)
        {
            // An id with no record returns without error and leaves the order untouched.
            var record = await _assetReplacementRecordRepository.FindAsync(input.Id);
            if (record != null)
            {
                var order = await _orderAppService.GetByCodeAsync(input.Code);
                // A null stop time skips the check. Otherwise a stop time already past, for
                // example 09:00 when Clock.Now reads 10:00, blocks any change.
                if (record.PlanStopTime != null)
                {
                    if (record.PlanStopTime.Value < Clock.Now)
                    {
                        throw new UserFriendlyException("不允许在停机时间到期之后再调整停机时间！");
                    }
                }
                
                // When order.Started is false, the order is published with the given start time
                // and remark. Otherwise only its planned start time is updated.
                if (!order.Started)
                {
                    await _orderAppService.PublishAsync(new PublishOrderDto()
                    {
                        Code = input.Code,
                        PlanStartTime = input.PlanStartTime,
                        Remark = input.Remark
                    });
                }
                else
                {
                    await _orderAppService.UpdateOrderPlanStartTimeAsync(new UpdateOrderPlanStartTimeDto()
                    {
                        Code=input.Code,
                        PlanStartTime = input.PlanStartTime,
                        Remark = input.Remark
                    });
                }
                // The record becomes Started in both branches, and PlanStopTime takes the new
                // start time, so later calls check against this value.
                record.SetState(AssetReplacementRecordState.Started);
                record.PlanStopTime = input.PlanStartTime;
                await _assetReplacementRecordRepository.UpdateAsync(record);
            }
        }
    }
}
