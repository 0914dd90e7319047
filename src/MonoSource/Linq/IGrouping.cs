/*
 * Groups elements under one key, and can be enumerated as either a generic or a non-generic
 * sequence.
 */
using System.Collections;
using System.Collections.Generic;

namespace MonoSource.Linq
{
    public interface IGrouping<TKey, TElement> : IEnumerable, IEnumerable<TElement>
    {
        TKey Key { get; }
    }
}
