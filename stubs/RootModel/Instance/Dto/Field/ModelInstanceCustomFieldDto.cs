// Stand-in for the RootModel instance-field contracts (not available here): a model instance's custom field, mapped member by member to the module's InstanceFielDto.
using System;

namespace RootModel.Instance.Dto.Field
{
    /// <summary>Same names and values as the module's AmManager.Shared.DataType, which AutoMapper maps by name.</summary>
    public enum FieldDataType
    {
        Number = 0,
        Collect = 1,
        列表选择 = 2,
        固定样式 = 3
    }

    public class ModelInstanceCustomFieldDto
    {
        public Guid Id { get; set; }

        public Guid? TenantId { get; set; }

        public string Name { get; set; }

        public FieldDataType DataType { get; set; }

        public string ListValue { get; set; }

        public string ListCategory { get; set; }

        public int BaseType { get; set; }

        public Guid? Unit { get; set; }

        public int Sort { get; set; }

        public Guid? CommonDataId { get; set; }

        public string Description { get; set; }

        public Guid? DeviceStatuId { get; set; }

        public Guid? DeviceGroupId { get; set; }

        public string Validation { get; set; }

        public bool Editabled { get; set; }

        public string Value { get; set; }

        public Guid? RootestFieldId { get; set; }
    }

    /// <summary>A numeric field's limits and unit.</summary>
    public class ModelInstanceFieldUnitValueDto
    {
        public Guid FieldId { get; set; }

        public Guid? DataAttrUnitId { get; set; }

        public double? MaxLimit { get; set; }

        public double? MinLimit { get; set; }

        public bool? IsDefultValue { get; set; }
    }
}
