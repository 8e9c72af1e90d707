using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalrinix.AmManager.AssetReplacement
{
    public interface IAssetReplacementRemindManager
    {
        /// <summary>
        /// Makes an outstanding (未提醒) remind for the asset's property.
        /// </summary>
        Task<AssetReplacementRemind> CreateAsync(Guid assetId, string propertyName, string value, DateTime time);

        /// <summary>
        /// The asset's outstanding reminds of the property.
        /// </summary>
        Task<List<AssetReplacementRemind>> GetRemindingAsync(Guid assetId, string propertyName);

        /// <summary>
        /// Records the work order in a new record linked to the remind; the asset's outstanding
        /// reminds become 已派单.
        /// </summary>
        Task<AssetReplacementRecord> CreateOrderAsync(Guid assetId, Guid remindId, string title, string code, string state, string handler, bool toxic);
    }
}
