/*
 * Contract that fetches, by asset id, the asset's property DTO and a list of its custom field
 * DTOs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Am.AssetProperty.Dto;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.DataRemote
{
    public interface IDataRemoteService : IApplicationService
    {
        Task<AssetPropertyDto> GetAssetPropertyRemoteById(Guid assetId);

        Task<List<AssetCustomFieldDto>> GetAllRootestFieldIdRemoteByAssetId(Guid assetId);
    }
}
