using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// Reads a model instance for deriving new assets from it.
    /// </summary>
    public interface IDeriveAssetSynchronizer
    {
        Task<InstanceDto> GetInstanceRemoteAsync(Guid instanceId);

        Task<InstanceVersionDto> GetVersionRemoteAsync(Guid instanceId);

        Task<List<InstanceFielDto>> GetInstanceFieldRemoteAsync(Guid instanceId);

        Task<List<InstanceGroupDto>> GetInstanceGroupRemoteAsync(Guid instanceId);

        /// <summary>
        /// The field links of every group of the instance.
        /// </summary>
        Task<List<InstanceGroupDetailDto>> GetInstanceGroupDetailOfIncludRemoteAsync(Guid instanceId);

        /// <summary>
        /// Null when the field has no unit values.
        /// </summary>
        Task<InstanceUnitValueDto> GetUnitValutByCusRemoteAsync(Guid fieldId);
    }
}
