using System;
using System.Threading.Tasks;

namespace Jalrinix.AmManager.DataSync
{
    public interface IAssetDataSyncManager
    {
        /// <summary>
        /// Synchronizes every asset derived from the instance.
        /// </summary>
        Task<AssetSyncResult> RunByInstanceIdAsync(string synchronizerName, Guid instanceId);

        /// <summary>
        /// Synchronizes one asset from its model instance.
        /// </summary>
        Task<AssetSyncResult> RunAsync(string synchronizerName, Guid assetId);

        /// <summary>
        /// Derives count assets from the instance (in a background job above 10).
        /// </summary>
        Task<AssetSyncResult> RunAsync(string synchronizerName, Guid instanceId, Guid deviceGroupId, Guid deviceStatuId, int count, Guid? positionId, Guid? department, Guid? gridId);

        Task RunAssetJob(string synchronizerName, Guid instanceId, Guid deviceGroupId, Guid deviceStatuId, int count, Guid? positionId, Guid? department, Guid? gridId);

        /// <summary>
        /// Gives the instance's BIM code to its derived assets.
        /// </summary>
        Task<AssetSyncResult> RunSyncBIM(string synchronizerName, Guid instanceId);
    }
}
