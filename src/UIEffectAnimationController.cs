/*
 * Plays activation, idle and vanishing clips on a child Animation through ActiveAnimation and
 * tracks which clip is running. PlayAnimation starts a clip and records it. onAnimationEnd, run
 * when a clip ends, follows activation or idle with idle again, so idle keeps replaying until
 * another clip is played. Visibility turns on when activation starts and off when vanishing ends,
 * which also calls VanishingAnimationEndAction.
 */
using UnityEngine;
using System;

public class UIEffectAnimationController : MonoBehaviour
{
	public AnimationClip	ActivationAnimation;
	public AnimationClip	IdleAnimation;
	public AnimationClip	VanishingAnimation;

	private AnimationClip	curAnimation;

	private ActiveAnimation	anima;
	private bool			bVisible = false;
	private bool			bAnimationSkip = false;


    public bool Visible
	{
		get { return this.bVisible; }

	}

	//消失アニメーションが終わったら呼ばれる。
	public Action	VanishingAnimationEndAction
	{
		get;
		set;
	}

	//アニメーション再生中なら、trueを返す。
	public bool	IsAnimating
	{
		get
		{
            return this.curAnimation != null;
		}
	}




	public bool PlayAnimation( AnimationClip clip )
	{
		var	animation = GetComponentInChildren< Animation >();

        if ( animation == null )
		{
			return false;
		}

		// Finishes any previous clip first, so it ends before the new clip takes over
		// curAnimation.
		if ( this.anima != null )
		{
			this.anima.SkipToFinalFrame();
        }

		this.curAnimation = clip;
		this.bAnimationSkip = false;
		this.anima = ActiveAnimation.Play( animation, clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable, this.onAnimationEnd );

		// A failed start clears curAnimation, so IsAnimating reports false.
		if ( this.anima == null )
		{
			this.curAnimation = null;
			return false;
		}

		if ( clip == this.ActivationAnimation )
		{
			this.bVisible = true;
		}

		return true;
	}

	public void SkipAnimation()
	{
		// Idle is never skipped; the flag makes onAnimationEnd stop instead of chaining into idle.
		if ( this.curAnimation != this.IdleAnimation &&
			this.anima != null )
		{
			this.bAnimationSkip = true;
			this.anima.SkipToFinalFrame();
        }
	}

	public bool IsPlaying( AnimationClip clip )
	{
		return this.curAnimation == clip;
	}



	private void onAnimationEnd( object anima )
	{
		if ( this.curAnimation == this.VanishingAnimation )
		{
			this.bVisible = false;

			if ( this.VanishingAnimationEndAction != null )
			{
				this.VanishingAnimationEndAction();
            }
		}


		if ( this.bAnimationSkip )
		{
			this.bAnimationSkip = false;
			this.curAnimation = null;
        }
        else
        if (this.curAnimation == this.ActivationAnimation ||
			this.curAnimation == this.IdleAnimation )
		{
			this.PlayAnimation( this.IdleAnimation );
		}
		else
		{
			this.curAnimation = null;
		}
    }
}
