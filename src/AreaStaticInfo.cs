/*
 * Describes one map area loaded from JSON and serves as a node in the area graph used for path
 * search. InitGraph builds each area's neighbour list from the parsed area links, and must run
 * before any search. DistanceTo runs a shortest-path search and then reads the distance that the
 * search left on the target node, so PathSearchDistance and PathSearchPreviousNode hold the
 * results of the most recent search.
 */
using System.Linq;

/// <summary>
/// With opt-in serialization, only members marked JsonProperty are read from JSON, so Name, Star
/// and the path-search state are not.
/// </summary>
[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
public class AreaStaticInfo : IGraphNode
{
	[Newtonsoft.Json.JsonProperty("shortName")] 
	private string gameName;
	[Newtonsoft.Json.JsonProperty("id")]
	public int ID { get; private set; }
	[Newtonsoft.Json.JsonProperty("title")]
	public string SystemName { get; private set; }
	/// <summary>
	/// Falls back to SystemName when shortName is null or empty; shortName "" with title "Alpha"
	/// gives "Alpha".
	/// </summary>
	public string Name { get { return string.IsNullOrEmpty(this.gameName) ? this.SystemName : this.gameName; } }
	[Newtonsoft.Json.JsonProperty("parent")]
	public int StarID { get; private set; }
	public StarInfo Star { get { return Data.EditorParsedData.S.StarSystems[this.StarID]; } }
	[Newtonsoft.Json.JsonProperty("description")]
	public string Description { get; private set; }
	[Newtonsoft.Json.JsonProperty("level")]
	public int Level { get; private set; }
	[Newtonsoft.Json.JsonProperty("race")]
	[Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public Races? Race { get; private set; }
	[Newtonsoft.Json.JsonProperty("code")]
	public string Code { get; private set; }
	[Newtonsoft.Json.JsonProperty("locked")]
	public bool IsLocked { get; private set; }
	[Newtonsoft.Json.JsonProperty("iconfb")]
	public string FacebookIcon { get; private set; }
	[Newtonsoft.Json.JsonProperty("npcFleets")]
	public int[] FleetIDs { get; private set; }
	[Newtonsoft.Json.JsonProperty("fields")]
	public string[][] Fields { get; private set; }
	[Newtonsoft.Json.JsonProperty("background")]
	public string BackgroundTexture { get; private set; }
	[Newtonsoft.Json.JsonProperty("stars")]
	public string StarsTexture { get; private set; }
	[Newtonsoft.Json.JsonProperty("prefabs")]
	public string[] AdditionalPrefabs { get; private set; }
	[Newtonsoft.Json.JsonProperty("firstVisitEvent")]
	public int? FirstLoadCinematicsEventID { get; private set; }
	[Newtonsoft.Json.JsonProperty("cinemaCameraPosition")]
	[Newtonsoft.Json.JsonConverter(typeof(NumberedArrayJsonConverter<int[]>))]
	public int[][] FirstLoadCinematicsCameraPosition { get; private set; }
	[Newtonsoft.Json.JsonProperty("hyperOutDirection")]
	public float? PlayerHyperOutCourse { get; private set; }
	[Newtonsoft.Json.JsonProperty("availableFromEverywhere")]
	public bool HasFreeWarpFromAnywhere { get; private set; }
	public string PathSearchTag { get { return this.Name; } }
	/// <summary>
	/// Written by the path search, not by JSON.
	/// </summary>
	public float PathSearchDistance { get; set; }
	public IGraphNode PathSearchPreviousNode { get; set; }
	private System.Collections.Generic.List<GraphNodeNeighbour> neighbourAreas = new System.Collections.Generic.List<GraphNodeNeighbour>();
	public System.Collections.Generic.IEnumerable<GraphNodeNeighbour> Neighbours { get { return this.neighbourAreas; } }
	/// <summary>
	/// An area is enabled exactly when its star is.
	/// </summary>
	public bool IsEnabled { get { return Star.IsEnabled; } }
	public static void InitGraph()
	{
		// Each call appends to the existing lists, so running it again adds every link a second
		// time.
		foreach(AreaStaticInfo area in Data.EditorParsedData.S.Areas.Values)
		{
			var linkedAreas = Data.EditorParsedData.S.AreaLinks.Values.Where(a => a.FromArea == area || a.ToArea == area);
			// A link counts for both of its ends, so the graph is undirected; the neighbour is the
			// link's other end, weighted by the link's Distance.
			area.neighbourAreas.AddRange(linkedAreas.Select(a => new GraphNodeNeighbour(a.FromArea == area ? a.ToArea : a.FromArea, a.Distance)));
		}
	}
	public float DistanceTo(AreaStaticInfo areaInfo)
	{
		// The return value is discarded; the distance is read from the target node afterwards.
		Useful.GetShortestPath(this, areaInfo, true);
		return areaInfo.PathSearchDistance;
	}
}
