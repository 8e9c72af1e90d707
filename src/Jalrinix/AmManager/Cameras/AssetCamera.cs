using System;
using Volo.Abp.Domain.Entities;

namespace Jalrinix.AmManager.Cameras
{
    /// <summary>
    /// 资产摄像头. Not IMultiTenant: AssetCameraCreateDto maps onto every member but Id.
    /// </summary>
    public class AssetCamera : AggregateRoot<Guid>
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }
    }
}
