using System;

namespace Am.AssetProperty.Dto
{
    /// <summary>
    /// File ids of an asset's images; an empty one leaves that image as it is.
    /// </summary>
    public class UploadAssetImageInput
    {
        public Guid AssetId { get; set; }

        public string Image { get; set; }

        public string Image1 { get; set; }

        public string Image2 { get; set; }

        public string Image3 { get; set; }
    }
}
