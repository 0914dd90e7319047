namespace Items {
	/// <summary>
	/// Fuel for afterburner.
	/// </summary>
	public class MWDFuel : Item {
	}
}
