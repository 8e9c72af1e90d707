using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// Filters apply to the remind's asset.
    /// </summary>
    public class GetAssetReplacementRemindInput : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public string ParentCode { get; set; }

        public DateTime? ExpireDateMax { get; set; }

        public DateTime? ExpireDateMin { get; set; }

        /// <summary>
        /// Least number of outstanding reminds an asset must have; 0 takes the tenant setting.
        /// </summary>
        public int RemindCount { get; set; }
    }
}
