/*
 * CreateQuery turns an expression tree into a queryable and Execute turns it into a result, each
 * in untyped and generic forms.
 */
using System.Linq.Expressions;

namespace MonoSource.Linq
{
    public interface IQueryProvider
    {
        IQueryable CreateQuery(Expression expression);
        object Execute(Expression expression);
        IQueryable<TElement> CreateQuery<TElement>(Expression expression);
        TResult Execute<TResult>(Expression expression);
    }
}
