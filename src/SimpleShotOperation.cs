using System;

/// <summary>
/// Camera shot of a ShotTransition, set in the Inspector; ShotTransition only tests whether one is
/// present (HasCameraShot), so it holds no data of its own here.
/// </summary>
[Serializable]
public class SimpleShotOperation
{
}
