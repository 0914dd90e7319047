/*
 * A checked image button with a fill sprite used as a cooldown overlay. While the fill is above
 * zero, clicks and presses are swallowed unless IgnoreCooldown is set. StartCooldown sets the fill
 * to 1 and stamps the current UTC time. When AutoFillAmount is on, Update lowers the fill linearly
 * over CooldownTime seconds from that stamp. Each visible frame also picks the ValueIcon sprite:
 * ValueIconSprite when label 0 is empty, or the sprite captured in Awake otherwise.
 */
using UnityEngine;
using System;

public class UICooldownImageButton : UICheckedImageButton
{
    /// <summary>
    /// The new modifier hides an inherited member of the same name with this fill sprite.
    /// </summary>
    new public UIFilledSprite Cooldown;
    public UISprite Icon;
    public UISprite ValueIcon;

    /// <summary>
    /// The ValueIcon sprite found at Awake, restored whenever label 0 has text or ValueIconSprite
    /// is empty.
    /// </summary>
    private string dummyValueIcon;

    /// <summary>
    /// Stays at MinValue until StartCooldown runs, and is only read while a cooldown is active.
    /// </summary>
    private DateTime cooldownActivationTime = DateTime.MinValue;

    public string ValueIconSprite { get; set; }
    public float CooldownTime { get; set; }
    public bool AutoFillAmount { get; set; }

    public bool IgnoreCooldown { get;set; }

    public float FillAmount
    {
        get
        {
            return Cooldown != null ? Cooldown.fillAmount : 0.0f;
        }
        set
        {
            if (Cooldown != null)
            {
                Cooldown.fillAmount = value;
            }
        }
    }

    public bool IsCooldown
    {
        get
        {
            return Cooldown != null && Cooldown.fillAmount > 0;
        }
    }

    public void StartCooldown()
    { 
        // Does nothing if a cooldown is running, there is no Cooldown sprite, the button is
        // disabled, or the icon shows the placeholder. Icon must be set for this check.
        if (IsCooldown || !Cooldown || Disabled || Icon.spriteName.Equals("-= Placeholder =-")) 
        {
            return;
        }

        Cooldown.fillAmount = 1.0f;
        cooldownActivationTime = DateTime.UtcNow;
    }

    #region UI Events

    public override void OnClickCallback()
    {
        if (!IsCooldown || IgnoreCooldown)
        {
            base.OnClickCallback();
        }
    }

    public override void OnPressCallback(bool bPressed)
    {
        if (!IsCooldown || IgnoreCooldown)
        {
            base.OnPressCallback(bPressed);
        }
    }

    #endregion UI Events

    public override void Awake()
    {
        base.Awake();
        if (ValueIcon != null)
        {
            dummyValueIcon = ValueIcon.spriteName;
        }
        if (Cooldown != null)
        {
            // Starts with an empty fill, so IsCooldown is false and input is accepted from the
            // start.
            Cooldown.fillAmount = 0.0f;
        }
    }

    private void Start()
    {
        // Runs once before the first Update, so the value icon is correct even if the button
        // starts hidden.
        updateValueIcon();
    }

    public override void Update()
    {
        base.Update();

        // While hidden, neither the icon nor the fill updates. Because the fill is computed from
        // the timestamp, it catches up when the button becomes visible.
        if (!Visible)
        {
            return;
        }

        updateValueIcon();

        if (AutoFillAmount && IsCooldown)
        {
            // With CooldownTime 10 and 4 s elapsed, fill is 0.6.
            float elapsedSeconds = (float)DateTime.UtcNow.Subtract(cooldownActivationTime).TotalSeconds;
            FillAmount = 1.0f - elapsedSeconds / CooldownTime;
            if (FillAmount == 0.0f)
            {
                Clickable = true;
            }
        }
    }

    private void updateValueIcon ()
    {
        if (ValueIcon != null)
        { 
            string requestedText = GetText(0);

            string spriteToShow = null;

            // For example, empty label text with ValueIconSprite "coin" shows "coin". Any label
            // text shows the captured sprite.
            if (requestedText.Length == 0 && ValueIconSprite != null && ValueIconSprite.Length > 0)
            {
                spriteToShow = ValueIconSprite;
            }
            else
            {
                spriteToShow = dummyValueIcon;
            }

            // Reassigning only on change keeps MakePixelPerfect from running every frame.
            if (ValueIcon.spriteName != spriteToShow)
            {
                ValueIcon.spriteName = spriteToShow;
                ValueIcon.MakePixelPerfect();
            }
        }
    }
}
