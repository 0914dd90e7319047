using System;
using UnityEngine;

// Token: 0x020000C7 RID: 199
[ExecuteInEditMode]
public class UIActionButton : UIComplexImageButton
{
	// Token: 0x04000633 RID: 1587
	private int maxTypeIndex;

	// Token: 0x06000694 RID: 1684 RVA: 0x00048169 File Offset: 0x00046369
	public override void Awake()
	{
		base.Awake();
		// This is the number of ActionType values. Any phase at or above it is not an action type.
		this.maxTypeIndex = Enum.GetValues(typeof(UIActionButton.ActionType)).Length;
	}

	// Token: 0x06000697 RID: 1687 RVA: 0x000481A1 File Offset: 0x000463A1
	public override string GetPhaseDescription(int phase)
	{
		// Phases past the enum use the base description; for example, phase 3 gives "MINE".
		if (phase >= this.maxTypeIndex)
		{
			return base.GetPhaseDescription(phase);
		}
		return ((UIActionButton.ActionType)phase).ToString();
	}

	// Token: 0x170003FF RID: 1023
	// (get) Token: 0x06000693 RID: 1683 RVA: 0x00048159 File Offset: 0x00046359
	// (set) Token: 0x06000695 RID: 1685 RVA: 0x00048167 File Offset: 0x00046367
	public UIActionButton.ActionType Type
	{
		get
		{
			// Type is just Phase cast to ActionType, so the enum order must match the button's
			// phase order.
			return (UIActionButton.ActionType)this.Phase;
		}
		set
		{
			this.Phase = (int)value;
		}
	}

	// Token: 0x020000C8 RID: 200
	public enum ActionType
	{
		// Token: 0x04000635 RID: 1589
		NONE,
		// Token: 0x04000636 RID: 1590
		ATTACK,
		// Token: 0x04000637 RID: 1591
		CHAT,
		// Token: 0x04000638 RID: 1592
		MINE,
		// Token: 0x04000639 RID: 1593
		PICK_UP,
		// Token: 0x0400063A RID: 1594
		LAND_ON_PLANET,
		// Token: 0x0400063B RID: 1595
		BOARD_STATION,
		// Token: 0x0400063C RID: 1596
		BOARD_SHIP
	}
}
