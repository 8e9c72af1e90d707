using System;

namespace Am.AssetProperty.Dto
{
    public class ChangeFieldSortInput
    {
        /// <summary>
        /// The custom field to move.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Its new place (1 is first).
        /// </summary>
        public int SortNum { get; set; }
    }
}
