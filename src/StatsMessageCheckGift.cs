/// <summary>
/// Checks if there are any gift available
/// </summary>
public class StatsMessageCheckGift : StatsMessage {
	/// <summary>
	/// Shared instance, since this message carries no fields of its own.
	/// </summary>
	public static readonly StatsMessageCheckGift Instance = new StatsMessageCheckGift();
	public override string GetId() {
		return "check_gift";
	}
}
