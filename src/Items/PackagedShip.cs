/*
 * Builds a hangar ship item from editor JSON without calling the base loader, so it fills
 * identity, race, class, quality, stats, prices, slot counts, model and conditions itself. The
 * blocked-slot table is taken from this instance after class and slot counts are set. Unlock rules
 * come from two keys: conditions for hangar availability and condition for gaining the item.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Items {
	///<summary>
	/// Player's hangar ship.
	///</summary>
	public class PackagedShip : Item, IHasShipSlotInfo {
		
		public PackagedShip() {
			// Effects starts as an empty list because this class's loader never assigns it.
			Effects = new List<ShipParameterEffect>();
		}

		public ShipClass Class { get; private set; }
		[Stat("durability")] public float HP { get; private set; }
		[Stat("manoeuver")] public float Agility { get; private set; }
		public float CritRating { get; private set; }
		[Stat("attackPower")] public float AttackPower { get; private set; }
		[Stat("speed")] public float Speed { get; private set; }
		[Stat("capacity")] public float CargoCapacity { get; private set; }
		[Stat("console")] public float DefenceBeltCapacity { get; private set; }
		[Stat("hpRegen")] public float RegenSpeed { get; private set; }
		public int HangarSort { get; private set; }
		public bool HasTurretSlot { get; private set; }
		public int NumArtifactSlots { get; private set; }
		public int NumAuxEquipSlots { get; private set; }
		public string GraphicsModel { get; private set; }
		public bool[] IsSlotAvailable { get; private set; }

		public Conditions.Condition HangarAvailCondition { get; private set; }
		
		public override string TypeString {
			get {
				// The type label is the title of this ship's class entry in the parsed ship-class
				// data.
				return Data.EditorParsedData.S.ShipClasses.GetPropertyCI(Class)["title"].Value<string>();
			}
		}

		public override void LoadFromEditorData(JToken t) {
			TemplateID = t["id"].Value<int>();
			systemName = t["title"].ValueDefaultIfNull<string>();
			// The short name falls back to the full title when the key is absent.
			Name = t["shortname"] != null ? t["shortname"].Value<string>() : systemName;
			InfoWindowDescription = t["description"].ValueDefaultIfNull<string>();
			PanelDescription = t["specification"].ValueDefaultIfNull<string>();
			Icon = t["icons"].ValueDefaultIfNull<string>() ?? "-= Placeholder =-";
			Level = t["level"].ValueDefaultIfNull<int>();
			TechLevel = t["techLevel"].ValueDefaultIfNull<int>();

			Type = ItemType.Ship;
			Group = ItemGroup.Ships;
			Race = Useful.TryEnumParse<Races>(t["race"].ValueDefaultIfNull<string>());
			Class = Useful.EnumParse<ShipClass>(t["class"].Value<string>());
			HangarAvailCondition = Conditions.Condition.ParseArrayDefaultsToAnd(t["conditions"].ValueDefaultIfNull<JArray>(), true);

			StoreStack = 1;
			// A missing quality means Common; otherwise the string must parse to an ItemQuality.
			Quality = t["quality"].ValueDefaultIfNull<string>() == null ? ItemQuality.Common : Useful.EnumParse<ItemQuality>(t["quality"].ValueDefaultIfNull<string>());
			// durability and manoeuver are read without a default while the other stats use one;
			// any exception is rethrown with the template ID in its message.
			try {
				HP = t["stats"]["durability"].Value<float>();
				Agility = t["stats"]["manoeuver"].Value<float>();
				AttackPower = t["stats"]["attackPower"].ValueDefaultIfNull<float>();
				Speed = t["stats"]["speed"].ValueDefaultIfNull<float>();
				CargoCapacity = t["stats"]["capacity"].ValueDefaultIfNull<float>();
				DefenceBeltCapacity = t["stats"]["console"].ValueDefaultIfNull<float>();
				RegenSpeed = t["stats"]["hpRegen"].ValueDefaultIfNull<float>();
			} catch(Exception ex) {
				throw new Exception("Can't read some stats in ship: "+TemplateID+", "+ ex);
			}
			
			Price = new List<Price>();
			var prices = t["price"] as JObject;
			if (prices != null) {
				
				// Each property maps a currency name to an amount, so a price object with Credits
				// 500 yields one Price of 500 credits.
				foreach (var p in prices.Properties()) {
					Price.Add(new Price(Useful.EnumParse<Currency>(p.Name), p.Value.Value<int>()));
				}
			}

			// A ship with no parsed price gets 1 credit, so Price is never empty.
			if(Price.Count == 0) Price.Add(new Price(Currency.Credits, 1));
			
			HasTurretSlot = t["hasTurret"].ValueDefaultIfNull<bool>();
			NumArtifactSlots = t["numArtefacts"].ValueDefaultIfNull<int>();
			NumAuxEquipSlots = t["numAddEquipment"].ValueDefaultIfNull<int>();
			GraphicsModel = t["model"].Value<string>();

			// GetBlockedSlots receives this ship, so it runs only after class and slot counts are
			// assigned.
			IsSlotAvailable = PlayerShipSlotInventory.GetBlockedSlots(this);
			HangarSort = t["sortingInAngar"].ValueDefaultIfNull<int>();

			// With no condition key the item can always be gained; otherwise the token is
			// deserialized with ConditionJsonConverter registered.
			if (t["condition"] == null) {
				itemGainCondition = new Conditions.TrueCondition();
			} else {
				var ser = new Newtonsoft.Json.JsonSerializer();
				ser.Converters.Add(new ConditionJsonConverter());
				itemGainCondition = ser.Deserialize<Conditions.Condition>(t["condition"].CreateReader());
			}

			var reputationToken = t["reputation"];
			// The reputation value is used as the index into the parsed reputations.
			if (reputationToken != null) NeededReputation = Data.EditorParsedData.S.Reputations[reputationToken.Value<int>()];
		}
	}
}
