using UnityEngine;

/// <summary>
/// Base for the celebration windows (level up, reputation, chronicle completion): the reward
/// tables come from GameEventWindow, and this adds the share button that posts the event to
/// Twitter. Subclasses say through CanUpdateWindow when the window is on top and idle.
/// </summary>
public abstract class SocialEventWindow : GameEventWindow
{
	public UIComplexImageButton ShareButton;
	public UILabel ShareLabel;

	private bool bSocialElementsHidden;

	protected abstract bool CanUpdateWindow { get; }

	protected virtual void Awake()
	{
		if (ShareButton != null)
		{
			ShareButton.onClick = onShareButtonClick;
		}
		if (ShareLabel != null)
		{
			ShareLabel.text = Localization.Instance.Get("Global.Share");
		}
		updateSocialElements();
	}

	protected virtual void Update()
	{
		if (CanUpdateWindow)
		{
			updateSocialElements();
		}
	}

	/// <summary>
	/// Hides the share controls for good (the tutorial locks the interface), so later updates do
	/// not bring them back.
	/// </summary>
	protected void HideSocialElements()
	{
		bSocialElementsHidden = true;
		updateSocialElements();
	}

	/// <summary>
	/// Ships and items without an amount show an empty amount label and a plate.
	/// </summary>
	protected void addItemReward(UITable table, Item item)
	{
		addItemReward(table, item, string.Empty, true);
	}

	protected void addItemReward(UITable table, Item item, string amount)
	{
		addItemReward(table, item, amount, true);
	}

	protected virtual string getShareText()
	{
		return Localization.Instance.Get("Global.ShareText");
	}

	// The share button is shown only where the Twitter plugin runs and no post is on its way.
	private void updateSocialElements()
	{
		bool bCanShare = !bSocialElementsHidden && TwitterPlugin.S != null && TwitterPlugin.S.IsPlatformSupported();
		if (ShareButton != null)
		{
			ShareButton.Visible = bCanShare;
			ShareButton.Clickable = bCanShare && !TwitterPlugin.S.IsAuthInProgress;
		}
		if (ShareLabel != null)
		{
			ShareLabel.Visible = bCanShare;
		}
	}

	private void onShareButtonClick(UIComplexImageButton button)
	{
		if (TwitterPlugin.S == null || !TwitterPlugin.S.IsPlatformSupported())
		{
			return;
		}
		TwitterPlugin.S.Tweet(getShareText());
		updateSocialElements();
	}
}
