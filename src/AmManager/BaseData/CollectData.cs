using System;
using Volo.Abp.Domain.Entities;

namespace AmManager.BaseData
{
    /// <summary>
    /// 采集数据：links a field (its id as text) to a collection tag.
    /// </summary>
    public class CollectData : AggregateRoot<Guid>
    {
        public string FieldCode { get; set; }

        public string CommonTag { get; set; }

        public CollectData()
        {
        }

        public CollectData(Guid id) : base(id)
        {
        }
    }
}
