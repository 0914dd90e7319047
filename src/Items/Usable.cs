using System;
using System.Collections.Generic;

namespace Items
{
	/// <summary>
	/// Equipment or item that can be used in battle or in mining.
	/// </summary>
	class Usable
	{
		#region Properties
		public int EnergyCostOnUse { get; private set; }
		public bool IsConsumedOnUse { get; private set; }
		#endregion

		private bool isForMining;
		private Item item;
		//--Constructor--
	    public Usable(Item item, int ecost = 0, bool isConsumed = true, bool isForMining = false)
		{
			this.isForMining = isForMining;
			this.item = item;
			EnergyCostOnUse = ecost;
			IsConsumedOnUse = isConsumed;
		}

		/// <summary>
		/// This function tells if it is possible to use the item at this moment.
		/// </summary>
		public CanUseStatus CanUse()
		{
			CanUseStatus status = new CanUseStatus();
			// Checked first, so an empty stack reports OutOfAmmunition even outside battle or
			// mining.
			if (IsConsumedOnUse &&  item.Bag.Amount == 0)
			{
				status.Type = CanUseStatus.SType.OutOfAmmunition;
				return status;
			}
			// Mining items are refused in battle and battle items in mining; on any other screen
			// this check passes.
			if ((PlayerContext.S.CurrentScreen == GameScreen.Battle && isForMining) ||
				(PlayerContext.S.CurrentScreen == GameScreen.Mining && !isForMining))
			{
				status.Type = CanUseStatus.SType.GenericCantUse;
				return status;
			}
			// In battle the acting side is decided by the owner's context: player items need
			// CanPlayerAct, everything else CanEnemyAct; in mining only one use per phase move is
			// allowed.
			if ((PlayerContext.S.CurrentScreen == GameScreen.Battle && (((item.Context is PlayerContext) && !BattleInstance.S.CanPlayerAct) || (!(item.Context is PlayerContext) && !BattleInstance.S.CanEnemyAct)))
				|| (PlayerContext.S.CurrentScreen == GameScreen.Mining && MiningInstance.S.MadePhaseMove))
			{
				status.Type = CanUseStatus.SType.WrongPhase;
				return status;
			}
			if (EnergyCostOnUse > 0 && item.Context.Energy < EnergyCostOnUse)
			{
				status.Type = CanUseStatus.SType.NotEnoughEnergy;
				return status;
			}
			status.Type = CanUseStatus.SType.CanUse;
			return status;
		}

		/// <summary>
		/// Use it!
		/// </summary>
		public void Use()
		{
			// Energy is deducted without a check here, so callers must gate on CanUse first or
			// energy can go negative.
			if (EnergyCostOnUse > 0)
			{ 
				item.Context.Energy -= EnergyCostOnUse;
			}
			if (IsConsumedOnUse)
			{
				// Используется 1, потому что иначе скрипт не будет знать, что удалять следует именно сейчас
				// Нет смысла писать отдельную функцию. Все равно придется делать одно и то же
				item.Bag.Remove(1);
				if (item.Context is PlayerContext)
				{
					PlayerContext.S.FixInventoryBagsAndReferences();
				}
				else
				{
					item.Context.Inventory.CleanEmptyBags();
				}
				if (item.Context is PlayerContext)
				{
					if (PlayerContext.S.CurrentScreen == GameScreen.Battle || PlayerContext.S.CurrentScreen == GameScreen.Mining)
					{
						// Consumption is only counted toward battle or mining statistics for the
						// player and only on those screens.
						PlayerContext.S.LastBattleOrMiningStats.OnItemConsumed(item.TemplateID);
					}
				}
			}
		}

	} // end of Usable class
}
