using System;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// Background job args: derive Count assets from a model instance.
    /// </summary>
    [Serializable]
    public class DeriveAssetJob
    {
        /// <summary>
        /// Who is notified when the assets are derived.
        /// </summary>
        public Guid? UserId { get; set; }

        public Guid? TenantId { get; set; }

        public string SynchronizerName { get; set; }

        public Guid InstanceId { get; set; }

        public Guid DeviceGroupId { get; set; }

        public Guid DeviceStatuId { get; set; }

        public int Count { get; set; }

        public Guid? PositionId { get; set; }

        public Guid? Department { get; set; }

        public Guid? GridId { get; set; }
    }
}
