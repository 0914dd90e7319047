/*
 * Each LateUpdate copies Alpha onto the image, sprite, overlay and header so they fade together;
 * an Alpha of -1 leaves them alone.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIQuestGiverAnimator : MonoBehaviour
{
    public UITexture Image;
	public UISprite SpriteImage;
    public UISprite ImageOverlay;
    public UILabel HeaderLabel;

    public float Alpha = -1;

    private void Start()
    {
		// Start zeroes Alpha, so the widgets begin hidden.
		Alpha = 0;
	}
	
	public void LateUpdate()
	{
		if( Alpha != -1 )
		{
			if(Image != null)
				Image.alpha = Alpha;
			if (SpriteImage != null)
			{
				SpriteImage.alpha = Alpha;
			}
			ImageOverlay.alpha = Alpha;

            if (HeaderLabel != null)
			HeaderLabel.SetColorAlpha(Alpha);
		}
	}
}
