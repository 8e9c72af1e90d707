/*
 * Repository for AssetAP entities keyed by Guid, adding one lookup of an access point by its
 * BSSID.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.AmManager.WirelessAccessPoint
{
    public interface IAssetAPRepository : IRepository<AssetAP, Guid>
    {
        /// <summary>
        /// Null for an unknown bssid.
        /// </summary>
        Task<AssetAP> GetByBssidAsync(string bssid, CancellationToken cancellationToken = default);
    }
}
