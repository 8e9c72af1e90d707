/*
 * Sync result codes, where Success, zero, is the only value defined.
 */
namespace Jalrinix.AmManager.DataSync
{
    public enum AssetSyncResult
    {
        Success = 0
    }
}
