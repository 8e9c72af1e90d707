using System;

namespace Jalrinix.AmManager.BaseData.dto
{
    public class DeviceGroupStatusinput
    {
        /// <summary>
        /// The group to rename; null creates a group.
        /// </summary>
        public Guid? DeviceGroupId { get; set; }

        public string DeviceGroupName { get; set; }
    }
}
