using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.AmManager.AmAsset
{
    public class GetAssetsInput : PagedAndSortedResultRequestDto
    {
        /// <summary>
        /// Text in the name or code.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Tags the asset must all have; never null.
        /// </summary>
        public List<string> Tags
        {
            get { return _tags; }
            set { _tags = value ?? new List<string>(); }
        }
        private List<string> _tags = new List<string>();

        public string ParentCode { get; set; }

        public bool? Crucial { get; set; }

        public DateTime? ExpireDateMax { get; set; }

        public DateTime? ExpireDateMin { get; set; }

        public Guid? LbmId { get; set; }
    }
}
