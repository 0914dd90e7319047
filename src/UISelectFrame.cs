/*
 * A target frame built from the select prefab that plays select, deselect and default clips and
 * falls back to the default clip once a clip ends.
 */
using UnityEngine;

/// <summary>
/// UISelectFrame - Рамка для отмеченого объетка
/// </summary>

public class UISelectFrame : UITargetFrame {
	private readonly string		selectAnim		= "FX_SelectFrame_Select";
	private readonly string		deselectAnim	= "FX_SelectFrame_Deselect";
	private readonly string		defaultAnim		= "FX_SelectFrame_Default";

	private float timeForEndAnim = float.MaxValue;

	protected override GameObject getPrefab() {
		return FramePrefabController.FramePrefabController.Instance.getPrefabSelect( Type );
	}

	public void playStart () {
		playAnim( selectAnim );
	}

	public float playEnd () {
		return playAnim( deselectAnim );
	}

	public void playDefault () {
		playAnim( defaultAnim );
	}

	/// <summary>
	/// Plays the clip on every corner that has it and sets the end time from the last such corner's
	/// clip length; if no corner has the clip, the previous end time is returned.
	/// </summary>
	private float playAnim ( string anim ) {
		foreach ( UIFrame frame in this.frames ) {
			if ( frame.animation != null && frame.animation[anim] != null ) {
				frame.playAnim( anim );
				timeForEndAnim = SpaceTime.realtimeSinceStartup + frame.animation[anim].length;
			}
		}
		return	timeForEndAnim;
	}

	public override void tick () {
		base.tick();

		// Resetting to float.MaxValue after playing the default clip stops it from being restarted
		// on the next tick.
		if ( SpaceTime.realtimeSinceStartup >= timeForEndAnim ) {
			playAnim( defaultAnim );
			timeForEndAnim = float.MaxValue;
		}
	}
}
