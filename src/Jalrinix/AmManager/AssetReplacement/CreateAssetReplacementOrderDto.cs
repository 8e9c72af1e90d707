using System;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// The work order made for an asset's remind.
    /// </summary>
    public class CreateAssetReplacementOrderDto
    {
        public Guid AssetId { get; set; }

        public Guid RemindId { get; set; }

        public string OrderTitle { get; set; }

        public string OrderCode { get; set; }

        public string OrderState { get; set; }

        /// <summary>
        /// The handling user's id.
        /// </summary>
        public Guid OrderHandler { get; set; }

        public bool Toxic { get; set; }
    }
}
