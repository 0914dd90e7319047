/*
 * Declares the enums for equipment slots, belt sections, hangar ship classes, inventory tabs,
 * screen modes and private display options. It also holds a helper that maps an enum value to its
 * item group data.
 */
using UnityEngine;

public static class FittingTypes {
	/// <summary>
	/// One icon name per Hangar value, in the same order.
	/// </summary>
	public static string[] HangarIcons = new string[4] {
		"Bookmark_Items",
		"Bookmark_Items",
		"Bookmark_Items",
		"Bookmark_Items"
	};

	public static ItemGroupInfo GetItemGroup(object enm) {
		// The argument is cast to System.Enum, so a boxed non-enum value throws
		// InvalidCastException. The ItemGroup that Useful.CastEnum yields is then looked up in the
		// parsed ItemGroups table.
		return Data.EditorParsedData.S.ItemGroups[Useful.CastEnum<ItemGroup>((System.Enum)enm)];
	}

	public enum Fitting {
		PrimaryWeapon,
		SecondaryWeapon,
		Launcher,
		Shield,
		Armor,
		Engine,
		HyperDrive,
		FuelTank,
		Subsystems
	}

	public enum Belt {
		Equipment,
		Ammunition,
		Modules
	}

	public enum Hangar {
		SCOUTS,
		FIGHTERS,
		BOMBERS,
		FRIGATES
	}

	/// <summary>
	/// All takes the value 0, so each slot name here is numbered one higher than the same name in
	/// Fitting.
	/// </summary>
	public enum Inventory {
		All,
		PrimaryWeapon,
		SecondaryWeapon,
		Launcher,
		Shield,
		Armor,
		Engine,
		HyperDrive,
		FuelTank,
		Subsystems,
		Ammunition,
		Equipment,
		Modules,
		HyperFuel,
		Miscellaneous,
		Goods,
		QuestItems
	}
}

public partial class FittingModeControler : ItemsController {
	public interface IAggregatedItem {
		Item Item {
			get;
		}

		int Amount {
			get;
		}
	}

	public enum FittingModes {
		EQUIPMENT,
		BELT,
		INVENTORY,
		HANGAR,
		STORE,
		FUEL_STORE,
		FUEL_INVENTORY,
		ARTIFACTS_STORE,
		ARTIFACTS_INVENTORY,
		BETTER_EQUIPMENT,
		BATTLE_CONSOLE,
		NONE
	}

	public enum SpecialTabs {
		Store,
		Sell
	}

	private enum BackgroundTypes {
		DEFAULT,
		VIOLET
	}

	private enum TooltipActionButtonType {
		NORMAL,
		REPAIR
	}

	private enum CharacteristicsTypes {
		durability,
		manoeuver,
		shieldEnergo,
		shieldRocket,
		capacity,
		damage,
		attackPower,
		critRating,
		ammo,
		hpRegen
	}
}
