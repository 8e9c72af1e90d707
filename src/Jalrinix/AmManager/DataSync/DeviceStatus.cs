/*
 * A tenant-scoped aggregate naming one device status and pointing at its group through
 * DeviceGroupId, stored in AmDeviceStatuses.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// 设备状态
    /// </summary>
    public class DeviceStatus : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string Name { get; set; }

        public Guid DeviceGroupId { get; set; }
    }
}
