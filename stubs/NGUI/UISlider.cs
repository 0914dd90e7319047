// Stands in for the NGUI library: UISlider, a value from 0 to 1 shown by the foreground's fill (or
// scale) and a thumb. Drags move the value by the dragged distance over the slider's length.
using UnityEngine;

public class UISlider : IgnoreTimeScale
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnValueChange(float val);

	static public UISlider current;

	public Transform foreground;
	public Transform thumb;
	public Direction direction = Direction.Horizontal;
	public float rawValue = 1f;
	public int numberOfSteps = 0;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public OnValueChange onValueChange;
	public Vector2 fullSize = Vector2.zero;

	protected UIWidget mFGWidget;
	protected IFilledSprite mFGFilled;
	protected Transform mFGTrans;
	protected bool mInitDone = false;

	public float sliderValue
	{
		get { return rawValue; }
		set { Set(value, false); }
	}

	// Initialisation waits for Start or the first Set, when the fields have been assigned.
	protected virtual void Awake()
	{
		mInitDone = false;
	}

	protected virtual void Init()
	{
		mInitDone = true;
		if (foreground != null)
		{
			mFGTrans = foreground;
			mFGWidget = foreground.GetComponent<UIWidget>();
			mFGFilled = mFGWidget as IFilledSprite;
			if (fullSize == Vector2.zero) fullSize = foreground.localScale;
		}
	}

	protected virtual void Start()
	{
		if (!mInitDone) Init();
		Set(rawValue, true);
	}

	protected virtual void Set(float input, bool force)
	{
		if (!mInitDone) Init();
		float val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;
		if (numberOfSteps > 1) val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
		if (!force && rawValue == val) return;
		rawValue = val;

		bool horizontal = direction == Direction.Horizontal;
		if (mFGTrans != null)
		{
			if (mFGFilled != null)
			{
				mFGFilled.fillAmount = val;
			}
			else
			{
				Vector3 scale = mFGTrans.localScale;
				if (horizontal) scale.x = fullSize.x * val;
				else scale.y = fullSize.y * val;
				mFGTrans.localScale = scale;
			}
		}
		if (thumb != null)
		{
			Vector3 pos = thumb.localPosition;
			Vector3 origin = (mFGTrans != null) ? mFGTrans.localPosition : Vector3.zero;
			if (horizontal) pos.x = origin.x + fullSize.x * val;
			else pos.y = origin.y + fullSize.y * val;
			thumb.localPosition = pos;
		}

		current = this;
		if (onValueChange != null) onValueChange(val);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, val, SendMessageOptions.DontRequireReceiver);
		current = null;
	}

	// The value asked for by the user's touch (0 to 1).
	protected virtual void updateSlider(float input)
	{
		Set(input, false);
	}

	void OnDrag(Vector2 delta)
	{
		if (!enabled) return;
		float length = (direction == Direction.Horizontal) ? fullSize.x : fullSize.y;
		if (length > 0f) updateSlider(rawValue + ((direction == Direction.Horizontal) ? delta.x : delta.y) / length);
	}
}
