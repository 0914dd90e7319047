/*
 * Records one PvP battle's outcome and a timed list of events for JSON under short property names.
 * AddEntry stamps each entry with the battle's elapsed time and a type code. On read,
 * PvpLogEntryJsonConverter loads each entry as a JObject and Create uses that "t" code to pick the
 * subclass before populating it. PvpLogFloatJsonConverter writes floats with at most a fixed
 * number of decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// OptIn serializes only members marked with JsonProperty.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PvpLog {
	[JsonProperty("gm")]
	public int GameMoney = 0;

	[JsonProperty("rm")]
	public int RealMoney = 0;

	[JsonProperty("ex")]
	public int Exp = 0;

	[JsonProperty("sh")]
	public PvpShipInfo Ship = null;

	[JsonProperty("b")]
	public long BattleId = 0;

	[JsonProperty("cid")]
	public string CID = null;

	[JsonProperty("n")]
	public int BattleCount = 0;

	[JsonProperty("r")]
	public long GameEnemyId = 0;

	[JsonProperty("st")]
	public long StatsEnemyId = 0;

	[JsonProperty("w")]
	public int IsWon = 0;

	[JsonProperty("ea")]
	public int ExpAdded = 0;

	[JsonProperty("pa")]
	public int PointsAdded = 0;

	[JsonProperty("ra")]
	public int RatingAdded = 0;

	[JsonProperty("e")]
	public List<PvpLogEntry> Entries = new List<PvpLogEntry>();

	public void AddEntry(PvpLogEntry entry) {
		// Overwrites any Time and Type already set; an entry of a subclass not listed below keeps
		// its existing Type.
		entry.Time = BattleInstance.S.TimeSinceBattleStart;

		if(entry is DamageReceivedPvpLogEntry) {
			entry.Type = PvpLogEntry.Types.DamageReceived;
		}
		else if(entry is AbilityUsedPvpLogEntry) {
			entry.Type = PvpLogEntry.Types.AbilityUsed;
		}
		else if(entry is ItemUsedPvpLogEntry) {
			entry.Type = PvpLogEntry.Types.ItemUsed;
		}
		else if(entry is BuffGainedPvpLogEntry) {
			entry.Type = PvpLogEntry.Types.BuffGained;
		}
		else if(entry is EnergySphereCatchedPvpLogEntry) {
			entry.Type = PvpLogEntry.Types.EnergySphereCatched;
		}

		Entries.Add(entry);
	}
}




[JsonObject(MemberSerialization.OptIn)]
public abstract class PvpLogEntry {
	[JsonProperty("t")]
	public Types Type;

	[JsonProperty("m")]
	public float Time;


	/// <summary>
	/// Stored as the member's position, 0 to 4, so reordering members changes how saved logs read
	/// back.
	/// </summary>
	public enum Types {
		DamageReceived,
		AbilityUsed,
		ItemUsed,
		BuffGained,
		EnergySphereCatched
	}

	/// <summary>
	/// A "t" value outside the five members throws NotSupportedException.
	/// </summary>
	public static PvpLogEntry Create(JObject obj, JsonSerializer ser) {
		var type = (Types) obj["t"].Value<int>();
		PvpLogEntry entry;

		switch(type) {
			case Types.DamageReceived:
				entry = new DamageReceivedPvpLogEntry();
				break;

			case Types.AbilityUsed:
				entry = new AbilityUsedPvpLogEntry();
				break;

			case Types.ItemUsed:
				entry = new ItemUsedPvpLogEntry();
				break;

			case Types.BuffGained:
				entry = new BuffGainedPvpLogEntry();
				break;

			case Types.EnergySphereCatched:
				entry = new EnergySphereCatchedPvpLogEntry();
				break;

			default:
				throw new NotSupportedException();
		}

		// A fresh reader over the loaded object is needed because the original reader was already
		// consumed by JObject.Load.
		ser.Populate(obj.CreateReader(), entry);
		return entry;
	}
}




public class DamageReceivedPvpLogEntry : PvpLogEntry {
	[JsonProperty("i")]
	public int ShipIndex;

	[JsonProperty("a")]
	public AttackResult AttackResult;
}




public class AbilityUsedPvpLogEntry : PvpLogEntry {
	[JsonProperty("i")]
	public int ShipIndex;

	[JsonProperty("a")]
	public int AbilityID;
}




public class ItemUsedPvpLogEntry : PvpLogEntry {
	[JsonProperty("i")]
	public int ShipIndex;

	[JsonProperty("a")]
	public int ItemID;
}




public class BuffGainedPvpLogEntry : PvpLogEntry {
	[JsonProperty("i")]
	public int ShipIndex;

	[JsonProperty("a")]
	public int BuffID;

	[JsonProperty("r")]
	public int NumTurns;
}




public class EnergySphereCatchedPvpLogEntry : PvpLogEntry {
	[JsonProperty("i")]
	public int ShipIndex;

	[JsonProperty("a")]
	public float EnergyAmount;
}




public class PvpLogFloatJsonConverter : JsonConverter {
	private int precision;
	private string pHashes;

	public PvpLogFloatJsonConverter(int precision) {
		this.precision = precision;
		// For precision 3 the format is "0.###", so 1.23456f is written 1.235 and 2f is written 2,
		// since # drops trailing zeros.
		pHashes = new string(Enumerable.Range(0, precision).Select(i => '#').ToArray());
	}

	public override bool CanConvert(Type objectType) {
		return objectType == typeof(float);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		return Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture);
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		// Writes the text as a bare number without quotes; the invariant culture keeps '.' as the
		// decimal separator.
		writer.WriteRawValue(((float) value).ToString("0." + pHashes, CultureInfo.InvariantCulture));
	}
}




public class PvpLogEntryJsonConverter : JsonConverter {
	public override bool CanConvert(Type objectType) {
		return typeof(PvpLogEntry).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
		var obj = JObject.Load(reader);
		return PvpLogEntry.Create(obj, serializer);
	}

	/// <summary>
	/// With CanWrite false, Json.NET serializes entries with its default logic and does not call
	/// WriteJson here.
	/// </summary>
	public override bool CanWrite {
		get { return false; }
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
		serializer.Serialize(writer, value);
	}
}
