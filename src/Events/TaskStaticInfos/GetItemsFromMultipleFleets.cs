/*
 * Sets up a condition task in which the player gathers an amount of one item from a list of NPC
 * fleets and may then have to deliver it to an object. The traits come either from the
 * three-argument constructor or from editor JSON. The other members compare the live on-board item
 * count with the goal to choose the progress text, arrows, targets and completion. The dialog
 * trait is deserialized and exposed through IHasTrait<DialogTrait>, while completion here depends
 * only on the delivery object and the item count.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;

namespace Events.TaskStaticInfos
{
	public class GetItemsFromMultipleFleets : TaskStaticInfo, IHasTrait<GatherItemsTrait>, IHasTrait<FleetsTrait>, IHasTrait<GoToObjectTrait>, IHasTrait<DialogTrait>
	{
		private GoToObjectTrait goToObject;

		private GatherItemsTrait items;

		private FleetsTrait fleets;

		/// <summary>
		/// Null unless window.npcs.number.1 is in the JSON, and also null after the three-argument
		/// constructor.
		/// </summary>
		private DialogTrait dialog; 

		GoToObjectTrait IHasTrait<GoToObjectTrait>.Trait
		{
			get
			{
				return goToObject;
			}
		}

		GatherItemsTrait IHasTrait<GatherItemsTrait>.Trait
		{
			get
			{
				return items;
			}
		}

		FleetsTrait IHasTrait<FleetsTrait>.Trait
		{
			get
			{
				return fleets;
			}
		}

		DialogTrait IHasTrait<DialogTrait>.Trait
		{
			get
			{
				return dialog;
			}
		}

		public override QuestWindowTask.IconBackgroundState IconBackgroundState
		{
			get
			{
				// The frame comes from the item's quality and its equipment-icon flag; any other
				// quality keeps EQUIPMENT_COMMON.
				Item item = ItemUtility.ItemReferences[this.items.ItemTemplateID];
				QuestWindowTask.IconBackgroundState state = QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON;
				switch (item.Quality)
				{
					case ItemQuality.Advanced:
						state = (item.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_ADVANCED : QuestWindowTask.IconBackgroundState.CONSUMABLE_ADVANCED);
						break;
					case ItemQuality.Common:
						state = (item.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON : QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON);
						break;
					case ItemQuality.Rare:
						state = (item.IsEquipmentIcon ? QuestWindowTask.IconBackgroundState.EQUIPMENT_RARE : QuestWindowTask.IconBackgroundState.CONSUMABLE_RARE);
						break;
				}
				return state;
			}
		}

		public override string IconName
		{
			get
			{
				return ItemUtility.ItemReferences[this.items.ItemTemplateID].Icon;
			}
		}

		private int currentItemsCount
		{
			get
			{
				return ItemUtility.CountItems(this.items.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard);
			}
		}

		public override string TaskProgress
		{
			get
			{
				// The count is capped at the goal: 35 held with an Amount of 20 reads "20 / 20".
				return Math.Min(this.currentItemsCount, this.items.Amount) + " / " + this.items.Amount;
			}
		}

		public override bool IsConditionTask
		{
			get
			{
				return true;
			}
		}

		public GetItemsFromMultipleFleets()
		{
		}

		/// <summary>
		/// Takes ready-built traits directly and leaves dialog null.
		/// </summary>
		public GetItemsFromMultipleFleets(FleetsTrait fleets, GatherItemsTrait items, GoToObjectTrait deliverToObject)
		{
			this.fleets = fleets;
			this.items = items;
			this.goToObject = deliverToObject;
		}

		public override bool IsConditionTaskCompleted(TaskProgress progress)
		{
			// True when no delivery object is set (null, or template ID 0) and the on-board count
			// meets the amount; there is no dialogue step, so no special progress type is needed.
			return (this.goToObject.Object == null || this.goToObject.Object.TemplateID == 0) && this.currentItemsCount >= this.items.Amount;
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			this.goToObject = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.DeliverFromInventory);
			int num = (int)obj["window.items.number.1"]["id"];
			int itemCount = (int)obj["input.number.1"];
			// The percent is scaled by 0.01 (50 gives 0.5), and input.number.3 and input.number.4
			// bound the RandomRange, each with a fallback of 1.
			this.items = new GatherItemsTrait(num, itemCount, ((JToken)obj["input.number.2"]).ValueDefaultIfNullOrZero(100) * 0.01f, new RandomRange((float)((JToken)obj["input.number.3"]).ValueDefaultIfNullOrZero(1), (float)((JToken)obj["input.number.4"]).ValueDefaultIfNullOrZero(1)));
			// Fleet IDs are read only from arr.window.npcFleet.number.1, and zero IDs are kept.
			int[] fleetIds = ((JArray)obj["arr.window.npcFleet.number.1"]).Select((JToken a) => a["id"].Value<int>()).ToArray<int>();
			this.fleets = new FleetsTrait(fleetIds, true);
			if (obj["window.npcs.number.1"] != null)
			{
				this.dialog = new DialogTrait(obj["window.npcs.number.1"]["id"].Value<int>(), obj["arr.special.1"], ser);
			}
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			// Arrows lead to the fleets until the amount is held, then to the delivery location if
			// there is one.
			if (this.currentItemsCount < this.items.Amount)
			{
				this.fleets.AddArrows(list);
			}
			else if (this.goToObject.LocationObject != null)
			{
				this.goToObject.AddArrows(list);
			}
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			if (this.currentItemsCount < this.items.Amount)
			{
				return this.fleets.TargetObjects;
			}
			// Once the items are gathered and there is no delivery location, this returns an empty
			// array rather than null.
			if (this.goToObject.LocationObject == null)
			{
				return new ObjectTypeAndAreaID[0];
			}
			return this.goToObject.TargetObjectsWithAreas;
		}

		public override int GetBuyCompletionPrice(TaskProgress progress)
		{
			return this.items.GetBuyCompletionPrice(base.MoneyForCompletion);
		}

		public override bool BuyCompletion(int price, TaskProgress progress)
		{
			// The gather trait is completed only when the base purchase succeeds.
			if (base.BuyCompletion(price, progress))
			{
				this.items.BuyCompletion();
				return true;
			}
			return false;
		}
	}
}
