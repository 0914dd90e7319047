// Stands in for the NGUI library: UIScrollBar, a bar whose foreground sprite shows the visible part
// (barSize, 0 to 1) and the scroll position (scrollValue, 0 to 1) along its background sprite.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnScrollBarChange(UIScrollBar sb);

	public UISprite background;
	public UISprite foreground;
	public Direction direction = Direction.Horizontal;
	public bool inverted = false;
	public OnScrollBarChange onChange;

	[SerializeField] float mScroll = 0f;
	[SerializeField] float mSize = 1f;
	Transform mTrans;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mScroll != v)
			{
				mScroll = v;
				UpdateBar();
				if (onChange != null) onChange(this);
			}
		}
	}

	public float barSize
	{
		get { return mSize; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mSize != v)
			{
				mSize = v;
				UpdateBar();
				if (onChange != null) onChange(this);
			}
		}
	}

	public float alpha
	{
		get
		{
			if (foreground != null) return foreground.alpha;
			return (background != null) ? background.alpha : 0f;
		}
		set
		{
			if (foreground != null) foreground.alpha = value;
			if (background != null) background.alpha = value;
		}
	}

	// Sizes the foreground to barSize of the background and moves it along by scrollValue.
	public void UpdateBar()
	{
		if (background == null || foreground == null) return;
		Transform bg = background.cachedTransform, fg = foreground.cachedTransform;
		Vector3 scale = fg.localScale, pos = fg.localPosition;
		float value = inverted ? 1f - mScroll : mScroll;
		if (direction == Direction.Horizontal)
		{
			scale.x = bg.localScale.x * mSize;
			pos.x = bg.localPosition.x + (bg.localScale.x - scale.x) * value;
		}
		else
		{
			scale.y = bg.localScale.y * mSize;
			pos.y = bg.localPosition.y - (bg.localScale.y - scale.y) * value;
		}
		fg.localScale = scale;
		fg.localPosition = pos;
	}

	void Start()
	{
		UpdateBar();
	}
}
