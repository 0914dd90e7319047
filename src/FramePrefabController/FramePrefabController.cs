/*
 * Serves frame prefabs for targets, selections, minimap markers and an indicator from one lazily
 * created instance. All prefabs are loaded through Resources in static field initializers, so each
 * is fetched once when the type is first used and shared by every caller. The getters only pick
 * among these preloaded references by FrameType.
 */
using UnityEngine;

namespace FramePrefabController
{
public class FramePrefabController
{
	private FramePrefabController ()
	{
		
	}

	private static FramePrefabController instance;

	/// <summary>
	/// Creation of the instance is lazy, but the prefabs are static and load whether or not this
	/// instance has been created.
	/// </summary>
	public static FramePrefabController Instance {
		get {
			if (instance == null) {
				instance = new FramePrefabController ();       
			}
			return instance;
		}
	}
	
	/// <summary>
	/// A path that does not resolve to a GameObject leaves the field null through the as cast, and
	/// the getters then return that null.
	/// </summary>
	private static GameObject prefabFrameFrendly = 
		Resources.Load ("Prefabs/FX/Interface/FX_Frame_Frendly") as GameObject;
	private static GameObject prefabFrameHostile = 
		Resources.Load ("Prefabs/FX/Interface/FX_Frame_Hostile") as GameObject;
	private static GameObject prefabFrameDestination = 
		Resources.Load ("Prefabs/FX/Interface/FX_Frame_Destination") as GameObject;
	private static GameObject prefabFrameLocation = 
		Resources.Load ("Prefabs/FX/Interface/FX_Frame_Location") as GameObject;
	private static GameObject prefabFrameFrendlySelect = 
		Resources.Load ("Prefabs/FX/Interface/FX_SelectFrame_Frendly") as GameObject;
	private static GameObject prefabFrameHostileSelect = 
		Resources.Load ("Prefabs/FX/Interface/FX_SelectFrame_Hostile") as GameObject;
	private static GameObject prefabFrameDestinationSelect = 
		Resources.Load ("Prefabs/FX/Interface/FX_SelectFrame_Destination") as GameObject;
	private static GameObject prefabFrameLocationSelect = 
		Resources.Load ("Prefabs/FX/Interface/FX_SelectFrame_Location") as GameObject;
		
	private static GameObject prefabMiniMapFrameFrendly = 
		Resources.Load ("Prefabs/FX/Interface/MiniMap/FX_MinimapSelectFrame_Frendly") as GameObject;
	private static GameObject prefabMiniMapFrameHostile = 
		Resources.Load ("Prefabs/FX/Interface/MiniMap/FX_MinimapSelectFrame_Hostile") as GameObject;
	private static GameObject prefabMiniMapFrameObject = 
		Resources.Load ("Prefabs/FX/Interface/MiniMap/FX_MinimapSelectFrame_Object") as GameObject;
	
	private static GameObject prefabFrameIndicator = 
		Resources.Load ("Prefabs/UI/FreeSpace/FrameIndicator") as GameObject;
	
	public GameObject getPrefabTarget (FrameType type)
	{
		// Each frame type has its own target prefab; for example FrameType.Hostile yields the
		// FX_Frame_Hostile asset.
		switch (type) {
		case FrameType.Destination:
			return prefabFrameDestination;
		case FrameType.Friendly:
			return prefabFrameFrendly;
		case FrameType.Hostile:
			return prefabFrameHostile;
		case FrameType.Static:
			return  prefabFrameLocation;
		case FrameType.MiniMap_Friendly:
			return prefabMiniMapFrameFrendly;
		case FrameType.MiniMap_Hostile:
			return prefabMiniMapFrameHostile;
		case FrameType.MiniMap_Object:
			return prefabMiniMapFrameObject;
		}
		// Any type not matched above is logged and falls back to the friendly target frame rather
		// than returning null.
		Debug.LogError ("Prefab frame for " + type + " not found");
		return prefabFrameFrendly;
	}
	
	public GameObject getPrefabSelect (FrameType type)
	{
		switch (type) {
		case FrameType.Destination:
			return prefabFrameDestinationSelect;
		case FrameType.Friendly:
			return prefabFrameFrendlySelect;
		case FrameType.Hostile:
			return prefabFrameHostileSelect;
		case FrameType.Static:
			return prefabFrameLocationSelect;
		case FrameType.MiniMap_Friendly:
			// Minimap types have no selection frame, so callers must handle null here, unlike the
			// fallback used for unmatched types.
			return null;
		case FrameType.MiniMap_Hostile:
			return null;
		case FrameType.MiniMap_Object:
			return null;
		}
		Debug.LogError ("Prefab frame for " + type + " not found");
		return prefabFrameFrendlySelect;
	}
	
	/// <summary>
	/// The indicator does not depend on the frame type.
	/// </summary>
	public GameObject getPrefabIndicator ()
	{
		return prefabFrameIndicator;
	}
}
}
