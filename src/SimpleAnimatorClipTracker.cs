using System;

/// <summary>
/// Optional animator clip tracker of a ShotTransition; the code only stores a reference to it.
/// </summary>
[Serializable]
public class SimpleAnimatorClipTracker
{
}
