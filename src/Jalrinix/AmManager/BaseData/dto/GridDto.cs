/*
 * Transfer shape of a grid: its Guid id from EntityDto and its name.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.BaseData.dto
{
    /// <summary>
    /// 空间网格
    /// </summary>
    public class GridDto : EntityDto<Guid>
    {
        public string Name { get; set; }
    }
}
