using UnityEngine;

// Token: 0x020000D1 RID: 209
public class UIAnimationData
{
	// Token: 0x0400063E RID: 1598
	public ActiveAnimation animation;

	// Token: 0x0400063F RID: 1599
	public AnimationClip clip;

	// Token: 0x04000640 RID: 1600
	public AnimationType type = AnimationType.NONE;

	// Token: 0x04000641 RID: 1601
	public AnimationFinishDelegate animationEndCallback;

	// Token: 0x04000642 RID: 1602
	public AnimationOrTween.Direction direction = AnimationOrTween.Direction.Forward;

	// Token: 0x04000643 RID: 1603
	public bool bSkippable;

	// Token: 0x04000644 RID: 1604
	public bool bBlockInput;

	// Token: 0x04000645 RID: 1605
	public bool bSkipToLastFrame;

	// Token: 0x06000699 RID: 1689 RVA: 0x00048364 File Offset: 0x00046564
	public void Set(AnimationClip clip, AnimationType type)
	{
		// This overload leaves any earlier animationEndCallback in place. Neither overload changes
		// direction or the three flags.
		this.clip = clip;
		this.type = type;
	}

	// Token: 0x0600069A RID: 1690 RVA: 0x00048374 File Offset: 0x00046574
	public void Set(AnimationClip clip, AnimationType type, AnimationFinishDelegate animationEndCallback)
	{
		this.clip = clip;
		this.type = type;
		this.animationEndCallback = animationEndCallback;
	}
}
