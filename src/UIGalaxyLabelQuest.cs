/*
 * One quest icon in a galaxy label: Visible sets the frame and image alpha together, and
 * destroying the icon unloads its texture.
 */
using UnityEngine;

public class UIGalaxyLabelQuest : MonoBehaviour 
{
	public UISprite Frame;
	public UITexture Image;

	bool bVisible = true;

	public bool Visible
	{
		get { return bVisible; }
		set
		{
			bVisible = value;
			Frame.alpha = bVisible ? 1.0f : 0.0f;
			Image.alpha = bVisible ? 1.0f : 0.0f;
		}
	}

	void OnDestroy()
	{
		UITexturesManager.UnloadTexture(Image);
	}
}
