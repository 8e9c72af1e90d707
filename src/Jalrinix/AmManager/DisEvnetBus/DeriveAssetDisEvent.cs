using System;
using System.Collections.Generic;

namespace Jalrinix.AmManager.DisEvnetBus
{
    /// <summary>
    /// An asset was derived from a model instance; instance field ids pair with the new asset
    /// field ids by position.
    /// </summary>
    [Serializable]
    public class DeriveAssetDisEvent
    {
        public List<Guid> InstanceFields { get; set; } = new List<Guid>();

        public List<Guid> AssetFields { get; set; } = new List<Guid>();

        public Guid? TenantId { get; set; }
    }
}
