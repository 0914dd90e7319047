/*
 * Stretches a three-part background (a first sprite, a sliced middle sprite and a final sprite) to
 * fit the text of the button's first label. Each Update clamps the overlap coefficient to 0..1.
 * When the first label's text differs from the last seen text, it recomputes the middle width and
 * moves the final sprite to the middle's end. If no middle sprite is set, Update adopts the first
 * UISlicedSprite child of Contents, so resizing begins on a later frame.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Space Label")]
public class UISpaceLabel : UIComplexImageButton
{
	public UISprite firstSprite;
	public UISlicedSprite scaledSprite;
	public UISprite finalSprite;
	public float overlappingCoefficient = 0.5f;
	public int minMiddlePartWidth = 200;
	public int maxMiddlePartWidth = 600;

	private string lastLabelText = string.Empty;

	public override void Update()
	{
		base.Update();

		// Prepare values
		if (overlappingCoefficient < 0f)
			overlappingCoefficient = 0f;
		else if (overlappingCoefficient > 1f)
			overlappingCoefficient = 1f;

		// Process the label
		if (scaledSprite != null && GetText(0) != lastLabelText)
		{
			onTextChanged();
			// The text is recorded only after a resize attempt, so a change is handled once.
			lastLabelText = GetText(0);
		}

		// Autoselect
		if (scaledSprite != null)
			return;

		if (Contents != null)
		{
			for (int i = 0; i < Contents.transform.childCount; ++i)
			{
				Transform childTr = Contents.transform.GetChild(i);

				UISlicedSprite child = childTr.GetComponent<UISlicedSprite>();
				if (child != null)
				{
					scaledSprite = child;
					break;
				}
			}
		}
	}

	private void onTextChanged()
	{
		LabelData labelData = Labels[0];

		if (labelData.label == null || labelData.label.font == null || scaledSprite == null)
			return;

		// Get size of the label's text
		Vector3 size;
		float height = 0f;
		float heightPadding = 0f;
		size = !string.IsNullOrEmpty(labelData.label.processedText)
				? labelData.label.font.CalculatePrintedSize(labelData.label.processedText, labelData.label.supportEncoding,
																										 UIFont.SymbolStyle.None, out height, out heightPadding)
				: Vector2.one;

		// Prepare size
		float scale = labelData.label.cachedTransform.localScale.x;
		float textSize = size.x * scale;

		// Prepare padding
		float finalSpritePadding = finalSprite != null
																 ? finalSprite.transform.localScale.x * overlappingCoefficient : 0f;

		float firstSpriteOverlapPadding = 0f;
		// A label starting left of the first sprite's right edge already overlaps it, and that
		// covered part is not stretched again.
		if (labelData.label.transform.localPosition.x < firstSprite.transform.localScale.x)
			firstSpriteOverlapPadding
					= firstSprite.transform.localScale.x - labelData.label.transform.localPosition.x;

		// Prepare scale
		float spriteScale = textSize - finalSpritePadding - firstSpriteOverlapPadding;
		if (spriteScale < minMiddlePartWidth)
			spriteScale = minMiddlePartWidth;
		else if (spriteScale > maxMiddlePartWidth)
			spriteScale = maxMiddlePartWidth;

		// Single-lined
		labelData.label.lineWidth = maxMiddlePartWidth;

		// Scale the middle part
		UITools.SetScale(scaledSprite.transform,
										 spriteScale, scaledSprite.transform.localScale.y, scaledSprite.transform.localScale.z);

		// Move the final part
		if (finalSprite != null)
		{
			// The middle sprite's x position is taken as its left edge, so its end lies one width
			// further right.
			float finalPos = scaledSprite.transform.localPosition.x + spriteScale;

			UITools.Reposition(finalSprite.transform,
												 finalPos, finalSprite.transform.localPosition.y, finalSprite.transform.localPosition.z);
		}
	}
}
