/*
 * Domain service over reminds and replacement records. CreateAsync raises a remind for the current
 * tenant, and GetRemindingAsync narrows an asset's reminds to one property. CreateOrderAsync
 * inserts a work-order record and marks the asset's reminds dispatched, so one call writes to both
 * repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace Jalrinix.AmManager.AssetReplacement
{
    public class AssetReplacementRemindManager : DomainService, IAssetReplacementRemindManager
    {
        private readonly IAssetReplacementRemindRepository _remindRepository;
        private readonly IAssetReplacementRecordRepository _recordRepository;

        public AssetReplacementRemindManager(
            IAssetReplacementRemindRepository remindRepository,
            IAssetReplacementRecordRepository recordRepository)
        {
            _remindRepository = remindRepository;
            _recordRepository = recordRepository;
        }

        public async Task<AssetReplacementRemind> CreateAsync(Guid assetId, string propertyName, string value, DateTime time)
        {
            // The tenant comes from CurrentTenant.Id, so callers such as the expiry checker must
            // switch to the right tenant first.
            return await _remindRepository.InsertAsync(
                new AssetReplacementRemind(GuidGenerator.Create(), CurrentTenant.Id, assetId, propertyName, value, time));
        }

        public async Task<List<AssetReplacementRemind>> GetRemindingAsync(Guid assetId, string propertyName)
        {
            // Property filtering happens in memory after GetListByAssetAsync, using an exact,
            // case-sensitive comparison.
            return (await _remindRepository.GetListByAssetAsync(assetId))
                .Where(x => x.PropertyName == propertyName)
                .ToList();
        }

        public async Task<AssetReplacementRecord> CreateOrderAsync(Guid assetId, Guid remindId, string title, string code, string state, string handler, bool toxic)
        {
            var record = await _recordRepository.InsertAsync(
                new AssetReplacementRecord(GuidGenerator.Create(), CurrentTenant.Id, assetId, remindId, title, code, state, handler, toxic));

            // 派单后，资产所有未提醒的提醒都转为已派单
            var reminds = await _remindRepository.GetListByAssetAsync(assetId);
            // Every remind the repository returns for the asset is set to 已派单, whatever its
            // current state. An empty list still reaches UpdateManyAsync.
            foreach (var remind in reminds)
            {
                remind.SetState(AssetReplacementRemindState.已派单);
            }
            await _remindRepository.UpdateManyAsync(reminds);
            return record;
        }
    }
}
