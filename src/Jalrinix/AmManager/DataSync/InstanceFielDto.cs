using System;
using AmManager.Shared;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// A model instance's custom field.
    /// </summary>
    public class InstanceFielDto
    {
        public Guid Id { get; set; }

        public Guid? TenantId { get; set; }

        public string Name { get; set; }

        public DataType DataType { get; set; }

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

        /// <summary>
        /// The field of the root model that this field comes from; null for the root's own.
        /// </summary>
        public Guid? RootestFieldId { get; set; }
    }
}
