/*
 * Reads and writes two tenant-scoped asset replacement settings, the remind days and the trigger
 * serial times, through ABP's setting manager. The getter returns them as strings in a DTO. The
 * setter stores both values for the current tenant and then queues an asset replacement check job
 * for that tenant.
 */
using Jalrinix.AmManager.AmAsset;
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.SettingManagement;

namespace Jalrinix.AmManager.Settings
{
    public class AppSettingsAppService : AmManagerAppService, IAppSettingsAppService
    {
        protected IBackgroundJobManager BackgroundJobManager { get; }
        protected ISettingManager SettingManager { get; }

        public AppSettingsAppService(IBackgroundJobManager backgroundJobManager, ISettingManager settingManager)
        {
            BackgroundJobManager = backgroundJobManager;
            SettingManager = settingManager;
        }


        /// <summary>
        /// 获取资产更换Setting
        /// </summary>
        /// <returns></returns>
        public async Task<AssetReplacementDto> GetAssetReplacementSettingsAsync()
        {
            var result = new AssetReplacementDto();

            // Both reads pass true as the fallback flag. A value not set for this tenant can then
            // come from a wider level, and the result is null when no level has one.
            result.RemindDays = await SettingManager.GetOrNullForCurrentTenantAsync("AmManager.AssetReplacement.RemindDays", true);
            result.TriggerSerialTimes = await SettingManager.GetOrNullForCurrentTenantAsync("AmManager.AssetReplacement.RemindPropertiryTriggerSerialTimes", true);

            return result;
        }

        /// <summary>
        /// 设置资产更换Setting
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task SetAssetReplacementSettingsAsync(AssetReplacementDto input)
        {
            // Both writes finish before the job is enqueued. The queued check is therefore created
            // only after the new values are stored.
            await SettingManager.SetForCurrentTenantAsync("AmManager.AssetReplacement.RemindDays", input.RemindDays);
            await SettingManager.SetForCurrentTenantAsync("AmManager.AssetReplacement.RemindPropertiryTriggerSerialTimes", input.TriggerSerialTimes);

            // CurrentTenant.Id is null when the call runs on the host side, so the job arguments
            // carry a null tenant in that case.
            await BackgroundJobManager.EnqueueAsync(
                new AssetReplacementCheckerBackgroundJobArgs(CurrentTenant.Id));
        }
    }
}
