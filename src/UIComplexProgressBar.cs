/*
 * A slider that shows the change between two progress values. The base slider draws the current
 * value; on an increase a positive foreground and thumb mark the new value. On a decrease the main
 * fill drops to the new value while a negative foreground keeps the old one. SetProgress with a
 * positive duration animates from current to target through CustomAnimation, LateUpdate redraws
 * each frame while it runs, and a duration of zero or less applies at once.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Complex Progress Bar")]
public class UIComplexProgressBar : UISlider
{
  public UIFilledSprite positiveChangeForeground;
  public UIFilledSprite negativeChangeForeground;
  public UISprite progressThumb;
  public UISprite negativeProgressThumb;
  public UISprite positiveProgressThumb;

  private CustomAnimation anim;

  void Start(){
    if (anim == null)
    {
      anim = new CustomAnimation(this.gameObject);
    }
  }

  protected override void Set(float input, bool force)
  {
    // A plain slider set shows no change, since both values are equal.
    SetProgress(input, input);
  }

  public void SetProgress(float currentProgress, float newProgress, float animationDuration)
  {
    if (anim == null)
    {
      anim = new CustomAnimation(this.gameObject);
    }
    if (animationDuration <= 0)
    {
      anim.StopAnimation();
      SetProgress(currentProgress, newProgress);
    }
    else
    {
      // The animation starts with no visible difference; LateUpdate then passes StartValue and the
      // animated value each frame.
      SetProgress(currentProgress, currentProgress);
      anim.AnimationDuration = animationDuration;
      anim.StartValue = currentProgress;
      anim.TargetValue = newProgress;
      anim.StartAnimation();
    }
  }

  private void LateUpdate(){
    if(anim != null && anim.IsAnimating){
      SetProgress((float)anim.StartValue, (float)anim.GetValue());
    }
  }

  private void SetProgress(float currentProgress, float newProgress)
  {
    if (currentProgress < 0 || newProgress < 0 || currentProgress > 1 || newProgress > 1)
    {
      Debug.Log("Warning!!! Invalid progress value - it is supposed to be in 0..1 range!");
    }
    currentProgress = Mathf.Clamp01(currentProgress);
    // Values below 0.001 snap to zero, so 0.0004 becomes 0.
    if (currentProgress < 0.001f)
    {
      currentProgress = 0;
    }

    newProgress = Mathf.Clamp01(newProgress);
    if (newProgress < 0.001f)
    {
      newProgress = 0;
    }

    base.Set(currentProgress, true);
    setProgressThumbPos(progressThumb, currentProgress);

    bool equalProgress = (newProgress == currentProgress);
    bool progressIncrease = newProgress > currentProgress;

    if (positiveChangeForeground != null)
    {
      // The positive fill appears only on an increase; going from 0.3 to 0.6 fills it to 0.6 while
      // the main bar stays at 0.3.
      positiveChangeForeground.fillAmount = !equalProgress && progressIncrease ? newProgress : 0;
    }

    if (positiveProgressThumb != null && progressThumb != null)
    {
      positiveProgressThumb.cachedTransform.localPosition = progressThumb.cachedTransform.localPosition;
    }

    if (negativeProgressThumb != null && progressThumb != null)
    {
      negativeProgressThumb.cachedTransform.localPosition = progressThumb.cachedTransform.localPosition;
    }

    if (negativeChangeForeground != null)
    {
      negativeChangeForeground.fillAmount = 0;
    }

    // On a decrease from 0.6 to 0.3, the main fill becomes 0.3, the negative fill 0.6, and the
    // negative thumb moves to 0.3.
    if (!progressIncrease && !equalProgress)
    {
      // negative progress change
      if (mFGFilled != null)
      {
        mFGFilled.fillAmount = newProgress;
      }
      if (negativeChangeForeground != null)
      {
        negativeChangeForeground.fillAmount = currentProgress;
      }
      setProgressThumbPos(negativeProgressThumb, newProgress);
    }
    else if (progressIncrease && !equalProgress)
    {
      // positive progress change
      setProgressThumbPos(positiveProgressThumb, newProgress);
    }
  }

  private void setProgressThumbPos(UISprite thumb, float progress)
  {
    if (thumb == null)
    {
      return;
    }
    Vector3 vpos = thumb.cachedTransform.localPosition;

    float addition = 0;
    if (progressThumb != null)
    {
      addition = (direction == Direction.Horizontal) ? progressThumb.cachedTransform.localScale.x : progressThumb.cachedTransform.localScale.y;
    }
    
    if (direction == Direction.Horizontal)
    {
      // Example: a full width of 200, a thumb 10 wide and progress 0.5 give x = round(210 * 0.5) =
      // 105.
      vpos.x = Mathf.Round((fullSize.x + addition)* progress);
    }
    else
    {
      vpos.y = Mathf.Round((fullSize.y + addition) * progress);
    }
    thumb.cachedTransform.localPosition = vpos;
  }	
}
