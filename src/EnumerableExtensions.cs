using System.Collections.Generic;

public static class EnumerableExtensions
{
    /// <summary>
    /// A sequence holding just this one element, for APIs that take sequences.
    /// </summary>
    public static IEnumerable<T> SingleItemAsEnumerable<T>(this T item)
    {
        yield return item;
    }
}
