// Stand-in for the Jalrinix.WorkOrder contracts module (not available here): loading it registers the stubs assembly's stand-ins.
using Volo.Abp.Modularity;

namespace Jalrinix.WorkOrder
{
    public class WorkOrderApplicationContractsModule : AbpModule
    {
    }
}
