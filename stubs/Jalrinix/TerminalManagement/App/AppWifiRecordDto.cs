// Stand-in for the Jalrinix.TerminalManagement contracts (not available here): one sighting of a Wi-Fi access point by a terminal.
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.TerminalManagement.App
{
    public class AppWifiRecordDto : EntityDto<Guid>
    {
        public string Imei { get; set; }

        public string Bssid { get; set; }

        public string Ssid { get; set; }

        public int Rssi { get; set; }

        public DateTime RecordTime { get; set; }
    }
}
