using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AM.AssetManager;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// Assets come with their tags. Filters: filter = text in name or code; tags = the asset has
    /// every one; parentCode, crucial and lbmId = equal; expireDateMax/Min = ExpireDate within.
    /// </summary>
    public interface IAssetRepository : IRepository<Asset, Guid>
    {
        /// <summary>
        /// Null for an unknown code.
        /// </summary>
        Task<Asset> FindByCodeAsync(string code, CancellationToken cancellationToken = default);

        Task<List<Asset>> GetAssetListByCodeAsync(List<string> codes, CancellationToken cancellationToken = default);

        /// <summary>
        /// The assets whose ParentCode is the code.
        /// </summary>
        Task<List<Asset>> GetChildrenAsync(string parentCode, CancellationToken cancellationToken = default);

        Task<List<Asset>> GetListAsync(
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
            CancellationToken cancellationToken = default);

        Task<long> GetCountAsync(
            string filter,
            List<string> tags,
            string parentCode,
            bool? crucial,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            Guid? lbmId = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Every asset of the current tenant, in creation order.
        /// </summary>
        Task<List<Asset>> GetListAllAsync(CancellationToken cancellationToken = default);
    }
}
