/*
 * Describes a non-generic enumerable query that carries its element type, its expression tree and
 * the provider that handles it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace MonoSource.Linq
{
    public interface IQueryable : IEnumerable
    {
        System.Type ElementType { get; }
        Expression Expression { get; }
        IQueryProvider Provider { get; }
    }
}
