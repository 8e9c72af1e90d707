/*
 * Keeps assets that were derived from model instances in line with the remote instance data,
 * reading that data through a synchronizer service whose type is looked up by name in the options.
 * One path creates assets: the counted RunAsync derives up to 10 assets inline through
 * RunAssetJob, or queues a DeriveAssetJob for larger counts. Each new asset gets a code, a
 * numbered name, a version row, groups, custom fields, unit details and group details. The other
 * path refreshes existing assets: RunByInstanceIdAsync feeds each derived asset to RunAsync(name,
 * assetId), which compares versions, upserts and prunes fields and groups, and publishes a sync
 * event. RunSyncBIM copies an instance's BIM code onto the bindings of its derived assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AM.AssetManager;
using AmManager.BaseData;
using AmManager.Shared;
using Jalrinix.AmManager.DisEvnetBus;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Jalrinix.AmManager.DataSync
{
    /// <summary>
    /// As an ABP DomainService this class inherits ServiceProvider, CurrentTenant, GuidGenerator
    /// and Logger, which the methods below use for scopes, tenant ids, new ids and logging;
    /// ITransientDependency registers it as a transient service.
    /// </summary>
    public class AssetDataSyncManager : DomainService, IAssetDataSyncManager, ITransientDependency
    {
        /// <summary>
        /// Maps a synchronizer name to a service type: Options.Get(name) yields the Type handed to
        /// GetRequiredService in each method, and an unknown name or unregistered type fails at
        /// that call.
        /// </summary>
        private readonly AssetDataSynchronizerOptions Options;
        /// <summary>
        /// Supplies the numbering helpers used by RunAssetJob: GetMaxNumber reads the highest
        /// number already in use among existing codes or names, and GeneratorCode turns a number
        /// into an asset code.
        /// </summary>
        private readonly DataSyncStore _dataSyncStore;
        private readonly IRepository<Asset, Guid> _assetsPropertyRepository;
        private readonly IRepository<AssetCustomField, Guid> _assetCustomFieldRepository;
        private readonly IRepository<AssetCustomFieldGroup, Guid> _assetCustomFieldGroupRepository;
        private readonly IRepository<AssetCustomFieldGroupDetail, int> _assetCustomFieldGroupDetailRepository;
        private readonly IRepository<AssetVersion, Guid> _assetVersionRepository;
        private readonly IRepository<UnitDetailValue, Guid> _unitDetailValuesRepository;
        private readonly IRepository<BIMBindingAsset, Guid> _bIMBindingAssetsRepository;
        private readonly IBackgroundJobManager _backgroundJobManager;
        private readonly IDistributedEventBus _distributedEventBus;
        protected IUnitOfWorkManager UnitOfWorkManager { get; set; }

        /// <summary>
        /// Read only when a DeriveAssetJob is queued, to carry the requesting user's id into the
        /// job; the id may be null when no user is signed in.
        /// </summary>
        public ICurrentUser CurrentUser { get; set; }

        public AssetDataSyncManager(IOptions<AssetDataSynchronizerOptions> options, DataSyncStore dataSyncStore, IRepository<Asset, Guid> assetsPropertyRepository, IRepository<BIMBindingAsset, Guid> bIMBindingAssetsRepository,
            IRepository<AssetCustomField, Guid> assetCustomFieldRepository, IRepository<AssetCustomFieldGroup, Guid> assetCustomFieldGroupRepository,
            IRepository<AssetCustomFieldGroupDetail, int> assetCustomFieldGroupDetailRepository,
            IRepository<AssetVersion, Guid> assetVersionRepository, IRepository<UnitDetailValue, Guid> unitDetailValuesRepository, IBackgroundJobManager backgroundJobManager, IUnitOfWorkManager unitOfWorkManager,
            IDistributedEventBus distributedEventBus
            )
        {
            // The options are read once, through options.Value, when the manager is constructed,
            // so later changes to the bound options are not seen by an existing instance.
            Options = options.Value;
            _dataSyncStore = dataSyncStore;
            UnitOfWorkManager = unitOfWorkManager;
            _assetsPropertyRepository = assetsPropertyRepository;
            _assetCustomFieldRepository = assetCustomFieldRepository;
            _assetCustomFieldGroupRepository = assetCustomFieldGroupRepository;
            _assetCustomFieldGroupDetailRepository = assetCustomFieldGroupDetailRepository;
            _assetVersionRepository = assetVersionRepository;
            _unitDetailValuesRepository = unitDetailValuesRepository;
            _bIMBindingAssetsRepository = bIMBindingAssetsRepository;
            _backgroundJobManager = backgroundJobManager;
            _distributedEventBus = distributedEventBus;
        }
        /// <summary>
        /// 同步实例派生的所有资产
        /// </summary>
        /// <param name="synchronizerName"></param>
        /// <param name="InstanceId"></param>
        /// <returns></returns>
        [UnitOfWork]
        public virtual async Task<AssetSyncResult> RunByInstanceIdAsync(string synchronizerName, Guid InstanceId)
        {
            using (var scope = ServiceProvider.CreateScope())
            {
                // Only assets whose FromModelInstanceId is set and equal to the instance are
                // picked, so assets created by hand or derived from other instances are left
                // alone; the whole list is loaded before any sync starts.
                var assets = await (await _assetsPropertyRepository.GetQueryableAsync()).Where(x => x.FromModelInstanceId.HasValue && x.FromModelInstanceId.Value == InstanceId).ToListAsync();
                foreach (var asset in assets)
                {
                    // Assets are synced one after another inside the unit of work opened for this
                    // method, so an exception from any asset leaves the loop at once and the
                    // remaining assets are not synced.
                    await RunAsync(synchronizerName, asset.Id);
                }

            }
            // Success is returned whatever the number of matched assets, including none at all.
            return AssetSyncResult.Success;
        }


        /// <summary>
        /// 根据资产id同步
        /// </summary>
        /// <param name="synchronizerName"></param>
        /// <param name="assetId"></param>
        /// <returns></returns>
        public async Task<AssetSyncResult> RunAsync(string synchronizerName, Guid assetId)
        {
            try
            {
                using (var scope = ServiceProvider.CreateScope())
                {
                    // The `as` cast yields null when the resolved service does not implement
                    // IAssetDataSynchronizer; the scope keeps the resolved synchronizer's scoped
                    // dependencies apart from the caller's.
                    var synchronizer = scope.ServiceProvider.GetRequiredService(Options.Get(synchronizerName)) as IAssetDataSynchronizer;

                    // The asset's FromModelInstanceId is the source for every remote read below:
                    // version, fields and groups.
                    var asset = await _assetsPropertyRepository.FirstOrDefaultAsync(m => m.Id == assetId);
                    // The version row is keyed by DataType Asset and DataKey equal to the asset
                    // id; RunAssetJob writes it when the asset is derived.
                    var assetVersion = await _assetVersionRepository.FirstOrDefaultAsync(m => m.DataType == CustomFieldDataType.Asset && m.DataKey == assetId);

                    //检查版本是否一致
                    var versionRemote = await synchronizer.GetVersionRemoteAsync(asset.FromModelInstanceId.Value);
                    // With both versions present and equal, the sync ends here. With a stored 3
                    // and a remote 4, the row is set to 4 and the full sync continues. When either
                    // version is missing, the sync runs and no version row is written.
                    if (assetVersion != null && versionRemote != null)
                    {
                        if (assetVersion.Version == versionRemote.Version)
                        {
                            return AssetSyncResult.Success; //退出操作-正常退出
                        }
                        else
                        {
                            assetVersion.Version = versionRemote.Version;
                            await _assetVersionRepository.UpdateAsync(assetVersion);
                        }
                    }

                    //自定义字段
                    var assetFields = (await _assetCustomFieldRepository.GetQueryableAsync()).Where(m => m.AssetId == assetId).ToList();

                    //自定义分组
                    var assetGroups = (await _assetCustomFieldGroupRepository.GetQueryableAsync()).Where(m => m.AssetId == assetId).ToList();

                    // Remote fields of the source instance; Guid.Empty is passed when the asset
                    // has no source instance. This list drives the inserts, the updates, the event
                    // and the deletions below.
                    var InstanceFields = await synchronizer.GetInstanceFieldRemoteAsync(asset.FromModelInstanceId ?? Guid.Empty);

                    //读取派生实例
                    List<Field> NewFields = new List<Field>();

                    // NewFields above gets one entry for every remote field, matched or created,
                    // with its ban flag, for the event. newAssetField gets only fields inserted or
                    // updated in this run, and is later used to find the asset field behind each
                    // group detail.
                    List<AssetCustomField> newAssetField = new List<AssetCustomField>();

                    // A remote field is matched to an asset field through InstanceCustomFieldId,
                    // the link set when the asset field was created from that remote field.
                    foreach (var fieldItem in InstanceFields)
                    {
                        //判断是否不存在，需要添加
                        var assetField = assetFields.FirstOrDefault(m => m.InstanceCustomFieldId == fieldItem.Id);
                        // A new id is drawn on each pass but only kept for an inserted field; for
                        // an existing field it is replaced by that field's id before the unit
                        // lookup, so unit details always attach to the asset field.
                        Guid fieldId = Guid.NewGuid();
                        if (assetField == null)
                        {
                            // The insert copies the remote attributes. RootestFieldId falls back
                            // to the remote field's own id when the remote carries none, so the
                            // link to the top-most source field is always filled.
                            var newItem = await _assetCustomFieldRepository.InsertAsync(new AssetCustomField(fieldId)
                            {
                                TenantId = CurrentTenant.Id,
                                Name = fieldItem.Name,
                                DataType = fieldItem.DataType,
                                ListValue = fieldItem.ListValue,
                                ListCategory = fieldItem.ListCategory,
                                BaseType = fieldItem.BaseType,
                                Unit = fieldItem.Unit,
                                Sort = fieldItem.Sort,
                                CommonDataId = fieldItem.CommonDataId,
                                Description = fieldItem.Description,
                                DeviceStatuId = fieldItem.DeviceStatuId,
                                DeviceGroupId = fieldItem.DeviceGroupId,
                                Validation = fieldItem.Validation,
                                Editabled = fieldItem.Editabled,
                                Value = fieldItem.Value,
                                InstanceCustomFieldId = fieldItem.Id,
                                RootestFieldId = fieldItem.RootestFieldId ?? fieldItem.Id,
                                AssetId = assetId
                            });
                            newAssetField.Add(newItem);
                            // A newly inserted field is never banned from sync, so its event entry
                            // has IsBanSyn false.
                            NewFields.Add(new Field
                            {
                                AssetField = fieldId,
                                IsBanSyn = false
                            });
                        }
                        else
                        {
                            // Existing fields are listed in the event even when banned from sync,
                            // carrying their stored IsBanSync flag.
                            NewFields.Add(new Field
                            {
                                AssetField = assetField.Id,
                                IsBanSyn = assetField.IsBanSync
                            });
                            //判断字段是否禁止同步，若是则跳过
                            if (assetField.IsBanSync) continue;
                            // Banned fields were skipped just above, so they keep their local
                            // edits, get no unit update and stay out of newAssetField, which means
                            // no group details are added for them below.
                            fieldId = assetField.Id;
                            //更新
                            assetField.Name = fieldItem.Name;
                            assetField.DataType = fieldItem.DataType;
                            assetField.ListCategory = fieldItem.ListCategory;
                            assetField.ListValue = fieldItem.ListValue;
                            assetField.BaseType = fieldItem.BaseType;
                            assetField.Unit = fieldItem.Unit;
                            assetField.CommonDataId = fieldItem.CommonDataId;
                            assetField.Description = fieldItem.Description;
                            assetField.DeviceGroupId = fieldItem.DeviceGroupId;
                            assetField.DeviceStatuId = fieldItem.DeviceStatuId;
                            assetField.Validation = fieldItem.Validation;
                            assetField.Editabled = fieldItem.Editabled;
                            assetField.Value = fieldItem.Value;
                            assetField.Sort = fieldItem.Sort;
                            // The update copies the same attributes as the insert.
                            // InstanceCustomFieldId, RootestFieldId, AssetId, TenantId and
                            // IsBanSync stay as stored.
                            await _assetCustomFieldRepository.UpdateAsync(assetField);
                            // Only fields that were written in this run are added here, alongside
                            // the ones inserted above.
                            newAssetField.Add(assetField);
                        }
                        //判断单位
                        if (fieldItem.DataType == DataType.Number)
                        {
                            //推送计量单位
                            var unitData = await synchronizer.GetUnitValutByCusRemoteAsync(fieldItem.Id);
                            // Unlike derivation, no CommonDataId check applies: every Number field
                            // that is not banned queries the remote unit. When the remote returns
                            // null, the stored unit detail is neither changed nor removed.
                            if (unitData != null)
                            {
                                // fieldId is either the new field's id or the existing field's id.
                                // Only the first UnitDetailValue for that field is updated; a
                                // field with none gets a new row.
                                var unitDetail = (await _unitDetailValuesRepository.GetQueryableAsync()).Where(m => m.CustomFieldId == fieldId).FirstOrDefault();
                                if (unitDetail != null)
                                {
                                    unitDetail.MaxLimit = unitData.MaxLimit;
                                    unitDetail.MinLimit = unitData.MinLimit;
                                    unitDetail.IsDefultValue = unitData.IsDefultValue;
                                    unitDetail.DataAttrUnitId = unitData.DataAttrUnitId;
                                    await _unitDetailValuesRepository.UpdateAsync(unitDetail);
                                }
                                else
                                {
                                    await _unitDetailValuesRepository.InsertAsync(new UnitDetailValue(Guid.NewGuid())
                                    {
                                        MaxLimit = unitData.MaxLimit,
                                        MinLimit = unitData.MinLimit,
                                        IsDefultValue = unitData.IsDefultValue,
                                        DataAttrUnitId = unitData.DataAttrUnitId,
                                        CustomFieldId = fieldId

                                    });
                                }
                            }
                        }
                    }

                    // Published once after the field loop, with all remote field ids and the
                    // NewFields entries. The true argument defers publishing until the current
                    // unit of work completes, so the event is not sent if the writes are rolled
                    // back.
                    await _distributedEventBus.PublishAsync(new SyncAssetDisEvent
                    {
                        InstanceFields = InstanceFields.Select(m => m.Id).ToList(),
                        AssetFields = NewFields,
                        TenantId = CurrentTenant.Id
                    }, true);

                    //判断是否有字段删除
                    var deleteFields = assetFields.Where(m => m.InstanceCustomFieldId.HasValue).ToList();
                    // Only fields linked to an instance field are deletion candidates, so fields
                    // created on the asset itself are never removed here. The list was loaded
                    // before the insert loop, so fields inserted in this run are not among them.
                    foreach (var item in deleteFields)
                    {
                        //判断是否禁止同步，若是则跳过
                        if (item.IsBanSync) continue;
                        // A linked field that is not banned is deleted once its instance field is
                        // gone from the remote list. With stored links to A, B and C and a remote
                        // list of A and C, only B is deleted.
                        if (!InstanceFields.Any(m => m.Id == item.InstanceCustomFieldId.Value))
                        {
                            await _assetCustomFieldRepository.DeleteAsync(item);
                        }
                    }


                    //实例派生的自定义分组
                    var instanceGroup = await synchronizer.GetInstanceGroupRemoteAsync(asset.FromModelInstanceId??Guid.Empty);

                    //不存在插入,收集是否有删除，进行删除

                    //存在派生实例
                    foreach (var groupItem in instanceGroup)
                    {
                        // groupId starts as a fresh id and is replaced by the existing group's id
                        // when one matches, so the group details below always point at this
                        // asset's group.
                        Guid groupId = Guid.NewGuid();
                        //判断是否不存在，需要添加
                        var assetGroup = assetGroups.FirstOrDefault(m => m.InstanceCustomGroupId == groupItem.Id);
                        if (assetGroup == null)
                        {
                            // A new group copies the remote ParentId unchanged. RootestGroupId
                            // falls back to the remote group's own id, as RootestFieldId does for
                            // fields.
                            await _assetCustomFieldGroupRepository.InsertAsync(new AssetCustomFieldGroup(groupId)
                            {
                                TenantId = CurrentTenant.Id,
                                Name = groupItem.Name,
                                Sort = groupItem.Sort,
                                ParentId = groupItem.ParentId,
                                InstanceCustomGroupId = groupItem.Id,
                                RootestGroupId = groupItem.RootestGroupId ?? groupItem.Id,
                                AssetId = assetId
                            });
                        }
                        else
                        {
                            groupId = assetGroup.Id;
                            //更新
                            assetGroup.Name = groupItem.Name;
                            assetGroup.Sort = groupItem.Sort;
                            // Only Name and Sort are refreshed on an existing group; ParentId, the
                            // instance link and the root link stay as first stored.
                            await _assetCustomFieldGroupRepository.UpdateAsync(assetGroup);
                        }

                        //判断是否存在分组详细的字段
                        var groupDetails = await synchronizer.GetInstanceGroupDetailRemoteAsync(groupItem.Id);
                        // Group details are only ever added here. A detail that already exists for
                        // the same field and group is left as it is, and details that are gone
                        // from the remote are not removed.
                        if (groupDetails.Count() > 0)
                        {
                            foreach (var gItem in groupDetails)
                            {
                                // The field is looked up by its instance link in newAssetField.
                                // Banned fields, and remote fields with no asset counterpart,
                                // therefore get no new detail.
                                var assetField = newAssetField.FirstOrDefault(m => m.InstanceCustomFieldId == gItem.FieldId);
                                if (assetField != null)
                                {
                                    // Queried once per remote detail, so a sync with many details
                                    // makes one database query for each.
                                    var groupDetail = (await _assetCustomFieldGroupDetailRepository.GetQueryableAsync()).Where(m => m.FieldId == assetField.Id && m.GroupId == groupId).FirstOrDefault();
                                    if (groupDetail == null)
                                    {
                                        await _assetCustomFieldGroupDetailRepository.InsertAsync(new AssetCustomFieldGroupDetail
                                        {
                                            FieldId = assetField.Id,
                                            GroupId = groupId,
                                            InstanceFieldGroupDetailId = gItem.Id
                                        });
                                    }
                                }
                            }
                        }

                    }

                    // Only groups linked to an instance group count; groups created on the asset
                    // itself are never deleted by this sync.
                    var derivedAssetGroups = assetGroups.Where(m => m.InstanceCustomGroupId.HasValue).ToList();
                    //判断派生实例是否有删除，有删除则根据实例id统一删除
                    if (derivedAssetGroups.Any(m => instanceGroup.All(g => g.Id != m.InstanceCustomGroupId)))
                    {
                        // This pass runs only when at least one linked group has no remote
                        // counterpart, and then deletes each such group. Groups have no ban flag,
                        // so a locally renamed group is still deleted once its source group is
                        // gone.
                        foreach (var item in derivedAssetGroups)
                        {
                            var sourceGroup = instanceGroup.FirstOrDefault(m => m.Id == item.InstanceCustomGroupId);
                            if (sourceGroup == null)
                            {
                                await _assetCustomFieldGroupRepository.DeleteAsync(item);
                            }
                        }
                    }

                    return AssetSyncResult.Success;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 从运行实例生成资产
        /// </summary>
        /// <param name="synchronizerName">同步器名称</param>
        /// <param name="InstanceId">运行实例</param>
        /// <returns></returns>
        public async Task<AssetSyncResult> RunAsync(string synchronizerName, Guid InstanceId, Guid DeviceGroupId, Guid DeviceStatuId, int count, Guid? PositionId, Guid? Department, Guid? GridId)
        {
            try
            {
                // Up to 10 assets are derived inline in the current call, and larger counts are
                // queued. A count of 10 runs now; a count of 11 is queued, and Success comes back
                // before any asset exists. A count of zero or less also runs inline and creates no
                // asset, though the remote fields and group details are still fetched.
                if (count <= 10)
                {
                    await RunAssetJob(synchronizerName, InstanceId, DeviceGroupId, DeviceStatuId, count, PositionId, Department, GridId);
                }
                else
                {
                    Logger.LogDebug("添加后台派生资产任务队列");

                    // The job carries every argument plus the current user and tenant ids,
                    // captured at queue time, so the work is done later under those values rather
                    // than the worker's own context.
                    await _backgroundJobManager.EnqueueAsync(
                        new DeriveAssetJob()
                        {
                            UserId = CurrentUser.Id,
                            TenantId = CurrentTenant.Id,
                            SynchronizerName = synchronizerName,
                            InstanceId = InstanceId,
                            DeviceGroupId = DeviceGroupId,
                            DeviceStatuId = DeviceStatuId,
                            Count = count,
                            PositionId = PositionId,
                            Department = Department,
                            GridId = GridId
                        },
                        BackgroundJobPriority.Normal
                    );
                }

                // Success here means the assets were derived, or only that the job was queued.
                return AssetSyncResult.Success;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 从运行实例生成资产
        /// </summary>
        /// <param name="synchronizerName">同步器名称</param>
        /// <param name="InstanceId">运行实例</param>
        /// <returns></returns>
        public async Task RunAssetJob(string synchronizerName, Guid InstanceId, Guid DeviceGroupId, Guid DeviceStatuId, int count, Guid? PositionId, Guid? Department, Guid? GridId)
        {
            try
            {
                using (var scope = ServiceProvider.CreateScope())
                {
                    // Derivation resolves the synchronizer as IDeriveAssetSynchronizer, whereas
                    // the sync and BIM paths resolve IAssetDataSynchronizer from the same options.
                    var synchronizer = scope.ServiceProvider.GetRequiredService(Options.Get(synchronizerName)) as IDeriveAssetSynchronizer;
                    // The total asset count, or the highest code number in use when that is higher, is
                    // taken once, so with 40 assets and a count of 3 the codes are generated from 41, 42
                    // and 43.
                    long totalCount = await _assetsPropertyRepository.GetCountAsync();//计算count是为了===》属性编码，名称 的后辍派生起始值
                    totalCount = Math.Max(totalCount, _dataSyncStore.GetMaxNumber((await _assetsPropertyRepository.GetQueryableAsync()).Select(x => x.Code).ToList(), "1"));
                    // Reused for every asset: it is cleared and refilled with that asset's groups
                    // so fields can be mapped onto them.
                    List<AssetCustomFieldGroup> groups = new List<AssetCustomFieldGroup>();
                    // The instance fields and the field-to-group details are fetched once for the
                    // whole batch, while the instance, its version and its groups are fetched
                    // again for each asset.
                    var fields = await synchronizer.GetInstanceFieldRemoteAsync(InstanceId);
                    var fieldGroups = await synchronizer.GetInstanceGroupDetailOfIncludRemoteAsync(InstanceId);
                    for (int i = 0; i < count; i++)
                    {
                        InstanceDto instanceData = await synchronizer.GetInstanceRemoteAsync(InstanceId);
                        // The asset id comes from the base class's GuidGenerator and is reused as
                        // the key of the version row, the groups, the fields and the event.
                        var assetPropertyId = GuidGenerator.Create();
                        // Name suffixes continue from the assets already derived from this
                        // instance, or from the highest suffix in use when that is higher; with 5
                        // existing assets up to "Name#5" and i = 0 the name becomes "Name#6".
                        var instanceAssetNames = (await _assetsPropertyRepository.GetQueryableAsync()).Where(x => x.FromModelInstanceId.HasValue && x.FromModelInstanceId.Value == instanceData.Id).Select(x => x.Name).ToList();
                        int assetNum = (int)Math.Max(instanceAssetNames.Count, _dataSyncStore.GetMaxNumber(instanceAssetNames, instanceData.Name + "#")) + i + 1;
                        Logger.LogInformation("派生資產：写入资产数据");
                        // Codes follow totalCount + i + 1, so one batch gets consecutive codes.
                        // Sequence is set to an empty string; position, grid, department, device
                        // group and status come from the caller, and the other values come from
                        // the instance.
                        await _assetsPropertyRepository.InsertAsync(new Asset(assetPropertyId, CurrentTenant.Id)
                        {
                            Code = _dataSyncStore.GeneratorCode(totalCount + i + 1, "1"),
                            LbmId = instanceData.LbmId,
                            Name = $"{instanceData.Name}#{assetNum}",
                            Description = instanceData.Description,
                            Specification = instanceData.Specification,
                            Sequence = "",
                            Image = instanceData.Image,
                            Image1 = instanceData.Image1,
                            Image2 = instanceData.Image2,
                            Image3 = instanceData.Image3,
                            FromModelInstanceId = instanceData.Id,
                            PositionId = PositionId,
                            GridId = GridId,
                            DepartmentId = Department,
                            DeviceGroupId = DeviceGroupId,
                            DeviceStatuId = DeviceStatuId,
                            SystemType = instanceData.SystemType,
                            SystemTypeName = instanceData.SystemTypeName
                        });


                        // The version stored here is the one RunAsync later compares with the
                        // remote version, so a freshly derived asset is skipped by the sync until
                        // the instance's version changes.
                        var versionRemote = await synchronizer.GetVersionRemoteAsync(InstanceId);
                        await _assetVersionRepository.InsertAsync(
                            new AssetVersion(Guid.NewGuid())
                            {
                                Version = versionRemote.Version,
                                DataType = CustomFieldDataType.Asset,
                                DataKey = assetPropertyId,
                                TenantId = CurrentTenant.Id
                            }
                        );

                        //读取派生自定义分组
                        groups.Clear();
                        // Every remote group is inserted as a new group of this asset; ParentId is
                        // copied as the remote value and the instance link is set so that RunAsync
                        // can match the group later.
                        var groupsData = await synchronizer.GetInstanceGroupRemoteAsync(InstanceId);
                        foreach (var groupItem in groupsData)
                        {
                            var assetGroup = await _assetCustomFieldGroupRepository.InsertAsync(new AssetCustomFieldGroup(Guid.NewGuid())
                            {
                                Name = groupItem.Name,
                                Sort = groupItem.Sort,
                                ParentId = groupItem.ParentId,
                                InstanceCustomGroupId = groupItem.Id,
                                RootestGroupId = groupItem.RootestGroupId ?? groupItem.Id,
                                AssetId = assetPropertyId,
                                TenantId = CurrentTenant.Id
                            });
                            // The list is cleared for each asset, so it holds this asset's groups only.
                            groups.Add(assetGroup);
                        }

                        //存储新建字段表示，目的在于保证同步删除时处于自建字段状态
                        List<Guid> NewFields = new List<Guid>();
                        //读取派生实例，并循环插入
                        foreach (var item in fields)
                        {

                            var fieldId = Guid.NewGuid();
                            // TenantId is taken from the remote field here, whereas the sync path
                            // uses the current tenant; the instance link and the root link are set
                            // as in RunAsync.
                            await _assetCustomFieldRepository.InsertAsync(new AssetCustomField(fieldId)
                            {
                                TenantId = item.TenantId,
                                Name = item.Name,
                                DataType = item.DataType,
                                ListCategory = item.ListCategory,
                                ListValue = item.ListValue,
                                BaseType = item.BaseType,
                                Unit = item.Unit,
                                Sort = item.Sort,
                                CommonDataId = item.CommonDataId,
                                Description = item.Description,
                                DeviceGroupId = item.DeviceGroupId,
                                DeviceStatuId = item.DeviceStatuId,
                                Validation = item.Validation,
                                Editabled = item.Editabled,
                                IsBanSync = false,
                                Value = item.Value,
                                InstanceCustomFieldId = item.Id,
                                RootestFieldId = item.RootestFieldId ?? item.Id,
                                AssetId = assetPropertyId
                            });

                            // Only fields created for this asset are collected, and they become
                            // the AssetFields of this asset's event.
                            NewFields.Add(fieldId);

                            //判断是否有计量单位
                            if (item.DataType == DataType.Number && item.CommonDataId != Guid.Empty)
                            {
                                //推送计量单位
                                var unitData = await synchronizer.GetUnitValutByCusRemoteAsync(item.Id);
                                // Units are fetched only for Number fields whose CommonDataId is
                                // not Guid.Empty; a null remote unit adds no detail row.
                                if (unitData != null)
                                {
                                    await _unitDetailValuesRepository.InsertAsync(new UnitDetailValue(Guid.NewGuid())
                                    {
                                        MaxLimit = unitData.MaxLimit,
                                        MinLimit = unitData.MinLimit,
                                        IsDefultValue = unitData.IsDefultValue,
                                        DataAttrUnitId = unitData.DataAttrUnitId,
                                        CustomFieldId = fieldId

                                    });
                                }
                            }

                            //注意新建的分组标识map问题，使用name并获取到当前新增的分组id进行赋值，需配合上面读取派生实例的存储字段groups
                            var fieldGroupIds = fieldGroups.Where(m => m.FieldId == item.Id).Select(m => m.GroupId).ToList();
                            // Each group the remote field belongs to is resolved first to its
                            // remote group, then by name to this asset's new group.
                            foreach (var gid in fieldGroupIds)
                            {
                                // Groups are matched by name through the instance group id, so the
                                // first of this asset's groups with that name wins.
                                var groupMap = groups.FirstOrDefault(m => m.Name == groupsData.FirstOrDefault(d => d.Id == gid)?.Name);
                                // A group id that matches no remote group, or a name that matches
                                // no new group, leaves the field with no detail for that group.
                                // InstanceFieldGroupDetailId is not set here, unlike the details
                                // added by RunAsync.
                                if (groupMap != null)
                                {
                                    await _assetCustomFieldGroupDetailRepository.InsertAsync(new AssetCustomFieldGroupDetail
                                    {
                                        FieldId = fieldId,
                                        GroupId = groupMap.Id
                                    });
                                }
                            }

                        }

                        // Published inside the loop, so a batch of 3 assets sends 3 events. Each
                        // event carries all the instance field ids and this asset's new field ids,
                        // and goes out when the unit of work completes.
                        await _distributedEventBus.PublishAsync(new DeriveAssetDisEvent
                        {
                            InstanceFields = fields.Select(m => m.Id).ToList(),
                            AssetFields = NewFields,
                            TenantId = CurrentTenant.Id
                        }, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown, so the caller's unit of work keeps none of the
                // batch and the caller sees the error.
                Logger.LogException(ex);
                throw;
            }
        }


        public async Task<AssetSyncResult> RunSyncBIM(string synchronizerName, Guid InstanceId)
        {
            using (var scope = ServiceProvider.CreateScope())
            {
                // The scope is disposed when this method returns, so the resolved synchronizer is
                // not used after that.
                var synchronizer = scope.ServiceProvider.GetRequiredService(Options.Get(synchronizerName)) as IAssetDataSynchronizer;

                //读取实例的BIM关联设备的编码
                var instanceBIM = await synchronizer.GetInstanceBIMRemoteAsync(InstanceId);
                //判断是不是为null，将为null的话直接抛出异常
                if (instanceBIM == null)
                {
                    // Thrown before any write, so an instance with no BIM data changes no binding.
                    throw new UserFriendlyException("此运行模型没有BIM编码！");
                }
                // The nullable comparison with InstanceId drops assets that have no source
                // instance.
                var assets = (await _assetsPropertyRepository.GetQueryableAsync()).Where(m => m.FromModelInstanceId == InstanceId).ToList();

                //派生实例
                foreach (var item in assets)
                {
                    // Only the first binding of each asset is read and changed.
                    var itemBim = await _bIMBindingAssetsRepository.FirstOrDefaultAsync(m => m.AssetId == item.Id);
                    //存在
                    if (itemBim != null)
                    {
                        //派生继续
                        if (itemBim.IsInherit)
                        {
                            // A binding whose IsInherit is false keeps its own code; only
                            // inheriting bindings follow the instance's current code.
                            itemBim.BIMCode = instanceBIM.BIMCode;
                            await _bIMBindingAssetsRepository.UpdateAsync(itemBim);
                        }
                    }
                    //不存在
                    else
                    {
                        // Assets with no binding at all get a new one carrying the instance's
                        // code; it inherits (IsInherit starts true) until its code is set by hand.
                        await _bIMBindingAssetsRepository.InsertAsync(new BIMBindingAsset(Guid.NewGuid())
                        {
                            AssetId = item.Id,
                            BIMCode = instanceBIM.BIMCode,
                            TenantId = CurrentTenant.Id
                        });
                    }
                }
            }
            // Success is returned once all matched assets are processed, including when none
            // match.
            return AssetSyncResult.Success;
        }
    }
}
