using System;

namespace AmManager.Shared.Dto
{
    public class FieldInputId
    {
        /// <summary>
        /// A custom field id.
        /// </summary>
        public Guid Field { get; set; }
    }
}
