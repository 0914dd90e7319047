/*
 * Consumable battle item that permanently raises ship durability by IncreaseHP percent of max HP
 * and restores that much structure. Use decrements the belt stack when given one, fires the usable
 * trait, adds the effect, recalculates ship parameters, then restores structure. CanUse refuses
 * outside battle or once any durability effect exists. LoadFromEditorData creates the usable
 * trait, so it must run before Use or CanUse.
 */
using System.Linq;
using UnityEngine.Serialization;

using Util = Useful;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

// ReSharper disable once CheckNamespace

namespace Items
{
	using Events;
	using UnityEngine;
	internal class Transformer: Item, IUsable, IHasTrait<Usable>
	{
		private Usable usable;

		Usable IHasTrait<Usable>.Trait
		{
			get { return usable; }
		}

		[Stat("incDurability")]
		public int IncreaseHP{get; private set;}

		public Transformer()
		{
		}

		public new void Use(BeltInventory.InventoryBagReference bref = null)
		{
			if(bref != null)
			{
				bref.Amount--;
			}

			usable.Use();

			// IncreaseHP is a percentage: 10 with MaxHP 500 gives 50, rounded to the nearest
			// integer.
			int add = Mathf.RoundToInt(IncreaseHP * Context.Ship.MaxHP * 0.01f);
			Context.BattleShip.PermanentBattleEffects.Add(new ShipParameterEffect(EffectTypes.AddDurability, new RandomRange(add, add)));
			Context.Ship.RecalcMainParameters(false, false);

			Context.Ship.RestoreStructure(add);
		}
		public new CanUseStatus CanUse()
		{
			if(PlayerContext.S.CurrentScreen != GameScreen.Battle || Context.BattleShip.PermanentBattleEffects.Any(ef => ef.Type == EffectTypes.AddDurability))
				return new CanUseStatus(){Type = CanUseStatus.SType.GenericCantUse};
			return usable.CanUse();
		}
		public override void LoadFromEditorData(JToken t)
		{
			base.LoadFromEditorData(t);
			usable = new Usable(this, 0, true, false);
		}
	}
}
