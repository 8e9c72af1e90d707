using System;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// Sets when a replacement order's work (the stop) starts.
    /// </summary>
    public class SetOrderExecTimeDto
    {
        /// <summary>
        /// The replacement record.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The work order's code.
        /// </summary>
        public string Code { get; set; }

        public DateTime? PlanStartTime { get; set; }

        public string Remark { get; set; }
    }
}
