using UnityEngine;

/// <summary>
/// Animated by the state change clips of a UIComplexImageButton: the alphas of the new state
/// (the Contents sprites) and of the old state (the OldStates sprites) are applied by layer while
/// the button plays an animation. A negative value leaves the sprite untouched.
/// </summary>
[RequireComponent(typeof(UIComplexImageButton))]
[ExecuteInEditMode]
public class UIButtonAnimation : MonoBehaviour
{
	/// <summary>
	/// Number of layers that can be animated; sprites past it are left untouched.
	/// </summary>
	public const int LayersCount = 6;

	public float NewStateBackgroundAlpha = -1;
	public float NewStateOverlayAlpha = -1;
	public float OldStateBackgroundAlpha = -1;
	public float OldStateOverlayAlpha = -1;

	protected float[] newStatesAlpha = new float[LayersCount];
	protected float[] oldStatesAlpha = new float[LayersCount];

	private UIComplexImageButton button;

	/// <summary>
	/// Set by the button while it plays an animation.
	/// </summary>
	public bool Active { get; set; }

	private void Awake()
	{
		button = GetComponent<UIComplexImageButton>();
	}

	/// <summary>
	/// Setting -1 stops the animation from overriding any sprite alpha.
	/// </summary>
	public void Reset()
	{
		NewStateBackgroundAlpha = -1;
		NewStateOverlayAlpha = -1;
		OldStateBackgroundAlpha = -1;
		OldStateOverlayAlpha = -1;
	}

	/// <summary>
	/// Spreads the animated values over the layers: the background and overlay layers of the
	/// button; other layers stay untouched unless a derived animation fills them.
	/// </summary>
	protected virtual void fillStatesArrays()
	{
		for(int i = 0; i < LayersCount; i++)
		{
			newStatesAlpha[i] = -1;
			oldStatesAlpha[i] = -1;
		}

		newStatesAlpha[UIComplexImageButton.BackgroundSpriteIndex] = NewStateBackgroundAlpha;
		newStatesAlpha[UIComplexImageButton.OverlaySpriteIndex] = NewStateOverlayAlpha;
		oldStatesAlpha[UIComplexImageButton.BackgroundSpriteIndex] = OldStateBackgroundAlpha;
		oldStatesAlpha[UIComplexImageButton.OverlaySpriteIndex] = OldStateOverlayAlpha;
	}

	/// <summary>
	/// Applies the animated values while active. The button also calls this directly when its
	/// animation ends, so the final values are rendered.
	/// </summary>
	public void LateUpdate()
	{
		if(button == null || Active == false)
			return;

		fillStatesArrays();
		button.ForEachSprite(button.Contents, applyNewStateAlpha);
		button.ForEachSprite(button.OldStates, applyOldStateAlpha);
	}

	private void applyNewStateAlpha(UISprite sprite, int index)
	{
		if(index < LayersCount)
			setSpriteAlpha(sprite, newStatesAlpha[index]);
	}

	private void applyOldStateAlpha(UISprite sprite, int index)
	{
		if(index < LayersCount)
			setSpriteAlpha(sprite, oldStatesAlpha[index]);
	}

	private void setSpriteAlpha(UISprite sprite, float alpha)
	{
		if(alpha >= 0 && sprite.alpha != alpha)
			UITools.SetWidgetAlpha(sprite, alpha);
	}
}
