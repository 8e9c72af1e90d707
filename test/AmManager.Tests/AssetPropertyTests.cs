/*
 * Exercises the asset property service end to end against the test database. Each test seeds Asset
 * rows and their related entities through New and Add, calls the service through Svc or Do, and
 * then checks either the returned DTOs or rows read back with Find and All. Seeding and reads each
 * run inside WithUnitOfWorkAsync, so a later call sees rows that were already committed. Cache
 * behaviour is checked by reading an asset once before changing it and again afterwards. B builds
 * the fixed ids under which the base data lookups are expected to resolve to the names asserted
 * below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AM.AssetManager;
using Am.AssetProperty;
using Am.AssetProperty.Dto;
using AmManager.BaseData;
using AmManager.Shared;
using Jalrinix.AmManager.DataSync;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.AmManager.Tests
{
    public class AssetPropertyTests : AmManagerTestBase
    {
        /// <summary>
        /// Model instance id set as FromModelInstanceId on the assets that the instance listing and
        /// copy tests expect to be grouped together.
        /// </summary>
        private static readonly Guid Inst = Guid.Parse("22222222-0000-0000-0000-000000000001");
        /// <summary>
        /// Short alias for DataType.列表选择, the type the list-category tests give to fields that
        /// carry a ListCategory.
        /// </summary>
        private const DataType L = DataType.列表选择;

        [Fact]
        public async Task Details_carry_tags_binding_and_base_data_names()
        {
            // B(1) to B(4) are the ids at which the LBM, position, grid and device status names
            // asserted below are expected to be found; the status id yields both DeviceStatuName
            // and DeviceStateValue.
            var a = new Asset(Guid.NewGuid(), TenantId) { Name = "K", Code = "K", LbmId = B(1), PositionId = B(2), GridId = B(3), DeviceStatuId = B(4) };
            a.AddTag("t");
            // The binding row is inserted ahead of the asset in the same unit of work. The
            // null-conditional on BIMBindingAssetDto turns a missing binding into an array
            // mismatch instead of a NullReferenceException.
            await Add(new BIMBindingAsset(Guid.NewGuid()) { AssetId = a.Id, BIMCode = "BIM", TenantId = TenantId }, a);
            var d = await Svc(s => s.GetAssetPropertyById(a.Id));
            Assert.Equal(new[] { "1号楼-3层-机房", "3层机房", "A区网格", "运行中", "running", "BIM", "t" },
                new[] { d.LbmName, d.PositionName, d.GridName, d.DeviceStatuName, d.DeviceStateValue, d.BIMBindingAssetDto?.BIMCode, d.Tags.Single() });
            // New-style seeding sets Code equal to the name, so GetByCodeAsync("K") must return
            // this same asset.
            Assert.Equal(a.Id, (await Svc(s => s.GetByCodeAsync("K"))).Id);
        }

        [Fact]
        public async Task Instance_list_pages_filters_and_flags_another_version()
        {
            // Three assets share Inst and PD gets a fresh id, so the instance listing must count 3
            // and never include PD.
            Action<Asset> i = x => x.FromModelInstanceId = Inst;
            var same = await New("PA", i);
            var old = await New("PB", i);
            await New("VC", i);
            await New("PD", x => x.FromModelInstanceId = Guid.NewGuid());
            // PA gets version v3 and PB gets v2, while VC has no version row; the test expects
            // exactly PB to be flagged IsUpdate.
            await Add(Ver(same.Id, "v3"), Ver(old.Id, "v2"));
            // Lambda wrapping GetAssetPropertyByInstance for the fixed instance, taking skip, max
            // and an optional name filter.
            var q = (int skip, int max, string name) => Svc(s => s.GetAssetPropertyByInstance(Inst, skip, max, name));
            var all = await q(0, 9, null);
            Assert.Equal(3, all.TotalCount);
            Assert.Equal("PB", all.Items.Single(x => x.IsUpdate).Name);
            // The name filter "P" matches PA and PB but not VC, giving 2. Skip 1 with max 1 must
            // return one item out of the 3.
            Assert.Equal(2, (await q(0, 9, "P")).TotalCount);
            Assert.Single((await q(1, 1, null)).Items);
        }

        [Fact]
        public async Task Search_filters_each_criterion_sorts_and_pages()
        {
            var dep = Guid.NewGuid();
            // hit alone satisfies every single-criterion filter below. SearchLike "-1" matches
            // only the Name Pump-1, which shows that the text search covers Name. "Pump" also
            // reaches Fan through its Code Pump9, which shows that it covers Code too.
            var hit = await New("Pump-1", x => { x.Code = "C3"; x.PositionId = B(2); x.DepartmentId = dep; x.LbmId = B(1); x.GridId = B(3); x.Crucial = true; x.DeviceStatuId = B(4); });
            await New("Pump-2", x => x.Code = "C1");
            await New("Fan", x => x.Code = "Pump9");
            var q = (SearchAssetProperty f) => Svc(s => s.GetAllAssetProperty(f));
            foreach (var f in new SearchAssetProperty[] { new() { PositionId = B(2) }, new() { DepartmentId = dep }, new() { LbmId = B(1) }, new() { GridId = B(3) },
                new() { Crucial = true }, new() { DeviceStatuId = B(4) }, new() { SearchLike = "-1" } })
            {
                // Each filter must return exactly one item, and it must be hit.
                Assert.Equal(hit.Id, Assert.Single((await q(f)).Items).Id);
            }
            Assert.Equal(3, (await q(new() { SearchLike = "Pump" })).TotalCount);
            // With no Sorting the expected order Pump-2, Pump-1, Fan matches ascending Code (C1,
            // C3, Pump9), not name order or creation order.
            Assert.Equal(new[] { "Pump-2", "Pump-1", "Fan" }, (await q(new())).Items.Select(x => x.Name));
            // "Name desc" gives Pump-2, Pump-1, Fan; skipping 1 and taking 1 leaves Pump-1.
            Assert.Equal("Pump-1", Assert.Single((await q(new() { Sorting = "Name desc", SkipCount = 1, MaxCount = 1 })).Items).Name);
        }

        [Fact]
        public async Task Search_with_custom_fields()
        {
            var a = await New("A");
            var b = await New("B");
            await New("C");
            // a gets a list field in category RunState, b gets a field with DataType 0, and C has
            // none. Both the DataType filter and the category filter must isolate a.
            await Add(Field(a.Id, L, "RunState"), Field(b.Id, 0));
            var q = (SearchWithCustomField f) => Svc(s => s.PostAllAssetProperty(f));
            Assert.Equal(a.Id, Assert.Single((await q(new() { DataType = L })).Items).Id);
            Assert.Equal(a.Id, Assert.Single((await q(new() { BaseDataFilters = { new() { ListCategory = "RunState" } } })).Items).Id);
        }

        [Fact]
        public async Task Rename_keeps_names_unique_and_the_cache_follows()
        {
            var a = await New("A");
            await New("B");
            // Reading details before the rename means the final read checks that a stale "A" is
            // not served afterwards.
            await Svc(s => s.GetAssetPropertyById(a.Id));
            // Renaming to B, a name another asset already uses, is awaited directly, so it must
            // not throw, and the stored name must stay A.
            await Do(s => s.ReNameAssetPropertyAsync(new() { Id = a.Id, OldName = "A", NewName = "B" }));
            Assert.Equal("A", (await Find(a.Id)).Name);
            await Do(s => s.ReNameAssetPropertyAsync(new() { Id = a.Id, OldName = "A", NewName = "C" }));
            // rename clears no cache: the entity-change handler does
            Assert.Equal("C", (await Svc(s => s.GetAssetPropertyById(a.Id))).Name);
        }

        [Fact]
        public async Task Edit_replaces_tags_derives_expiry_and_the_cache_follows()
        {
            var a = await New("A", null, "keep", "drop");
            await Svc(s => s.GetAssetPropertyById(a.Id));
            // ValidOfMonth 6 is expected to set ExpireDate to today plus six months, compared by
            // date only.
            await Do(s => s.EditAssetPropertyAsync(new() { Id = a.Id, Name = "A2", ValidOfMonth = 6, Tags = new() { "keep", "new" } }));
            var row = await Find(a.Id);
            // Tags are replaced, not merged: drop disappears, keep stays and new is added.
            Assert.Equal("keep new", string.Join(" ", row.Tags.Select(t => t.Text).OrderBy(t => t)));
            Assert.Equal(DateTime.Now.AddMonths(6).Date, row.ExpireDate?.Date);
            var d = await Svc(s => s.GetAssetPropertyById(a.Id));
            // Reading the details again must show both the new name and the new tag set, not the
            // copy read before the edit.
            Assert.Equal("A2 keep new", string.Join(" ", d.Tags.OrderBy(t => t).Prepend(d.Name)));
            // Passing Tags as null clears every tag rather than leaving the existing ones
            // untouched.
            await Do(s => s.EditAssetPropertyAsync(new() { Id = a.Id, Name = "A2", Tags = null }));
            Assert.Empty((await Find(a.Id)).Tags);
        }

        [Fact]
        public async Task Upload_sets_images_and_accessories()
        {
            var a = await New("A");
            // Only Image and Image2 are given, so Image1 and Image3 must stay null. Each supplied
            // file id is expected to produce one AssetAccessory row.
            await Do(s => s.UploadAssetPropertyImage(new() { AssetId = a.Id, Image = "p0", Image2 = "p2" }));
            var row = await Find(a.Id);
            Assert.Equal(new[] { "p0", null, "p2", null }, new[] { row.Image, row.Image1, row.Image2, row.Image3 });
            Assert.Equal(new[] { "p0", "p2" }, (await All<AssetAccessory>()).Select(x => x.FileId).OrderBy(x => x));
        }

        [Fact]
        public async Task Delete_removes_asset_parts_and_cached_code()
        {
            var a = await New("A");
            var f = Field(a.Id, 0);
            var g = Group(a.Id, "g");
            // The field is linked to the group and an accessory is attached, giving one row in
            // each dependent table; all four tables must be empty after the delete.
            await Add(f, g, Link(f, g), new AssetAccessory(Guid.NewGuid()) { AssetId = a.Id });
            // Looking up the code before the delete lets the later null result show that the code
            // lookup no longer returns the removed asset.
            await Svc(s => s.GetByCodeAsync("A"));
            await Do(s => s.DeleteAssetPropertyAsync(a.Id));
            Assert.Null(await Find(a.Id));
            Assert.Null(await Svc(s => s.GetByCodeAsync("A")));
            Assert.Empty(await All<AssetCustomField>());
            Assert.Empty(await All<AssetCustomFieldGroup>());
            Assert.Empty(await All<AssetCustomFieldGroupDetail>());
            Assert.Empty(await All<AssetAccessory>());
        }

        [Fact]
        public async Task Copy_names_and_carries_fields_groups_limits_version()
        {
            var src = await New("K", x => x.FromModelInstanceId = Inst, "t");
            // An asset with Code 1000002 exists, so the copy is expected to receive 1000003, one
            // above it.
            await New("1000002");
            var num = Field(src.Id, 0);
            var txt = Field(src.Id, DataType.Collect);
            var g1 = Group(src.Id, "g1");
            var g2 = Group(src.Id, "g2");
            // The source carries two fields in two groups, a MaxLimit of 80 on the DataType 0
            // field and version v2, all of which the copy must reproduce.
            await Add(num, txt, g1, g2, Link(num, g1), Link(txt, g2), new UnitDetailValue(Guid.NewGuid()) { CustomFieldId = num.Id, MaxLimit = 80 }, Ver(src.Id, "v2"));
            var copy = await Svc(s => s.CopyAssetAsync(src.Id));
            // The first copy appends -副本. A second copy of the same source adds (1) because that
            // name is taken, while a fresh asset N gets plain N-副本.
            Assert.Equal(("K-副本", "1000003"), (copy.Name, copy.Code));
            Assert.Equal("K-副本(1)", (await Svc(s => s.CopyAssetAsync(src.Id))).Name);
            Assert.Equal("N-副本", (await Svc(async s => await s.CopyAssetAsync((await New("N")).Id))).Name);
            Assert.Equal("t", copy.Tags.Single());
            var fields = (await All<AssetCustomField>()).Where(x => x.AssetId == copy.Id).ToList();
            var groups = (await All<AssetCustomFieldGroup>()).Where(x => x.AssetId == copy.Id).ToList();
            var links = await All<AssetCustomFieldGroupDetail>();
            // Field names come from DataType.ToString, so 0 appears as Number. Each copied field
            // must sit in the copied group that matches its source field's group: Number with g1
            // and Collect with g2.
            Assert.Equal(new[] { "Collect:g2", "Number:g1" }, fields.Select(x => x.Name + ":" + groups.Single(y => y.Id == links.Single(l => l.FieldId == x.Id).GroupId).Name).OrderBy(x => x));
            // The copied DataType 0 field keeps MaxLimit 80 through a new UnitDetailValue row
            // keyed by the copied field id.
            Assert.Equal(80, Assert.Single(await All<UnitDetailValue>(), u => u.CustomFieldId == fields.Single(x => x.DataType == 0).Id).MaxLimit);
            var version = Assert.Single(await All<AssetVersion>(), v => v.DataKey == copy.Id);
            // The copy gets its own AssetVersion keyed by its id, with DataType Asset and the
            // source's version v2.
            Assert.Equal((CustomFieldDataType.Asset, "v2"), (version.DataType, version.Version));
        }

        [Fact]
        public async Task A_copied_list_field_keeps_its_category_and_options()
        {
            var src = await New("K");
            var list = Field(src.Id, L, "RunState");
            list.ListValue = "运行,停机";
            await Add(list, Ver(src.Id, "v1"));
            var copy = await Svc(s => s.CopyAssetAsync(src.Id));
            var field = Assert.Single(await All<AssetCustomField>(), x => x.AssetId == copy.Id);
            // A copied list field keeps both its category and its comma-separated options
            // unchanged.
            Assert.Equal(("RunState", "运行,停机"), (field.ListCategory, field.ListValue));
            var found = await Svc(s => s.PostAllAssetProperty(new() { BaseDataFilters = { new() { ListCategory = "RunState" } } }));
            // After copying, both source and copy match the RunState category filter.
            Assert.Equal(new[] { copy.Id, src.Id }.OrderBy(x => x), found.Items.Select(x => x.Id).OrderBy(x => x));
            // Two RunState fields now exist, yet only one category is listed; its name comes from
            // the dictionary while Value keeps the key.
            var category = Assert.Single((await Svc(s => s.GetAssetCustomDataListCategoriesAsync())).Items);
            Assert.Equal(("运行状态", "RunState"), (category.Name, category.Value));
        }

        [Fact]
        public async Task List_categories_are_named_from_the_dictionary()
        {
            var a = await New("A");
            // The two RunState fields collapse to one category. Own, which the dictionary does not
            // name, uses its key as its name. The Brand field is not list-typed and is left out.
            await Add(Field(a.Id, L, "RunState"), Field(a.Id, L, "RunState"), Field(a.Id, L, "Own"), Field(a.Id, 0, "Brand"));
            var r = await Svc(s => s.GetAssetCustomDataListCategoriesAsync());
            // Ordinal ordering puts "Own" (ASCII) before the CJK name, so the expected order does
            // not depend on culture.
            Assert.Equal(new[] { "Own:Own", "运行状态:RunState" }, r.Items.Select(x => x.Name + ":" + x.Value).OrderBy(x => x, StringComparer.Ordinal));
        }

        /// <summary>
        /// Appends one digit to the last group, e.g. B(3) is 11111111-0000-0000-0000-000000000003.
        /// n must be 0 to 9, or Guid.Parse throws on the 13-digit group.
        /// </summary>
        private static Guid B(int n) => Guid.Parse("11111111-0000-0000-0000-00000000000" + n);

        /// <summary>
        /// Version row whose DataKey is the asset id; its DataType is left unset.
        /// </summary>
        private static AssetVersion Ver(Guid key, string v) => new(Guid.NewGuid()) { DataKey = key, Version = v, TenantId = TenantId };

        /// <summary>
        /// Name is the enum name, so two fields of one type on the same asset share a name, as the
        /// RunState pair in the category test does.
        /// </summary>
        private static AssetCustomField Field(Guid asset, DataType type, string category = null) =>
            new(Guid.NewGuid()) { AssetId = asset, DataType = type, Name = type.ToString(), ListCategory = category, TenantId = TenantId };

        private static AssetCustomFieldGroup Group(Guid asset, string name) => new(Guid.NewGuid()) { AssetId = asset, Name = name, TenantId = TenantId };

        /// <summary>
        /// Group-detail link built without an id, unlike the other seeded entities.
        /// </summary>
        private static AssetCustomFieldGroupDetail Link(AssetCustomField f, AssetCustomFieldGroup g) => new() { FieldId = f.Id, GroupId = g.Id };

        /// <summary>
        /// Service call that returns a value, run through the base CallAsync.
        /// </summary>
        private Task<T> Svc<T>(Func<IAssetPropertyAppService, Task<T>> call) => CallAsync(call);

        /// <summary>
        /// Void counterpart of Svc for commands whose effect is checked by reading rows afterwards.
        /// </summary>
        private Task Do(Func<IAssetPropertyAppService, Task> call) => CallAsync(call);

        /// <summary>
        /// Returns null when the row is gone, which the delete test relies on.
        /// </summary>
        private Task<Asset> Find(Guid id) => WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<Asset, Guid>>().FindAsync(id));

        private Task<List<T>> All<T>() where T : class, IEntity => WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<T>>().GetListAsync());

        /// <summary>
        /// Inserts mixed entity types in argument order within one unit of work.
        /// </summary>
        private Task Add(params object[] items) => WithUnitOfWorkAsync(async sp =>
        {
            foreach (var item in items)
            {
                // The repository type is built from each item's runtime type, so every seeded type
                // needs a registered IRepository<T>, or GetRequiredService throws.
                var repository = typeof(IRepository<>).MakeGenericType(item.GetType());
                // InsertAsync is invoked by reflection with autoSave false; the null for the
                // cancellation token becomes its default value.
                await (Task)repository.GetMethod("InsertAsync").Invoke(sp.GetRequiredService(repository), new[] { item, false, null });
            }
        });

        /// <summary>
        /// Code is set to the name so code lookups and copy numbering can use it; set runs before
        /// the tags are added, and the asset is inserted once.
        /// </summary>
        private async Task<Asset> New(string name, Action<Asset> set = null, params string[] tags)
        {
            var asset = new Asset(Guid.NewGuid(), TenantId) { Name = name, Code = name };
            set?.Invoke(asset);
            foreach (var tag in tags)
            {
                asset.AddTag(tag);
            }
            await Add(asset);
            return asset;
        }
    }
}
