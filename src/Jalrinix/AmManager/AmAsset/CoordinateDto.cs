using System;

namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// An asset's position on the map; the asset is found by code, else by id.
    /// </summary>
    public class CoordinateDto
    {
        public string AssetCode { get; set; }

        public Guid? AssetId { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }
    }
}
