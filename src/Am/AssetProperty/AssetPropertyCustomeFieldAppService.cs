/*
 * Manages the custom fields of an asset on top of ABP's generic CRUD service. Fields are found by
 * their AssetId. The read methods filter the fields of one asset and add related data to each DTO:
 * collect data for collect fields, and for number fields a unit detail value and a unit name from
 * the base data service. The write methods keep names unique within an asset and number Sort one
 * past the current maximum. Reordering shifts the fields between the old and new positions.
 * Copying a field also copies its unit detail value, picks a free name and publishes a distributed
 * event with both Ids.
 */
using System;
using AM.AssetManager;
using AmManager.BaseData;
using AmManager.BaseData.Dto;
using AmManager.Shared;
using AmManager.Shared.Dto;
using Am.AssetProperty.Dto;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using System.Linq;
using Volo.Abp.Domain.Services;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Threading;
using Jalrinix.Common.BaseDatas;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;
using Volo.Abp;
using Volo.Abp.EventBus.Distributed;
using Jalrinix.AmManager.DataSync;
using System.Threading.Tasks;

namespace Am.AssetProperty
{
    public class AssetPropertyCustomeFieldAppService : CrudAppService<
        AssetCustomField,
        AssetCustomFieldDto,
        Guid>,
        IAssetPropertyCustomeFieldAppService
    {
        /// <summary>
        /// This is the same repository instance that the constructor hands to the base class, so
        /// the custom queries here and the inherited CRUD methods read and write the same entities.
        /// </summary>
        private readonly IRepository<AssetCustomField, Guid> _assetCustomFieldRepository;
        private readonly IRepository<AssetCustomFieldGroupDetail, int> _assetCustomFieldGroupsDetailRepository;
        private readonly IRepository<UnitDetailValue, Guid> _unitDetailValuesRepository;
        private readonly IRepository<CollectData, Guid> _collectDataRepository;
        private readonly IBaseDataAppService _baseDataAppService;
        private readonly IDistributedEventBus _distributedEventBus;

        public AssetPropertyCustomeFieldAppService(IRepository<AssetCustomField, Guid> repository,
            IRepository<AssetCustomFieldGroupDetail, int> assetCustomFieldGroupsDetailRepository,
            IRepository<CollectData, Guid> collectDataRepository,
            IBaseDataAppService baseDataAppService,
            IRepository<UnitDetailValue, Guid> unitDetailValuesRepository,
            IDistributedEventBus distributedEventBus
            )
            : base(repository)
        {
            _assetCustomFieldRepository = repository;
            _assetCustomFieldGroupsDetailRepository = assetCustomFieldGroupsDetailRepository;
            _unitDetailValuesRepository = unitDetailValuesRepository;
            _collectDataRepository = collectDataRepository;
            _baseDataAppService = baseDataAppService;
            _distributedEventBus = distributedEventBus;
        }

        /// <summary>
        /// This method blocks on the queryable through AsyncHelper.RunSync and then filters on
        /// DataKey as the asset Id. An asset with no fields gives an empty list.
        /// </summary>
        public List<AssetCustomFieldDto> AllAssetField(GetCustomFieldInput input)
        {
            var res = AsyncHelper.RunSync(() => _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == input.DataKey).ToList();

            return ObjectMapper.Map<List<AssetCustomField>, List<AssetCustomFieldDto>>(res);
        }



        /// <summary>
        /// Each filter below is added only when its input is set, and all of them narrow the query
        /// before it runs. After that, each collect or number field costs one or two more lookups,
        /// made one at a time inside the loop.
        /// </summary>
        async public Task<List<AssetCustomFieldDto>> GetFieldsAsync(GetFieldsInput input)
        {
            var query = await _assetCustomFieldRepository.GetQueryableAsync();
            query = query.Where(m => m.AssetId == input.DataKey);
            if (input.DataType != null)
            {
                query = query.Where(m => m.DataType == input.DataType);
            }
            // Only true narrows the result. False and null both return banned and unbanned fields
            // together.
            if (input.IsBanSync == true)
            {
                query = query.Where(m => m.IsBanSync == input.IsBanSync);
            }
            if (input.Keyword != null)
            {
                // Keyword matches any part of the name, not only its start.
                query = query.Where(m => m.Name.Contains(input.Keyword));
            }

            var data = await AsyncExecuter.ToListAsync(query);
            var dtos = new List<AssetCustomFieldDto>();
            if (data != null)
            {
                foreach (var item in data)
                {
                    var dto = ObjectMapper.Map<AssetCustomField, AssetCustomFieldDto>(item);

                    // The collect data is linked by text: its FieldCode must equal the field's
                    // Guid as a string. Only the first match is used.
                    if (item.DataType == DataType.Collect)
                    {
                        var collect = await _collectDataRepository.GetQueryableAsync();
                        var collectData = await collect.Where(m => m.FieldCode == item.Id.ToString()).FirstOrDefaultAsync();

                        dto.CollectDataDto = ObjectMapper.Map<CollectData, CollectDataDto>(collectData);

                    }
                    else if (item.DataType == DataType.Number)
                    {
                        // Only the first unit detail value with this CustomFieldId is attached,
                        // and the DTO is left without one when there is none.
                        var unit = await _unitDetailValuesRepository.GetQueryableAsync();
                        var unitDetailValue = unit.Where(m => m.CustomFieldId == item.Id).FirstOrDefault();
                        if (unitDetailValue != null)
                            dto.UnitDetailValue = ObjectMapper.Map<UnitDetailValue, UnitDetailValueDto>(unitDetailValue);

                        // Unit is a nullable Guid. Both null and Guid.Empty mean no unit, so the
                        // base data service is not called for them.
                        if (item.Unit != null && item.Unit != Guid.Empty)
                        {
                            var unitData = await _baseDataAppService.GetAsync(item.Unit.Value);
                            if (unitData != null)
                                dto.UnitName = unitData.Value;
                        }

                    }
                    dtos.Add(dto);
                }
            }
            return dtos;
        }

        /// <summary>
        /// Whatever Sort the caller sends is ignored. The name must be unique within the asset by
        /// exact match, and Sort becomes one past the highest Sort of that asset: existing sorts 1,
        /// 2 and 4 give 5, and an asset with no fields gives 1.
        /// </summary>
        public override async Task<AssetCustomFieldDto> CreateAsync(AssetCustomFieldDto input)
        {


            if ((await _assetCustomFieldRepository.GetQueryableAsync()).Any(m => m.AssetId == input.AssetId && m.Name == input.Name))
            {
                throw new UserFriendlyException("已存在此名称！");
            }

            // The Sort values are brought into memory and checked with Any first because Max on an
            // empty sequence throws.
            var sortNums = (await _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == input.AssetId).Select(m => m.Sort).ToList();
            var sortNum = sortNums.Any() ? sortNums.Max() : 0;
            input.Sort = sortNum + 1;

            return await base.CreateAsync(input);
        }

        /// <summary>
        /// This inserts the detail row only when the pair is not there yet, so linking the same
        /// field and group again changes nothing.
        /// </summary>
        public async Task LinkFieldToGroupAsync(LinkFieldToGroupInput input)
        {
            if ((await _assetCustomFieldGroupsDetailRepository.GetQueryableAsync()).Any(m => m.FieldId == input.FieldId && m.GroupId == input.GroupId) == false)
            {
                await _assetCustomFieldGroupsDetailRepository.InsertAsync(new AssetCustomFieldGroupDetail()
                {
                    FieldId = input.FieldId,
                    GroupId = input.GroupId,
                });
            };
        }

        /// <summary>
        /// This deletes every row for the pair. When none exists it does nothing.
        /// </summary>
        public async Task UnLinkFieldFromGroupAsync(UnLinkFieldFromGroupInput input)
        {
            await _assetCustomFieldGroupsDetailRepository.DeleteAsync(m => m.FieldId == input.FieldId && m.GroupId == input.GroupId);

        }

        /// <summary>
        /// 修改自定义字段排序
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task ChangeFieldSortNum(ChangeFieldSortInput input)
        {
            // An unknown Id returns quietly, and so does moving a field to the position it already
            // has.
            var query = await _assetCustomFieldRepository.GetQueryableAsync();
            var currentData = query.FirstOrDefault(m => m.Id == input.Id);
            if (currentData != null)
            {
                var currentSort = currentData.Sort;
                if (currentSort == input.SortNum)
                {
                    return;
                }
                int startNum = 0;
                int endNum = 1;
                // The range always runs from the lower position to the higher one, whichever
                // direction the move goes. Only fields of the same asset with Sort inside that
                // range, ends included, are changed.
                if (currentSort > input.SortNum)
                {
                    startNum = input.SortNum;
                    endNum = currentSort;
                }
                else
                {
                    startNum = currentSort;
                    endNum = input.SortNum;
                }
                //整理排序
                var datas = (await _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == currentData.AssetId).Where(x => x.Sort >= startNum && x.Sort <= endNum).ToList();
                // The range includes the target field itself, so it gets shifted along with the
                // others before being given its new Sort after the loop.
                foreach (var item in datas)
                {
                    if (input.SortNum > currentSort)
                    {
                        // Moving a field later shifts the fields between its old and new place
                        // down by one. The target field is in that range too, so its shift is
                        // overwritten below. Items already at Sort 0 or below are skipped so
                        // they never go negative. Example: moving from 2 to 5 turns 3,4,5 into
                        // 2,3,4, and the field then takes 5.
                        if (item.Sort <= 0)
                        {
                            continue;
                        }
                        item.Sort -= 1;
                    }
                    else
                    {
                        // Moving a field earlier shifts the range up by one. Example: moving from
                        // 5 to 2 turns 2, 3 and 4 into 3, 4 and 5, and the field then takes 2.
                        item.Sort += 1;
                    }
                    await _assetCustomFieldRepository.UpdateAsync(item);
                }
                // The target is written after the loop, so the value it keeps is the requested
                // position and not the shift it got inside the loop.
                currentData.Sort = input.SortNum;
                await _assetCustomFieldRepository.UpdateAsync(currentData);

            }
        }

        /// <summary>
        /// This loads every custom field, not only those of one asset, and pages the list in
        /// memory. TotalCount is the number of all fields. Example: with 25 fields, SkipCount 20
        /// and MaxResultCount 10 give fields 21 to 25 and a TotalCount of 25.
        /// </summary>
        public override async Task<PagedResultDto<AssetCustomFieldDto>> GetListAsync(PagedAndSortedResultRequestDto input)
        {
            var asset = await _assetCustomFieldRepository.GetListAsync();
            var data = asset.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            PagedResultDto<AssetCustomFieldDto> result = new PagedResultDto<AssetCustomFieldDto>();
            var dtos = new List<AssetCustomFieldDto>();
            result.TotalCount = asset.Count();
            foreach (var item in data)
            {
                var dto = ObjectMapper.Map<AssetCustomField, AssetCustomFieldDto>(item);
                if (item.DataType == DataType.Number)
                {
                    var unit = await _unitDetailValuesRepository.GetQueryableAsync();
                    var unitDetailValue = unit.FirstOrDefault(m => m.CustomFieldId == item.Id);
                    if (unitDetailValue != null)
                        dto.UnitDetailValue = ObjectMapper.Map<UnitDetailValue, UnitDetailValueDto>(unitDetailValue);

                    // Any error while resolving the unit name is swallowed. The DTO then goes into
                    // the page without UnitName and the rest of the list still comes back.
                    try
                    {
                        if (item.Unit != null && item.Unit != Guid.Empty)
                        {
                            var unitData = AsyncHelper.RunSync(() => _baseDataAppService.GetAsync(item.Unit.Value));
                            dto.UnitName = unitData?.Value;
                        }
                    }
                    catch (Exception)
                    {


                    }
                }
                dtos.Add(dto);
            }
            result.Items = dtos;
            return result;

        }

        /// <summary>
        /// This flips IsBanSync each time it is called, so two calls bring the field back to where
        /// it started. An unknown Id is ignored.
        /// </summary>
        public async Task ChangeFieldIsBanSync(FieldInputId input)
        {
            var field = await _assetCustomFieldRepository.FirstOrDefaultAsync(m => m.Id == input.Field);
            if (field != null)
            {
                field.IsBanSync = !field.IsBanSync;
                await _assetCustomFieldRepository.UpdateAsync(field);
            }
        }

        /// <summary>
        /// 复制自定义字段
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        async public Task<AssetCustomFieldDto> CopyAssetField(FieldInputId input)
        {
            // An unknown Id throws the entity-not-found error.
            var fieldData = await _assetCustomFieldRepository.GetAsync(input.Field);
            // The new Id is created before the insert because the copied unit detail value and the
            // published event both refer to it.
            var newFieldID = GuidGenerator.Create();
            // The copy keeps the source's data settings and its asset. It takes its tenant from
            // the current tenant, gets IsBanSync set to false and has both linking Ids cleared.
            // Its Sort is one past the asset's maximum, and Max has a value to work on because the
            // source field belongs to that asset.
            var copiedField = await _assetCustomFieldRepository.InsertAsync(new AssetCustomField(newFieldID)
            {
                TenantId = CurrentTenant.Id,
                Name = GetCopyName(fieldData.Name, fieldData.AssetId),
                DataType = fieldData.DataType,
                BaseType = fieldData.BaseType,
                CommonDataId = fieldData.CommonDataId,
                Unit = fieldData.Unit,
                Sort = (await _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == fieldData.AssetId).Select(m => m.Sort).Max() + 1,
                Description = fieldData.Description,
                DeviceGroupId = fieldData.DeviceGroupId,
                DeviceStatuId = fieldData.DeviceStatuId,
                Validation = fieldData.Validation,
                Editabled = fieldData.Editabled,
                IsBanSync = false,
                Value = fieldData.Value,
                InstanceCustomFieldId = null,
                RootestFieldId = null,
                AssetId = fieldData.AssetId,

            });
            AssetCustomFieldDto newfield = ObjectMapper.Map<AssetCustomField, AssetCustomFieldDto>(copiedField);
            // The unit detail value is looked up by the source field's Id, and only the first
            // match is copied onto the new field.
            var unitDetailValue = (await _unitDetailValuesRepository.GetQueryableAsync()).FirstOrDefault(m => m.CustomFieldId == input.Field);
            if (unitDetailValue != null)
            {
                var unitDetailValueDto = await _unitDetailValuesRepository.InsertAsync(new UnitDetailValue(GuidGenerator.Create())
                {
                    MaxLimit = unitDetailValue.MaxLimit,
                    MinLimit = unitDetailValue.MinLimit,
                    IsDefultValue = unitDetailValue.IsDefultValue,
                    CustomFieldId = newFieldID,
                    DataAttrUnitId = unitDetailValue.DataAttrUnitId
                });
                newfield.UnitDetailValue = ObjectMapper.Map<UnitDetailValue, UnitDetailValueDto>(unitDetailValueDto);
            }

            // The event is published after both inserts. It carries the source Id, the new Id and
            // the tenant.
            await _distributedEventBus.PublishAsync<CopyAssetFieldDisEvent>(new CopyAssetFieldDisEvent()
            {
                OldAssetField = fieldData.Id,
                NewAssetField = newFieldID,
                TenantId = CurrentTenant.Id,
            });
            return newfield;
        }

        /// <summary>
        /// 复制自定义字段名称
        /// </summary>
        /// <param name="name"></param>
        /// <param name="assetId"></param>
        /// <returns></returns>
        private string GetCopyName(string name, Guid assetId)
        {
            // Count covers every field of the asset whose name contains the given name, the source
            // included. The first copy gets the suffix without a number. With count 3, meaning the
            // source and two other matches, the copy gets the numbered suffix with 2.
            string copyName = "";
            int count = AsyncHelper.RunSync(() => _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == assetId).Where(m => m.Name.Contains(name)).Count();
            if (count == 1)
            {
                copyName = name + "-副本";
            }
            if (count > 1)
            {
                copyName = name + string.Format("-副本({0})", count - 1);
            }
            // A name that another field already has, e.g. after an earlier copy was deleted, takes
            // the next number.
            while (AsyncHelper.RunSync(() => _assetCustomFieldRepository.GetQueryableAsync()).Any(m => m.AssetId == assetId && m.Name == copyName))
            {
                // Post-increment uses the current count and then raises it. Example: count 2
                // proposes number 1, and if that name is taken this line tries number 2 and leaves
                // count at 3, ready for number 3 next.
                copyName = name + string.Format("-副本({0})", count++);
            }
            return copyName;
        }

        /// <summary>
        /// This returns the same data as AllAssetField, but queries asynchronously and wraps the
        /// list in a ListResultDto.
        /// </summary>
        public async Task<ListResultDto<AssetCustomFieldDto>> GetListAllAsync(GetCustomFieldInput input)
        {
            var data = await ((await _assetCustomFieldRepository.GetQueryableAsync()).Where(x => x.AssetId == input.DataKey)).ToListAsync();
            return new ListResultDto<AssetCustomFieldDto>(ObjectMapper.Map<List<AssetCustomField>, List<AssetCustomFieldDto>>(data));
        }


        /// <summary>
        /// 根据资产标识和自定义字段名称获取自定义字段
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<AssetCustomFieldDto> GetByIdAndName(Guid id, string name)
        {
            // The name must match exactly and only the first field found is returned. Here id is
            // an asset Id, not a field Id.
            var data = await (await _assetCustomFieldRepository.GetQueryableAsync()).Where(x => x.AssetId == id && x.Name == name).FirstOrDefaultAsync();
            return ObjectMapper.Map<AssetCustomField, AssetCustomFieldDto>(data);
        }
    }
}
