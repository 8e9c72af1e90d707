using System.Collections.Generic;
using AM.AssetManager;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// Query result: an asset with its reminds.
    /// </summary>
    public class AssetWithReplacementRemind
    {
        public Asset Asset { get; set; }

        public List<AssetReplacementRemind> Reminds { get; set; } = new List<AssetReplacementRemind>();
    }
}
