/*
 * Contract for asset custom fields: CRUD over AssetCustomFieldDto and listing by
 * GetCustomFieldInput or GetFieldsInput. It also links and unlinks a field and a group, changes
 * sort order and the sync ban, copies a field, and looks a field up by id with a name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Am.AssetProperty.Dto;
using AmManager.Shared.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Am.AssetProperty
{
    public interface IAssetPropertyCustomeFieldAppService : IApplicationService
    {
        Task<AssetCustomFieldDto> GetAsync(Guid id);

        Task<PagedResultDto<AssetCustomFieldDto>> GetListAsync(PagedAndSortedResultRequestDto input);

        Task<AssetCustomFieldDto> CreateAsync(AssetCustomFieldDto input);

        Task<AssetCustomFieldDto> UpdateAsync(Guid id, AssetCustomFieldDto input);

        Task DeleteAsync(Guid id);

        /// <summary>
        /// Synchronous, unlike GetListAllAsync, which takes the same GetCustomFieldInput but wraps
        /// its list in a ListResultDto.
        /// </summary>
        List<AssetCustomFieldDto> AllAssetField(GetCustomFieldInput input);

        Task<List<AssetCustomFieldDto>> GetFieldsAsync(GetFieldsInput input);

        Task LinkFieldToGroupAsync(LinkFieldToGroupInput input);

        Task UnLinkFieldFromGroupAsync(UnLinkFieldFromGroupInput input);

        Task ChangeFieldSortNum(ChangeFieldSortInput input);

        Task ChangeFieldIsBanSync(FieldInputId input);

        Task<AssetCustomFieldDto> CopyAssetField(FieldInputId input);

        Task<ListResultDto<AssetCustomFieldDto>> GetListAllAsync(GetCustomFieldInput input);

        Task<AssetCustomFieldDto> GetByIdAndName(Guid id, string name);
    }
}
