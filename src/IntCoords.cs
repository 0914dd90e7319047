/// <summary>
/// A cell of the spiral that Useful.GetSpiral walks.
/// </summary>
public struct IntCoords
{
    public int X;
    public int Y;

    public IntCoords(int x, int y)
    {
        X = x;
        Y = y;
    }
}
