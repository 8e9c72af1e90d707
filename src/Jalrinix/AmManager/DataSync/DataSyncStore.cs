using Volo.Abp.DependencyInjection;

namespace Jalrinix.AmManager.DataSync
{
    public class DataSyncStore : ISingletonDependency
    {
        /// <summary>
        /// The prefix followed by the number padded to 6 digits: (3, "1") gives "1000003".
        /// </summary>
        public string GeneratorCode(long number, string prefix)
        {
            return prefix + number.ToString("D6");
        }
    }
}
