/*
 * Builds display-ready DTOs for an asset and for its custom fields. Referenced ids are resolved to
 * readable names through IBaseDataAppService. Each lookup runs in its own try block with an empty
 * catch, so a failed lookup leaves only that name null and the rest of the DTO is still returned.
 * Custom fields of numeric type also get their unit detail row and unit name attached.
 */
using Am.AssetProperty.Dto;
using AM.AssetManager;
using AmManager.BaseData;
using AmManager.BaseData.Dto;
using Jalrinix.AmManager.DataSync;
using Jalrinix.Common.BaseDatas;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.AmManager.DataRemote
{
    public class DataRemoteService : ApplicationService, IDataRemoteService
    {
        private readonly IRepository<Asset, Guid> _assetsPropertyRepository;
        private readonly IRepository<AssetCustomField, Guid> _assetCustomFieldRepository;
        private readonly IRepository<UnitDetailValue, Guid> _unitDetailValuesRepository;
        private readonly IBaseDataAppService _baseDataAppService;
        private readonly IRepository<Position, Guid> _positionsRepository;
        private readonly IRepository<Grid, Guid> _gridRepository;
        private readonly IRepository<DeviceStatus, Guid> _deviceStatusesRepository;

        public DataRemoteService(
              IRepository<Asset, Guid> assetsPropertyRepository
              , IRepository<AssetCustomField, Guid> repository
               , IRepository<UnitDetailValue, Guid> unitDetailValuesRepository
              , IBaseDataAppService baseDataAppService
              , IRepository<Position, Guid> positionsRepository
              , IRepository<Grid, Guid> gridRepository
              , IRepository<DeviceStatus, Guid> deviceStatusesRepository)
        {
            _assetsPropertyRepository = assetsPropertyRepository;
            _assetCustomFieldRepository = repository;
            _unitDetailValuesRepository = unitDetailValuesRepository;
            _baseDataAppService = baseDataAppService;
            _positionsRepository = positionsRepository;
            _gridRepository = gridRepository;
            _deviceStatusesRepository = deviceStatusesRepository;
        }

        /// <summary>
        /// Returns null when no asset has this id, so callers must handle a missing result.
        /// </summary>
        public async Task<AssetPropertyDto> GetAssetPropertyRemoteById(Guid assetId)
        {
            var assetData = await _assetsPropertyRepository.FirstOrDefaultAsync(m => m.Id == assetId);
            if (assetData == null) return null;
            var assetPropertyDto = ObjectMapper.Map<Asset, AssetPropertyDto>(assetData);
            try
            {
                // LbmId is skipped when it is null or Guid.Empty. PositionId and GridId below are
                // checked only for null.
                if (assetData.LbmId != null && assetData.LbmId != Guid.Empty)
                {
                    // .Result blocks on the async call. Any failure arrives wrapped in an
                    // AggregateException and is swallowed by the catch below.
                    var lbm = _baseDataAppService.GetAsync(assetData.LbmId.Value).Result;
                    // The LBM display text comes from Value, while position and grid use Name.
                    assetPropertyDto.LbmName = lbm?.Value;
                }

            }
            catch (Exception)
            {

            }
            try
            {
                if (assetData.PositionId != null)
                {
                    var position = _baseDataAppService.GetAsync(assetData.PositionId.Value).Result;
                    assetPropertyDto.PositionName = position?.Name;
                }
            }
            catch (Exception)
            {

            }
            try
            {
                if (assetData.GridId != null)
                {
                    var grid = _baseDataAppService.GetAsync(assetData.GridId.Value).Result;
                    assetPropertyDto.GridName = grid?.Name;
                }
            }
            catch (Exception)
            {

            }

            try
            {
                // DeviceStatuId is not nullable, so Guid.Empty serves as the "no status" marker
                // here.
                if (assetData.DeviceStatuId != Guid.Empty)
                {
                    var status = _baseDataAppService.GetAsync(assetData.DeviceStatuId).Result;
                    assetPropertyDto.DeviceStatuName = status?.Name;
                    // A single lookup fills both the status name and its value.
                    assetPropertyDto.DeviceStateValue = status?.Value;
                }
            }
            catch (Exception)
            {

            }

            return assetPropertyDto;
        }

        public async Task<List<AssetCustomFieldDto>> GetAllRootestFieldIdRemoteByAssetId(Guid assetId)
        {
            List<AssetCustomFieldDto> result = new List<AssetCustomFieldDto>();
            // Fields are returned in CreationTime order, oldest first.
            var assetCustomFields = await (await _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == assetId).OrderBy(x => x.CreationTime).ToListAsync();
            foreach (var item in assetCustomFields)
            {
                var assetCustomFieldDto = ObjectMapper.Map<AssetCustomField, AssetCustomFieldDto>(item);
                // Only fields of type Number get unit data. Other types are added exactly as
                // mapped.
                if (item.DataType == global::AmManager.Shared.DataType.Number)
                {
                    // Each numeric field costs one extra query. If several unit rows exist for a
                    // field, only the first is used.
                    var unitDetail = (await _unitDetailValuesRepository.GetQueryableAsync()).FirstOrDefault(m => m.CustomFieldId == item.Id);
                    if (unitDetail != null)
                    {
                        assetCustomFieldDto.UnitDetailValue = ObjectMapper.Map<UnitDetailValue, UnitDetailValueDto>(unitDetail);
                    }
                    try
                    {
                        // A missing or Guid.Empty unit leaves UnitName null, as does a failed
                        // lookup, which the empty catch swallows.
                        if (item.Unit != null && item.Unit != Guid.Empty)
                        {
                            var unit = _baseDataAppService.GetAsync(item.Unit.Value).Result;
                            assetCustomFieldDto.UnitName = unit?.Value;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                result.Add(assetCustomFieldDto);
            }

            return result;
        }
    }
}
