/*
 * Backs the replacement reminder screens: creating a work order from a reminder, listing reminders
 * in the 未提醒 state, and listing assets with reminders filtered by a reminder count. Both list
 * methods run a count query and a page query with matching filters. They map rows with the object
 * mapper and attach an asset tree per row through the asset app service. When the caller passes
 * zero, the reminder count comes from a tenant setting. Order creation resolves the handler user
 * first and hands a display string to the reminder manager.
 */
using Jalrinix.AmManager.AmAsset;
using Jalrinix.WorkOrder.Orders;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using DataPipeline.Application.Contracts.Users;
using Volo.Abp.SettingManagement;
using AM.AssetManager;

namespace Jalrinix.AmManager.AssetReplacement
{
    /// <summary>
    /// 资产更换提醒相关MAsset/RemindList/AssetReplacementRemind/AssetReplacementRemindAppService
    /// </summary>
    [RemoteService(false)]
    [Authorize("AmManager.AssetReplacement.ReplacementManagement")]
    public class AssetReplacementRemindAppService : AmManagerAppService, IAssetReplacementRemindAppService
    {
        IAssetReplacementRemindRepository _assetReplacementRemindRepository;
        IAssetReplacementRemindManager _assetReplacementRemindManager;

        IOrderAppService _orderAppService;
        IAssetRepository _assetRepository;
        IAssetAppService _assetAppService;
        /// <summary>
        /// 用户服务
        /// </summary>
        protected IHdUserAppService UserAppService { get; }

        /// <summary>
        /// 设置管理器
        /// </summary>
        protected ISettingManager SettingManager { get; }

        public AssetReplacementRemindAppService(
            IAssetReplacementRemindRepository assetReplacementRemindRepository,
            IAssetReplacementRemindManager assetReplacementRemindManager,
            IOrderAppService orderAppService,
            IAssetRepository assetRepository,
            IAssetAppService assetAppService,
            IHdUserAppService hdUserAppService,
            ISettingManager settingManager
            )
        {
            _assetReplacementRemindRepository = assetReplacementRemindRepository;
            _assetReplacementRemindManager = assetReplacementRemindManager;
            _orderAppService = orderAppService;
            _assetRepository = assetRepository;
            _assetAppService = assetAppService;
            UserAppService = hdUserAppService;
            SettingManager = settingManager;
        }

        [Authorize("AmManager.AssetReplacement.ReplacementManagement.CreateOrder")]
        public async Task CreateOrderAsync(CreateAssetReplacementOrderDto input)
        {
            // The handler is looked up before anything is written, so an unknown user ends the
            // call with a friendly error and no order is created.
            var handler = await UserAppService.FindByIdAsync(input.OrderHandler);
            if (handler == null)
            {
                throw new UserFriendlyException("找不到工单处理人！");
            }
            // The handler goes in as one string: the full name, with the phone number in
            // parentheses only when one is present. A user with a phone gives "Name(phone)", and
            // one without gives just the name.
            await _assetReplacementRemindManager.CreateOrderAsync(
                input.AssetId,
                input.RemindId,
                input.OrderTitle,
                input.OrderCode,
                input.OrderState,
                handler.GetFullName() + (!handler.PhoneNumber.IsNullOrEmpty() ? $"({handler.PhoneNumber})" : ""),
                input.Toxic
                );
        }

        [Authorize]
        public async Task<PagedResultDto<AssetReplacementRemindDto>> GetListAsync(GetAssetReplacementRemindInput input)
        {
            // Only reminders in the 未提醒 state are returned, whatever the input holds. Null is
            // passed in the sorting position, so no caller sort is used.
            var entityList = await _assetReplacementRemindRepository.GetListAsync(
                input.Filter,
                input.Tags,
                input.ParentCode,
                input.ExpireDateMax,
                input.ExpireDateMin,
                AssetReplacementRemindState.未提醒,
                null,
                input.SkipCount,
                input.MaxResultCount
                );
            // The count uses the same filters and the same fixed state as the page query, so
            // total_count matches the rows being paged.
            var total_count = await _assetReplacementRemindRepository.GetCountAsync(
                input.Filter,
                input.Tags,
                input.ParentCode,
                input.ExpireDateMax,
                input.ExpireDateMin,
                AssetReplacementRemindState.未提醒
                );
            var resultList = entityList.Select(x =>
            {
                return ObjectMapper.Map<AssetReplacementRemind, AssetReplacementRemindDto>(x);
            }).ToList();
            // Each row gets its tree through its own awaited call, keyed by item.Asset.Code.
            foreach (var item in resultList)
            {
                var tree = await _assetAppService.GetAssetTreeAsync(item.Asset.Code);
                item.AssetTree = tree;
            }

            return new PagedResultDto<AssetReplacementRemindDto>(total_count, resultList);
        }

        public async Task<PagedResultDto<AssetWithReplacementRemindDto>> GetRemindsAsync(GetAssetReplacementRemindInput input)
        {
            // A missing setting falls back to "3". A stored value that is not an integer makes
            // int.Parse throw FormatException. The setting is read even when the caller's count is
            // used.
            int remindCount = int.Parse(await SettingManager.GetOrNullForCurrentTenantAsync("AmManager.AssetReplacement.RemindPropertiryTriggerSerialTimes") ?? "3");
            // Zero means no count was given. With RemindCount 0 and the setting unset, the count
            // becomes 3. A caller value of 5 is kept and the setting is ignored.
            if(input.RemindCount == 0)
            {
                input.RemindCount = remindCount;
            }
            // The count and page queries both get the resolved RemindCount and the 未提醒 state, so
            // the total and the page agree.
            var total_count = await _assetReplacementRemindRepository.GetAssetWithRemindCountAsync(
                input.Filter,
                input.Tags,
                input.ParentCode,
                input.ExpireDateMax,
                input.ExpireDateMin,
                AssetReplacementRemindState.未提醒,
                input.RemindCount
                );
            var entityList = await _assetReplacementRemindRepository.GetAssetWithRemindListAsync(
                input.Filter,
                input.Tags,
                input.ParentCode,
                input.ExpireDateMax,
                input.ExpireDateMin,
                AssetReplacementRemindState.未提醒,
                input.RemindCount,
                null,
                input.SkipCount,
                input.MaxResultCount
                );
            
            // Rows are grouped asset-with-reminder entities, mapped one by one before their trees
            // are attached.
            var resultList = entityList.Select(x =>
            {
                return ObjectMapper.Map<AssetWithReplacementRemind, AssetWithReplacementRemindDto>(x);
            }).ToList();
            foreach (var item in resultList)
            {
                var tree = await _assetAppService.GetAssetTreeAsync(item.Asset.Code);
                item.AssetTree = tree;
            }

            return new PagedResultDto<AssetWithReplacementRemindDto>(total_count, resultList);
        }

        /// <summary>
        /// Builds an asset tree by walking ParentCode upward. Each level maps the asset and
        /// recursively loads its parent by code. The walk stops at an empty ParentCode or at a code
        /// with no matching asset. For asset C with parent B and grandparent A, the result is C,
        /// whose Parent is B, whose Parent is A.
        /// </summary>
        private async Task<AssetTreeDto> GetAssetTree(Asset item)
        {
            var tree = new AssetTreeDto()
            {
                Asset = ObjectMapper.Map<Asset, AssetDto>(item)
            };
            if (!item.ParentCode.IsNullOrEmpty())
            {
                var parent = await _assetRepository.FindByCodeAsync(item.ParentCode);
                if (parent != null)
                {
                    tree.Parent = await GetAssetTree(parent);
                }
            }
            return tree;
        }
    }
}
