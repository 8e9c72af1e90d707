// Stand-in for the Jalrinix.WarningDecision warning-expression service (not available here): injected by callers, no calls made.
using Volo.Abp.DependencyInjection;

namespace Jalrinix.WarningDecision.conf.WarningExpression
{
    public interface IWarningExpressionAppService
    {
    }

    public class StandInWarningExpressionAppService : IWarningExpressionAppService, ITransientDependency
    {
    }
}
