using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.WirelessAccessPoint.Dtos
{
    /// <summary>
    /// A terminal's sighting of an access point (the terminal service's AppWifiRecordDto, whose
    /// members all map here) with the registered access point, if any.
    /// </summary>
    public class AssetAPRecordDto : EntityDto<Guid>
    {
        public string Imei { get; set; }

        public string Bssid { get; set; }

        public string Ssid { get; set; }

        public int Rssi { get; set; }

        public DateTime RecordTime { get; set; }

        public AssetAPDto AssetAP { get; set; }
    }
}
