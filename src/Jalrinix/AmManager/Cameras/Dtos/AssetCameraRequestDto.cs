using System;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.Cameras.Dtos
{
    public class AssetCameraRequestDto : PagedAndSortedResultRequestDto
    {
        /// <summary>
        /// The asset whose cameras are listed; null lists every camera.
        /// </summary>
        public Guid? AssetId { get; set; }
    }
}
