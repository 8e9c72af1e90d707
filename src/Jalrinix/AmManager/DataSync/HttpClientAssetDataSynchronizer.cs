/*
 * Reads model-instance data through the injected instance, custom-field and field-group
 * application services and turns each answer into this namespace's DTOs. The version and BIM-code
 * reads both go through FindInstanceAsync, which fetches the whole instance. Field, group, detail
 * and unit reads go straight to their service by id. Lists come back in the order the services
 * give them. The class is registered as transient, and the derive-asset reader builds on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RootModel.Instance;
using RootModel.Instance.Dto;
using RootModel.Instance.Dto.Field;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.ObjectMapping;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// 通过运行模型服务读取实例数据
    /// </summary>
    public class HttpClientAssetDataSynchronizer : IAssetDataSynchronizer, ITransientDependency
    {
        protected IModelInstanceAppService InstanceAppService { get; }
        protected IModelInstanceCustomeFieldAppService FieldAppService { get; }
        protected IModelInstanceCustomFieldGroupAppService GroupAppService { get; }
        protected IObjectMapper ObjectMapper { get; }

        public HttpClientAssetDataSynchronizer(
            IModelInstanceAppService instanceAppService,
            IModelInstanceCustomeFieldAppService fieldAppService,
            IModelInstanceCustomFieldGroupAppService groupAppService,
            IObjectMapper objectMapper)
        {
            InstanceAppService = instanceAppService;
            FieldAppService = fieldAppService;
            GroupAppService = groupAppService;
            ObjectMapper = objectMapper;
        }

        public async Task<InstanceVersionDto> GetVersionRemoteAsync(Guid instanceId)
        {
            var instance = await FindInstanceAsync(instanceId);
            // A missing instance, or one with a null or empty Version, gives null rather than a
            // DTO without a version.
            return string.IsNullOrEmpty(instance?.Version) ? null : new InstanceVersionDto { Version = instance.Version };
        }

        public async Task<List<InstanceFielDto>> GetInstanceFieldRemoteAsync(Guid instanceId)
        {
            var fields = await FieldAppService.GetListAllAsync(instanceId);
            // Each field is mapped through the injected object mapper, one result per item,
            // keeping the service's order.
            return fields.Items.Select(x => ObjectMapper.Map<ModelInstanceCustomFieldDto, InstanceFielDto>(x)).ToList();
        }

        public async Task<List<InstanceGroupDto>> GetInstanceGroupRemoteAsync(Guid instanceId)
        {
            var groups = await GroupAppService.GetListAllAsync(instanceId);
            // Groups are copied by hand, five properties each, including ParentId and
            // RootestGroupId, in the order the service returns them.
            return groups.Items.Select(x => new InstanceGroupDto
            {
                Id = x.Id,
                Name = x.Name,
                Sort = x.Sort,
                ParentId = x.ParentId,
                RootestGroupId = x.RootestGroupId
            }).ToList();
        }

        public async Task<List<InstanceGroupDetailDto>> GetInstanceGroupDetailRemoteAsync(Guid groupId)
        {
            var details = await GroupAppService.GetGroupDetailsAsync(groupId);
            // Each detail links a field to a group; only the three ids are copied.
            return details.Items.Select(x => new InstanceGroupDetailDto { Id = x.Id, FieldId = x.FieldId, GroupId = x.GroupId }).ToList();
        }

        public async Task<InstanceUnitValueDto> GetUnitValutByCusRemoteAsync(Guid fieldId)
        {
            var unit = await FieldAppService.GetUnitValueAsync(fieldId);
            // A missing unit value passes through as null instead of an empty DTO.
            if (unit == null)
            {
                return null;
            }
            return new InstanceUnitValueDto
            {
                DataAttrUnitId = unit.DataAttrUnitId,
                MaxLimit = unit.MaxLimit,
                MinLimit = unit.MinLimit,
                IsDefultValue = unit.IsDefultValue
            };
        }

        public async Task<InstanceBIMDto> GetInstanceBIMRemoteAsync(Guid instanceId)
        {
            var instance = await FindInstanceAsync(instanceId);
            // Same rule as the version read: no instance, or a null or empty BIMCode, gives null.
            return string.IsNullOrEmpty(instance?.BIMCode) ? null : new InstanceBIMDto { BIMCode = instance.BIMCode };
        }

        /// <summary>
        /// Null for an unknown instance.
        /// </summary>
        protected async Task<ModelInstanceDto> FindInstanceAsync(Guid instanceId)
        {
            // Only EntityNotFoundException becomes null; any other failure from the instance
            // service propagates to the caller.
            try
            {
                return await InstanceAppService.GetAsync(instanceId);
            }
            catch (EntityNotFoundException)
            {
                return null;
            }
        }
    }
}
