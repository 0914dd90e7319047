/*
 * Animates one float from StartValue to TargetValue over AnimationDuration seconds of UTC
 * wall-clock time. It uses the same modifier segments as ColorAnimation and adds pausing and an
 * optional ease-out. StartAnimation builds the segments and records the start. GetValue recomputes
 * the value from elapsed time; at the end it snaps to the target, clears the animating flag and
 * calls Callback. Pause saves the elapsed seconds and Resume backdates the start time by that
 * amount, so the clock continues where it stopped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class CustomAnimation
{
    public float AnimationDuration;
    public float StartValue;
    public float TargetValue;
    public AnimationEndDelegate Callback;
    private float CurValue;
    private DateTime AnimationStartTime = DateTime.MinValue;
    private double timePassedBeforePause;
    public bool Attenuation;
    private GameObject parent;
    private List<CustomAnimationModifier> animationModifiers = new List<CustomAnimationModifier>();
    /// <summary>
    /// Static and shared by all instances, so starting any CustomAnimation destroys the fillers
    /// added by the others.
    /// </summary>
    private static List<CustomAnimationModifier> dummyModifiers = new List<CustomAnimationModifier>();
    private bool bAnimating;
    private bool bPaused;

    public delegate void AnimationEndDelegate();


    public CustomAnimation(GameObject go)
    {
        parent = go;
    }


    public CustomAnimation(GameObject go, float duration, float startValue, float targetValue, AnimationEndDelegate callback)
    {
        AnimationDuration = duration;
        StartValue = startValue;
        TargetValue = targetValue;
        Callback = callback;
        parent = go;
    }


    /// <summary>
    /// Анимируется ли объект. При true - дергать GetValue
    /// </summary>
    public bool IsAnimating
    {
        // Also reports false while paused, as well as before start, after stop and once the last
        // computed value has reached the target.
        get
        { return bAnimating && !bPaused && AnimationDuration > 0f && AnimationStartTime > DateTime.MinValue && !IsTargetValueReached; }
    }


    #region Custom logic
    private bool IsTargetValueReached
    {
        get
        { return (TargetValue >= StartValue && CurValue >= TargetValue)
                 || (TargetValue < StartValue && CurValue <= TargetValue); }
    }
    #endregion


    public float TimePassed
    {
        get
        { return (float)DateTime.UtcNow.Subtract(AnimationStartTime).TotalSeconds; }
    }


    #region Start

    /// <summary>
    /// Вызывается для начала анимации
    /// </summary>
    public void StartAnimation()
    {
        InitializeModifiers(parent);

        AnimationStartTime = DateTime.UtcNow;
        CurValue = StartValue;
        bAnimating = true;
    }


    #endregion


    #region Stop

    /// <summary>
    /// Останавливает анимацию
    /// </summary>
    public void StopAnimation()
    {
        AnimationStartTime = DateTime.MinValue;
        CurValue = 0f;
        bAnimating = false;
    }


    #endregion


    #region Skip

    public void SkipAnimation()
    {
        AnimationStartTime = DateTime.MinValue;
        CurValue = TargetValue;
    }

    #endregion


    #region Pause

    /// <summary>
    /// Ставит анимацию на паузу
    /// </summary>
    public void Pause()
    {
        if (IsAnimating)
        {
            bPaused = true;
            timePassedBeforePause = DateTime.UtcNow.Subtract(AnimationStartTime).TotalSeconds;
        }
    }


    /// <summary>
    /// Снимает анимацию с паузы
    /// </summary>
    public void Resume()
    {
        if (bPaused)
        {
            // Example: paused after 0.8 s and resumed later, the start is set to now − 0.8 s, so
            // elapsed time carries on from 0.8.
            AnimationStartTime = DateTime.UtcNow.AddSeconds(-timePassedBeforePause);
            bPaused = false;
        }
    }

    #endregion

    #region Get Data

    public float GetValue()
    {
        float secondsPassed = (float)DateTime.UtcNow.Subtract(AnimationStartTime).TotalSeconds;
        if (animationModifiers.Count == 0)
        {
            // Attenuation multiplies the rate by 2 − t/d, with t/d capped at 1. With d = 2 and
            // delta 1, t = 1 gives 1 × 1.5 × 0.5 = 0.75 and t = 2 gives exactly 1. The starting
            // speed is twice the linear speed and falls to zero at the end; this path runs only
            // when no modifiers exist.
            float attenuationKoef = Attenuation ? 2f - (secondsPassed < AnimationDuration ? secondsPassed / AnimationDuration : 1f) : 1f; 
            CurValue = StartValue + secondsPassed * attenuationKoef * ((TargetValue - StartValue) / AnimationDuration);
        }
        else
        {
            // Passed segments add length × SpeedKoef × delta / duration; the active segment adds
            // elapsed time minus the passed lengths, times the same factors.
            CurValue = StartValue;
            float timePassedWithoutModifier = 0f;

            for (int i = 0; i < animationModifiers.Count; i++)
            {
                CustomAnimationModifier modifier = animationModifiers[i];
                float modifierDurationKoef = 1f / AnimationDuration;

                if (secondsPassed >= modifier.StartTime && secondsPassed <= modifier.EndTime)
                {
                    CurValue = CurValue + ((secondsPassed - timePassedWithoutModifier) * modifier.SpeedKoef * (TargetValue - StartValue) * modifierDurationKoef);
                    break;
                }
                else
                {
                    timePassedWithoutModifier += modifier.EndTime - modifier.StartTime;
                    CurValue = CurValue + (modifier.SpeedKoef * (modifier.EndTime - modifier.StartTime) * (TargetValue - StartValue) * modifierDurationKoef);
                }
            }
        }
        
        // The animation ends on reaching the target or passing the duration, and the stored value
        // is snapped so overshoot is never returned.
        if (IsTargetValueReached || secondsPassed > AnimationDuration)
        {
            CurValue = TargetValue;
            bAnimating = false;

            if (Callback != null)
                Callback();
        }

        return CurValue;
    }

    /// <summary>
    /// Rebuilds segments from the CustomAnimationModifier components on go: an optional leading
    /// filler from 0 to just before the first modifier, then the modifiers in component order, then
    /// a trailing filler to AnimationDuration. The trailing filler's factor is the speed the
    /// modifiers removed plus its own length.
    /// </summary>
    private void InitializeModifiers(GameObject go)
    {
        animationModifiers.Clear();
        for (int i = 0; i < dummyModifiers.Count; i++)
        {
            if (dummyModifiers[i] != null)
                UnityEngine.Object.DestroyImmediate(dummyModifiers[i]);
        }
        dummyModifiers.Clear();

        // With no GameObject the list stays empty, and GetValue uses the linear or attenuated
        // path.
        if (go == null)
            return;

        CustomAnimationModifier[] modifiers = go.GetComponents<CustomAnimationModifier>();
        float speedKoef = 0f;
        for (int i = 0; i < modifiers.Length; i++)
        {
            CustomAnimationModifier modifier = modifiers[i];
            if (i == 0 && modifier.StartTime > 0f)
            {
                var dummyModifier = go.AddComponent<CustomAnimationModifier>();
                dummyModifiers.Add(dummyModifier);
                dummyModifier.EndTime = modifier.StartTime - 0.00001f;
                animationModifiers.Add(dummyModifier);
            }
            speedKoef += (1f - modifier.SpeedKoef);
            animationModifiers.Add(modifier);
        }

        if (modifiers.Length > 0)
        {
            CustomAnimationModifier lastModifier = modifiers[modifiers.Length - 1];

            if (lastModifier.EndTime < AnimationDuration)
            {
                var dummyModifier = go.AddComponent<CustomAnimationModifier>();
                dummyModifiers.Add(dummyModifier);
                dummyModifier.StartTime = lastModifier.EndTime;
                dummyModifier.EndTime = AnimationDuration;
                // Example: factors 0.5 and 0.8 with the last modifier ending at 1.5 in a 2 s
                // animation give 0.5 + 0.2 + 0.5 = 1.2. A non-positive result keeps the filler out
                // of the list.
                dummyModifier.SpeedKoef = speedKoef + dummyModifier.EndTime - dummyModifier.StartTime;
                if (dummyModifier.SpeedKoef > 0)
                {
                    animationModifiers.Add(dummyModifier);
                }
            }
        }
    }
    #endregion
}
