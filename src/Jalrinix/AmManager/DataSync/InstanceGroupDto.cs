using System;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// A model instance's custom field group.
    /// </summary>
    public class InstanceGroupDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int Sort { get; set; }

        public Guid? ParentId { get; set; }

        public Guid? RootestGroupId { get; set; }
    }
}
