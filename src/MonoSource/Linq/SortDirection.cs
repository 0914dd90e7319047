/*
 * Two sort orders: Ascending takes the implicit value 0 and Descending takes 1.
 */
namespace MonoSource.Linq
{
    internal enum SortDirection
    {
        Ascending,
        Descending
    }
}
