/*
 * Carries a camera's Guid id, the Guid of the asset it belongs to, its name and its URL.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.Cameras.Dtos
{
    /// <summary>
    /// 资产摄像头
    /// </summary>
    public class AssetCameraDto : EntityDto<Guid>
    {
        public Guid AssetId { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }
    }
}
