/*
 * Background job that works in the tenant named in its arguments. It reads the remind-days
 * setting, finds assets whose ExpireDate falls on or before now plus that many days, and raises
 * one 有效期 remind for each through the remind manager. Assets that already have reminds or a
 * replacement under way are skipped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.AmManager.AmAsset;
using Jalrinix.AmManager.AssetReplacement;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Volo.Abp.Timing;

namespace Jalrinix.AmManager.BackGroundJobs
{
    /// <summary>
    /// 资产到期检查：到期日在提醒天数内的资产生成一条未提醒的提醒
    /// </summary>
    public class AssetReplacementCheckerBackgroundJob : AsyncBackgroundJob<AssetReplacementCheckerBackgroundJobArgs>, ITransientDependency
    {
        /// <summary>
        /// Property name stored on the reminds this job raises; GetRemindingAsync finds them only
        /// with this exact text.
        /// </summary>
        private const string ExpirePropertyName = "有效期";

        private readonly IAssetRepository _assetRepository;
        private readonly IAssetReplacementRemindRepository _remindRepository;
        private readonly IAssetReplacementRecordRepository _recordRepository;
        private readonly IAssetReplacementRemindManager _remindManager;
        private readonly ICurrentTenant _currentTenant;
        private readonly ISettingManager _settingManager;
        private readonly IClock _clock;

        public AssetReplacementCheckerBackgroundJob(
            IAssetRepository assetRepository,
            IAssetReplacementRemindRepository remindRepository,
            IAssetReplacementRecordRepository recordRepository,
            IAssetReplacementRemindManager remindManager,
            ICurrentTenant currentTenant,
            ISettingManager settingManager,
            IClock clock)
        {
            _assetRepository = assetRepository;
            _remindRepository = remindRepository;
            _recordRepository = recordRepository;
            _remindManager = remindManager;
            _currentTenant = currentTenant;
            _settingManager = settingManager;
            _clock = clock;
        }

        public override async Task ExecuteAsync(AssetReplacementCheckerBackgroundJobArgs args)
        {
            // The tenant switch lasts to the end of the using block, so the setting read, the
            // asset query and CurrentTenant.Id inside the remind manager all use args.TenantId.
            using (_currentTenant.Change(args.TenantId))
            {
                var remindDays = await _settingManager.GetOrNullForCurrentTenantAsync("AmManager.AssetReplacement.RemindDays");
                // A missing setting or non-numeric text makes TryParse fail, and the job ends
                // without changing anything.
                if (!int.TryParse(remindDays, out var days))
                {
                    return;
                }
                var now = _clock.Now;
                // For example, a setting of "30" puts the limit 30 days ahead: an asset expiring
                // in 10 days is reminded, one expiring in 40 days is not. A negative value moves
                // the limit into the past.
                var limit = now.AddDays(days);
                // Already expired assets are included: they need replacing too.
                var assets = await _assetRepository.GetListAsync(x => x.ExpireDate.HasValue && x.ExpireDate.Value <= limit);
                foreach (var asset in assets)
                {
                    // An asset with outstanding reminders or a replacement under way is not reminded again.
                    if ((await _remindRepository.GetListByAssetAsync(asset.Id)).Any()
                        || await _recordRepository.FindReplacementingByAssetAsync(asset.Id) != null)
                    {
                        continue;
                    }
                    // Time is the job's own now, not the expiry; the expiry date goes into Value
                    // instead.
                    await _remindManager.CreateAsync(asset.Id, ExpirePropertyName, asset.ExpireDate.Value.ToString("yyyy-MM-dd"), now);
                }
            }
        }
    }
}
