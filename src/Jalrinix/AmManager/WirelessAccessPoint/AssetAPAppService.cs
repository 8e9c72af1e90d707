/*
 * Provides CRUD over AssetAP entities, keyed by Guid, on top of ABP's CrudAppService. It adds a
 * lookup by BSSID and a paged list of Wi-Fi records for an IMEI, with each record joined to its
 * access point. Both lookups store the BSSID in one form: colons removed and upper-cased.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalrinix.AmManager.WirelessAccessPoint.Dtos;
using Jalrinix.TerminalManagement.App;
using Jalrinix.TerminalManagement.AppRecord;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.AmManager.WirelessAccessPoint
{
    [RemoteService(IsEnabled = false)]
    public class AssetAPAppService : CrudAppService<
        AssetAP,  //The AssetAP entity
        AssetAPDto, //Used to show AssetAP
        System.Guid, //Primary key of the AssetAP entity
        PagedAndSortedResultRequestDto, //Used for paging/sorting
        CreateUpdateAssetAPDto, //Used to create/update a AssetAP
        CreateUpdateAssetAPDto>, //Used to create/update a AssetAP
        IAssetAPAppService
    {
        private readonly IAssetAPRepository _repository;
        private readonly IAppWifiRecordAppService _appWifiRecordAppService;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="appWifiRecordAppService"></param>
        public AssetAPAppService(IAssetAPRepository repository, IAppWifiRecordAppService appWifiRecordAppService)
            : base(repository)
        {
            _repository = repository;
            _appWifiRecordAppService = appWifiRecordAppService;
        }

        /// <summary>
        /// Bssid获取AssetAP
        /// </summary>
        /// <param name="bssid"></param>
        /// <returns></returns>
        public async Task<AssetAPDto> GetByBssidAsync(string bssid)
        {
            // For example, "aa:bb:cc:dd:ee:ff" becomes "AABBCCDDEEFF", the form the repository is
            // queried with. A null bssid throws here.
            bssid = bssid.Replace(":", "").ToUpper();

            var entity = await _repository.GetByBssidAsync(bssid);

            return ObjectMapper.Map<AssetAP, AssetAPDto>(entity);
        }

        public async Task<PagedResultDto<AssetAPRecordDto>> GetListByImeiAsync(ImeiRecordSearchInput input)
        {
            // Paging and filtering are left to the Wi-Fi record service. This method only enriches
            // the page it returns.
            var resultDto = await _appWifiRecordAppService.GetListByImeiAsync(input);

            List<AssetAPRecordDto> list = new List<AssetAPRecordDto>();

            foreach (var item in resultDto.Items) {
                AssetAPRecordDto traceDto = ObjectMapper.Map<AppWifiRecordDto, AssetAPRecordDto>(item);

                // This runs one repository query for each record on the page, using the same BSSID
                // normalization as GetByBssidAsync.
                traceDto.AssetAP = ObjectMapper.Map<AssetAP, AssetAPDto>(await _repository.GetByBssidAsync(item.Bssid.Replace(":", "").ToUpper()));

                list.Add(traceDto);
            }

            // The total count comes from the record service, not from the length of the list, so
            // paging totals stay consistent.
            return new PagedResultDto<AssetAPRecordDto>(resultDto.TotalCount, list);
        }
    }
}
