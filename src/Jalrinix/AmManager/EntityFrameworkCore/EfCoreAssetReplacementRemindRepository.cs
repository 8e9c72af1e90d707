/*
 * Queries replacement reminds, always loading each remind's asset, and builds an asset-centred
 * view of them. The plain list and count go through GetFilteredQueryAsync, which keeps reminds
 * whose asset passes the shared asset filters and, when given, one state. The asset view goes
 * through GetAssetsWithRemindsAsync, which keeps filtered assets holding at least remindCount
 * reminds in that state. Its count and paged list share that query; the list then loads the page's
 * reminds in a second query and attaches them to their assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using AM.AssetManager;
using Jalrinix.AmManager.AssetReplacement;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    public class EfCoreAssetReplacementRemindRepository : EfCoreRepository<AmManagerDbContext, AssetReplacementRemind, Guid>, IAssetReplacementRemindRepository, ITransientDependency
    {
        public EfCoreAssetReplacementRemindRepository(IDbContextProvider<AmManagerDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        /// <summary>
        /// Reminds come with their asset.
        /// </summary>
        public override async Task<IQueryable<AssetReplacementRemind>> GetQueryableAsync()
        {
            return (await base.GetQueryableAsync()).Include(x => x.Asset);
        }

        public async Task<List<AssetReplacementRemind>> GetListByAssetAsync(Guid assetId, CancellationToken cancellationToken = default)
        {
            // Only an asset's reminds still in state 未提醒 are returned, earliest Time first;
            // reminds in any other state are left out.
            return await (await GetQueryableAsync())
                .Where(x => x.AssetId == assetId && x.State == AssetReplacementRemindState.未提醒)
                .OrderBy(x => x.Time)
                .ToListAsync(cancellationToken);
        }

        public async Task<List<AssetReplacementRemind>> GetListAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRemindState? state,
            string sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            CancellationToken cancellationToken = default)
        {
            // A blank sorting value means newest CreationTime first; the filters match
            // GetCountAsync, so page and total agree.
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
            AssetReplacementRemindState? state,
            CancellationToken cancellationToken = default)
        {
            return await (await GetFilteredQueryAsync(filter, tags, parentCode, expireDateMax, expireDateMin, state))
                .LongCountAsync(cancellationToken);
        }

        public async Task<long> GetAssetWithRemindCountAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRemindState? state,
            int remindCount,
            CancellationToken cancellationToken = default)
        {
            return await (await GetAssetsWithRemindsAsync(filter, tags, parentCode, expireDateMax, expireDateMin, state, remindCount))
                .LongCountAsync(cancellationToken);
        }

        public async Task<List<AssetWithReplacementRemind>> GetAssetWithRemindListAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRemindState? state,
            int remindCount,
            string sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            CancellationToken cancellationToken = default)
        {
            // A blank sorting value orders assets by Code. Only this page of assets is read, so
            // the query below fetches reminds just for these assets.
            var assets = await (await GetAssetsWithRemindsAsync(filter, tags, parentCode, expireDateMax, expireDateMin, state, remindCount))
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(Asset.Code) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToListAsync(cancellationToken);
            var assetIds = assets.Select(x => x.Id).ToList();
            // Uses the same state filter as the count but attaches every matching remind, not just
            // remindCount of them. With remindCount 2, an asset with 5 matching reminds gets a
            // list of 5.
            var reminds = await (await GetQueryableAsync())
                .Where(x => assetIds.Contains(x.AssetId))
                .WhereIf(state.HasValue, x => x.State == state.Value)
                .OrderBy(x => x.Time)
                .ToListAsync(cancellationToken);
            // Grouping happens in memory: each asset keeps its page position and gets its own
            // reminds in Time order.
            return assets.Select(x => new AssetWithReplacementRemind
            {
                Asset = x,
                Reminds = reminds.Where(r => r.AssetId == x.Id).ToList()
            }).ToList();
        }

        private async Task<IQueryable<AssetReplacementRemind>> GetFilteredQueryAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRemindState? state)
        {
            // As in the record repository, this subquery never materializes, and crucial and lbmId
            // stay unfiltered.
            var assetIds = (await GetDbContextAsync()).Assets
                .FilterAssets(filter, tags, parentCode, null, expireDateMax, expireDateMin, null)
                .Select(x => x.Id);
            return (await GetQueryableAsync())
                .Where(x => assetIds.Contains(x.AssetId))
                .WhereIf(state.HasValue, x => x.State == state.Value);
        }

        /// <summary>
        /// The filtered assets that have at least remindCount reminds in the state.
        /// </summary>
        private async Task<IQueryable<Asset>> GetAssetsWithRemindsAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRemindState? state,
            int remindCount)
        {
            var dbContext = await GetDbContextAsync();
            // An unexecuted query used as a correlated subquery below; with no state, every remind
            // of the asset counts.
            var reminds = dbContext.AssetReplacementReminds.WhereIf(state.HasValue, x => x.State == state.Value);
            // For example, remindCount 2 keeps an asset with 3 matching reminds and drops one with
            // 1. A remindCount of 0 or less keeps every filtered asset, even those with no
            // reminds.
            return dbContext.Assets
                .FilterAssets(filter, tags, parentCode, null, expireDateMax, expireDateMin, null)
                .Where(x => reminds.Count(r => r.AssetId == x.Id) >= remindCount);
        }
    }
}
