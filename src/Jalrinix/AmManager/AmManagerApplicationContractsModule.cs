/*
 * ABP module whose DependsOn makes the domain module load and configure before it.
 */
using Volo.Abp.Modularity;

namespace Jalrinix.AmManager
{
    [DependsOn(
        typeof(AmManagerDomainModule)
    )]
    public class AmManagerApplicationContractsModule : AbpModule
    {
    }
}
