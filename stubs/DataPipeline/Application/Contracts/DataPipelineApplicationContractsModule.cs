// Stand-in for the DataPipeline contracts module (not available here): loading it registers the stubs assembly's stand-ins.
using Volo.Abp.Modularity;

namespace DataPipeline.Application.Contracts
{
    public class DataPipelineApplicationContractsModule : AbpModule
    {
    }
}
