/*
 * Turns a task JSON object into the matching TaskStaticInfo subclass. ReadJson loads the object
 * once, reads its "func" value as a GameEventTaskType and creates an empty instance of the class
 * mapped to that type. It then fills the instance in two passes: the serializer populates
 * attribute-mapped properties, and the instance's AdditionalDeserialize reads nested keys that
 * plain property mapping cannot reach. Writing is not supported.
 */
using Events;
using Events.TaskStaticInfos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Events
{
	public class TasksJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			bool result;
			// Matches only the exact base type, so members declared as TaskStaticInfo are routed
			// here while members typed as a concrete subclass deserialize normally.
			if (objectType != typeof(TaskStaticInfo))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Loading into a JObject lets the same object be read three times: for "func", for
			// Populate and for AdditionalDeserialize.
			JObject jObject = JObject.Load(reader);
			// The serializer converts "func", so whatever enum handling it is configured with
			// applies here.
			GameEventTaskType gameEventTaskType = serializer.Deserialize<GameEventTaskType>(new JTokenReader(jObject["func"]));
			TaskStaticInfo taskStaticInfo = null;
			// Several task types share one class, which must then cope with the different JSON
			// each type carries; a type with no case leaves the instance null.
			switch (gameEventTaskType)
			{
			case GameEventTaskType.KillEnemies:
				taskStaticInfo = new TaskStaticInfos.KillEnemies();
				break;
			case GameEventTaskType.ObservedArea:
				taskStaticInfo = new VisitLevel();
				break;
			case GameEventTaskType.GoToObject:
				taskStaticInfo = new GoToObject();
				break;
			// GoToFleet builds the same GoToObject class as GoToObject.
			case GameEventTaskType.GoToFleet:
				taskStaticInfo = new GoToObject();
				break;
			case GameEventTaskType.OpenContainers:
				taskStaticInfo = new OpenContainers();
				break;
			case GameEventTaskType.TalkToNPC:
				taskStaticInfo = new TalkToNPC();
				break;
			// All five delivery targets (station, planet, fleet, object, NPC) use DeliverItems.
			case GameEventTaskType.DeliverItemsToStation:
				taskStaticInfo = new DeliverItems();
				break;
			case GameEventTaskType.DeliverItemsToPlanet:
				taskStaticInfo = new DeliverItems();
				break;
			case GameEventTaskType.DeliverItemsToFleet:
				taskStaticInfo = new DeliverItems();
				break;
			case GameEventTaskType.DeliverItemsToObject:
				taskStaticInfo = new DeliverItems();
				break;
			case GameEventTaskType.DeliverItemsToNPC:
				taskStaticInfo = new DeliverItems();
				break;
			case GameEventTaskType.ExtractAsteroids:
				taskStaticInfo = new ExtractAsteroids();
				break;
			case GameEventTaskType.ExtractMinerals:
				taskStaticInfo = new ExtractMinerals();
				break;
			case GameEventTaskType.BuyItems:
				taskStaticInfo = new TradeBuyItems();
				break;
			case GameEventTaskType.SellItems:
				taskStaticInfo = new TradeSellItems();
				break;
			case GameEventTaskType.ObtainItems:
				taskStaticInfo = new ObtainItems();
				break;
			case GameEventTaskType.InstallItems:
				taskStaticInfo = new InstallItems();
				break;
			case GameEventTaskType.ActivateShip:
				taskStaticInfo = new ActivateShip();
				break;
			case GameEventTaskType.BuyShip:
				taskStaticInfo = new BuyShip();
				break;
			case GameEventTaskType.FightStarted:
				taskStaticInfo = new BattleStarted();
				break;
			case GameEventTaskType.FleetSelected:
				taskStaticInfo = new FreeSpaceFleetSelected();
				break;
			case GameEventTaskType.LootPicked:
				taskStaticInfo = new FreeSpaceLootPickedUp();
				break;
			case GameEventTaskType.ExtractMineralsFromSpecificAsteroid:
				taskStaticInfo = new ExtractMineralsFromSpecificAsteroid();
				break;
			case GameEventTaskType.GetItemsFromContainer:
				taskStaticInfo = new GetItemsFromContainer();
				break;
			case GameEventTaskType.GetItemsFromFleet:
				taskStaticInfo = new GetItemsFromFleet();
				break;
			case GameEventTaskType.DestroyFleets:
				taskStaticInfo = new KillMultipleEnemies();
				break;
			case GameEventTaskType.ExtractMultipleAsteroids:
				taskStaticInfo = new ExtractMultipleAsteroids();
				break;
			case GameEventTaskType.OpenMultipleContainers:
				taskStaticInfo = new OpenMultipleContainers();
				break;
			case GameEventTaskType.TakeItems:
				taskStaticInfo = new GetItemsFromMultipleFleets();
				break;
			case GameEventTaskType.DiggingMinerals:
				taskStaticInfo = new ExtractMineralsFromMultipleSpecificAsteroids();
				break;
			case GameEventTaskType.TransportItems:
				taskStaticInfo = new TransportItems();
				break;
			case GameEventTaskType.TakeItemsFromContainers:
				taskStaticInfo = new GetItemsFromMultipleContainers();
				break;
			case GameEventTaskType.AnswerQuestion:
				taskStaticInfo = new AnswerQuestion();
				break;
			case GameEventTaskType.AnswerQuestion2:
				// AnswerQuestion2 maps to a separate class, AnswerQuestionNew.
				taskStaticInfo = new AnswerQuestionNew();
				break;
			case GameEventTaskType.Trade:
				taskStaticInfo = new TradeItems();
				break;
			case GameEventTaskType.ExecuteEvent:
				taskStaticInfo = new CompleteAnotherEvent();
				break;
			case GameEventTaskType.Condition:
				taskStaticInfo = new ConditionTask();
				break;
			// SpendItemsInBattle and SpendAbilityInBattle map to UsedConsumablesInBattle and
			// UsedAbilitiesInBattle, whose AdditionalDeserialize reads the fleet array and the
			// item or ability data.
			case GameEventTaskType.SpendItemsInBattle:
				taskStaticInfo = new UsedConsumablesInBattle();
				break;
			case GameEventTaskType.SpendAbilityInBattle:
				taskStaticInfo = new UsedAbilitiesInBattle();
				break;
			case GameEventTaskType.ExecuteContracts:
				taskStaticInfo = new CompleteContracts();
				break;
			case GameEventTaskType.TakeItemsFromNPC:
				taskStaticInfo = new ReceiveItemsFromNPC();
				break;
			case GameEventTaskType.DestroyFleetsWithItem:
				taskStaticInfo = new KillMultipleEnemiesUsingItems();
				break;
			case GameEventTaskType.DestroyFleetsWithAbility:
				taskStaticInfo = new KillMultipleEnemiesUsingAbilities();
				break;
			case GameEventTaskType.SetFreeStarSystems:
				taskStaticInfo = new ComplexEventSetSystemsFree();
				break;
			case GameEventTaskType.ReceiveLevel:
				taskStaticInfo = new GainLevel();
				break;
			case GameEventTaskType.TakePartInPvP:
				taskStaticInfo = new EngageInPvp();
				break;
			case GameEventTaskType.WinInPvP:
				taskStaticInfo = new WinInPvp();
				break;
			case GameEventTaskType.TakeDamageInPvPWithItem:
				taskStaticInfo = new InflictDamageInPvpUsingItems();
				break;
			case GameEventTaskType.TakeDamageInPvPWithAbility:
				taskStaticInfo = new InflictDamageInPvpUsingAbilities();
				break;
			case GameEventTaskType.DestroyRacesShipsInPvP:
				taskStaticInfo = new KillShipRacesInPvp();
				break;
			case GameEventTaskType.DestroyShipsInPvP:
				taskStaticInfo = new KillShipTypesInPvp();
				break;
			}
			// For an unmapped type nothing is populated, and the caller gets null instead of an
			// exception.
			if (taskStaticInfo != null)
			{
				// Populate runs first, so any property set by both passes ends with the
				// AdditionalDeserialize value. A fresh reader over the JObject is needed because
				// JObject.Load already consumed the original one.
				serializer.Populate(jObject.CreateReader(), taskStaticInfo);
				taskStaticInfo.AdditionalDeserialize(serializer, jObject);
			}
			return taskStaticInfo;
		}
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Tasks are only read here; serializing one through this converter throws.
			throw new NotSupportedException();
		}
	}
}
