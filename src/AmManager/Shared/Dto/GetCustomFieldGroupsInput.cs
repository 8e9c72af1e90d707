using System;

namespace AmManager.Shared.Dto
{
    public class GetCustomFieldGroupsInput
    {
        /// <summary>
        /// The asset whose custom field groups are read.
        /// </summary>
        public Guid DataKey { get; set; }
    }
}
