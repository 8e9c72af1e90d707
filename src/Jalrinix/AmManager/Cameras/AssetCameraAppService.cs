/*
 * CRUD application service for cameras attached to assets. It inherits the standard create, update
 * and delete operations from CrudAppService and replaces list retrieval with queries scoped to one
 * asset, served by IAssetCameraRepository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Jalrinix.AmManager.Cameras.Dtos;

namespace Jalrinix.AmManager.Cameras
{
    public class AssetCameraAppService : CrudAppService<AssetCamera, AssetCameraDto, Guid, AssetCameraRequestDto,AssetCameraCreateDto>,
        IAssetCameraAppService
    {
        private readonly IAssetCameraRepository _assetCameraRepository;

        public AssetCameraAppService(IAssetCameraRepository assetCameraRepository): base(assetCameraRepository)
        {
            _assetCameraRepository = assetCameraRepository;
        }

        /// <summary>
        /// Returns every camera of the asset without paging, mapped to DTOs.
        /// </summary>
        public async Task<ListResultDto<AssetCameraDto>> GetListAllAsync(Guid assetId)
        {
            var data= await _assetCameraRepository.GetListAllAsync(assetId);
            return new ListResultDto<AssetCameraDto>(ObjectMapper.Map<List<AssetCamera>, List<AssetCameraDto>>(data));
        }

        public async override Task<PagedResultDto<AssetCameraDto>> GetListAsync(AssetCameraRequestDto input)
        {
            // The repository takes MaxResultCount before SkipCount, so the argument order matters
            // here.
            var list=await _assetCameraRepository.GetListAsync(input.AssetId, input.MaxResultCount, input.SkipCount);
            // The count uses the same asset filter, so totalCount describes the filtered set and
            // not the whole table.
            var totalCount = await _assetCameraRepository.GetCountAsync(input.AssetId);
            return new PagedResultDto<AssetCameraDto>(totalCount, ObjectMapper.Map<List<AssetCamera>, List<AssetCameraDto>>(list));
        }
    }
}
