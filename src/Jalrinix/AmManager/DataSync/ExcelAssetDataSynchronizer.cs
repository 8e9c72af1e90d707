/*
 * Empty transient service, registered only when no other registration exists.
 */
using Volo.Abp.DependencyInjection;

namespace Jalrinix.AmManager.DataSync
{
    [Dependency(TryRegister = true)]
    public class ExcelAssetDataSynchronizer : ITransientDependency
    {
    }
}
