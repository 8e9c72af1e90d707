using System;
using System.Threading.Tasks;

namespace Jalrinix.AmManager.AmAsset
{
    public interface IAssetManager
    {
        /// <summary>
        /// A replaced asset starts a new life: EnableDate now, ExpireDate now plus ValidOfMonth
        /// months.
        /// </summary>
        Task ResetAssetPropertityAsync(Guid assetId);
    }
}
