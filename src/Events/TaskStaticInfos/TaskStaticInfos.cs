/*
 * Declares the reusable "traits" that quest tasks compose, plus several task definitions read from
 * editor JSON. Container and fleet traits point navigation arrows at matching live, active objects
 * in the current free-space level. They also list the areas where more of those objects can still
 * be found. GatherItemsTrait prices buying the missing items, and DialogTrait falls back to a
 * random NPC phrase. TransportItems combines a pickup object, a delivery object, an item
 * requirement and two dialogues. The WasTaken flag on its progress decides which end the arrows,
 * targets and show button refer to.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Data;
using Rewards;
using UnityEngine;

namespace Events.TaskStaticInfos
{
	public class ContainersTrait
	{
		public ContainersTrait (int[] containerTemplateIDs, bool shouldLoot)
		{
			ContainerTemplateIDs = containerTemplateIDs;
			ShouldLoot = shouldLoot;
		}

		public bool ShouldLoot { get; private set; }

		public int[] ContainerTemplateIDs { get; private set; }

		/// <summary>
		/// Each container is cast to IHasTrait&lt;FreeSpaceArrowed&gt;, so a matching container
		/// lacking that interface throws InvalidCastException.
		/// </summary>
		public void AddArrows (BetterList<FreeSpaceArrowed> list)
		{
			foreach (var cont in FreeSpaceLevel.S.Containers
				.Where (a => ContainerTemplateIDs.Contains (a.TemplateID) && a.IsAlive && a.IsActive))
				list.Add (((IHasTrait<FreeSpaceArrowed>)cont).Trait);
		}

		/// <summary>
		/// For each template, reads every value of the editor container's "area" object; a value is
		/// either an area ID or an array whose first element is the ID. The current free space is
		/// kept if at least one live container of that template exists. Any other area is kept
		/// while its count of future spawns is below "minCount": with minCount 3 and 2 spawns
		/// pending, it is kept.
		/// </summary>
		public ObjectTypeAndAreaID[] TargetObjects {
			get {
				// Captured once so every spawn comparison in the query uses the same instant.
				var now = DateTime.UtcNow;
				return ContainerTemplateIDs
					.Select (cid => new {
					cid,
					cont = EditorParsedData.S.Containers [cid.ToString ()],
				})
					.SelectMany (a =>
						((JObject)a.cont ["area"])
						.PropertyValues (),
						(a, area) => new {
						a.cid,
						a.cont,
						area,
					})
					.Select (a => new {
					a,
					areaId = a.area.Type == JTokenType.Array ? a.area [0].Value<int> () : a.area.Value<int>(),
				})
					.Where (a => a.areaId == PlayerContext.S.CurrentFreeSpaceID ? 
						FreeSpaceLevel.S.Containers.Count (cont => cont.TemplateID == a.a.cid && cont.IsAlive) > 0 :
						FreeSpaceSpawnsManager.S.ObjectSpawns.Count (b => b.FreeSpaceID == a.areaId && b.TemplateID == a.a.cid && b.SpawnTime > now)
						< a.a.cont ["minCount"].Value<int> ())
					.Select (a => new ObjectTypeAndAreaID
					{
						AreaID = a.areaId,
						Type = ObjectTypes.Container,
					})
					.Distinct()
					.ToArray ();
			}
		}
	}
	
	/// <summary>
	/// Pairs an NPC ID with an optional authored dialogue used when cargo is given or delivered.
	/// </summary>
	public class DialogTrait
	{
		private bool isLaunched;

		public DialogTrait() {}

		public DialogTrait(int npcId, JToken t, JsonSerializer ser)
		{
			NPCID = npcId;
			// A null token leaves Dialogue null, which makes both cargo getters fall back to the
			// NPC's stock phrases.
			if (t != null)
				Dialogue = ser.Deserialize<Dialogue>(t.CreateReader());
		}

		public Dialogue Dialogue { get; private set; }

		public int NPCID { get; private set; }

		/// <summary>
		/// Without an authored dialogue, builds a one-phrase dialogue from a random
		/// ReplicsOnGiveCargo phrase, picked anew on every read. With one, the same authored
		/// dialogue serves both giving and delivery.
		/// </summary>
		public Dialogue GiveCargoDialogue {
			get	{
				if (Dialogue == null || Dialogue.Phrases.Count == 0)
					return new Dialogue {
						Phrases = new DialoguePhrase[] {
							EditorParsedData.S.NPCs[NPCID].ReplicsOnGiveCargo.Phrases.Random ()
						}.ToList ()
					};
				return Dialogue;
			}
		}

		public Dialogue DeliverCargoDialogue {
			get {
				if (Dialogue == null || Dialogue.Phrases.Count == 0)
					return new Dialogue {
						Phrases = new DialoguePhrase[] {
							EditorParsedData.S.NPCs[NPCID].ReplicsOnDeliverCargo.Phrases.Random ()
						}.ToList ()
					};
				return Dialogue;
			}
		}

		/// <summary>
		/// Creates a trait whose dialogue is always the NPC's stock fallback.
		/// </summary>
		public static DialogTrait Empty(int npcId)
		{
			return new DialogTrait { Dialogue = null, NPCID = npcId };
		}			
	}

	public class FleetsTrait
	{
		public FleetsTrait (int[] fleetTemplateIDs, bool shouldntCountKill = false)
		{
			FleetTemplateIDs = fleetTemplateIDs;
			ShouldntCountKill = shouldntCountKill;
		}

		public bool ShouldntCountKill { get; private set; }

		public int[] FleetTemplateIDs { get; private set; }

		public void AddArrows (BetterList<FreeSpaceArrowed> list)
		{
			foreach (var fl in FreeSpaceLevel.S.Fleets
				.Where (a => FleetTemplateIDs.Contains (a.TemplateID) && a.IsAlive && a.IsActive))
				list.Add (((IHasTrait<FreeSpaceArrowed>)fl).Trait);
		}

		/// <summary>
		/// Only fleets whose ActivationCondition is true are considered, and each of their areas is
		/// kept while fewer spawns than CountInArea are still pending. With CountInArea 2 and one
		/// pending spawn, the area is listed. Unlike ContainersTrait, the current free space gets
		/// no special case.
		/// </summary>
		public ObjectTypeAndAreaID[] TargetObjects {
			get {
				var now = DateTime.UtcNow;
				return FleetTemplateIDs
					.Select (fid => EditorParsedData.S.NewFleets[fid])
					.Where (fleet => fleet.ActivationCondition)
					.SelectMany (
						fleet => fleet.Areas,
						(fleet, area) => new {
						fleet,
						area,
					})
					.Where (a => FreeSpaceSpawnsManager.S.ObjectSpawns.Count (b => b.FreeSpaceID == a.area && b.TemplateID == a.fleet.ID && b.SpawnTime > now) < a.fleet.CountInArea)
					.Select (a => new ObjectTypeAndAreaID
					{
						AreaID = a.area,
						Type = ObjectTypes.Fleet,
					})
					.Distinct()
					.ToArray ();
			}
		}
	}

	public class GatherItemsTrait
	{
		public GatherItemsTrait(int id, int amount, float prob, RandomRange dropAmount = null, bool shouldDeleteOnTaskCompletion = false)
		{
			ItemTemplateID = id;
			Amount = amount;
			DropProbability = prob;
			DropAmount = dropAmount;
			ShouldDeleteOnTaskCompletion = shouldDeleteOnTaskCompletion;
		}

		public int ItemTemplateID { get; private set; }

		public int Amount { get; private set; }

		public float DropProbability { get; private set; }

		public RandomRange DropAmount { get; private set; }


		public bool ShouldDeleteOnTaskCompletion { get; private set; }


		/// <summary>
		/// Items still missing, clamped at zero: Amount 5 with 3 on board gives 2, and with 7 on
		/// board gives 0.
		/// </summary>
		private int AmountNeededForCompletion { get {
				return Math.Max(0, Amount - ItemUtility.CountItems(ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard));
			}
		}

		/// <summary>
		/// Adds exactly the missing quantity, so a player who already holds enough receives
		/// nothing.
		/// </summary>
		public void BuyCompletion()
		{
			PlayerContext.S.Inventory.AddItem(
				ItemUtility.CreateItemsForPlayer(ItemTemplateID, AmountNeededForCompletion, null),
				true
			);
		}

		/// <summary>
		/// Charges the missing share of totalPrice, floored, but never less than 1 while any share
		/// is due. For example, price 10, Amount 4, missing 1 gives 2.5, which becomes 2. Price 1
		/// with the same counts gives 0.25, which becomes 1. Nothing missing gives 0.
		/// </summary>
		public int GetBuyCompletionPrice(int totalPrice)
		{
			var v = (float)(totalPrice * AmountNeededForCompletion) / (float)Amount;
			return v == 0 ? 0 : v < 1 ? 1 : Mathf.FloorToInt(v);
		}

	}
	
	public class GoToObjectTrait
	{
		/// <summary>
		/// TransportItems uses None for the pickup end and DeliverFromInventory for the delivery
		/// end.
		/// </summary>
		public enum ItemDeliveryType
		{
			None,
			DeliverFromInventory,
			DeliverLooted,
		}

		public GoToObjectTrait() {}

		public GoToObjectTrait(JToken t, ItemDeliveryType itemsDeliveryType)
		{
			ItemsDeliveryType = itemsDeliveryType;
			// Uses a fresh default serializer rather than any serializer the caller holds.
			Object = new JsonSerializer().Deserialize<ObjectTypeAndId>(t.CreateReader());
		}

		public ObjectTypeAndId Object {get;set;}

		/// <summary>
		/// Null when no object or template ID 0 is set. An NPC resolves to the first of its
		/// locations, and any other type is used as is.
		/// </summary>
		public ObjectTypeAndId LocationObject {
			get {				
				return
					Object == null || Object.TemplateID == 0
						? null
						: (Object.Type == ObjectTypes.NPC
							? EditorParsedData.S.NPCs[Object.TemplateID].Locations [0]
							: Object);
			}
		}

		public ItemDeliveryType ItemsDeliveryType {get;set;}

		public static GoToObjectTrait Empty()
		{
			return new GoToObjectTrait { Object = null };
		}

		/// <summary>
		/// Only fleets, asteroids and space objects yield arrows. Any other location type, or no
		/// location, leaves the list unchanged.
		/// </summary>
		public void AddArrows (BetterList<FreeSpaceArrowed> list)
		{
			System.Collections.Generic.List<FreeSpaceObject> res = null;
			if (LocationObject == null)
				return;
			if (LocationObject.Type == ObjectTypes.Fleet)
				res = FreeSpaceLevel.S.Fleets
					.Where (a => a.TemplateID == LocationObject.TemplateID && a.IsAlive && a.IsActive)
					.Cast<FreeSpaceObject> ().ToList ();
			else if (LocationObject.Type == ObjectTypes.Asteroid)
				res = FreeSpaceLevel.S.Asteroids
					.Where (a => a.TemplateID == LocationObject.TemplateID && a.IsAlive && a.IsActive)
					.Cast<FreeSpaceObject> ().ToList ();
			else if (LocationObject.Type == ObjectTypes.SpaceObject)
				res = FreeSpaceLevel.S.SpaceObjects
					.Where (a => a.Type == LocationObject.Type && a.TemplateID == LocationObject.TemplateID && a.IsAlive && a.IsActive)
					.Cast<FreeSpaceObject> ().ToList ();
			else
				return;
			
			if (res != null)
				foreach (var p in res)
					list.Add (((IHasTrait<FreeSpaceArrowed>)p).Trait);
		}

		/// <summary>
		/// Lists every free-space ID the object appears in, without checking spawns or liveness.
		/// Requires a non-null LocationObject.
		/// </summary>
		public ObjectTypeAndAreaID[] TargetObjectsWithAreas {
			get {
				return Useful.GetFreeSpaceIdsForObject(LocationObject.Type, LocationObject.TemplateID)
					.Select (a => new ObjectTypeAndAreaID
						{
							AreaID = a,
							Type = LocationObject.Type,
						})
					.ToArray ();
			}
		}
	}

	/// <summary>
	/// Delivery task: fetch the items at FromObject, then bring them to toObject. The progress flag
	/// WasTaken switches every navigation query from the first leg to the second.
	/// </summary>
	public class TransportItems : TaskStaticInfo, 
		IHasTrait<GatherItemsTrait>, 
		IHasTrait<GoToObjectTrait>, 
		IHasTrait<DialogTrait>,
		IGivesCargo
	{		
		public TransportItems() {}

		/// <summary>
		/// Leaves both dialogues null; only AdditionalDeserialize sets them.
		/// </summary>
		public TransportItems(GoToObjectTrait fromObject, GoToObjectTrait toObject, GatherItemsTrait items)
		{
			FromObject = fromObject;
			this.toObject = toObject;
			this.items = items;
		}

		private GatherItemsTrait items;

		GatherItemsTrait IHasTrait<GatherItemsTrait>.Trait {
			get {
				return items;
			}
		}
	
		private GoToObjectTrait toObject;

		GoToObjectTrait IHasTrait<GoToObjectTrait>.Trait {
			get {
				return toObject;
			}
		}

		/// <summary>
		/// Dialogue at the delivery end, exposed only through the explicit
		/// IHasTrait&lt;DialogTrait&gt; implementation.
		/// </summary>
		private DialogTrait dialog;

		DialogTrait IHasTrait<DialogTrait>.Trait {
			get {
				return dialog;
			}
		}

		public GoToObjectTrait FromObject { get; private set; }

		/// <summary>
		/// Dialogue at the pickup end, also returned as GiveCargoDialogueTrait for IGivesCargo.
		/// </summary>
		public DialogTrait FromDialog { get; private set; }

		public DialogTrait GiveCargoDialogueTrait {
			get {
				return FromDialog;
			}
		}

		public GoToObjectTrait GiveCargoObjectTrait {
			get {
				return FromObject;
			}
		}
			
		/// <summary>
		/// Picks the background from item quality and whether the icon is equipment. Qualities not
		/// listed keep EQUIPMENT_COMMON.
		/// </summary>
		public override QuestWindowTask.IconBackgroundState IconBackgroundState {
			get {
				var item = ItemUtility.ItemReferences [items.ItemTemplateID];
				var res = QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON;
				switch (item.Quality) {
				case ItemQuality.Advanced:
					res = item.IsEquipmentIcon 
						? QuestWindowTask.IconBackgroundState.EQUIPMENT_ADVANCED
						: QuestWindowTask.IconBackgroundState.CONSUMABLE_ADVANCED;
					break;
				case ItemQuality.Common:
					res = item.IsEquipmentIcon 
						? QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON
						: QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
					break;
				case ItemQuality.Rare:
					res = item.IsEquipmentIcon 
						? QuestWindowTask.IconBackgroundState.EQUIPMENT_RARE
						: QuestWindowTask.IconBackgroundState.CONSUMABLE_RARE;
					break;
				}
				return res;
			}
		}

		public override string IconName {
			get {
				return ItemUtility.ItemReferences [items.ItemTemplateID].Icon;
			}
		}

		/// <summary>
		/// "special.1" becomes the pickup object and "special.2" the delivery object. The item
		/// trait gets drop probability 0 and no drop amount. Each dialogue is created only when its
		/// NPC key exists; a missing "arr.special" token gives that dialogue the stock-phrase
		/// fallback.
		/// </summary>
		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			var id = (int)obj["window.items.number.1"]["id"];
			var amount = (int)obj["input.number.1"];
			items = new GatherItemsTrait(id, amount, 0f, null, false);
			FromObject = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.None);
			toObject = new GoToObjectTrait(obj["special.2"], GoToObjectTrait.ItemDeliveryType.DeliverFromInventory);
			if (obj["window.npcs.number.1"] != null)
				FromDialog = new DialogTrait(obj["window.npcs.number.1"]["id"].Value<int>(), obj["arr.special.1"], ser);
			if (obj["window.npcs.number.2"] != null)
				dialog = new DialogTrait(obj["window.npcs.number.2"]["id"].Value<int>(), obj["arr.special.2"], ser);
		}
			
		public override TaskProgress CreateProgress()
		{
			return new TransportItemsProgress(this);
		}

		public override void AddArrows (TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
			if (((TransportItemsProgress)progress).WasTaken)
				toObject.AddArrows (list);
			else
				FromObject.AddArrows (list);
		}

		public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			if (((TransportItemsProgress)progress).WasTaken)
				return toObject.TargetObjectsWithAreas;
			else
				return FromObject.TargetObjectsWithAreas;
		}

		/// <summary>
		/// Outside the station screen the button always shows. At a station it hides when the
		/// current leg's object matches the station open in TradingWindow by both type and template
		/// ID. The raw Object is compared, not the NPC-resolved location.
		/// </summary>
		public override bool HasShowButton(TaskProgress progress)
		{
			if (PlayerContext.S.CurrentScreen != GameScreen.Station)
				return true;
			var dist = ((TransportItemsProgress)progress).WasTaken
				? toObject.Object
				: FromObject.Object;
			return
				dist.Type != TradingWindow.Instance.Station.Type 
				|| dist.TemplateID != TradingWindow.Instance.Station.TemplateID;
		}

		/// <summary>
		/// Marks the cargo taken before adding items, so later arrow and target queries already
		/// point at the delivery object. The item trait is read from the progress's task info, not
		/// from this instance.
		/// </summary>
		public void GiveItems(TaskProgress tp)
		{
			var res = (TransportItemsProgress)tp;
			res.WasTaken = true;
			var tr = ((IHasTrait<GatherItemsTrait>)tp.I).Trait;
			PlayerContext.S.Inventory.AddItem(
				ItemUtility.CreateItemsForPlayer(tr.ItemTemplateID, tr.Amount, null),
				true
			);

			// Flying text appears only in free space outside minimap mode. Minerals, quest items
			// and goods show their name, and other items show their type string.
			if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !FreeSpaceLevel.S.IsInMinimapMode)
			{
				string flyText;
				var item = ItemUtility.ItemReferences [tr.ItemTemplateID];
				if (item.Type == ItemType.Mineral || item.Group == ItemGroup.QuestItems || item.Group == ItemGroup.Goods)
					flyText = item.Name + " x" + tr.Amount;
				else
					flyText = item.TypeString + " x" + tr.Amount;


				// Holding the shared reward semaphore keeps this text from overlapping other
				// reward texts. The text then waits the configured "delayToLootMessage" game time.
				new Async()
					.WaitOne (Reward.RewardFlyingTextSemaphore)
					.WaitGameTime (EditorParsedData.S.Settings ["delayToLootMessage"].Value<float> ())				
					.Do (() => {
					// Released before the player check so the semaphore is freed even when no
					// free-space player exists.
					Reward.RewardFlyingTextSemaphore.Release ();
					if (PlayerContext.S.FreeSpacePlayer != null)
						PlayerContext.S.FreeSpacePlayer.ShowInScrollCombatText (FlyingNumbers.FlyNumberType.DamageNormal, flyText);
				})
					.Run ();
			}
		}

		public bool IsAlreadyGiven(TaskProgress tp)
		{
			return ((TransportItemsProgress)tp).WasTaken;
		}
	}

	/// <summary>
	/// Stores the code of the interface element whose editor ID is given under
	/// "window.components.number.1".
	/// </summary>
	public class ActivateInterfaceElement : TaskStaticInfo
	{
		public string ElementCode { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			ElementCode = EditorParsedData.S.InterfaceElements [(int)obj ["window.components.number.1"] ["id"]].Code;
		}
	}

	public class BattleStarted : TaskStaticInfo
	{
		public BattleStarted() {}
	}
		
	/// <summary>
	/// Reads the target fleet's template ID from "window.npcFleet.number.1".
	/// </summary>
	public class FreeSpaceFleetSelected : TaskStaticInfo
	{
		public int FleetTemplateID { get; private set; }

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			FleetTemplateID = (int)obj ["window.npcFleet.number.1"] ["id"];
		}
	}

	public class FreeSpaceLootPickedUp : TaskStaticInfo
	{
		public FreeSpaceLootPickedUp() {}
	}

	/// <summary>
	/// Counted task on an item template. Its icon and background come from the item exactly as in
	/// TransportItems.
	/// </summary>
	public class UseArtifact : CountTask
	{
		public UseArtifact() {}

		public int ItemTemplateID { get; private set; }

		public override QuestWindowTask.IconBackgroundState IconBackgroundState {
			get {
				var item = ItemUtility.ItemReferences [ItemTemplateID];
				var res = QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON;
				switch (item.Quality) {
				case ItemQuality.Advanced:
					res = item.IsEquipmentIcon 
						? QuestWindowTask.IconBackgroundState.EQUIPMENT_ADVANCED
							: QuestWindowTask.IconBackgroundState.CONSUMABLE_ADVANCED;
					break;
				case ItemQuality.Common:
					res = item.IsEquipmentIcon 
						? QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON
							: QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
					break;
				case ItemQuality.Rare:
					res = item.IsEquipmentIcon 
						? QuestWindowTask.IconBackgroundState.EQUIPMENT_RARE
							: QuestWindowTask.IconBackgroundState.CONSUMABLE_RARE;
					break;
				}
				return res;
			}
		}

		public override string IconName {
			get {
				return ItemUtility.ItemReferences [ItemTemplateID].Icon;
			}
		}

		public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
		{
			// The item ID is the only extra data read beyond what the base class reads.
			ItemTemplateID = obj ["window.items.number.1"] ["id"].Value<int> ();
		}
	}
}
