/*
 * Extends a virtual list so that adding and removing rows can play an appearance or vanishing
 * clip, one row at a time. Animated requests become jobs in a first-in, first-out queue. Each
 * Update, after the base update, dequeues one job, but only when no visible row's button is
 * animating. A job whose row is visible sets onAnimationEnd as that row's callback and records the
 * row as the current animated item. That callback clears the record and, after a vanishing clip,
 * actually removes the row. Jobs for rows that are not visible take effect at once, without
 * animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class UIAnimatedVirtualList : UIVirtualList
{
	public AnimationClip ActivationAnimation;
	public AnimationClip VanishingAnimation;
	
	private UIVirtualListItemData currentAnimatedItem = null;
	private Queue<Job> jobsQueue = new Queue<Job>(1);
	
	/// <summary>
	/// True while jobs wait or a row is mid-animation; currentAnimatedItem is cleared only by
	/// onAnimationEnd or SkipAnimations.
	/// </summary>
	public bool IsAnimationInProgress => jobsQueue.Count > 0 || currentAnimatedItem != null;
	
	protected enum JobType
	{
		ADDITION,
		ADDITION_AFTER,
		REMOVAL,
		CUSTOM,
	}
	
	protected class Job
	{
		public JobType type;
		public UIVirtualListItemData data;
		public object previousItemID;
		public int index;
		
		public Job(JobType type, UIVirtualListItemData data, int index)
		{
			this.type = type;
			this.data = data;
			this.index = index;
		}
	}
	
	public void Add(UIVirtualListItemData data, bool bAnimate)
	{
		Insert(data, -1, bAnimate);
	}
	
	public void Insert(UIVirtualListItemData data, int index, bool bAnimate)
	{
		if (bAnimate)
		{
			Job job = new Job(JobType.ADDITION, data, index);
			QueueJob(job);
		}
		else
		{
			Insert(data, index);
		}
	}
	
	public void InsertAfter(UIVirtualListItemData data, object prevItemID, bool bAnimate)
	{
		if (bAnimate)
		{
			// The index is ignored for this job type; the position comes from previousItemID.
			Job job = new Job(JobType.ADDITION_AFTER, data, 0);
			job.previousItemID = prevItemID;
			QueueJob(job);
		}
		else
		{
			InsertAfter(data, prevItemID);
		}
	}
	
	public void Remove(UIVirtualListItemData data, bool bAnimate)
	{
		if (bAnimate)
		{
			Job job = new Job(JobType.REMOVAL, data, -1);
			QueueJob(job);		
		}
		else
		{
			Remove(data);
		}
	}

	public void ClearAll(bool bAnimate)
	{
		if (bAnimate)
		{
			// Items are copied first because each queued removal runs Update, which can remove an
			// off-screen row from ItemsList during the loop.
			UIVirtualListItemData[] items = new UIVirtualListItemData[ItemsList.size];
			Array.Copy(ItemsList.buffer, items, ItemsList.size);
			for (int i = 0; i < items.Length; i++)
			{
				UIVirtualListItemData data = items[i];
				Remove(data, bAnimate);
			}
		}
		else
		{
			ClearAll();
		}
	}
	
	public void SkipAnimations()
	{
		if (currentAnimatedItem != null)
		{
			currentAnimatedItem.SkipAnimations();
		}
		
		// Each processed job may start an animation on a visible row, which is skipped at once so
		// the queue drains fully in this call.
		while (jobsQueue.Count > 0)
		{
			processNextJob();
			if (currentAnimatedItem != null)
			{
				currentAnimatedItem.SkipAnimations();
			}
		}
		
		currentAnimatedItem = null;
	}
	
	/// <summary>
	/// Runs CUSTOM jobs; the base version does nothing, so such jobs only take effect in
	/// subclasses.
	/// </summary>
	protected virtual void processCustomJob(Job job)
	{
		
	}
	
	protected virtual void onCustomAnimationFinish(UIVirtualListItemData data)
	{
		
	}
	
	protected void QueueJob(Job job)
	{
		jobsQueue.Enqueue(job);
		// Updating straight away lets the job start in this same call when nothing is animating.
		Update();
	}
	
	private void processNextJob()
	{
		if (jobsQueue.Count > 0)
		{
			Job job = jobsQueue.Dequeue();
			processJob(job);
		}
	}
	
	private void processJob(Job job)
	{
		switch(job.type)
		{
			case JobType.ADDITION:
			{
				insertItem(job.data, job.index);
				break;
			}
			case JobType.ADDITION_AFTER:
			{
				insertItemAfter(job.data, job.previousItemID);
				break;
			}
			case JobType.REMOVAL:
			{
				removeItem(job.data);
				break;
			}
			case JobType.CUSTOM:
			{
				processCustomJob(job);
				break;
			}
			default:
			{
				// Reached only if job.type holds a value outside the declared enum members.
				throw new Exception("Invalid job type!");
			}
		}
	}
	
	private void insertItem(UIVirtualListItemData data, int index)
	{
		Insert(data, index);	
		if (visibleItemsList.Contains(data))
		{
			data.AnimationEndCallback = onAnimationEnd;
			data.QueueAnimation(ActivationAnimation, AnimationType.APPEARANCE);
			currentAnimatedItem = data;
		}
	}
	
	private void insertItemAfter(UIVirtualListItemData data, object previousItemID)
	{
		InsertAfter(data, previousItemID);	
		if (visibleItemsList.Contains(data))
		{
			data.AnimationEndCallback = onAnimationEnd;
			data.QueueAnimation(ActivationAnimation, AnimationType.APPEARANCE);
			currentAnimatedItem = data;
		}
	}
	
	private void removeItem(UIVirtualListItemData data)
	{
		if (visibleItemsList.Contains(data))
		{
			data.AnimationEndCallback = onAnimationEnd;
			data.QueueAnimation(VanishingAnimation, AnimationType.VANISHING);
			currentAnimatedItem = data;
		}
		else
		{
			Remove(data);
		}
	}

	protected override void Update()
	{
		if (panel.DisableUpdates || !Visible)
		{
			return;
		}

		if (IsScrollingInProgress)
		{
			// Scrolling changes which rows are visible, so every pending animation is finished
			// before the base update.
			SkipAnimations();
		}

		base.Update();
		
		if (jobsQueue.Count > 0)
		{
			// Any visible button still animating postpones the queue to a later Update, which
			// keeps jobs strictly one at a time.
			for (int i = 0; i < visibleItemsList.size; i++)
			{
				UIVirtualListItemData data = visibleItemsList.buffer[i];
				if (data.cachedButton != null)
				{
					if (data.cachedButton.IsAnimating)
					{
						return;
					}
				}
			}
			processNextJob();
		}
	}
	
	public void onAnimationEnd(object anim)
	{
		currentAnimatedItem = null;
		
		for (int i = 0; i < visibleItemsList.size; i++)
		{
			UIVirtualListItemData data = visibleItemsList.buffer[i];
			if (data.cachedButton != null)
			{		
				// Matching by reference finds the row whose current clip just ended; only the
				// first match is handled.
				if ((object)data.cachedButton.CurAnimation == anim)
				{
					processAnimationFinish(data);
					return;
				}
			}
		}
		
		// Reached when no visible row plays the ended clip, for example after that row scrolled
		// out of view.
		Debug.Log("Failed to process virtual list animation completion...");
	}

	protected virtual void processAnimationFinish(UIVirtualListItemData data)
	{
		if (data.cachedButton == null)
		{
			Debug.Log("Animated virtual list logic failure...");
			return;
		}
		
		if (data.cachedButton.CurAnimationType == AnimationType.VANISHING)
		{	
			// The callback is cleared while the appearance clip resets the row, so this replay
			// cannot call back into onAnimationEnd; it is restored before the row is removed.
			data.AnimationEndCallback = null;
			data.PlayAnimation(ActivationAnimation, AnimationType.APPEARANCE, true);
			data.AnimationEndCallback = onAnimationEnd;
			Remove(data);
		}
		else if (data.cachedButton.CurAnimationType == AnimationType.CUSTOM)
		{
			onCustomAnimationFinish(data);
		}
	}
}
