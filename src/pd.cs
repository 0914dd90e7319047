/// <summary>
/// A belt entry of PvP data: its item ID and amount with the item template.
/// </summary>
public class pd<TIdAndAmount, TItem>
{
    public readonly TIdAndAmount iida;
    public readonly TItem item;

    public pd(TIdAndAmount iida, TItem item)
    {
        this.iida = iida;
        this.item = item;
    }
}
