/*
 * Defines a battle consumable that restores energy. Its Usable trait is created at load and
 * handles the use checks and bookkeeping.
 */
using UnityEngine;

namespace Items {
	/// <summary>
	/// Power cells are highly energetic batteries which gives energy in battles.
	/// </summary>
	class PowerCells : Item, IUsable {
		[Stat("energy")] public int RestoreAmount { get; private set; }
		[Stat("restoreEnergyPercent")] public int RestoreEnergyPercent { get; private set; }
		/// <summary>
		/// A percent restore wins over a flat one: with a context, 20 percent of 150 max energy
		/// gives 30. Without a context the raw percent number is returned. Otherwise the flat
		/// amount is used, or 0.
		/// </summary>
		public int FlatRestoration { get {
			if (RestoreEnergyPercent > 0) {
				if(Context != null)
					return Mathf.RoundToInt(Context.MaxEnergy * RestoreEnergyPercent * 0.01f);
				else
					return RestoreEnergyPercent;
			}
			if (RestoreAmount > 0)
				return RestoreAmount;
			return 0;
		} }
		Usable usable;
		Usable IHasTrait<Usable>.Trait { get { return usable; } }
		public void Use(BeltInventory.InventoryBagReference bref = null) {
			// The belt stack drops by one only when a reference is given; usable is set in
			// LoadFromEditorData, which must run before Use or CanUse.
			if (bref != null) {
				bref.Amount--;
			}
			usable.Use();
			Context.Ship.RestoreEnergy(FlatRestoration);
			SoundManager.instance.PlayAudioUI(UISoundPreset.S.VioletEnergy);
			if (Context is PlayerContext) {
				SocialStats.S.AchievementUse("powerCell");
			}
		}
		public CanUseStatus CanUse() {
			return usable.CanUse();
		}

		public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t) {
			base.LoadFromEditorData(t);
			usable = new Usable(this);
		}
	}
}
