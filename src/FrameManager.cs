/*
 * Keeps one UI marker per tracked interaction entry under a singleton root that is built lazily
 * beneath the main UI camera's parent. Track creates a child GameObject with a FrameManagerTarget,
 * maps the requested FrameManagerType to a pair of prefab types (a normal look and a selected
 * look) and stores the target keyed by the entry. Select and Deselect forward to the stored
 * target. StopTrack destroys the target's GameObject and drops the key. Calls for an entry that
 * was never tracked have no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FramePrefabController;
using UnityEngine;

public class FrameManager : MonoBehaviour {

	/// <summary>
	/// Requested marker kinds; Track turns each into a normal and a selected
	/// FrameManagerPrefabController.Type, and the Minimap kinds use the same prefab type for both.
	/// </summary>
	public enum FrameManagerType {
		Enemy,
		Frendly,
		FrendlyTalk,
		FrendlyDocking,
		FrendlyFarm,
		GalaxyFrendly,
		GalaxyHostile,
		Container,
		MinimapFriendly,
		MinimapFriendlyTalk,
		MinimapHostile,
		MinimapCase,
		MinimapFarm

	}

	/// <summary>
	/// Passed unchanged to FrameManagerTarget.Init; the short Track overload always uses Freespace.
	/// </summary>
	public enum VisFlags {
		Galaxy = 0x0,
		Freespace = 0x1,
		Minimap = 0x2
	}


	static public bool Enable = true;	

	/// <summary>
	/// Backing field for Instance; it stays null until Instance is read while
	/// WindowManager.MainUICamera exists.
	/// </summary>
	static FrameManager instance;

	// Instance returns null if scene not initialised
	public static FrameManager Instance {
		get { 
			// The root is built only when no instance exists yet and the UI camera is present;
			// otherwise the cached value is returned, which is null before the camera exists, so
			// callers must check the result.
			if(instance == null)
				if(WindowManager.MainUICamera != null) {
					GameObject go = new GameObject("FrameSystemNew");
					go.layer = WindowManager.GUILayerIndex;
					go.isStatic = true;
					go.AddComponent<UIPanel>();
					instance = go.AddComponent<FrameManager>();
					// Parenting to the UI camera's parent, then resetting local position and
					// scale, puts the root at the origin of that hierarchy at unit scale.
					go.transform.parent = WindowManager.MainUICamera.transform.parent;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = Vector3.one;
				}
					
			return instance;
		}
	}

	/// <summary>
	/// One FrameManagerTarget per entry, with room for 10 before the dictionary grows; equality of
	/// InteractionManager.Entry decides what counts as a duplicate.
	/// </summary>
	Dictionary<InteractionManager.Entry, FrameManagerTarget> dicFrames = new Dictionary<InteractionManager.Entry, FrameManagerTarget>(10);

	/// <summary>
	/// Convenience overload that tracks with VisFlags.Freespace.
	/// </summary>
	public void Track(InteractionManager.Entry interactionEntry, FrameManagerType type, UIFrameIndicator.IDataProvider provider) {
		Track(interactionEntry, type, provider, FrameManager.VisFlags.Freespace);
	}
	
		public void Track(InteractionManager.Entry interactionEntry, FrameManagerType type, UIFrameIndicator.IDataProvider provider, FrameManager.VisFlags visFlags) {
		// A second Track for the same entry is rejected with an error log and keeps the existing
		// target and its flags.
		if(dicFrames.ContainsKey(interactionEntry)) {
			Log.PrintError("FrameManager.Track: items already exists in the dictionary. Item: " + interactionEntry.GameObject.name);
			return;
		}
		// The target is a child of the manager, so destroying the manager's GameObject also
		// destroys every target.
		GameObject go = new GameObject("FrameNewTarget");	
		go.transform.parent = this.transform;
		FrameManagerTarget frameTarget = go.AddComponent<FrameManagerTarget>();

		// Example: FrendlyTalk gives Friendly as the normal look and FriendlyTalk as the selected
		// look, while Frendly uses Friendly for both.
		switch(type) {
		case FrameManagerType.Enemy:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.Hostile, FrameManagerPrefabController.Type.HostileSelect, provider, visFlags);
			break;
		case FrameManagerType.Frendly:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.Friendly, FrameManagerPrefabController.Type.Friendly, provider, visFlags);
			break;
		case FrameManagerType.FrendlyTalk:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.Friendly,FrameManagerPrefabController.Type.FriendlyTalk, provider, visFlags);
			break;
		case FrameManagerType.FrendlyDocking:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.Friendly,FrameManagerPrefabController.Type.Docking, provider, visFlags);
			break;
		case FrameManagerType.FrendlyFarm:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.Friendly,FrameManagerPrefabController.Type.Farm, provider, visFlags);
			break;
		case FrameManagerType.GalaxyFrendly:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.GalaxyFriendly, FrameManagerPrefabController.Type.GalaxyFriendlySelect, provider, visFlags);
			break;
		case FrameManagerType.GalaxyHostile:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.GalaxyHostile, FrameManagerPrefabController.Type.GalaxyHostileSelect, provider, visFlags);
			break;
		case FrameManagerType.Container:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.Case, FrameManagerPrefabController.Type.CaseSelect, provider, visFlags);
			break;
		case FrameManagerType.MinimapFriendly:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.FriendlyMinimap, FrameManagerPrefabController.Type.FriendlyMinimap, provider, visFlags);
			break;
		case FrameManagerType.MinimapFriendlyTalk:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.FriendlyTalkMinimap,FrameManagerPrefabController.Type.FriendlyTalkMinimap, provider, visFlags);
			break;
		case FrameManagerType.MinimapCase:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.CaseSelectMinimap,FrameManagerPrefabController.Type.CaseSelectMinimap, provider, visFlags);
			break;
		case FrameManagerType.MinimapFarm:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.FarmMinimap,FrameManagerPrefabController.Type.FarmMinimap, provider, visFlags);
			break;
		case FrameManagerType.MinimapHostile:
			frameTarget.Init(interactionEntry, FrameManagerPrefabController.Type.HostileSelectMinimap, FrameManagerPrefabController.Type.HostileSelectMinimap, provider, visFlags);
			break;
		// An unmatched type is only logged; Init is skipped, yet the target is still stored below.
		default:
			Log.Print("FrameSystemNew.Track, type '" + type + "' not found");
			break;
		}

		dicFrames.Add(interactionEntry, frameTarget);
	}
	
	/// <summary>
	/// A null entry is rejected with an error log; an entry that was never tracked, or was already
	/// stopped, is ignored.
	/// </summary>
	public void Select(InteractionManager.Entry interactionEntry) {
		if (interactionEntry == null) {
			Log.PrintError("FrameManager.Select: interactionEntry == null");
			return;
		}
		if(dicFrames.ContainsKey(interactionEntry)) {
			dicFrames[interactionEntry].Select();
		}
	}
	
	/// <summary>
	/// Unlike Select, a null entry is ignored without logging.
	/// </summary>
	public void Deselect(InteractionManager.Entry interactionEntry) {
		if(interactionEntry != null && dicFrames.ContainsKey(interactionEntry)) {
			dicFrames[interactionEntry].Deselect();
		}
	}
	
	/// <summary>
	/// The null check covers a target whose GameObject was already destroyed elsewhere, which
	/// Unity's equality reports as null; the key is removed either way, so the entry can be tracked
	/// again.
	/// </summary>
	public void StopTrack(InteractionManager.Entry interactionEntry) {
		if(interactionEntry != null && dicFrames.ContainsKey(interactionEntry)) {
			if(dicFrames[interactionEntry] != null) Destroy(dicFrames[interactionEntry].gameObject);
			dicFrames.Remove(interactionEntry);
		}
	}
	
}
