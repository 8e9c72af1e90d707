/*
 * Starts a full application of the module for each test-class instance and runs test calls the way
 * a request would. InitializeAsync gives every instance its own named in-memory SQLite database
 * and an in-memory configuration from Settings, then initializes the application; DisposeAsync
 * shuts it down. Get resolves from the root provider. WithUnitOfWorkAsync and CallAsync switch the
 * current tenant and user, begin a new unit of work, run the call with that unit's services and
 * complete it. The helpers read Application, so xUnit must have run InitializeAsync first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Jalrinix.AmManager.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using Xunit;

namespace Jalrinix.AmManager.Tests
{
    [DependsOn(typeof(AmManagerApplicationModule), typeof(AmManagerEntityFrameworkCoreModule))]
    public class AmManagerTestModule : AbpModule
    {
    }

    /// <summary>
    /// Starts the module as the program joins it (application module, EF Core on an in-memory SQLite
    /// database, the stand-ins) and runs each call in a unit of work of one tenant and user, as a request does.
    /// </summary>
    public abstract class AmManagerTestBase : IAsyncLifetime
    {
        /// <summary>
        /// Every call runs under TenantId unless the caller passes another id, and always as
        /// UserId.
        /// </summary>
        public static readonly Guid TenantId = Guid.Parse("99999999-0000-0000-0000-000000000001");
        public static readonly Guid UserId = Guid.Parse("44444444-0000-0000-0000-000000000001");

        /// <summary>
        /// A shared-cache in-memory SQLite database exists only while at least one connection to it
        /// is open, so this connection keeps the data alive between units of work that open and
        /// close their own connections.
        /// </summary>
        private SqliteConnection _keepDatabase;

        protected IAbpApplicationWithInternalServiceProvider Application { get; private set; }

        public async Task InitializeAsync()
        {
            // A fresh Guid in the name gives each test instance its own database, so tests running
            // in parallel never see each other's rows.
            var connectionString = $"Data Source=amtest-{Guid.NewGuid():N};Mode=Memory;Cache=Shared";
            _keepDatabase = new SqliteConnection(connectionString);
            _keepDatabase.Open();
            Application = await AbpApplicationFactory.CreateAsync<AmManagerTestModule>(options =>
                options.Services.ReplaceConfiguration(new ConfigurationBuilder().AddInMemoryCollection(Settings(connectionString)).Build()));
            await Application.InitializeAsync();
        }

        public async Task DisposeAsync()
        {
            // The application is shut down before the connection is disposed; closing this last
            // connection drops the database.
            await Application.ShutdownAsync();
            Application.Dispose();
            _keepDatabase.Dispose();
        }

        public static Dictionary<string, string> Settings(string connectionString)
        {
            return new Dictionary<string, string>
            {
                ["ConnectionStrings:Default"] = connectionString,
                ["StandIns:DataFile"] = FindDataFile(),
                ["StandIns:ExcelFolder"] = Path.Combine(Path.GetTempPath(), "amtest-excel-" + Guid.NewGuid().ToString("N")),
                ["Abp:Telemetry:IsEnabled"] = "false"
            };
        }

        /// <summary>
        /// Walks up from the output directory to the first folder that holds stubs/services.json,
        /// so such a folder must exist above the build output.
        /// </summary>
        private static string FindDataFile()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "stubs", "services.json")))
            {
                directory = directory.Parent;
            }
            return Path.Combine(directory.FullName, "stubs", "services.json");
        }

        protected T Get<T>()
        {
            // This is the root provider, so only services the caller resolves inside a tenant or
            // user Change scope see that tenant or user.
            return Application.ServiceProvider.GetRequiredService<T>();
        }

        /// <summary>Runs the action with services of a new unit of work, as the tenant's user, and completes it.</summary>
        protected async Task<TResult> WithUnitOfWorkAsync<TResult>(Func<IServiceProvider, Task<TResult>> action, Guid? tenantId = null)
        {
            // The tenant and user are changed before the unit begins, so services resolved from it
            // see them. Disposal runs in reverse order: the unit first, then the previous user and
            // tenant come back. requiresNew starts a fresh unit even when one is already active.
            using (Get<ICurrentTenant>().Change(tenantId ?? TenantId))
            using (Get<ICurrentUser>().Change(UserId))
            using (var uow = Get<IUnitOfWorkManager>().Begin(requiresNew: true))
            {
                // If the action throws, CompleteAsync, which saves the unit's changes, never runs,
                // so nothing the action wrote is committed.
                var result = await action(uow.ServiceProvider);
                await uow.CompleteAsync();
                return result;
            }
        }

        protected Task WithUnitOfWorkAsync(Func<IServiceProvider, Task> action, Guid? tenantId = null)
        {
            return WithUnitOfWorkAsync(async sp =>
            {
                await action(sp);
                return true;
            }, tenantId);
        }

        /// <summary>Calls a service of the container in its own unit of work.</summary>
        protected Task<TResult> CallAsync<TService, TResult>(Func<TService, Task<TResult>> call, Guid? tenantId = null)
        {
            // The service comes from the unit's provider, so the scoped services it uses belong to
            // this unit of work.
            return WithUnitOfWorkAsync(sp => call(sp.GetRequiredService<TService>()), tenantId);
        }

        protected Task CallAsync<TService>(Func<TService, Task> call, Guid? tenantId = null)
        {
            return WithUnitOfWorkAsync(sp => call(sp.GetRequiredService<TService>()), tenantId);
        }
    }
}
