/*
 * Checks the asset tree, listing, filter-state, code-reset, coordinate and remote lookup services
 * against seeded Asset rows. Helpers insert entities through typed repositories, each inside
 * WithUnitOfWorkAsync, and ListAsync reads rows back after a service call. TreeAsync builds a
 * three-level R, C, G chain linked by ParentCode. The App and Remote wrappers reach
 * IAssetAppService and IDataRemoteService through the base CallAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AM.AssetManager;
using Am.AssetProperty.Dto;
using AmManager.AssetProperty.Dto;
using Jalrinix.AmManager.AmAsset;
using Jalrinix.AmManager.AssetReplacement;
using Jalrinix.AmManager.DataRemote;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Xunit;

namespace Jalrinix.AmManager.Tests
{
    public class AssetTreeTests : AmManagerTestBase
    {
        /// <summary>
        /// Repeats digit p eight times for the first group and appends n to the last, e.g. G(2,1)
        /// is 22222222-0000-0000-0000-000000000001; both must be single digits or Guid.Parse
        /// throws.
        /// </summary>
        private static Guid G(int p, int n) => Guid.Parse(new string((char)('0' + p), 8) + "-0000-0000-0000-00000000000" + n);

        private Task<T> AddAsync<T>(T e) where T : class, IEntity<Guid>
        {
            return WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<T, Guid>>().InsertAsync(e));
        }

        /// <summary>
        /// Only Code is set by default; set can add parent, tags or instance ids before the insert.
        /// </summary>
        private Task<Asset> AssetAsync(string code, Action<Asset> set = null)
        {
            var a = new Asset(Guid.NewGuid(), TenantId) { Code = code };
            set?.Invoke(a);
            return AddAsync(a);
        }

        private Task<AssetCustomField> FieldAsync(Guid assetId, string name, Guid? instanceField = null, Guid? unit = null)
        {
            return AddAsync(new AssetCustomField(Guid.NewGuid()) { TenantId = TenantId, AssetId = assetId, Name = name, InstanceCustomFieldId = instanceField, Unit = unit });
        }

        private Task<List<T>> ListAsync<T>() where T : class, IEntity<Guid>
        {
            return WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<T, Guid>>().GetListAsync());
        }

        private static string Codes(List<Asset> assets) => string.Join(",", assets.Select(x => x.Code).OrderBy(x => x));

        /// <summary>
        /// Builds R, then C under R, then G under C, in that order, and returns the middle node C.
        /// </summary>
        private async Task<Asset> TreeAsync()
        {
            await AssetAsync("R");
            var c = await AssetAsync("C", a => a.ParentCode = "R");
            await AssetAsync("G", a => a.ParentCode = "C");
            return c;
        }

        private Task<T> App<T>(Func<IAssetAppService, Task<T>> call) => CallAsync(call);

        private Task App(Func<IAssetAppService, Task> call) => CallAsync(call);

        private Task<T> Remote<T>(Func<IDataRemoteService, Task<T>> call) => CallAsync(call);

        [Fact]
        public async Task Tree_climbs_and_stops_at_missing_parent()
        {
            // The field is attached to C, so G's tree must show it on its parent, and R must
            // appear two levels up.
            await FieldAsync((await TreeAsync()).Id, "f");
            await AssetAsync("O", a => a.ParentCode = "gone");
            var tree = await App(s => s.GetAssetTreeAsync("G"));
            var orphan = await App(s => s.GetAssetTreeAsync("O"));
            Assert.Equal("f", Assert.Single(tree.Parent.Fileds).Name);
            Assert.Equal("R", tree.Parent.Parent.Asset.Code);
            // A ParentCode with no matching row ends the chain with a null Parent, and an unknown
            // code returns null instead of throwing.
            Assert.Null(orphan.Parent);
            Assert.Null(await App(s => s.GetAssetTreeAsync("nope")));
        }

        [Fact]
        public async Task Children_and_list_by_codes()
        {
            await TreeAsync();
            var root = await App(s => s.GetChildrenAsync("R"));
            // The code x has no asset and is silently dropped from the result.
            var listed = await App(s => s.GetAssetListByCodeAsync(new List<string> { "R", "G", "x" }));
            // Children are nested: R's only child is C, and C's only child is G.
            Assert.Equal("G", Assert.Single(Assert.Single(root.Children).Children).Asset.Code);
            Assert.Equal(new[] { "G", "R" }, listed.Items.Select(x => x.Code).OrderBy(x => x));
        }

        [Fact]
        public async Task List_filters_by_all_tags_and_counts()
        {
            await AssetAsync("A", a => { a.AddTag("t1"); a.AddTag("t2"); });
            await AssetAsync("B", a => a.AddTag("t1"));
            await AssetAsync("C", a => a.AddTag("t2"));
            // The tag filter requires every listed tag, so only A carries both t1 and t2.
            var both = await App(s => s.GetListAsync(new GetAssetsInput { Tags = new List<string> { "t1", "t2" } }));
            var page = await App(s => s.GetListAsync(new GetAssetsInput { Tags = new List<string> { "t1" }, MaxResultCount = 1 }));
            Assert.Equal("A", Assert.Single(both.Items).Code);
            // With only t1, A and B match, so TotalCount is 2 while MaxResultCount 1 limits the
            // page to one item.
            Assert.Equal(2, page.TotalCount);
            Assert.Single(page.Items);
        }

        [Fact]
        public async Task Filter_assets_have_tree_and_state()
        {
            await AssetAsync("P");
            var due = await AssetAsync("F1", a => { a.AddTag("过滤器"); a.ParentCode = "P"; });
            var busy = await AssetAsync("F2", a => a.AddTag("过滤器"));
            await AssetAsync("F3", a => a.AddTag("过滤器"));
            await AddAsync(new AssetReplacementRemind(Guid.NewGuid(), TenantId, due.Id, "p", "v", DateTime.Now));
            var r = await AddAsync(new AssetReplacementRemind(Guid.NewGuid(), TenantId, busy.Id, "p", "v", DateTime.Now));
            // F1 has only a remind, F2 has a remind plus a record, and F3 has neither; the
            // expected states are 需更换, 更换中 and null.
            await AddAsync(new AssetReplacementRecord(Guid.NewGuid(), TenantId, busy.Id, r.Id, "t", "W", "s", "h", false));
            var result = await App(s => s.GetFilterAssetsAsync(new GetAssetsInput()));
            var states = result.Items.ToDictionary(x => x.AssetTree.Asset.Code, x => x.State);
            Assert.Equal(3, result.TotalCount);
            Assert.Equal(new[] { "需更换", "更换中", null }, new[] { states["F1"], states["F2"], states["F3"] });
            // P has no filter tag and is not counted among the 3, yet it must appear as F1's
            // parent in its tree.
            Assert.Equal("P", result.Items.First(x => x.State == "需更换").AssetTree.Parent.Asset.Code);
        }

        [Fact]
        public async Task Field_sort_follows_model_instance()
        {
            var derived = await AssetAsync("D", a => a.FromModelInstanceId = G(2, 1));
            await FieldAsync(derived.Id, "a", G(3, 3));
            await FieldAsync(derived.Id, "b");
            await FieldAsync((await AssetAsync("X")).Id, "c", G(3, 3));
            // Only fields of assets derived from instance G(2,1) that reference an instance field
            // are re-sorted. a is expected to get 3, while b (no instance field) and c (other
            // asset) stay at 0.
            await App(s => s.UpdateAssetFiledSortFromInstanceModelAsync(new UpdateAssetFiledSortFromInstanceModelDto { InstanceModelId = G(2, 1) }));
            Assert.Equal(new[] { 3, 0, 0 }, (await ListAsync<AssetCustomField>()).OrderBy(x => x.Name).Select(x => x.Sort));
        }

        [Fact]
        public async Task Reset_code_numbers_from_one()
        {
            await AssetAsync("A");
            await AssetAsync("A");
            var parent = await AssetAsync("P");
            var child = await AssetAsync("C", a => a.ParentCode = "P");
            await App(s => s.ResetCodeAsync());
            var assets = await ListAsync<Asset>();
            // Every code, duplicate or not, is renumbered from 1000001 upward.
            Assert.Equal("1000001,1000002,1000003,1000004", Codes(assets));
            // The child's ParentCode must follow its parent's new code, so links survive the
            // renumbering.
            Assert.Equal(assets.Single(x => x.Id == parent.Id).Code, assets.Single(x => x.Id == child.Id).ParentCode);
        }

        [Fact]
        public async Task Reset_only_repeated_codes()
        {
            foreach (var code in "1000001,1000002,1000002,1000004,1000006".Split(','))
            {
                await AssetAsync(code);
            }
            await App(s => s.ResetCodeOnlyRepeateAsync());
            // Only the second 1000002 is renumbered, to 1000007, one above the highest code
            // 1000006; the gaps at 1000003 and 1000005 are not filled.
            Assert.Equal("1000001,1000002,1000004,1000006,1000007", Codes(await ListAsync<Asset>()));
        }

        [Fact]
        public async Task No_code_reset_outside_a_tenant()
        {
            // Host rows with a null tenant and duplicate codes. Run with the current tenant
            // changed to none, both reset methods must leave them as H,H.
            await AddAsync(new Asset(Guid.NewGuid(), null) { Code = "H" });
            await AddAsync(new Asset(Guid.NewGuid(), null) { Code = "H" });
            var host = await WithUnitOfWorkAsync(async sp =>
            {
                var s = sp.GetRequiredService<IAssetAppService>();
                using (sp.GetRequiredService<ICurrentTenant>().Change(null))
                {
                    await s.ResetCodeAsync();
                    await s.ResetCodeOnlyRepeateAsync();
                    return await sp.GetRequiredService<IRepository<Asset, Guid>>().GetListAsync();
                }
            });
            Assert.Equal("H,H", Codes(host));
        }

        [Fact]
        public async Task Coordinates_by_code_or_id()
        {
            await AssetAsync("A");
            var b = await AssetAsync("B");
            await App(s => s.UpdateCoordinateAsync(new CoordinateDto { AssetCode = "A", Latitude = 30.5, Longitude = 120.1 }));
            await App(s => s.UpdateCoordinateAsync(new CoordinateDto { AssetId = b.Id, Latitude = 31, Longitude = 121 }));
            // A is located by AssetCode and B by AssetId; ordering by code lines the values up as
            // A's latitude and longitude, then B's.
            Assert.Equal("30.5,120.1,31,121", string.Join(",", (await ListAsync<Asset>()).OrderBy(x => x.Code).SelectMany(x => new[] { x.Latitude, x.Longitude })));
        }

        [Fact]
        public async Task Remote_property_names_from_base_data()
        {
            var a = await AssetAsync("A", x => { x.LbmId = G(1, 1); x.PositionId = G(1, 2); x.GridId = G(1, 3); x.DeviceStatuId = G(1, 4); });
            var dto = await Remote(s => s.GetAssetPropertyRemoteById(a.Id));
            // The remote DTO is expected to resolve the same base data names as the property
            // details test for the same digit pattern of ids.
            Assert.Equal("1号楼-3层-机房,3层机房,A区网格,运行中,running", string.Join(",", dto.LbmName, dto.PositionName, dto.GridName, dto.DeviceStatuName, dto.DeviceStateValue));
            // An unknown asset id returns null rather than throwing.
            Assert.Null(await Remote(s => s.GetAssetPropertyRemoteById(Guid.NewGuid())));
        }

        [Fact]
        public async Task Remote_fields_in_creation_order()
        {
            var a = await AssetAsync("A");
            await FieldAsync(a.Id, "t", unit: G(1, 5));
            await FieldAsync(a.Id, "n");
            var fields = await Remote(s => s.GetAllRootestFieldIdRemoteByAssetId(a.Id));
            // Fields come back in creation order, t then n, not by name.
            Assert.Equal(new[] { "t", "n" }, fields.Select(x => x.Name));
            // The unit id G(1,5) is expected to resolve to the name ℃.
            Assert.Equal("℃", fields[0].UnitName);
        }
    }
}
