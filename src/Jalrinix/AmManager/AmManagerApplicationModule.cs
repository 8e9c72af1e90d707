/*
 * Declares the application module and its module dependencies, and registers its object mapping
 * and the named asset data synchronizers.
 */
using DataPipeline.Application.Contracts;
using Jalrinix.AbpExtensions;
using Jalrinix.AmManager.DataSync;
using Jalrinix.TerminalManagement;
using Jalrinix.WarningDecision.conf;
using Jalrinix.WorkOrder;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;

namespace Jalrinix.AmManager
{
    [DependsOn(
        typeof(AmManagerDomainModule),
        typeof(AmManagerApplicationContractsModule),
        typeof(AbpDddApplicationModule),
        typeof(AbpAutoMapperModule),
        typeof(confApplicationContractsModule),
        typeof(WorkOrderApplicationContractsModule),
        typeof(DataPipelineApplicationContractsModule),
        typeof(TerminalManagementApplicationContractsModule)
    )]
    public class AmManagerApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Registers an AutoMapper-backed object mapper for this module's context, the context
            // the base app service selects through ObjectMapperContext.
            context.Services.AddAutoMapperObjectMapper<AmManagerApplicationModule>();
            Configure<AbpAutoMapperOptions>(options =>
            {
                // With validate set to true, the profiles' MemberList settings are checked, so an
                // unmapped member is reported instead of silently skipped.
                options.AddMaps<AmManagerApplicationModule>(validate: true);
            });

            Configure<AssetDataSynchronizerOptions>(options =>
            {
                // Synchronizers are registered under string names; the Excel one is the default,
                // and the two HTTP client ones are added under their own names.
                options.SetDefaultSynchronizer("ExcelAssetDataSynchronizer", typeof(ExcelAssetDataSynchronizer));
                options.Set("HttpClientAssetDataSynchronizer", typeof(HttpClientAssetDataSynchronizer));
                options.Set("HttpClientDeriveAssetSynchronizer", typeof(HttpClientDeriveAssetSynchronizer));
            });
        }
    }
}
