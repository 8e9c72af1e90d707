/*
 * A device status group with its name and status list. DeviceStatuses starts empty, and each entry
 * carries a DeviceGroupId naming its group.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.BaseData.dto
{
    /// <summary>
    /// 设备状态组, with its statuses.
    /// </summary>
    public class DeviceGroupStatusDto : EntityDto<Guid>
    {
        public string DeviceGroupName { get; set; }

        public List<DeviceStatusDto> DeviceStatuses { get; set; } = new List<DeviceStatusDto>();
    }
}
