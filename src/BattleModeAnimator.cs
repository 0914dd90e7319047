using UnityEngine;

// Token: 0x02000192 RID: 402
[RequireComponent(typeof(BattleUIView))]
public class BattleModeAnimator : MonoBehaviour
{
	// Token: 0x04000CE2 RID: 3298
	private BattleUIView battleView;

	// Token: 0x04000CE3 RID: 3299
	public float Y = 3.735944E+09f;

	// Token: 0x06000FC2 RID: 4034 RVA: 0x0006F56A File Offset: 0x0006D76A
	private void Start()
	{
		this.battleView = base.GetComponent<BattleUIView>();
		if (this.battleView == null)
		{
			Debug.Log("Invalid animation script usage!");
		}
	}

	// Token: 0x06000FC3 RID: 4035 RVA: 0x0006F58F File Offset: 0x0006D78F
	public void Reset()
	{
		// The pending Y is applied once more before it goes back to the value that means "unset".
		this.LateUpdate();
		this.Y = 3.735944E+09f;
	}

	// Token: 0x06000FC4 RID: 4036 RVA: 0x0006F5A2 File Offset: 0x0006D7A2
	public void LateUpdate()
	{
		// Y keeps its default value until something sets it; while it does, the panels are not
		// moved.
		if (this.Y != 3.735944E+09f)
		{
			// Y is rounded, so every panel group is placed on a whole unit and they all share the
			// same value.
			UITools.RepositionY(this.battleView.BottomLeftPanelItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.BottomRightPanelItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.CenteredItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.BottomLeftItems, Mathf.Round(this.Y), false);
			UITools.RepositionY(this.battleView.BottomRightItems, Mathf.Round(this.Y), false);
		}
	}
}
