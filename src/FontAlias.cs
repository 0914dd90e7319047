/*
 * Applies a shared font, effect style and colors to a given label.
 */
using UnityEngine;

public class FontAlias : MonoBehaviour
{
	public UIFont font;
	public UILabel.Effect effectStyle = UILabel.Effect.Glow;
	public Color fontColor = Color.black;
	public Color effectColor = Color.black;

	public void ConfigureLabel(UILabel label)
	{
		// A label whose effect color was fully transparent is left invisible after restyling.
		bool bResetLabelAlpha = label.effectColor.a == 0;
		label.font = font;
		label.effectStyle = effectStyle;
		label.glowFontColor = fontColor;
		label.effectColor = effectColor;

		if (bResetLabelAlpha)
		{
			label.SetColorAlpha(0);
		}
	}
}
