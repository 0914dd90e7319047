/*
 * Rolls item drops from drop tables stored as JSON in Data.EditorParsedData, recursing through
 * nested groups and tables to collect ItemIDAndAmount results. Per-entry drop limits are counted
 * in droppedCounts under each entry's arrhash. DropFromTables clears these counts once a day has
 * passed since the counting window began. DropFromTablesFixed caches one result per source id, so
 * repeated calls return the same list until it is cleared or overwritten.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Linq;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class DropsManager
{

	public static DropsManager S;
	public DropsManager() { S = this; }

	public static bool IsLoggingEnabled { get; set; }

	[JsonProperty]
	private DateTime lastDropCountsStarted = DateTime.UtcNow;
	/// <summary>
	/// Counts successful drops per entry arrhash within the current window. IsEligibleToGetItem
	/// compares these counts against each entry's limit.
	/// </summary>
	[JsonProperty]
	private System.Collections.Generic.Dictionary<string, int> droppedCounts = new System.Collections.Generic.Dictionary<string, int>();

	[JsonProperty]
	private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<ItemIDAndAmount>> fixedDrops = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<ItemIDAndAmount>>();

	public System.Collections.Generic.IEnumerable<ItemIDAndAmount> DropFromTables(System.Collections.Generic.List<int> tables,  object source, float equipDropChanceIncrease = 0)
	{
		// A negative span means the clock is now before the window start. It is treated like an
		// expired window, which restarts it.
		var ts = DateTime.UtcNow.Subtract(lastDropCountsStarted);
		// cooldown between drop count update
		if (ts > TimeSpan.FromDays(1d) || ts < TimeSpan.Zero)
		{
			lastDropCountsStarted = DateTime.UtcNow;
			droppedCounts.Clear();
		}

		// SelectMany is lazy. The window reset above happens at call time, but the tables are
		// rolled only when the result is enumerated, and each enumeration rolls again.
		return tables.SelectMany(a => DropFromTable(a, source, equipDropChanceIncrease));
	}

	public System.Collections.Generic.List<ItemIDAndAmount> DropFromTablesFixed(System.Collections.Generic.List<int> tables, object source, int sourceId, bool shouldOverwrite, float equipDropChanceIncrease = 0)
	{

		System.Collections.Generic.List<ItemIDAndAmount> ans;
		// When shouldOverwrite is false and a cached list exists, it is returned without rolling.
		// Otherwise the tables are rolled once with ToList and the cache entry is replaced.
		if (shouldOverwrite || !fixedDrops.TryGetValue(sourceId, out ans))
		{
			ans = DropFromTables(tables, source, equipDropChanceIncrease).ToList();
			fixedDrops[sourceId] = ans;
		}
		return ans;
	}

	public void ClearFixedDrops(int sourceId)
	{
		fixedDrops.Remove(sourceId);
	}

	System.Collections.Generic.IEnumerable<ItemIDAndAmount> DropFromTable(int tableId, object source, float equipDropChanceIncrease = 0)
	{
		// Tables are keyed by the id as a string. A failed table condition yields no drops at all.
		var jDropTable = (Newtonsoft.Json.Linq.JObject)Data.EditorParsedData.S.DropTables[tableId.ToString()];
		if (Conditions.Condition.ParseArrayDefaultsToAnd(jDropTable["cond"].ValueDefaultIfNull<JArray>()).Evaluate(source))
		{
			if (IsLoggingEnabled) Log.Info(Log.Subsystems.Items, $"DropFromTable: {tableId} - dropping");

			var droppedList = new System.Collections.Generic.List<ItemIDAndAmount>();
			GetDrop(DropType.Multiple, jDropTable["drop"].Value<JArray>(), droppedList, source, equipDropChanceIncrease);
			return droppedList;
		}
		else
		{
			if (IsLoggingEnabled) Log.Info(Log.Subsystems.Items, $"DropFromTable: {tableId} - condition isn't met");
			return Enumerable.Empty<ItemIDAndAmount>();
		}

	}

	enum DropType
	{
		Multiple,
		OneFromGroup
	}

	void GetDrop(DropType type, Newtonsoft.Json.Linq.JArray jar, System.Collections.Generic.List<ItemIDAndAmount> droppedList, object source, float equipDropChanceIncrease)
	{
		switch (type)
		{
			case DropType.Multiple:
				for (int i = 0; i < jar.Count; i++)
				{
					var jo = (Newtonsoft.Json.Linq.JObject)jar[i];
					// Probabilities are percentages, and a missing or 0 value counts as 100. So 25
					// becomes a 0.25 chance passed to Drop, and each entry rolls independently.
					var probability = jo["input.number.1"].ValueDefaultIfNull<float>();
					if (probability == 0f) probability = 100f;
					if (IsEligibleToGetItem(jo, source))
						Drop(jo, droppedList, probability * 0.01f, source, equipDropChanceIncrease);
				}
				break;
			case DropType.OneFromGroup:
				var totalProbability = 0f;
				var drops = new System.Collections.Generic.List<OneFromGroupEntry>();

				// Eligible entries get cumulative start positions, so the list stays sorted by
				// position: weights 30 and 70 give entries at 0 and 30, with a total of 100.
				// Ineligible entries take no share of the range.
				for (int i = 0; i < jar.Count; i++)
				{
					var jo = (Newtonsoft.Json.Linq.JObject)jar[i];
					if (IsEligibleToGetItem(jo, source))
					{
						drops.Add(new OneFromGroupEntry(i, totalProbability, jo));
						var probability = jo["input.number.1"].ValueDefaultIfNull<float>();
						if (probability == 0f) probability = 100f;
						totalProbability += probability;
					}
				}

				if (drops.Count > 0)
				{
					// Random.value times the total picks a point, and BinarySearch finds the last
					// entry starting before it. For example, 45 is not found and gives ~2, so
					// drops[1] is chosen, while 10 gives ~1, so drops[0] is chosen. An exact hit
					// at 0 returns index 0, which is bumped to 1 so drops[0] is chosen. The chosen
					// entry then drops with certainty.
					var number = UnityEngine.Random.value * totalProbability;
					var index = drops.BinarySearch(new OneFromGroupEntry(number));
					if (index == 0) index = 1;
					if (index < 0) index = ~index;
					var k = drops[index - 1];
					Drop(k.Drop, droppedList, 1f, source, equipDropChanceIncrease);
				}
				break;

		}
	}

	class OneFromGroupEntry : IComparable<OneFromGroupEntry>
	{

		public OneFromGroupEntry(float pos) { GroupPosition = pos; }

		public OneFromGroupEntry(int tid, float pos, Newtonsoft.Json.Linq.JObject drop)
		{
			TableEntryID = tid;
			GroupPosition = pos;
			Drop = drop;
		}


		public int TableEntryID { get; private set; }
		
		public float GroupPosition { get; private set; }
		
		public Newtonsoft.Json.Linq.JObject Drop { get; private set; }


		public int CompareTo(OneFromGroupEntry other)
		{
			return GroupPosition.CompareTo(other.GroupPosition);
		}
	}

	void Drop(Newtonsoft.Json.Linq.JObject jo, System.Collections.Generic.List<ItemIDAndAmount> droppedList, float probability, object source, float equipDropChanceIncrease)
	{
		// Removes the length of "reward." from the start of func to get the drop kind. Kinds
		// without a case drop nothing.
		var dropType = jo["func"].Value<string>().Substring("reward.".Length);
		switch (dropType)
		{
			case "dropItem":
				var arrHash = jo["arrhash"].ValueDefaultIfNull<string>();
				var itemID = jo["window.items.number.1"]["id"].Value<int>();
				var minimumAmount = jo["input.number.2"].ValueDefaultIfNull<int>();
				var maximumAmount = jo["input.number.3"].ValueDefaultIfNull<int>();
				// Random.Range with ints excludes its upper bound, hence the + 1: a minimum of 2
				// and a maximum of 5 give 2 to 5. A maximum below the minimum collapses to the
				// minimum, and an amount of 0 becomes 1.
				if (maximumAmount < minimumAmount) maximumAmount = minimumAmount;
				var amount = UnityEngine.Random.Range(minimumAmount, maximumAmount + 1);
				if (amount == 0) amount = 1;

				if (!ItemUtility.ItemReferences.ContainsKey(itemID))
				{
					Log.PrintError($"Drop ERROR! Item [{itemID}] not found");
				}
				else
				{
					var item = ItemUtility.ItemReferences[itemID];
					// Equipment groups scale the chance by the bonus percentage, so 0.5 with an
					// increase of 20 becomes 0.6.
					if (item.Group == ItemGroup.Armor || item.Group == ItemGroup.Engine || item.Group == ItemGroup.FuelTank || item.Group == ItemGroup.HyperDrive
						|| item.Group == ItemGroup.Launcher || item.Group == ItemGroup.PrimaryWeapon || item.Group == ItemGroup.SecondaryWeapon || item.Group == ItemGroup.Shield
						|| item.Group == ItemGroup.Subsystems)
						probability *= 1f + equipDropChanceIncrease * 0.01f;
					if (IsLoggingEnabled) Log.Info(Log.Subsystems.Items, $"Trying to drop: {item}, P: {probability}");
					if (UnityEngine.Random.value < probability)
					{
						if (arrHash != null)
						{
							if (droppedCounts.ContainsKey(arrHash))
								droppedCounts[arrHash]++;
							else
								droppedCounts[arrHash] = 1;
						}
						if (IsLoggingEnabled) Log.Info(Log.Subsystems.Items, $"Dropped item: {item} {amount}");
						droppedList.Add(new ItemIDAndAmount(itemID, amount));
					}
				}
				break;
			case "dropGroupItems":
				if (UnityEngine.Random.value < probability)
					GetDrop(DropType.Multiple, jo["arr.reward.1"].Value<JArray>(), droppedList, source, equipDropChanceIncrease);
				break;
			case "dropItemInGroup":
				if (UnityEngine.Random.value < probability)
					GetDrop(DropType.OneFromGroup, jo["arr.reward.1"].Value<JArray>(), droppedList, source, equipDropChanceIncrease);
				break;

			case "dropTables":
				if (UnityEngine.Random.value < probability)
					foreach (var d in jo["arr.window.drops.number.1"].Select(a => a["id"].Value<int>()))
						droppedList.AddRange(DropFromTable(d, source));
				break;

		}
	}

	bool IsEligibleToGetItem(Newtonsoft.Json.Linq.JObject jo, object source)
	{
		var dropType = jo["func"].Value<string>().Substring("reward.".Length);
		var item = dropType == "dropItem" ? ItemUtility.ItemReferences[jo["window.items.number.1"]["id"].Value<int>()] : null;
		var isConditionPassed = Conditions.Condition.ParseArrayDefaultsToAnd(jo["arr.cond.1"].ValueDefaultIfNull<JArray>()).Evaluate(source);
		var canBeGained = item == null ? true : item.CanBeGained;
		// The limit in input.number.4 applies only to entries with an arrhash. A limit of 0 means
		// no limit, and an entry not yet counted is eligible. With a limit of 2 and a count of 2,
		// the entry is skipped.
		var isNotReachedDropLimit = false;
		var limit = jo["input.number.4"].ValueDefaultIfNull<int>();
		int curDropCount;
		if (jo["arrhash"] == null || limit == 0 || !droppedCounts.TryGetValue(jo["arrhash"].Value<string>(), out curDropCount))
			isNotReachedDropLimit = true;
		else
			isNotReachedDropLimit = curDropCount < limit;
		if (IsLoggingEnabled) Log.Info(Log.Subsystems.Items, $"IsEligibleToGetItem: {(dropType == "dropItem" ? item.ToString() : dropType)}, isConditionPassed: {isConditionPassed}, canBeGained: {canBeGained} isNotReachedDropLimit: {isNotReachedDropLimit}");
		return isConditionPassed && isNotReachedDropLimit && canBeGained;
	}


	/// <summary>
	/// Clears the limit counts without moving lastDropCountsStarted, so the daily window keeps its
	/// start.
	/// </summary>
	public void ClearDroppedCounts() {
		
		droppedCounts.Clear();
	}
}
