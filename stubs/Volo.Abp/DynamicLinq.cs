// Stand-in for Microsoft.EntityFrameworkCore.DynamicLinq (not served): the async dynamic list of a query.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.EntityFrameworkCore
{
    public static class EntityFrameworkDynamicQueryableExtensions
    {
        public static Task<List<T>> ToDynamicListAsync<T>(this IQueryable source, CancellationToken cancellationToken = default)
        {
            return source.Cast<T>().ToListAsync(cancellationToken);
        }
    }
}
