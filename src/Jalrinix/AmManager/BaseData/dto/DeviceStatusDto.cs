/*
 * A single device status: its name and the DeviceGroupId of the group it belongs to.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.BaseData.dto
{
    /// <summary>
    /// 设备状态
    /// </summary>
    public class DeviceStatusDto : EntityDto<Guid>
    {
        public string Name { get; set; }

        public Guid DeviceGroupId { get; set; }
    }
}
