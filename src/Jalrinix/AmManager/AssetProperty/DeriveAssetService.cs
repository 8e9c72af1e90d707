/*
 * Exposes asset derivation and resynchronization for authenticated callers by passing each
 * request's ids to AssetDataSyncManager, together with the name of the synchronizer to run.
 * "HttpClientDeriveAssetSynchronizer" is used for deriving assets and
 * "HttpClientAssetDataSynchronizer" for the other three operations. Each method returns the
 * manager's AssetSyncResult unchanged.
 */
using Am.AssetProperty;
using Am.AssetProperty.Dto;
using Jalrinix.AmManager;
using Jalrinix.AmManager.AmAsset;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.DataSyncManager;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Jalrinix.AmManager.AssetProperty
{

    [Authorize]
    public class DeriveAssetService : AmManagerAppService, IDeriveAssetService
    {

        private readonly AssetDataSyncManager _assetDataSyncManager;

        public DeriveAssetService(AssetDataSyncManager assetDataSyncManager)
        {
            _assetDataSyncManager = assetDataSyncManager;
        }

        /// <summary>
        /// 模型实例派生资产
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<AssetSyncResult> BatchSyncAssetByInstanRemoteAsync(BatchSyncInstanceInput input)
        {
            // The batch form calls RunByInstanceIdAsync with an instance id, unlike the single
            // resync below, which passes an asset id to RunAsync.
            return await _assetDataSyncManager.RunByInstanceIdAsync("HttpClientAssetDataSynchronizer", input.InstanceId);

        }
        /// <summary>
        /// 模型实例派生资产
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<AssetSyncResult> DeriveAssetRemoteAsync(SyncInstanceOfAssetInput input)
        {
            Logger.LogDebug("实例派生资产:DeriveAssetRemoteAsync:HttpClientDeriveAssetSynchronizer");
            // Passes instance id, device group, device status, count, position, department and
            // grid positionally, so their order must match RunAsync's parameters.
            return await _assetDataSyncManager.RunAsync("HttpClientDeriveAssetSynchronizer", input.InstanceId,
                input.DeviceGroupId,
                input.DeviceStatuId,
                input.Count,
                input.PositionId,
                input.Department,
                input.GridId);

        }

        /// <summary>
        /// 实例对应的资产数据重新同步
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<AssetSyncResult> SyncAssetByInstanRemoteAsync(SyncInstanceInput input)
        {
            // Shares the synchronizer name with the batch call but passes input.AssetId rather
            // than an instance id.
            return await _assetDataSyncManager.RunAsync("HttpClientAssetDataSynchronizer", input.AssetId);

        }
        /// <summary>
        /// 实例对应的资产数据重新同步 BIM
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<AssetSyncResult> SyncAssetBIM(BatchSyncInstanceInput input)
        {
            // Uses RunSyncBIM with the same synchronizer name and the instance id.
            return await _assetDataSyncManager.RunSyncBIM("HttpClientAssetDataSynchronizer", input.InstanceId);

        }
    }


}
