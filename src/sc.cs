/// <summary>
/// An item template ID (i) with its amount (n).
/// </summary>
public class sc<TId, TAmount>
{
    public readonly TId i;
    public readonly TAmount n;

    public sc(TId i, TAmount n)
    {
        this.i = i;
        this.n = n;
    }
}
