using System.Collections.Generic;
using System.Linq;
using Data;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class StarInfo : IGraphNode
{
    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("title")]
    public string Name { get; private set; }

    public string PathSearchTag
    {
        get { return Name; }
    }

    public float PathSearchDistance { get; set; }

    public IGraphNode PathSearchPreviousNode { get; set; }


    //store these neighbours connected via the link with cost between neighbours
    private List<GraphNodeNeighbour> neighbourStars = new List<GraphNodeNeighbour>();

    //Elements of path we call neighbours because they 
    //provide Cost value between each other
    public IEnumerable<GraphNodeNeighbour> Neighbours
    {
        //neighbour stars are stars we are linked to
        get { return neighbourStars; }
    }
    
    public bool IsEnabled
    {
        get
        {

            // Enabled only with a hyperdrive whose HyperLevel is at least this star's; a level 2
            // drive opens stars of level 2 or lower.
            return Useful.IsPresent(PlayerContext.S.ShipSlots.HyperDrive)
                && !(PlayerContext.S.ShipSlots.HyperDrive.HyperLevel < HyperLevel);
        }
    }

    [JsonProperty("jumpCost")]
    public float InterPlanetaryDistance { get; private set; }

    [JsonProperty("level")]
    public int SystemLevel { get; private set; }

    [JsonProperty("teleportCost")]
    public int CrystalsCost { get; private set; }

    [JsonProperty("description")]
    public string Description { get; private set; }

    [JsonProperty("locked")]
    public bool IsLocked { get; private set; }


    [JsonProperty("race")]
    public string OwnerRace { get; private set; }

    [JsonProperty("fractions")]
    public string OwnerFaction { get; private set; }


    //compared against the hyper drive's hyper level
    [JsonProperty("hyperLevel")]
    public int HyperLevel { get; private set; }

    /// <summary>
    /// Run once, after both StarSystems and StarLinks are loaded; it appends, so a second call
    /// duplicates every neighbour.
    /// </summary>
    public static void InitGraph()
    {
        foreach (StarInfo star in EditorParsedData.S.StarSystems.Values)
        {
            //list of hyper links between system
            IEnumerable<StarLinkInfo> starLinks =
                //LINQ query
                from link in EditorParsedData.S.StarLinks.Values
                where link.FromStar == star || link.ToStar == star
                select link;

            // Each link is added at both ends, so travel works in either direction and the link's
            // Distance is the cost both ways.
            star.neighbourStars.AddRange(
                starLinks.Select(link =>
                    new GraphNodeNeighbour(link.FromStar == star ? link.ToStar : link.FromStar, link.Distance)));
        }
    }

    public float DistanceTo(StarInfo starInfo)
    {
        Useful.GetShortestPath(this, starInfo, true);
        // The result is read from the target's path search state after the search, so it reflects
        // the latest search through that node.
        return starInfo.PathSearchDistance;
    }
}
