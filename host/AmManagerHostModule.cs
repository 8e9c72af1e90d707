using Jalrinix.AmManager.EntityFrameworkCore;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace Jalrinix.AmManager
{
    /// <summary>
    /// The program's module: the application module, its EF Core module and the web stand-in.
    /// </summary>
    [DependsOn(
        typeof(AmManagerApplicationModule),
        typeof(AmManagerEntityFrameworkCoreModule),
        typeof(AbpAspNetCoreMvcModule)
    )]
    public class AmManagerHostModule : AbpModule
    {
    }
}
