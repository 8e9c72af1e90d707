// Stand-in for Volo.Abp.SettingManagement (not served): setting values kept in memory per tenant; with
// fallback, a tenant without its own value reads the host's.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.SettingManagement
{
    public interface ISettingManager
    {
        Task<string> GetOrNullForCurrentTenantAsync(string name, bool fallback = true);

        Task SetForCurrentTenantAsync(string name, string value, bool forceToSet = false);
    }

    public class SettingManager : ISettingManager, ISingletonDependency
    {
        private readonly ConcurrentDictionary<(Guid?, string), string> _values = new ConcurrentDictionary<(Guid?, string), string>();
        private readonly ICurrentTenant _currentTenant;

        public SettingManager(ICurrentTenant currentTenant)
        {
            _currentTenant = currentTenant;
        }

        public Task<string> GetOrNullForCurrentTenantAsync(string name, bool fallback = true)
        {
            if (_values.TryGetValue((_currentTenant.Id, name), out var value) && value != null)
            {
                return Task.FromResult(value);
            }
            if (fallback && _currentTenant.Id.HasValue && _values.TryGetValue((null, name), out var hostValue))
            {
                return Task.FromResult(hostValue);
            }
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// forceToSet is ignored and every value is stored; ABP, without force, clears the tenant's
        /// value when it equals the fallback one.
        /// </summary>
        public Task SetForCurrentTenantAsync(string name, string value, bool forceToSet = false)
        {
            _values[(_currentTenant.Id, name)] = value;
            return Task.CompletedTask;
        }
    }
}
