using System;

namespace Am.AssetProperty.Dto
{
    public class SearchAssetProperty
    {
        /// <summary>
        /// Text in the name or code.
        /// </summary>
        public string SearchLike { get; set; }

        public Guid? PositionId { get; set; }

        public Guid? DepartmentId { get; set; }

        public Guid? LbmId { get; set; }

        public Guid? GridId { get; set; }

        public bool? Crucial { get; set; }

        public Guid? DeviceStatuId { get; set; }

        /// <summary>
        /// Dynamic LINQ ordering; Code when empty.
        /// </summary>
        public string Sorting { get; set; }

        public int SkipCount { get; set; }

        public int MaxCount { get; set; } = 10;
    }
}
