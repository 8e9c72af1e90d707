using System;
using System.Collections.Generic;
using Jalrinix.AmManager.DataSync;

namespace Jalrinix.AmManager.DisEvnetBus
{
    /// <summary>
    /// An asset's fields were synchronized from its model instance.
    /// </summary>
    [Serializable]
    public class SyncAssetDisEvent
    {
        public List<Guid> InstanceFields { get; set; } = new List<Guid>();

        public List<Field> AssetFields { get; set; } = new List<Field>();

        public Guid? TenantId { get; set; }
    }
}
