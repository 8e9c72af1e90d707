/*
 * Covers the base-data services: positions and grids, device groups and their statuses, asset
 * cameras, wireless access points with their IMEI sightings, and BIM bindings with Excel export
 * and import. Every call goes through the base CallAsync with the service type as a generic
 * argument, and results are checked only through later service calls or the repository.
 * Synchronous methods are wrapped in Task.FromResult to fit the same helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AmManager.BaseData.App;
using Jalrinix.AbpExtensions.EpPlus;
using Jalrinix.AmManager.BaseData;
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.Cameras;
using Jalrinix.AmManager.Cameras.Dtos;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.WirelessAccessPoint;
using Jalrinix.AmManager.WirelessAccessPoint.Dtos;
using Jalrinix.TerminalManagement.AppRecord;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.AmManager.Tests
{
    public class BaseDataTests : AmManagerTestBase
    {
        [Fact]
        public async Task Positions_and_grids_are_listed()
        {
            var p1 = await CallAsync<PositionAppService, PositionDto>(s => s.CreateAsync(new PositionDto { Name = "P1" }));
            await CallAsync<PositionAppService, PositionDto>(s => s.CreateAsync(new PositionDto { Name = "P2" }));
            // Deleting P1 must leave only P2 in the position list.
            await CallAsync<PositionAppService>(s => s.DeleteAsync(p1.Id));
            var g = await CallAsync<GridAppService, GridDto>(s => s.CreateAsync(new GridDto { Name = "G" }));
            // The update renames the grid in place, so the single grid keeps the id returned at
            // creation.
            await CallAsync<GridAppService, GridDto>(s => s.UpdateAsync(g.Id, new GridDto { Name = "G2" }));

            var positions = await CallAsync<PositionAppService, List<PositionDto>>(s => s.GetPositionsAsync());
            var grids = await CallAsync<GridAppService, List<GridDto>>(s => s.GetGridsAsync());

            Assert.Equal("P2", Assert.Single(positions).Name);
            Assert.Equal(("G2", g.Id), (Assert.Single(grids).Name, grids[0].Id));
        }

        private Task<List<DeviceGroupStatusDto>> GroupsAsync() =>
            CallAsync<EquipRuningStatuService, List<DeviceGroupStatusDto>>(s => s.GetDeviceGroupStatuAsync());

        [Fact]
        public async Task Device_groups_are_renamed_by_id_and_list_their_statuses()
        {
            await CallAsync<EquipRuningStatuService>(s => s.CreateDeviceGroupStatuAsync(new DeviceGroupStatusinput { DeviceGroupName = "A" }));
            var id = (await GroupsAsync()).Single().Id;
            // Passing an existing DeviceGroupId renames that group instead of adding a second one,
            // so exactly one group named B remains.
            await CallAsync<EquipRuningStatuService>(s => s.CreateDeviceGroupStatuAsync(new DeviceGroupStatusinput { DeviceGroupId = id, DeviceGroupName = "B" }));
            await CallAsync<EquipRuningStatuService, DeviceStatusDto>(s => s.CreateAsync(new DeviceStatusDto { Name = "运行", DeviceGroupId = id }));

            var group = Assert.Single(await GroupsAsync());
            // GetDeviceStatusByGroupId is synchronous, hence the Task.FromResult wrapper.
            var byGroup = await CallAsync<EquipRuningStatuService, List<DeviceStatusDto>>(s => Task.FromResult(s.GetDeviceStatusByGroupId(new DeviceGroupIdInut { DeviceGroupId = id })));

            Assert.Equal(("B", id), (group.DeviceGroupName, group.Id));
            Assert.Equal("运行", Assert.Single(group.DeviceStatuses).Name);
            Assert.Equal("运行", Assert.Single(byGroup).Name);
        }

        [Fact]
        public async Task A_device_group_in_use_is_not_deleted()
        {
            await CallAsync<EquipRuningStatuService>(s => s.CreateDeviceGroupStatuAsync(new DeviceGroupStatusinput { DeviceGroupName = "A" }));
            var input = new DeviceGroupIdInut { DeviceGroupId = (await GroupsAsync()).Single().Id };
            var status = await CallAsync<EquipRuningStatuService, DeviceStatusDto>(s => s.CreateAsync(new DeviceStatusDto { Name = "停机", DeviceGroupId = input.DeviceGroupId }));

            // The delete is refused while a status still points at the group, and the group stays;
            // once the status is deleted, the same input succeeds.
            var error = await Assert.ThrowsAsync<UserFriendlyException>(() => CallAsync<EquipRuningStatuService>(s => s.DeleteDeviceGroupStatuAsync(input)));
            Assert.Equal("存在设备状态数据，无法删除", error.Message);
            Assert.Single(await GroupsAsync());

            await CallAsync<EquipRuningStatuService>(s => s.DeleteAsync(status.Id));
            await CallAsync<EquipRuningStatuService>(s => s.DeleteDeviceGroupStatuAsync(input));
            Assert.Empty(await GroupsAsync());
        }

        [Fact]
        public async Task Cameras_are_listed_and_paged_per_asset()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // Cameras c1, c2 and c3 belong to asset a, with x for asset b created in between.
            foreach (var (asset, name) in new[] { (a, "c1"), (a, "c2"), (b, "x"), (a, "c3") })
            {
                await CallAsync<IAssetCameraAppService, AssetCameraDto>(s => s.CreateAsync(new AssetCameraCreateDto { AssetId = asset, Name = name, Url = "rtsp://" + name }));
            }

            var page = await CallAsync<IAssetCameraAppService, PagedResultDto<AssetCameraDto>>(s => s.GetListAsync(new AssetCameraRequestDto { AssetId = a, SkipCount = 1, MaxResultCount = 5 }));
            var all = await CallAsync<IAssetCameraAppService, ListResultDto<AssetCameraDto>>(s => s.GetListAllAsync(b));

            Assert.Equal(3, page.TotalCount);
            // Skipping 1 of a's three cameras leaves c2 and c3 in creation order, and TotalCount
            // ignores the paging.
            Assert.Equal(new[] { "c2", "c3" }, page.Items.Select(x => x.Name));
            Assert.Equal("rtsp://x", Assert.Single(all.Items).Url);
        }

        /// <summary>
        /// The access point's Name equals its BSSID, and each one gets a fresh asset id.
        /// </summary>
        private Task<AssetAPDto> CreateApAsync(string bssid) =>
            CallAsync<IAssetAPAppService, AssetAPDto>(s => s.CreateAsync(new CreateUpdateAssetAPDto { AssetId = Guid.NewGuid(), Name = bssid, Bssid = bssid }));

        [Fact]
        public async Task An_access_point_is_found_by_bssid_in_any_notation()
        {
            var ap = await CreateApAsync("AABBCCDDEE01");

            // The BSSID is stored as uppercase hex without separators but looked up in lowercase
            // with colons, so the lookup must normalise case and separators.
            var found = await CallAsync<IAssetAPAppService, AssetAPDto>(s => s.GetByBssidAsync("aa:bb:cc:dd:ee:01"));

            Assert.Equal(ap.Id, found.Id);
        }

        [Fact]
        public async Task Sightings_of_an_imei_carry_their_access_point()
        {
            var ap1 = await CreateApAsync("AABBCCDDEE01");
            var ap2 = await CreateApAsync("AABBCCDDEE02");

            // Only the two access points are inserted here; the search is expected to find two
            // records for this IMEI, each carrying its access point, ap2 first.
            var result = await CallAsync<IAssetAPAppService, PagedResultDto<AssetAPRecordDto>>(s => s.GetListByImeiAsync(new ImeiRecordSearchInput { Imei = "860000000000001", MaxResultCount = 10 }));

            Assert.Equal(2, result.TotalCount);
            Assert.Equal(new Guid?[] { ap2.Id, ap1.Id }, result.Items.Select(x => x.AssetAP?.Id));
        }

        private Task<PagedResultDto<BIMBindingAssetDto>> BindingsAsync() =>
            CallAsync<IBIMBindingService, PagedResultDto<BIMBindingAssetDto>>(s => s.GetListAsync(new GetBIMBindingInput { MaxResultCount = 10 }));

        private Task CreateBindingAsync(Guid assetId, string code) =>
            CallAsync<IBIMBindingService, BIMBindingAssetDto>(s => s.CreateAsync(new BIMBindingCreateDto { AssetId = assetId, BIMCode = code }));

        [Fact]
        public async Task A_BIM_pair_is_stored_once_and_can_be_edited()
        {
            var asset = Guid.NewGuid();
            await CreateBindingAsync(asset, "BIM-1");
            // Creating the same asset and code pair twice stores one row.
            await CreateBindingAsync(asset, "BIM-1");

            var row = Assert.Single((await BindingsAsync()).Items);
            // The update changes only the BIM code, so the lookup by asset must return the same
            // row id with BIM-2.
            await CallAsync<IBIMBindingService, BIMBindingAssetDto>(s => s.UpdateAsync(row.Id, new BIMBindingUpdateDto { BIMCode = "BIM-2" }));
            var byAsset = await CallAsync<IBIMBindingService, BIMBindingAssetDto>(s => s.GetBIMByAssetId(asset));
            Assert.Equal(("BIM-2", row.Id), (byAsset.BIMCode, byAsset.Id));

            await CallAsync<IBIMBindingService>(s => s.DeleteAsync(row.Id));
            Assert.Equal(0, (await BindingsAsync()).TotalCount);
            // The empty template is written to disk, and its FilePath must exist.
            var template = await CallAsync<IBIMBindingService, FileDto>(s => Task.FromResult(s.BIMEmptyDataToExcel()));
            Assert.True(File.Exists(template.FilePath));
        }

        [Fact]
        public async Task Exported_BIM_bindings_import_again()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            await CreateBindingAsync(a, "BIM-A");
            await CreateBindingAsync(b, "BIM-B");
            var file = await CallAsync<IBIMBindingService, FileDto>(s => Task.FromResult(s.BIMDataToExcel()));
            // All bindings are deleted directly through the repository, so the import starts from
            // an empty table.
            await WithUnitOfWorkAsync(sp => sp.GetRequiredService<IRepository<BIMBindingAsset, Guid>>().DeleteAsync(x => true));

            await CallAsync<IBIMBindingService>(s => s.ExcelToBIMPropertyByFileName(file.FileName));
            // Importing the same file twice must add nothing the second time, leaving exactly the
            // two exported pairs.
            await CallAsync<IBIMBindingService>(s => s.ExcelToBIMPropertyByFileName(file.FileName));

            var rows = (await BindingsAsync()).Items.Select(x => (x.AssetId, x.BIMCode)).OrderBy(x => x.BIMCode);
            Assert.Equal(new[] { (a, "BIM-A"), (b, "BIM-B") }, rows);
        }
    }
}
