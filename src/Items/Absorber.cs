/*
 * Removes active buffs from the owning battle ship when the item is used, after spending one
 * charge through the shared Usable helper; CanUse simply passes on that helper's verdict.
 */
using System.Linq;
using static BeltInventory;
using Newtonsoft.Json.Linq;
using Items;

namespace Items
{
	class Absorber : Item, IUsable
	{
		private Usable usable;

		Usable IHasTrait<Usable>.Trait
		{
			get { return usable; }
		}

		public Absorber() { }

		public void Use(InventoryBagReference bref = null)
		{
			if (bref != null)
			{
				--bref.Amount;
			}
			usable.Use();
			bool anyWereRemoved = false;
			// Only controls flagged IsRemove act here; for each listed ID the first matching
			// active buff is removed and its visual effect stopped.
			foreach (var bc in ControlledBuffs)
			{
				if(!bc.IsRemove) continue;
				for(int i =0; i < bc.BuffIDs.Length; i++)
				{
					int bid = bc.BuffIDs[i];

					DurationBuff found = Context.BattleShip.Buffs.Buffs.AsEnumerable().FirstOrDefault(b => b.I.ID == bid);
					if (found != null)
					{
						Context.BattleShip.Buffs.RemoveBuff(found);
						Context.VisualShip.StopEffectForBuff(found);
						anyWereRemoved = true;
					}
				}
			}
			// Ship parameters are recalculated once, and only if some buff was actually removed.
			if (anyWereRemoved)
			{
				Context.Ship.RecalcMainParameters();
			}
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
