/*
 * Handles device inspection result events. Inside the event's tenant, it writes the inspection
 * result into the custom field whose id is the event's InspectItemId, then evaluates that field's
 * replacement warnings against the result. A warning whose expression holds creates a replacement
 * remind for the device. One that does not hold voids the device's open reminds for that field,
 * unless their number already reaches the configured trigger count. Events whose InspectItemId
 * matches no custom field change nothing, and the handling runs as one unit of work.
 */
using AM.AssetManager;
using Jalrinix.AmManager.AssetReplacement;
using Jalrinix.StandardWork.Exec;
using Jalrinix.Utility.Expressions;
using Jalrinix.WarningDecision.conf.instanceWarning.Dto;
using Jalrinix.WarningDecision.conf.WarningDes;
using Jalrinix.WarningDecision.conf.WarningExpression;
using SOLMEREX.WarningDecision.instanceWarning;
using SOLMEREX.WarningDecision.instanceWarning.Dto;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Volo.Abp.Uow;

namespace Jalrinix.AmManager.AmAsset
{
    [Obsolete]
    public class DeviceInspectResultDistributedEventHandler :
    IDistributedEventHandler<DeviceInspectResultEto>, ITransientDependency
    {
        /// <summary>
        /// Set to NullLogger in the constructor, so log output appears only when another logger is
        /// assigned to this public property.
        /// </summary>
        public ILogger<DeviceInspectResultDistributedEventHandler> Logger { get; set; }
        private readonly IAssetCustomFieldRepository _customFieldRepository;
        private readonly IInstanceWarningService _instanceWarningService;
        private readonly IWarningExpressionAppService _warningExpressionAppService;
        private readonly IAssetReplacementRemindManager _assetReplacementRemindManager;
        private readonly IAssetReplacementRemindRepository _assetReplacementRemindRepository;
        protected ICurrentTenant CurrentTenant { get; }

        protected ISettingManager SettingManager { get; }
        public DeviceInspectResultDistributedEventHandler(
            IInstanceWarningService instanceWarningService
            , IAssetCustomFieldRepository customFields
            , IWarningExpressionAppService warningExpressionAppService
            , IAssetReplacementRemindManager assetReplacementRemindManager
            , IAssetReplacementRemindRepository assetReplacementRemindRepository
            , ICurrentTenant currentTenant
            , ISettingManager settingManager
            )
        {
            SettingManager = settingManager;
            _instanceWarningService = instanceWarningService;
            _customFieldRepository = customFields;
            _warningExpressionAppService = warningExpressionAppService;
            _assetReplacementRemindManager = assetReplacementRemindManager;
            _assetReplacementRemindRepository = assetReplacementRemindRepository;
            Logger = NullLogger<DeviceInspectResultDistributedEventHandler>.Instance;
            CurrentTenant = currentTenant;
        }
        [UnitOfWork]
        public async Task HandleEventAsync(DeviceInspectResultEto eventData)
        {
            // Scopes every repository call and the setting lookup to the event's tenant until the
            // block ends.
            using (CurrentTenant.Change(eventData.TenantId))
            {
                // InspectItemId is used as the custom field's id, and the same id is passed as
                // FieldId to the warning lookup below.
                var field = await _customFieldRepository.FindAsync(eventData.InspectItemId);
                if (field != null)
                {

                    // The updated value is saved even when no replacement warning applies, since
                    // the early return comes after this update.
                    field.Value = eventData.Result;
                    await _customFieldRepository.UpdateAsync(field);

                    var warnings = await _instanceWarningService.GetInstanceWarningByFieldId(new FieldIdInput { FieldId = eventData.InspectItemId, AssetModelType = AssetModelType.设备 });
                    var warningOfReplacemament = warnings.Where(x => x.BehaviorType == BehaviorType.模型更换警戒).ToList();
                    if (!warningOfReplacemament.Any())
                    {
                        return;
                    }
                    // Tenant setting for how many open reminds count as a trigger. A missing value
                    // defaults to 3, and a non-numeric value makes int.Parse throw, failing the
                    // event.
                    var trigger = await SettingManager.GetOrNullForCurrentTenantAsync("AmManager.AssetReplacement.RemindPropertiryTriggerSerialTimes");
                    var serialTimes = int.Parse(trigger ?? "3");

                    foreach (var warning in warningOfReplacemament)
                    {

                        Logger.LogInformation($"表达式：{warning.ConditionValue}");
                        // Evaluates the warning's condition expression with the inspection result
                        // as input, logging the expression and the outcome.
                        var result = DynamicExpressionHelper.GetBooleanResult(warning.ConditionValue, eventData.Result);
                        Logger.LogInformation($"执行结果：{result}");
                        if (result)
                        {
                            //创建一个提醒
                            await _assetReplacementRemindManager.CreateAsync(eventData.DeviceId, field.Name, field.Value,eventData.InspectTime);
                        }
                        else
                        {
                            //清除消息 ，如果消息满足数量大于等于触发次数，则不用删除。
                            var oldReminds = await _assetReplacementRemindManager.GetRemindingAsync(eventData.DeviceId, field.Name);
                            // Example: with serialTimes 3, two open reminds are marked 作废数据, while
                            // three or more are kept, so reminds that already reached the trigger
                            // count survive a result that fails the condition.
                            if (oldReminds.Count() < serialTimes)
                            {
                                foreach (var remind in oldReminds)
                                {
                                    remind.SetState(AssetReplacementRemindState.作废数据);
                                    await _assetReplacementRemindRepository.UpdateAsync(remind);
                                }
                            }
                        }
                    }
                    return;
                }
            }
        }


    }
}
