/*
 * Background job that derives assets through the asset data sync manager and then notifies the
 * requesting user. Execution is synchronous: it opens a unit of work, switches to the job's
 * tenant, and blocks until the sync run finishes. It then sends an info notification. Notification
 * errors are logged and swallowed. An exception from the sync run leaves before the unit of work
 * is completed, so that work is not committed.
 */
using System;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Microsoft.Extensions.Logging;
using Jalrinix.AmManager.DataSync;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;
using Volo.Abp.Uow;
using Volo.Abp.Threading;
using Jalrinix.NotificationManagement.Notifications;

namespace Jalrinix.AmManager.BackGroundJobs
{
    /// <summary>
    /// 资产派生
    /// </summary>
    public class DeriveAssetSendJob : BackgroundJob<DeriveAssetJob>, ITransientDependency
    {
        private readonly ICurrentTenant _CurrentTenant;
        /// <summary>
        /// 资产同步管理器
        /// </summary>
        private readonly AssetDataSyncManager _assetDataSyncManager;
        /// <summary>
        /// 消息通知服务
        /// </summary>
        private readonly INotificationAppService _userNotificationService;
     
        protected IUnitOfWorkManager UnitOfWorkManager { get; set; }
        private readonly  ICurrentUser _CurrentUser;
        public DeriveAssetSendJob(AssetDataSyncManager assetDataSyncManager, ICurrentTenant CurrentTenant, ICurrentUser CurrentUser, IUnitOfWorkManager unitOfWorkManager,
            INotificationAppService userNotificationService)
        
        {
            _assetDataSyncManager = assetDataSyncManager;
            _CurrentTenant = CurrentTenant;
            _CurrentUser= CurrentUser;
            UnitOfWorkManager = unitOfWorkManager;
            _userNotificationService = userNotificationService;
        }
        /// <summary>
        /// Execute  
        /// </summary>
        /// <param name="args"></param>
        public override void Execute(DeriveAssetJob args)
        {
            // The unit of work encloses the tenant scope and commits only at the CompleteAsync
            // call, after the tenant scope has ended.
            using (var uow = UnitOfWorkManager.Begin())
            {
                using (_CurrentTenant.Change(args.TenantId, null))
                {
                    Logger.LogDebug($"BackGroundJob  Start......DeriveAssetJob{args.SynchronizerName}{args.Count}{args.InstanceId}{args.Department}");
                    // RunSync blocks the job thread until the derivation finishes, so the
                    // notification is only sent after a successful run.
                    AsyncHelper.RunSync(() => _assetDataSyncManager.RunAssetJob(args.SynchronizerName, args.InstanceId,
                   args.DeviceGroupId, args.DeviceStatuId, args.Count, args.PositionId, args.Department, args.GridId));
                    try
                    {
                        // The collection initializer adds one id to TargetUserIds, and a null
                        // UserId is added as Guid.Empty rather than skipped.
                        AsyncHelper.RunSync(() => _userNotificationService.CreateNotificationAsync(new CreateNotificationDto
                        {
                            //接收者
                            TargetUserIds = { args.UserId??Guid.Empty},
                            Severity = NotificationSeverity.Info,
                            Sender = "资产派生",
                            Body = new CreateNotificationBodyDto { Content = "资产派生成功！", MessageType = "DeriveAsset" },
                            NotificationType = NotificationType.Other
                        }));
                    }
                    catch (Exception e) { Logger.LogDebug("发送消息出错",e); }
                }
                // Completion runs after the tenant scope is disposed but still inside the unit of
                // work.
                AsyncHelper.RunSync(() => uow.CompleteAsync());
            }
        }
    }
}
