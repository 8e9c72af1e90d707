// Stand-in for the RootModel instance services (not available here): read "modelInstances", "instanceFields", "unitValues", "instanceGroups" and "groupDetails" from stubs/services.json.
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.StandIns;
using RootModel.Instance.Dto;
using RootModel.Instance.Dto.Field;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;

namespace RootModel.Instance
{
    public interface IModelInstanceAppService
    {
        /// <summary>Throws <see cref="EntityNotFoundException"/> for an unknown id.</summary>
        Task<ModelInstanceDto> GetAsync(Guid id);
    }

    public interface IModelInstanceCustomeFieldAppService
    {
        /// <summary>The instance's fields by Sort; empty for an unknown instance.</summary>
        Task<ListResultDto<ModelInstanceCustomFieldDto>> GetListAllAsync(Guid instanceId);

        /// <summary>Null when the field has no unit values.</summary>
        Task<ModelInstanceFieldUnitValueDto> GetUnitValueAsync(Guid fieldId);
    }

    public interface IModelInstanceCustomFieldGroupAppService
    {
        /// <summary>The instance's groups by Sort; empty for an unknown instance.</summary>
        Task<ListResultDto<ModelInstanceCustomFieldGroupDto>> GetListAllAsync(Guid instanceId);

        Task<ListResultDto<ModelInstanceCustomFieldGroupDetailDto>> GetGroupDetailsAsync(Guid groupId);
    }

    public class StandInModelInstanceAppService : IModelInstanceAppService, ITransientDependency
    {
        private readonly StandInData _data;

        public StandInModelInstanceAppService(StandInData data)
        {
            _data = data;
        }

        public Task<ModelInstanceDto> GetAsync(Guid id)
        {
            var instance = _data.GetList<ModelInstanceDto>("modelInstances").FirstOrDefault(x => x.Id == id);
            if (instance == null)
            {
                throw new EntityNotFoundException(typeof(ModelInstanceDto), id);
            }
            return Task.FromResult(instance);
        }
    }

    public class StandInModelInstanceCustomeFieldAppService : IModelInstanceCustomeFieldAppService, ITransientDependency
    {
        private readonly StandInData _data;
        private readonly Volo.Abp.MultiTenancy.ICurrentTenant _currentTenant;

        public StandInModelInstanceCustomeFieldAppService(StandInData data, Volo.Abp.MultiTenancy.ICurrentTenant currentTenant)
        {
            _data = data;
            _currentTenant = currentTenant;
        }

        public Task<ListResultDto<ModelInstanceCustomFieldDto>> GetListAllAsync(Guid instanceId)
        {
            var fields = _data.GetList<FieldRecord>("instanceFields")
                .Where(x => x.InstanceId == instanceId)
                .OrderBy(x => x.Sort)
                .Select(x => x.ToDto(_currentTenant.Id))
                .ToList();
            return Task.FromResult(new ListResultDto<ModelInstanceCustomFieldDto>(fields));
        }

        public Task<ModelInstanceFieldUnitValueDto> GetUnitValueAsync(Guid fieldId)
        {
            return Task.FromResult(_data.GetList<ModelInstanceFieldUnitValueDto>("unitValues").FirstOrDefault(x => x.FieldId == fieldId));
        }

        /// <summary>A stored field row also names its instance.</summary>
        private class FieldRecord : ModelInstanceCustomFieldDto
        {
            public Guid InstanceId { get; set; }

            /// <summary>A record without a tenant belongs to the calling tenant, as the instance service answers it.</summary>
            public ModelInstanceCustomFieldDto ToDto(Guid? currentTenantId)
            {
                return new ModelInstanceCustomFieldDto
                {
                    Id = Id, TenantId = TenantId ?? currentTenantId, Name = Name, DataType = DataType, ListValue = ListValue,
                    ListCategory = ListCategory, BaseType = BaseType, Unit = Unit, Sort = Sort,
                    CommonDataId = CommonDataId, Description = Description, DeviceStatuId = DeviceStatuId,
                    DeviceGroupId = DeviceGroupId, Validation = Validation, Editabled = Editabled,
                    Value = Value, RootestFieldId = RootestFieldId
                };
            }
        }
    }

    public class StandInModelInstanceCustomFieldGroupAppService : IModelInstanceCustomFieldGroupAppService, ITransientDependency
    {
        private readonly StandInData _data;

        public StandInModelInstanceCustomFieldGroupAppService(StandInData data)
        {
            _data = data;
        }

        public Task<ListResultDto<ModelInstanceCustomFieldGroupDto>> GetListAllAsync(Guid instanceId)
        {
            var groups = _data.GetList<GroupRecord>("instanceGroups")
                .Where(x => x.InstanceId == instanceId)
                .OrderBy(x => x.Sort)
                .Select(x => new ModelInstanceCustomFieldGroupDto { Id = x.Id, Name = x.Name, Sort = x.Sort, ParentId = x.ParentId, RootestGroupId = x.RootestGroupId })
                .ToList();
            return Task.FromResult(new ListResultDto<ModelInstanceCustomFieldGroupDto>(groups));
        }

        public Task<ListResultDto<ModelInstanceCustomFieldGroupDetailDto>> GetGroupDetailsAsync(Guid groupId)
        {
            var details = _data.GetList<ModelInstanceCustomFieldGroupDetailDto>("groupDetails")
                .Where(x => x.GroupId == groupId)
                .ToList();
            return Task.FromResult(new ListResultDto<ModelInstanceCustomFieldGroupDetailDto>(details));
        }

        /// <summary>A stored group row also names its instance.</summary>
        private class GroupRecord : ModelInstanceCustomFieldGroupDto
        {
            public Guid InstanceId { get; set; }
        }
    }
}
