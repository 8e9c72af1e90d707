/*
 * Clears and rebuilds the cached property DTO of an asset when a local change event for that asset
 * arrives. The cache key is the asset id as a string. Removing the entry comes before calling the
 * property app service, and the whole handler runs inside a unit of work.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Entities.Events;
using AM.AssetManager;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using Am.AssetProperty;
using Am.AssetProperty.Dto;
using Volo.Abp.Caching;

namespace Jalrinix.AmManager.AssetProperty
{
    /// <summary>
    /// 资产变更事件
    /// </summary>
    public class AssetUpdatedLocalEventHandler : ILocalEventHandler<EntityChangedEventData<Asset>>, ITransientDependency
    {
        private AssetPropertyAppService _assetPropertyAppService;
        private readonly IDistributedCache<AssetPropertyDto> _dtoDistributedCache;
        public AssetUpdatedLocalEventHandler(AssetPropertyAppService assetPropertyAppService, IDistributedCache<AssetPropertyDto> distributedCache)
        {
            _assetPropertyAppService = assetPropertyAppService;
            _dtoDistributedCache = distributedCache;
        }
        /// <summary>
        /// 处理资产变更事件，清除并重建资产属性缓存
        /// </summary>
        /// <param name="eventData">资产变更事件数据</param>
        [UnitOfWork]
        public virtual async Task HandleEventAsync(EntityChangedEventData<Asset> eventData)
        {
            // The entry is removed first, so any cache lookup made during the rebuild below finds
            // nothing stale for this asset id.
            await _dtoDistributedCache.RemoveAsync(eventData.Entity.Id.ToString());
            // The rebuilt DTO is discarded here; the method itself puts it back in the cache.
            _assetPropertyAppService.MapAssetDtoFromCache(eventData.Entity);
            // No awaited work follows the synchronous rebuild call, so this line only lets the
            // async method complete.
            await Task.CompletedTask;
        }
    }
}   
