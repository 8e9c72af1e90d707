/*
 * Input that names one device status group by its DeviceGroupId.
 */
using System;

namespace Jalrinix.AmManager.BaseData.dto
{
    public class DeviceGroupIdInut
    {
        public Guid DeviceGroupId { get; set; }
    }
}
