/*
 * Wires the EF Core layer. It registers AmManagerDbContext with repositories for every entity,
 * points the context at the SQLite database named by the Default connection string, and builds the
 * schema when the application starts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;
using Volo.Abp.Threading;
using Volo.Abp.Uow;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    [DependsOn(
        typeof(AmManagerDomainModule),
        typeof(AbpEntityFrameworkCoreModule)
    )]
    public class AmManagerEntityFrameworkCoreModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var configuration = context.Services.GetConfiguration();
            // includeAllEntities registers default repositories for every entity in the context,
            // not only for aggregate roots.
            context.Services.AddAbpDbContext<AmManagerDbContext>(options => options.AddDefaultRepositories(includeAllEntities: true));
            Configure<AbpDbContextOptions>(options => options.Configure(builder => builder
                .UseSqlite(configuration.GetConnectionString("Default"))
                // Tags and group details have no tenant filter of their own; they are only read through their filtered owners.
                .ConfigureWarnings(w => w.Ignore(CoreEventId.PossibleIncorrectRequiredNavigationWithQueryFilterInteractionWarning))));
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            // Creates the database when it is missing.
            using (var uow = context.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true))
            {
                // EnsureCreated leaves an existing database untouched, so tables or columns added
                // to the model later are not added to it.
                uow.GetOrCreateDbContext<AmManagerDbContext>().Database.EnsureCreated();
                // Initialization here is synchronous, so the unit of work is completed through
                // AsyncHelper.RunSync. requiresNew keeps it apart from any surrounding unit of
                // work.
                AsyncHelper.RunSync(() => uow.CompleteAsync());
            }
        }
    }
}
