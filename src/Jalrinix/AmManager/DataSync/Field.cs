using System;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// An asset field touched by a synchronization, with its sync ban.
    /// </summary>
    [Serializable]
    public class Field
    {
        public Guid AssetField { get; set; }

        public bool IsBanSyn { get; set; }
    }
}
