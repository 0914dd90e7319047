/*
 * An asteroid on the free-space map, built from editor JSON and placed on the game plane.
 * LoadFromEditorData sets the level, the activation condition, the areas, the spin, the loot and
 * the icon. Init must run after it, since it reads the icon and, for a new asteroid, the Reward.
 * Init picks and instantiates a model, and for a new asteroid it rolls the loot drop tables to
 * choose its mineral. OnSpawn places the asteroid through SetPosition, which keeps the transform
 * and the cached game-plane position in step. Kill hides it and schedules its respawn.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Data;
using UnityEngine;
using Rewards;
using Conditions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class FreeSpaceAsteroid : FreeSpaceObject, ICanBeLoadedFromEditorData, IHasTrait<FreeSpaceArrowed>, ISelectable
{
	/// <summary>
	/// The most drop-table rolls Init makes before it falls back to the default mineral.
	/// </summary>
	private const int DropMonteCarloMaxTries = 100;
	private string icon;
	private int level;

	/// <summary>
	/// The cached x/z game-plane position that GamePosition returns. SetPosition sets it, and for a
	/// restored asteroid Init derives it from the transform.
	/// </summary>
	private Vector2 _gamePlaneProj;

	[JsonProperty] public string CurrentArea { get; private set; }
	public List<string> Areas{ get; private set; }
	/// <summary>
	/// This is saved so that a reloaded asteroid reuses the same model.
	/// </summary>
	[JsonProperty] public int ChosenPrefabIndex { get; private set; }
	[JsonProperty] public int MineralItemID{ get; private set; }
	[JsonProperty] public int? QuestMineralItemID { get; set; }
	
	public float RotationSpeed { get; private set; }
	public AsteroidParam Param { get; private set; }
	
	public bool AppearsOnlyForQuest { get; private set; }
	
	public MultipleRewards Reward { get; private set; }

	public override UIMinimapButton.Types MinimapButtonType { get { return UIMinimapButton.Types.ASTEROID; } }
	
	public NewFreeSpaceFleet MiningNPC { get; set; }

	public override string Icon
	{
		get
		{
			return icon;
		}
	}

	public override int Level { get { return this.level; } }

	public override string ObjectName
	{
		get
		{
			return Title;
		}
	}

	public void LoadFromEditorData(JToken t, string areas)
	{
		base.LoadFromEditorData(t);

		AppearsOnlyForQuest = t["isQuestAsteroid"].ValueDefaultIfNull<bool>();
		level = t["level"].ValueDefaultIfNull<int>();

		// A quest asteroid ignores condActivation. It becomes active once any referenced event is
		// assigned, and with no referenced events a FalseCondition keeps it inactive.
		if (AppearsOnlyForQuest)
		{
			if (refEvents == null || refEvents.Length == 0)
			{
				ActivationCondition = new FalseCondition();
			}
			else
			{
				ActivationCondition = new OrCondition(refEvents.Select<int, Condition>(a => new EventAssignedCondition(a)));
			}
		}
		else
		{
			ActivationCondition = Condition.ParseArrayDefaultsToAnd(t["condActivation"].ValueDefaultIfNull<JArray>());
		}

		// The areas string is comma-separated and empty entries are dropped. An empty string
		// leaves Areas unset, so OnSpawn uses the whole borderline instead.
		if (!string.IsNullOrEmpty(areas))
		{
			Areas = areas.SplitNice(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}
	    RotationSpeed = rotSpeed.Value;

        // The "loot" value is cast to JArray, so a non-array value throws here.
        Reward = new MultipleRewards((JArray)t["loot"]);

		icon = t["icon"].ValueDefaultIfNull<string>("dummy");
	}

	public void Init(bool creatingNew)
	{
		ArrowIconName = icon;
		UIArrowType = ArrowType.ASTEROID;
		
		if (creatingNew)
		{
			// The integer Random.Range excludes its upper bound, so with 3 models the index is 0,
			// 1 or 2.
			ChosenPrefabIndex = UnityEngine.Random.Range(0, Model.Length);
		}

		// A saved index can exceed the current model count, for example 4 with 3 models, so it
		// falls back to the first model.
		if (ChosenPrefabIndex >= Model.Length)
		{
			ChosenPrefabIndex = 0;
		}

		Param = (Resources.Load(Model[ChosenPrefabIndex]) as GameObject).GetComponent<AsteroidParam>();
		if(Param == null)
			throw new Exception("Asteroid " + TemplateID + " models are not set!");

		GameObject visual = Instantiate(Param.Model) as GameObject;

		visual.transform.parent = gameObject.transform;
		visual.transform.localPosition = Vector3.zero;
		visual.transform.localRotation = Quaternion.identity;
		visual.transform.localScale = new Vector3(scale1, scale1, scale1);

		Renderer visualRenderer = visual.GetComponentInChildren<MeshRenderer>();
		// Gives the first mesh found a collider if it has none yet.
		if (visualRenderer.gameObject.GetComponent<MeshCollider>() == null)
		{
			visualRenderer.gameObject.AddComponent<MeshCollider>();
		}

		if (!creatingNew)
		{
			// A restored asteroid already has its transform position. Casting a ray from it
			// against the camera's forward onto the y=0 plane recovers the x/z that SetPosition
			// used, undoing its zdepth offset.
			_gamePlaneProj = Useful.ToGamePlane(Useful.RayPlaneIntersection(new Plane(new Vector3(0, 1, 0), Vector3.zero), new Ray(transform.position, -Camera.main.transform.forward)));
		}

		// select random mineral container
		if (creatingNew)
		{
			var dropTableIDs = Reward.Rewards.OfType<DropTableReward>().SelectMany(a=>a.DropTableIDs).ToList();

			// select champion: chances are equal between all available minerals

			int i;
			// Each try rolls every table once. The first non-empty roll supplies the mineral, with
			// an equal chance for each item in that roll.
			for (i = 0; i < DropMonteCarloMaxTries; i++)
			{
				var itemDrops = DropsManager.S.DropFromTables(dropTableIDs, this).ToList();
				if (itemDrops.Count > 0)
				{
					MineralItemID = itemDrops.Random().ID;
					break;
				}
			}
			// The counter reaches the maximum only when no roll produced an item.
			if (i == DropMonteCarloMaxTries)
			{
				Log.PrintError("Can't find minerals for drop in asteroid: " + TemplateID);
				MineralItemID = ItemUtility.DefaultMineralID;
			}
		}

		FrameTypeNew = FrameManager.FrameManagerType.FrendlyFarm;
		FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapFarm;
		Init(visual, creatingNew);
	}

	protected override void OnUpdate()
	{
		// Spins around rotAxis at RotationSpeed, scaled by SpaceTime.deltaTime.
		Visual.transform.Rotate(rotAxis, RotationSpeed * SpaceTime.deltaTime);
	}

	protected override void OnSpawn()
	{
		Rect borderline = FreeSpaceLevel.S.Borderline;

		if (Areas == null || Areas.Count == 0)
		{
			SetPosition(UnityEngine.Random.Range(borderline.xMin, borderline.xMax),
				UnityEngine.Random.Range(borderline.yMin, borderline.yMax));
		}
		else
		{
			CurrentArea = Areas.Random();
			// Picks a random passable grid cell and a random offset of 0 to 1 cell inside it. For
			// cell (3,5), cell size 10 and xMin -100, x lands between -70 and -60.
			Int2DCoords point = ((FreeSpaceAreaPathing) FreeSpaceLevel.S.Pathings[CurrentArea]).PassablePoints.Random();
			float cellSize = FreeSpaceLevel.S.GridCellSize;
			SetPosition(borderline.xMin + (point.X + UnityEngine.Random.value) * cellSize,
				borderline.yMin + (point.Y + UnityEngine.Random.value) * cellSize);
		}
	}

	public override Vector2 GamePosition
	{
		get { return _gamePlaneProj; }
	}

	public void SetPosition(float x, float z)
	{
		Vector3 forward = Camera.main.transform.forward;
		// The visual sits zdepth along the camera's forward, while the game-plane position stays
		// exactly (x, z).
		this.transform.position = Useful.Scale(forward, zdepth) + new Vector3(x, 0, z);
		_gamePlaneProj = new Vector2(x, z);
	}

	public void Kill()
	{
		Hide(true);

		// A delay of zero schedules the spawn at DateTime.MaxValue, so the asteroid does not come
		// back. Otherwise it returns RespawnDelay minutes after now in UTC, for example 5 minutes.
		if (RespawnDelay == 0)
		{
			FreeSpaceSpawnsManager.S.AddObjectSpawn(this, DateTime.MaxValue);
		}
		else
		{
			FreeSpaceSpawnsManager.S.AddObjectSpawn(this, DateTime.UtcNow + TimeSpan.FromMinutes(RespawnDelay));
		}
	}
}
