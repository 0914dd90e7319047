using System;
using System.Collections.Generic;
using static BeltInventory;
using Items;
using Newtonsoft.Json.Linq;

namespace Items
{
	/// <summary>
	/// Describes consumable that can be used on the vessel in the belt. Such consumable applies buffs immediately.
	/// </summary>
	class EffectConsumable : Item, IUsable
	{
		private Usable usable;

		Usable IHasTrait<Usable>.Trait
		{
			get { return usable; }
		}

		public EffectConsumable() {}

		public void Use(InventoryBagReference bref)
		{
			if (bref != null)
			{
				--bref.Amount;
			}
			usable.Use();
			// Effects only apply when the player has a mining ship; otherwise the item is still
			// consumed with no effect.
			if (Context is PlayerContext && PlayerContext.S.MiningShip != null)
			{
				PlayerContext.S.MiningShip.ConsumablesEffects.AddRange(Effects);
				PlayerContext.S.Ship.RecalcMainParameters();
			}
		}

		public CanUseStatus CanUse()
		{
			return usable.CanUse();
		}

		public override void LoadFromEditorData(JToken t)
		{
			base.LoadFromEditorData(t);
			// Plasma drill consumables are only usable in mining.
			bool forMining = Type == ItemType.PlasmaDrill;
			usable = new Usable(this, 0, true, forMining);
		}
	} //end of EffectConsumable class
}
