/*
 * Adds to the generic EF Core repository a lookup of a wireless access point record by its BSSID.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.AmManager.WirelessAccessPoint;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    public class EfCoreAssetAPRepository : EfCoreRepository<AmManagerDbContext, AssetAP, Guid>, IAssetAPRepository, ITransientDependency
    {
        public EfCoreAssetAPRepository(IDbContextProvider<AmManagerDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        public async Task<AssetAP> GetByBssidAsync(string bssid, CancellationToken cancellationToken = default)
        {
            // Exact match on Bssid, which the context indexes; returns null when no record
            // matches.
            return await (await GetQueryableAsync()).FirstOrDefaultAsync(x => x.Bssid == bssid, cancellationToken);
        }
    }
}
