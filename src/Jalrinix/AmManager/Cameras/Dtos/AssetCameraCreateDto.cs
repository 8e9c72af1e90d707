using System;

namespace Jalrinix.AmManager.Cameras.Dtos
{
    /// <summary>
    /// Create and update input; it carries every member of AssetCamera but Id.
    /// </summary>
    public class AssetCameraCreateDto
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }
    }
}
