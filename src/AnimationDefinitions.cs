/// <summary>
/// Declares callbacks that receive the animation as an untyped object, plus enums for the animation
/// kind and the intro effect.
/// </summary>
public delegate void AnimationEndCallback(object anima);

public delegate void AnimationFinishDelegate(object anima);

public enum AnimationType
{
    APPEARANCE,
    CUSTOM,
    STATE_CHANGE,
    VANISHING,
    NONE
}

public enum IntroModeEffects
{
    Brightening,
    Darkening,
    None
}
