using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// Records come with their Remind and its Asset. Filters apply to the record's asset: filter =
    /// text in name or code; tags = the asset has every one; parentCode = equal;
    /// expireDateMax/Min = ExpireDate within; state = the record's state (null: any).
    /// </summary>
    public interface IAssetReplacementRecordRepository : IRepository<AssetReplacementRecord, Guid>
    {
        Task<List<AssetReplacementRecord>> GetListAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRecordState? state,
            string sorting = null,
            int skipCount = 0,
            int maxResultCount = int.MaxValue,
            CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRecordState? state,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The asset's record whose replacement is not completed yet, or null.
        /// </summary>
        Task<AssetReplacementRecord> FindReplacementingByAssetAsync(Guid assetId, CancellationToken cancellationToken = default);

        Task<AssetReplacementRecord> FindByOrderCodeAsync(string orderCode, CancellationToken cancellationToken = default);
    }
}
