/*
 * Records spawn times of free-space objects, each keyed by free space, template and per-template
 * UID. They are held in a serialized list and mirrored in an unserialized dictionary that maps
 * each key to itself. Adding and removing both read PlayerContext's current free space and keep
 * the list and dictionary in step; after loading, the dictionary is rebuilt from the list.
 * Creating an instance makes it the static S.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class FreeSpaceSpawnsManager
{
	public FreeSpaceSpawnsManager()
	{
		// Each construction replaces S, so the last instance created wins.
		S = this;
		ObjectSpawns = new List<ObjectSpawnInfo>();
		ObjectSpawnsMapping = new Dictionary<ObjectSpawnInfo, ObjectSpawnInfo>();
	}

	public static FreeSpaceSpawnsManager S { get; private set; }

	[JsonProperty]
	public List<ObjectSpawnInfo> ObjectSpawns { get; private set; }
	public Dictionary<ObjectSpawnInfo, ObjectSpawnInfo> ObjectSpawnsMapping { get; private set; }

	public void AddObjectSpawn(FreeSpaceObject obj, DateTime spawnTime)
	{
		Log.Info(Log.Subsystems.Logic, "FreeSpaceSpawnsManager.AddObjectSpawn: " + obj + " " + spawnTime);
		var spawnInfo = new ObjectSpawnInfo()
		{
			SpawnTime = spawnTime,
			FreeSpaceID = PlayerContext.S.CurrentFreeSpaceID,
			UIDSameTemplate = obj.UIDAmongObjectsOfSameTemplate,
			TemplateID = obj.TemplateID
		};

		// A duplicate key is logged as an error and replaced, so each key appears once through
		// this method.
		var oldObj = ObjectSpawns.FirstOrDefault(a => a.IsSameIDs(spawnInfo));

		if (oldObj != null)
		{
			Log.Error(Log.Subsystems.Logic, "Already contains spawn FreeSpaceSpawnsManager.AddObjectSpawn for " + obj);
			ObjectSpawns.Remove(oldObj);
			ObjectSpawnsMapping.Remove(oldObj);
		}

		ObjectSpawns.Add(spawnInfo);
		ObjectSpawnsMapping.Add(spawnInfo, spawnInfo);
	}

	public void RemoveObjectSpawn(FreeSpaceObject obj)
	{
		Log.Info(Log.Subsystems.Logic, "FreeSpaceSpawnsManager.RemoveObjectSpawn: " + obj);
		var spawnInfo = ObjectSpawns.FirstOrDefault(a => a.TemplateID == obj.TemplateID &&
			a.UIDSameTemplate == obj.UIDAmongObjectsOfSameTemplate &&
			a.FreeSpaceID == PlayerContext.S.CurrentFreeSpaceID);

		if (spawnInfo != null)
		{
			ObjectSpawns.Remove(spawnInfo);
			ObjectSpawnsMapping.Remove(spawnInfo);
		}
	}

	#region JSON stuff

	[JsonObject(MemberSerialization.OptIn)]
	public class ObjectSpawnInfo : IEquatable<ObjectSpawnInfo>
	{
		[JsonProperty]
		public int UIDSameTemplate;
		[JsonProperty]
		public int TemplateID;
		[JsonProperty]
		public int FreeSpaceID;
		[JsonProperty]
		public DateTime SpawnTime;

		public bool IsSameIDs(ObjectSpawnInfo other)
		{
			return FreeSpaceID == other.FreeSpaceID &&
				TemplateID == other.TemplateID &&
				UIDSameTemplate == other.UIDSameTemplate;
		}

		public override string ToString()
		{
			return UIDSameTemplate + " " + TemplateID + " " + FreeSpaceID + " " + SpawnTime;
		}

		/// <summary>
		/// Uses only the fields that Equals compares; UID 1, template 2 and free space 1 give (1 ^
		/// (26 &lt;&lt; 1)) ^ 337 = 53 ^ 337 = 356.
		/// </summary>
		public override int GetHashCode()
		{
			return (UIDSameTemplate ^ TemplateID * 13 << 1) ^ FreeSpaceID * 337;
		}

		public override bool Equals(object obj)
		{
			return obj is ObjectSpawnInfo ? this.Equals((ObjectSpawnInfo)obj) : false;
		}

		public bool Equals(ObjectSpawnInfo other)
		{
			// SpawnTime is ignored, so entries that differ only in time are equal.
			return other != null && this.TemplateID == other.TemplateID &&
				this.FreeSpaceID == other.FreeSpaceID &&
				this.UIDSameTemplate == other.UIDSameTemplate;
		}
	}

	[System.Runtime.Serialization.OnDeserialized]
	void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
	{
		// Dictionary.Add throws if the loaded list holds equal entries.
		foreach (var spawn in ObjectSpawns)
		{
			ObjectSpawnsMapping.Add(spawn, spawn);
		}
	}
	#endregion
}
