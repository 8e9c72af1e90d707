using System;

namespace Jalrinix.AmManager.DataSyncManager
{
    /// <summary>
    /// Derives Count assets from a model instance and places them.
    /// </summary>
    public class SyncInstanceOfAssetInput
    {
        public Guid InstanceId { get; set; }

        public Guid DeviceGroupId { get; set; }

        public Guid DeviceStatuId { get; set; }

        public int Count { get; set; }

        public Guid? PositionId { get; set; }

        public Guid? Department { get; set; }

        public Guid? GridId { get; set; }
    }
}
