using System;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// A custom field was copied. In this namespace, not DisEvnetBus, because its publisher
    /// (AssetPropertyCustomeFieldAppService) imports DataSync only.
    /// </summary>
    [Serializable]
    public class CopyAssetFieldDisEvent
    {
        public Guid OldAssetField { get; set; }

        public Guid NewAssetField { get; set; }

        public Guid? TenantId { get; set; }
    }
}
