/*
 * Stores and reads the detail record for each custom field (unit, limits and default flag) through
 * one repository, keyed in practice by CustomFieldId. Writing is an upsert: an existing record for
 * the field is updated in place, otherwise a new one is inserted, and the record's Id is returned
 * either way. Reading looks the record up by the same field id and maps it to the DTO.
 */
using AM.AssetManager;
using AmManager.BaseData.Dto;
using Jalrinix.AmManager.BaseData.dto;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace AmManager.BaseData.App
{
    /// <summary>
    /// 数据质量明细信息
    /// </summary>
    [Authorize]
    public class DataAttrUnitAppService : ApplicationService, IDataAttrUnitAppService
    {
        private readonly IRepository<UnitDetailValue, Guid> _unitDetailValuesRepository;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="unitDetailValuesRepository"></param>
        public DataAttrUnitAppService(IRepository<UnitDetailValue, Guid> unitDetailValuesRepository)
        {
            _unitDetailValuesRepository = unitDetailValuesRepository;
        }

        /// <summary>
        /// 创建或者保存数据质量明细
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<Guid> CreateOrUpdateUnitDetailVale(UnitDetailValueDto input)
        {
            // A fresh Id is drawn up front; it is kept only for an insert and is replaced by the
            // existing record's Id on update.
            var unitId = Guid.NewGuid();
            var query = await _unitDetailValuesRepository.GetQueryableAsync();
            // Matching is on CustomFieldId alone, so each custom field is treated as owning at
            // most one detail record, and the first match wins.
            var updateDetail = query.FirstOrDefault(m => m.CustomFieldId == input.CustomFieldId);
            if (updateDetail != null)
            {
                unitId = updateDetail.Id;
                updateDetail.DataAttrUnitId = input.DataAttrUnitId;
                updateDetail.MaxLimit = input.MaxLimit;
                updateDetail.MinLimit = input.MinLimit;
                // The unit and both limits are overwritten even when the input holds null, but a
                // null default flag keeps the stored value.
                updateDetail.IsDefultValue = input.IsDefultValue ?? updateDetail.IsDefultValue;
                await _unitDetailValuesRepository.UpdateAsync(updateDetail);
            }
            else
            {
                var entity = new UnitDetailValue(unitId)
                {
                    DataAttrUnitId = input.DataAttrUnitId,
                    MaxLimit = input.MaxLimit,
                    MinLimit = input.MinLimit,                   
                    IsDefultValue = input.IsDefultValue,
                    CustomFieldId = input.CustomFieldId,
                };
                await _unitDetailValuesRepository.InsertAsync(entity);
            }
            return unitId;
        }

        /// <summary>
        /// 根据质量单元 关联自定义字段查询明细信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<UnitDetailValueDto> GetUnitDetailValue(CustomField input)
        {
            // input.Field is compared with CustomFieldId, the same key the upsert matches on.
            var unitDetailValue = await _unitDetailValuesRepository.FirstOrDefaultAsync(m => m.CustomFieldId == input.Field);
            return ObjectMapper.Map<UnitDetailValue, UnitDetailValueDto>(unitDetailValue);
        }
    }
}
