// Stands in for the NGUI library: UIDraggablePanel, which scrolls a clipping panel's contents by
// moving the panel and shifting its clip range the other way. Drags arrive through Press and Drag;
// there is no momentum: moves and restrictions take effect at once.
using UnityEngine;

public class UIDraggablePanel : IgnoreTimeScale
{
	public enum DragRestriction
	{
		None,
		OnlyHorizontal,
		OnlyVertical,
		Unrestricted,
	}

	public delegate void PanelNeedAlignHandler(UIDraggablePanel panel);

	public bool restrictWithinPanel = true;
	public Vector3 scale = Vector3.one;

	// Project extensions: the allowed drag directions, switches for scrolling and for scroll bar
	// updates, and an event raised when a drag ends so the contents can snap into place.
	public DragRestriction dragSide = DragRestriction.Unrestricted;
	public bool DisableScrolling = false;
	public bool DisableScrollBarsUpdate = false;
	public event PanelNeedAlignHandler OnPanelNeedAlign;

	Transform mTrans;
	UIPanel mPanel;
	Vector3 mStartPosition;
	Vector4 mStartClip;
	bool mPressed = false;

	public bool IsPressed { get { return mPressed; } }

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	public Bounds bounds { get { return NGUITools.CalculateRelativeWidgetBounds(mTrans, mTrans); } }

	// The view's size inside the clip range, softness left out.
	Vector2 ViewSize
	{
		get
		{
			Vector4 clip = panel.clipRange;
			Vector2 size = new Vector2(clip.z, clip.w);
			if (panel.clipping == UIDrawCall.Clipping.SoftClip) size -= panel.clipSoftness * 2f;
			return size;
		}
	}

	public bool shouldMoveHorizontally
	{
		get
		{
			if (dragSide == DragRestriction.OnlyVertical) return false;
			return bounds.size.x > ViewSize.x;
		}
	}

	public bool shouldMoveVertically
	{
		get
		{
			if (dragSide == DragRestriction.OnlyHorizontal) return false;
			return bounds.size.y > ViewSize.y;
		}
	}

	void Awake()
	{
		mTrans = transform;
		mStartPosition = mTrans.localPosition;
		mStartClip = panel.clipRange;
	}

	// Moves the contents by delta, keeping the clipped view where it is.
	public void MoveRelative(Vector3 delta)
	{
		mTrans.localPosition += delta;
		Vector4 clip = panel.clipRange;
		clip.x -= delta.x;
		clip.y -= delta.y;
		panel.clipRange = clip;
		UpdateCollisions();
	}

	// Back to where the contents started.
	public void ResetPosition()
	{
		MoveRelative(mStartPosition - mTrans.localPosition);
		Vector4 clip = panel.clipRange;
		clip.x = mStartClip.x;
		clip.y = mStartClip.y;
		panel.clipRange = clip;
	}

	// Moves the contents so that they do not leave the view; returns whether they moved.
	public bool RestrictWithinBounds(bool instant)
	{
		Bounds b = bounds;
		Vector4 clip = panel.clipRange;
		Vector2 view = ViewSize;
		Vector3 offset = Vector3.zero;
		float minX = clip.x - view.x * 0.5f, maxX = clip.x + view.x * 0.5f;
		float minY = clip.y - view.y * 0.5f, maxY = clip.y + view.y * 0.5f;
		if (dragSide != DragRestriction.OnlyVertical) offset.x = Constrain(b.min.x, b.max.x, minX, maxX, true);
		if (dragSide != DragRestriction.OnlyHorizontal) offset.y = Constrain(b.min.y, b.max.y, minY, maxY, false);
		if (offset.sqrMagnitude <= 0.001f) return false;
		MoveRelative(offset);
		return true;
	}

	// Shift that brings content [min, max] against the view [viewMin, viewMax]: content smaller than
	// the view stays at its start edge (left, or top), larger content may not leave a gap.
	static float Constrain(float min, float max, float viewMin, float viewMax, bool horizontal)
	{
		if (max - min <= viewMax - viewMin) return horizontal ? viewMin - min : viewMax - max;
		if (min > viewMin) return viewMin - min;
		if (max < viewMax) return viewMax - max;
		return 0f;
	}

	// Sets the axes that a drag moves along.
	public void Rescale(Vector3 newScale)
	{
		scale = newScale;
	}

	// Lets the tables among the contents trim their touch areas to the view.
	public void UpdateCollisions()
	{
		UITable[] tables = GetComponentsInChildren<UITable>();
		for (int i = 0; i < tables.Length; ++i) tables[i].UpdateCollisions();
	}

	// Moves the contents to the given local position on either axis (null: that axis stays).
	public void AdjustPanel(float? x, float? y, float speed)
	{
		Vector3 target = mTrans.localPosition;
		if (x.HasValue) target.x = x.Value;
		if (y.HasValue) target.y = y.Value;
		MoveRelative(target - mTrans.localPosition);
	}

	public void Press(bool pressed)
	{
		if (!enabled || !gameObject.active) return;
		mPressed = pressed;
		if (!pressed)
		{
			if (restrictWithinPanel) RestrictWithinBounds(false);
			if (OnPanelNeedAlign != null) OnPanelNeedAlign(this);
		}
	}

	public void Drag(Vector2 delta)
	{
		if (!enabled || !gameObject.active || DisableScrolling) return;
		Vector3 move = new Vector3(delta.x * scale.x, delta.y * scale.y, 0f);
		if (dragSide == DragRestriction.OnlyHorizontal) move.y = 0f;
		else if (dragSide == DragRestriction.OnlyVertical) move.x = 0f;
		if (move != Vector3.zero) MoveRelative(move);
	}
}
