using System.Collections.Generic;

namespace MonoSource.Linq
{
    /// <summary>
    /// A query whose elements are of type T; IQueryable.Base.cs holds the untyped base.
    /// </summary>
    public interface IQueryable<out T> : IEnumerable<T>, IQueryable
    {
    }
}
