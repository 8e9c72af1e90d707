// Stand-in for the Jalrinix.WarningDecision contracts (not available here): what a warning does when its condition holds.
namespace Jalrinix.WarningDecision.conf.WarningDes
{
    public enum BehaviorType
    {
        报警,
        预警,
        模型更换警戒
    }
}
