/*
 * Exposes the standard create, read, update and delete endpoints for Grid records inherited from
 * CrudAppService, plus one call that returns every grid as DTOs.
 */
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.DataSync;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace AmManager.BaseData.App
{ 
    public class GridAppService : CrudAppService<
      Grid,
      GridDto,
      Guid>
    {
        private readonly IRepository<Grid, Guid> _gridRepository;
        public GridAppService(IRepository<Grid, Guid> repository) : base(repository)
        {
            _gridRepository = repository;
        }

        /// <summary>
        /// 获取区域信息
        /// </summary>
        /// <returns></returns>
        public async Task<List<GridDto>> GetGridsAsync()
        {
            // Loads all grids with no paging or filtering, unlike the inherited paged list.
            var grids = await _gridRepository.GetListAsync();
            return ObjectMapper.Map<List<Grid>, List<GridDto>>(grids);
        }
    }
}
