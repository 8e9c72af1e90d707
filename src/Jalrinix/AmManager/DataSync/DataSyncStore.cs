using System.Linq;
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

        /// <summary>
        /// The highest number that follows the prefix in these values, as in the codes that GeneratorCode
        /// makes; 0 when there is none.
        /// </summary>
        public long GetMaxNumber(IEnumerable<string> values, string prefix)
        {
            return values.Select(x => x != null && x.StartsWith(prefix) && long.TryParse(x.Substring(prefix.Length), out var number) ? number : 0).DefaultIfEmpty().Max();
        }
    }
}
