using UnityEngine;

/// <summary>
/// Contains animation transition, blendtype, and camera data for specific animation clip event
/// Solely used in conjunction with CameraTransitionManager class. 
/// </summary>
public class ShotTransition
{
	/// <summary>
	/// Transition and Shot may be null; the getters below check them before use.
	/// </summary>
	public SimpleAnimation Transition;
	
	public BlendOperation Blend;
	
	public SimpleShotOperation Shot;
	
	/// <summary>
	/// Stays null unless a caller assigns a tracker.
	/// </summary>
	public SimpleAnimatorClipTracker AnimatorTrack = null;
	
	public bool FadeOut;
	
	/// <summary>
	/// Gets the clip.
	/// </summary>
	public string GetClip
	{
		get
		{
			// With no Transition there is no clip name, so callers get null rather than an empty
			// string.
			if(Transition != null)
				return Transition.Clip;
			
			return null;
		}
		
	}
	
	/// <summary>
	/// Gets the clip transition.
	/// </summary>
	public bool HasClipTransition
	{
		get
		{
			if(Transition != null)
				return Transition.Clip != "" ? true : false;
			
			return false;
		}
		
	}
	
	/// <summary>
	/// Gets a value indicating whether this <see cref="ShotTransition"/> has blending.
	/// </summary>
	public bool HasLayerBlend
	{
		get
		{
			// A null or an empty ClipBlend both mean no layer blend.
			if(Transition != null)
				return !string.IsNullOrEmpty(Transition.ClipBlend);
			
			return false;
		}
		
	}
	
	/// <summary>
	/// Gets a value indicating whether this <see cref="ShotTransition"/> has camera shot.
	/// </summary>
	public bool HasCameraShot
	{
		get
		{
			return Shot != null ? true : false;
		}
		
	}
	
	/// <summary>
	/// Gets a value indicating whether this <see cref="ShotTransition"/> is visional.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance is visional; otherwise, <c>false</c>.
	/// </value>
	public bool IsVisional
	{
		// Reports FadeOut and nothing else; no other field affects it.
		get
		{
			return FadeOut;
		}
		
	}
}
