// Stands in for the NGUI library: NGUITools, helpers for building and arranging UI objects.
using UnityEngine;

static public class NGUITools
{
	static AudioListener mListener;

	static public float soundVolume = 1f;

	static public AudioSource PlaySound(AudioClip clip, float volume, float pitch)
	{
		// Only soundVolume is tested here, so a near-zero volume argument still plays; NGUI
		// multiplies volume by soundVolume and tests that product against 0.01.
		if (clip == null || soundVolume <= 0.01f) return null;
		if (mListener == null)
		{
			mListener = Object.FindObjectOfType(typeof(AudioListener)) as AudioListener;
			// With no AudioListener in the scene, this returns null and plays nothing; NGUI
			// instead adds a listener to a camera and plays through it.
			if (mListener == null) return null;
		}
		AudioSource source = mListener.GetComponent<AudioSource>();
		if (source == null) source = mListener.gameObject.AddComponent<AudioSource>();
		source.pitch = pitch;
		source.PlayOneShot(clip, volume * soundVolume);
		return source;
	}

	// "RRGGBB" of a colour, for [RRGGBB] text colour codes.
	static public string EncodeColor(Color c)
	{
		int r = Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255f);
		int g = Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255f);
		int b = Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255f);
		return ((r << 16) | (g << 8) | b).ToString("X6");
	}

	static public GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null) Attach(go, parent);
		return go;
	}

	// Puts an existing object under a new parent as AddChild places a new one.
	static public void ReParent(GameObject go, GameObject parent)
	{
		if (go != null) Attach(go, parent);
	}

	static void Attach(GameObject go, GameObject parent)
	{
		if (parent == null) return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	// A box collider around the widgets of go, made if missing.
	static public BoxCollider AddWidgetCollider(GameObject go)
	{
		if (go == null) return null;
		Collider col = go.GetComponent<Collider>();
		BoxCollider box = col as BoxCollider;
		if (box == null)
		{
			if (col != null) Object.DestroyImmediate(col);
			box = go.AddComponent<BoxCollider>();
		}
		Bounds b = CalculateRelativeWidgetBounds(go.transform, go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}

	// Bounds of all widgets under content, in the local space of relativeTo.
	static public Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
		bool first = true;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		for (int i = 0; i < widgets.Length; ++i)
		{
			UIWidget w = widgets[i];
			Vector2 size = w.relativeSize;
			Vector2 offset = w.pivotOffset;
			float x0 = offset.x * size.x, x1 = (offset.x + 1f) * size.x;
			float y0 = (offset.y - 1f) * size.y, y1 = offset.y * size.y;
			Vector3 a = relativeTo.InverseTransformPoint(w.cachedTransform.TransformPoint(new Vector3(x0, y0, 0f)));
			Vector3 c = relativeTo.InverseTransformPoint(w.cachedTransform.TransformPoint(new Vector3(x1, y1, 0f)));
			if (first) { b = new Bounds(a, Vector3.zero); first = false; }
			else b.Encapsulate(a);
			b.Encapsulate(c);
		}
		return b;
	}

	static public void MakePixelPerfect(Transform t)
	{
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null) w.MakePixelPerfect();
		for (int i = 0, imax = t.childCount; i < imax; ++i) MakePixelPerfect(t.GetChild(i));
	}

	static public void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActiveRecursively(state);
	}
}
