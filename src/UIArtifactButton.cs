/*
 * Artifact button with a third label slot and a notification badge whose count label is shown and
 * placed inside the badge icon.
 */
using UnityEngine;

public class UIArtifactButton : UIComplexImageButton
{
	public const int AdditionalOverlayLabelIndex = 2;

	public UISprite ArtifactIcon;

	public UISprite IndicatorIcon;

	public UILabel IndicatorLabel;

	/// <summary>
	/// Starts at -1 so the Awake assignment of 0 differs and lays out the empty badge.
	/// </summary>
	private int notificationsCount = -1;

	public override void Awake()
	{
		base.Awake();
		this.NotificationsCount = 0;
	}

	public override int GetLabelsCount()
	{
		return 3;
	}

	public int NotificationsCount
	{
		get
		{
			return this.notificationsCount;
		}
		set
		{
			// With no IndicatorIcon the value is not stored at all, and the getter keeps returning
			// the old count.
			if (this.notificationsCount != value && this.IndicatorIcon != null)
			{
				this.notificationsCount = value;
				this.IndicatorLabel.Initialize();
				this.IndicatorIcon.Visible = (this.notificationsCount > 0);
				this.IndicatorLabel.text = ((this.notificationsCount <= 0) ? string.Empty : this.notificationsCount.ToString());
				// Centres the label in the icon's scale-sized box: icon x 10, width 20 and label
				// width 8 give 10 + (20 - 8) * 0.5 = 16; y goes down by half the height
				// difference.
				float value2 = Mathf.Round(this.IndicatorIcon.cachedTransform.localPosition.x + (this.IndicatorIcon.cachedTransform.localScale.x - UITools.getLabelWidth(this.IndicatorLabel)) * 0.5f);
				float value3 = Mathf.Round(this.IndicatorIcon.cachedTransform.localPosition.y - (this.IndicatorIcon.cachedTransform.localScale.y - UITools.getLabelHeight(this.IndicatorLabel)) * 0.5f);
				UITools.RepositionXY(this.IndicatorLabel.cachedTransform, value2, value3, true);
				this.IndicatorLabel.UpdateOnce = true;
			}
		}
	}
}
