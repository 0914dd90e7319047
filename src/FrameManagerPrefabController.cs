/*
 * Maps each frame type to a UI frame prefab, loading the prefabs once from Resources and handing
 * them out through one lazily created instance. The static constructor fills a shared static
 * dictionary before the class is first used, so GetPrefabTarget only reads from it afterwards. The
 * instance holds no fields of its own, and every lookup goes through the static dictionary. An
 * unregistered type is logged as an error and answered with the Friendly prefab instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// FrameManagerPrefabController is a singleton class that manages the different frame prefabs used in the game.
/// </summary>
public class FrameManagerPrefabController
{
    /// <summary>
    /// Singleton class
    /// </summary>
    private FrameManagerPrefabController() { }
    /// <summary>
    /// Created on the first read of Instance and reused after that; it carries no state because all
    /// data lives in the static dictionary.
    /// </summary>
    private static FrameManagerPrefabController instance;
    /// <summary>
    /// Frame prefabs
    /// </summary>
    private static Dictionary<Type, GameObject> dicPrefabs;

    /// <summary>
    /// Initializes the dictionary of frame prefabs.
    /// </summary>
    static FrameManagerPrefabController()
    {
        // Runs once, before the class is first accessed, so every prefab is loaded up front. Each
        // enum value is added exactly once, since Dictionary.Add would throw on a repeated key.
        // Resources.Load returns null for a missing path, and the as cast yields null for an asset
        // that is not a GameObject, so such an entry is stored with a null value rather than
        // failing here.
        dicPrefabs = new Dictionary<Type, GameObject>(18);
        //Friendly
        dicPrefabs.Add(Type.Friendly, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_Frendly") as GameObject);
        //FriendlyTalk
        dicPrefabs.Add(Type.FriendlyTalk, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_FrendlyTalk") as GameObject);
        //Docking
        dicPrefabs.Add(Type.Docking, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_Dock") as GameObject);
        //Farm
        dicPrefabs.Add(Type.Farm, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_Farm") as GameObject);
        //Hostile
        dicPrefabs.Add(Type.Hostile, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_Hostile") as GameObject);
        //HostileSelect
        dicPrefabs.Add(Type.HostileSelect, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_HostileSelect") as GameObject);
        //GalaxyFriendly
        dicPrefabs.Add(Type.GalaxyFriendly, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameGalaxy_Friendly") as GameObject);
        //GalaxyFriendlySelect
        dicPrefabs.Add(Type.GalaxyFriendlySelect, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameGalaxy_FriendlySelect") as GameObject);
        //GalaxyHostile
        dicPrefabs.Add(Type.GalaxyHostile, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameGalaxy_Hostile") as GameObject);
        //GalaxyHostileSelect
        dicPrefabs.Add(Type.GalaxyHostileSelect, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameGalaxy_HostileSelect") as GameObject);
        //Case
        dicPrefabs.Add(Type.Case, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_Case") as GameObject);
        //CaseSelect
        dicPrefabs.Add(Type.CaseSelect, Resources.Load("Prefabs/FX/Interface/Frame/FX_Frame_CaseSelect") as GameObject);
        //CaseMinimap
        dicPrefabs.Add(Type.CaseMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_Case") as GameObject);
        //CaseSelectMinimap
        dicPrefabs.Add(Type.CaseSelectMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_CaseSelect") as GameObject);
        //DockMinimap
        dicPrefabs.Add(Type.DockMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_Dock") as GameObject);
        //FarmMinimap
        dicPrefabs.Add(Type.FarmMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_Farm") as GameObject);
        //FriendlyMinimap
        dicPrefabs.Add(Type.FriendlyMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_Frendly") as GameObject);
        //FriendlyTalkMinimap
        dicPrefabs.Add(Type.FriendlyTalkMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_FrendlyTalk") as GameObject);
        //HostileMinimap
        dicPrefabs.Add(Type.HostileMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_Hostile") as GameObject);
        //HostileSelectMinimap
        dicPrefabs.Add(Type.HostileSelectMinimap, Resources.Load("Prefabs/FX/Interface/Frame/FX_FrameMiniMap_HostileSelect") as GameObject);
    }

    /// <summary>
    /// Gets the Singleton instance of this class.
    /// </summary>
    /// <value>The instance.</value>
    public static FrameManagerPrefabController Instance
    {
        get
        {
            // The constructor is private, so this getter is the only way to obtain an instance.
            if (instance == null)
            {
                instance = new FrameManagerPrefabController();
            }
            return instance;
        }
    }

    /// <summary>
    /// Gets the prefab target.
    /// </summary>
    /// <param name="type">Type.</param>
    public GameObject GetPrefabTarget(Type type)
    {
        // All twenty enum values are registered, so this check fails only for a value cast from an
        // integer outside 0 to 19.
        if (dicPrefabs.ContainsKey(type))
        {
            return dicPrefabs[type];
        }
        else
        {
            // For example, (Type)25 logs an error naming 25 and returns the Friendly prefab, so
            // the caller never gets a KeyNotFoundException.
            Debug.LogError("Prefab frame for " + type + " not found");
            return dicPrefabs[Type.Friendly];
        }
    }

    /// <summary>
    /// Frame type enum
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// The values 0 to 19 are exactly the dictionary keys, and Friendly also serves as the
        /// fallback in GetPrefabTarget.
        /// </summary>
        Friendly = 0,
        FriendlyTalk = 1,
        Docking = 2,
        Farm = 3,
        Hostile = 4,
        HostileSelect = 5,
        GalaxyFriendly = 6,
        GalaxyFriendlySelect = 7,
        GalaxyHostile = 8,
        GalaxyHostileSelect = 9,
        Case = 10,
        CaseSelect = 11,
        /// <summary>
        /// Each minimap variant pairs with a frame type above and loads from an FX_FrameMiniMap
        /// path.
        /// </summary>
        CaseMinimap = 12,
        CaseSelectMinimap = 13,
        DockMinimap = 14,
        FarmMinimap = 15,
        FriendlyMinimap = 16,
        FriendlyTalkMinimap = 17,
        HostileMinimap = 18,
        HostileSelectMinimap = 19
    } ;

}
