using System;

namespace Jalrinix.AmManager.DataSyncManager
{
    public class SyncInstanceInput
    {
        /// <summary>
        /// The asset to synchronize again from its model instance.
        /// </summary>
        public Guid AssetId { get; set; }
    }
}
