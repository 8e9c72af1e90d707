/*
 * A tenant-scoped aggregate holding a device group's name, stored in AmDeviceGroupStatuses, with a
 * parameterless constructor and one that takes the id.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// 设备状态组
    /// </summary>
    public class DeviceGroupStatus : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string DeviceGroupName { get; set; }

        public DeviceGroupStatus()
        {
        }

        public DeviceGroupStatus(Guid id) : base(id)
        {
        }
    }
}
