/*
 * Exercises asset derivation end to end. Assets are derived from one fixed model instance, and the
 * rows written are read back through repositories. Later resyncs, BIM binding syncs and code
 * resets are then checked against what the instance supplies. Every helper opens its own unit of
 * work through the base class, so each read sees what earlier calls committed and each edit is
 * saved before the next service call. Most tests derive first, change rows by hand to set up a
 * case, then call a sync and assert which hand changes survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AM.AssetManager;
using Am.AssetProperty.Dto;
using AmManager.BaseData;
using Jalrinix.AmManager.AmAsset;
using Jalrinix.AmManager.AssetProperty;
using Jalrinix.AmManager.BaseData;
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.DataRemote;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.DataSyncManager;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.AmManager.Tests
{
    public class DeriveAssetTests : AmManagerTestBase
    {
        /// <summary>
        /// Instance id that every derive and batch sync in this class reads from; the error cases
        /// pass other ids.
        /// </summary>
        private static readonly Guid Chiller = Guid.Parse("22222222-0000-0000-0000-000000000001");

        /// <summary>
        /// Derives count assets from the instance; the AssetSyncResult is discarded, so tests judge
        /// the outcome only by the rows written.
        /// </summary>
        private Task DeriveAsync(int count) => CallAsync<IDeriveAssetService, AssetSyncResult>(s =>
            s.DeriveAssetRemoteAsync(new SyncInstanceOfAssetInput { InstanceId = Chiller, Count = count }));

        private Task<List<T>> ListAsync<T>(Expression<Func<T, bool>> p) where T : class, IEntity =>
            WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<T>>().GetListAsync(p));

        private Task InsertAsync<T>(T e) where T : class, IEntity =>
            WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<T>>().InsertAsync(e));

        /// <summary>
        /// Loads the first row the predicate matches, applies change and updates it in the same
        /// unit of work; the predicate must match a row, and when several match only the first is
        /// changed.
        /// </summary>
        private Task EditAsync<T>(Expression<Func<T, bool>> p, Action<T> change) where T : class, IEntity =>
            WithUnitOfWorkAsync(async sp =>
            {
                var r = sp.GetRequiredService<IRepository<T>>();
                var e = await r.FirstOrDefaultAsync(p);
                change(e);
                await r.UpdateAsync(e);
            });

        /// <summary>
        /// Sorting by Code makes the list follow code order, which the ordering and naming tests
        /// rely on.
        /// </summary>
        private async Task<List<Asset>> AssetsAsync() =>
            (await ListAsync<Asset>(a => a.FromModelInstanceId == Chiller)).OrderBy(a => a.Code).ToList();

        /// <summary>
        /// Keyed by Name, so this throws if an asset holds two fields of the same name; every
        /// caller therefore also checks that names are unique per asset.
        /// </summary>
        private async Task<Dictionary<string, AssetCustomField>> FieldsAsync(Guid assetId) =>
            (await ListAsync<AssetCustomField>(f => f.AssetId == assetId)).ToDictionary(f => f.Name);

        [Fact]
        public async Task Derive_two_assets_inline_with_fields_units_groups_and_version()
        {
            await DeriveAsync(2);

            var assets = await AssetsAsync();
            Assert.Equal(2, assets.Count);
            foreach (var a in assets)
            {
                Assert.Equal("离心式冷水机组", a.Description);
                var fields = await FieldsAsync(a.Id);
                // Sort decides the field order, and ordering by it must give the instance's three
                // fields in this sequence.
                Assert.Equal(new[] { "出水温度", "品牌", "运行状态" }, fields.Values.OrderBy(f => f.Sort).Select(f => f.Name));
                Assert.Equal("约克", fields["品牌"].Value);
                // The query is by the derived field's own id and Single must succeed, so each
                // derived field has exactly one unit row, carrying the upper limit 80.
                Assert.Equal(80, (await ListAsync<UnitDetailValue>(u => u.CustomFieldId == fields["出水温度"].Id)).Single().MaxLimit);
                Assert.Equal(2, (await ListAsync<AssetCustomFieldGroup>(g => g.AssetId == a.Id)).Count);
                // One version row keyed by the asset's own id, holding v3, the value the resync
                // tests set back against.
                Assert.Equal("v3", (await ListAsync<AssetVersion>(v => v.DataKey == a.Id)).Single().Version);
            }
        }

        [Fact]
        public async Task Derive_eleven_runs_through_the_background_job()
        {
            // The test name marks this count as the background-job path; the assertions read right
            // after the call, so the job's rows must exist by then.
            await DeriveAsync(11);

            var assets = await AssetsAsync();
            // Both sides are sorted as strings, so this checks only that names #1 to #11 each
            // appear once, not their code order.
            Assert.Equal(Enumerable.Range(1, 11).Select(i => "冷水机组#" + i).OrderBy(n => n), assets.Select(a => a.Name).OrderBy(n => n));
            // 33 is 11 assets × 3 fields; the predicate counts every field in the database, so no
            // other rows may hold fields here.
            Assert.Equal(33, (await ListAsync<AssetCustomField>(f => true)).Count);
        }

        [Fact]
        public async Task Resync_changes_nothing_while_versions_match_then_follows_the_instance()
        {
            await DeriveAsync(1);
            var id = (await AssetsAsync()).Single().Id;
            var temp = (await FieldsAsync(id))["出水温度"].Id;
            // Hand edits that a sync would overwrite: a changed status value, a lowered limit and,
            // below, the deleted 品牌 field.
            await EditAsync<AssetCustomField>(f => f.AssetId == id && f.Name == "运行状态", f => f.Value = "停机");
            await EditAsync<UnitDetailValue>(u => u.CustomFieldId == temp, u => u.MaxLimit = 1);
            await WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<AssetCustomField>>().DeleteAsync(f => f.AssetId == id && f.Name == "品牌"));
            Task Sync() => CallAsync<IDeriveAssetService, AssetSyncResult>(s => s.SyncAssetByInstanRemoteAsync(new SyncInstanceInput { AssetId = id }));

            // The asset's version still equals the instance's, so this sync must leave all three
            // hand edits in place; only two fields remain because 品牌 stays deleted.
            await Sync();
            Assert.Equal("停机", (await FieldsAsync(id))["运行状态"].Value);
            Assert.Equal(2, (await FieldsAsync(id)).Count);

            // Putting the asset's version behind the instance's v3 is what makes the next sync
            // apply the instance again.
            await EditAsync<AssetVersion>(v => v.DataKey == id, v => v.Version = "v2");
            await Sync();

            // After the forced sync the value, the deleted field, the limit and the version all
            // return to the instance's.
            var fields = await FieldsAsync(id);
            Assert.Equal("运行", fields["运行状态"].Value);
            Assert.Equal("约克", fields["品牌"].Value);
            Assert.Equal(80, (await ListAsync<UnitDetailValue>(u => u.CustomFieldId == temp)).Single().MaxLimit);
            Assert.Equal("v3", (await ListAsync<AssetVersion>(v => v.DataKey == id)).Single().Version);
        }

        [Fact]
        public async Task Batch_resync_keeps_banned_and_own_fields_and_removes_fields_the_instance_lost()
        {
            await DeriveAsync(1);
            var id = (await AssetsAsync()).Single().Id;
            // IsBanSync excludes 品牌 from sync, so its hand value 海尔 must survive.
            await EditAsync<AssetCustomField>(f => f.AssetId == id && f.Name == "品牌", f => { f.IsBanSync = true; f.Value = "海尔"; });
            // Points at an instance field id that does not exist, standing for a field the
            // instance has lost; the sync removes it.
            await InsertAsync(new AssetCustomField(Guid.NewGuid()) { TenantId = TenantId, AssetId = id, Name = "旧字段", InstanceCustomFieldId = Guid.NewGuid() });
            // No InstanceCustomFieldId marks a field made on the asset itself, which the sync
            // keeps.
            await InsertAsync(new AssetCustomField(Guid.NewGuid()) { TenantId = TenantId, AssetId = id, Name = "自建" });
            // Same rule for groups: this one is removed, while the deleted 基本信息 group is expected
            // back.
            await InsertAsync(new AssetCustomFieldGroup(Guid.NewGuid()) { TenantId = TenantId, AssetId = id, Name = "旧分组", InstanceCustomGroupId = Guid.NewGuid() });
            await WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<AssetCustomFieldGroup>>().DeleteAsync(g => g.AssetId == id && g.Name == "基本信息"));
            // Version behind the instance so the batch sync does not skip the asset.
            await EditAsync<AssetVersion>(v => v.DataKey == id, v => v.Version = "v2");

            // The batch form takes only the instance id and resyncs every asset derived from it.
            await CallAsync<IDeriveAssetService, AssetSyncResult>(s => s.BatchSyncAssetByInstanRemoteAsync(new BatchSyncInstanceInput { InstanceId = Chiller }));

            var fields = await FieldsAsync(id);
            Assert.Equal(new[] { "出水温度", "品牌", "自建", "运行状态" }.OrderBy(n => n), fields.Keys.OrderBy(n => n));
            Assert.Equal("海尔", fields["品牌"].Value);
            Assert.Equal(new[] { "基本信息", "运行参数" }.OrderBy(n => n), (await ListAsync<AssetCustomFieldGroup>(g => g.AssetId == id)).Select(g => g.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task Bim_sync_updates_inherited_bindings_creates_missing_and_needs_a_code()
        {
            await DeriveAsync(3);
            var assets = await AssetsAsync();
            // assets[0] gets an inherited binding to be overwritten, assets[1] a hand binding to
            // be left alone, and assets[2] none, so the sync must create one.
            await InsertAsync(new BIMBindingAsset(Guid.NewGuid()) { TenantId = TenantId, AssetId = assets[0].Id, BIMCode = "OLD", IsInherit = true });
            await InsertAsync(new BIMBindingAsset(Guid.NewGuid()) { TenantId = TenantId, AssetId = assets[1].Id, BIMCode = "OWN", IsInherit = false });

            await CallAsync<IDeriveAssetService, AssetSyncResult>(s => s.SyncAssetBIM(new BatchSyncInstanceInput { InstanceId = Chiller }));

            var bindings = await ListAsync<BIMBindingAsset>(b => true);
            // Expected per asset in code order: OLD replaced by the instance code, OWN kept, and a
            // new binding made with the instance code.
            Assert.Equal(new[] { "BIM-CH-001", "OWN", "BIM-CH-001" }, assets.Select(a => bindings.Single(b => b.AssetId == a.Id).BIMCode));
            // An instance without a BIM code makes the sync throw UserFriendlyException with this
            // message.
            var ex = await Assert.ThrowsAsync<UserFriendlyException>(() => CallAsync<IDeriveAssetService, AssetSyncResult>(s =>
                s.SyncAssetBIM(new BatchSyncInstanceInput { InstanceId = Guid.Parse("22222222-0000-0000-0000-000000000002") })));
            Assert.Equal("此运行模型没有BIM编码！", ex.Message);
        }

        [Fact]
        public async Task Bindings_made_by_the_sync_follow_the_instance_until_set_by_hand()
        {
            await DeriveAsync(3);
            var assets = await AssetsAsync();
            Task Sync() => CallAsync<IDeriveAssetService, AssetSyncResult>(s => s.SyncAssetBIM(new BatchSyncInstanceInput { InstanceId = Chiller }));
            // The first sync creates an inherited binding on all three assets.
            await Sync();
            var hand = (await ListAsync<BIMBindingAsset>(b => b.AssetId == assets[0].Id)).Single();
            // Updating through IBIMBindingService counts as setting by hand, so the next sync must
            // keep BIM-HAND; the repository edits below change only the code and leave those
            // bindings following the instance.
            await CallAsync<IBIMBindingService, BIMBindingAssetDto>(s => s.UpdateAsync(hand.Id, new BIMBindingUpdateDto { BIMCode = "BIM-HAND" }));
            // The instance's code was another one when the other two bindings were made.
            await EditAsync<BIMBindingAsset>(b => b.AssetId == assets[1].Id, b => b.BIMCode = "BIM-CH-000");
            await EditAsync<BIMBindingAsset>(b => b.AssetId == assets[2].Id, b => b.BIMCode = "BIM-CH-000");

            await Sync();

            var bindings = await ListAsync<BIMBindingAsset>(b => true);
            Assert.Equal(new[] { "BIM-HAND", "BIM-CH-001", "BIM-CH-001" }, assets.Select(a => bindings.Single(b => b.AssetId == a.Id).BIMCode));
        }

        [Fact]
        public async Task Rows_derived_together_keep_their_order_in_the_field_view_and_the_code_reset()
        {
            await DeriveAsync(10);
            // Reset runs over all assets after the ten were derived in one call.
            await CallAsync<IAssetAppService>(s => s.ResetCodeAsync());

            var assets = await AssetsAsync();
            // Not sorted: names must come out in code order, so #10 follows #9 only if the reset
            // keeps derive order; a string sort of names would put #10 right after #1.
            Assert.Equal(Enumerable.Range(1, 10).Select(i => "冷水机组#" + i), assets.Select(a => a.Name));
            foreach (var a in assets)
            {
                // This view must list fields in the same Sort order as the derived rows.
                var fields = await CallAsync<IDataRemoteService, List<AssetCustomFieldDto>>(s => s.GetAllRootestFieldIdRemoteByAssetId(a.Id));
                Assert.Equal(new[] { "出水温度", "品牌", "运行状态" }, fields.Select(f => f.Name));
            }
        }

        [Fact]
        public async Task Each_derived_asset_links_its_fields_to_its_own_groups()
        {
            await DeriveAsync(2);

            foreach (var a in await AssetsAsync())
            {
                // Maps ids to names for this asset only, so a link pointing at another asset's
                // group shows as "other asset's group" in the failure message.
                var fields = (await FieldsAsync(a.Id)).Values.ToDictionary(f => f.Id, f => f.Name);
                var groups = (await ListAsync<AssetCustomFieldGroup>(g => g.AssetId == a.Id)).ToDictionary(g => g.Id, g => g.Name);
                var ids = fields.Keys.ToList();
                // Links are found by field id rather than group, so a link from this asset's field
                // to any foreign group is caught.
                var links = await ListAsync<AssetCustomFieldGroupDetail>(d => ids.Contains(d.FieldId));
                Assert.Equal(new[] { "出水温度/运行参数", "品牌/基本信息", "运行状态/运行参数" }.OrderBy(x => x),
                    links.Select(d => fields[d.FieldId] + "/" + (groups.TryGetValue(d.GroupId, out var g) ? g : "other asset's group")).OrderBy(x => x));
            }
        }

        [Fact]
        public async Task Names_and_codes_follow_the_count_or_the_highest_number_in_use()
        {
            // An unrelated asset with a non-numeric code must not shift the derived names, which
            // still start at #1.
            await InsertAsync(new Asset(Guid.NewGuid(), TenantId) { Name = "其他", Code = "X" });

            await DeriveAsync(2);
            await DeriveAsync(1);

            // The second derive continues from the first, so #3 and code 1000004 follow on from
            // what the two earlier assets use.
            Assert.Equal(new[] { "1000002 冷水机组#1", "1000003 冷水机组#2", "1000004 冷水机组#3" },
                (await AssetsAsync()).Select(a => a.Code + " " + a.Name));
            // Removing the lowest code leaves two derived assets, yet the next one takes #4 and
            // 1000005, so numbers follow the highest in use, not the count.
            await WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<Asset>>().DeleteAsync(a => a.Code == "1000002"));
            await DeriveAsync(1);
            var last = (await AssetsAsync()).Last();
            Assert.Equal("1000005 冷水机组#4", last.Code + " " + last.Name);
        }

        [Fact]
        public async Task A_failed_inline_derive_is_reported()
        {
            // An id no instance has makes the inline derive fail, and the failure must reach the
            // caller as an exception rather than as a result.
            await Assert.ThrowsAnyAsync<Exception>(() => CallAsync<IDeriveAssetService, AssetSyncResult>(s =>
                s.DeriveAssetRemoteAsync(new SyncInstanceOfAssetInput { InstanceId = Guid.NewGuid(), Count = 1 })));
        }
    }
}
