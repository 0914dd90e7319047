/*
 * Wraps one list-item button together with its data, its box colliders and a first-in, first-out
 * queue of animations. Initialize stores the data and the end callback, then lets the data
 * configure the button. QueueAnimation enqueues a clip and calls Update. Update starts the next
 * clip only when the button is not already animating, so callers poll it to drain the queue.
 * SkipAnimations ends the current clip and plays every remaining clip straight to its last frame.
 * Activate moves the button into the list or out of it and toggles its visibility and
 * clickability.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ComplexItem
{
	public UIComplexImageButton button;
	public ListItemData data;
	public bool bSkippedAnimation = false;
	/// <summary>
	/// Collisions, InitialCollisionSizes and InitialCollisionCenters are parallel lists filled
	/// together by RegisterCollision, so index i in each refers to the same collider.
	/// </summary>
	public List<BoxCollider> Collisions = new List<BoxCollider>(3);
	public List<Vector3> InitialCollisionSizes = new List<Vector3>(3);
	public List<Vector3> InitialCollisionCenters = new List<Vector3>(3);
	
	private bool bDestroyAfterAnimation;
	private AnimationFinishDelegate animationEndCallback;
	private UIAnimationData animationSettings = new UIAnimationData();
	/// <summary>
	/// Clips waiting to play, in the order they were queued. Update takes them out one at a time.
	/// </summary>
	private Queue<QueuedAnimation> queuedAnimations = new Queue<QueuedAnimation>(0);
	/// <summary>
	/// Filled by UIVisibility.ShowUI when a deactivated item is hidden with animations disabled. It
	/// is passed back on reactivation so the same widgets are shown again.
	/// </summary>
	private Dictionary<Transform, UIVisibility.HiddenWidgetData> hiddenWidgetsMap = new Dictionary<Transform, UIVisibility.HiddenWidgetData>(0);
	
	private class QueuedAnimation
	{
		public AnimationClip clip;
		public AnimationType type;
		public bool bSkipToLastFrame;
		
		public QueuedAnimation(AnimationClip clip, AnimationType type, bool bSkipToLastFrame)
		{
			this.clip = clip;
			this.type = type;
			this.bSkipToLastFrame = bSkipToLastFrame;
		}
	}

	public bool IsAnimating
	{
		get
		{
			return button != null && button.IsAnimating;
		}
	}
	
	public bool DestroyAfterAnimation
	{
		get
		{
			return bDestroyAfterAnimation;
		}
	}

	public void Initialize(ListItemData data, AnimationFinishDelegate animationEndCallback)
	{
		this.data = data;
		this.animationEndCallback = animationEndCallback;
		
		// With null data the button keeps whatever configuration it already had.
		if(data != null)
			Configure();
	}
	
	public void InitializeCollisions()
	{
		BoxCollider mainCollision = button.GetComponent<BoxCollider>();
		if(mainCollision == null)
		{
			Debug.Log("Invalid complex list item!");
			return;
		}
		
		RegisterCollision(mainCollision);
		
		// Unity's GetComponentsInChildren also returns components on the button itself, so
		// mainCollision appears in this array as well.
		BoxCollider[] childrenCollisions = button.GetComponentsInChildren<BoxCollider>();
		for(int i = 0; i < childrenCollisions.Length; ++i)
		{
			RegisterCollision(childrenCollisions[i]);
		}
	}
	
	private void RegisterCollision(BoxCollider collision)
	{
		Collisions.Add(collision);
		InitialCollisionSizes.Add(collision.size);
		InitialCollisionCenters.Add(collision.center);
	}
	
	public void QueueAnimation(AnimationClip clip, AnimationType type, bool bSkipToLastFrame)
	{
		QueuedAnimation qa = new QueuedAnimation(clip, type, bSkipToLastFrame);
		queuedAnimations.Enqueue(qa);
		// If the button is idle, the new clip starts at once; otherwise it waits for a later
		// Update.
		Update();
	}
	
	/// <summary>
	/// Returns true while the button is animating or when a queued clip was just started. It
	/// returns false only when the button is idle and the queue is empty.
	/// </summary>
	public bool Update()
	{
		if(IsAnimating)
			return true;
		
		if(queuedAnimations.Count > 0)
		{
			QueuedAnimation qa = queuedAnimations.Dequeue();
			PlayAnimation(qa.clip, qa.type, qa.bSkipToLastFrame);
			return true;
		}

		return false;
	}
	
	public void SkipAnimations()
	{
		if(IsAnimating) //skip current animation
			button.skipAnimation();
		
		//skip queued animations
		while(queuedAnimations.Count > 0)
		{
			QueuedAnimation qa = queuedAnimations.Dequeue();
			// Each remaining clip is started with skip-to-last-frame in queue order, so its final
			// state is applied and bSkippedAnimation ends up true.
			PlayAnimation(qa.clip, qa.type, true); //play animation until the end
		}
	}
	
	public void Activate(UIComplexList parent, bool bActivate)
	{
		if(button == null)
			return;
		
		if(parent.DisableAnimations && bActivate)
		{
			// Shows the widgets that were hidden on deactivation, then empties the map so the next
			// hide starts fresh.
			UIVisibility.ShowUI(button.transform, true, ref hiddenWidgetsMap);		
			hiddenWidgetsMap.Clear();
		}
		
		// Active items sit under the list itself. Inactive ones are moved to the list's
		// grandparent, parent.transform.parent.parent.
		button.transform.parent = bActivate ? parent.transform : parent.transform.parent.transform.parent;
		button.gameObject.active = bActivate;
		button.Clickable = bActivate;
		button.Phase = 0;
		if(bActivate)
			UITools.UpdatePanelLink(button.transform, true);
		
		UICheckedImageButton actionButton = button as UICheckedImageButton;
		if(!bActivate && actionButton != null) //when deactivating, uncheck button
		{
			actionButton.Checked = false;
			actionButton.skipAnimation();
		}
		
		if(!bActivate)
		{
			UIExpiration expiration = button.GetComponent<UIExpiration>();
			if(expiration != null)
				expiration.ExpirationDate = DateTime.MinValue;
		}
		
		if(parent.DisableAnimations && !bActivate)
		{
			UIVisibility.ShowUI(button.transform, false, ref hiddenWidgetsMap);
		}
	}
	
	private void Configure()
	{
		data.Configure(button);
	}
	
	private bool PlayAnimation(AnimationClip clip, AnimationType type, bool bSkipToLastFrame)
	{
		// Without a button nothing plays and false is returned, before any settings are changed.
		if(button == null)
			return false;
		
		animationSettings.Set(clip, type, animationEndCallback);
		animationSettings.bSkipToLastFrame = bSkipToLastFrame;
		animationSettings.bBlockInput = false;
		// Records whether the most recently started clip was skipped to its end.
		bSkippedAnimation = bSkipToLastFrame;
		return button.PlayAnimation(animationSettings);
	}
}
