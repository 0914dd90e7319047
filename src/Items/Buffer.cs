/*
 * Applies buffs to the owning battle ship when used, after spending one charge through the Usable
 * helper.
 */
using System;
using static BeltInventory;
using Newtonsoft.Json.Linq;
using Items;

namespace Items
{
	class Buffer : Item, IUsable
	{
		private Usable usable;

		Usable IHasTrait<Usable>.Trait
		{
			get { return usable; }
		}

		public Buffer() { }

		public void Use(InventoryBagReference bref)
		{
			if (bref != null)
			{
				--bref.Amount;
			}
			usable.Use();
			bool anyWereApplied = false;
			foreach (var bc in ControlledBuffs)
			{
                var Data = global::Data.EditorParsedData.S;
				for(int i =0; i < bc.BuffIDs.Length; i++)
				{
					int bid = bc.BuffIDs[i];
					BuffStaticInfo data = null;
					// IDs missing from the parsed buff table leave data null and are skipped
					// without error.
					Data.Buffs.TryGetValue(bid, out data);
					
					if (data != null)
					{
						
						// The item's context fills both of Parse's first two arguments, and each
						// applied buff also triggers the refill effect; parameters are
						// recalculated once, after the loop.
						var buff = Buff.Parse(Context, Context, this, data);
						Context.BattleShip.Buffs.ApplyBuff(buff);
						Context.VisualShip.RefillHPEffect();
						anyWereApplied = true;
					}
				}
			}
			if (anyWereApplied)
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
