// Stands in for the NGUI library: UIFilledSprite, a sprite shown up to a fill amount (0 to 1).
using UnityEngine;

public class UIFilledSprite : UISprite, IFilledSprite
{
	public enum FillDirection
	{
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360,
	}

	/// <summary>
	/// Nothing here reads these fields to clip the drawn geometry, as NGUI's OnFill does.
	/// </summary>
	[SerializeField] FillDirection mFillDirection = FillDirection.Radial360;
	[SerializeField] float mFillAmount = 1f;
	[SerializeField] bool mInvert = false;

	public FillDirection fillDirection
	{
		get { return mFillDirection; }
		set { if (mFillDirection != value) { mFillDirection = value; MarkAsChanged(); } }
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

	public float localScaleX { get { return cachedTransform.localScale.x; } }
}
