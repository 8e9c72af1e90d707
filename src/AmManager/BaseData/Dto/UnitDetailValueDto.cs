/*
 * DTO that matches UnitDetailValue member for member, with CustomFieldId naming the custom field
 * and nullable limits and unit.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace AmManager.BaseData.Dto
{
    /// <summary>
    /// A number field's limits and unit.
    /// </summary>
    public class UnitDetailValueDto : EntityDto<Guid>
    {
        public Guid CustomFieldId { get; set; }

        public Guid? DataAttrUnitId { get; set; }

        public double? MaxLimit { get; set; }

        public double? MinLimit { get; set; }

        public bool? IsDefultValue { get; set; }
    }
}
