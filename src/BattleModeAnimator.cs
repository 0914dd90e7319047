/*
 * Moves five item groups of the sibling BattleUIView to a shared vertical position each
 * LateUpdate, rounding Y to a whole number, except while Y still holds its initial sentinel value.
 */
using UnityEngine;

[RequireComponent(typeof(BattleUIView))]
public class BattleModeAnimator : MonoBehaviour
{
	private BattleUIView battleView;

	public float Y = 3.735944E+09f;

	private void Start()
	{
		this.battleView = base.GetComponent<BattleUIView>();
		if (this.battleView == null)
		{
			Debug.Log("Invalid animation script usage!");
		}
	}

	public void Reset()
	{
		// Applies the current Y once more before restoring the sentinel, which then stops the
		// repositioning.
		this.LateUpdate();
		this.Y = 3.735944E+09f;
	}

	public void LateUpdate()
	{
		if (this.Y != 3.735944E+09f)
		{
			UITools.RepositionY(this.battleView.BottomLeftPanelItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.BottomRightPanelItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.CenteredItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.BottomLeftItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.BottomRightItems, Mathf.Round(this.Y), false);
		}
	}
}
