/*
 * Manages device statuses and the groups they belong to, linked through DeviceGroupId. The CRUD
 * base class covers single statuses. The added methods create or rename groups, delete a group
 * only when no status still points to it, list every group with its statuses, and list the
 * statuses of one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.DataSync;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Threading;

namespace Jalrinix.AmManager.BaseData
{
    /// <summary>
    /// 设备状态管理
    /// </summary>
    [Authorize]
    public class EquipRuningStatuService : CrudAppService<DeviceStatus, DeviceStatusDto, Guid>
    {
        public readonly IRepository<DeviceGroupStatus, Guid> _deviceGroupStatusesRepository;
        public readonly IRepository<DeviceStatus, Guid> _deviceStatusesRepository;
        public EquipRuningStatuService(IRepository<DeviceStatus, Guid> repository, IRepository<DeviceGroupStatus, Guid> deviceGroupStatusesRepository) : base(repository)
        {
            // The repository handed to the base class is also kept here under its own name for the
            // group queries below.
            this._deviceStatusesRepository = repository;
            this._deviceGroupStatusesRepository = deviceGroupStatusesRepository;
        }

        /// <summary>
        /// 新增或修改设备状态组（传入设备状态组Id时修改名称）
        /// </summary>
        /// <param name="input"></param>
        public async Task CreateDeviceGroupStatuAsync(DeviceGroupStatusinput input)
        {
            // A group id makes the call a rename that changes only DeviceGroupName. Without an id,
            // a new group is inserted with a fresh Guid and the current tenant's id.
            if (input.DeviceGroupId != null)
            {
                // An unknown id throws the entity-not-found error.
                var data = await this._deviceGroupStatusesRepository.GetAsync(input.DeviceGroupId.Value);
                data.DeviceGroupName = input.DeviceGroupName;
                await this._deviceGroupStatusesRepository.UpdateAsync(data);
            }
            else
            {
                await this._deviceGroupStatusesRepository.InsertAsync(new DeviceGroupStatus(GuidGenerator.Create())
                {
                    DeviceGroupName = input.DeviceGroupName,
                    TenantId = CurrentTenant.Id
                });
            }

        }
        /// <summary>
        /// 根据设备状态组Id 删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task DeleteDeviceGroupStatuAsync(DeviceGroupIdInut input)
        {
           // A group that still has even one status is refused with a friendly error before any
           // delete. An id with no group deletes nothing.
           if((await this._deviceStatusesRepository.GetQueryableAsync()).Any(m => m.DeviceGroupId == input.DeviceGroupId))
            {
                throw new UserFriendlyException("存在设备状态数据，无法删除");
            }
            await this._deviceGroupStatusesRepository.DeleteAsync(m=>m.Id==input.DeviceGroupId);
        }
        /// <summary>
        /// 获取所有数据
        /// </summary>
        /// <returns></returns>
        public async Task<List<DeviceGroupStatusDto>> GetDeviceGroupStatuAsync()
        {
            List<DeviceGroupStatusDto> result = new List<DeviceGroupStatusDto>();
            // Each group runs its own status query, so N groups cost N + 1 queries. A group with
            // no statuses gets an empty list.
            foreach (var item in await _deviceGroupStatusesRepository.GetListAsync())
            {
                var dto = ObjectMapper.Map<DeviceGroupStatus, DeviceGroupStatusDto>(item);
                dto.DeviceStatuses = ObjectMapper.Map<List<DeviceStatus>, List<DeviceStatusDto>>((await this._deviceStatusesRepository.GetQueryableAsync())
                    .Where(m => m.DeviceGroupId == item.Id).ToList());
                result.Add(dto);
            }
            return result;
        }

        /// <summary>
        /// 根据设备状态组Id 获取设备状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public  List<DeviceStatusDto> GetDeviceStatusByGroupId(DeviceGroupIdInut input)
        {
            // Blocks on fetching the queryable through AsyncHelper.RunSync, then filters by group
            // id. An unknown or null id returns an empty list.
            List<DeviceStatus> data = AsyncHelper.RunSync(() => this._deviceStatusesRepository.GetQueryableAsync()).Where(m => m.DeviceGroupId == input.DeviceGroupId).ToList();
            return ObjectMapper.Map<List<DeviceStatus>, List<DeviceStatusDto>>(data);
        }

    }
}
