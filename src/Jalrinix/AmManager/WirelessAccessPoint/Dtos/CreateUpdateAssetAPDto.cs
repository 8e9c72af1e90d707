using System;

namespace Jalrinix.AmManager.WirelessAccessPoint.Dtos
{
    public class CreateUpdateAssetAPDto
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Hardware address, upper case without colons: "AABBCCDDEEFF".
        /// </summary>
        public string Bssid { get; set; }
    }
}
