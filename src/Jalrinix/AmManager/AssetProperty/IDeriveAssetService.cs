/*
 * Contract for deriving and syncing assets from model instances remotely, singly or in batch, plus
 * a BIM sync. Every call reports an AssetSyncResult.
 */
using System.Threading.Tasks;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.DataSyncManager;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.AssetProperty
{
    public interface IDeriveAssetService : IApplicationService
    {
        Task<AssetSyncResult> BatchSyncAssetByInstanRemoteAsync(BatchSyncInstanceInput input);

        Task<AssetSyncResult> DeriveAssetRemoteAsync(SyncInstanceOfAssetInput input);

        Task<AssetSyncResult> SyncAssetByInstanRemoteAsync(SyncInstanceInput input);

        Task<AssetSyncResult> SyncAssetBIM(BatchSyncInstanceInput input);
    }
}
