/*
 * Interpolates a Color from StartValue to TargetValue over AnimationDuration seconds of UTC
 * wall-clock time. It moves either linearly or in segments built from CustomAnimationModifier
 * components on the parent GameObject. StartAnimation must run first: it rebuilds the segments and
 * records the start time. GetValue then recomputes the colour from elapsed time on each call; on
 * completion it snaps to the target, clears the animating flag and invokes Callback with
 * CallbackUserData. IsAnimating reads the colour stored by the last GetValue call, so it only
 * changes as GetValue is polled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class ColorAnimation
{
    public float AnimationDuration { get; set; }
    public Color StartValue { get; set; }
    public Color TargetValue { get; set; }
    public AnimationEndDelegate Callback;
    public object CallbackUserData;
    private System.DateTime AnimationStartTime = System.DateTime.MinValue;
    private Color CurValue = Color.white;
    private GameObject parent;
    private List<CustomAnimationModifier> animationModifiers = new List<CustomAnimationModifier>();
    /// <summary>
    /// Static, so the list is shared by every ColorAnimation: starting any instance destroys the
    /// filler components added by all the others.
    /// </summary>
    private static List<CustomAnimationModifier> fillerModifiers = new List<CustomAnimationModifier>();
    private bool bAnimating;

    public delegate void AnimationEndDelegate(object userData);


    public ColorAnimation(GameObject go)
    {
        parent = go;
    }


    public ColorAnimation(GameObject go, float duration, Color startValue, Color targetValue, AnimationEndDelegate callback, object userData)
    {
        AnimationDuration = duration;
        StartValue = startValue;
        TargetValue = targetValue;
        Callback = callback;
        CallbackUserData = userData;
        parent = go;
    }


    /// <summary>
    /// True only while started and not stopped, with a positive duration and with the last computed
    /// colour short of the target on at least one channel.
    /// </summary>
    public bool IsAnimating
    {
        get
        { return bAnimating && AnimationDuration > 0f && AnimationStartTime > System.DateTime.MinValue && !IsTargetValueReached; }
    }


    #region Custom logic
    /// <summary>
    /// Tests arrival for one channel, taking its direction into account: rising or flat channels
    /// finish when the value reaches or passes the target, falling ones when it drops to or below
    /// it. For example, with start 1 and target 0.2, a value of 0.1 counts as reached.
    /// </summary>
    private bool isValueReached(float initialValue, float targetValue, float curValue)
    {
        return (targetValue >= initialValue && curValue >= targetValue)
                || (targetValue < initialValue && curValue <= targetValue);
    }


    /// <summary>
    /// All four channels must have arrived; a channel whose start equals its target counts as
    /// arrived at once, because its value never moves.
    /// </summary>
    private bool IsTargetValueReached
    {
        get
        { return isValueReached(StartValue.r, TargetValue.r, CurValue.r) &&
                 isValueReached(StartValue.g, TargetValue.g, CurValue.g) &&
                 isValueReached(StartValue.b, TargetValue.b, CurValue.b) &&
                 isValueReached(StartValue.a, TargetValue.a, CurValue.a); }
    }
    #endregion


    #region Start

    public void StartAnimation()
    {
        InitializeModifiers(parent);

        AnimationStartTime = System.DateTime.UtcNow;
        CurValue = StartValue;
        bAnimating = true;
    }


    #endregion


    #region Stop

    public void StopAnimation()
    {
        AnimationStartTime = System.DateTime.MinValue;
        CurValue = Color.white;
        bAnimating = false;
    }


    #endregion


    #region Skip

    public void SkipToFinalFrame()
    {
        AnimationStartTime = System.DateTime.MinValue;
        CurValue = TargetValue;
        if (Callback != null)
        {
            Callback.Invoke(CallbackUserData);
        }
    }

    #endregion


    #region Get Data

    public Color GetValue()
    {
        float secondsPassed = (float)System.DateTime.UtcNow.Subtract(AnimationStartTime).TotalSeconds;
        if (animationModifiers.Count == 0)
        {
            // In the linear case each channel moves by its delta divided by the duration per
            // second, e.g. red 0→1 over 2 s gives 0.25 at 0.5 s.
            CurValue.r = StartValue.r + secondsPassed * ((TargetValue.r - StartValue.r) / AnimationDuration);
            CurValue.g = StartValue.g + secondsPassed * ((TargetValue.g - StartValue.g) / AnimationDuration);
            CurValue.b = StartValue.b + secondsPassed * ((TargetValue.b - StartValue.b) / AnimationDuration);
            CurValue.a = StartValue.a + secondsPassed * ((TargetValue.a - StartValue.a) / AnimationDuration);
        }
        else
        {
            // In the segment case the value is rebuilt from StartValue on each call. Each fully
            // passed segment adds length × SpeedKoef × delta / duration, and the segment
            // containing the current time adds its partial share.
            CurValue = StartValue;
            float timePassedWithoutModifier = 0f;

            for (int i = 0; i < animationModifiers.Count; i++)
            {
                CustomAnimationModifier modifier = animationModifiers[i];
                // Rate per second of the whole duration, e.g. 2 s gives 0.5.
                float modifierDurationKoef = 1f / AnimationDuration;

                // Trace: duration 2, red 0→1, one modifier from 0.5 to 1.5 s with SpeedKoef 0.5,
                // plus a leading filler with factor 1 that ends just under 0.5. At 1 s the filler
                // adds about 1 × 0.5 × 0.5 = 0.25 and the modifier adds (1 − 0.5) × 0.5 × 0.5 ≈
                // 0.125, giving 0.375.
                if (secondsPassed >= modifier.StartTime && secondsPassed <= modifier.EndTime)
                {
                    CurValue.r = CurValue.r + ((secondsPassed - timePassedWithoutModifier) * modifier.SpeedKoef * (TargetValue.r - StartValue.r) * modifierDurationKoef);
                    CurValue.g = CurValue.g + ((secondsPassed - timePassedWithoutModifier) * modifier.SpeedKoef * (TargetValue.g - StartValue.g) * modifierDurationKoef);
                    CurValue.b = CurValue.b + ((secondsPassed - timePassedWithoutModifier) * modifier.SpeedKoef * (TargetValue.b - StartValue.b) * modifierDurationKoef);
                    CurValue.a = CurValue.a + ((secondsPassed - timePassedWithoutModifier) * modifier.SpeedKoef * (TargetValue.a - StartValue.a) * modifierDurationKoef);
                    break;
                }
                else
                {
                    timePassedWithoutModifier += modifier.EndTime - modifier.StartTime;
                    CurValue.r = CurValue.r + (modifier.SpeedKoef * (modifier.EndTime - modifier.StartTime) * (TargetValue.r - StartValue.r) * modifierDurationKoef);
                    CurValue.g = CurValue.g + (modifier.SpeedKoef * (modifier.EndTime - modifier.StartTime) * (TargetValue.g - StartValue.g) * modifierDurationKoef);
                    CurValue.b = CurValue.b + (modifier.SpeedKoef * (modifier.EndTime - modifier.StartTime) * (TargetValue.b - StartValue.b) * modifierDurationKoef);
                    CurValue.a = CurValue.a + (modifier.SpeedKoef * (modifier.EndTime - modifier.StartTime) * (TargetValue.a - StartValue.a) * modifierDurationKoef);
                }
            }
        }

        // The animation ends either when every channel has arrived or when time passes the
        // duration; the colour is snapped to the target, so overshoot from the rate maths is never
        // returned.
        if (IsTargetValueReached || secondsPassed > AnimationDuration)
        {
            CurValue = TargetValue;
            bAnimating = false;

            if (Callback != null)
            {
                Callback.Invoke(CallbackUserData);
            }
        }

        return CurValue;
    }

    /// <summary>
    /// Builds segments from the CustomAnimationModifier components on go, in component order. A
    /// filler runs from zero to just before the first modifier when that modifier starts after
    /// zero; then come the modifiers themselves; then a trailing filler runs from the last
    /// modifier's end to AnimationDuration.
    /// </summary>
    private void InitializeModifiers(GameObject go)
    {
        animationModifiers.Clear();
        foreach (var filler in fillerModifiers)
        {
            if (filler != null)
                UnityEngine.Object.DestroyImmediate(filler);
        }
        fillerModifiers.Clear();
        CustomAnimationModifier[] modifiers = go.GetComponents<CustomAnimationModifier>();
        float speedKoef = 0f;
        for (int i = 0; i < modifiers.Length; i++)
        {
            CustomAnimationModifier modifier = modifiers[i];
            if (i == 0 && modifier.StartTime > 0f)
            {
                var dummyModifier = go.AddComponent<CustomAnimationModifier>();
                dummyModifier.EndTime = modifier.StartTime - 0.00001f;
                fillerModifiers.Add(dummyModifier);
                animationModifiers.Add(dummyModifier);
            }
            // Accumulates how much speed each modifier removes relative to 1, e.g. factors 0.5 and
            // 0.8 sum to 0.7.
            speedKoef += (1f - modifier.SpeedKoef);
            animationModifiers.Add(modifier);
        }

        if (modifiers.Length > 0)
        {
            CustomAnimationModifier lastModifier = modifiers[modifiers.Length - 1];

            if (lastModifier.EndTime < AnimationDuration)
            {
                var dummyModifier = go.AddComponent<CustomAnimationModifier>();
                dummyModifier.StartTime = lastModifier.EndTime;
                fillerModifiers.Add(dummyModifier);
                dummyModifier.EndTime = AnimationDuration;
                // From the trace above: 0.5 removed, last end 1.5, duration 2, so the trailing
                // factor is 0.5 + 2 − 1.5 = 1.0. A factor of zero or below leaves the filler on
                // the object but out of the list.
                dummyModifier.SpeedKoef = speedKoef + dummyModifier.EndTime - dummyModifier.StartTime;
                if (dummyModifier.SpeedKoef > 0f)
                {
                    animationModifiers.Add(dummyModifier);
                }
            }
        }
    }
    #endregion
}
