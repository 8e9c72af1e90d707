using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AmManager.WirelessAccessPoint
{
    /// <summary>
    /// 资产无线接入点
    /// </summary>
    public class AssetAP : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid AssetId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Hardware address, upper case without colons: "AABBCCDDEEFF".
        /// </summary>
        public string Bssid { get; set; }
    }
}
