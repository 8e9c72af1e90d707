using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.WirelessAccessPoint.Dtos
{
    /// <summary>
    /// 资产无线接入点
    /// </summary>
    public class AssetAPDto : EntityDto<Guid>
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Hardware address, upper case without colons.
        /// </summary>
        public string Bssid { get; set; }
    }
}
