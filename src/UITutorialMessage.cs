/*
 * Tutorial bubble whose sliced background is widened to fit the label text, and whose label and
 * background are shown or hidden together.
 */
using UnityEngine;

public class UITutorialMessage : MonoBehaviour 
{
	public UISlicedSprite	Background;
	public UILabel			Label;
	public float            xOffset;
	
	public string Text
	{
		get { return Label.text; }
		set
		{
			Label.text = value;
			float width = UITools.getLabelWidth(Label) + xOffset;
			// The background only grows, so a shorter text keeps the current width.
			if(width < Background.outer.width)
			{
				width = Background.outer.width;
			}
			UITools.SetScaleX(Background.cachedTransform, width);
		}
	}
	public bool Visible
	{
		get 
		{
			return Label.alpha == 1.0f;
		}
		set
		{
			float visible = value ? 1.0f : 0.0f;
			Label.Visible = value;
			Background.alpha = visible;
		}
	}
}
