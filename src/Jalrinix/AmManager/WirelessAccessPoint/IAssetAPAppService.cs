/*
 * Application-service contract for access points tied to assets: create, read, update and delete
 * by Guid id, a paged and sorted list, a lookup by BSSID, and a paged list of one IMEI's Wi-Fi
 * records as AssetAPRecordDto.
 */
using System;
using System.Threading.Tasks;
using Jalrinix.AmManager.WirelessAccessPoint.Dtos;
using Jalrinix.TerminalManagement.AppRecord;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.WirelessAccessPoint
{
    public interface IAssetAPAppService : IApplicationService
    {
        Task<AssetAPDto> GetAsync(Guid id);

        Task<PagedResultDto<AssetAPDto>> GetListAsync(PagedAndSortedResultRequestDto input);

        Task<AssetAPDto> CreateAsync(CreateUpdateAssetAPDto input);

        Task<AssetAPDto> UpdateAsync(Guid id, CreateUpdateAssetAPDto input);

        Task DeleteAsync(Guid id);

        Task<AssetAPDto> GetByBssidAsync(string bssid);

        Task<PagedResultDto<AssetAPRecordDto>> GetListByImeiAsync(ImeiRecordSearchInput input);
    }
}
