/*
 * Declares a Unity component that holds camera transition managers, a static Instance getter, and
 * the default and current animator override and clip.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShotTransitionManager : MonoBehaviour 
{
	
	public List<CameraTransitionManager> CameraTransitions; 
	
	private static ShotTransitionManager _instance;
	public static ShotTransitionManager Instance
	{
		get
		{
			return _instance;
		}
	}
	
	//AnyState animator override
	
	[SerializeField]
	private RuntimeAnimatorController m_defaultAnimatorOverride;
	public RuntimeAnimatorController CurrentAnimatorOverride;
	public Animator CurrentClipAnimator;
	
	/// <summary>
	/// SerializeField exposes this private default to the Unity inspector while keeping it hidden
	/// from other classes.
	/// </summary>
	[SerializeField]
	private AnimationClip m_defaultAnimatorClip;
	
}
