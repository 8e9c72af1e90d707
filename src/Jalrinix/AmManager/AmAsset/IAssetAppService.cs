/*
 * Contract for asset queries and maintenance: a tree or its children by code, lists by codes or by
 * GetAssetsInput, and a filtered list. It also syncs field sort order from an instance model,
 * offers two code-reset operations, and updates coordinates, returning the changed asset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AmManager.AssetProperty.Dto;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.AmAsset
{
    public interface IAssetAppService : IApplicationService
    {
        Task<AssetTreeDto> GetAssetTreeAsync(string code);

        Task<ListResultDto<AssetDto>> GetAssetListByCodeAsync(List<string> codes);

        Task<AssetTreeWidthChildrenDto> GetChildrenAsync(string code);

        Task<PagedResultDto<AssetDto>> GetListAsync(GetAssetsInput input);

        Task<PagedResultDto<FilterAssetDto>> GetFilterAssetsAsync(GetAssetsInput input);

        Task UpdateAssetFiledSortFromInstanceModelAsync(UpdateAssetFiledSortFromInstanceModelDto input);

        Task ResetCodeAsync();

        Task ResetCodeOnlyRepeateAsync();

        Task<AssetDto> UpdateCoordinateAsync(CoordinateDto input);
    }
}
