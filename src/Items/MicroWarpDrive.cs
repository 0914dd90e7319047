using UnityEngine;

namespace Items {
	/// <summary>
	/// Afterburner is temporary buff which gives faster ship movement in battle.
	/// It must be toggled each battle.
	/// </summary>
	public class MicroWarpDrive : Item {
		[Stat("forcedSpeed")] public int Speed { get; private set; }
		[Stat("fuelConsumption")] public int FuelConsumption { get; private set; }
		[Stat("actionTime")] public float Duration { get; private set; }
		
		public override void OnPostUnequip() {
			// Unequipping turns the afterburner off so it does not stay enabled without the
			// device.
			base.OnPostUnequip();
			PlayerContext.S.IsAfterburnerEnabled = false;
		}
	}
}
