using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// Reminds come with their Asset. Filters apply to the remind's asset: filter = text in name
    /// or code; tags = the asset has every one; parentCode = equal; expireDateMax/Min = ExpireDate
    /// within; state = the remind's state (null: any).
    /// </summary>
    public interface IAssetReplacementRemindRepository : IRepository<AssetReplacementRemind, Guid>
    {
        /// <summary>
        /// The asset's outstanding (未提醒) reminds.
        /// </summary>
        Task<List<AssetReplacementRemind>> GetListByAssetAsync(Guid assetId, CancellationToken cancellationToken = default);

        Task<List<AssetReplacementRemind>> GetListAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRemindState? state,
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
            AssetReplacementRemindState? state,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Counts the assets that have at least remindCount matching reminds.
        /// </summary>
        Task<long> GetAssetWithRemindCountAsync(
            string filter,
            List<string> tags,
            string parentCode,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            AssetReplacementRemindState? state,
            int remindCount,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The assets that have at least remindCount matching reminds, each with those reminds.
        /// </summary>
        Task<List<AssetWithReplacementRemind>> GetAssetWithRemindListAsync(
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
            CancellationToken cancellationToken = default);
    }
}
