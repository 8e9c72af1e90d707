/*
 * A tenant-scoped aggregate holding only a grid name, stored in the AmGrids table.
 */
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// 空间网格
    /// </summary>
    public class Grid : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string Name { get; set; }
    }
}
