/*
 * Domain service that loads an asset by id, restarts its validity period from the current clock
 * time and saves it back.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;

namespace Jalrinix.AmManager.AmAsset
{
    public class AssetManager : DomainService, IAssetManager
    {
        private readonly IAssetRepository _assetRepository;

        public AssetManager(IAssetRepository assetRepository)
        {
            _assetRepository = assetRepository;
        }

        /// <summary>
        /// 更换后重置资产的启用日期与到期日期
        /// </summary>
        public async Task ResetAssetPropertityAsync(Guid assetId)
        {
            var asset = await _assetRepository.GetAsync(assetId);
            var now = Clock.Now;
            asset.EnableDate = now;
            // For example, ValidOfMonth 12 puts ExpireDate one year ahead, and 0 makes it equal to
            // EnableDate. A month-end day is clamped to the target month's last day.
            asset.ExpireDate = now.AddMonths(asset.ValidOfMonth);
            await _assetRepository.UpdateAsync(asset);
        }
    }
}
