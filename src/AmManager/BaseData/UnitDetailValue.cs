/*
 * Entity keyed by its own Guid that stores limits, a unit id and a default flag for one
 * AssetCustomField, linked through CustomFieldId. It carries no tenant or audit fields.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace AmManager.BaseData
{
    /// <summary>
    /// 数据质量明细：a numeric field's limits and unit.
    /// </summary>
    public class UnitDetailValue : AggregateRoot<Guid>
    {
        public Guid CustomFieldId { get; set; }

        public Guid? DataAttrUnitId { get; set; }

        public double? MaxLimit { get; set; }

        public double? MinLimit { get; set; }

        public bool? IsDefultValue { get; set; }

        public UnitDetailValue()
        {
        }

        public UnitDetailValue(Guid id) : base(id)
        {
        }
    }
}
