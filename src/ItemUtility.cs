/*
 * Builds static lookup tables from the parsed editor JSON: stats, one template item per editor
 * item id, player ship packages and special item lists. On top of these it provides factories,
 * counting, removal and eligibility helpers over the inventory, ship slots, station storage and
 * belts of PlayerContext.S. Init must run first, since it creates each reference item through
 * CreateItems and later helpers index ItemReferences directly. The Suggest methods pick an owned
 * or shop item, hand it to FittingModeControler and then start a UI transition. The price-step
 * rule keeps per-group results in static caches that live until
 * ClearItemSatisfiesPriceStepRuleCache, and the expiry methods sweep timed items and hangar ships.
 */
using System;
using System.Collections.Generic;
using Rewards;
using Newtonsoft.Json.Linq;
using Items;
using System.Linq;
using System.Text.RegularExpressions;

internal static class ItemUtility
{
	/// <summary>
	/// Keyed by stat code with a case-insensitive comparer, so two codes that differ only in case
	/// collide, and Add in Init throws on such a duplicate.
	/// </summary>
	public static Dictionary<string, ItemStat> ItemStats { get; private set; }

	/// <summary>
	/// One template item per editor item id, built once in Init; each is flagged
	/// IsItemUtilityReference and its stack UID is -1.
	/// </summary>
	public static Dictionary<int, Item> ItemReferences { get; private set; }

	/// <summary>
	/// Holds only ships whose editor entry reads playerShip as true, keyed by the entry's id field.
	/// </summary>
	public static Dictionary<int, PackagedShip> PackagedShipReferences { get; private set; }

	/// <summary>
	/// TemplateID of the first Mineral that ItemReferences.Values yields.
	/// </summary>
	public static int DefaultMineralID { get; private set; }

	/// <summary>
	/// Holds exactly one crystal per colour; Init fails if a colour has none or several.
	/// </summary>
	public static Dictionary<UICrystalItem.CrystalTypes, PowerCrystal> PowerCrystals { get; private set; }

	/// <summary>
	/// These lists are snapshots taken at the end of Init; later changes to ItemReferences do not
	/// update them.
	/// </summary>
	public static List<HyperDrive> HyperDrives { get; private set; }

	public static List<Canister> Canisters { get; private set; }

	public static List<ElectronicKey> ElectronicKeys { get; private set; }

	public static int MWDFuelID { get; private set; }

	#region Init stuff

	/// <summary>
	/// Creates internal structures based from json data
	/// </summary>
	public static void Init()
	{
		// Stats come first: editor stats, then the code-defined ones, which throws if an editor
		// stat already uses one of those codes.
		ItemStats = new Dictionary<string, ItemStat>(StringComparer.InvariantCultureIgnoreCase);
		foreach (var jItemStat in Data.EditorParsedData.S.Stats.Values())
		{
			var stat = new ItemStat(jItemStat);
			ItemStats.Add(stat.Code, stat);
		}
		AddCodeDefinedItemStats();

		ItemReferences = new Dictionary<int, Item>();
		// Every editor item key is parsed as an int, so a non-numeric key makes Int32.Parse throw
		// and aborts Init.
		foreach (int id in Data.EditorParsedData.S.Items.Properties().Select(a => Int32.Parse(a.Name)))
		{
			// A null context and bagUid -1 leave the player's ItemNextBagID counter untouched
			// while references are built; ids whose type CreateItems doesn't handle come back null
			// and are skipped.
			IItemStack stack = CreateItems(null, id, 1, -1);
			if (stack != null)
			{
				stack.BaseItem.IsItemUtilityReference = true;
				ItemReferences.Add(id, stack.BaseItem);
			}
		}

		PackagedShipReferences = new Dictionary<int, PackagedShip>();
		foreach (var shipToken in Data.EditorParsedData.S.Ships.Values().Where(a => JsonExtensions.ValueDefaultIfNull<bool>(a["playerShip"])))
		{
			var pship = new PackagedShip();
			pship.LoadFromEditorData(shipToken);
			// Add throws if two player ships share an id.
			PackagedShipReferences.Add(shipToken["id"].Value<int>(), pship);
		}

		// First throws if the item data has no Mineral or no ForcedFuel item, so both must exist
		// for Init to finish.
		DefaultMineralID = ItemReferences.Values.First(a => a.Type == ItemType.Mineral).TemplateID;
		MWDFuelID = ItemReferences.Values.First(a => a.Type == ItemType.ForcedFuel).TemplateID;

		PowerCrystals = new Dictionary<UICrystalItem.CrystalTypes, PowerCrystal>();
		// Single throws when zero or more than one PowerCrystal carries the given UniqueGroup.
		PowerCrystals.Add(UICrystalItem.CrystalTypes.RED, ItemReferences.Values.OfType<PowerCrystal>().Single(a => a.UniqueGroup == "redCrystall"));
		PowerCrystals.Add(UICrystalItem.CrystalTypes.BLUE, ItemReferences.Values.OfType<PowerCrystal>().Single(a => a.UniqueGroup == "blueCrystall"));
		PowerCrystals.Add(UICrystalItem.CrystalTypes.PURPLE, ItemReferences.Values.OfType<PowerCrystal>().Single(a => a.UniqueGroup == "purpleCrystall"));

		HyperDrives = ItemReferences.Values.OfType<HyperDrive>().ToList();

		Canisters = ItemReferences.Values.OfType<Canister>().ToList();

		ElectronicKeys = ItemReferences.Values.OfType<ElectronicKey>().ToList();
	}

	/// <summary>
	/// Factory method for player's item references which have to be stored with bagIds in a save file.
	/// </summary>
	public static IItemStack CreateItemsForPlayer(int jsonId, int amount = 1, int? bagUid = null)
	{
		// Leaving bagUid null draws a fresh UID from PlayerContext.S.ItemNextBagID and increments
		// the counter; a given value is used as is.
		return CreateItems(PlayerContext.S, jsonId, amount, bagUid);
	}

	/// <summary>
	/// Factory method for NPC's item references which don't have to be stored with bagIds in a save file.
	/// </summary>
	public static IItemStack CreateItemsForNPC(CommonContext ctx, int jsonId, int amount)
	{
		// Passing -1 as the UID leaves ItemNextBagID unchanged, so every NPC stack made here has
		// UID -1.
		return CreateItems(ctx, jsonId, amount, -1);
	}

	/// <summary>
	/// Factory method for item references which have to be stored with bagIds in a save file.
	/// </summary>
	public static IItemStack CreateItems(CommonContext ctx, int jsonId, int amount, int? bagUid = null)
	{
		string jsonItemId = jsonId.ToString();
		// The id is looked up as a string key in the editor Items data; an unknown id gives null
		// here and the method returns null.
		var jItem = Data.EditorParsedData.S.GetEntryType(Data.EditorParsedData.S.Items, jsonItemId);

		if (jItem == null)
		{
			return null;
		}

		// Several item types map to one class, for example Projector, Laser, Graser and
		// ProjectorTutorial all build a Gun, and Missile and Torpedo both build a Rocket.
		var type = Useful.EnumParse<ItemType>(jItem);
		switch (type)
		{
			case ItemType.Projector:
			case ItemType.Laser:
			case ItemType.Graser:
			case ItemType.ProjectorTutorial:
				return WrapItemStackJson<Items.Gun>(ctx, jsonItemId, amount, bagUid);
			case ItemType.LaserDrill:
				return WrapItemStackJson<Items.Drill>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Launcher:
				return WrapItemStackJson<Items.Launcher>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Turret:
				return WrapItemStackJson<Items.AutoTurret>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Engine:
				return WrapItemStackJson<Items.Engine>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Armor:
				return WrapItemStackJson<Items.Armor>(ctx, jsonItemId, amount, bagUid);
			case ItemType.HyperDrive:
				return WrapItemStackJson<Items.HyperDrive>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Shield:
			case ItemType.AntiMissileShield:
			case ItemType.EnergoShield:
				return WrapItemStackJson<Items.Shield>(ctx, jsonItemId, amount, bagUid);
			case ItemType.CargoExtender:
			case ItemType.Subsystem:
				return WrapItemStackJson<Items.AuxEquip>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Artefact:
				return WrapItemStackJson<Items.NewArtifact>(ctx, jsonItemId, amount, bagUid);
			case ItemType.FuelTank:
				return WrapItemStackJson<Items.FuelTank>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Drone:
				return WrapItemStackJson<Items.DroneAttack>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Droid:
				return WrapItemStackJson<Items.DroneLogistics>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Missile:
			case ItemType.Torpedo:
				return WrapItemStackJson<Items.Rocket>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Nanite:
				return WrapItemStackJson<Items.Nanites>(ctx, jsonItemId, amount, bagUid);
			case ItemType.PowerCell:
				return WrapItemStackJson<Items.PowerCells>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Module:
				return WrapItemStackJson<Items.BattleOrb>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Bomb:
				return WrapItemStackJson<Items.Bomb>(ctx, jsonItemId, amount, bagUid);
			case ItemType.PlasmaDrill:
				return WrapItemStackJson<Items.EffectConsumable>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Canister:
				return WrapItemStackJson<Items.Canister>(ctx, jsonItemId, amount, bagUid);
			case ItemType.QuestItem:
				return WrapItemStackJson<Items.QuestLoot>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Product:
				return WrapItemStackJson<Items.Commodity>(ctx, jsonItemId, amount, bagUid);
			case ItemType.ChestBox:
				return WrapItemStackJson<Items.ChestBox>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Transformers:
				return WrapItemStackJson<Items.Transformer>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Absorber:
				return WrapItemStackJson<Items.Absorber>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Buffers:
				return WrapItemStackJson<Items.Buffer>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Energone:
				return WrapItemStackJson<Items.Energone>(ctx, jsonItemId, amount, bagUid);
			case ItemType.Mineral:
				return WrapItemStackJson<Items.Minerals>(ctx, jsonItemId, amount, bagUid);
			case ItemType.EKey:
				return WrapItemStackJson<Items.ElectronicKey>(ctx, jsonItemId, amount, bagUid);
			case ItemType.PowerCrystal:
				return WrapItemStackJson<Items.PowerCrystal>(ctx, jsonItemId, amount, bagUid);
			case ItemType.ForcedFuel:
				return WrapItemStackJson<Items.MWDFuel>(ctx, jsonItemId, amount, bagUid);
			case ItemType.WarpDrive:
				return WrapItemStackJson<Items.MicroWarpDrive>(ctx, jsonItemId, amount, bagUid);
		}
		// Types with no case above give null, which Init treats as no reference item for that id.
		return null;
	}

	/// <summary>
	/// Bit flags, so one call can count several places at once: AllOnBoard is 3, BELT is 24 and
	/// BELT_AND_STORAGE is 28.
	/// </summary>
	[Flags]
	public enum CountItemsLocation
	{
		Inventory = 1 << 0,
		Equipped = 1 << 1,
		AllOnBoard = Inventory | Equipped,
		Storage = 1 << 2,
		AttackBelt = 1 << 3,
		DefenceBelt = 1 << 4,
		BELT = AttackBelt | DefenceBelt,
		BELT_AND_STORAGE = BELT | Storage,
	}
	
	public static bool IsItemInPlayersPossession(Item item)
	{
		// Matches on TemplateID rather than the instance, so any item of the same template in
		// inventory, station storage or ship slots counts; belts are not searched.
		return PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.StationStorage.Items).Concat(PlayerContext.S.ShipSlots.Items).FirstOrDefault(b => b.TemplateID == item.TemplateID) != null;
	}

	public static bool IsItemInPlayersSlots(Item item)
	{
		return PlayerContext.S.ShipSlots.Items.FirstOrDefault(b => b.TemplateID == item.TemplateID) != null;
	}

	public static bool IsItemInPlayersWarehouse(Item item)
	{
		return PlayerContext.S.StationStorage.Items.FirstOrDefault(b => b.TemplateID == item.TemplateID) != null;
	}

	/// <summary>
	/// Checks run in a fixed order and the first failure is returned: not gainable, then
	/// reputation, then PvP rating, then level; quest items and goods skip everything after the
	/// gain check.
	/// </summary>
	public static OperationStatus CanUseItemStatus(Item item, FittingModeControler.FittingModes optFittingMode = FittingModeControler.FittingModes.NONE)
	{
		if (!item.CanBeGained)
		{
			// The long text comes from the item type's editor entry rather than from the
			// localization table.
			return OperationStatus.Failure(Localization.Instance.Get("Item.Unavailable"), Data.EditorParsedData.S.ItemTypes[item.Type].ItemGainConditionFailedMessage);
		}
		if (item.Group == ItemGroup.QuestItems || item.Group == ItemGroup.Goods)
		{
			return OperationStatus.Success();
		}
		// Filled lazily, so the possession scan over three containers only runs when the PvP
		// rating check needs it.
		bool? isInPossession = null;
		if (item.NeededReputation != null && PlayerContext.S.Reputation.Reputations[item.NeededReputation.Race].Level < item.NeededReputation.Level)
		{
			string shortText = string.Empty;
			string longText = string.Empty;
			// The pvp race uses its own message keys; other races also put the race's shortName
			// from the editor Races data into the detailed text.
			if (item.NeededReputation.Race == Races.pvp)
			{
				shortText = string.Format(Localization.Instance.Get("Item.NeedsPVPReputation"), item.NeededReputation.Name);
				longText = string.Format(Localization.Instance.Get("Item.NeedsPVPReputationDetailed"), item.NeededReputation.Name);
			}
			else
			{
				shortText = string.Format(Localization.Instance.Get("Item.NeedsReputation"), item.NeededReputation.Name);
				longText = string.Format(Localization.Instance.Get("Item.NeedsReputationDetailed"), item.NeededReputation.Name, Useful.GetPropertyCI(Data.EditorParsedData.S.Races, item.NeededReputation.Race)["shortName"].Value<string>());
			}
			return OperationStatus.Failure(shortText, longText);
		}
		// A PvP rating shortfall only blocks an item the player doesn't already own, or any item
		// while the fitting mode is STORE. Example: needed 500, cached rating 300, item in
		// inventory, mode NONE: this check passes and the level check follows.
		if (item.NeededPvpRating > 0 && item.NeededPvpRating > PlayerContext.S.CachedPvpRating)
		{
			if (isInPossession == null)
			{
				isInPossession = IsItemInPlayersPossession(item);
			}
			if (!isInPossession.Value || optFittingMode == FittingModeControler.FittingModes.STORE)
			{
				return OperationStatus.Failure(string.Format(Localization.Instance.Get("Item.NeedsPvpRating"), item.NeededPvpRating.ToString()), string.Format(Localization.Instance.Get("Item.NeedsPvpRatingDetailed"), item.NeededPvpRating.ToString()));
			}
		}
		// Example: item level 12 with player level 10 fails with Item.NeedsLevel formatted with
		// 12.
		if (item.Level > PlayerContext.S.Level)
		{
			return OperationStatus.Failure(string.Format(Localization.Instance.Get("Item.NeedsLevel"), item.Level.ToString()), string.Format(Localization.Instance.Get("Item.NeedsLevelDetailed"), item.Level.ToString()));
		}
		return OperationStatus.Success();
	}

	/// <summary>
	/// Returns the inventory ids an equipment item may occupy. Only Subsystems can map to several:
	/// CargoExtender gives 16 and 17, other subsystems 8 through 15, while WarpDrive gives 19 and
	/// LaserDrill 18. Non-equipment and any unlisted group throw ArgumentException.
	/// </summary>
	public static int[] GetEquipmentInvIds(Item item)
	{
		if (!item.IsEquipment)
		{
			throw new ArgumentException("Item is not equippable: " + item.Name);
		}

		switch (item.Group)
		{
			case ItemGroup.PrimaryWeapon:
				return new[] { 0 };
			case ItemGroup.SecondaryWeapon:
				return new[] { 2 };
			case ItemGroup.Launcher:
				return new[] { 7 };
			case ItemGroup.Armor:
				return new[] { 3 };
			case ItemGroup.Shield:
				return new[] { 1 };
			case ItemGroup.Engine:
				return new[] { 4 };
			case ItemGroup.HyperDrive:
				return new[] { 5 };
			case ItemGroup.FuelTank:
				return new[] { 6 };
			case ItemGroup.Subsystems:
				switch (item.Type)
				{
					case ItemType.WarpDrive:
						return new[] { 19 };
					case ItemType.LaserDrill:
						return new[] { 18 };
					case ItemType.CargoExtender:
						return Enumerable.Range(16, 2).ToArray();
					default:
						return Enumerable.Range(8, 8).ToArray();
				}
		}

		throw new ArgumentException("WTF");
	}

	/// <summary>
	/// Extension method: drill, warp drive and cargo extender get their own cell types, checked by
	/// Type before the group is converted with Useful.CastEnum.
	/// </summary>
	public static UIEquipmentCell.CellTypes GetEquipmentCellType(this Item item)
	{
		if (item.Type == ItemType.LaserDrill)
		{
			return UIEquipmentCell.CellTypes.Drill;
		}
		if (item.Type == ItemType.WarpDrive)
		{
			return UIEquipmentCell.CellTypes.Afterburner;
		}
		if (item.Type == ItemType.CargoExtender)
		{
			return UIEquipmentCell.CellTypes.Expanders;
		}
		return Useful.CastEnum<UIEquipmentCell.CellTypes>(item.Group);
	}

	/// <summary>
	/// Tests the flags that the editor data gives the item type.
	/// </summary>
	public static bool HaveFlag(this ItemType type, ItemFlags flag)
	{
		// Requires every bit of flag to be set. Example: a type with flags A|C tested against A|B
		// gives false, while a test against A alone gives true.
		return (Data.EditorParsedData.S.ItemTypes[type].Flags & flag) == flag;
	}

	public static int GetItemSellPrice(Item item)
	{
		// Only the first price entry is used.
		var itemPrice = item.Price.First();
		int valueInCredits;
		if (itemPrice.Currency == Currency.Reals)
		{
			// Reals are converted at the default shop's Reals-to-Credits rate, which Single
			// requires to be listed exactly once.
			var shop = Data.EditorParsedData.S.DefaultShopSettings.CurrencyExchangeRates.Single(a => a.First == Currency.Reals && a.Second == Currency.Credits);
			valueInCredits = (int)((double)itemPrice.Value * shop.SecondAmount / shop.FirstAmount);
		}
		else
		{
			valueInCredits = itemPrice.Value;
		}
		// SalePercent is applied per store stack and rounded up. Example: 3 Reals at a 1:100 rate
		// is 300 credits; with SalePercent 50 and StoreStack 10 the result is 300 * 50 / 10 * 0.01
		// = 15.
		return (int)Math.Ceiling(valueInCredits * Data.EditorParsedData.S.DefaultShopSettings.SalePercent / item.StoreStack * 0.01);
	}

	/// <summary>
	/// Each selected location adds its amounts independently. Belts add reference Amounts and skip
	/// null references; equipped, inventory and storage add each matching item's Bag.Amount.
	/// Example: BELT_AND_STORAGE (28) sums both belts and station storage but not inventory or ship
	/// slots.
	/// </summary>
	public static int CountItems(Int32 templateId, CountItemsLocation loc = CountItemsLocation.AllOnBoard)
	{
		var result = 0;
		if ((loc & CountItemsLocation.AttackBelt) == CountItemsLocation.AttackBelt)
		{
			foreach (var refe in PlayerContext.S.AttackBelt.References.Where(a => a != null && a.ItemTemplateID == templateId))
			{
				result += refe.Amount;
			}
		}
		if ((loc & CountItemsLocation.DefenceBelt) == CountItemsLocation.DefenceBelt)
		{
			foreach (var refe in PlayerContext.S.DefenceBelt.References.Where(a => a != null && a.ItemTemplateID == templateId))
			{
				result += refe.Amount;
			}
		}
		if ((loc & CountItemsLocation.Equipped) == CountItemsLocation.Equipped)
		{
			foreach (var item in PlayerContext.S.ShipSlots.Items.Where(a => a.TemplateID == templateId))
			{
				result += item.Bag.Amount;
			}
		}
		if ((loc & CountItemsLocation.Inventory) == CountItemsLocation.Inventory)
		{
			foreach (var item in PlayerContext.S.Inventory.Items.Where(a => a.TemplateID == templateId))
			{
				result += item.Bag.Amount;
			}
		}
		if ((loc & CountItemsLocation.Storage) == CountItemsLocation.Storage)
		{
			foreach (Item item in PlayerContext.S.StationStorage.Items.Where(a => a.TemplateID == templateId))
			{
				result += item.Bag.Amount;
			}
		}
		return result;
	}

	public static int CountItemsInFreeSpaceLootContainers(int templateId)
	{
		// Flattens the rewards of every loot container in the current free-space level into item
		// entries and sums Amount for the template, giving 0 when nothing matches.
		return FreeSpaceLevel.S.Loot.SelectMany(a => RewardUtility.GetItems(a.Reward)).Where(a => a.ItemTemplateID == templateId).Sum(a => a.Amount);
	}

	public static void RemoveItem(Item item)
	{
		// Ship slot items are taken out of their slot as a whole; any other item loses one unit
		// from its bag, and then PlayerContext.S.FixInventoryBagsAndReferences runs.
		if (item.Bag.Inventory == PlayerContext.S.ShipSlots)
		{
			PlayerContext.S.ShipSlots.RemoveItem(PlayerContext.S.ShipSlots.GetItemInventoryID(item));
		}
		else
		{
			item.Bag.Remove(1);
			PlayerContext.S.FixInventoryBagsAndReferences();
		}
	}

	/// <summary>
	/// Removes up to count items found in the ship.
	/// </summary>
	/// <returns>The total amount of items removed.</returns>
	public static int RemoveItems(Int32 templateId, Int32 count)
	{
		var amountLeft = count;
		// Inventory bags are drained from the highest UID down, and ToArray snapshots the list
		// because removal changes it. Example: a bag with UID 9 holding 3 and one with UID 4
		// holding 5, with count 7, lose 3 and then 4, and 7 is returned.
		foreach (var item in PlayerContext.S.Inventory.Items.Where(a => a.TemplateID == templateId).OrderByDescending(a => a.Bag.UID).ToArray())
		{
			var bag = item.Bag;
			var toRemove = Math.Min(bag.Amount, amountLeft);
			bag.Remove(toRemove);
			amountLeft -= toRemove;
			// Called after every bag change, before the early return.
			PlayerContext.S.FixInventoryBagsAndReferences();
			if (amountLeft == 0)
			{
				return count;
			}
		}
		// Ship slots 0 to 19 come next; each matching slot is emptied and counts as one item.
		// Example: 2 left in inventory plus one matching slot with count 5 returns 3.
		for (var i = 0; i < 20; i++)
		{
			if (PlayerContext.S.ShipSlots[i] != null && PlayerContext.S.ShipSlots[i].TemplateID == templateId)
			{
				PlayerContext.S.ShipSlots.RemoveItem(i);
				amountLeft--;
				if (amountLeft == 0)
				{
					return count;
				}
			}
		}
		return count - amountLeft;
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// An iterator: bags and their UIDs are created only when the result is enumerated, one unique
	/// bag per unit. With a null bagUid each bag takes its own UID from ItemNextBagID; with a
	/// value, all bags share it.
	/// </summary>
	private static IEnumerable<IItemBag> WrapUniqueItemJson<T>(CommonContext ctx, string itemid, int amount, int? bagUid) where T : Item, new()
	{
		for (var i = 0; i < amount; i++)
		{
			var bag = new UniqueItemBag<T>(ctx, new JsonItemFactory<T>(itemid));
			if (bagUid == null)
			{
				bag.UID = PlayerContext.S.ItemNextBagID++;
			}
			else
			{
				bag.UID = (int)bagUid;
			}
			yield return bag;
		}
	}

	private static IItemStack WrapItemStackJson<T>(CommonContext ctx, string itemid, int amount, int? bagUid) where T : Item, new()
	{
		// Builds one stack holding the whole amount, unlike WrapUniqueItemJson; the item itself is
		// built from the editor entry through JsonItemFactory.
		var istack = new ItemStack<T>(ctx, new JsonItemFactory<T>(itemid), amount);
		if (bagUid == null)
		{
			istack.UID = PlayerContext.S.ItemNextBagID++;  // default
		}
		else
		{
			istack.UID = (int)bagUid;
		}
		return istack;
	}
	#endregion

	#region AddCodeDefinedItemStats

	/// <summary>
	/// Adds stats that have no editor entry, keyed by the EffectTypes names; because of the
	/// ItemStats comparer, a case-only clash with an editor code also counts as a duplicate.
	/// </summary>
	private static void AddCodeDefinedItemStats()
	{
		ItemStats.Add(EffectTypes.AutoGatherMining.ToString(), new ItemStat(EffectTypes.AutoGatherMining.ToString()));
		ItemStats.Add(EffectTypes.AutoGatherFreeSpace.ToString(), new ItemStat(EffectTypes.AutoGatherFreeSpace.ToString()));
	}

	#endregion

	#region Antimeta

	/// <summary>
	/// Overload for callers that don't need the belt index.
	/// </summary>
	public static CantAddConsumableType CanAddConsumable(FittingModeControler.IAggregatedItem item)
	{
		int index;
		return CanAddConsumable(item, out index);
	}

	/// <summary>
	/// Decides whether an aggregated consumable can go onto a belt. index reports where it already
	/// sits: 8 for the chosen battle orb, 0 to 3 on the defence belt, 4 to 7 on the attack belt,
	/// and -1 otherwise.
	/// </summary>
	public static CantAddConsumableType CanAddConsumable(FittingModeControler.IAggregatedItem item, out int index)
	{
		index = -1;

		// Modules are not belt items: the only result other than CanAdd is Installed, when the
		// module is the chosen battle orb.
		if (item.Item.Type == ItemType.Module)
		{
			if (PlayerContext.S.ChosenBattleOrbID != null && item.Item.TemplateID == (int)PlayerContext.S.ChosenBattleOrbID)
			{
				index = 8;
				return CantAddConsumableType.Installed;
			}
			return CantAddConsumableType.CanAdd;
		}

		BeltInventory belt;

		// Whatever the attack belt accepts is treated as ammo, and every other consumable goes to
		// the defence belt; an attack belt with zero capacity returns CantInstallNoLauncher.
		var isAmmo = PlayerContext.S.AttackBelt.IsAcceptedItem(item.Item);
		if (isAmmo)
		{
			belt = PlayerContext.S.AttackBelt;
			if (belt.Capacity == 0)
			{
				return CantAddConsumableType.CantInstallNoLauncher;
			}
		}
		else
		{
			belt = PlayerContext.S.DefenceBelt;
		}

		var freeSpace = belt.Capacity - belt.VolumeUsed;

		var firstEmptyReference = false;
		BeltInventory.InventoryBagReference thisItemReference = null;
		// Scans the first four references. An empty or IsKeepedZero reference marks that a free
		// reference exists; a live one holding this template records its index, and the last match
		// wins.
		for (var i = 0; i < 4; i++)
		{
			var reference = belt.References[i];

			if (reference == null || reference.IsKeepedZero)
			{
				firstEmptyReference = true;
			}
			else if (!reference.IsKeepedZero && reference.ItemTemplateID == item.Item.TemplateID)
			{
				index = i + (isAmmo ? 4 : 0);
				thisItemReference = reference;
			}
		}

		// With the belt full, the item counts as Installed only if its reference already holds at
		// least the requested amount. Example: the reference holds 5 and 3 are requested, so the
		// result is Installed.
		if (freeSpace == 0)
		{
			return thisItemReference != null && thisItemReference.Amount >= item.Amount ? CantAddConsumableType.Installed : CantAddConsumableType.CantInstallNoSpace;
		}

		// With no reference for this item yet, adding needs a free reference among the four.
		if (thisItemReference == null)
		{
			return firstEmptyReference ? CantAddConsumableType.CanAdd : CantAddConsumableType.CantInstallNoSpace;
		}

		// Already present with room left: Installed when the reference covers the requested
		// amount, otherwise CanAdd to top it up. Example: a defence reference at 2 holding 2 with
		// 3 requested gives CanAdd and index 2.
		return thisItemReference.Amount >= item.Amount ? CantAddConsumableType.Installed : CantAddConsumableType.CanAdd;
	}

	public static void SuggestFuelCanisterInShop()
	{
		// Sets whether fitting reopens the galaxy on close: true when the galaxy window is on top,
		// or when the fuel window is on top in GALAXY_REFUELING mode, since && binds before ||.
		FittingModeControler.Instance.OpenGalaxyOnClose = WindowManager.IsOnTop<GalaxyWindow>() || WindowManager.IsOnTop<FuelWindow>() && FuelWindow.Mode == FuelWindow.Modes.GALAXY_REFUELING;
		// The selection is stored as an action on UITransitionManager; the branches below either
		// run it at once or leave it assigned while a transition starts.
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			if (WindowManager.IsOnTop<GalaxyWindow>())
			{
				GalaxyWindow.RemoveFromScene();
				PlayerContext.S.OnReturnFromGalaxy();
			}
			else if (WindowManager.TopWindowType != null)
			{
				// Closes any other top window by calling its static parameterless RemoveFromScene
				// through reflection.
				WindowManager.TopWindowType.GetMethod("RemoveFromScene", new Type[0]).Invoke(null, new object[] { });
			}
			// Find my first fuel (fill it in fitting). if not then take most profitable (into storage).
			var myFuel = PlayerContext.S.Inventory.Items.Where(a => a.Type == ItemType.Canister).MaxBy(a => a.Awesomeness);
			if (myFuel != null)
			{
				FittingModeControler.Instance.RequestedSelectedItem = myFuel;
				FittingModeControler.Instance.RequestedSelectedFilter = a => a.Cast<FittingTypes.Inventory>().FirstOrDefault(b => b == FittingTypes.Inventory.HyperFuel);
				UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.INVENTORY);
			}
			else
			{
				float playerCapacity = PlayerContext.S.Ship.FuelCapacity;
				var shopFuels = TradeManager.S.MainShop.Entries.Keys.Select(a=>ItemReferences[a]).Where(a => a.Type == ItemType.Canister).Cast<Canister>();
				// Picks the largest canister that fits the ship's fuel capacity, or the smallest
				// one if none fits. Example: capacity 50 with shop restores of 20, 40 and 80 gives
				// 40; capacity 10 gives 20.
				var shopFuel = shopFuels.Where(a => a.RestoreAmount <= playerCapacity).MaxBy(a=>a.RestoreAmount);
				if (shopFuel == null)
				{
					shopFuel = shopFuels.MinBy(a => a.RestoreAmount);
				}
				FittingModeControler.Instance.RequestedSelectedItem = ItemReferences[shopFuel.TemplateID];
				// The filter picks the first non-Special shop filter that lists this template, so
				// the store opens on the chosen canister.
				FittingModeControler.Instance.RequestedSelectedFilter = 
					f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(shopFuel.TemplateID)));
				UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
			}
		};
		// If i'm in trade - leave it.
		if (WindowManager.IsOnTop<TradingWindow>())
		{
			TradingWindow.RemoveFromScene();
			// The action runs right away and is then cleared, so it does not stay assigned.
			UITransitionManager.Instance.AnimationEndAction();
			UITransitionManager.Instance.AnimationEndAction = null;
		}
		// If i'm in fitting - leave it.
		else if (WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null)
		{
			FittingModeControler.RemoveFromScene();
			UITransitionManager.Instance.AnimationEndAction();
			UITransitionManager.Instance.AnimationEndAction = null;
		}
		// Otherwise go to station.
		else
		{
			// Here the action stays assigned, and only the top-most window transition is started.
			UITransitionManager.Instance.StartTopMostWindowTransition(false);
		}
	}

	public static void SuggestHealthRestorationInShop()
	{
		// Same pattern as the canister path: the best nanite the player already owns is shown in
		// inventory fitting.
		var myNanite = PlayerContext.S.Inventory.Items.Where(a => a.Type == ItemType.Nanite).MaxBy(a => a.Awesomeness);
		if (myNanite != null)
		{
			FittingModeControler.Instance.RequestedSelectedItem = myNanite;
			FittingModeControler.Instance.RequestedSelectedFilter = a => a.Cast<FittingTypes.Inventory>().FirstOrDefault(b => b == FittingTypes.Inventory.Equipment);
			UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.INVENTORY);
		}
		else
		{
			// Here the ceiling is the ship's MaxHP: the largest nanite whose FlatRestoration does
			// not exceed it is chosen, else the smallest. Example: MaxHP 300 with restorations of
			// 100, 250 and 500 gives 250.
			float playerCapacity = PlayerContext.S.Ship.MaxHP;
			var shopNanites = TradeManager.S.MainShop.Entries.Keys.Select(a => ItemReferences[a]).Where(a => a.Type == ItemType.Nanite).Cast<Nanites>();
			var shopNanite = shopNanites.Where(a => a.FlatRestoration <= playerCapacity).MaxBy(a => a.FlatRestoration);
			if (shopNanite == null)
			{
				shopNanite = shopNanites.MinBy(a => a.FlatRestoration);
			}
			FittingModeControler.Instance.RequestedSelectedItem = ItemReferences[shopNanite.TemplateID];
			FittingModeControler.Instance.RequestedSelectedFilter =
				f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(shopNanite.TemplateID)));
			UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
		}
	}

	public static void SuggestInstallingOrBuying(ItemGroup group, Func<Item, bool> predicate = null, bool bIgnoreGalaxy = false)
	{
		// A null predicate accepts every item.
		if (predicate == null)
		{
			predicate = a => true;
		}
		var fittingType = Useful.CastEnum<FittingTypes.Fitting>(group);
		// From the galaxy view the method defers itself: it schedules a rerun with bIgnoreGalaxy
		// true, asks fitting to reopen the galaxy, and returns after GalaxyView.S.BackToCurrent.
		if (WindowManager.IsOnTop<GalaxyWindow>())
		{
			UITransitionManager.Instance.AnimationEndAction = () =>
			{
				SuggestInstallingOrBuying(group, predicate, true);
			};
			FittingModeControler.Instance.OpenGalaxyOnClose = true;
			GalaxyView.S.BackToCurrent();
			return;
		}
		// The rerun passes true, so the OpenGalaxyOnClose set above is kept; direct calls clear
		// it.
		if (!bIgnoreGalaxy)
		{
			FittingModeControler.Instance.OpenGalaxyOnClose = false;
		}
		// Find my equipped item. if not then my highest item (into storage), 
		var myBestStuff = PlayerContext.S.Inventory.Items.Where(a => a.Group == group && CanUseItemStatus(a) && predicate(a)).MaxBy(a => a.Awesomeness);
		if (myBestStuff != null)
		{
			FittingModeControler.Instance.RequestedSelectedItem = myBestStuff;
			FittingModeControler.Instance.RequestedSelectedFilter = a => a.Cast<FittingTypes.Fitting>().FirstOrDefault(b => b == fittingType);
			UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.EQUIPMENT);
		}
		else
		{
			// Example of the tiers below: usable shop items rated 10 and 20, where only the 10 is
			// affordable, pick the 10; if neither were usable, the lowest-rated item of all would
			// be picked.
			var shopItems = TradeManager.S.MainShop.Entries.Keys.Select(a => ItemReferences[a]).Where(a => a.Group == group && predicate(a)).ToArray();
			// 1 Check my money and give my available item with best stats.
			var defaultItem = shopItems.Where(a => CanUseItemStatus(a) && PlayerContext.S.CanPayPrice(a.Price)).MaxBy(a => a.Awesomeness);
			if (defaultItem == null)
			{
				defaultItem = shopItems.Where(a => CanUseItemStatus(a)).MaxBy(a => a.Awesomeness);
				// 2 Maybe i don't have an item for my rank at all -- then, give him the cheapest one.
				if (defaultItem == null)
				{
					defaultItem = shopItems.MinBy(a => a.Awesomeness);
				}
			}
			FittingModeControler.Instance.RequestedSelectedItem = defaultItem;
			FittingModeControler.Instance.RequestedSelectedFilter = f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(defaultItem.TemplateID)));
			UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
		}
	}

	public static void SuggestBeltItem(ItemGroup group)
	{
		// Candidates are shop items of the group whose race is unset or Human; PlasmaDrill is
		// dropped only when the group is Equipment.
		var shopItems = TradeManager.S.MainShop.Entries.Keys.Select(a => ItemReferences[a]).Where(a => a.Group == group && (group != ItemGroup.Equipment || a.Type != ItemType.PlasmaDrill) && ((a.Race==null)||(a.Race==Races.Human)));
		// 1 Check my money and give my available item with best stats.
		var defaultItem = shopItems.Where(a => CanUseItemStatus(a) && PlayerContext.S.CanPayPrice(a.Price)).MaxBy(a => a.Awesomeness);
		if (defaultItem == null)
		{
			defaultItem = shopItems.Where(a => CanUseItemStatus(a)).MaxBy(a => a.Awesomeness);
			// 2 Maybe i don't have an item for my rank at all -- then, give him the cheapest one.
			if (defaultItem == null)
			{
				defaultItem = shopItems.MinBy(a => a.Awesomeness);
			}
		}
		FittingModeControler.Instance.RequestedSelectedItem = defaultItem;
		FittingModeControler.Instance.RequestedSelectedFilter = f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(defaultItem.TemplateID)));
		UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
	}

	/// <summary>
	/// Price-step rule caches: ItemSatisfiesPriceStepRule fills them lazily, and they are kept
	/// until ClearItemSatisfiesPriceStepRuleCache.
	/// </summary>
	static IEnumerable<Item> allItemsCache = null;
	static Dictionary<ItemGroup, Item> playerTopItemCache;
	static Dictionary<ItemGroup, Item> shopTopCreditItemCache;
	static Dictionary<ItemGroup, Item> shopTopRealItemCache;
	static Dictionary<string, Item> shopTopSubsystemCreditItemCache;
	static Dictionary<string, Item> shopTopSubsystemRealItemCache;

	/// <summary>
	/// Must run before ItemSatisfiesPriceStepRule or the clear method, which use the dictionaries
	/// without null checks; repeat calls keep the existing contents.
	/// </summary>
	public static void CreateItemSatisfiesPriceStepRuleCache()
	{
		if (playerTopItemCache == null)
			playerTopItemCache = new Dictionary<ItemGroup, Item>();
		if (shopTopCreditItemCache == null)
			shopTopCreditItemCache = new Dictionary<ItemGroup, Item>();
		if (shopTopRealItemCache == null)
			shopTopRealItemCache = new Dictionary<ItemGroup, Item>();
		if (shopTopSubsystemCreditItemCache == null)
			shopTopSubsystemCreditItemCache = new Dictionary<string,Item>();
		if (shopTopSubsystemRealItemCache == null)
			shopTopSubsystemRealItemCache = new Dictionary<string,Item>();
	}

	public static void ClearItemSatisfiesPriceStepRuleCache()
	{
		// allItemsCache is rebuilt on next use, while the dictionaries are emptied in place.
		allItemsCache = null;
		playerTopItemCache.Clear();
		shopTopCreditItemCache.Clear();
		shopTopRealItemCache.Clear();
		shopTopSubsystemCreditItemCache.Clear();
		shopTopSubsystemRealItemCache.Clear();
	}

	/// <summary>
	/// Returns true only for the item the shop leads with in its group. Subsystem, Module,
	/// PlasmaDrill and CargoExtender types give false and other non-equipment gives true. The
	/// player's best owned Awesomeness sets a floor; among usable shop items at or above it, the
	/// credit item with the highest Awesomeness wins, else the Reals item with the lowest.
	/// </summary>
	public static bool ItemSatisfiesPriceStepRule(Item item, IEnumerable<Item> items)
	{
		if (item.Type == ItemType.Subsystem || item.Type == ItemType.Module || item.Type == ItemType.PlasmaDrill || item.Type == ItemType.CargoExtender)
		{
			// no price step rule for unique items of the same group
			return false;
		}
		if (!item.IsEquipment)
		{
			return true;
		}
		if (allItemsCache == null)
		{
			allItemsCache = PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.ShipSlots.Items);
		}
		var playerItems = allItemsCache;

		// check player item caches
		if (!playerTopItemCache.ContainsKey(item.Group))
		{
			var gt = playerItems.Where(a => a.Group == item.Group);
			playerTopItemCache.Add(item.Group, gt.MaxBy(a => a.Awesomeness));
		}
		// A null cached entry leaves the floor at 0.
		var playerTopItem = playerTopItemCache[item.Group];

		var targetAwesomeness = 0f;
		if (playerTopItem != null)
		{
			targetAwesomeness = playerTopItem.Awesomeness;
		}

		Item shopTopCreditItem = null;
		Item shopTopRealItem = null;

		// search shops without player items
		if (item.Group == ItemGroup.Subsystems)
		{
			// Subsystems are compared within their UniqueGroup; one without a UniqueGroup passes.
			if (string.IsNullOrEmpty(item.UniqueGroup))
			{
				return true;
			}
			// The floor and the items list are applied only when a key is first cached, so later
			// calls for the same key reuse the first caller's result until the caches are cleared.
			if (!shopTopSubsystemCreditItemCache.ContainsKey(item.UniqueGroup) || !shopTopSubsystemRealItemCache.ContainsKey(item.UniqueGroup))
			{
				var gt = items.Where(a => a.UniqueGroup == item.UniqueGroup && a.Awesomeness >= targetAwesomeness && CanUseItemStatus(a));
				shopTopSubsystemCreditItemCache.Add(item.UniqueGroup, gt.Where(a => a.Price[0].Currency == Currency.Credits).MaxBy(a => a.Awesomeness));
				shopTopSubsystemRealItemCache.Add(item.UniqueGroup, gt.Where(a => a.Price[0].Currency == Currency.Reals).MinBy(a => a.Awesomeness));
			}
			shopTopCreditItem = shopTopSubsystemCreditItemCache[item.UniqueGroup];
			shopTopRealItem = shopTopSubsystemRealItemCache[item.UniqueGroup];
		}
		else
		{
			if (!shopTopCreditItemCache.ContainsKey(item.Group) || !shopTopRealItemCache.ContainsKey(item.Group))
			{
				var gt = items.Where(a => a.Group == item.Group && a.Awesomeness >= targetAwesomeness && CanUseItemStatus(a));
				shopTopCreditItemCache.Add(item.Group, gt.Where(a => a.Price[0].Currency == Currency.Credits).MaxBy(a => a.Awesomeness));
				shopTopRealItemCache.Add(item.Group, gt.Where(a => a.Price[0].Currency == Currency.Reals).MinBy(a => a.Awesomeness));
			}
			shopTopCreditItem = shopTopCreditItemCache[item.Group];
			shopTopRealItem = shopTopRealItemCache[item.Group];
		}

		// no shop items exist
		if (shopTopCreditItem != null)
		{
			return item == shopTopCreditItem ? true : false;
		}
		else if (shopTopRealItem != null)
		{
			return item == shopTopRealItem ? true : false;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// True when the player already has a usable item of the same group (or the same UniqueGroup
	/// for subsystems) whose Awesomeness is at least this item's, so a usable owned copy counts.
	/// Non-equipment and subsystems with no UniqueGroup give false.
	/// </summary>
	public static bool PlayerHaveNotWorseItemThan(Item item, bool checkStorage = false)
	{
		if (!item.IsEquipment)
		{
			return false;
		}
		Item[] toCheck;
		// Inventory and ship slots are always checked, and station storage only with checkStorage.
		toCheck = PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.ShipSlots.Items).ToArray();
		if (checkStorage)
		{
			toCheck = toCheck.Concat(PlayerContext.S.StationStorage.Items).ToArray();
		}
		if (item.Group == ItemGroup.Subsystems)
		{
			if (String.IsNullOrEmpty(item.UniqueGroup))
			{
				return false;
			}
			return toCheck.Any(a => a.UniqueGroup == item.UniqueGroup && a.Awesomeness >= item.Awesomeness && CanUseItemStatus(a));
		}
		else
		{
			return toCheck.Any(a => a.Group == item.Group && a.Awesomeness >= item.Awesomeness && CanUseItemStatus(a));
		}
	}

	#endregion

	#region Expired Item processing

	public static bool CanCheckAndProcessExpiredItems()
	{
		// True only in free space with no windows, transitions, minimap animation, cinematics,
		// hyperjump preparation or loading in progress.
		return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace &&
		       !WindowManager.HasWindows &&
		       !UITransitionManager.IsAnimationInProgress &&
		       !ActionScreenCamera.S.MinimapCamera.GetComponent<MinimapCamera>().IsAnimationInProgress &&
		       CinematicsController.Instance == null &&
		       !PlayerContext.S.IsPrepareHyper &&
		       !PlayerContext.S.IsLoading;
	}

	public static bool CanCheckAndProcessExpiredShips()
	{
		// Uses the same conditions as the expired-item check.
		return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace &&
		       !WindowManager.HasWindows &&
		       !UITransitionManager.IsAnimationInProgress &&
		       !ActionScreenCamera.S.MinimapCamera.GetComponent<MinimapCamera>().IsAnimationInProgress &&
		       CinematicsController.Instance == null &&
		       !PlayerContext.S.IsPrepareHyper &&
		       !PlayerContext.S.IsLoading;
	}

	public static void CheckAndProcessExpiredItems()
	{
		// One UTC timestamp serves the whole sweep; bags with no ExpirationTime never expire, and
		// ToArray snapshots the matches before any removal.
		var now = DateTime.UtcNow;
		var expiredBags = PlayerContext.S.Inventory.Bags.Concat(PlayerContext.S.StationStorage.Bags)
			.Concat(PlayerContext.S.ShipSlots.Bags.Select(b => (IItemBag)b)).Where(bag =>
				bag.BaseItem.ExpirationTime != null && now > bag.BaseItem.ExpirationTime).ToArray();
		foreach (IItemBag bag in expiredBags)
		{
			// Storage bags are emptied directly and cleaned. Other expired bags go through
			// RemoveItems by template and amount, which draws from inventory first and then ship
			// slots, not necessarily from the expired bag itself.
			if (bag.Inventory == PlayerContext.S.StationStorage)
			{
				bag.Remove(bag.Amount);
				PlayerContext.S.StationStorage.CleanEmptyBags();
			}
			else
			{
				RemoveItems(bag.BaseItem.TemplateID, bag.Amount);
			}
		}
	}

	public static void CheckAndProcessExpiredShips()
	{
		var now = DateTime.UtcNow;
		// Hangar ships expire the same way, by comparing ExpirationTime with UTC now.
		var expiredShips = PlayerContext.S.HangarShips.Where(hs => hs.ExpirationTime != null && now > hs.ExpirationTime).ToArray();
		if (expiredShips.Any(es => PlayerContext.S.Ship.TemplateID == es.ShipTemplateID))
		{
			// If the ship being flown expired, the best remaining hangar ship by packaged
			// Awesomeness is loaded; ships without a PackagedShipReferences entry rank as -1.
			var newShip = PlayerContext.S.HangarShips
				.Where(hs => !expiredShips.Any(es => es.ShipTemplateID == hs.ShipTemplateID)).MaxBy(hs => PackagedShipReferences.ContainsKey(hs.ShipTemplateID) ? PackagedShipReferences[hs.ShipTemplateID].Awesomeness : -1);
			if (newShip != null)
			{
				PlayerContext.S.LoadShip(newShip.ShipTemplateID, true);
			}
			else
			{
				// With no other ship to fly, the current one stays in the hangar.
				expiredShips = expiredShips.Where(es => es.ShipTemplateID != PlayerContext.S.Ship.TemplateID).ToArray();
			}
		}
		// Removal matches by template id, so every hangar entry sharing a template with an expired
		// ship is removed too.
		PlayerContext.S.HangarShips.RemoveAll(hs => expiredShips.Any(es => es.ShipTemplateID == hs.ShipTemplateID));
	}

	public static int ExtractItemTemplateId(Reward reward)
	{
		// Item rewards give their template id, ship rewards give the packaged ship's template id,
		// and any other reward gives -1.
		if (reward is ItemReward)
		{
			return (reward as ItemReward).ItemTemplateID;
		}
		if (reward is ShipReward)
		{
			return (reward as ShipReward).GetPackagedShip().TemplateID;
		}
		return -1;
	}

	#endregion
}
