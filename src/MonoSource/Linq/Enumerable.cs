using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MonoSource.Linq
{
    /// <summary>
    /// The query operators for files that use this namespace; each hands on to System.Linq, which
    /// does the same work. A file that uses both namespaces gets ambiguous calls, so it uses one.
    /// </summary>
    public static class Enumerable
    {
        public static IEnumerable<TSource> Where<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Where(source, predicate);
        }

        public static IEnumerable<TSource> Where<TSource>(this IEnumerable<TSource> source, Func<TSource, int, bool> predicate)
        {
            return System.Linq.Enumerable.Where(source, predicate);
        }

        public static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return System.Linq.Enumerable.Select(source, selector);
        }

        public static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, int, TResult> selector)
        {
            return System.Linq.Enumerable.Select(source, selector);
        }

        public static IEnumerable<TResult> SelectMany<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TResult>> selector)
        {
            return System.Linq.Enumerable.SelectMany(source, selector);
        }

        public static IEnumerable<TResult> SelectMany<TSource, TCollection, TResult>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TCollection>> collectionSelector, Func<TSource, TCollection, TResult> resultSelector)
        {
            return System.Linq.Enumerable.SelectMany(source, collectionSelector, resultSelector);
        }

        public static IEnumerable<TResult> Cast<TResult>(this IEnumerable source)
        {
            return System.Linq.Enumerable.Cast<TResult>(source);
        }

        public static IEnumerable<TResult> OfType<TResult>(this IEnumerable source)
        {
            return System.Linq.Enumerable.OfType<TResult>(source);
        }

        public static IEnumerable<TSource> AsEnumerable<TSource>(this IEnumerable<TSource> source)
        {
            return source;
        }

        public static TSource First<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.First(source);
        }

        public static TSource First<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.First(source, predicate);
        }

        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.FirstOrDefault(source);
        }

        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.FirstOrDefault(source, predicate);
        }

        public static TSource Single<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Single(source);
        }

        public static TSource Single<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Single(source, predicate);
        }

        public static TSource SingleOrDefault<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.SingleOrDefault(source);
        }

        public static TSource SingleOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.SingleOrDefault(source, predicate);
        }

        public static TSource Last<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Last(source);
        }

        public static TSource Last<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Last(source, predicate);
        }

        public static TSource LastOrDefault<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.LastOrDefault(source);
        }

        public static TSource LastOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.LastOrDefault(source, predicate);
        }

        public static TSource ElementAt<TSource>(this IEnumerable<TSource> source, int index)
        {
            return System.Linq.Enumerable.ElementAt(source, index);
        }

        public static bool Any<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Any(source);
        }

        public static bool Any<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Any(source, predicate);
        }

        public static bool All<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.All(source, predicate);
        }

        public static int Count<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Count(source);
        }

        public static int Count<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return System.Linq.Enumerable.Count(source, predicate);
        }

        public static bool Contains<TSource>(this IEnumerable<TSource> source, TSource value)
        {
            return System.Linq.Enumerable.Contains(source, value);
        }

        public static TSource[] ToArray<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.ToArray(source);
        }

        public static List<TSource> ToList<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.ToList(source);
        }

        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            return System.Linq.Enumerable.Concat(first, second);
        }

        public static IEnumerable<TSource> Append<TSource>(this IEnumerable<TSource> source, TSource element)
        {
            return System.Linq.Enumerable.Append(source, element);
        }

        public static IEnumerable<TSource> Distinct<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Distinct(source);
        }

        public static IEnumerable<TSource> Reverse<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Reverse(source);
        }

        public static IEnumerable<TSource> Skip<TSource>(this IEnumerable<TSource> source, int count)
        {
            return System.Linq.Enumerable.Skip(source, count);
        }

        public static IEnumerable<TSource> Take<TSource>(this IEnumerable<TSource> source, int count)
        {
            return System.Linq.Enumerable.Take(source, count);
        }

        public static IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return System.Linq.Enumerable.OrderBy(source, keySelector);
        }

        public static IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> comparer)
        {
            return System.Linq.Enumerable.OrderBy(source, keySelector, comparer);
        }

        public static IOrderedEnumerable<TSource> OrderByDescending<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return System.Linq.Enumerable.OrderByDescending(source, keySelector);
        }

        public static IOrderedEnumerable<TSource> ThenBy<TSource, TKey>(this IOrderedEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return System.Linq.Enumerable.ThenBy(source, keySelector);
        }

        public static IEnumerable<System.Linq.IGrouping<TKey, TSource>> GroupBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return System.Linq.Enumerable.GroupBy(source, keySelector);
        }

        public static IEnumerable<System.Linq.IGrouping<TKey, TElement>> GroupBy<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
        {
            return System.Linq.Enumerable.GroupBy(source, keySelector, elementSelector);
        }

        public static IEnumerable<TResult> Join<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector)
        {
            return System.Linq.Enumerable.Join(outer, inner, outerKeySelector, innerKeySelector, resultSelector);
        }

        public static int Sum(this IEnumerable<int> source)
        {
            return System.Linq.Enumerable.Sum(source);
        }

        public static int Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector)
        {
            return System.Linq.Enumerable.Sum(source, selector);
        }

        public static long Sum(this IEnumerable<long> source)
        {
            return System.Linq.Enumerable.Sum(source);
        }

        public static long Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, long> selector)
        {
            return System.Linq.Enumerable.Sum(source, selector);
        }

        public static float Sum(this IEnumerable<float> source)
        {
            return System.Linq.Enumerable.Sum(source);
        }

        public static float Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector)
        {
            return System.Linq.Enumerable.Sum(source, selector);
        }

        public static double Sum(this IEnumerable<double> source)
        {
            return System.Linq.Enumerable.Sum(source);
        }

        public static double Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector)
        {
            return System.Linq.Enumerable.Sum(source, selector);
        }

        public static decimal Sum(this IEnumerable<decimal> source)
        {
            return System.Linq.Enumerable.Sum(source);
        }

        public static decimal Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal> selector)
        {
            return System.Linq.Enumerable.Sum(source, selector);
        }

        public static int Min(this IEnumerable<int> source)
        {
            return System.Linq.Enumerable.Min(source);
        }

        public static int Min<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector)
        {
            return System.Linq.Enumerable.Min(source, selector);
        }

        public static long Min(this IEnumerable<long> source)
        {
            return System.Linq.Enumerable.Min(source);
        }

        public static long Min<TSource>(this IEnumerable<TSource> source, Func<TSource, long> selector)
        {
            return System.Linq.Enumerable.Min(source, selector);
        }

        public static float Min(this IEnumerable<float> source)
        {
            return System.Linq.Enumerable.Min(source);
        }

        public static float Min<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector)
        {
            return System.Linq.Enumerable.Min(source, selector);
        }

        public static double Min(this IEnumerable<double> source)
        {
            return System.Linq.Enumerable.Min(source);
        }

        public static double Min<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector)
        {
            return System.Linq.Enumerable.Min(source, selector);
        }

        public static decimal Min(this IEnumerable<decimal> source)
        {
            return System.Linq.Enumerable.Min(source);
        }

        public static decimal Min<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal> selector)
        {
            return System.Linq.Enumerable.Min(source, selector);
        }

        public static TSource Min<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Min(source);
        }

        public static TResult Min<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return System.Linq.Enumerable.Min(source, selector);
        }

        public static int Max(this IEnumerable<int> source)
        {
            return System.Linq.Enumerable.Max(source);
        }

        public static int Max<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector)
        {
            return System.Linq.Enumerable.Max(source, selector);
        }

        public static long Max(this IEnumerable<long> source)
        {
            return System.Linq.Enumerable.Max(source);
        }

        public static long Max<TSource>(this IEnumerable<TSource> source, Func<TSource, long> selector)
        {
            return System.Linq.Enumerable.Max(source, selector);
        }

        public static float Max(this IEnumerable<float> source)
        {
            return System.Linq.Enumerable.Max(source);
        }

        public static float Max<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector)
        {
            return System.Linq.Enumerable.Max(source, selector);
        }

        public static double Max(this IEnumerable<double> source)
        {
            return System.Linq.Enumerable.Max(source);
        }

        public static double Max<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector)
        {
            return System.Linq.Enumerable.Max(source, selector);
        }

        public static decimal Max(this IEnumerable<decimal> source)
        {
            return System.Linq.Enumerable.Max(source);
        }

        public static decimal Max<TSource>(this IEnumerable<TSource> source, Func<TSource, decimal> selector)
        {
            return System.Linq.Enumerable.Max(source, selector);
        }

        public static TSource Max<TSource>(this IEnumerable<TSource> source)
        {
            return System.Linq.Enumerable.Max(source);
        }

        public static TResult Max<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            return System.Linq.Enumerable.Max(source, selector);
        }

        public static IEnumerable<int> Range(int start, int count)
        {
            return System.Linq.Enumerable.Range(start, count);
        }

        public static IEnumerable<TResult> Repeat<TResult>(TResult element, int count)
        {
            return System.Linq.Enumerable.Repeat(element, count);
        }

        public static IEnumerable<TResult> Empty<TResult>()
        {
            return System.Linq.Enumerable.Empty<TResult>();
        }
    }
}
