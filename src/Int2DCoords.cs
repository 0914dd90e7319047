/// <summary>
/// A cell of a free space grid. A mutable value type: path search steps a copy by changing X
/// and Y.
/// </summary>
public struct Int2DCoords
{
    public int X;
    public int Y;

    public Int2DCoords(int x, int y)
    {
        X = x;
        Y = y;
    }

    public static bool operator ==(Int2DCoords a, Int2DCoords b)
    {
        return a.X == b.X && a.Y == b.Y;
    }

    public static bool operator !=(Int2DCoords a, Int2DCoords b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Int2DCoords && this == (Int2DCoords)obj;
    }

    public override int GetHashCode()
    {
        return X * 73856093 ^ Y * 19349663;
    }

    public override string ToString()
    {
        return "(" + X + ", " + Y + ")";
    }
}
