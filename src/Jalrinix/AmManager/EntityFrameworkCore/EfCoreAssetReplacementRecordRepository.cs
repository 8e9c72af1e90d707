/*
 * Queries replacement records and always loads each record's remind and that remind's asset. The
 * paged list and the count share GetFilteredQueryAsync, which keeps only records whose asset
 * passes the shared asset filters and, when a state is given, records in that state. Because both
 * use the same query, a page and its total count the same rows. FindReplacementingByAssetAsync
 * picks an asset's latest record not in ReplacementCompleted, and FindByOrderCodeAsync looks a
 * record up by order code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Jalrinix.AmManager.AssetReplacement;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    public class EfCoreAssetReplacementRecordRepository : EfCoreRepository<AmManagerDbContext, AssetReplacementRecord, Guid>, IAssetReplacementRecordRepository, ITransientDependency
    {
        public EfCoreAssetReplacementRecordRepository(IDbContextProvider<AmManagerDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        /// <summary>
        /// Records come with their remind and its asset.
        /// </summary>
        public override async Task<IQueryable<AssetReplacementRecord>> GetQueryableAsync()
        {
            return (await base.GetQueryableAsync()).Include(x => x.Remind).ThenInclude(x => x.Asset);
        }

        public async Task<List<AssetReplacementRecord>> GetListAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRecordState? state,
            string sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            CancellationToken cancellationToken = default)
        {
            // Sorting is a Dynamic LINQ string, and a blank value means newest CreationTime first.
            // With the default maxResultCount of int.MaxValue, every matching row after skipCount
            // is returned.
            return await (await GetFilteredQueryAsync(filter, tags, parentCode, expireDateMax, expireDateMin, state))
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? "CreationTime desc" : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToListAsync(cancellationToken);
        }

        public async Task<long> GetCountAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRecordState? state,
            CancellationToken cancellationToken = default)
        {
            return await (await GetFilteredQueryAsync(filter, tags, parentCode, expireDateMax, expireDateMin, state))
                .LongCountAsync(cancellationToken);
        }

        public async Task<AssetReplacementRecord> FindReplacementingByAssetAsync(Guid assetId, CancellationToken cancellationToken = default)
        {
            // When an asset has several unfinished records, the one with the newest CreationTime
            // wins; when it has none, the result is null.
            return await (await GetQueryableAsync())
                .Where(x => x.AssetId == assetId && x.State != AssetReplacementRecordState.ReplacementCompleted)
                .OrderByDescending(x => x.CreationTime)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<AssetReplacementRecord> FindByOrderCodeAsync(string orderCode, CancellationToken cancellationToken = default)
        {
            // Returns null when no record has the order code, which the context indexes without
            // uniqueness.
            return await (await GetQueryableAsync()).FirstOrDefaultAsync(x => x.OrderCode == orderCode, cancellationToken);
        }

        private async Task<IQueryable<AssetReplacementRecord>> GetFilteredQueryAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRecordState? state)
        {
            // assetIds stays an unexecuted query, so it becomes a subquery of the record query and
            // the asset filter runs in the database. crucial and lbmId are passed as null, so they
            // never narrow records here.
            var assetIds = (await GetDbContextAsync()).Assets
                .FilterAssets(filter, tags, parentCode, null, expireDateMax, expireDateMin, null)
                .Select(x => x.Id);
            return (await GetQueryableAsync())
                .Where(x => assetIds.Contains(x.AssetId))
                .WhereIf(state.HasValue, x => x.State == state.Value);
        }
    }
}
