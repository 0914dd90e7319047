/// <summary>
/// A table entry's player record with its index in the table.
/// </summary>
public class rx<TIndex, TRecord>
{
    public readonly TIndex Index;
    public readonly TRecord PlayerRecord;

    public rx(TIndex index, TRecord playerRecord)
    {
        Index = index;
        PlayerRecord = playerRecord;
    }
}
