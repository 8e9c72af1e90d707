using System;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// An instance field's limits and unit.
    /// </summary>
    public class InstanceUnitValueDto
    {
        public Guid? DataAttrUnitId { get; set; }

        public double? MaxLimit { get; set; }

        public double? MinLimit { get; set; }

        public bool? IsDefultValue { get; set; }
    }
}
