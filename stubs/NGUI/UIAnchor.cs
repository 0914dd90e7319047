// Stands in for the NGUI library: UIAnchor, which keeps its object at a side or corner of the UI
// camera's view (or of a container widget).
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Camera uiCamera = null;
	public UIWidget widgetContainer = null;
	public Side side = Side.Center;
	public Vector2 relativeOffset = Vector2.zero;

	Transform mTrans;

	void Awake()
	{
		mTrans = transform;
	}

	void Start()
	{
		if (uiCamera == null)
		{
			UICamera cam = UICamera.FindCameraForLayer(gameObject.layer);
			if (cam != null) uiCamera = cam.cachedCamera;
		}
		Update();
	}

	// Project extension: anchors once, then stops following.
	public void UpdateAndDeactivate()
	{
		if (mTrans == null) Awake();
		Start();
		enabled = false;
	}

	void Update()
	{
		Vector2 anchor = AnchorPoint();
		anchor += relativeOffset;
		Vector3 pos;
		if (widgetContainer != null)
		{
			Vector2 offset = widgetContainer.pivotOffset;
			Vector2 size = widgetContainer.relativeSize;
			Vector3 local = new Vector3((offset.x + anchor.x) * size.x, (offset.y + anchor.y - 1f) * size.y, 0f);
			pos = widgetContainer.cachedTransform.TransformPoint(local);
		}
		else if (uiCamera != null)
		{
			pos = uiCamera.ViewportToWorldPoint(new Vector3(anchor.x, anchor.y, 0f));
		}
		else return;

		pos.z = mTrans.position.z;
		if (mTrans.position != pos) mTrans.position = pos;
	}

	// The side's point in 0..1 coordinates, left-bottom being (0, 0).
	Vector2 AnchorPoint()
	{
		float x = 0.5f, y = 0.5f;
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) x = 0f;
		else if (side == Side.TopRight || side == Side.Right || side == Side.BottomRight) x = 1f;
		if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) y = 0f;
		else if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) y = 1f;
		return new Vector2(x, y);
	}
}
