/*
 * Draws an NGUI slot button with an icon, name and value labels, a disabled overlay and a cooldown
 * fill. Awake stores the labels' and icon's starting colours, and the Disabled setter swaps
 * between those and the disabled colours. StartCooldown fills the overlay and stamps the UTC time.
 * Update then shrinks the fill over CooldownTime seconds until it hides the overlay. Presses and
 * clicks are ignored while the button is disabled or cooling down, and Update keeps the text icon
 * in step with the value label.
 */
using System;

using UnityEngine;

[AddComponentMenu("NGUI/Custom/Slot Button")]
[ExecuteInEditMode]
public class UISlotButton : UIImageButton
{
	// Inner states
	public UIFilledSprite Cooldown;
	public UISprite DisabledState;

	// Contents
	public UISprite Icon;
	public UISprite TextIcon;
	public UILabel NameLabel;
	public UILabel ValueLabel;

	// Additional states
	public Color DisabledTextColor;
	public Color DisabledIconColor;

	// Cooldown times
	public float CooldownTime { get; set; }

	// Disabled state
	public bool Disabled
	{
		get { return bDisabled; }
		set
		{
			bDisabled = value;

			if (DisabledState != null)
				NGUITools.SetActive(DisabledState.transform.gameObject, bDisabled);

			if (NameLabel != null)
				NameLabel.color = bDisabled ? DisabledTextColor : defaultNameLabelColor;

			if (ValueLabel != null)
				ValueLabel.color = bDisabled ? DisabledTextColor : defaultValueLabelColor;

			// Icon has no null check, unlike the labels, so it must be assigned before Disabled is
			// first set; Awake sets it, so a missing Icon throws there.
			Icon.color = bDisabled ? DisabledIconColor : defaultIconColor;
		}
	}

	// Data
	public string Name
	{
		get { return NameLabel != null ? NameLabel.text : string.Empty; }
		set { if (NameLabel != null) NameLabel.text = value; }
	}

	public string Value
	{
		get { return ValueLabel != null ? ValueLabel.text : string.Empty; }
		set { if (ValueLabel != null) ValueLabel.text = value; }
	}

	// User data
	public UnityEngine.Object UserData { get; set; }

	// Icon param
	public string IconSprite
	{
		get { return Icon.spriteName; }
		set { Icon.spriteName = value; }
	}

	public bool IsCooldown
	{
		get
		{
			// The cooldown lasts only while the Cooldown object is active; Update deactivates it
			// once the fill reaches zero.
			return 
					Cooldown && Cooldown.transform.gameObject.active;
		}
	}

	// Variables
	private string textIconSpriteName;

	// Inner states
	private Color defaultNameLabelColor;
	private Color defaultValueLabelColor;
	private Color defaultIconColor;

	// Disabled state
	private bool bDisabled = false;

	// Cooldown
	private DateTime cooldownActivationTime = DateTime.MinValue;

	public override bool CanBeClicked()
	{
		return !IsCooldown && !Disabled;
	}

	public void StartCooldown()
	{
		// A running cooldown is not restarted, and a slot whose icon shows the placeholder sprite
		// is treated as empty and gets none.
		if (IsCooldown || Cooldown == null || Disabled || Icon.spriteName.Equals("-= Placeholder =-"))
			return;

		// Set starting fill amount, start cooldown and pass it's matching time
		Cooldown.fillAmount = 1f;
		// Elapsed time comes from the system clock, so the cooldown runs regardless of
		// Time.timeScale.
		cooldownActivationTime = System.DateTime.UtcNow;
		NGUITools.SetActive(Cooldown.transform.gameObject, true);
	}

	public void ForcePressedState(bool bPressed)
	{
		OnPress(bPressed);
	}

	protected override void Awake()
	{
		base.Awake();

		// Remember standard color state
		if (NameLabel != null)
			defaultNameLabelColor = new Color(NameLabel.color.r, NameLabel.color.g, NameLabel.color.b, NameLabel.color.a);

		if (ValueLabel != null)
			defaultValueLabelColor = new Color(ValueLabel.color.r,ValueLabel.color.g,ValueLabel.color.b,ValueLabel.color.a);

		defaultIconColor = new Color(Icon.color.r, Icon.color.g, Icon.color.b, Icon.color.a);

		// Runs after the default colours are stored, so the labels and icon keep their authored
		// colours and the disabled overlay starts hidden.
		Disabled = false;

		// Turn off cooldown state
		if (Cooldown != null)
			NGUITools.SetActive(Cooldown.transform.gameObject, false);
	}

	protected override void Start()
	{
		base.Start();

		// The authored sprite name is saved before updateTextIcon can replace it with the
		// placeholder.
		textIconSpriteName = TextIcon != null ? TextIcon.spriteName : string.Empty;
		updateTextIcon();
	}

	private void OnPress(bool pressed)
	{
		if (target != null)
		{
			target.spriteName = pressed && !Disabled && !IsCooldown ? pressedSprite : normalSprite;
			target.MakePixelPerfect();
		}
	}

	public void Update()
	{
		// Process 'text icon'
		updateTextIcon();

		if (IsCooldown)
		{
			// Example: with CooldownTime 4 and 1 s elapsed, the fill is 1 - 1/4 = 0.75; at 4 s it
			// reads 0 and the overlay is hidden.
			float dt = (float)(System.DateTime.UtcNow.Subtract(cooldownActivationTime)).TotalSeconds;

			// Decrease cooldown
			Cooldown.fillAmount = 1f - dt / CooldownTime;

			// Stop cooldown
			if (Cooldown.fillAmount == 0f)
			{
				NGUITools.SetActive(Cooldown.transform.gameObject, false);
			}
		}
	}

	private void updateTextIcon()
	{
		// Skipped outside play mode, so edit-mode updates leave the sprite set in the editor.
		if (TextIcon != null && Application.isPlaying)
		{
			// The stored sprite shows only while the value label is missing or empty; a value such
			// as "12" switches it to the placeholder.
			TextIcon.spriteName =
					(!(ValueLabel != null && ValueLabel.text != string.Empty) && textIconSpriteName != string.Empty)
					? textIconSpriteName : "-= Placeholder =-";
		}
	}
}
