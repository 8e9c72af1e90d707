using System;
using System.Collections.Generic;
using Volo.Abp;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// Names the synchronizer types that <see cref="AssetDataSyncManager"/> resolves.
    /// </summary>
    public class AssetDataSynchronizerOptions
    {
        private readonly Dictionary<string, Type> _synchronizers = new Dictionary<string, Type>();

        public string DefaultSynchronizerName { get; private set; }

        public void SetDefaultSynchronizer(string name, Type type)
        {
            Set(name, type);
            DefaultSynchronizerName = name;
        }

        public void Set(string name, Type type)
        {
            _synchronizers[name] = type;
        }

        /// <summary>
        /// The type registered under the name, or the default's type for a null or empty name.
        /// </summary>
        public Type Get(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = DefaultSynchronizerName;
            }
            if (name != null && _synchronizers.TryGetValue(name, out var type))
            {
                return type;
            }
            throw new AbpException($"No asset data synchronizer is registered under the name '{name}'.");
        }
    }
}
