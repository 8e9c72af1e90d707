// Stand-in for the Jalrinix.TerminalManagement contracts module (not available here): loading it registers the stubs assembly's stand-ins.
using Volo.Abp.Modularity;

namespace Jalrinix.TerminalManagement
{
    public class TerminalManagementApplicationContractsModule : AbpModule
    {
    }
}
