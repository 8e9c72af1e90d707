// Stand-in for Volo.Abp.Caching (not served): a typed cache over the in-memory IDistributedCache, items kept
// as JSON. Members with non-public setters (an entity's Id, its Tags) are written and read back too.
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;

namespace Volo.Abp.Caching
{
    /// <summary>
    /// GetOrAdd and GetOrAddAsync read through Get and call the factory only on a miss; a null from
    /// the factory is returned but not stored, so the factory is asked again next time.
    /// NormalizeKey prefixes every key with the item type.
    /// </summary>
    public interface IDistributedCache<TCacheItem> where TCacheItem : class
    {
        TCacheItem Get(string key);

        TCacheItem GetOrAdd(string key, Func<TCacheItem> factory, Func<DistributedCacheEntryOptions> optionsFactory = null);

        Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions> optionsFactory = null);

        Task RemoveAsync(string key);
    }

    public class DistributedCache<TCacheItem> : IDistributedCache<TCacheItem> where TCacheItem : class
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { IncludeNonPublicSetters } }
        };

        private readonly IDistributedCache _cache;

        public DistributedCache(IDistributedCache cache)
        {
            _cache = cache;
        }

        public TCacheItem Get(string key)
        {
            var bytes = _cache.Get(NormalizeKey(key));
            return bytes == null ? null : JsonSerializer.Deserialize<TCacheItem>(bytes, JsonOptions);
        }

        public TCacheItem GetOrAdd(string key, Func<TCacheItem> factory, Func<DistributedCacheEntryOptions> optionsFactory = null)
        {
            var value = Get(key);
            if (value == null)
            {
                value = factory();
                if (value != null)
                {
                    _cache.Set(NormalizeKey(key), JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions), optionsFactory?.Invoke() ?? new DistributedCacheEntryOptions());
                }
            }
            return value;
        }

        public async Task<TCacheItem> GetOrAddAsync(string key, Func<Task<TCacheItem>> factory, Func<DistributedCacheEntryOptions> optionsFactory = null)
        {
            var value = Get(key);
            if (value == null)
            {
                value = await factory();
                if (value != null)
                {
                    await _cache.SetAsync(NormalizeKey(key), JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions), optionsFactory?.Invoke() ?? new DistributedCacheEntryOptions());
                }
            }
            return value;
        }

        public Task RemoveAsync(string key)
        {
            return _cache.RemoveAsync(NormalizeKey(key));
        }

        private static string NormalizeKey(string key)
        {
            // No tenant id enters the key, unlike ABP, which prefixes it with the current tenant,
            // so here all tenants share entries.
            return $"c:{typeof(TCacheItem).FullName},k:{key}";
        }

        private static void IncludeNonPublicSetters(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            if (typeInfo.CreateObject == null && typeInfo.Type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            {
                typeInfo.CreateObject = () => Activator.CreateInstance(typeInfo.Type, nonPublic: true);
            }
            foreach (var property in typeInfo.Properties.Where(p => p.Set == null))
            {
                var setter = typeInfo.Type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetSetMethod(true);
                if (setter != null)
                {
                    property.Set = (target, value) => setter.Invoke(target, new[] { value });
                }
            }
        }
    }
}
