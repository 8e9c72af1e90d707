/*
 * Shared asset query narrowing, used by the replacement repositories both as a direct asset query
 * and as a subquery of asset ids. Every condition is ANDed onto the query, so each extra argument
 * can only shrink the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AM.AssetManager;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    /// <summary>
    /// The asset filters that the repositories share; a null or empty argument filters nothing.
    /// </summary>
    public static class AssetQueryableExtensions
    {
        public static IQueryable<Asset> FilterAssets(
            this IQueryable<Asset> query,
            string filter,
            List<string> tags,
            string parentCode,
            bool? crucial,
            DateTime? expireDateMax,
            DateTime? expireDateMin,
            Guid? lbmId)
        {
            // Free text is matched by AssetFilterSpecification's expression, and whitespace-only
            // text or parentCode counts as none. Both expiry bounds are inclusive, so min and max
            // set to the same moment keep the assets expiring exactly then.
            query = query
                .WhereIf(!string.IsNullOrWhiteSpace(filter), new AssetFilterSpecification(filter).ToExpression())
                .WhereIf(!string.IsNullOrWhiteSpace(parentCode), x => x.ParentCode == parentCode)
                .WhereIf(crucial.HasValue, x => x.Crucial == crucial.Value)
                .WhereIf(expireDateMin.HasValue, x => x.ExpireDate >= expireDateMin.Value)
                .WhereIf(expireDateMax.HasValue, x => x.ExpireDate <= expireDateMax.Value)
                .WhereIf(lbmId.HasValue, x => x.LbmId == lbmId.Value);
            // An asset must carry every tag given.
            foreach (var tag in tags ?? new List<string>())
            {
                // For example, tags [a, b] add two Any conditions: an asset tagged only a is
                // dropped, and one tagged a, b, c is kept.
                query = query.Where(x => x.Tags.Any(t => t.Text == tag));
            }
            return query;
        }
    }
}
