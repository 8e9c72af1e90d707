using System;

namespace AmManager.BaseData.Dto
{
    public class CustomField
    {
        /// <summary>
        /// A custom field id.
        /// </summary>
        public Guid Field { get; set; }
    }
}
