/*
 * Defines a battle consumable that restores ship structure. Its Usable trait is created at load
 * and handles the use checks and bookkeeping.
 */
using UnityEngine;

namespace Items {
	/// <summary>
	/// Nanites are microscopic robots which repairs your ship during battles.
	/// </summary>
	class Nanites : Item, IUsable {
		[Stat("durability")] public int RestoreAmount { get; private set; }
		[Stat("restoreDurabilityPercent")] public int RestoreDurabilityPercent { get; private set; }
		/// <summary>
		/// A percent restore wins over a flat one: with a context, 10 percent of 500 max HP gives
		/// 50. Without a context the raw percent number is returned. Otherwise the flat amount is
		/// used, or 0.
		/// </summary>
		public int FlatRestoration { get {
			if (RestoreDurabilityPercent > 0) {
				if(Context != null)
					return Mathf.RoundToInt(Context.Ship.MaxHP * RestoreDurabilityPercent * 0.01f);
				else
					return RestoreDurabilityPercent;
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
			if (bref != null) bref.Amount--;
			usable.Use();
			Context.Ship.RestoreStructure(FlatRestoration);
			SoundManager.instance.PlayAudioUI(UISoundPreset.S.GreenEnergy);
			if (Context is PlayerContext) {
				SocialStats.S.AchievementUse("nanite");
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
