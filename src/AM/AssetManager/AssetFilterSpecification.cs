/*
 * Specification that matches assets whose Name or Code contains Filter. ToExpression returns an
 * expression tree so a query provider can translate it; for example, Filter "P-1" matches Code
 * "P-12" even when Name lacks it.
 */
using System;
using System.Linq.Expressions;
using AbpExtensions.Specifications;

namespace AM.AssetManager
{
    /// <summary>
    /// Assets whose name or code contains the text.
    /// </summary>
    public class AssetFilterSpecification : Specification<Asset>
    {
        public string Filter { get; }

        public AssetFilterSpecification(string filter)
        {
            Filter = filter;
        }

        public override Expression<Func<Asset, bool>> ToExpression()
        {
            return x => x.Name.Contains(Filter) || x.Code.Contains(Filter);
        }
    }
}
