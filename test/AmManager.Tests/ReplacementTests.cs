/*
 * Tests the asset replacement flow. Inspection results published on the distributed event bus
 * store field values and raise reminds, and reminds become work-order records. Order change events
 * then update those records and the asset, while the settings drive both the remind-count filter
 * and an expiry check. Helpers seed assets, fields, reminds and records in their own units of work
 * and publish events at once, so each assertion reads committed state. Remind and record states
 * come from the two enums imported statically.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AM.AssetManager;
using Jalrinix.AmManager.AssetReplacement;
using Jalrinix.AmManager.Settings;
using Jalrinix.StandardWork.Exec;
using Jalrinix.WorkOrder.Orders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Xunit;
using static Jalrinix.AmManager.AssetReplacement.AssetReplacementRemindState;
using static Jalrinix.AmManager.AssetReplacement.AssetReplacementRecordState;

namespace Jalrinix.AmManager.Tests
{
    public class ReplacementTests : AmManagerTestBase
    {
        // The sample 模型更换警戒 warning (value > 80) names this field.
        private static readonly Guid FieldId = Guid.Parse("33333333-0000-0000-0000-000000000001");
        /// <summary>
        /// Handler ids the order events and create calls pass in; the expected handler text in the
        /// records comes from these users.
        /// </summary>
        private static readonly Guid User1 = Guid.Parse("66666666-0000-0000-0000-000000000001");
        private static readonly Guid User3 = Guid.Parse("66666666-0000-0000-0000-000000000003");
        private const string Prop = "出水温度";
        /// <summary>
        /// Read fresh on each use, so a pair of reads can bracket the call between them.
        /// </summary>
        private static DateTime Now => DateTime.Now;

        /// <summary>
        /// Every asset is valid for 12 months, which the completed-order test uses for its expiry.
        /// With field set, the asset gets the temperature field under the fixed FieldId, so only
        /// one such asset can exist per test. Each name in reminds adds one remind of value "90"
        /// stamped now.
        /// </summary>
        private async Task<Guid> AssetAsync(string code, bool field = false, DateTime? expire = null, params string[] reminds)
        {
            var id = Guid.NewGuid();
            await WithUnitOfWorkAsync(async sp =>
            {
                await Repo<Asset>(sp).InsertAsync(new Asset(id, TenantId) { Code = code, ValidOfMonth = 12, ExpireDate = expire });
                if (field)
                {
                    await Repo<AssetCustomField>(sp).InsertAsync(new AssetCustomField(FieldId) { TenantId = TenantId, AssetId = id, Name = Prop });
                }
                foreach (var p in reminds)
                {
                    await Repo<AssetReplacementRemind>(sp).InsertAsync(new AssetReplacementRemind(Guid.NewGuid(), TenantId, id, p, "90", Now));
                }
            });
            return id;
        }

        /// <summary>
        /// The asset's code is set to the order code, so list items can be matched to records by
        /// asset code; the record starts from the asset's single remind with order state 待处理 and an
        /// optional stop time.
        /// </summary>
        private async Task<Guid> RecordAsync(string order, DateTime? stop = null)
        {
            var asset = await AssetAsync(order, false, null, Prop);
            var remind = (await Reminds(asset))[0].Id;
            var id = Guid.NewGuid();
            await WithUnitOfWorkAsync(sp => Repo<AssetReplacementRecord>(sp)
                .InsertAsync(new AssetReplacementRecord(id, TenantId, asset, remind, "t", order, "待处理", "", false) { PlanStopTime = stop }));
            return id;
        }

        private static IRepository<T, Guid> Repo<T>(IServiceProvider sp) where T : class, IEntity<Guid> => sp.GetRequiredService<IRepository<T, Guid>>();

        private Task<AssetReplacementRecord> Rec(Guid id) => Read<AssetReplacementRecord>(id);

        /// <summary>
        /// GetAsync throws when the id is missing, so every read also asserts the row exists.
        /// </summary>
        private Task<T> Read<T>(Guid id) where T : class, IEntity<Guid> => WithUnitOfWorkAsync(sp => Repo<T>(sp).GetAsync(id));

        private Task<List<AssetReplacementRemind>> Reminds(Guid asset) => WithUnitOfWorkAsync(sp => Repo<AssetReplacementRemind>(sp).GetListAsync(x => x.AssetId == asset));

        /// <summary>
        /// Sends one inspection of the fixed field on the asset; false publishes at once rather
        /// than when a unit of work completes, since the tests read the outcome straight after.
        /// </summary>
        private Task Inspect(Guid asset, string result) => Get<IDistributedEventBus>().PublishAsync(
            new DeviceInspectResultEto { TenantId = TenantId, InspectItemId = FieldId, DeviceId = asset, Result = result, InspectTime = Now }, false);

        /// <summary>
        /// The title is 换 plus the status, for example 已完成 gives 换已完成, which lets J23 see that each
        /// event set the title.
        /// </summary>
        private Task Order(string code, OrderStatus status, params Guid[] handlers) => Get<IDistributedEventBus>().PublishAsync(
            new OrderChangedEto { TenantId = TenantId, Code = code, Title = "换" + status, Status = status, CurrentHandlers = handlers.ToList() }, false);

        /// <summary>
        /// J24 reads reminds straight after this call, so saving the settings must already have run
        /// the expiry check.
        /// </summary>
        private Task Settings(string days, string times) => CallAsync<IAppSettingsAppService>(s => s.SetAssetReplacementSettingsAsync(new AssetReplacementDto { RemindDays = days, TriggerSerialTimes = times }));

        /// <summary>
        /// The default input names no remind count, so the trigger-count setting decides which
        /// assets are listed.
        /// </summary>
        private Task<PagedResultDto<AssetWithReplacementRemindDto>> ByCount() =>
            CallAsync<IAssetReplacementRemindAppService, PagedResultDto<AssetWithReplacementRemindDto>>(s => s.GetRemindsAsync(new GetAssetReplacementRemindInput()));

        /// <summary>
        /// Targets a record by both its id and its order code.
        /// </summary>
        private Task SetExecTime(Guid id, string code, DateTime at) =>
            CallAsync<IAssetReplacementRecordAppService>(s => s.SetOrderExecTimeAsync(new SetOrderExecTimeDto { Id = id, Code = code, PlanStartTime = at }));

        [Fact]
        public async Task J20_a_result_is_stored_and_one_over_the_warning_makes_a_remind()
        {
            var asset = await AssetAsync("A1", true);

            // A single result over the warning is enough to raise a remind; the value is stored on
            // the field as well.
            await Inspect(asset, "90");

            Assert.Equal("90", (await Read<AssetCustomField>(FieldId)).Value);
            var remind = Assert.Single(await Reminds(asset));
            Assert.Equal((Prop, "90", 未提醒), (remind.PropertyName, remind.Value, remind.State));
        }

        [Fact]
        public async Task A_pass_voids_the_propertys_reminds_only_while_fewer_than_the_trigger_count()
        {
            // The 有效期 remind belongs to another property and must survive the pass below.
            var asset = await AssetAsync("A1", true, null, "有效期");
            await Inspect(asset, "90");
            await Inspect(asset, "95");

            // A pass after two over-warning results voids both reminds for the property, since two
            // is fewer than the default trigger count.
            await Inspect(asset, "50");

            var reminds = await Reminds(asset);
            Assert.Equal(2, reminds.Count(x => x.State == 作废数据));
            Assert.Equal("有效期", Assert.Single(reminds, x => x.State == 未提醒).PropertyName);

            // With the trigger count at 2, two reminds are no longer fewer than it, so the next
            // pass leaves them.
            await Settings(null, "2");
            await Inspect(asset, "90");
            await Inspect(asset, "95");
            await Inspect(asset, "50");

            // Only the two new reminds count here; the earlier pair stays 作废数据.
            Assert.Equal(2, (await Reminds(asset)).Count(x => x.State == 未提醒 && x.PropertyName == Prop));
        }

        [Fact]
        public async Task J21_reminds_list_with_trees_and_remind_count_0_takes_the_setting()
        {
            await AssetAsync("A1", false, null, Prop, Prop, Prop);
            await AssetAsync("B1", false, null, Prop, Prop);

            // Filter matches the asset code, so only A1's three reminds come back, each with its
            // asset tree.
            var list = await CallAsync<IAssetReplacementRemindAppService, PagedResultDto<AssetReplacementRemindDto>>(s => s.GetListAsync(new GetAssetReplacementRemindInput { Filter = "A1" }));
            Assert.Equal(3, list.TotalCount);
            Assert.All(list.Items, x => Assert.Equal("A1", x.AssetTree.Asset.Code));

            var byCount = await ByCount();
            // Under the default trigger count A1's three reminds qualify and B1's two do not.
            Assert.Equal(1, byCount.TotalCount);
            Assert.Equal(("A1", 3), (byCount.Items[0].Asset.Code, byCount.Items[0].Reminds.Count));

            await Settings(null, "2");
            // Lowering the count to 2 lets B1 in as well.
            Assert.Equal(2, (await ByCount()).TotalCount);
        }

        [Fact]
        public async Task J21_an_order_makes_a_record_with_the_handler_and_dispatches_the_reminds()
        {
            var asset = await AssetAsync("A1", false, null, Prop, Prop);
            var remind = (await Reminds(asset))[0].Id;

            // Toxic and the handler are copied onto the new record.
            await CallAsync<IAssetReplacementRemindAppService>(s => s.CreateOrderAsync(new CreateAssetReplacementOrderDto
            { AssetId = asset, RemindId = remind, OrderTitle = "换", OrderCode = "WO-0001", OrderState = "待处理", OrderHandler = User1, Toxic = true }));

            var record = await WithUnitOfWorkAsync(sp => sp.GetRequiredService<IAssetReplacementRecordRepository>().FindByOrderCodeAsync("WO-0001"));
            Assert.Equal((asset, remind, "换", "张伟(13800000001)", true), (record.AssetId, record.RemindId, record.OrderTitle, record.OrderHandlers, record.Toxic));
            // Every remind of the asset goes to 已派单, not only the one the order named.
            Assert.All(await Reminds(asset), x => Assert.Equal(已派单, x.State));
        }

        [Fact]
        public async Task J22_records_list_with_trees_and_exec_time_publishes_or_moves_the_order()
        {
            // Adds a capturing provider to the shared logger factory, since the publish and move
            // outcomes are checked only through log messages.
            var log = new Sink();
            Get<ILoggerFactory>().AddProvider(log);
            var notStarted = await RecordAsync("WO-0001");
            var started = await RecordAsync("WO-0002");

            var list = await CallAsync<IAssetReplacementRecordAppService, PagedResultDto<AssetReplacementRecordDto>>(s => s.GetListAsync(new GetAssetReplacementRecordInput()));
            Assert.Equal(new[] { "WO-0001", "WO-0002" }, list.Items.Select(x => x.AssetTree.Asset.Code).OrderBy(x => x));

            var at = Now.AddDays(3);
            // The same exec time for both: WO-0001 expects a publish, WO-0002 a move of its plan
            // start.
            await SetExecTime(notStarted, "WO-0001", at);
            await SetExecTime(started, "WO-0002", at);

            Assert.Contains(log.Lines, x => x.StartsWith("Work order WO-0001 published"));
            Assert.Contains(log.Lines, x => x.StartsWith("Work order WO-0002 plan start moved"));
            var record = await Rec(started);
            // The started record keeps the time given as its plan stop time.
            Assert.Equal((Started, at), (record.State, record.PlanStopTime));
        }

        [Fact]
        public async Task The_exec_time_is_refused_once_the_stop_time_has_passed()
        {
            // Stop time one minute ago for this record, one hour ahead for the other.
            var passed = await RecordAsync("WO-0002", Now.AddMinutes(-1));
            var coming = await RecordAsync("WO-0001", Now.AddHours(1));

            // Refused with UserFriendlyException, and the record stays Created.
            await Assert.ThrowsAsync<UserFriendlyException>(() => SetExecTime(passed, "WO-0002", Now.AddDays(1)));
            await SetExecTime(coming, "WO-0001", Now.AddDays(1));

            Assert.Equal(Created, (await Rec(passed)).State);
            Assert.Equal(Started, (await Rec(coming)).State);
        }

        [Fact]
        public async Task J23_an_order_change_sets_the_title_status_text_and_handlers()
        {
            var id = await RecordAsync("WO-0001");

            // 已完成 is left out because it completes the record; every other status only updates the
            // record's text fields.
            foreach (var status in Enum.GetValues<OrderStatus>().Where(x => x != OrderStatus.已完成))
            {
                // The random third handler is unknown, so the expected handler text lists only
                // User1 and User3, joined by |.
                await Order("WO-0001", status, User1, User3, Guid.NewGuid());
                var record = await Rec(id);
                Assert.Equal((status.ToString(), "换" + status, "张伟(13800000001)|王强", (DateTime?)null, Created),
                    (record.OrderState, record.OrderTitle, record.OrderHandlers, record.ReplacementTime, record.State));
            }
            // Without a completed order the asset's enable date is never set.
            Assert.Null((await Read<Asset>((await Rec(id)).AssetId)).EnableDate);
        }

        [Fact]
        public async Task A_completed_order_stamps_the_time_completes_the_record_and_resets_the_asset()
        {
            var id = await RecordAsync("WO-0002");
            // before and after bracket the event so the stamped times can be checked with InRange.
            var before = Now;

            await Order("WO-0002", OrderStatus.已完成);

            var after = Now;
            var record = await Rec(id);
            var asset = await Read<Asset>(record.AssetId);
            Assert.Equal(("已完成", ReplacementCompleted), (record.OrderState, record.State));
            Assert.InRange(record.ReplacementTime.Value, before, after);
            Assert.InRange(asset.EnableDate.Value, before, after);
            // ValidOfMonth is 12 from AssetAsync, so expiry lands twelve months after enabling,
            // for example an enable date in March gives the same day next March.
            Assert.Equal(asset.EnableDate.Value.AddMonths(12), asset.ExpireDate);
        }

        [Fact]
        public async Task J24_settings_are_kept_and_the_checker_reminds_assets_expiring_within_RemindDays()
        {
            // 10 days falls within the 30 RemindDays saved below and 60 does not; R also expires
            // soon but already has a remind.
            var soon = await AssetAsync("S", false, Now.AddDays(10));
            var late = await AssetAsync("L", false, Now.AddDays(60));
            var reminded = await AssetAsync("R", false, Now.AddDays(5), Prop);

            await Settings("30", "4");

            var settings = await CallAsync<IAppSettingsAppService, AssetReplacementDto>(s => s.GetAssetReplacementSettingsAsync());
            Assert.Equal(("30", "4"), (settings.RemindDays, settings.TriggerSerialTimes));
            Assert.Single(await Reminds(soon));
            Assert.Empty(await Reminds(late));
            // Still one, so the check adds no second remind for an asset that already has one.
            Assert.Single(await Reminds(reminded));
        }

        [Fact]
        public async Task The_checker_does_not_remind_an_asset_whose_replacement_is_under_way()
        {
            var asset = await AssetAsync("O", false, Now.AddDays(10), Prop);
            var remind = (await Reminds(asset))[0].Id;
            await CallAsync<IAssetReplacementRemindAppService>(s => s.CreateOrderAsync(new CreateAssetReplacementOrderDto
            { AssetId = asset, RemindId = remind, OrderTitle = "换", OrderCode = "WO-0003", OrderState = "待处理", OrderHandler = User1 }));

            await Settings("30", "4");

            // Exactly one remind, still 已派单: the check adds nothing while the replacement order is
            // open.
            Assert.Equal(new[] { 已派单 }, (await Reminds(asset)).Select(x => x.State));
        }

        /// <summary>
        /// Logger that keeps every formatted message in Lines; it serves as its own provider, so
        /// all categories log into the same queue.
        /// </summary>
        private class Sink : ILoggerProvider, ILogger
        {
            /// <summary>
            /// Concurrent because log calls may come from other threads while the test reads the
            /// queue.
            /// </summary>
            public readonly ConcurrentQueue<string> Lines = new();
            public ILogger CreateLogger(string c) => this;
            public IDisposable BeginScope<T>(T s) => null;
            /// <summary>
            /// Enabled for every level so no message is filtered out.
            /// </summary>
            public bool IsEnabled(LogLevel l) => true;
            public void Log<T>(LogLevel l, EventId i, T s, Exception e, Func<T, Exception, string> f) => Lines.Enqueue(f(s, e));
            public void Dispose() { }
        }
    }
}
