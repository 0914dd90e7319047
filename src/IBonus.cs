/// <summary>
/// A bonus that comes with a bank entry (BankEntryInfo.Bonus); callers cast it to the kind they
/// handle, such as BankEntryInfo.BoxBonus.
/// </summary>
public interface IBonus
{
}
