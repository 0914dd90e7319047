/*
 * Defines the JSON-mapped data for behaviour sets and behaviour types, and the runtime base class
 * that turns one static entry into a live fleet behaviour. A concrete behaviour is created through
 * CreateBehavior and given its entry by LoadStaticInfo. It is then driven through Start, Update,
 * Pause/Continue and End, and Destroy disposes its tracked async operations. SelectBehavior
 * chooses which static entry a fleet should run, using each entry's activation condition, the
 * player's selection and CanBeStarted. Only members marked JsonProperty are read, because every
 * class here opts in to member serialization.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/*
 * *.json structure
 */

[JsonObject(MemberSerialization.OptIn)]
public class BehaviorSetInfo {
	[JsonProperty("id")]
	public int ID { get; private set; }
	
	[JsonProperty("title")]
	public string Name { get; private set; }
	
	[JsonProperty("description")]
	public string Description { get; private set; }
	
	[JsonProperty("area"), JsonConverter(typeof(NumberedArrayJsonConverterInt))]
	public int[] ApplicableInFreeSpaceIDs { get; private set; }
	
	[JsonProperty("startActions")]
	public FleetBehaviorStaticInfo[] StartingBehaviors { get; private set; }
	
	[JsonProperty("behavior")]
	public FleetBehaviorStaticInfo[] Behaviors { get; private set; }
	
	[JsonProperty("afterDeath")]
	public FleetBehaviorStaticInfo[] AfterDeathBehaviors { get; private set; }
	
	[JsonProperty("cinemaBehavior")]
	public FleetBehaviorStaticInfo[] CinematicsBehaviors { get; private set; }

    [JsonProperty("contrattack")]
    public FleetBehaviorStaticInfo[] AttackedBehaviors { get; private set; }

	/// <summary>
	/// Chains the arrays lazily in a fixed order: starting, main, after-death, counter-attack, then
	/// cinematic. The last three may be absent from the JSON and are skipped when null.
	/// </summary>
	public IEnumerable<FleetBehaviorStaticInfo> AllBehaviors {
		get {
		    var all = StartingBehaviors.Concat(Behaviors);
		    if (AfterDeathBehaviors != null) all = all.Concat(AfterDeathBehaviors);
            if (AttackedBehaviors != null) all = all.Concat(AttackedBehaviors);
		    if (CinematicsBehaviors != null) all = all.Concat(CinematicsBehaviors);
		    return all;
   		}
	}
}

[JsonObject(MemberSerialization.OptIn)]
public class BehaviorTypeInfo {
	
	[JsonProperty("id")]
	public int ID { get; private set; }
	
	[JsonProperty("title")]
	public string Name { get; private set; }
	
	[JsonProperty("description")]
	public string Description { get; private set; }
	
	[JsonProperty("code"), JsonConverter(typeof(StringEnumConverter))]
	public BehaviorTypes Type { get; private set; }
	
	/// <summary>
	/// Not read from JSON. OnAllDeserialized fills it by translating the raw permitted IDs into
	/// behaviour types.
	/// </summary>
	public BehaviorTypes[] PermittedBehaviorTypes { get; private set; }
	
	[JsonProperty("permittedActions"), JsonConverter(typeof(NumberedArrayJsonConverterInt))]
	private int[] PermittedBehaviorIDsAfterThis;
	
	/// <summary>
	/// Must run only after every behaviour type has been loaded into the ID lookup, because each
	/// permitted ID is resolved there. Until this runs, PermittedBehaviorTypes stays null.
	/// </summary>
	public void OnAllDeserialized() {
		PermittedBehaviorTypes = Enumerable.ToArray(Enumerable.Select(PermittedBehaviorIDsAfterThis, a => Data.EditorParsedData.S.BehaviorTypesByID[a].Type));
	}
}

[JsonObject(MemberSerialization.OptIn)]
public abstract class FleetBehaviorStaticInfo {
	
	protected FleetBehaviorStaticInfo () {
	}
	
	[JsonProperty("arrhash")]
	public string Hash { get; private set; }
	
	[JsonProperty("arr.cond.1"), JsonConverter(typeof(ConditionJsonConverter))]
	public Conditions.Condition ActivationCondition { get; private set; }
	
	/// <summary>
	/// Has no JsonProperty, so it keeps the enum's default value until some code assigns it.
	/// </summary>
	public BehaviorTypes Type { get; set; }
	
	public abstract FleetBehavior CreateBehavior();
	
	/// <summary>
	/// By default any entry whose condition passes may start. Subclasses override this to veto
	/// particular fleets.
	/// </summary>
	public virtual bool CanBeStarted(NewFreeSpaceFleet fleet) {
		return true;
	}
}

[JsonObject(MemberSerialization.OptIn)]
public abstract class FleetBehavior {
	/// <summary>
	/// One counter is shared by all behaviour subclasses, so Ids are unique across every kind of
	/// behaviour.
	/// </summary>
	private static int FreeId = 0;
	
	protected List<Navigators.INavigator> activeNavigators;
	protected List<Async> asyncOperations = new List<Async>();
	
	public NewFreeSpaceFleet Fleet;
	/// <summary>
	/// Upper bound on the selection passes that SelectBehavior makes before it gives up and returns
	/// null.
	/// </summary>
	private const int BehaviorChooseMonteCarloMaxTries = 100;
	
	public FleetBehaviorStaticInfo I { get; private set; }
	
	public int Id { get; private set; }
	
	[JsonProperty]
	public string Hash { get; private set; }
	
	public abstract bool ShouldEnd { get; protected set; }
	
	public bool WasCanceled { get; protected set; }


    public FleetBehavior()
    {
        // Pre-increments the counter, so the first behaviour created gets Id 1 and no behaviour
        // ever gets 0.
        Id = ++FreeId;
    }
	
	protected virtual List<Navigators.INavigator> CreateNavigators() {
		return null;
	}
	
	/// <summary>
	/// LoadStaticInfo has to be called first, because the log line reads I.Type. The new navigators
	/// are appended to the fleet's navigator list.
	/// </summary>
	public virtual void Start() {
		activeNavigators = CreateNavigators();
		if (activeNavigators != null)
			Fleet.Navigators.AddRange(activeNavigators);
		Log.Debug(string.Format("Beh start {0}: {1}, Ypos = {2}", I.Type, Fleet, Fleet.transform.position.y));
	}
	
	/// <summary>
	/// Clears the fleet's whole navigator list, not only the navigators this behaviour added.
	/// </summary>
	public virtual void End() {
		Log.Debug(string.Format("Beh end {0}: {1}, Ypos = {2}", I.Type, Fleet, Fleet.transform.position.y));
		Fleet.Navigators.Clear();
	}
	
	/// <summary>
	/// Builds fresh navigators rather than restoring the old ones, which Pause discarded by
	/// clearing the fleet's list.
	/// </summary>
	public virtual void Continue() {
		activeNavigators = CreateNavigators();
		if (activeNavigators != null)
			Fleet.Navigators.AddRange(activeNavigators);
	}
	
	public virtual void Pause() {
		Fleet.Navigators.Clear();
	}
	
	public virtual void Update() {
		
	}
	
	/// <summary>
	/// Disposes only the operations that are still live, so an operation already disposed elsewhere
	/// is not disposed twice.
	/// </summary>
	public virtual void Destroy() {
		foreach (var op in asyncOperations) {
			if (!op.IsDisposed)
				op.Dispose();
		}
	}
	
	/// <summary>
	/// Sets both flags, so the owner can tell a cancelled end from a natural one.
	/// </summary>
	public void Cancel() {
		ShouldEnd = true;
		WasCanceled = true;
	}
	
	public virtual void LoadStaticInfo(FleetBehaviorStaticInfo info) {
		I = info;
		Hash = info.Hash;
	}
	
	public static FleetBehaviorStaticInfo SelectBehavior(FleetBehaviorStaticInfo[] behaviors, NewFreeSpaceFleet fleet) {
		
		// When the fleet is the player's selected fleet, behaviour types on the forbidden list are
		// excluded.
		var isPlayer = PlayerContext.S.FreeSpacePlayer.Selected == fleet;
		
		// monte-carlo methdo ftw!
		var candidates = new List<FleetBehaviorStaticInfo>();
		// Each pass rebuilds the candidate list from scratch. Repeating a pass only changes the
		// outcome if Evaluate or CanBeStarted can answer differently between calls.
		for (int i=0; i<BehaviorChooseMonteCarloMaxTries; i++) {
			candidates.Clear();
		    for (int j=0; j<behaviors.Length; j++) {
		        if (behaviors[j].ActivationCondition.Evaluate(fleet)) {
					// An entry becomes a candidate only if its condition passes, it is allowed for
					// the selected fleet, and CanBeStarted agrees.
					if (!isPlayer || !NewFreeSpaceFleet.BehaviorTypesForbiddenForSelectedFleet.Contains(behaviors[j].Type)) {
			            if (behaviors[j].CanBeStarted(fleet)) {
			                candidates.Add(behaviors[j]);
			            }
					}
		        }
		    }
			
		    if (candidates.Count > 0) {
	        	// Picks uniformly among the entries that pass in this round, so the order of the
	        	// array does not set priority.
	        	return Useful.Random(candidates);
		    }
		}
	    // Null means no entry qualified in any of the 100 passes. The caller has to handle that
	    // case.
	    return null;
	 }
}
