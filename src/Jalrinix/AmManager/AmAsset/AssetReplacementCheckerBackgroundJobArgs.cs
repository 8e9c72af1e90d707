using System;

namespace Jalrinix.AmManager.AmAsset
{
    /// <summary>
    /// Args of the job that checks a tenant's assets for coming expiry.
    /// </summary>
    [Serializable]
    public class AssetReplacementCheckerBackgroundJobArgs
    {
        public Guid? TenantId { get; set; }

        public AssetReplacementCheckerBackgroundJobArgs()
        {
        }

        public AssetReplacementCheckerBackgroundJobArgs(Guid? tenantId)
        {
            TenantId = tenantId;
        }
    }
}
