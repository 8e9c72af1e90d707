/*
 * Tests the custom field, field group, unit limit and collect data services. Field, Limits and
 * Collect create rows through the services. Order renders asset A's fields as sort number plus
 * name, e.g. 1a3c4d, so placement and renumbering can be asserted as one string. CopyEventProbe is
 * registered as a distributed event handler and records every field copy event in a static list
 * that the copy test inspects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AM.AssetManager;
using Am.AssetProperty.Dto;
using AmManager.BaseData.Dto;
using AmManager.Shared;
using AmManager.Shared.Dto;
using Jalrinix.AmManager.DataSync;
using Microsoft.Extensions.DependencyInjection;
using OfficeOpenXml;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Xunit;
using AmManager.BaseData.App;
using Am.AssetProperty;

namespace Jalrinix.AmManager.Tests
{
    public class CustomFieldTests : AmManagerTestBase
    {
        public class CopyEventProbe : IDistributedEventHandler<CopyAssetFieldDisEvent>, ITransientDependency
        {
            /// <summary>
            /// Static list shared by every test in the process and never cleared, so assertions
            /// search it with Contains rather than expecting an exact count.
            /// </summary>
            public static readonly List<CopyAssetFieldDisEvent> Seen = new();

            public async Task HandleEventAsync(CopyAssetFieldDisEvent e) => Seen.Add(e);
        }

        /// <summary>
        /// Random asset ids with no Asset rows behind them; the field services take them as AssetId
        /// and DataKey.
        /// </summary>
        private static readonly Guid AssetA = Guid.NewGuid(), AssetB = Guid.NewGuid();
        /// <summary>
        /// Unit id that the tests expect to resolve to the name ℃.
        /// </summary>
        private static readonly Guid CelsiusUnitId = Guid.Parse("11111111-0000-0000-0000-000000000005");

        private Task<AssetCustomFieldDto> Field(string name, Guid? asset = null, DataType type = DataType.Collect, Guid? unit = null, bool ban = false) => FieldServiceAsync(s => s.CreateAsync(new AssetCustomFieldDto { AssetId = asset ?? AssetA, Name = name, DataType = type, Unit = unit, IsBanSync = ban }));

        /// <summary>
        /// Returns the UnitDetailValue id, which the in-place update test compares across two
        /// calls.
        /// </summary>
        private Task<Guid> Limits(Guid field, double max, double min = 0, Guid? unit = null, bool? isDefault = null) => CallAsync((IDataAttrUnitAppService s) => s.CreateOrUpdateUnitDetailVale(new UnitDetailValueDto { CustomFieldId = field, MaxLimit = max, MinLimit = min, DataAttrUnitId = unit, IsDefultValue = isDefault }));

        /// <summary>
        /// FieldCode is a plain string; tests that link a tag to an asset pass a field id rendered
        /// as text.
        /// </summary>
        private Task<CollectDataDto> Collect(string code, string tag) => CollectServiceAsync(s => s.CreateAsync(new CollectDataDto { FieldCode = code, CommonTag = tag }));

        private Task<T> FieldServiceAsync<T>(Func<IAssetPropertyCustomeFieldAppService, Task<T>> call) => CallAsync(call);

        private Task FieldServiceAsync(Func<IAssetPropertyCustomeFieldAppService, Task> call) => CallAsync(call);

        private Task<T> CollectServiceAsync<T>(Func<ICollectDataAppService, Task<T>> call) => CallAsync(call);

        private Task CollectServiceAsync(Func<ICollectDataAppService, Task> call) => CallAsync(call);

        /// <summary>
        /// Asserts that create throws UserFriendlyException with the duplicate-name message.
        /// </summary>
        private static async Task AssertNameTakenAsync(Func<Task> create) => Assert.Equal("已存在此名称！", (await Assert.ThrowsAsync<UserFriendlyException>(create)).Message);

        private async Task<string> Order()
        {
            var fields = await FieldServiceAsync(s => s.GetListAllAsync(new() { DataKey = AssetA }));
            return string.Join("", fields.Items.OrderBy(f => f.Sort).Select(f => f.Sort + f.Name));
        }

        [Fact]
        public async Task Field_crud_unique_names_and_sort_after_highest()
        {
            await Field("a");
            var b = await Field("b");
            var c = await Field("c", type: DataType.Number, unit: CelsiusUnitId);
            // a, b and c got sorts 1, 2 and 3 on AssetA, while AssetB's first field starts again
            // at 1, so numbering is per asset.
            Assert.Equal(1, (await Field("a", AssetB)).Sort);
            await AssertNameTakenAsync(() => Field("a"));
            await FieldServiceAsync(s => s.DeleteAsync(b.Id));
            // After b is deleted, d gets 4, one above the highest remaining sort, and does not
            // fill the gap at 2.
            await Field("d");
            Assert.Equal(c.Id, (await FieldServiceAsync(s => s.GetByIdAndName(AssetA, "c"))).Id);
            Assert.Equal("1a3c4d", await Order());
            // AllAssetField counts A's three fields (a, c and d), while GetListAsync without
            // DataKey below counts 4, including AssetB's a.
            Assert.Equal(3, (await FieldServiceAsync(s => Task.FromResult(s.AllAssetField(new() { DataKey = AssetA })))).Count);

            await Limits(c.Id, 80);
            var page = await FieldServiceAsync(s => s.GetListAsync(new() { MaxResultCount = 10 }));
            Assert.Equal(4, page.TotalCount);
            var num = page.Items.Single(f => f.Id == c.Id);
            // The number field reports its unit name ℃ and the MaxLimit 80 set through Limits.
            Assert.Equal("℃80", num.UnitName + num.UnitDetailValue.MaxLimit);
        }

        [Fact]
        public async Task GetFields_filters_and_adds_collect_data_and_units()
        {
            var n = await Field("温度", type: DataType.Number, unit: CelsiusUnitId);
            var c = await Field("标签点");
            await Field("停用", type: DataType.列表选择, ban: true);
            await Field("温度", AssetB);
            await Limits(n.Id, 80);
            // The collect row's FieldCode is the 标签点 field id, which is how that field picks up
            // CommonTag T1.
            await Collect(c.Id.ToString(), "T1");

            Task<string> Get(GetFieldsInput i)
            {
                i.DataKey = AssetA;
                return FieldServiceAsync(async s => string.Join(",", (await s.GetFieldsAsync(i)).Select(f => f.Name + f.CollectDataDto?.CommonTag + f.UnitName + f.UnitDetailValue?.MaxLimit).OrderBy(f => f)));
            }
            // IsBanSync false still returns the banned 停用, so false applies no ban filter.
            // AssetB's 温度 is excluded by DataKey.
            Assert.Equal("停用,标签点T1,温度℃80", await Get(new() { IsBanSync = false }));
            Assert.Equal("标签点T1", await Get(new() { DataType = DataType.Collect }));
            // IsBanSync true narrows to 停用, DataType Collect keeps only 标签点, and Keyword 温 matches
            // by substring.
            Assert.Equal("停用", await Get(new() { IsBanSync = true }));
            Assert.Equal("温度℃80", await Get(new() { Keyword = "温" }));
        }

        [Fact]
        public async Task Moving_later_or_earlier_renumbers_between()
        {
            await Field("a");
            var b = await Field("b");
            foreach (var n in "cde")
            {
                await Field(n.ToString());
            }
            // Moving b from 2 to 5 shifts c, d and e up one place: 1a2b3c4d5e becomes 1a2c3d4e5b.
            await FieldServiceAsync(s => s.ChangeFieldSortNum(new() { Id = b.Id, SortNum = 5 }));
            Assert.Equal("1a2c3d4e5b", await Order());
            // Moving back to 2 shifts them down again, restoring 1a2b3c4d5e.
            await FieldServiceAsync(s => s.ChangeFieldSortNum(new() { Id = b.Id, SortNum = 2 }));
            Assert.Equal("1a2b3c4d5e", await Order());
        }

        [Fact]
        public async Task Ban_sync_toggles_and_copy_is_named_placed_and_sent()
        {
            var t = await Field("Temp", type: DataType.Number, unit: CelsiusUnitId);
            await Field("x");
            await Limits(t.Id, 80, 2);
            // The first toggle turns IsBanSync on; the second toggle at the end turns it off
            // again.
            await FieldServiceAsync(s => s.ChangeFieldIsBanSync(new() { Field = t.Id }));
            Assert.True((await FieldServiceAsync(s => s.GetAsync(t.Id))).IsBanSync);

            var c1 = await FieldServiceAsync(s => s.CopyAssetField(new() { Field = t.Id }));
            var c2 = await FieldServiceAsync(s => s.CopyAssetField(new() { Field = t.Id }));
            // The copies are placed after the highest sort: x holds 2, so Temp-副本 gets 3, and the
            // next copy, whose name is now taken, becomes Temp-副本(1) at 4.
            Assert.Equal("Temp-副本/3/Temp-副本(1)/4", $"{c1.Name}/{c1.Sort}/{c2.Name}/{c2.Sort}");
            // The copy keeps the unit but starts with IsBanSync false even though the source was
            // banned.
            Assert.Equal((CelsiusUnitId, false), (c1.Unit.Value, c1.IsBanSync));
            var limits = await CallAsync((IDataAttrUnitAppService s) => s.GetUnitDetailValue(new CustomField { Field = c1.Id }));
            // The copy gets its own limits row with MaxLimit 80 and MinLimit 2.
            Assert.Equal("80/2", $"{limits.MaxLimit}/{limits.MinLimit}");
            // The copy event must carry the old and new field ids and the current tenant.
            Assert.Contains(CopyEventProbe.Seen, e => e.OldAssetField == t.Id && e.NewAssetField == c1.Id && e.TenantId == TenantId);

            await FieldServiceAsync(s => s.ChangeFieldIsBanSync(new() { Field = t.Id }));
            Assert.False((await FieldServiceAsync(s => s.GetAsync(t.Id))).IsBanSync);
        }

        [Fact]
        public async Task Groups_unique_placed_last_linked_once()
        {
            // Groups are requested with Sort 9, yet they come back as 1, 2 and 3 per asset, so
            // create assigns the position itself.
            Task<AssetCustomFieldGroupDto> Group(string name, Guid asset) => CallAsync((IAssetPropertyCustomeFieldGroupService s) => s.CreateAsync(new AssetCustomFieldGroupDto { AssetId = asset, Name = name, Sort = 9 }));
            Task<string> List() => CallAsync((IAssetPropertyCustomeFieldGroupService s) => Task.FromResult(string.Join(",", s.GetCustomFieldGroups(new() { DataKey = AssetA }).Select(g => $"{g.Sort}{g.Name}{g.IsLinkField}"))));
            var g1 = await Group("g1", AssetA);
            var g2 = await Group("g2", AssetA);
            var g3 = await Group("g3", AssetA);
            Assert.Equal(1, (await Group("g1", AssetB)).Sort);
            await AssertNameTakenAsync(() => Group("g1", AssetA));
            // Update does honour the given Sort, moving g1b to 7, after g2 at 2.
            await CallAsync((IAssetPropertyCustomeFieldGroupService s) => s.UpdateAsync(g1.Id, new AssetCustomFieldGroupDto { AssetId = AssetA, Name = "g1b", Sort = 7 }));
            await CallAsync((IAssetPropertyCustomeFieldGroupService s) => s.DeleteAsync(g3.Id));

            var f = await Field("f");
            var link = new LinkFieldToGroupInput { FieldId = f.Id, GroupId = g2.Id };
            await FieldServiceAsync(s => s.LinkFieldToGroupAsync(link));
            await FieldServiceAsync(s => s.LinkFieldToGroupAsync(link));
            // Linking the same pair twice stores one detail row; this repository is keyed by int.
            Assert.Equal(1, await WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<AssetCustomFieldGroupDetail, int>>().CountAsync(d => d.FieldId == f.Id)));
            // The list format is Sort, Name and IsLinkField; only g2 has a linked field.
            Assert.Equal("2g2True,7g1bFalse", await List());

            await FieldServiceAsync(s => s.UnLinkFieldFromGroupAsync(new() { FieldId = f.Id, GroupId = g2.Id }));
            // Unlinking clears g2's IsLinkField.
            Assert.Equal("2g2False,7g1bFalse", await List());
        }

        [Fact]
        public async Task Unit_limits_created_then_updated_in_place()
        {
            Guid field = Guid.NewGuid(), kw = Guid.Parse("11111111-0000-0000-0000-000000000006");
            var id = await Limits(field, 80, 0, CelsiusUnitId, true);
            // A second call for the same field updates the existing row and returns the same id.
            Assert.Equal(id, await Limits(field, 90, 1, kw));
            var v = await CallAsync((IDataAttrUnitAppService s) => s.GetUnitDetailValue(new CustomField { Field = field }));
            // IsDefultValue was null on the update and stays True, so a null leaves the stored
            // flag unchanged.
            Assert.Equal($"{id}/90/1/{kw}/True", $"{v.Id}/{v.MaxLimit}/{v.MinLimit}/{v.DataAttrUnitId}/{v.IsDefultValue}");
        }

        [Fact]
        public async Task Collect_data_crud_and_tag_to_asset()
        {
            var asset = new Asset(Guid.NewGuid(), TenantId) { Name = "冷水机组" };
            await WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<Asset, Guid>>().InsertAsync(asset));
            var code = (await Field("f", asset.Id)).Id.ToString();
            var row = await Collect(code, "T0");
            await CollectServiceAsync(s => s.UpdateAsync(row.Id, new CollectDataDto { FieldCode = code, CommonTag = "T1" }));

            Assert.Equal("T1", (await CollectServiceAsync(s => Task.FromResult(s.CollectDataByFieldCode(new CollectDataInput { FieldCode = code })))).CommonTag);
            Assert.Equal("T1", await CollectServiceAsync(s => s.GetTagIdByFieldCodeAsync(code)));
            // The tag resolves to its FieldCode, which is the field id, and from there to the
            // asset that owns the field.
            Assert.Equal("冷水机组", (await CollectServiceAsync(s => s.GetAssetByTagIdAsync("T1"))).Name);
            // The old tag T0 no longer matches after the update.
            Assert.Null(await CollectServiceAsync(s => s.GetAssetByTagIdAsync("T0")));

            await CollectServiceAsync(s => s.DeleteAsync(row.Id));
            Assert.Equal(0, (await CollectServiceAsync(s => s.GetListAsync(new()))).TotalCount);
            await Collect("测试（务必删除）", "T2");
            // The FieldCode 测试（务必删除） is not a field id, so no asset is found for T2.
            Assert.Null(await CollectServiceAsync(s => s.GetAssetByTagIdAsync("T2")));
        }

        [Fact]
        public async Task Excel_export_then_import_skips_stored_pairs()
        {
            var first = await Collect("P1", "T1");
            await Collect("P2", "T2");
            var file = await CollectServiceAsync(s => Task.FromResult(s.CollectDataToExcel()));
            var empty = await CollectServiceAsync(s => Task.FromResult(s.CollectEmptyDataToExcel()));
            // The export has a header row followed by one row per pair; the empty template holds
            // the header plus one 测试（务必删除） row.
            Assert.Equal("属性,标签,P1,T1,P2,T2", Cells(file.FilePath, 3));
            Assert.Equal("属性,标签,测试（务必删除）,测试（务必删除）", Cells(empty.FilePath, 2));

            await CollectServiceAsync(s => s.DeleteAsync(first.Id));
            // After P1 is deleted, the import restores it and skips P2, which is still stored,
            // leaving one row each.
            await CollectServiceAsync(s => s.ExcelToPropertyByFileName(file.FileName));
            var rows = await CollectServiceAsync(s => s.GetListAsync(new()));
            Assert.Equal("P1T1,P2T2", string.Join(",", rows.Items.Select(r => r.FieldCode + r.CommonTag).OrderBy(r => r)));
        }

        private static string Cells(string path, int rows)
        {
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets[0];
                // Indices 2 to 2*rows+1 map i to row i/2 and column 1+i%2, reading each row left
                // to right: i=2 gives A1, i=3 gives B1 and i=4 gives A2.
                return string.Join(",", Enumerable.Range(2, rows * 2).Select(i => sheet.Cells[i / 2, 1 + i % 2].Text));
            }
        }
    }
}
