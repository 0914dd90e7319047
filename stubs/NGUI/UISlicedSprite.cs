// Stands in for the NGUI library: UISlicedSprite, a nine-sliced sprite; this version can also be
// partly filled along its width (fillAmount), like a filled sprite.
using UnityEngine;

public class UISlicedSprite : UISprite, IFilledSprite
{
	[SerializeField] bool mFillCenter = true;
	[SerializeField] float mFillAmount = 1f;
	[SerializeField] bool mInvert = false;
	[SerializeField] UIFilledSprite.FillDirection mFillDirection = UIFilledSprite.FillDirection.Horizontal;

	public bool fillCenter
	{
		get { return mFillCenter; }
		set { if (mFillCenter != value) { mFillCenter = value; MarkAsChanged(); } }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); } }
	}

	public bool invert
	{
		get { return mInvert; }
		set { if (mInvert != value) { mInvert = value; MarkAsChanged(); } }
	}

	public UIFilledSprite.FillDirection fillDirection
	{
		get { return mFillDirection; }
		set { if (mFillDirection != value) { mFillDirection = value; MarkAsChanged(); } }
	}

	public float localScaleX { get { return cachedTransform.localScale.x; } }
}
