using System;

namespace AmManager.Shared.Dto
{
    public class GetFieldsInput
    {
        /// <summary>
        /// The asset whose custom fields are read.
        /// </summary>
        public Guid DataKey { get; set; }

        public DataType? DataType { get; set; }

        /// <summary>
        /// Only true filters (fields banned from sync).
        /// </summary>
        public bool? IsBanSync { get; set; }

        /// <summary>
        /// Text in the field name.
        /// </summary>
        public string Keyword { get; set; }
    }
}
