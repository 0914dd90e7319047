namespace Items {
	/// <summary>
	/// Power crystal is secondary currency.
	/// </summary>
	class PowerCrystal : Item {
		/// <summary>
		/// Counted as currency, so it takes up no inventory slot.
		/// </summary>
		public override bool DoesntTakeASlot { get { return true; } }
	}
}
