using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AmManager.Shared.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Am.AssetProperty.Dto
{
    /// <summary>
    /// Application-service contract for asset custom-field groups: the usual get, paged list,
    /// create, update and delete over AssetCustomFieldGroupDto. GetCustomFieldGroups is the one
    /// synchronous member and returns a plain list selected by GetCustomFieldGroupsInput.
    /// </summary>
    public interface IAssetPropertyCustomeFieldGroupService : IApplicationService
    {
        Task<AssetCustomFieldGroupDto> GetAsync(Guid id);

        Task<PagedResultDto<AssetCustomFieldGroupDto>> GetListAsync(PagedAndSortedResultRequestDto input);

        Task<AssetCustomFieldGroupDto> CreateAsync(AssetCustomFieldGroupDto input);

        Task<AssetCustomFieldGroupDto> UpdateAsync(Guid id, AssetCustomFieldGroupDto input);

        Task DeleteAsync(Guid id);

        List<AssetCustomFieldGroupDto> GetCustomFieldGroups(GetCustomFieldGroupsInput input);
    }
}
