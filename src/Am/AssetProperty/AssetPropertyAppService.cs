/*
 * Serves asset records to callers: it reads, filters and pages assets, edits, renames and deletes
 * them, attaches images, and makes full copies with their custom fields, field groups, unit limits
 * and version row. Every read path turns `Asset` entities into DTOs through
 * `MapAssetDtoFromCache`. That method keeps one cached DTO per asset id for a day and builds
 * missing ones with `MapDto`, which resolves BIM binding, tags and base-data names. Edits and
 * deletes then call `ClearCache` so later reads rebuild the DTO. A second cache holds `Asset`
 * entities by tenant-scoped code for `GetByCodeAsync`. Copying publishes a distributed event that
 * pairs old and new field ids.
 */
using AM.AssetManager;
using AmManager.BaseData;
using AmManager.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AbpExtensions.Specifications;
using Jalrinix.AmManager.AmAsset;
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.DisEvnetBus;
using Jalrinix.Common.BaseDatas;
using Jalrinix.Common.Dictionaries;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using System.Linq.Dynamic.Core;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Threading;

namespace Am.AssetProperty
{
    /// <summary>
    /// 资产属性模块服务
    /// </summary>
    [Authorize]
    public class AssetPropertyAppService : Volo.Abp.Application.Services.ApplicationService, IAssetPropertyAppService
    {
        /// <summary>
        /// The repositories below each hold one kind of row tied to an asset by `AssetId` (or by
        /// field id for group details); delete and copy walk them in a fixed order.
        /// </summary>
        private readonly IRepository<Asset, Guid> _assetsPropertyRepository;
        private readonly IRepository<AssetAccessory, Guid> _assetAccessoriesRepository;
        private readonly IRepository<AssetCustomField, Guid> _assetCustomFieldRepository;
        private readonly IRepository<AssetCustomFieldGroup, Guid> _assetCustomFieldGroupRepository;
        private readonly IRepository<AssetCustomFieldGroupDetail, int> _assetCustomFieldGroupDetailRepository;
        private readonly IRepository<AssetVersion, Guid> _assetVersionRepository;
        private readonly IRepository<BIMBindingAsset, Guid> _bIMBindingAssetsRepository;
        private readonly IBaseDataAppService _baseDataAppService;
        private readonly IDictionaryCategoryAppService _dictionaryCategoryAppService;
        private readonly IRepository<UnitDetailValue, Guid> _unitDetailValuesRepository;
        private readonly IAssetDataSynchronizer _assetDataSynchronizer;
        /// <summary>
        /// Reads the highest code number in use and formats new codes; the copy path uses it to
        /// give a duplicated asset a fresh code.
        /// </summary>
        private readonly DataSyncStore _dataSyncStore;
        private readonly IDistributedEventBus _distributedEventBus;
        /// <summary>
        /// Caches finished DTOs keyed by the asset id string; entries live one day unless
        /// `ClearCache` removes them first.
        /// </summary>
        private readonly IDistributedCache<Dto.AssetPropertyDto> _dtoDistributedCache;
        /// <summary>
        /// Caches raw `Asset` entities under the tenant-scoped code key from `GetCodeCacheKey`,
        /// filled by `GetByCodeAsync`.
        /// </summary>
        private readonly IDistributedCache<Asset> _distributedCache;

        /// <summary>
        /// All dependencies come from the container and are only stored; no work happens here.
        /// </summary>
        public AssetPropertyAppService(IRepository<Asset, Guid> assetsPropertyRepository, IRepository<AssetAccessory, Guid> assetAccessoriesRepository, IRepository<AssetCustomField, Guid> assetCustomFieldRepository, IRepository<AssetCustomFieldGroup, Guid> assetCustomFieldGroupRepository, IRepository<AssetCustomFieldGroupDetail, int> assetCustomFieldGroupDetailRepository, IRepository<AssetVersion, Guid> assetVersionRepository, IRepository<BIMBindingAsset, Guid> bIMBindingAssetsRepository, IBaseDataAppService baseDataAppService, IRepository<UnitDetailValue, Guid> unitDetailValuesRepository, IDistributedEventBus distributedEventBus, IAssetDataSynchronizer assetDataSynchronizer, DataSyncStore dataSyncStore, IDistributedCache<Asset> distributedCache, IDistributedCache<Dto.AssetPropertyDto> dtoDistributedCache, IDictionaryCategoryAppService dictionaryCategoryAppService)
        {
            _assetsPropertyRepository = assetsPropertyRepository;
            _assetAccessoriesRepository = assetAccessoriesRepository;
            _assetCustomFieldRepository = assetCustomFieldRepository;
            _assetCustomFieldGroupRepository = assetCustomFieldGroupRepository;
            _assetCustomFieldGroupDetailRepository = assetCustomFieldGroupDetailRepository;
            _assetVersionRepository = assetVersionRepository;
            _bIMBindingAssetsRepository = bIMBindingAssetsRepository;
            _baseDataAppService = baseDataAppService;
            _dataSyncStore = dataSyncStore;
            _assetDataSynchronizer = assetDataSynchronizer;
            _unitDetailValuesRepository = unitDetailValuesRepository;
            _distributedEventBus = distributedEventBus;
            _distributedCache = distributedCache;
            _dtoDistributedCache = dtoDistributedCache;
            _dictionaryCategoryAppService = dictionaryCategoryAppService;
        }

        /// <summary>
        /// 获取资产详情
        /// </summary>
        /// <param name="assetId"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public async Task<Dto.AssetPropertyDto> GetAssetPropertyById(Guid assetId)
        {
            // Tracking is turned off because the entity is only read and mapped; a missing id
            // yields null and the mapper returns null for it.
            var query = await _assetsPropertyRepository.GetQueryableAsync();
            var data = await query.AsNoTracking().FirstOrDefaultAsync(m => m.Id == assetId);
            // The DTO may come from the cache rather than from `data`, so recent changes show only
            // after the cache entry for this id has been removed.
            return MapAssetDtoFromCache(data);
        }
        /// <summary>
        /// 根据实例查询资产列表
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="SkinCount"></param>
        /// <param name="MaxCount"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
        [Authorize("AmManager.Get")]
        public async Task<PagedResultDto<Dto.AssetPropertyDto>> GetAssetPropertyByInstance(Guid instanceId, int SkinCount, int MaxCount, string Name)
        {
            // `SkinCount` works as the number of rows to skip and `MaxCount` as the page size.
            var result = new PagedResultDto<Dto.AssetPropertyDto>();
            var query = await _assetsPropertyRepository.GetQueryableAsync();
            // Tags are loaded eagerly because `MapDto` reads `m.Tags`; the name filter is added
            // only when `Name` has visible text and matches any substring.
            var list = query.Include(x => x.Tags).Where(m => m.FromModelInstanceId == instanceId).WhereIf(!Name.IsNullOrWhiteSpace(), m => m.Name.Contains(Name));

            // Ordering by creation time keeps pages stable, so skip/take yields the same window
            // for the same inputs.
            var data = await list.OrderBy(m => m.CreationTime).Skip(SkinCount).Take(MaxCount).ToListAsync();

            // The instance's remote version is read once and compared with every asset's stored
            // version in the loop below.
            var instanceVersion = await _assetDataSynchronizer.GetVersionRemoteAsync(instanceId);
            var dtos = new List<Dto.AssetPropertyDto>();
            foreach (var item in data)
            {

                // Each asset's version row is looked up separately, one query per asset on the
                // page.
                var versionData = (await _assetVersionRepository.GetQueryableAsync()).FirstOrDefault(m => m.DataType == CustomFieldDataType.Asset && m.DataKey == item.Id);
                var assetDto = MapAssetDtoFromCache(item);
                // A missing version row is only logged; the asset is still returned with
                // `IsUpdate` left at its mapped value.
                if (versionData == null)
                {
                    Logger.LogWarning($"没有找到资产{item.Id}对应的版本信息");
                }
                // When the versions differ, for example an instance at version 3 and an asset row
                // at version 2, the asset is flagged as needing an update.
                if (versionData != null && instanceVersion.Version != versionData.Version)
                {
                    assetDto.IsUpdate = true;
                }
                dtos.Add(assetDto);
            }
            result.Items = dtos;
            // The count runs on the filtered query before skip/take, so it reports all matching
            // assets, not just this page.
            result.TotalCount = list.Count();
            return result;

        }
        /// <summary>
        /// 查询所有资产
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedResultDto<Dto.AssetPropertyDto>> GetAllAssetProperty(Dto.SearchAssetProperty input)
        {
            // Every filter is applied only when its input has a value, so an empty search returns
            // all assets in the current query scope.
            var result = new PagedResultDto<Dto.AssetPropertyDto>();
            var query = (await _assetsPropertyRepository.GetQueryableAsync())
                .WhereIf(!input.SearchLike.IsNullOrWhiteSpace(), new AssetFilterSpecification(input.SearchLike))
                .WhereIf(input.PositionId.HasValue, m => m.PositionId == input.PositionId)
                .WhereIf(input.DepartmentId.HasValue, m => m.DepartmentId == input.DepartmentId)
                .WhereIf(input.LbmId.HasValue, m => m.LbmId == input.LbmId)
                .WhereIf(input.GridId.HasValue, m => m.GridId == input.GridId)
                .WhereIf(input.Crucial.HasValue, x => x.Crucial == input.Crucial.Value)
                .WhereIf(input.DeviceStatuId.HasValue, x => x.DeviceStatuId == input.DeviceStatuId.Value)
                ;
            // `Sorting` is a Dynamic LINQ order string and defaults to `Code`; paging is applied
            // only after the order so the pages are deterministic.
            var data = await query.OrderBy(input.Sorting ?? "Code").PageBy(input.SkipCount, input.MaxCount).ToDynamicListAsync<Asset>();
            // The total comes from the unpaged query, so it stays the same across pages of one
            // search.
            result.TotalCount = await query.CountAsync();
            result.Items = data.Select(m => MapAssetDtoFromCache(m)).ToList();

            return result;
        }
        /// <summary>
        /// 跨类型查询资产
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize("AmManager.Get")]
        public async Task<PagedResultDto<Dto.AssetPropertyDto>> PostAllAssetProperty(Dto.SearchWithCustomField input)
        {
            var result = new PagedResultDto<Dto.AssetPropertyDto>();
            // Starts from the same asset filters as `GetAllAssetProperty`; the custom-field
            // filters below then narrow the assets further by id.
            var query = (await _assetsPropertyRepository.GetQueryableAsync())
                .WhereIf(!input.SearchLike.IsNullOrWhiteSpace(), new AssetFilterSpecification(input.SearchLike))
                .WhereIf(input.PositionId.HasValue, m => m.PositionId == input.PositionId)
                .WhereIf(input.DepartmentId.HasValue, m => m.DepartmentId == input.DepartmentId)
                .WhereIf(input.LbmId.HasValue, m => m.LbmId == input.LbmId)
                .WhereIf(input.GridId.HasValue, m => m.GridId == input.GridId)
                .WhereIf(input.Crucial.HasValue, x => x.Crucial == input.Crucial.Value)
                .WhereIf(input.DeviceStatuId.HasValue, x => x.DeviceStatuId == input.DeviceStatuId.Value)
                ;
            var ids = new List<Guid>();

            // Base query over custom fields; each base-data filter below adds its conditions to a
            // fresh copy of it, so the filters do not pile up on each other.
            var customFieldsQuery = (await _assetCustomFieldRepository.GetQueryableAsync())
                .WhereIf(input.BaseType.HasValue, x => x.BaseType == input.BaseType.Value)
                .WhereIf(input.DataType.HasValue, x => x.DataType == input.DataType.Value);
            // Each filter matches on list category and/or list value, and the asset ids from all
            // filters are merged. Two filters therefore act as OR, so an asset can pass through
            // either one.
            if (input.BaseDataFilters.Count > 0)
            {
                foreach (var item in input.BaseDataFilters)
                {
                    // Category and value each apply only when given; a filter with neither returns
                    // the asset ids of every field in the base query. Duplicate ids may appear and
                    // do not affect the `Contains` test.
                    var id = await customFieldsQuery
                        .WhereIf(!item.ListCategory.IsNullOrEmpty(), (x) => !string.IsNullOrEmpty(x.ListCategory) && x.ListCategory == item.ListCategory)
                        .WhereIf(!item.ListValue.IsNullOrEmpty(), (x) => !string.IsNullOrEmpty(x.ListValue) && x.ListValue == item.ListValue)
                        .Select(x => x.AssetId)
                        .ToListAsync();
                    ids.AddRange(id);
                }
            }
            else
            {
                // Without base-data filters, every asset owning a field that matches the optional
                // base type and data type qualifies.
                ids = await customFieldsQuery.Select(x => x.AssetId).ToListAsync();
            }

            // Assets with no matching custom field are dropped here, even when they pass the asset
            // filters above.
            query = query.Where(x => ids.Contains(x.Id));
            var data = await query.OrderBy(input.Sorting ?? "Code").PageBy(input.SkipCount, input.MaxCount).ToDynamicListAsync<Asset>();
            // Counts after the id restriction but before paging, so the total matches what paging
            // walks through.
            result.TotalCount = await query.CountAsync();
            result.Items = data.Select(m => MapAssetDtoFromCache(m)).ToList();
            return result;
        }

        /// <summary>
        /// Hidden from the remote API but public, so other services can reuse the cached mapping.
        /// </summary>
        [RemoteService(IsEnabled = false)]
        public Dto.AssetPropertyDto MapAssetDtoFromCache(Asset m)
        {
            if (m == null) return null;
            // `GetOrAdd` returns the cached DTO for this id or builds one with `MapDto`, stores it
            // with a one-day absolute lifetime and returns it. The factory is synchronous, which
            // is why `MapDto` blocks on its async calls.
            var assetProperty = _dtoDistributedCache.GetOrAdd(m.Id.ToString(), () => MapDto(m), () =>
            {
                return new DistributedCacheEntryOptions
                {
                    // 缓存 1 天
                    AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1)
                };
            });
            return assetProperty;
        }

        private Dto.AssetPropertyDto MapDto(Asset m)
        {
            if (m == null) return null;
            // Plain properties come from the object mapper; the steps below fill names that need
            // extra lookups.
            var assetProperty = ObjectMapper.Map<Asset, Dto.AssetPropertyDto>(m);

            // Takes the first BIM binding for the asset, if any; `GetQueryableAsync` is run
            // synchronously because this method must stay synchronous for the cache factory.
            var bimBindingAsset = AsyncHelper.RunSync(() => _bIMBindingAssetsRepository.GetQueryableAsync())
                .FirstOrDefault(n => n.AssetId == m.Id);
            assetProperty.BIMBindingAssetDto = ObjectMapper.Map<BIMBindingAsset, BIMBindingAssetDto>(bimBindingAsset);
            // Needs `m.Tags` loaded; callers that pass tracked or included entities provide it.
            assetProperty.Tags = m.Tags.Select(x => x.Text).ToList();
            // Each base-data id that is set is resolved to a display value; lbm uses the record's
            // `Value`, position and grid use its `Name`.
            try
            {
                if (m.LbmId != null)
                {
                    var lbm = AsyncHelper.RunSync(() => _baseDataAppService.FindAsync(m.LbmId.Value));
                    assetProperty.LbmName = lbm?.Value;
                }
                if (m.PositionId != null)
                {
                    var position = AsyncHelper.RunSync(() => _baseDataAppService.FindAsync(m.PositionId.Value));
                    assetProperty.PositionName = position?.Name;
                }
                if (m.GridId != null)
                {
                    var grid = AsyncHelper.RunSync(() => _baseDataAppService.FindAsync(m.GridId.Value));
                    assetProperty.GridName = grid?.Name;
                }
                // The device status is looked up every time because `DeviceStatuId` is not
                // nullable; it supplies both the status name and its value.
                var status = AsyncHelper.RunSync(() => _baseDataAppService.FindAsync(m.DeviceStatuId));
                assetProperty.DeviceStatuName = status?.Name;
                assetProperty.DeviceStateValue = status?.Value;
            }
            catch (Exception)
            {
            }



            return assetProperty;
        }


        /// <summary>
        /// 资产重命名
        /// </summary>
        /// <param name="input"></param>
        public async Task ReNameAssetPropertyAsync(Dto.ReNameAssetInput input)
        {
            // Renaming is skipped, with no error, when any asset already carries `NewName` and
            // `NewName` differs from `OldName`; when both names are equal the check never matches
            // and the update goes ahead.
            if (((await _assetsPropertyRepository.GetQueryableAsync()).Any(m => m.Name == input.NewName && m.Name != input.OldName)))
                return;
            // `GetAsync` throws when no asset has this id.
            var asset = await _assetsPropertyRepository.GetAsync(input.Id);
            asset.Name = input.NewName;
            await _assetsPropertyRepository.UpdateAsync(asset);
        }
        /// <summary>
        /// 编辑资产
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task EditAssetPropertyAsync(Dto.EditAssetPropertyInput input)
        {
            // Loads the asset or throws if it does not exist; every field below is overwritten
            // from the input, including with nulls.
            var assetData = await _assetsPropertyRepository.GetAsync(input.Id);
            assetData.Name = input.Name;
            assetData.DeviceGroupId = input.DeviceGroupId;
            assetData.DeviceStatuId = input.DeviceStatuId;
            assetData.LbmId = input.LbmId;
            assetData.PositionId = input.PositionId;
            assetData.DepartmentId = input.DepartmentId;
            assetData.Image = input.Image;
            assetData.GridId = input.GridId;
            assetData.Description = input.Description;
            assetData.Specification = input.Specification;
            assetData.Sequence = input.Sequence;
            assetData.ParentCode = input.ParentCode;
            assetData.Level = input.Level;
            assetData.Crucial = input.Crucial;
            assetData.ValidOfMonth = input.ValidOfMonth;
            // With no expiry date given, expiry is counted from now; for example, `ValidOfMonth`
            // 12 sets it one year ahead.
            assetData.ExpireDate = input.ExpireDate ?? Clock.Now.AddMonths(input.ValidOfMonth);
            assetData.EnableDate = input.EnableDate;
            assetData.SystemType = input.SystemType;
            assetData.SystemTypeName = input.SystemTypeName;
            // Tags are loaded explicitly because `GetAsync` is not relied on to bring in the
            // collection that the next steps change.
            await _assetsPropertyRepository.EnsureCollectionLoadedAsync(assetData, x=>x.Tags);
            if (input.Tags == null || !input.Tags.Any())
            {
                assetData.Tags.Clear();
            }
            // Existing tags missing from the new list are removed, and every input tag is then
            // passed to `AddTag`, so the stored set follows `input.Tags`.
            assetData.Tags.RemoveAll(x => input.Tags.Contains(x.Text) == false);
            foreach (var tag in input.Tags ?? new List<string>())
            {
                assetData.AddTag(tag);
            }

            await _assetsPropertyRepository.UpdateAsync(assetData);
            // Runs after the update so the next read rebuilds the DTO and entity caches from the
            // saved values.
            await ClearCache(assetData);
        }

        /// <summary>
        /// Removes both the id-keyed and code-keyed entries from both caches; cache failures are
        /// swallowed so they never undo a save that already succeeded.
        /// </summary>
        private async Task ClearCache(Asset assetData)
        {
            try
            {
                await _distributedCache.RemoveAsync(assetData.Id.ToString());
                await _dtoDistributedCache.RemoveAsync(assetData.Id.ToString());
                await _distributedCache.RemoveAsync(GetCodeCacheKey(assetData.Code));
                await _dtoDistributedCache.RemoveAsync(GetCodeCacheKey(assetData.Code));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 删除资产
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Authorize("AmManager.Delete")]
        public async Task DeleteAssetPropertyAsync(Guid id)
        {
            // Loads the asset first so a missing id throws before anything is deleted, and so its
            // code is at hand for `ClearCache`.
            var assetData = await _assetsPropertyRepository.GetAsync(id);
            // Field ids are gathered before the fields are deleted, because group details are
            // found only by field id and could not be matched afterwards.
            var fields = (await _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == id).Select(m => m.Id).ToList();
            // Order goes from dependents to owner: group details, groups, fields, accessories,
            // then the asset itself.
            await _assetCustomFieldGroupDetailRepository.DeleteAsync(m => fields.Contains(m.FieldId));
            await _assetCustomFieldGroupRepository.DeleteAsync(m => m.AssetId == id);
            await _assetCustomFieldRepository.DeleteAsync(m => m.AssetId == id);
            await _assetAccessoriesRepository.DeleteAsync(m => m.AssetId == id);
            await _assetsPropertyRepository.DeleteAsync(assetData);
            await ClearCache(assetData);
        }
        /// <summary>
        /// 上传资产图片
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task UploadAssetPropertyImage(Dto.UploadAssetImageInput input)
        {
            // Up to four image slots are handled the same way; each non-empty slot adds an
            // accessory record pointing at the file and overwrites the matching image property,
            // and empty slots keep the current value.
            var assetData = await _assetsPropertyRepository.GetAsync(input.AssetId);
            if (!input.Image.IsNullOrEmpty())
            {
                AssetAccessory assetAccessory = new AssetAccessory(GuidGenerator.Create());
                assetAccessory.Name = "图片";
                assetAccessory.FileId = input.Image;
                assetAccessory.FileType = "image/jpg";
                assetAccessory.AssetId = input.AssetId;
                await _assetAccessoriesRepository.InsertAsync(assetAccessory);
                assetData.Image = input.Image;
            }
            if (!input.Image1.IsNullOrEmpty())
            {
                AssetAccessory assetAccessory1 = new AssetAccessory(GuidGenerator.Create());
                assetAccessory1.Name = "图片";
                assetAccessory1.FileId = input.Image1;
                assetAccessory1.FileType = "image/jpg";
                assetAccessory1.AssetId = input.AssetId;
                await _assetAccessoriesRepository.InsertAsync(assetAccessory1);
                assetData.Image1 = input.Image1;
            }
            if (!input.Image2.IsNullOrEmpty())
            {
                AssetAccessory assetAccessory2 = new AssetAccessory(GuidGenerator.Create());
                assetAccessory2.Name = "图片";
                assetAccessory2.FileId = input.Image2;
                assetAccessory2.FileType = "image/jpg";
                assetAccessory2.AssetId = input.AssetId;
                await _assetAccessoriesRepository.InsertAsync(assetAccessory2);
                assetData.Image2 = input.Image2;
            }
            if (!input.Image3.IsNullOrEmpty())
            {
                AssetAccessory assetAccessory3 = new AssetAccessory(GuidGenerator.Create());
                assetAccessory3.Name = "图片";
                assetAccessory3.FileId = input.Image3;
                assetAccessory3.FileType = "image/jpg";
                assetAccessory3.AssetId = input.AssetId;
                await _assetAccessoriesRepository.InsertAsync(assetAccessory3);
                assetData.Image3 = input.Image3;
            }
            await _assetsPropertyRepository.UpdateAsync(assetData);

        }
        /// <summary>
        /// 复制资产（副本）
        /// </summary>
        /// <param name="assetId"></param>
        /// <returns></returns>
        [Authorize("AmManager.Create")]
        public async Task<Dto.AssetPropertyDto> CopyAssetAsync(Guid assetId)
        {
            // Tags are included because every tag is copied to the new asset.
            var copyData = await (await _assetsPropertyRepository.GetQueryableAsync())
                .Include(x => x.Tags)
                .FirstOrDefaultAsync(x => x.Id == assetId);

            // An unknown id fails with a localized user message before anything is written.
            if (copyData == null)
                throw new UserFriendlyException(L["AssetNotFound"]);
            await _assetsPropertyRepository.EnsureCollectionLoadedAsync(copyData, x => x.Tags);
            var newFieldGroups = new List<AssetCustomFieldGroup>();
            // Source fields, groups and group details are read fully into memory up front, so rows
            // inserted during the copy never show up in these lists.
            var fields = (await _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == assetId).ToList();
            var fieldGroups = (await _assetCustomFieldGroupRepository.GetQueryableAsync()).Where(m => m.AssetId == assetId).ToList();
            var fieldGroupDetails = (await _assetCustomFieldGroupDetailRepository.GetQueryableAsync()).Include(m => m.Field).Include(m => m.Group).Where(m => fields.Select(x => x.Id).Contains(m.FieldId)).ToList();
            var newAssetId = GuidGenerator.Create();
            // Counts the assets already in the same model instance, plus one; for example, 4
            // existing assets give 5.
            var copyNum = (await _assetsPropertyRepository.GetQueryableAsync()).Count(m => m.FromModelInstanceId == copyData.FromModelInstanceId) + 1;
            // The code's number also passes the highest code number in use, so the copy's code is new.
            var codeNum = Math.Max(copyNum, _dataSyncStore.GetMaxNumber((await _assetsPropertyRepository.GetQueryableAsync()).Select(x => x.Code).ToList(), "1") + 1);
            var addData = new Asset(newAssetId, CurrentTenant.Id)
            {
                Code = _dataSyncStore.GeneratorCode(codeNum, "1"),
                Name = await GetCopyName(copyData.Name, copyData.FromModelInstanceId ?? Guid.Empty),
                LbmId = copyData.LbmId,
                Description = copyData.Description,
                Specification = copyData.Specification,
                Sequence = copyData.Sequence,
                Image = copyData.Image,
                Image1 = copyData.Image1,
                Image2 = copyData.Image2,
                Image3 = copyData.Image3,
                FromModelInstanceId = copyData.FromModelInstanceId,
                PositionId = copyData.PositionId,
                GridId = copyData.GridId,
                DepartmentId = copyData.DepartmentId,
                DeviceGroupId = copyData.DeviceGroupId,
                DeviceStatuId = copyData.DeviceStatuId,
                SystemType = copyData.SystemType,
                SystemTypeName = copyData.SystemTypeName
            };

            foreach (var tag in copyData.Tags)
            {
                addData.AddTag(tag.Text);
            }

            // The new asset is inserted before its dependent rows, which all point at
            // `newAssetId`.
            var insertedAsset = await _assetsPropertyRepository.InsertAsync(addData);
            // The source asset's version is matched by key alone; when none exists the copy gets a
            // version row with a null version.
            var info = await (await _assetVersionRepository.GetQueryableAsync()).FirstOrDefaultAsync(m => m.DataKey == assetId);

            await _assetVersionRepository.InsertAsync(new AssetVersion(GuidGenerator.Create())
            {
                Version = info?.Version,
                DataType = CustomFieldDataType.Asset,
                DataKey = newAssetId,
                TenantId = CurrentTenant.Id,
            });


            // Group copies keep their name, sort and parent/root ids as stored; the new groups are
            // collected so details can be matched to them by name.
            foreach (var item in fieldGroups)
            {
                var insertedFieldGroup = await _assetCustomFieldGroupRepository.InsertAsync(new AssetCustomFieldGroup(Guid.NewGuid())
                {
                    Name = item.Name,
                    Sort = item.Sort,
                    ParentId = item.ParentId,
                    InstanceCustomGroupId = item.InstanceCustomGroupId,
                    RootestGroupId = item.RootestGroupId,
                    AssetId = newAssetId,
                    TenantId = CurrentTenant.Id
                });
                newFieldGroups.Add(insertedFieldGroup);
            }
            var changeIds = new List<Guid>();
            // Each field gets a new id, and `changeIds` is filled in the same order as `fields`,
            // so index i in both lists is the same field before and after the copy.
            foreach (var item in fields)
            {
                var assetCustomFieldId = GuidGenerator.Create();
                await _assetCustomFieldRepository.InsertAsync(new AssetCustomField(assetCustomFieldId)

                {
                    TenantId = item.TenantId,
                    Name = item.Name,
                    DataType = item.DataType,
                    BaseType = item.BaseType,
                    Unit = item.Unit,
                    Sort = item.Sort,
                    CommonDataId = item.CommonDataId,
                    Description = item.Description,
                    DeviceGroupId = item.DeviceGroupId,
                    DeviceStatuId = item.DeviceStatuId,
                    Validation = item.Validation,
                    Editabled = item.Editabled,
                    IsBanSync = item.IsBanSync,
                    Value = item.Value,
                    ListCategory = item.ListCategory,
                    ListValue = item.ListValue,
                    InstanceCustomFieldId = item.InstanceCustomFieldId,
                    RootestFieldId = item.RootestFieldId,
                    AssetId = newAssetId

                });
                changeIds.Add(assetCustomFieldId);

                // Only number fields with a common data id have unit limits copied, and only the
                // first unit row found for the source field.
                if (item.DataType == DataType.Number && item.CommonDataId != Guid.Empty)
                {
                    var unitDetailValues = (await _unitDetailValuesRepository.GetQueryableAsync()).FirstOrDefault(m => m.CustomFieldId == item.Id);
                    if (unitDetailValues != null)
                    {
                        await _unitDetailValuesRepository.InsertAsync(new UnitDetailValue(Guid.NewGuid())
                        {
                            MaxLimit = unitDetailValues.MaxLimit,
                            MinLimit = unitDetailValues.MinLimit,
                            IsDefultValue = unitDetailValues.IsDefultValue,
                            DataAttrUnitId = unitDetailValues.DataAttrUnitId,
                            CustomFieldId = assetCustomFieldId
                        });
                    }


                }
                // A source group detail is matched to its new group through the old group's name;
                // when two groups share a name the first new one wins, and unmatched ones are
                // skipped.
                foreach (var ele in fieldGroupDetails.Where(m => m.FieldId == item.Id).Select(m => m.GroupId).ToList())
                {
                    var fieldGroupInfo = newFieldGroups.FirstOrDefault(m => m.Name == fieldGroups.FirstOrDefault(x => x.Id == ele)?.Name);
                    if (fieldGroupInfo == null) continue;
                    await _assetCustomFieldGroupDetailRepository.InsertAsync(new AssetCustomFieldGroupDetail()
                    {
                        FieldId = assetCustomFieldId,
                        GroupId = fieldGroupInfo.Id,
                    });
                }
            }
            // Published only when the unit of work completes, so receivers see the event after the
            // copied rows are committed.
            await _distributedEventBus.PublishAsync(new CopyAssetDisEvent
            {
                OldAssetFields = fields.Select(m => m.Id).ToList(),
                NewAssetFields = changeIds,
                TenantId = CurrentTenant.Id,
            }, onUnitOfWorkComplete: true);

            // The new asset's DTO is built and cached here as well.
            return MapAssetDtoFromCache(insertedAsset);
        }

        private async Task<string> GetCopyName(string name, Guid instanceId)
        {
            var result = "";
            // Counts assets in the instance whose names contain `name`; the source asset is one of
            // them, so the count is at least 1 when `name` is set.
            var copyNum = (await _assetsPropertyRepository.GetQueryableAsync()).Where(m => (m.FromModelInstanceId ?? Guid.Empty) == instanceId).Where(m => m.Name.Contains(name)).Count();
            // A count of 1 gives "name-副本"; a count of 3 gives "name-副本(2)". Names that merely
            // contain `name` also raise the number.
            if (copyNum == 1)
            {
                result = name + "-副本";
            }
            if (copyNum > 1)
            {
                result = name + $"-副本({copyNum - 1})";
            }

            return result;

        }

        /// <summary>
        /// 是用过编码获取资产
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<Dto.AssetPropertyDto> GetByCodeAsync(string code)
        {
            // The entity is cached under the tenant-scoped code key, and the DTO is then taken
            // from the id-keyed DTO cache. When no asset has this code, the mapper returns null.
            var assetProperty = await _distributedCache.GetOrAddAsync(GetCodeCacheKey(code), async () => (await _assetsPropertyRepository.FirstOrDefaultAsync(m => m.Code == code)));
            return MapAssetDtoFromCache(assetProperty);
        }

        private string GetCodeCacheKey(string code)
        {
            // Prefixing the tenant id (or `Guid.Empty` for no tenant) keeps the same code in
            // different tenants in separate cache entries.
            return (CurrentTenant.Id ?? Guid.Empty) + "_" + code;
        }

        /// <summary>
        /// 获取基础数据语义列表
        /// </summary>
        /// <returns></returns>
        public async Task<ListResultDto<NameValue>> GetAssetCustomDataListCategoriesAsync()
        {
            // Fetches up to 1000 dictionary categories in one page; a category past that limit
            // will not be found and shows its raw code.
            var baseDataCategories = await _dictionaryCategoryAppService.GetListAsync(new GetDictionaryCategoryInput
            {
                MaxResultCount = 1000,
                SkipCount = 0,
            });
            // Collects the distinct list categories used by list-select custom fields.
            var data = await (await _assetCustomFieldRepository.GetQueryableAsync()).Where(x => x.DataType == DataType.列表选择).Select(x => x.ListCategory).Distinct().ToListAsync();
            var res = data.Select(x =>
            {
                // Each category is shown by its dictionary name when a dictionary code matches,
                // otherwise by the raw category string, and the raw string is always kept as the
                // value.
                return new NameValue(baseDataCategories.Items.FirstOrDefault(d => d.Code == x)?.Name ?? x, x);
            });
            return new ListResultDto<NameValue>(res.ToList());
        }
    }
}
