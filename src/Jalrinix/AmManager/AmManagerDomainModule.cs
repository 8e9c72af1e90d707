/*
 * ABP module for the domain layer, depending only on AbpDddDomainModule.
 */
using Volo.Abp.Domain;
using Volo.Abp.Modularity;

namespace Jalrinix.AmManager
{
    [DependsOn(typeof(AbpDddDomainModule))]
    public class AmManagerDomainModule : AbpModule
    {
    }
}
