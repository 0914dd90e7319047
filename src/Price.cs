/// <summary>
/// Immutable pairing of a currency with an integer amount.
/// </summary>
public class Price
{
	public Price(Currency currency, int val)
	{
		this.Currency = currency;
		this.Value = val;
	}

	public Currency Currency { get; private set; }
	public int Value { get; private set; }
}
