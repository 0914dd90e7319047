/*
 * Provides an immutable two-item tuple whose equality, hashing, ordering and text all go through
 * explicit interface methods. The public Equals and GetHashCode, and the non-generic CompareTo,
 * pass default object comparers into the structural methods, so items use their own equality,
 * hashing and ordering. Ordering compares Item1 and checks Item2 only on a tie. ToString writes
 * the opening parenthesis before ITuple.ToString appends the items and the closing one.
 */
using System;
using System.Text;
using System.Collections;

public class Tuple<T1, T2> : IStructuralEquatable, IStructuralComparable, IComparable, ITuple
{
    readonly T1 m_Item1;
    readonly T2 m_Item2;

    public Tuple(T1 item1, T2 item2)
    {
        m_Item1 = item1;
        m_Item2 = item2;
    }

    bool IStructuralEquatable.Equals(object other, IEqualityComparer comparer)
    {
        // A tuple with different type arguments also fails the cast below and counts as unequal.
        if (other == null) return false;

        Tuple<T1, T2> objTuple = other as Tuple<T1, T2>;
        if (objTuple == null)
        {
            return false;
        }

        return comparer.Equals(m_Item1, objTuple.m_Item1) &&
               comparer.Equals(m_Item2, objTuple.m_Item2);
    }

    int IComparable.CompareTo(object obj)
    {
        return ((IStructuralComparable)this).CompareTo(obj, System.Collections.Generic.Comparer<object>.Default);
    }

    int IStructuralComparable.CompareTo(object other, IComparer comparer)
    {
        // Any tuple sorts after null.
        if (other == null)
        {
            return 1;
        }

        Tuple<T1, T2> objTuple = other as Tuple<T1, T2>;
        if (objTuple == null)
        {
            // A non-null object that is not the same Tuple<T1, T2> throws rather than comparing.
            throw new ArgumentException("TupleIncorrectType");
        }

        int c = 0;

        // For example, (1, "b") against (2, "a") is decided by Item1 alone, while (1, "a") against
        // (1, "b") falls through to Item2.
        c = comparer.Compare(m_Item1, objTuple.m_Item1);
        if (c != 0) return c;
        c = comparer.Compare(m_Item2, objTuple.m_Item2);
        if (c != 0) return c;

        return 0;
    }

    int IStructuralEquatable.GetHashCode(IEqualityComparer comparer)
    {
        // Hashes use the same comparer as Equals, so tuples that compare equal get the same hash.
        return HashCode.Combine(comparer.GetHashCode(m_Item1), comparer.GetHashCode(m_Item2));
    }

    int ITuple.GetHashCode(IEqualityComparer comparer)
    {
        return ((IStructuralEquatable)this).GetHashCode(comparer);
    }

    /// <summary>
    /// The caller must have already appended "(", so the result reads like "(3, x)"; a null item
    /// appends nothing.
    /// </summary>
    string ITuple.ToString(StringBuilder sb)
    {
        sb.Append(m_Item1);
        sb.Append(", ");
        sb.Append(m_Item2);
        sb.Append(")");
        return sb.ToString();
    }

    int ITuple.Size
    {
        get { return 2; }
    }

    public T1 Item1
    {
        get { return m_Item1; }
    }

    public T2 Item2
    {
        get { return m_Item2; }
    }

    public override bool Equals(object obj)
    {
        return ((IStructuralEquatable)this).Equals(obj, System.Collections.Generic.EqualityComparer<Object>.Default);
    }

    public override int GetHashCode()
    {
        return ((IStructuralEquatable)this).GetHashCode(System.Collections.Generic.EqualityComparer<Object>.Default);
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("(");
        return ((ITuple)this).ToString(sb);
    }
}
