/*
 * Looks up cameras by their owning asset on top of the generic EF Core repository. GetListAsync
 * and GetCountAsync apply the same optional asset filter, so a page and its total count the same
 * rows. GetListAllAsync returns one asset's cameras whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.AmManager.Cameras;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    public class EfCoreAssetCameraRepository : EfCoreRepository<AmManagerDbContext, AssetCamera, Guid>, IAssetCameraRepository, ITransientDependency
    {
        public EfCoreAssetCameraRepository(IDbContextProvider<AmManagerDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        public async Task<List<AssetCamera>> GetListAllAsync(Guid assetId, CancellationToken cancellationToken = default)
        {
            // Ordered by Name only and not paged; an asset without cameras gives an empty list.
            return await (await GetQueryableAsync()).Where(x => x.AssetId == assetId).OrderBy(x => x.Name).ToListAsync(cancellationToken);
        }

        public async Task<List<AssetCamera>> GetListAsync(Guid? assetId, int maxResultCount, int skipCount, CancellationToken cancellationToken = default)
        {
            // A null assetId lists the cameras of every asset. ThenBy Id gives equal names a fixed
            // order, so PageBy, which skips then takes, neither repeats nor drops rows between
            // pages. Skip 20 with max 10 returns rows 21 to 30.
            return await (await GetQueryableAsync())
                .WhereIf(assetId.HasValue, x => x.AssetId == assetId.Value)
                .OrderBy(x => x.Name).ThenBy(x => x.Id)
                .PageBy(skipCount, maxResultCount)
                .ToListAsync(cancellationToken);
        }

        public async Task<long> GetCountAsync(Guid? assetId, CancellationToken cancellationToken = default)
        {
            // Counts as a long under the same filter as GetListAsync, ignoring paging.
            return await (await GetQueryableAsync()).WhereIf(assetId.HasValue, x => x.AssetId == assetId.Value).LongCountAsync(cancellationToken);
        }
    }
}
