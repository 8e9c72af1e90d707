using System;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// Links an instance field to an instance group.
    /// </summary>
    public class InstanceGroupDetailDto
    {
        public Guid Id { get; set; }

        public Guid FieldId { get; set; }

        public Guid GroupId { get; set; }
    }
}
