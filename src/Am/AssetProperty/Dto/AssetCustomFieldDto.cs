using System;
using AmManager.BaseData.Dto;
using AmManager.Shared;
using Volo.Abp.Application.Dtos;

namespace Am.AssetProperty.Dto
{
    /// <summary>
    /// An asset's custom field (also the create and update input).
    /// </summary>
    public class AssetCustomFieldDto : EntityDto<Guid>
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public DataType DataType { get; set; }

        public string ListValue { get; set; }

        public string ListCategory { get; set; }

        public int BaseType { get; set; }

        /// <summary>
        /// The unit (base data id); see UnitName.
        /// </summary>
        public Guid? Unit { get; set; }

        public int Sort { get; set; }

        public Guid? CommonDataId { get; set; }

        public string Description { get; set; }

        public Guid? DeviceGroupId { get; set; }

        public Guid? DeviceStatuId { get; set; }

        public string Validation { get; set; }

        public bool Editabled { get; set; }

        public bool IsBanSync { get; set; }

        public string Value { get; set; }

        public Guid? InstanceCustomFieldId { get; set; }

        public Guid? RootestFieldId { get; set; }

        /// <summary>
        /// Filled for number fields.
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// Filled for number fields.
        /// </summary>
        public UnitDetailValueDto UnitDetailValue { get; set; }

        /// <summary>
        /// Filled for collected fields.
        /// </summary>
        public CollectDataDto CollectDataDto { get; set; }
    }
}
