/*
 * Drives one artifact-part slot in a UI window, made of an icon texture, a frame sprite and an
 * arrow sprite. Active switches the frame and arrow between two sprite phases, and Visible fades
 * all three by alpha. The loaded icon texture is released when the object is destroyed.
 */
using UnityEngine;

		
public class BonusWindowArtifactPart:MonoBehaviour 
{
	public UITexture Image;
	public UISprite	Frame;
	public UISprite Arrow;

	private	FrameTypes eState = FrameTypes.INACTIVE;

	public bool	Active
	{
		get{ return eState==FrameTypes.ACTIVE; }
		set
		{ 
			eState = value ? FrameTypes.ACTIVE : FrameTypes.INACTIVE;
			Frame.Phase = Arrow.Phase = (int)eState; 
		}
	}
	
	private bool bInvertArrow = false;
	
	public bool InvertArrow 
	{ 
		get 
		{
			return bInvertArrow;
		} 
		set 
		{ 
			bInvertArrow = value; 
			// Only a true value negates the arrow's x position, so every true assignment mirrors
			// it again; false only resets the rotation.
			if(bInvertArrow)
				UITools.RepositionX(Arrow.cachedTransform, -Arrow.cachedTransform.localPosition.x, true);
			UITools.SetRotationZ(Arrow.cachedTransform, bInvertArrow ? 180 : 0);
		} 
	}
	
	public string Icon
	{
		set
		{
			UITexturesManager.LoadTexture(Image, "Textures/"+UIQuality.GetPath(false)+"/Icons/ArtifactParts/", value);
			Image.MarkAsChangedLite();
		}
	}			
	
	private bool bVisible = true;
	public bool Visible
	{
		set
		{
			bVisible = value;
			Image.alpha = bVisible? 1 : 0;
			Frame.alpha = bVisible? 1 : 0;
			Arrow.alpha = bVisible? 1 : 0;
		}
		get
		{return bVisible;}
	}
	private void OnDestroy()
	{			
		UITexturesManager.UnloadTexture(Image);
	}

	private enum FrameTypes{INACTIVE,ACTIVE}
}
