using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// Reads a model instance for synchronizing the assets derived from it.
    /// </summary>
    public interface IAssetDataSynchronizer
    {
        /// <summary>
        /// Null when the instance has no version.
        /// </summary>
        Task<InstanceVersionDto> GetVersionRemoteAsync(Guid instanceId);

        Task<List<InstanceFielDto>> GetInstanceFieldRemoteAsync(Guid instanceId);

        Task<List<InstanceGroupDto>> GetInstanceGroupRemoteAsync(Guid instanceId);

        /// <summary>
        /// The field links of one instance group.
        /// </summary>
        Task<List<InstanceGroupDetailDto>> GetInstanceGroupDetailRemoteAsync(Guid groupId);

        /// <summary>
        /// Null when the field has no unit values.
        /// </summary>
        Task<InstanceUnitValueDto> GetUnitValutByCusRemoteAsync(Guid fieldId);

        /// <summary>
        /// Null when the instance has no BIM code.
        /// </summary>
        Task<InstanceBIMDto> GetInstanceBIMRemoteAsync(Guid instanceId);
    }
}
