// Stands in for the NGUI library: UITable, which lays its children out in rows and columns, each
// column as wide and each row as tall as its largest child. This version also reports the table's
// size and how far it can scroll inside a clipping panel.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Direction
	{
		Down,
		Up,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool sorted = false;
	public bool hideInactive = true;
	public bool repositionNow = false;
	public OnReposition onReposition;

	// Project extensions: a fixed number of rows (0: rows follow from columns), right-to-left
	// placement, an offset applied when scrolling to a position, keeping the children's heights,
	// and children the layout leaves alone.
	public int rows = 0;
	public bool ReverseDirection = false;
	public float tweakingOffset = 0f;
	public bool DisableHeightReposition = false;
	public List<Transform> ExceptionsList = new List<Transform>();

	Transform mTrans;
	bool mStarted = false;
	int mColumnsPerRow = 0;
	Vector2 mTableSize = Vector2.zero;
	Vector2 mScrollingSize = Vector2.zero;
	List<Transform> mChildren = new List<Transform>();

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	// Children in each row after the last layout.
	public int columnsPerRow { get { return mColumnsPerRow; } }

	// Width and height of the laid-out content, padding included.
	public Vector2 TableSize { get { return mTableSize; } }

	// How much larger the content is than the clipping panel's view (0 where it fits).
	public Vector2 ScrollingSize { get { return mScrollingSize; } }

	public List<Transform> children
	{
		get
		{
			mChildren.Clear();
			Transform t = cachedTransform;
			for (int i = 0; i < t.childCount; ++i)
			{
				Transform child = t.GetChild(i);
				if (child == null || ExceptionsList.Contains(child)) continue;
				if (hideInactive && !child.gameObject.active) continue;
				mChildren.Add(child);
			}
			if (sorted)
			{
				// Stable, so children with equal names keep their sibling order.
				List<Transform> ordered = new List<Transform>(mChildren);
				ordered.Sort((a, b) =>
				{
					int cmp = string.CompareOrdinal(a.name, b.name);
					return cmp != 0 ? cmp : mChildren.IndexOf(a).CompareTo(mChildren.IndexOf(b));
				});
				mChildren = ordered;
			}
			return mChildren;
		}
	}

	public virtual int Items { get { return children.Count; } }

	public virtual Vector2 ItemSize
	{
		get
		{
			List<Transform> list = children;
			if (list.Count == 0) return Vector2.zero;
			Vector3 size = calculateBounds(list[0]).size;
			return new Vector2(size.x, size.y);
		}
	}

	// How many items fit in the clipping panel's view along the table's run.
	public virtual int VisibleItems
	{
		get
		{
			UIPanel panel = UIPanel.Find(cachedTransform);
			Vector2 item = ItemSize;
			if (panel == null || panel.clipping == UIDrawCall.Clipping.None) return Items;
			bool horizontal = columns <= 0 || columns >= Items;
			float view = horizontal ? panel.clipRange.z : panel.clipRange.w;
			float step = horizontal ? item.x + padding.x * 2f : item.y + padding.y * 2f;
			return (step > 0f) ? Mathf.FloorToInt(view / step) : Items;
		}
	}

	// Called when the touch areas of the items may need trimming to the view; the base has none.
	public virtual void UpdateCollisions()
	{
	}

	protected virtual void Awake()
	{
		mTrans = transform;
	}

	protected virtual void Start()
	{
		mStarted = true;
		Reposition();
	}

	void LateUpdate()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// Bounds of a child's widgets in the table's units, relative to the child's position.
	protected virtual Bounds calculateBounds(Transform t)
	{
		Bounds b = NGUITools.CalculateRelativeWidgetBounds(t, t);
		Vector3 scale = t.localScale;
		b.min = Vector3.Scale(b.min, scale);
		b.max = Vector3.Scale(b.max, scale);
		return b;
	}

	public void Reposition()
	{
		if (mStarted) ForceReposition();
		else repositionNow = true;
	}

	// Lays the children out now, whether or not the table has started.
	public void ForceReposition()
	{
		List<Transform> list = children;
		int count = list.Count;
		int perRow = (rows > 0) ? Mathf.Max(1, Mathf.CeilToInt(count / (float)rows)) : ((columns > 0) ? columns : Mathf.Max(1, count));
		mColumnsPerRow = perRow;
		int rowCount = (count + perRow - 1) / perRow;

		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[perRow];
		float[] rowHeight = new float[Mathf.Max(1, rowCount)];
		for (int i = 0; i < count; ++i)
		{
			bounds[i] = calculateBounds(list[i]);
			colWidth[i % perRow] = Mathf.Max(colWidth[i % perRow], bounds[i].size.x);
			rowHeight[i / perRow] = Mathf.Max(rowHeight[i / perRow], bounds[i].size.y);
		}

		float[] colStart = new float[perRow];
		float width = 0f;
		for (int c = 0; c < perRow; ++c)
		{
			colStart[c] = width + padding.x;
			width += colWidth[c] + padding.x * 2f;
		}
		float[] rowStart = new float[rowHeight.Length];
		float height = 0f;
		for (int r = 0; r < rowCount; ++r)
		{
			rowStart[r] = height + padding.y;
			height += rowHeight[r] + padding.y * 2f;
		}

		for (int i = 0; i < count; ++i)
		{
			Transform t = list[i];
			Bounds b = bounds[i];
			int c = i % perRow, r = i / perRow;
			Vector3 pos = t.localPosition;
			pos.x = ReverseDirection ? -colStart[c] - b.max.x : colStart[c] - b.min.x;
			if (!DisableHeightReposition)
				pos.y = (direction == Direction.Down) ? -rowStart[r] - b.max.y : rowStart[r] - b.min.y;
			t.localPosition = pos;
		}

		mTableSize = (count > 0) ? new Vector2(width, height) : Vector2.zero;
		mScrollingSize = Vector2.zero;
		UIPanel panel = UIPanel.Find(cachedTransform);
		if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
		{
			mScrollingSize.x = Mathf.Max(0f, mTableSize.x - panel.clipRange.z);
			mScrollingSize.y = Mathf.Max(0f, mTableSize.y - panel.clipRange.w);
		}
		if (onReposition != null) onReposition();
	}

	// Moves the table to x and its children so that the content's middle is at the table's origin.
	public void CenterHorizontally(float x, bool round = false)
	{
		float half = mTableSize.x * 0.5f;
		if (round) half = Mathf.Round(half);
		float shift = ReverseDirection ? half : -half;
		List<Transform> list = children;
		for (int i = 0; i < list.Count; ++i)
		{
			Vector3 pos = list[i].localPosition;
			pos.x += shift;
			list[i].localPosition = pos;
		}
		Vector3 p = cachedTransform.localPosition;
		p.x = round ? Mathf.Round(x) : x;
		cachedTransform.localPosition = p;
	}
}
