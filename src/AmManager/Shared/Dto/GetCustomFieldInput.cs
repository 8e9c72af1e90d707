using System;

namespace AmManager.Shared.Dto
{
    public class GetCustomFieldInput
    {
        /// <summary>
        /// The asset whose custom fields are read.
        /// </summary>
        public Guid DataKey { get; set; }
    }
}
