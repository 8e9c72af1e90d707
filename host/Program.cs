/*
 * Starts the web host. CreateAppAsync registers the AmManagerHostModule services, builds the app,
 * initializes the module system against the built container and then sets up the request pipeline.
 * Main only runs the app it returns.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace Jalrinix.AmManager
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var app = await CreateAppAsync(args);
            await app.RunAsync();
        }

        /// <summary>Builds the web application and initializes the module (the database is created here).</summary>
        public static async Task<WebApplication> CreateAppAsync(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            await builder.Services.AddApplicationAsync<AmManagerHostModule>();
            var app = builder.Build();
            // Must run after Build and before the pipeline is set up, because module
            // initialization is handed the finished service provider.
            await app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().InitializeAsync(app.Services);

            app.UseRouting();
            // Authentication comes before the current-user/tenant step and before authorization,
            // since both read the signed-in principal that authentication sets.
            app.UseAuthentication();
            app.UseCurrentUserAndTenant();
            app.UseAuthorization();
            app.MapControllers();
            app.MapDistributedEventBroker();
            return app;
        }
    }
}
