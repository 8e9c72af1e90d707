using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.AmManager.Cameras
{
    public interface IAssetCameraRepository : IRepository<AssetCamera, Guid>
    {
        Task<List<AssetCamera>> GetListAllAsync(Guid assetId, CancellationToken cancellationToken = default);

        /// <summary>
        /// A page of the asset's cameras (every camera for a null asset id).
        /// </summary>
        Task<List<AssetCamera>> GetListAsync(Guid? assetId, int maxResultCount, int skipCount, CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(Guid? assetId, CancellationToken cancellationToken = default);
    }
}
