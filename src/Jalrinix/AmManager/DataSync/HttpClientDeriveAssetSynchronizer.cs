/*
 * Extends the instance reader with two reads used for derived assets. One returns the instance's
 * descriptive data as an InstanceDto. The other collects every group detail across all of an
 * instance's field groups. Both reuse the base class: FindInstanceAsync for the instance, and the
 * base group and detail reads for the details.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RootModel.Instance;
using Volo.Abp.ObjectMapping;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// 通过运行模型服务读取实例数据，用于派生资产
    /// </summary>
    public class HttpClientDeriveAssetSynchronizer : HttpClientAssetDataSynchronizer, IDeriveAssetSynchronizer
    {
        public HttpClientDeriveAssetSynchronizer(
            IModelInstanceAppService instanceAppService,
            IModelInstanceCustomeFieldAppService fieldAppService,
            IModelInstanceCustomFieldGroupAppService groupAppService,
            IObjectMapper objectMapper)
            : base(instanceAppService, fieldAppService, groupAppService, objectMapper)
        {
        }

        public async Task<InstanceDto> GetInstanceRemoteAsync(Guid instanceId)
        {
            var instance = await FindInstanceAsync(instanceId);
            if (instance == null)
            {
                return null;
            }
            // Copied field by field, so any property added to InstanceDto must also be set here or
            // it stays at its default.
            return new InstanceDto
            {
                Id = instance.Id,
                Name = instance.Name,
                LbmId = instance.LbmId,
                Description = instance.Description,
                Specification = instance.Specification,
                Image = instance.Image,
                Image1 = instance.Image1,
                Image2 = instance.Image2,
                Image3 = instance.Image3,
                SystemType = instance.SystemType,
                SystemTypeName = instance.SystemTypeName
            };
        }

        public async Task<List<InstanceGroupDetailDto>> GetInstanceGroupDetailOfIncludRemoteAsync(Guid instanceId)
        {
            var details = new List<InstanceGroupDetailDto>();
            // One call lists the groups, then one detail call is made per group and awaited in
            // turn. Three groups make four calls, and the details come back concatenated in group
            // order. An instance with no groups gives an empty list.
            foreach (var group in await GetInstanceGroupRemoteAsync(instanceId))
            {
                details.AddRange(await GetInstanceGroupDetailRemoteAsync(group.Id));
            }
            return details;
        }
    }
}
