using UnityEngine;

// Token: 0x020000B1 RID: 177
public class UIArtifactButton : UIComplexImageButton
{
	public const int AdditionalOverlayLabelIndex = 2;

	// Token: 0x04000538 RID: 1336
	public UISprite ArtifactIcon;

	// Token: 0x04000539 RID: 1337
	public UISprite IndicatorIcon;

	// Token: 0x0400053A RID: 1338
	public UILabel IndicatorLabel;

	/// <summary>
	/// Starting at -1 makes the assignment of 0 in Awake count as a change, so the indicator is set
	/// up on the first run.
	/// </summary>
	private int notificationsCount = -1;

	// Token: 0x06000653 RID: 1619 RVA: 0x00044819 File Offset: 0x00042A19
	public override void Awake()
	{
		base.Awake();
		this.NotificationsCount = 0;
	}

	// Token: 0x06000656 RID: 1622 RVA: 0x00044851 File Offset: 0x00042A51
	public override int GetLabelsCount()
	{
		// There are three labels; index 2 is AdditionalOverlayLabelIndex.
		return 3;
	}

	// Token: 0x170003FD RID: 1021
	// (get) Token: 0x06000654 RID: 1620 RVA: 0x00044828 File Offset: 0x00042A28
	// (set) Token: 0x06000655 RID: 1621 RVA: 0x00085DAC File Offset: 0x00083FAC
	public int NotificationsCount
	{
		get
		{
			return this.notificationsCount;
		}
		set
		{
			// While IndicatorIcon is unset nothing happens, and the stored count does not change
			// either.
			if (this.notificationsCount != value && this.IndicatorIcon != null)
			{
				this.notificationsCount = value;
				this.IndicatorLabel.Initialize();
				this.IndicatorIcon.Visible = (this.notificationsCount > 0);
				this.IndicatorLabel.text = ((this.notificationsCount <= 0) ? string.Empty : this.notificationsCount.ToString());
				// This centers the label on the icon: x = iconX + (iconWidth - labelWidth) * 0.5,
				// so 100 + (40 - 20) * 0.5 = 110. Y uses the same formula with a minus sign, and
				// both values are rounded.
				float value2 = Mathf.Round(this.IndicatorIcon.cachedTransform.localPosition.x + (this.IndicatorIcon.cachedTransform.localScale.x - UITools.getLabelWidth(this.IndicatorLabel)) * 0.5f);
				float value3 = Mathf.Round(this.IndicatorIcon.cachedTransform.localPosition.y - (this.IndicatorIcon.cachedTransform.localScale.y - UITools.getLabelHeight(this.IndicatorLabel)) * 0.5f);
				UITools.RepositionXY(this.IndicatorLabel.cachedTransform, value2, value3, true);
				this.IndicatorLabel.UpdateOnce = true;
			}
		}
	}
}
