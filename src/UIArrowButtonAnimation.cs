/*
 * After the base fills its alpha tables, slots 4 and 5, the ship background and ship icon layers
 * of UIArrowButton, take the background and overlay alpha values.
 */
using UnityEngine;

[RequireComponent(typeof(UIArrowButton))]
[ExecuteInEditMode]
public class UIArrowButtonAnimation : UIButtonAnimation
{
	protected override void fillStatesArrays()
	{
		base.fillStatesArrays();
		this.newStatesAlpha[4] = this.NewStateBackgroundAlpha;
		this.newStatesAlpha[5] = this.NewStateOverlayAlpha;
		this.oldStatesAlpha[4] = this.OldStateBackgroundAlpha;
		this.oldStatesAlpha[5] = this.OldStateOverlayAlpha;
	}
}
