/*
 * Starts the real web host once per test class and drives it over HTTP. The tests check routing,
 * JSON output, sign-in by header, tenant filtering, exception mapping and the distributed event
 * endpoint. Each test builds a fresh HttpClient from the fixture; signed-in clients carry user and
 * tenant headers, plain ones carry none. Because the fixture is shared, tests add rows to one
 * database and must not expect it to be empty, except in a tenant they make up.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Jalrinix.AmManager.AssetReplacement;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Xunit;

namespace Jalrinix.AmManager.Tests
{
    /// <summary>Starts the program (host/Program.cs) on a free loopback port with an in-memory database.</summary>
    public class HostFixture : IAsyncLifetime
    {
        /// <summary>
        /// A shared-cache in-memory SQLite database exists only while a connection to it stays
        /// open, so this connection holds it for the host's whole life.
        /// </summary>
        private SqliteConnection _keepDatabase;

        public WebApplication App { get; private set; }

        public async Task InitializeAsync()
        {
            // The random name gives each fixture its own database even when fixtures run side by
            // side.
            var settings = AmManagerTestBase.Settings($"Data Source=hosttest-{Guid.NewGuid():N};Mode=Memory;Cache=Shared");
            _keepDatabase = new SqliteConnection(settings["ConnectionStrings:Default"]);
            _keepDatabase.Open();
            // Port 0 lets the OS choose a free port; the real address is read back in Client.
            settings["Urls"] = "http://127.0.0.1:0";
            // Settings reach the program as --key=value command-line arguments.
            App = await Program.CreateAppAsync(settings.Select(x => $"--{x.Key}={x.Value}").ToArray());
            await App.StartAsync();
        }

        public HttpClient Client(Guid? userId = null, Guid? tenantId = null)
        {
            // The first address the server reports after start, which carries the port chosen in
            // place of 0.
            var client = new HttpClient { BaseAddress = new Uri(App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First()) };
            // Sign-in and tenant come from these headers; with neither set the request is
            // anonymous.
            if (userId.HasValue) client.DefaultRequestHeaders.Add("X-User-Id", userId.ToString());
            if (tenantId.HasValue) client.DefaultRequestHeaders.Add("X-Tenant-Id", tenantId.ToString());
            return client;
        }

        public async Task DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
            // Closed only after the app has stopped, so the database outlives every request.
            _keepDatabase.Dispose();
        }
    }

    public class HostTests : IClassFixture<HostFixture>
    {
        private readonly HostFixture _host;

        public HostTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Defaults to the base test user and tenant; passing another tenant id keeps the same
        /// user.
        /// </summary>
        private HttpClient SignedIn(Guid? tenantId = null) => _host.Client(AmManagerTestBase.UserId, tenantId ?? AmManagerTestBase.TenantId);

        [Fact]
        public async Task Serves_the_grid_list_as_json()
        {
            var response = await _host.Client().GetAsync("api/app/grid/get-grids");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(JsonValueKind.Array, (await response.Content.ReadFromJsonAsync<JsonElement>()).ValueKind);
        }

        [Fact]
        public async Task Authorize_answers_401_without_the_sign_in_header_and_200_with_it()
        {
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.Client().GetAsync("api/app/equip-runing-statu/get-device-group-statu")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await SignedIn().GetAsync("api/app/equip-runing-statu/get-device-group-statu")).StatusCode);
        }

        [Fact]
        public async Task A_position_posted_is_read_back_in_its_tenant_only_and_an_unknown_one_is_404()
        {
            var created = await (await SignedIn().PostAsJsonAsync("api/app/position/create", new { name = "Plant A" })).Content.ReadFromJsonAsync<JsonElement>();
            var id = created.GetProperty("id").GetString();

            var read = await SignedIn().GetFromJsonAsync<JsonElement>($"api/app/position/get?id={id}");
            // A made-up tenant sees none of the positions, including the one just created.
            var otherTenant = await SignedIn(Guid.NewGuid()).GetFromJsonAsync<JsonElement>("api/app/position/get-positions");

            Assert.Equal("Plant A", read.GetProperty("name").GetString());
            Assert.Equal(0, otherTenant.GetArrayLength());
            Assert.Equal(HttpStatusCode.NotFound, (await SignedIn().GetAsync($"api/app/position/get?id={Guid.NewGuid()}")).StatusCode);
        }

        [Fact]
        public async Task A_user_friendly_exception_answers_403_with_its_message()
        {
            var field = new { assetId = Guid.NewGuid(), name = "Temperature" };
            // The first create succeeds; repeating it with the same asset and name makes the
            // service throw its duplicate-name UserFriendlyException.
            await SignedIn().PostAsJsonAsync("api/app/asset-property-custome-field/create", field);

            var response = await SignedIn().PostAsJsonAsync("api/app/asset-property-custome-field/create", field);

            // A UserFriendlyException is answered with 403 and its message in the body.
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Contains("已存在此名称！", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task An_order_changed_event_posted_to_the_broker_reaches_its_handler()
        {
            // Seeds an asset, a remind and an order coded WO-HOST through the services, committed
            // before the event is posted.
            await InTenantAsync(async sp =>
            {
                var asset = await sp.GetRequiredService<IRepository<AM.AssetManager.Asset, Guid>>()
                    .InsertAsync(new AM.AssetManager.Asset(Guid.NewGuid(), AmManagerTestBase.TenantId) { Name = "Pump", Code = "P-1" }, autoSave: true);
                var reminds = sp.GetRequiredService<IAssetReplacementRemindManager>();
                var remind = await reminds.CreateAsync(asset.Id, "Pressure", "9", DateTime.Now);
                await reminds.CreateOrderAsync(asset.Id, remind.Id, "Replace", "WO-HOST", "待处理", "Li", false);
                return asset.Id;
            });

            // Posted without sign-in headers, so the tenant travels only in the event body.
            var response = await _host.Client().PostAsJsonAsync("api/distributed-events/OrderChangedEto",
                new { tenantId = AmManagerTestBase.TenantId, code = "WO-HOST", title = "Replace pump", status = 6, currentHandlers = Array.Empty<Guid>() });

            // 202 means accepted; the record is read right after, so the handler has already run
            // by then.
            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            var record = await InTenantAsync(sp => sp.GetRequiredService<IAssetReplacementRecordRepository>().FindByOrderCodeAsync("WO-HOST"));
            Assert.Equal("已关闭", record.OrderState);
            Assert.Equal("Replace pump", record.OrderTitle);
        }

        private async Task<T> InTenantAsync<T>(Func<IServiceProvider, Task<T>> action)
        {
            // Sets the tenant for the data filters, and requiresNew keeps the work out of any unit
            // of work already open; CompleteAsync commits before the result is returned.
            using (_host.App.Services.GetRequiredService<ICurrentTenant>().Change(AmManagerTestBase.TenantId))
            using (var uow = _host.App.Services.GetRequiredService<IUnitOfWorkManager>().Begin(requiresNew: true))
            {
                var result = await action(uow.ServiceProvider);
                await uow.CompleteAsync();
                return result;
            }
        }
    }
}
