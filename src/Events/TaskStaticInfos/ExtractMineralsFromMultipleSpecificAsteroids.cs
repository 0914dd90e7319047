/*
 * Sets up a condition task in which the player gathers a set amount of one item from a list of
 * asteroids, may then deliver it to an object, and may then hear a closing dialogue.
 * AdditionalDeserialize builds the gather, asteroid, delivery and dialog traits from editor JSON
 * keys. The other members compare the live on-board item count with the goal to choose the
 * progress text, arrows, targets and completion. CreateProgress must return a
 * FinishDialogTaskProgress, because IsConditionTaskCompleted casts to that type and keeps its
 * dialogue flags there between polls.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;

namespace Events.TaskStaticInfos
{
	public class ExtractMineralsFromMultipleSpecificAsteroids : TaskStaticInfo, IHasTrait<GatherItemsTrait>, IHasTrait<AsteroidsTrait>, IHasTrait<GoToObjectTrait>, IHasTrait<DialogTrait>
	{
		/// <summary>
		/// Set to GoToObjectTrait.Empty() by the two-argument constructor, or built from the
		/// special.1 key on deserialize.
		/// </summary>
		private GoToObjectTrait goToObject;

		private GatherItemsTrait items;

		private AsteroidsTrait asteroids;

		/// <summary>
		/// Stays null unless the JSON has window.npcs.number.1, and the two-argument constructor
		/// leaves it null; the completion check treats null as having no dialogue.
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

		AsteroidsTrait IHasTrait<AsteroidsTrait>.Trait
		{
			get
			{
				return asteroids;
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
				return QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
			}
		}

		public override string IconName
		{
			get
			{
				return ItemUtility.ItemReferences[this.items.ItemTemplateID].Icon;
			}
		}

		/// <summary>
		/// Counts the item everywhere on board each time it is read, so every check below sees the
		/// current total.
		/// </summary>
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
				// The shown count is capped at the goal: with Amount 20 and 35 on board the text
				// is "20 / 20".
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

		public ExtractMineralsFromMultipleSpecificAsteroids()
		{
		}

		public ExtractMineralsFromMultipleSpecificAsteroids(GatherItemsTrait items, AsteroidsTrait asteroids)
		{
			this.items = items;
			this.asteroids = asteroids;
			this.goToObject = GoToObjectTrait.Empty();
		}

		public override bool IsConditionTaskCompleted(TaskProgress progress)
		{
			// The cast relies on CreateProgress having made this object, and the flags stored on
			// it persist between polls.
			FinishDialogTaskProgress tProgress = (FinishDialogTaskProgress)(object)progress;
			// True only when no delivery object is set (null, or template ID 0) and enough items
			// are on board.
			bool completedOnlyObjectLeft = (this.goToObject.Object == null || this.goToObject.Object.TemplateID == 0) && this.currentItemsCount >= this.items.Amount;
			bool canPlayDialog = this.dialog != null && this.dialog.Dialogue != null && this.dialog.Dialogue.Phrases.Count > 0;
			// The started flag stops repeated polls from queuing the dialogue again; the callback
			// later marks it as played.
			if (completedOnlyObjectLeft && canPlayDialog && !tProgress.IsFinishDialogStartedPlaying)
			{
				tProgress.IsFinishDialogStartedPlaying = true;
				Log.Info(Log.Subsystems.Interface, "PlayDialogForEvent task completed " + progress.Event.ToString());
				EventsManager.S.PlayDialogForEvent(progress.Event.TemplateID, this.dialog.Dialogue, delegate(int dialogActivationImportanceOrder)
				{
					tProgress.IsFinishDialogPlayed = true;
				});
			}
			// Example: if the items are done and the dialogue has phrases, the poll that starts
			// the dialogue returns false and later polls return true after the callback; with no
			// playable dialogue this returns true as soon as the items are done.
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
			// The percent in input.number.2 is scaled by 0.01, so 50 becomes 0.5 and the fallback
			// of 100 becomes 1.0.
			this.items = new GatherItemsTrait(num, itemCount, ((JToken)obj["input.number.2"]).ValueDefaultIfNullOrZero(100) * 0.01f);
			// Zero IDs are removed from the asteroid list.
			int[] asteroidIds = ((JArray)obj["arr.window.asteroids.number.1"]).Select((JToken a) => a["id"].Value<int>()).Where(a => a != 0).ToArray<int>();
			this.asteroids = new AsteroidsTrait(asteroidIds, true);
			this.goToObject = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.DeliverFromInventory);
			if (obj["window.npcs.number.1"] != null)
			{
				this.dialog = new DialogTrait(obj["window.npcs.number.1"]["id"].Value<int>(), obj["arr.special.1"], ser);
			}
		}

		public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			// Arrows lead to the asteroids until enough items are held, then to the delivery
			// location if there is one.
			if (this.currentItemsCount < this.items.Amount)
			{
				this.asteroids.AddArrows(list);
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
				return this.asteroids.TargetObjects;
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
			// The gather trait is completed only after the base purchase succeeds.
			if (base.BuyCompletion(price, progress))
			{
				this.items.BuyCompletion();
				return true;
			}
			return false;
		}
	}
}
