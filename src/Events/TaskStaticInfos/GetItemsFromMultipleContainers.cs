/*
 * Sets up a condition task in which the player gathers an amount of one item from a list of
 * containers, may then need to deliver it to an object, and may then hear a closing dialogue.
 * AdditionalDeserialize builds all four traits from editor JSON. Every other member reads the live
 * count of the item on board, so the progress text, arrows, targets, show button and completion
 * all move from the containers to the delivery object once the amount is reached.
 * IsConditionTaskCompleted keeps its dialogue state on the FinishDialogTaskProgress that
 * CreateProgress returns, so the two must stay paired.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;

namespace Events.TaskStaticInfos
{
	public class GetItemsFromMultipleContainers : TaskStaticInfo, IHasTrait<GatherItemsTrait>, IHasTrait<ContainersTrait>, IHasTrait<GoToObjectTrait>, IHasTrait<DialogTrait>
	{
		private GoToObjectTrait goToObject;

		private GatherItemsTrait items;

		private ContainersTrait containers;

		/// <summary>
		/// Stays null unless window.npcs.number.1 is present; the completion check then skips the
		/// dialogue.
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

		ContainersTrait IHasTrait<ContainersTrait>.Trait
		{
			get
			{
				return containers;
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
				// The frame is picked from the item's quality and whether it uses an equipment
				// icon; any quality other than Advanced, Common or Rare keeps EQUIPMENT_COMMON.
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
				// The count is capped at the goal, so 35 held against an Amount of 20 shows "20 /
				// 20".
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

		public GetItemsFromMultipleContainers()
		{
		}

		public override bool IsConditionTaskCompleted(TaskProgress progress)
		{
			// The cast depends on CreateProgress, and the two flags on this object persist between
			// polls.
			FinishDialogTaskProgress tProgress = (FinishDialogTaskProgress)(object)progress;
			// True only when no delivery object is set (null, or template ID 0) and the amount is
			// reached; while a real delivery object is set, this stays false.
			bool completedOnlyObjectLeft = (this.goToObject.Object == null || this.goToObject.Object.TemplateID == 0) && this.currentItemsCount >= this.items.Amount;
			bool canPlayDialog = this.dialog != null && this.dialog.Dialogue != null && this.dialog.Dialogue.Phrases.Count > 0;
			// The dialogue is started at most once per progress object, and the callback sets the
			// played flag later.
			if (completedOnlyObjectLeft && canPlayDialog && !tProgress.IsFinishDialogStartedPlaying)
			{
				tProgress.IsFinishDialogStartedPlaying = true;
				Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent task completed " + progress.Event.ToString());
				EventsManager.S.PlayDialogForEvent(progress.Event.TemplateID, this.dialog.Dialogue, delegate(int dialogActivationImportanceOrder)
				{
					tProgress.IsFinishDialogPlayed = true;
				});
			}
			// Example: with enough items and a dialogue that has phrases, the poll that starts the
			// dialogue returns false and later polls return true once the callback fires; with no
			// dialogue, or no phrases, this returns true as soon as the items are in.
			return completedOnlyObjectLeft && (!canPlayDialog || tProgress.IsFinishDialogPlayed);
		}

		public override TaskProgress CreateProgress()
		{
			return new FinishDialogTaskProgress(this);
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			int num = (int)obj["window.items.number.1"]["id"];
			int itemCount = (int)obj["input.number.1"];
			// Zero container IDs are kept here, while the asteroid lists remove them.
			int[] containerIds = ((JArray)obj["arr.window.containers.number.1"]).Select((JToken a) => a["id"].Value<int>()).ToArray<int>();
			// The percent in input.number.2 is multiplied by 0.01 (50 gives 0.5, and the fallback
			// of 100 gives 1.0); input.number.3 and input.number.4 bound the RandomRange, each
			// with a fallback of 1.
			this.items = new GatherItemsTrait(num, itemCount, ((JToken)obj["input.number.2"]).ValueDefaultIfNullOrZero(100) * 0.01f, new RandomRange((float)((JToken)obj["input.number.3"]).ValueDefaultIfNullOrZero(1), (float)((JToken)obj["input.number.4"]).ValueDefaultIfNullOrZero(1)));
			this.containers = new ContainersTrait(containerIds, true);
			this.goToObject = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.DeliverFromInventory);
			if (obj["window.npcs.number.1"] != null)
			{
				this.dialog = new DialogTrait(obj["window.npcs.number.1"]["id"].Value<int>(), obj["arr.special.1"], ser);
			}
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			// Before the amount is reached, arrows lead to the containers; after it, they lead to
			// the delivery object, but only when that object has a nonzero template ID.
			if (this.currentItemsCount < this.items.Amount)
			{
				this.containers.AddArrows(list);
			}
			else if (this.goToObject.Object != null && this.goToObject.Object.TemplateID != 0)
			{
				this.goToObject.AddArrows(list);
			}
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			if (this.currentItemsCount < this.items.Amount)
			{
				return this.containers.TargetObjects;
			}
			// Once the items are gathered and there is no delivery location, this returns an empty
			// array, not null.
			if (this.goToObject == null || this.goToObject.LocationObject == null)
			{
				return new ObjectTypeAndAreaID[0];
			}
			return this.goToObject.TargetObjectsWithAreas;
		}

		public override bool HasShowButton(TaskProgress progress)
		{
			// The show button stays while items are missing or while a delivery object remains;
			// once both are done it is hidden.
			return this.currentItemsCount < this.items.Amount || (this.goToObject.Object != null && this.goToObject.Object.TemplateID != 0);
		}

		public override int GetBuyCompletionPrice(TaskProgress progress)
		{
			return this.items.GetBuyCompletionPrice(base.MoneyForCompletion);
		}

		public override bool BuyCompletion(int price, TaskProgress progress)
		{
			// The gather trait is completed only after the base purchase reports success; a failed
			// purchase leaves it untouched.
			if (base.BuyCompletion(price, progress))
			{
				this.items.BuyCompletion();
				return true;
			}
			return false;
		}
	}
}
