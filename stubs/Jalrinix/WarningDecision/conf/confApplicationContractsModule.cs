// Stand-in for the Jalrinix.WarningDecision contracts module (not available here): loading it registers the stubs assembly's stand-ins.
using Volo.Abp.Modularity;

namespace Jalrinix.WarningDecision.conf
{
    public class confApplicationContractsModule : AbpModule
    {
    }
}
