/*
 * Declares the AutoMapper maps that object mapping in this module uses between domain entities and
 * their DTOs, mostly in both directions. The MemberList argument sets which side configuration
 * validation checks: None skips the check, Destination requires every destination member to be
 * mapped, and Source requires every source member to be used. The module registers this profile
 * with validation enabled, so these settings decide which unmapped members are reported.
 */
using Am.AssetProperty.Dto;
using AmManager.BaseData.Dto;
using AM.AssetManager;
using AmManager.BaseData;
using AutoMapper;
using Jalrinix.AmManager.AmAsset;
using Jalrinix.AmManager.AssetReplacement;
using Jalrinix.AmManager.BaseData.dto;
using Jalrinix.AmManager.Cameras;
using Jalrinix.AmManager.Cameras.Dtos;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.WirelessAccessPoint;
using Jalrinix.AmManager.WirelessAccessPoint.Dtos;
using RootModel.Instance.Dto.Field;
using Volo.Abp.AutoMapper;

namespace Jalrinix.AmManager
{
    public class AmManagerApplicationAutoMapperProfile : Profile
    {
        public AmManagerApplicationAutoMapperProfile()
        {
            // Tags is ignored in both directions, so mapping between Asset and AssetPropertyDto
            // never copies tags.
            CreateMap<Asset, AssetPropertyDto>(MemberList.None).ForMember(x => x.Tags, x => { x.Ignore(); });

            CreateMap<AssetPropertyDto, Asset>(MemberList.None).ForMember(x => x.Tags, x => { x.Ignore(); });

            CreateMap<AssetCustomField, AssetCustomFieldDto>(MemberList.None);
            CreateMap<AssetCustomFieldDto, AssetCustomField>(MemberList.None);

            CreateMap<AssetCustomFieldGroup, AssetCustomFieldGroupDto>(MemberList.None);
            CreateMap<AssetCustomFieldGroupDto, AssetCustomFieldGroup>(MemberList.None);

            CreateMap<UnitDetailValue, UnitDetailValueDto>(MemberList.None);
            CreateMap<UnitDetailValueDto, UnitDetailValue>(MemberList.None);

            CreateMap<CollectData, CollectDataDto>(MemberList.None);
            CreateMap<CollectDataDto, CollectData>(MemberList.None);

            // 这里是资产
            CreateMap<AssetVersion, global::AmManager.CommenDrive.Dto.AssetVersionDto>(MemberList.None);

            // 设备状态
            CreateMap<DeviceStatus, DeviceStatusDto>(MemberList.None);

            CreateMap<DeviceStatusDto, DeviceStatus>(MemberList.None);

            // 设备组状态
            CreateMap<DeviceGroupStatus, DeviceGroupStatusDto>(MemberList.None);

            CreateMap<DeviceGroupStatusDto, DeviceGroupStatus>(MemberList.None);

            // 空间位置
            CreateMap<Position, PositionDto>(MemberList.Destination);
            // The reverse map uses Source, so every PositionDto member must find a Position
            // member, while the forward map checks that every PositionDto member gets filled.
            CreateMap<PositionDto, Position>(MemberList.Source);

            // 空间网格
            CreateMap<Grid, GridDto>(MemberList.Destination);
            CreateMap<GridDto, Grid>(MemberList.Source);

            // BIM绑定资产
            CreateMap<BIMBindingAsset, BIMBindingAssetDto>(MemberList.None);      

            //显示树
            CreateMap<Asset, AssetDto>(MemberList.Destination).ForMember(x => x.Tags, x => { x.Ignore(); });


            //资产更换记录
            CreateMap<AssetReplacementRecord, AssetReplacementRecordDto>(MemberList.Destination)
                 //把 AssetTreeDto 属性 忽略
                .ForMember(x => x.AssetTree, x => { x.Ignore(); });

            // Ignoring AssetTree removes it from Destination validation, and the mapper leaves it
            // unset.
            CreateMap<AssetReplacementRemind, AssetReplacementRemindDto>(MemberList.Destination)
                  //把 AssetTreeDto 属性 忽略
                 .ForMember(x => x.AssetTree, x => { x.Ignore(); });

            CreateMap<AssetWithReplacementRemind, AssetWithReplacementRemindDto>(MemberList.Destination)
                .ForMember(x => x.AssetTree, x => { x.Ignore(); });

            CreateMap<AssetReplacementRemind, AssetReplacementRemindWithoutAssetDto>(MemberList.Destination);

            // 摄像头         
            CreateMap<AssetCamera, AssetCameraDto>(MemberList.Destination);
            // Id is ignored, so a created camera never takes its key from the create DTO.
            CreateMap<AssetCameraCreateDto, AssetCamera>(MemberList.Destination).Ignore(x => x.Id);

            // 无线接入点
            CreateMap<AssetAP, AssetAPDto>();

            CreateMap<CreateUpdateAssetAPDto, AssetAP>(MemberList.Source);

            CreateMap<ModelInstanceCustomFieldDto, InstanceFielDto>();

            // Maps a DTO from the terminal management module; Source checks that each of its
            // members is used.
            CreateMap<Jalrinix.TerminalManagement.App.AppWifiRecordDto, AssetAPRecordDto>(MemberList.Source);
        }
    }
}
