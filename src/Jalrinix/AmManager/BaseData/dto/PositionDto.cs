/*
 * Transfer shape of a position: its Guid id from EntityDto and its name.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.BaseData.dto
{
    /// <summary>
    /// 空间位置
    /// </summary>
    public class PositionDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }
}
