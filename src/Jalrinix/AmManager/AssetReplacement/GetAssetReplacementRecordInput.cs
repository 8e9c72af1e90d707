/*
 * Paged and sorted query input for GetListAsync on replacement records. Tags starts as an empty
 * list rather than null, and ExpireDateMin and ExpireDateMax bound a date range.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// Filters apply to the record's asset, except State.
    /// </summary>
    public class GetAssetReplacementRecordInput : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public string ParentCode { get; set; }

        public DateTime? ExpireDateMax { get; set; }

        public DateTime? ExpireDateMin { get; set; }

        public AssetReplacementRecordState? State { get; set; }
    }
}
