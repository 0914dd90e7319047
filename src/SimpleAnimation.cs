using System;

/// <summary>
/// Animation part of a ShotTransition, set in the Inspector: the clip to play and, for a layered
/// blend, the clip blended over it (empty for none).
/// </summary>
[Serializable]
public class SimpleAnimation
{
	public string Clip = "";
	public string ClipBlend = "";
}
