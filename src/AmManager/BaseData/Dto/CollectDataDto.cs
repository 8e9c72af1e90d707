using System;
using Volo.Abp.Application.Dtos;

namespace AmManager.BaseData.Dto
{
    /// <summary>
    /// A collected data point: the custom field (its id as text) and the collector's tag.
    /// </summary>
    public class CollectDataDto : EntityDto<Guid>
    {
        public string FieldCode { get; set; }

        public string CommonTag { get; set; }
    }
}
