/*
 * Restores a percentage of the owning ship's energy and structure when used, after spending one
 * charge through the Usable helper.
 */
using static BeltInventory;
using Items;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Items
{
	/// <summary>
	/// Describes consumable that restores (part of) armor or energy of your vessel.
	/// </summary>
	class Energone : Item, IUsable
	{
		private Usable usable;

		Usable IHasTrait<Usable>.Trait
		{
			get { return usable; }
		}

		[StatAttribute("restoreEnergyPercent")]
		public int RestoreEnergyPercent { get; private set; }

		[StatAttribute("restoreDurabilityPercent")]
		public int RestoreDurabilityPercent { get; private set; }

		/// <summary>
		/// Turns the percent into points of max HP, e.g. MaxHP 400 at 25 percent gives 100; with no
		/// context the raw percent is returned, and a non-positive percent gives 0.
		/// </summary>
		public int FlatDurabilityRestoration {
			get
			{
				if (RestoreDurabilityPercent > 0)
				{
					if (Context != null)
						return Mathf.RoundToInt(Context.Ship.MaxHP * RestoreDurabilityPercent * 0.01f);
					else
						return RestoreDurabilityPercent;
				}
				return 0;
			}
		}
		/// <summary>
		/// Same rule against MaxEnergy: 150 at 10 percent gives 15.
		/// </summary>
		public int FlatEnergyRestoration
		{
			get
			{
				if (RestoreEnergyPercent > 0)
				{
					if (Context != null)
						return Mathf.RoundToInt(Context.MaxEnergy * RestoreEnergyPercent * 0.01f);
					else
						return RestoreEnergyPercent;
				}
				return 0;
			}
		}

		public Energone() { }

		public void Use(InventoryBagReference bref = null)
		{
			if (bref != null)
			{
	            --bref.Amount;
			}
			usable.Use();
			// Each restore runs only for a positive percent, while the UI sound plays on every
			// use.
			if (RestoreEnergyPercent > 0)
			{
				Context.Ship.RestoreEnergy(FlatEnergyRestoration);
			}
			if (RestoreDurabilityPercent > 0)
			{
				Context.Ship.RestoreStructure(FlatDurabilityRestoration);
			}
			SoundManager.instance.PlayAudioUI(UISoundPreset.S.GreenEnergy);
		}

		public CanUseStatus CanUse()
		{
			return usable.CanUse();
		}

		public override void LoadFromEditorData(JToken t)
		{
			base.LoadFromEditorData(t);
			usable = new Usable(this, 0, true);
		}
	}
}
