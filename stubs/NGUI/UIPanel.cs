// Stands in for the NGUI library: UIPanel, which collects the widgets below it and batches them into
// draw calls by material. Nothing is drawn: an update only groups the changed widgets and clears
// their change flags.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	// The clipping modes under the panel's own name; they are UIDrawCall's.
	public static class ClippingMethod
	{
		public const UIDrawCall.Clipping None = UIDrawCall.Clipping.None;
		public const UIDrawCall.Clipping HardClip = UIDrawCall.Clipping.HardClip;
		public const UIDrawCall.Clipping AlphaClip = UIDrawCall.Clipping.AlphaClip;
		public const UIDrawCall.Clipping SoftClip = UIDrawCall.Clipping.SoftClip;
	}

	// Project extensions: the global menu's panel, and a panel that alone may update while set.
	static public UIPanel GlobalMenuPanel;
	static public UIPanel SingleAllowedPanel;

	public float alpha = 1f;
	public bool DisableUpdates = false;

	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);

	BetterList<UIWidget> mWidgets = new BetterList<UIWidget>();
	BetterList<UIDrawCall> mDrawCalls = new BetterList<UIDrawCall>();
	Transform mTrans;
	bool mRebuild = true;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public BetterList<UIWidget> widgets { get { return mWidgets; } }

	public BetterList<UIDrawCall> drawCalls { get { return mDrawCalls; } }

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { if (mClipping != value) { mClipping = value; mRebuild = true; UpdateDrawcallsMaterials(); } }
	}

	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { if (mClipRange != value) { mClipRange = value; UpdateDrawCallClipping(); } }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { if (mClipSoftness != value) { mClipSoftness = value; UpdateDrawCallClipping(); } }
	}

	static public UIPanel Find(Transform trans)
	{
		while (trans != null)
		{
			UIPanel panel = trans.GetComponent<UIPanel>();
			if (panel != null) return panel;
			trans = trans.parent;
		}
		return null;
	}

	public void AddWidget(UIWidget w)
	{
		if (w != null && !mWidgets.Contains(w))
		{
			mWidgets.Add(w);
			mRebuild = true;
		}
	}

	public void RemoveWidget(UIWidget w)
	{
		if (w != null && mWidgets.Remove(w)) mRebuild = true;
	}

	// Refreshes every draw call's clipped material from its shared one.
	public void UpdateDrawcallsMaterials()
	{
		for (int i = 0; i < mDrawCalls.size; ++i)
		{
			mDrawCalls.buffer[i].clipping = mClipping;
			mDrawCalls.buffer[i].UpdateMaterials();
		}
	}

	// Updates every widget now, even while updates are off.
	public void ForceNodesUpdate()
	{
		Refresh(true);
	}

	UIDrawCall GetDrawCall(Material mat)
	{
		for (int i = 0; i < mDrawCalls.size; ++i)
			if (mDrawCalls.buffer[i].material == mat) return mDrawCalls.buffer[i];
		GameObject go = new GameObject("_UIDrawCall [" + mat.name + "]");
		go.layer = gameObject.layer;
		UIDrawCall dc = go.AddComponent<UIDrawCall>();
		dc.clipping = mClipping;
		dc.material = mat;
		mDrawCalls.Add(dc);
		UpdateDrawCallClipping();
		return dc;
	}

	void UpdateDrawCallClipping()
	{
		for (int i = 0; i < mDrawCalls.size; ++i)
		{
			UIDrawCall dc = mDrawCalls.buffer[i];
			dc.clipRange = mClipRange;
			dc.clipSoftness = mClipSoftness;
		}
	}

	// Groups the widgets to update by material; onlyOnce limits it to those that asked for one update.
	void Refresh(bool all, bool onlyOnce = false)
	{
		for (int i = 0; i < mWidgets.size; ++i)
		{
			UIWidget w = mWidgets.buffer[i];
			if (w == null || !(all || (onlyOnce ? w.UpdateOnce : w.isChanged))) continue;
			Material mat = w.material;
			if (mat != null) GetDrawCall(mat).depth = w.depth;
			w.ClearChanged();
		}
		if (all) RemoveUnusedDrawCalls();
		if (!onlyOnce) mRebuild = false;
	}

	void RemoveUnusedDrawCalls()
	{
		for (int i = mDrawCalls.size - 1; i >= 0; --i)
		{
			UIDrawCall dc = mDrawCalls.buffer[i];
			bool used = false;
			for (int j = 0; j < mWidgets.size && !used && dc != null; ++j)
				used = mWidgets.buffer[j] != null && mWidgets.buffer[j].material == dc.material;
			if (used) continue;
			mDrawCalls.RemoveAt(i);
			if (dc != null) Destroy(dc.gameObject);
		}
	}

	void LateUpdate()
	{
		// While updates are off, only widgets that asked for one update get it.
		bool allowed = !DisableUpdates && (SingleAllowedPanel == null || SingleAllowedPanel == this);
		Refresh(allowed && mRebuild, !allowed);
	}

	void OnDestroy()
	{
		for (int i = 0; i < mDrawCalls.size; ++i)
			if (mDrawCalls.buffer[i] != null) Destroy(mDrawCalls.buffer[i].gameObject);
		mDrawCalls.Clear();
		if (GlobalMenuPanel == this) GlobalMenuPanel = null;
		if (SingleAllowedPanel == this) SingleAllowedPanel = null;
	}
}
