/*
 * Serves asset queries and maintenance for an authenticated caller. It builds asset trees by
 * following parent codes upward or child codes downward, pages filtered asset lists, and marks
 * filter assets with a replacement state. It also copies field sort orders from model instance
 * fields, renumbers asset codes and updates coordinates. Entities come from the asset and
 * custom-field repositories and become DTOs through ObjectMapper, with the private Map adding tag
 * texts. Code renumbering uses DataSyncStore to build codes and read the highest number in use,
 * and the writing methods run in a unit of work so their changes are saved together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using AM.AssetManager;
using Am.AssetProperty.Dto;
using AmManager.AssetProperty.Dto;
using Jalrinix.AmManager.AssetReplacement;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.DataSyncManager;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using RootModel.Instance;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Threading;
using Volo.Abp.Uow;

namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// With IsEnabled false, no automatic remote API controller is generated for this class, and
    /// Authorize requires an authenticated user for every method.
    /// </summary>
    [RemoteService(IsEnabled = false)]
    [Authorize]
    public class AssetAppService : AmManagerAppService, IAssetAppService
    {
        private readonly IAssetRepository _assetRepository;
        private readonly IRepository<AssetCustomField, Guid> _assetCustomFieldRepository;
        private readonly IAssetReplacementRecordRepository _assetReplacementRecordRepository;
        private readonly IAssetReplacementRemindRepository _assetReplacementRemindRepository;
        private readonly IModelInstanceCustomeFieldAppService _modelInstanceCustomeFieldAppService;
        /// <summary>
        /// Public property with a private setter, set once in the constructor and used only by the
        /// two code-reset methods.
        /// </summary>
        public DataSyncStore _dataSyncStore { get; private set; }
        public AssetAppService(IAssetRepository assetRepository
            , IRepository<AssetCustomField, Guid> assetCustomFields
            , IAssetReplacementRecordRepository assetReplacementRecordRepository
            , IAssetReplacementRemindRepository assetReplacementRemindRepository
            , IModelInstanceCustomeFieldAppService modelInstanceCustomeFieldAppService
            , DataSyncStore dataSyncStore)
        {
			_assetRepository = assetRepository;
            _assetCustomFieldRepository = assetCustomFields;
            _assetReplacementRecordRepository = assetReplacementRecordRepository;
            _assetReplacementRemindRepository = assetReplacementRemindRepository;
            _modelInstanceCustomeFieldAppService = modelInstanceCustomeFieldAppService;
            _dataSyncStore = dataSyncStore;
        }


        /// <summary>
        /// Returns the asset with its custom fields and, nested in Parent, the same structure for
        /// each ancestor, found by following ParentCode until an asset has none or the code matches
        /// nothing. For example, A whose parent is B, whose parent is C, yields A.Parent = B,
        /// B.Parent = C and C.Parent = null. Returns null when the starting code is unknown.
        /// </summary>
        public async Task<AssetTreeDto> GetAssetTreeAsync(string code)
        {
            var asset = await _assetRepository.FindByCodeAsync(code);
            if (asset == null)
            {
                return null;
            }
            var tree = new AssetTreeDto
            {
                Asset = ObjectMapper.Map<Asset, AssetDto>(asset),
                Fileds = await GetCustomFiledsAsync(asset.Id)
            };

            if (!asset.ParentCode.IsNullOrEmpty())
            {
                tree.Parent = await GetAssetTreeAsync(asset.ParentCode);
            }

            return tree;
        }
        /// <summary>
        /// Loads every asset matching the given codes in one repository call and maps each one with
        /// its tag texts.
        /// </summary>
        public async Task<ListResultDto<AssetDto>> GetAssetListByCodeAsync(List<string> codes)
        {
            var assets = await _assetRepository.GetAssetListByCodeAsync(codes);
            return new ListResultDto<AssetDto>(assets.Select(t => Map(t)).ToList());
        }

        /// <summary>
        /// Filters custom fields by asset in the database query, then maps them in memory after
        /// ToListAsync.
        /// </summary>
        private async Task<List<AssetCustomFieldDto>> GetCustomFiledsAsync(Guid assetId)
        {
            return (await (await _assetCustomFieldRepository
                .GetQueryableAsync())
                .Where(x => x.AssetId == assetId)
                .ToListAsync()).Select(x => ObjectMapper.Map<AssetCustomField, AssetCustomFieldDto>(x)).ToList();
        }

        /// <summary>
        /// Returns null for an unknown code, otherwise the asset with its full subtree of
        /// descendants. The root node's Fileds is not filled here, while each descendant node gets
        /// its custom fields.
        /// </summary>
        public async Task<AssetTreeWidthChildrenDto> GetChildrenAsync(string code)
        {
            var asset = await _assetRepository.FindByCodeAsync(code);
            if (asset == null)
            {
                return null;
            }
            return await GetAssetTreeWithChildren(code, Map(asset));
        }

        private async Task<AssetTreeWidthChildrenDto> GetAssetTreeWithChildren(string code, AssetDto asset)
        {
            var tree = new AssetTreeWidthChildrenDto
            {
                Asset = asset,
                Children = await GetChildren(code),
            };


            return tree;
        }

        /// <summary>
        /// Depth-first: loads the direct children of code, builds a node per child with its custom
        /// fields, then recurses on each child's code to fill Children. A leaf ends the recursion
        /// with an empty list. Custom fields cost one query per child.
        /// </summary>
        private async Task<List<AssetTreeWidthChildrenDto>> GetChildren(string code)
        {
            //1、查询子数据
            var assets = await _assetRepository.GetChildrenAsync(code);
            var result = assets.Select(x => new AssetTreeWidthChildrenDto
            {
                Asset = Map(x),
                Fileds = AsyncHelper.RunSync(() => GetCustomFiledsAsync(x.Id))
            }).ToList();
            foreach (var item in result)
            {
                item.Children = await GetChildren(item.Asset.Code);
            }

            return result;
        }
        /// <summary>
        /// Runs the same filters twice, once for the requested page with details included and once
        /// for the count. This makes TotalCount cover all matches, not just the page.
        /// </summary>
        public async Task<PagedResultDto<AssetDto>> GetListAsync(GetAssetsInput input)
        {

            var assets = await _assetRepository.GetListAsync(
                           input.Filter,
                           input.Tags,
                           input.ParentCode,
                           input.Crucial,
                           input.ExpireDateMax,
                           input.ExpireDateMin,
                           lbmId: input.LbmId,
                           sorting: input.Sorting,
                           skipCount: input.SkipCount,
                           maxResultCount: input.MaxResultCount, includeDetails: true);
            var assetsOfCount = await _assetRepository.GetCountAsync(
                           input.Filter,
                           input.Tags,
                           input.ParentCode,
                           input.Crucial,
                           input.ExpireDateMax,
                           input.ExpireDateMin,
                           lbmId: input.LbmId);


            return new PagedResultDto<AssetDto>(
                                assetsOfCount,
                                assets.Select(x => Map(x)).ToList()
                               );
        }

        /// <summary>
        /// Adds tag texts on top of the mapped DTO by reading entity.Tags. Callers therefore load
        /// assets with their tags, as the list queries do with includeDetails true.
        /// </summary>
        private AssetDto Map(Asset entity)
        {
            var dto = ObjectMapper.Map<Asset, AssetDto>(entity);
            dto.Tags = entity.Tags.Select(x => x.Text).ToList();
            return dto;
        }
        /// <summary>
        /// Always filters on the "过滤器" tag in addition to any given tags; input.Tags is changed in
        /// place. Each item holds the asset's upward tree and a State. State is "需更换" when any
        /// replacement remind exists, "更换中" when a replacement record is found (this overrides the
        /// first), and left unset otherwise.
        /// </summary>
        public async Task<PagedResultDto<FilterAssetDto>> GetFilterAssetsAsync(GetAssetsInput input)
        {
            if (!input.Tags.Any(x => x == "过滤器"))
            {
                input.Tags.Add("过滤器");
            }
            var assets = await _assetRepository.GetListAsync(
                            input.Filter,
                            input.Tags,
                            input.ParentCode,
                            input.Crucial,
                            input.ExpireDateMax,
                            input.ExpireDateMin,
                            lbmId: input.LbmId,
                            sorting: input.Sorting,
                            skipCount: input.SkipCount,
                            maxResultCount: input.MaxResultCount, includeDetails: true);

            var count = await _assetRepository.GetCountAsync(
                            input.Filter,
                            input.Tags,
                            input.ParentCode,
                            input.Crucial,
                            input.ExpireDateMax,
                            input.ExpireDateMin,
                            lbmId: input.LbmId);
            var dtoList = new List<FilterAssetDto>();
            // Each page item costs several queries: the parent chain, its reminds and its
            // replacement record.
            foreach (var item in assets)
            {
                FilterAssetDto dto = new FilterAssetDto();
                var assetTree = await GetAssetTreeAsync(item.Code);
                dto.AssetTree = assetTree;
                var remind = await _assetReplacementRemindRepository.GetListByAssetAsync(item.Id);
                if (remind.Any())
                {
                    dto.State = "需更换";
                }
                // Checked after the reminds so that "更换中" wins when both apply.
                var replacement = await _assetReplacementRecordRepository.FindReplacementingByAssetAsync(item.Id);
                if (replacement != null)
                {
                    dto.State = "更换中";
                }
                dtoList.Add(dto);
            }

            return new PagedResultDto<FilterAssetDto>(
                count,
                dtoList
            );
        }


        /// <summary>
        /// For each asset derived from the given model instance, sets each custom field's Sort to
        /// that of the instance field whose Id equals its InstanceCustomFieldId. Fields with no
        /// InstanceCustomFieldId or no matching instance field keep their current Sort.
        /// </summary>
        [UnitOfWork]
        public async Task UpdateAssetFiledSortFromInstanceModelAsync(UpdateAssetFiledSortFromInstanceModelDto input)
        {
            var instanceFields = await _modelInstanceCustomeFieldAppService.GetListAllAsync(input.InstanceModelId);
            var assets = await (await _assetRepository.GetQueryableAsync()).Where(x =>
                x.FromModelInstanceId.HasValue && x.FromModelInstanceId.Value == input.InstanceModelId
                ).ToListAsync();
            foreach (var asset in assets)
            {
                var fields = await (await _assetCustomFieldRepository.GetQueryableAsync())
                    .Where(x => x.AssetId == asset.Id)
                    .ToListAsync();
                foreach (var item in fields)
                {
                    var instanceField = instanceFields.Items.FirstOrDefault(x =>
                    item.InstanceCustomFieldId.HasValue && x.Id == item.InstanceCustomFieldId.Value);
                    item.Sort = instanceField?.Sort ?? item.Sort;
                }

                // Saved per asset, so each asset's fields are written before the next asset's
                // fields are queried.
                await _assetCustomFieldRepository.UpdateManyAsync(fields, autoSave: true);
            }
        }

        /// <summary>
        /// Gives all assets of the current tenant sequential codes, from GeneratorCode(1, "1")
        /// upward in list order, then rewrites parent codes through the old-to-new map. Does
        /// nothing when no tenant is set.
        /// </summary>
        [UnitOfWork]
        public async Task ResetCodeAsync()
        {
            if (!CurrentTenant.Id.HasValue)
            {
                return;
            }
            var assets = await _assetRepository.GetListAllAsync();
            // Old code to new code, so that children's parent codes follow their parents.
            var newCodes = new Dictionary<string, string>();
            for (int i = 0; i < assets.Count; i++)
            {
                var asset = assets[i];
                var code = _dataSyncStore.GeneratorCode(i + 1, "1");
                // TryAdd keeps the first asset for a repeated old code, so children pointing at
                // that code follow the first such asset. A null code is keyed as an empty string.
                newCodes.TryAdd(asset.Code ?? "", code);
                asset.SetCode(code);
            }
            // Parent codes that match no old code are left unchanged.
            foreach (var asset in assets.Where(x => x.ParentCode != null && newCodes.ContainsKey(x.ParentCode)))
            {
                asset.ParentCode = newCodes[asset.ParentCode];
            }
            await _assetRepository.UpdateManyAsync(assets, autoSave: true);
        }

        /// <summary>
        /// Keeps the first asset of each code group and gives every later asset in the group a
        /// fresh code, so codes used once are untouched. Returns early when no tenant is set.
        /// </summary>
        [UnitOfWork]
        public async Task ResetCodeOnlyRepeateAsync()
        {
            if (!CurrentTenant.Id.HasValue)
            {
                return;
            }
            var assets = await _assetRepository.GetListAllAsync();
            long totalCount = Math.Max(assets.Count, _dataSyncStore.GetMaxNumber(assets.Select(x => x.Code), "1"));
            var repeatAssetGroups = assets.GroupBy(x => x.Code).ToDictionary(x => x.Key, x => x.ToList());
            foreach (var item in repeatAssetGroups)
            {
                if (item.Value.Count > 1)
                {
                    for (int i = 1; i < item.Value.Count; i++)
                    {
                        var asset = item.Value[i];
                        // New numbers start after the total asset count, or after the highest code
                        // number in use when that is higher, and increase with each duplicate, e.g.
                        // with 10 assets numbered up to 10 the first two duplicates get 11 and 12.
                        var code = _dataSyncStore.GeneratorCode(++totalCount, "1");
                        asset.SetCode(code);
                        // Saved without autoSave; the unit of work writes the changes when the
                        // method completes.
                        await _assetRepository.UpdateAsync(asset);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the asset up by AssetCode when one is given, otherwise by AssetId, so AssetCode
        /// wins when both are set. Writes latitude and longitude and saves at once. With neither
        /// identifier, or an unknown code, nothing is updated.
        /// </summary>
        [UnitOfWork]
        public async Task<AssetDto> UpdateCoordinateAsync(CoordinateDto input)
        {
            Asset asset = null;
            if (!string.IsNullOrEmpty(input.AssetCode))
            {
                asset = await _assetRepository.FindByCodeAsync(input.AssetCode);
            }
            else if (input.AssetId.HasValue)
            {
                asset = await _assetRepository.GetAsync(input.AssetId.Value);
            }
            if (asset != null)
            {
                asset.Latitude = input.Latitude;
                asset.Longitude = input.Longitude;
                await _assetRepository.UpdateAsync(asset, autoSave: true);
            }
            return ObjectMapper.Map<Asset, AssetDto>(asset);

        }
    }
}
