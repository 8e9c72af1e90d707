/*
 * Provides the inherited CrudAppService endpoints for Position records, plus an extra call that
 * returns all positions mapped to DTOs.
 */
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.DataSync;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;

namespace AmManager.BaseData.App
{ 
    public class PositionAppService : CrudAppService<
      Position,
      PositionDto,
      Guid>
    {
        /// <summary>
        /// Holds the same repository instance that is passed to the base class, and
        /// GetPositionsAsync reads through it directly.
        /// </summary>
        public readonly IRepository<Position, Guid> _positionsRepository;
        public PositionAppService(IRepository<Position, Guid> repository) : base(repository)
        {
            _positionsRepository = repository;
        }

        /// <summary>
        /// 获取位置信息
        /// </summary>
        /// <returns></returns>
        public async Task<List<PositionDto>> GetPositionsAsync()
        {
            // Reads every position in one call without paging, then maps the whole list to
            // PositionDto.
            var positions = await _positionsRepository.GetListAsync();
            return ObjectMapper.Map<List<Position>, List<PositionDto>>(positions);
        }
    }
}
