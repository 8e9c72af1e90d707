using System;
using System.Collections.Generic;

namespace Jalrinix.AmManager.DisEvnetBus
{
    /// <summary>
    /// An asset was copied; the copied fields' ids pair with the new fields' ids by position.
    /// </summary>
    [Serializable]
    public class CopyAssetDisEvent
    {
        public List<Guid> OldAssetFields { get; set; } = new List<Guid>();

        public List<Guid> NewAssetFields { get; set; } = new List<Guid>();

        public Guid? TenantId { get; set; }
    }
}
