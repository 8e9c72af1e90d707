/*
 * A tenant-scoped aggregate holding only a position name, stored in the AmPositions table.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// 空间位置
    /// </summary>
    public class Position : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string Name { get; set; }
    }
}
