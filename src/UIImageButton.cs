/*
 * Drives a UISprite's sprite name from button state. Hover and press events switch between the
 * hover, pressed and normal sprites, but only while the button is clickable and enabled. Setting
 * Clickable shows the normal or disabled sprite, and each of these switches resizes the sprite
 * with MakePixelPerfect.
 */
using UnityEngine;

/// <summary>
/// Very simple and more optimal version of the UI Button script.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Image Button")]
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	private bool bClickable = true;
	
	
	public bool Clickable {
		get {
			return bClickable;
		}
		set {
			bClickable = value;
			if (target != null) {
				// A disabled sprite counts only when it is set to something other than empty or
				// the placeholder text.
				bool usesDisabledSprite = disabledSprite != string.Empty &&
					disabledSprite != "-= Placeholder =-";
				// If Clickable is false and there is no usable disabled sprite, the normal sprite
				// is shown.
				target.spriteName = bClickable || usesDisabledSprite == false ?
					normalSprite : disabledSprite;
				target.MakePixelPerfect();
			}
		}
	}
	public virtual bool CanBeClicked() {
		return Clickable;
	}
	
	void OnEnable ()
	{
		if (target != null)
		{
			target.spriteName = UICamera.IsHighlighted(gameObject) ? hoverSprite : normalSprite;
		}
	}
	
	protected virtual void Awake ()
	{
		Clickable = true;
	}
	
	protected virtual void Start ()
	{
		if (target == null)
		{
			// When no target was assigned, the first UISprite among the children is used.
			target = GetComponentInChildren<UISprite>();
		}
	}

	// Hover state logic
	protected virtual void OnHover (bool isOver)
	{
		if (target != null && Clickable && enabled)
		{
			target.spriteName = isOver ? hoverSprite : normalSprite;
			target.MakePixelPerfect();
		}
	}

	// Press state logic
	void OnPress (bool pressed)
	{
		if (target != null && Clickable && enabled)
		{
			target.spriteName = pressed ? pressedSprite : normalSprite;
			target.MakePixelPerfect();
		}
	}
}
