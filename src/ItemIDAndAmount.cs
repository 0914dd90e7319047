/// <summary>
/// An item template ID with a count. A reference type: lists hold and change these in place
/// (the mini store pool lowers Amount and removes entries that reach zero).
/// </summary>
public class ItemIDAndAmount
{
    public int ID { get; set; }
    public int Amount { get; set; }

    public ItemIDAndAmount(int id, int amount)
    {
        ID = id;
        Amount = amount;
    }

    public override string ToString()
    {
        return ID + " x" + Amount;
    }
}
