/*
 * Unity component for one star system on the galaxy map. On Awake it reads the star's record from
 * EditorParsedData.S by LocationID to fill Title, Description and RecommendedLevel. It then
 * gathers the child GalaxyPlanetView components, sorted by distance from the star. Setting Active
 * passes the flag to each planet and creates or removes an on-screen label through
 * GalaxyModeController. OnDestroy removes any label still held. IsLocked combines the player's
 * opened systems with the enabled state of the current area's star.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Data;
using Newtonsoft.Json.Linq;

[ExecuteInEditMode()]
public class GalaxyStarView : MonoBehaviour, IGalaxyObject
{
    // ID of the corresponding star system in database
    public int LocationID;
    public UIGalaxyStarLabel.States StarType;


    /// <summary>
    /// Filled only by UpdatePlanetList; Planets returns this same list object, so callers see later
    /// refills.
    /// </summary>
    List<GalaxyPlanetView> planets = new List<GalaxyPlanetView>();
    public List<GalaxyPlanetView> Planets { get { return planets; } }

    public Vector3 Position { get { return transform.position; } }

    public IGalaxyObject Parent { get { return null; } }

    public string Title { get; private set; }
    public string Description { get; private set; }
    public string RecommendedLevel { get; private set; }
    public bool IsLocked
    {
        get
        {
            // A system the player has not opened is always locked, whatever the enabled flags say.
            if (!PlayerContext.S.Stats.OpenedStarSystems.Contains(LocationID))
                return true;

            // Takes the star of the player's current free-space area. If that star is enabled,
            // this system is locked exactly when it is itself disabled. Otherwise only that same
            // star is unlocked: with current star 5 disabled, LocationID 5 is open and LocationID
            // 7 is locked.
            int id = EditorParsedData.S.Areas[PlayerContext.S.CurrentFreeSpaceID].StarID;
            if (EditorParsedData.S.StarSystems[id].IsEnabled)
                return !EditorParsedData.S.StarSystems[LocationID].IsEnabled;
            else
                return id != LocationID;
        }
    }

    private UIGalaxyStarLabel label;

    public bool Active
    {
        set
        {
            Selected = false;

            for (int i = 0; i < planets.Count; ++i)
                planets[i].Active = value;

            // A label is built only when activating without one already held. Only direct children
            // are searched, and the first one named "LabelPlaceholder" wins. With no placeholder,
            // no label is made, and the search runs again on the next activation.
            if (value && !label)
            {
                // Find label placeholder
                GameObject placeholder = null;
                int N = transform.childCount;
                for (int i = 0; i < N; ++i)
                {
                    Transform child = transform.GetChild(i);
                    if (child.name == "LabelPlaceholder")
                    {
                        placeholder = child.gameObject;
                        break;
                    }
                }

                if (placeholder != null)
                {
                    label = GalaxyModeController.RegisterStarLabel(Title, StarType, placeholder);
                }
            }
            else if (!value && label != null)
            {
                // Clearing the field lets a later activation register a fresh label.
                GalaxyModeController.DestroyStarLabel(label);
                label = null;
            }
        }
    }

    public bool Selected { get { return false; } set { } }

    //===========================================================================
    void Awake()
    {
        // Without parsed data, info is null and all three texts become empty strings.
        StarInfo info = EditorParsedData.S != null? EditorParsedData.S.StarSystems[LocationID]: null;
        Title = (info != null)? info.Name : string.Empty;
        Description = MakeDescription(info);
        RecommendedLevel = info != null ? info.SystemLevel.ToString() : string.Empty;

        UpdatePlanetList();
    }

    //===========================================================================
    void OnDestroy()
    {
        // Releases a label left behind when the object is destroyed while active.
        if (label != null)
        {
            GalaxyModeController.DestroyStarLabel(label);
        }
    }

    //===========================================================================
    bool OnClick() { return true; }
    public void OnSelectionCompleted() { }

    //===========================================================================
    public static string MakeDescription(AreaStaticInfo data)
    {
        string result = string.Empty;
        // Prefers the race's "shortname" and falls back to its "title". No race or no matching
        // entry leaves the result empty.
        Races? r = data != null ? data.Race : (Races?)null;
        if(r != null)
        {
            JObject obj = EditorParsedData.S.Races.GetPropertyCI(r);
            if(obj != null)
                result = obj["shortname"] != null ? obj["shortname"].Value<string>() : obj["title"].Value<string>();
        }
        return result;
    }

    //===========================================================================
    public static string MakeDescription(StarInfo data)
    {
        string result = string.Empty;
        // An empty or null OwnerRace skips the race lookup.
        string racetype = data != null? data.OwnerRace: null;
        if(racetype != null && racetype.Length > 0)
        {
            JToken race = EditorParsedData.S.Races[racetype];
            if(race != null)
                result = race["shortname"] != null? race["shortname"].Value<string>(): race["title"].Value<string>();
        }

        // When the race gives nothing, the faction title is used. With OwnerRace empty and
        // OwnerFaction set, the result is that faction's "title".
        if (string.IsNullOrEmpty(result) && data != null)
        {
            racetype = data.OwnerFaction;
            if (racetype != null && racetype.Length > 0)
            {
                JToken race = EditorParsedData.S.Factions[racetype];
                if (race != null)
                    result = race["title"].Value<string>();
            }
        }
        return result;
    }

    //===========================================================================
    public void Update()
    {
        if (!GalaxyView.IsInGalaxyMode())
            return;
    }

    //===========================================================================
    void UpdatePlanetList()
    {
        if (EditorParsedData.S == null)
        {
            // Constructs an EditorParsedData when none is set.
            new EditorParsedData();
        }

        planets.Clear();

        int N = transform.childCount;
        for (int i = 0; i < N; ++i)
        {
            // Only direct children are scanned, and children without a planet view are skipped.
            GalaxyPlanetView pview = transform.GetChild(i).GetComponent<GalaxyPlanetView>();
            if (pview == null)
                continue;

            planets.Add(pview);
        }

        // Descending radius puts the farthest planet first: local distances 2 and 5 sort as 5,
        // then 2.
        planets.Sort((GalaxyPlanetView a, GalaxyPlanetView b) =>
        {
            float rada = a.transform.localPosition.magnitude;
            float radb = b.transform.localPosition.magnitude;
            return (rada < radb) ? 1 : ((radb < rada) ? -1 : 0);
        });
    }


}
