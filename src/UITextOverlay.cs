/*
 * Sizes a background to its labels: the background's x scale at Awake is kept as a base. Whenever
 * either label changes, the background becomes that base plus the wider label's width.
 */
using UnityEngine;

public class UITextOverlay : MonoBehaviour
{
	public UISlicedSprite Background;
	public UILabel Label;
	public UILabel ValueLabel;

	private float minBackgroundWidth;


	private void Awake()
	{
		minBackgroundWidth	= Background.transform.localScale.x;
		Label.onValueChanged = onLabelValueChange;
		if (ValueLabel != null)
			ValueLabel.onValueChanged = onLabelValueChange;
		// Applies the sizing once for the texts already present.
		onLabelValueChange(null);
	}

	private void onLabelValueChange(UILabel label)
	{
		float labelWidth		= UITools.getLabelWidth(Label);
		float valueLabelWidth	= UITools.getLabelWidth(ValueLabel);
		float maxLabelWidth		= Mathf.Max(labelWidth, valueLabelWidth);
		UITools.SetScaleX(Background.transform, minBackgroundWidth + maxLabelWidth);
	}
}
