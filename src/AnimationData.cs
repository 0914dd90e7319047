/*
 * Serializable holder for an activation clip, a vanishing clip, an item count and a clipping
 * center Y.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationData
{
	public AnimationClip ActivationAnimation;

	public int Items;

	public int clippingCenterY;

	public AnimationClip VanishingAnimation;

	public AnimationData(int itemsCount)
	{
		this.ActivationAnimation = null;
		this.VanishingAnimation = null;
		this.Items = itemsCount;
	}
}
