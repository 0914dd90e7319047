// Stands in for the NGUI library: UICamera, which sends touch and mouse events to the objects under
// them. There is no input or ray casting here: an event reaches an object through Notify (or Click),
// which calls the object's registered listener, tells the global listeners and sends the message
// (OnClick, OnPress, OnDrag, ...) to the object's components, as NGUI does.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum EventType
	{
		ON_PRESS,
		ON_CLICK,
		ON_DOUBLE_CLICK,
		ON_DRAG,
		ON_DROP,
		ON_HOVER,
		ON_SELECT,
		DND_CANCEL,
	}

	public enum RawEventType
	{
		OnDown,
		OnUp,
		OnMove,
	}

	public class RawInputEvent
	{
		public RawEventType type;
		public Vector2 position;
		public Vector2 delta;
	}

	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public float clickTime = 0f;
	}

	// data: true/false for a press, the drag delta for a drag, the dragged object for a drop.
	public delegate void EventsDelegate(EventType eventType, object data);

	// data: the object the event reached (null for empty space); param: as data above.
	public delegate void GlobalEventDelegate(EventType eventType, object data, object param);

	static public List<UICamera> list = new List<UICamera>();
	static public MouseOrTouch currentTouch = null;
	static public GameObject hoveredObject;
	static public Vector2 lastTouchPosition = Vector2.zero;
	static public UICamera current = null;

	static Dictionary<GameObject, EventsDelegate> mListeners = new Dictionary<GameObject, EventsDelegate>();
	static GlobalEventDelegate mGlobalListeners;

	public bool allowMultiTouch = true;

	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	static public Camera mainCamera { get { return list.Count > 0 ? list[0].cachedCamera : null; } }

	static public bool AllowMultiTouch { get { return list.Count > 0 && list[0].allowMultiTouch; } }

	static public UICamera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < list.Count; ++i)
		{
			Camera cam = list[i].cachedCamera;
			if (cam != null && (cam.cullingMask & mask) != 0) return list[i];
		}
		return null;
	}

	static public UICamera FindActiveCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < list.Count; ++i)
		{
			UICamera uic = list[i];
			Camera cam = uic.cachedCamera;
			if (uic.enabled && uic.gameObject.active && cam != null && (cam.cullingMask & mask) != 0) return uic;
		}
		return null;
	}

	static public bool IsHighlighted(GameObject go)
	{
		return go != null && hoveredObject == go;
	}

	static public void AddEventsListener(GameObject go, EventsDelegate callback)
	{
		if (go == null) return;
		EventsDelegate existing;
		mListeners.TryGetValue(go, out existing);
		mListeners[go] = existing + callback;
	}

	static public void RemoveEventsListener(GameObject go)
	{
		if (go != null) mListeners.Remove(go);
	}

	static public void AddGlobalEventsListener(GlobalEventDelegate callback)
	{
		mGlobalListeners += callback;
	}

	static public void RemoveGlobalEventsListener(GlobalEventDelegate callback)
	{
		mGlobalListeners -= callback;
	}

	static public void BroadcastGlobalEvent(EventType eventType, object data = null, object param = null)
	{
		if (mGlobalListeners != null) mGlobalListeners(eventType, data, param);
	}

	static bool ToEventType(string funcName, out EventType type)
	{
		switch (funcName)
		{
			case "OnPress": type = EventType.ON_PRESS; return true;
			case "OnClick": type = EventType.ON_CLICK; return true;
			case "OnDoubleClick": type = EventType.ON_DOUBLE_CLICK; return true;
			case "OnDrag": type = EventType.ON_DRAG; return true;
			case "OnDrop": type = EventType.ON_DROP; return true;
			case "OnHover": type = EventType.ON_HOVER; return true;
			case "OnSelect": type = EventType.ON_SELECT; return true;
		}
		type = EventType.ON_CLICK;
		return false;
	}

	// Sends one event to go (null: nothing was hit, only the global listeners hear of it).
	static public void Notify(GameObject go, string funcName, object obj)
	{
		EventType type;
		if (ToEventType(funcName, out type))
		{
			if (type == EventType.ON_HOVER) hoveredObject = ((bool)obj) ? go : (hoveredObject == go ? null : hoveredObject);
			EventsDelegate callback;
			if (go != null && mListeners.TryGetValue(go, out callback) && callback != null) callback(type, obj);
			BroadcastGlobalEvent(type, go, obj);
		}
		if (go != null) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// A whole tap on go: press, release, click.
	static public void Click(GameObject go)
	{
		currentTouch = new MouseOrTouch();
		currentTouch.current = go;
		currentTouch.pressed = go;
		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		currentTouch.clickTime = Time.realtimeSinceStartup;
		Notify(go, "OnClick", null);
		currentTouch = null;
	}

	void Awake()
	{
		list.Add(this);
		if (current == null) current = this;
	}

	void OnDestroy()
	{
		list.Remove(this);
		if (current == this) current = list.Count > 0 ? list[0] : null;
	}
}
