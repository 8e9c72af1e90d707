/*
 * Manages custom field groups belonging to an asset, on top of the standard CRUD operations
 * inherited from the base class. Creation rejects a name the same asset already uses and places
 * the new group at the end of that asset's sort order. Listing returns an asset's groups in sort
 * order and marks each group that has detail rows linked to it.
 */
using AM.AssetManager;
using AmManager.Shared.Dto;
using System;
using System.Collections.Generic;
using Guid = System.Guid;
using Microsoft.AspNetCore.Authorization;
using Am.AssetProperty.Dto;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using System.Linq;
using Volo.Abp.Threading;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Dtos;
using System.Linq.Dynamic.Core;

namespace Am.AssetProperty
{
    public class AssetPropertyCustomeFieldGroupService : CrudAppService<AssetCustomFieldGroup, AssetCustomFieldGroupDto, Guid>, IAssetPropertyCustomeFieldGroupService
    {
        private readonly IRepository<AssetCustomFieldGroup, Guid> _assetCustomFieldGroupsRepository;
        private readonly IRepository<AssetCustomFieldGroupDetail, int> _assetCustomFieldGroupsDetailRepository;
        public AssetPropertyCustomeFieldGroupService(IRepository<AssetCustomFieldGroup, Guid> repository, IRepository<AssetCustomFieldGroupDetail, int> assetCustomFieldGroupsDetailRepository) : base(repository)
        {
            _assetCustomFieldGroupsRepository = repository;
            _assetCustomFieldGroupsDetailRepository = assetCustomFieldGroupsDetailRepository;
        }
        public override async Task<AssetCustomFieldGroupDto> CreateAsync(AssetCustomFieldGroupDto input)
        {

            var queryable = await _assetCustomFieldGroupsRepository.GetQueryableAsync();

            // Names only need to be unique within one asset; the same name under a different asset
            // is allowed.
            if (queryable.Any(m => m.AssetId == input.AssetId && m.Name == input.Name))
            {
                throw new UserFriendlyException("已存在此名称！");
            }

            List<int> SortList = queryable.Where(m => m.AssetId == input.AssetId).Select(m => m.Sort).ToList();

            // An asset with no groups yields 0, so its first group gets Sort 1; with existing
            // sorts 1 and 3 the new group gets 4. Any Sort sent by the caller is overwritten.
            int maxSort = SortList.Count() == 0 ? 0 : SortList.Max() ;

            input.Sort = maxSort + 1;

            return await base.CreateAsync(input);
        }

        public List<AssetCustomFieldGroupDto> GetCustomFieldGroups(GetCustomFieldGroupsInput input)
        {
            // RunSync blocks the calling thread until the queryable is obtained, because this
            // method is synchronous.
            var entities = AsyncHelper.RunSync(() => _assetCustomFieldGroupsRepository.GetQueryableAsync()).Where(m => m.AssetId == input.DataKey).OrderBy(m => m.Sort).ToList();
            List<AssetCustomFieldGroupDto> dtos = new List<AssetCustomFieldGroupDto>();
            foreach (var item in entities)
            {
                // One detail query runs per group; a single linked detail row is enough to set
                // IsLinkField to true, otherwise the flag keeps the value the mapper produced.
                var links = AsyncHelper.RunSync(() => _assetCustomFieldGroupsDetailRepository.GetQueryableAsync()).Where(m => m.GroupId == item.Id).ToList();

                var dto = ObjectMapper.Map<AssetCustomFieldGroup, AssetCustomFieldGroupDto>(item);

                if (links.Count > 0)
                {
                    dto.IsLinkField = true;
                }

                dtos.Add(dto);
            }

            return dtos;
        }
    }
}
