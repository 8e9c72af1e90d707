/*
 * Contract for reading and changing asset cameras as AssetCameraDto, with lists either paged
 * through a request DTO or returned whole for one asset.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.AmManager.Cameras.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.Cameras
{
    public interface IAssetCameraAppService : IApplicationService
    {
        Task<AssetCameraDto> GetAsync(Guid id);

        Task<PagedResultDto<AssetCameraDto>> GetListAsync(AssetCameraRequestDto input);

        Task<AssetCameraDto> CreateAsync(AssetCameraCreateDto input);

        /// <summary>
        /// Update takes the create DTO as its input and names the camera to change by id.
        /// </summary>
        Task<AssetCameraDto> UpdateAsync(Guid id, AssetCameraCreateDto input);

        Task DeleteAsync(Guid id);

        Task<ListResultDto<AssetCameraDto>> GetListAllAsync(Guid assetId);
    }
}
