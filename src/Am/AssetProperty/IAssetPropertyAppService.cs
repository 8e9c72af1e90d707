/*
 * Contract for asset property operations: lookups by id, code or model instance, and two searches
 * (GetAllAssetProperty with SearchAssetProperty, PostAllAssetProperty with SearchWithCustomField).
 * It also covers rename, edit, delete, image upload and copy, and returns AssetPropertyDto
 * wherever it returns an asset.
 */
using System;
using System.Threading.Tasks;
using Am.AssetProperty.Dto;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Am.AssetProperty
{
    public interface IAssetPropertyAppService : IApplicationService
    {
        Task<AssetPropertyDto> GetAssetPropertyById(Guid assetId);

        /// <summary>
        /// Paging comes as separate arguments here rather than as a request DTO, unlike
        /// GetAllAssetProperty.
        /// </summary>
        Task<PagedResultDto<AssetPropertyDto>> GetAssetPropertyByInstance(Guid instanceId, int SkinCount, int MaxCount, string Name);

        Task<PagedResultDto<AssetPropertyDto>> GetAllAssetProperty(SearchAssetProperty input);

        Task<PagedResultDto<AssetPropertyDto>> PostAllAssetProperty(SearchWithCustomField input);

        Task ReNameAssetPropertyAsync(ReNameAssetInput input);

        Task EditAssetPropertyAsync(EditAssetPropertyInput input);

        Task DeleteAssetPropertyAsync(Guid id);

        Task UploadAssetPropertyImage(UploadAssetImageInput input);

        Task<AssetPropertyDto> CopyAssetAsync(Guid assetId);

        Task<AssetPropertyDto> GetByCodeAsync(string code);

        Task<ListResultDto<NameValue>> GetAssetCustomDataListCategoriesAsync();
    }
}
