// Stands in for the NGUI library: UIWidget, the base of everything a panel shows. Nothing is drawn;
// the widget keeps its colour, depth, pivot and state and registers with the panel above it.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Material mMat;
	[SerializeField] protected Texture mTex;
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mDepth = 0;

	protected Transform mTrans;
	protected UIPanel mPanel;
	Transform mParent;
	protected bool mChanged = true;
	bool mVisible = true;
	bool mUpdateOnce = false;
	int mPhase = 0;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; mChanged = true; } }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; mChanged = true; } }
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; mChanged = true; } }
	}

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public virtual Material material
	{
		get { return mMat; }
		set
		{
			if (mMat != value)
			{
				mMat = value;
				mTex = null;
				mChanged = true;
			}
		}
	}

	public virtual Texture mainTexture
	{
		get
		{
			if (mTex == null && material != null) mTex = material.mainTexture;
			return mTex;
		}
		set
		{
			Material mat = material;
			mTex = value;
			if (mat != null) mat.mainTexture = value;
			mChanged = true;
		}
	}

	public UIPanel panel { get { if (mPanel == null) CreatePanel(); return mPanel; } }

	// Project extensions: a visibility switch, a display phase, and a one-off rebuild request honoured
	// even while the panel's updates are off.
	public bool Visible
	{
		get { return mVisible; }
		set { if (mVisible != value) { mVisible = value; mChanged = true; } }
	}

	public int Phase
	{
		get { return mPhase; }
		set { if (mPhase != value) { mPhase = value; mChanged = true; } }
	}

	public bool UpdateOnce
	{
		get { return mUpdateOnce; }
		set { mUpdateOnce = value; if (value) mChanged = true; }
	}

	public bool isChanged { get { return mChanged; } }

	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	public virtual void MarkAsChanged()
	{
		mChanged = true;
	}

	public void MarkAsChangedLite()
	{
		mChanged = true;
	}

	// Called by the panel once it has taken the change into account.
	public void ClearChanged()
	{
		mChanged = false;
		mUpdateOnce = false;
	}

	public void CreatePanel()
	{
		if (mPanel == null && enabled && gameObject.active)
		{
			mParent = cachedTransform.parent;
			mPanel = UIPanel.Find(cachedTransform);
			if (mPanel != null) mPanel.AddWidget(this);
		}
	}

	/// <summary>
	/// MakePixelPerfect here only rounds the position and the x and y scale and sets the z scale to
	/// 1; NGUI's UIWidget also shifts the position by half a unit when a rounded width or height is
	/// odd and the pivot is centred on that axis, which this stub does not do.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		cachedTransform.localPosition = pos;
		Vector3 scale = cachedTransform.localScale;
		cachedTransform.localScale = new Vector3(Mathf.Round(scale.x), Mathf.Round(scale.y), 1f);
	}

	public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
	}

	protected virtual void Awake()
	{
		mTrans = transform;
	}

	// A widget made before its panel, or moved under another one, joins the panel above it.
	void Update()
	{
		if (mPanel == null || mParent != cachedTransform.parent)
		{
			if (mPanel != null) mPanel.RemoveWidget(this);
			mPanel = null;
			CreatePanel();
		}
	}

	protected virtual void OnEnable()
	{
		mChanged = true;
		mPanel = null;
		CreatePanel();
	}

	protected virtual void OnDisable()
	{
		if (mPanel != null)
		{
			mPanel.RemoveWidget(this);
			mPanel = null;
		}
	}

	protected virtual void OnDestroy()
	{
		if (mPanel != null)
		{
			mPanel.RemoveWidget(this);
			mPanel = null;
		}
	}
}
