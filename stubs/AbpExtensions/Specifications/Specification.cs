// Stand-in for the AbpExtensions specification package (not available here): a specification that converts to an expression.
using System;
using System.Linq.Expressions;

namespace AbpExtensions.Specifications
{
    public abstract class Specification<T>
    {
        public abstract Expression<Func<T, bool>> ToExpression();

        public virtual bool IsSatisfiedBy(T obj)
        {
            return ToExpression().Compile()(obj);
        }

        /// <summary>Lets a specification be passed where a LINQ predicate expression is expected.</summary>
        public static implicit operator Expression<Func<T, bool>>(Specification<T> specification)
        {
            return specification.ToExpression();
        }
    }
}
