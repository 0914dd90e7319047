/*
 * Attaches an ObjectFrame to tracked GameObjects and pools the frame widgets those frames use, all
 * under a singleton root that is built lazily beneath the main UI camera's parent. Tracking state
 * lives in dicTrackedToFrame, keyed by the tracked GameObject. The per-object calls (Select,
 * Deselect, Show, Hide, SetDestination and the others) look the object up and do nothing when it
 * is not tracked. Target frames, select frames and indicators are borrowed through getTargetFrame,
 * getSelectFrame and getIndicator and handed back through the matching remove methods, which hide
 * them and return them to a pool chosen by frame type. OnDestroy empties every pool and the
 * tracking map and resets the singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FramePrefabController;

public class FrameSystem : MonoBehaviour {
	/// <summary>
	/// The layer overload of Track casts this to int and passes it to ObjectFrame.Init.
	/// </summary>
	public enum Layer {
		OverUI = -1,
		BelowUI = 1
	}

	public enum ObjectFrameType {
		Frendly,
		Hostile
	}
	
	static FrameSystem instance;
	static UICache<UIFrameIndicator>.ClearObjectDelegate dns;
	
	/// <summary>
	/// One pool per FrameType, chosen in getTargetCache; the minimap types have target pools but no
	/// select pools.
	/// </summary>
	UICache<UITargetFrame> frameTargetFrendlyCache = new UICache<UITargetFrame>();
	UICache<UITargetFrame> frameTargetHostileCache = new UICache<UITargetFrame>();
	UICache<UITargetFrame> frameTargetDestinationCache = new UICache<UITargetFrame>();
	UICache<UITargetFrame> frameTargetLocationCache = new UICache<UITargetFrame>();
	UICache<UITargetFrame> frameMinimapFrendlyCache = new UICache<UITargetFrame>();
	UICache<UITargetFrame> frameMinimapHostileCache = new UICache<UITargetFrame>();
	UICache<UITargetFrame> frameMinimapObjectCache = new UICache<UITargetFrame>();
	
	UICache<UISelectFrame> frameSelectFrendlyCache = new UICache<UISelectFrame>();
	UICache<UISelectFrame> frameSelectHostileCache = new UICache<UISelectFrame>();
	UICache<UISelectFrame> frameSelectDestinationCache = new UICache<UISelectFrame>();
	UICache<UISelectFrame> frameSelectLocationCache = new UICache<UISelectFrame>();

	/// <summary>
	/// Pool of indicators; getIndicator instantiates a new prefab copy only when this pool is
	/// empty.
	/// </summary>
	UICache<UIFrameIndicator> frameIndicatorCache = new UICache<UIFrameIndicator>();

	/// <summary>
	/// Maps each tracked object to the ObjectFrame created for it by Track.
	/// </summary>
	Dictionary<GameObject, ObjectFrame> dicTrackedToFrame = new Dictionary<GameObject, ObjectFrame>();


	// Instance returns null if scene not initialised
	public static FrameSystem Instance {
		get { 
			// The root is built only when no instance exists yet and WindowManager.MainUICamera is
			// present; before that, null is returned.
			if(instance == null)
				if(WindowManager.MainUICamera != null) {
					GameObject go = new GameObject("FrameSystem");
					go.layer = WindowManager.GUILayerIndex;
					go.isStatic = true;
					go.AddComponent<UIPanel>();
					instance = go.AddComponent<FrameSystem>();
					go.transform.parent = WindowManager.MainUICamera.transform.parent;
					go.transform.localPosition = new Vector3(0.0f, 0.0f, 115.0f);
					go.transform.localScale = Vector3.one;
				}
					
			return instance;
		}
	}

	/// <summary>
	/// Layer overload: the enum is cast to int (OverUI -1, BelowUI 1) and no data provider is
	/// passed. A duplicate object is logged and ignored, so it keeps its first frame.
	/// </summary>
	public void Track(GameObject trackedObject, FramePrefabController.FrameType type, Layer layer) {
		if (dicTrackedToFrame.ContainsKey(trackedObject)) {
			Log.Print("FrameSystem already contains " + trackedObject );
			return;
		}
		GameObject go = new GameObject("Frame");	
		go.transform.parent = this.transform;
		ObjectFrame objFrame = go.AddComponent<ObjectFrame>();
		objFrame.Init(trackedObject, type, (int)layer, null);
		dicTrackedToFrame.Add(trackedObject, objFrame);
	}
	
	/// <summary>
	/// Provider overload: ObjectFrame.Init gets the constant 1.0f where the other overload passes
	/// the layer, together with the provider.
	/// </summary>
	public void Track(GameObject trackedObject, FramePrefabController.FrameType type, UIFrameIndicator.IDataProvider provider) {
		if (dicTrackedToFrame.ContainsKey(trackedObject)) {
			Log.Print("FrameSystem already contains " + trackedObject );
			return;
		}
		GameObject go = new GameObject("Frame");	
		go.transform.parent = this.transform;
		ObjectFrame objFrame = go.AddComponent<ObjectFrame>();
		objFrame.Init(trackedObject, type, 1.0f, provider);
		dicTrackedToFrame.Add(trackedObject, objFrame);
	}

	/// <summary>
	/// Each frame is hidden before its GameObject is destroyed. The map is cleared once after the
	/// loop, because removing keys while enumerating the dictionary would throw.
	/// </summary>
	public void StopAllObjectsTracking() {
		foreach (KeyValuePair<GameObject, ObjectFrame> pair in dicTrackedToFrame) {
			if (pair.Value != null) {
				pair.Value.Hide();
				if(pair.Value.gameObject != null) Destroy(pair.Value.gameObject);
			}
				
		}
		dicTrackedToFrame.Clear();
	}
	public void StopTracking(GameObject trackedObject) {
		ObjectFrame objFrame = null;
		// The key is removed before the frame is destroyed, so a later Track of the same object
		// creates a fresh frame.
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.Hide();
			dicTrackedToFrame.Remove(trackedObject);
			if(objFrame != null && objFrame.gameObject != null) Destroy(objFrame.gameObject);
		}
	}

	/// <summary>
	/// Returns null for an untracked object; otherwise returns whatever the ObjectFrame's
	/// GetTragetFrame returns.
	/// </summary>
	public UITargetFrame GetFrame(GameObject trackedObject) {

		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			return objFrame.GetTragetFrame();
		}

		return null;
	}

	/// <summary>
	/// Returns the ObjectFrame, or null when the object is untracked, so callers can tell whether
	/// the call took effect; vis is forwarded unchanged.
	/// </summary>
	public ObjectFrame Select(GameObject trackedObject, bool vis = true) {
		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.Select(vis);
		}
		return objFrame;
	}
	/// <summary>
	/// bImmediate is forwarded to ObjectFrame.Deselect; returns null when the object is untracked.
	/// </summary>
	public ObjectFrame Deselect(GameObject trackedObject, bool bImmediate = false) {
		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.Deselect( bImmediate );
		}
		return objFrame;
	}
	/// <summary>
	/// This setter and the ones after it forward to the ObjectFrame and ignore untracked objects.
	/// </summary>
	public void SetDestination(GameObject trackedObject) {
		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.setDestination();
		}
	}
	
	public void SetStatic(GameObject trackedObject) {
		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.setStatic();
		}
	}
		
		public void SetNormal(GameObject trackedObject) {
			ObjectFrame objFrame = null;
			if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.setNormal();
		}
	}

	
	public void Show(GameObject trackedObject) {
		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.Show();
		}
	}

	public void Hide(GameObject trackedObject) {
		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			objFrame.Hide();
		}
	}

	/// <summary>
	/// False for untracked objects, so HideAll skips them.
	/// </summary>
	public bool IsVisible(GameObject trackedObject) {
		ObjectFrame objFrame = null;
		if (dicTrackedToFrame.TryGetValue(trackedObject, out objFrame)) {
			return objFrame.IsVisible;
		}
		return false;
	
	}

	/// <summary>
	/// Hides the frame, clears its owner and puts it in the pool that matches its Type; a later
	/// getTargetFrame for that type can hand the same instance out again.
	/// </summary>
	public void removeTargetFrame(UITargetFrame frame) {
		if(frame == null) return;
		UICache<UITargetFrame> frameCache;
		getTargetCache(frame.Type, out frameCache);

		if(frame != null) {
			frame.Hide();
			frame.ResetOwner();
			frameCache.AddObject(frame);
		}
	}
	/// <summary>
	/// Same return path as removeTargetFrame, for select frames, with the pool chosen by
	/// getSelectCache.
	/// </summary>
	public void removeSelectFrame(UISelectFrame frame) {
		
		if(frame == null) return;
		UICache<UISelectFrame> frameCache;
		getSelectCache(frame.Type, out frameCache);
		
		if(frame != null) {
			frame.Hide();
			frame.ResetOwner();
			frameCache.AddObject(frame);
		}

	}

	/// <summary>
	/// Takes an instance from the type's pool and initialises it for go and type; unlike
	/// getIndicator, no count check comes before GetCachedObject.
	/// </summary>
	public UITargetFrame getTargetFrame(GameObject go, FramePrefabController.FrameType type) {
		UICache<UITargetFrame> frameCache;

		getTargetCache(type, out frameCache);

		UITargetFrame frame = frameCache.GetCachedObject();
		frame.Init(go, type);
		return frame;
	}

	public UISelectFrame getSelectFrame(GameObject go, FramePrefabController.FrameType type) {
		UICache<UISelectFrame> frameCache;

		getSelectCache(type, out frameCache);

		UISelectFrame frame = frameCache.GetCachedObject();
		frame.Init(go, type);
		return frame;
	}

	/// <summary>
	/// Maps a FrameType to its target pool; unknown types are logged and fall back to the friendly
	/// pool. Example: Static goes to frameTargetLocationCache.
	/// </summary>
	private void getTargetCache(FramePrefabController.FrameType type, out UICache<UITargetFrame> frameCache) {
		switch(type) {
		case FramePrefabController.FrameType.Friendly:
			frameCache = frameTargetFrendlyCache;
			break;
		case FramePrefabController.FrameType.Hostile:
			frameCache = frameTargetHostileCache;
			break;
		case FramePrefabController.FrameType.Destination:
			frameCache = frameTargetDestinationCache;
			break;
		case FramePrefabController.FrameType.Static:
			frameCache = frameTargetLocationCache;
			break;
		case FramePrefabController.FrameType.MiniMap_Friendly:
			frameCache = frameMinimapFrendlyCache;
			break;
		case FramePrefabController.FrameType.MiniMap_Hostile:
			frameCache = frameMinimapHostileCache;
			break;
		case FramePrefabController.FrameType.MiniMap_Object:
			frameCache = frameMinimapObjectCache;
			break;
		default:
			Debug.Log("FrameSystem.getTargetFrame - FrameType " + type + " not found");
			frameCache = frameTargetFrendlyCache;
			break;
		}
	}

	/// <summary>
	/// Select pools exist only for Friendly, Hostile, Destination and Static. The three MiniMap
	/// types yield null, and unknown types are logged and fall back to the friendly select pool.
	/// </summary>
	private void getSelectCache(FramePrefabController.FrameType type, out UICache<UISelectFrame> frameCache) {
		switch(type) {
		case FramePrefabController.FrameType.Friendly:
			frameCache = frameSelectFrendlyCache;
			break;
		case FramePrefabController.FrameType.Hostile:
			frameCache = frameSelectHostileCache;
			break;
		case FramePrefabController.FrameType.Destination:
			frameCache = frameSelectDestinationCache;
			break;
		case FramePrefabController.FrameType.Static:
			frameCache = frameSelectLocationCache;
			break;
		case FramePrefabController.FrameType.MiniMap_Friendly:
		case FramePrefabController.FrameType.MiniMap_Hostile:
		case FramePrefabController.FrameType.MiniMap_Object:
			frameCache = null;
			break;
		default:
			Debug.Log("FrameSystem.getSelectFrame - FrameType " + type + " not found");
			frameCache = frameSelectFrendlyCache;

			break;
		}

	}

	/// <summary>
	/// Reuses a pooled indicator when CachedObjectsCount is above zero; otherwise instantiates the
	/// indicator prefab under this object at the local origin and unit scale.
	/// </summary>
	public UIFrameIndicator getIndicator() {

		UIFrameIndicator indicator = frameIndicatorCache.CachedObjectsCount > 0
							? frameIndicatorCache.GetCachedObject() : null;

		if(indicator == null) {

			GameObject go = Instantiate(FramePrefabController.FramePrefabController.Instance.getPrefabIndicator()) as GameObject;
			go.transform.parent = this.transform;
			indicator = go.GetComponent<UIFrameIndicator>();
			
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
		} else {
			// removeIndicator deactivated the pooled indicator, so it and its children are
			// reactivated before reuse.
			indicator.gameObject.SetActiveRecursively(true);
		}
		return indicator;
	}

	/// <summary>
	/// Deactivates the indicator and its children, then pools it for getIndicator; null is ignored.
	/// </summary>
	public void removeIndicator(UIFrameIndicator indicator) {
		if(indicator == null) return;
		indicator.gameObject.SetActiveRecursively(false);
		frameIndicatorCache.AddObject(indicator);
	}

	/// <summary>
	/// Hides every tracked object that is currently visible and appends it to hiddenFrames, so
	/// ShowAll with the same list restores exactly those. Objects that were already hidden stay
	/// hidden. The list is only appended to, never cleared.
	/// </summary>
	public void HideAll(ref List<GameObject> hiddenFrames) {
		foreach (GameObject key in dicTrackedToFrame.Keys) {
			if (IsVisible(key)) {
				Hide(key);
				hiddenFrames.Add(key);
			}

		}
	}

	/// <summary>
	/// Objects no longer tracked are skipped by Show.
	/// </summary>
	public void ShowAll(List<GameObject> hiddenFrames) {
		foreach (GameObject key in hiddenFrames) {
			Show(key);
		}
	}

	/// <summary>
	/// Cleanup callback for the pools: calls Clear on each frame as its pool is emptied.
	/// </summary>
	private static void unloadFrameResources(UITargetFrame frame) {
		frame.Clear();

	}

		/// <summary>
		/// Empties every pool with its cleanup callback, then forgets all tracked objects.
		/// </summary>
		private void Clear() {

			frameTargetFrendlyCache.Clear(new UICache<UITargetFrame>.ClearObjectDelegate(unloadFrameResources));
			frameTargetHostileCache.Clear(new UICache<UITargetFrame>.ClearObjectDelegate(unloadFrameResources));
			frameTargetDestinationCache.Clear(new UICache<UITargetFrame>.ClearObjectDelegate(unloadFrameResources));
			frameTargetLocationCache.Clear(new UICache<UITargetFrame>.ClearObjectDelegate(unloadFrameResources));

		frameSelectFrendlyCache.Clear(new UICache<UISelectFrame>.ClearObjectDelegate(unloadFrameResources));
		frameSelectHostileCache.Clear(new UICache<UISelectFrame>.ClearObjectDelegate(unloadFrameResources));
		frameSelectDestinationCache.Clear(new UICache<UISelectFrame>.ClearObjectDelegate(unloadFrameResources));
		frameSelectLocationCache.Clear(new UICache<UISelectFrame>.ClearObjectDelegate(unloadFrameResources));

			frameMinimapFrendlyCache.Clear(new UICache<UITargetFrame>.ClearObjectDelegate(unloadFrameResources));
			frameMinimapHostileCache.Clear(new UICache<UITargetFrame>.ClearObjectDelegate(unloadFrameResources));
			frameMinimapObjectCache.Clear(new UICache<UITargetFrame>.ClearObjectDelegate(unloadFrameResources));

			// Pooled indicators are passed to Destroy as UIFrameIndicator components rather than
			// cleared like the frames.
			frameIndicatorCache.Clear(delegate(UIFrameIndicator x) { Destroy(x); });

			dicTrackedToFrame.Clear();

		}

		/// <summary>
		/// Resetting instance lets a later read of Instance build a new root, provided the UI
		/// camera exists.
		/// </summary>
		private void OnDestroy() {
			Clear();
			instance = null;
		}
}
