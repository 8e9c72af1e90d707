// Stand-in for the Jalrinix.WarningDecision contracts (not available here): the kind of model a warning belongs to.
namespace Jalrinix.WarningDecision.conf.instanceWarning.Dto
{
    public enum AssetModelType
    {
        设备,
        系统
    }
}
