using System;

namespace Jalrinix.AmManager.DataSyncManager
{
    public class BatchSyncInstanceInput
    {
        /// <summary>
        /// The model instance whose derived assets are synchronized.
        /// </summary>
        public Guid InstanceId { get; set; }
    }
}
