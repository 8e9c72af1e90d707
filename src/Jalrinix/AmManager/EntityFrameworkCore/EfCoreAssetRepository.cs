/*
 * Reads Asset rows through ABP's EF Core repository base. Each method gets a fresh queryable over
 * the current AmManagerDbContext from the base, adds its own filter and order, and runs it
 * asynchronously with the caller's cancellation token. GetListAsync and GetCountAsync both go
 * through the shared FilterAssets extension, so a page and its total count describe the same
 * filtered set when callers pass both the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using AM.AssetManager;
using Jalrinix.AmManager.AmAsset;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    public class EfCoreAssetRepository : EfCoreRepository<AmManagerDbContext, Asset, Guid>, IAssetRepository, ITransientDependency
    {
        public EfCoreAssetRepository(IDbContextProvider<AmManagerDbContext> dbContextProvider) : base(dbContextProvider)
        {
        }

        public async Task<Asset> FindByCodeAsync(string code, CancellationToken cancellationToken = default)
        {
            // Null when no asset has the code. The query has no order, so if several assets share
            // a code, which one comes back is not fixed.
            return await (await GetQueryableAsync()).FirstOrDefaultAsync(x => x.Code == code, cancellationToken);
        }

        public async Task<List<Asset>> GetAssetListByCodeAsync(List<string> codes, CancellationToken cancellationToken = default)
        {
            // Runs as an IN over the given codes. Codes with no asset are simply missing, so the
            // result can be shorter than the list and follows no particular order.
            return await (await GetQueryableAsync()).Where(x => codes.Contains(x.Code)).ToListAsync(cancellationToken);
        }

        public async Task<List<Asset>> GetChildrenAsync(string parentCode, CancellationToken cancellationToken = default)
        {
            // Only direct children whose ParentCode equals the given code, sorted by Code; deeper
            // descendants need repeated calls.
            return await (await GetQueryableAsync()).Where(x => x.ParentCode == parentCode).OrderBy(x => x.Code).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Sorting is a System.Linq.Dynamic.Core expression such as "Name desc", and a blank value
        /// falls back to Code ascending. PageBy skips and then takes, so skipCount 20 with
        /// maxResultCount 10 gives rows 21 to 30 of the filtered, sorted set.
        /// </summary>
        public async Task<List<Asset>> GetListAsync(
            string filter,
            List<string> tags,
            string parentCode,
            bool? crucial,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            Guid? lbmId = null,
            string sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            bool includeDetails = false,
            CancellationToken cancellationToken = default)
        {
            // Tags are auto-included, so includeDetails changes nothing.
            return await (await GetQueryableAsync())
                .FilterAssets(filter, tags, parentCode, crucial, expireDateMax, expireDateMin, lbmId)
                .OrderBy(string.IsNullOrWhiteSpace(sorting) ? nameof(Asset.Code) : sorting)
                .PageBy(skipCount, maxResultCount)
                .ToListAsync(cancellationToken);
        }

        public async Task<long> GetCountAsync(
            string filter,
            List<string> tags,
            string parentCode,
            bool? crucial,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            Guid? lbmId = null,
            CancellationToken cancellationToken = default)
        {
            return await (await GetQueryableAsync())
                .FilterAssets(filter, tags, parentCode, crucial, expireDateMax, expireDateMin, lbmId)
                .LongCountAsync(cancellationToken);
        }

        public async Task<List<Asset>> GetListAllAsync(CancellationToken cancellationToken = default)
        {
            // The whole table, oldest first, with no filter or paging.
            return await (await GetQueryableAsync()).OrderBy(x => x.CreationTime).ToListAsync(cancellationToken);
        }
    }
}
