// Stands in for the NGUI library: UIRoot, the top of a UI hierarchy. It works out the UI's size in
// virtual pixels from the screen and scales itself so that one unit is one of those pixels.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize,
		FixedSizeOnMobiles,
		Flexible,
	}

	// Flexible scaling under the name that some callers give it: the manual size is the minimum
	// that always fits on screen.
	public static class Constrain
	{
		public const Scaling FixedMinimum = Scaling.Flexible;
	}

	static public List<UIRoot> list = new List<UIRoot>();

	// The root of the main UI: the first one made.
	static public UIRoot Root { get { return list.Count > 0 ? list[0] : null; } }

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualWidth = 2048;
	public int manualHeight = 1536;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	Transform mTrans;

	static float ScreenWidth { get { return Mathf.Max(1, Screen.width); } }
	static float ScreenHeight { get { return Mathf.Max(1, Screen.height); } }

	public int activeHeight
	{
		get
		{
			switch (scalingStyle)
			{
				case Scaling.FixedSize:
				case Scaling.FixedSizeOnMobiles:
					return manualHeight;
				case Scaling.Flexible:
					return Mathf.RoundToInt(ScreenHeight * FlexibleFactor);
				default:
					return Mathf.Clamp(Mathf.RoundToInt(ScreenHeight), minimumHeight, maximumHeight);
			}
		}
	}

	public int activeWidth
	{
		get
		{
			if (scalingStyle == Scaling.Flexible) return Mathf.RoundToInt(ScreenWidth * FlexibleFactor);
			return Mathf.RoundToInt(activeHeight * ScreenWidth / ScreenHeight);
		}
	}

	// Units per screen pixel that make the manual width and height both fit.
	float FlexibleFactor { get { return Mathf.Max(manualWidth / ScreenWidth, manualHeight / ScreenHeight); } }

	void Awake()
	{
		mTrans = transform;
		list.Add(this);
	}

	void OnDestroy()
	{
		list.Remove(this);
	}

	void Update()
	{
		float size = 2f / Mathf.Max(1, activeHeight);
		Vector3 scale = mTrans.localScale;
		if (scale.x != size || scale.y != size || scale.z != size) mTrans.localScale = new Vector3(size, size, size);
	}
}
