using System;
using UnityEngine;

// Token: 0x020000A2 RID: 162
public class UIAbilityButton : UIComplexImageButton
{
	// Token: 0x040004C8 RID: 1224
	public UISprite Background;

	// Token: 0x040004C9 RID: 1225
	public UISprite Plate;

	// Token: 0x040004CA RID: 1226
	public UISprite Shadow;

	// Token: 0x040004CB RID: 1227
	public UISprite SelectionOverlay;

	// Token: 0x040004CC RID: 1228
	public UISprite Arrow;

	// Token: 0x040004CD RID: 1229
	public UITexture IconTexture;

	// Token: 0x040004CE RID: 1230
	public UILabel HeaderLabel;

	// Token: 0x040004CF RID: 1231
	public UILabel StateLabel;

	// Token: 0x040004D0 RID: 1232
	public UILabel LevelLabel;

	// Token: 0x040004D1 RID: 1233
	public UILabel LockLabel;

	// Token: 0x040004D2 RID: 1234
	public UILabel RequirementsLabel;

	// Token: 0x040004D3 RID: 1235
	public UIComplexImageButton ActionButton;

	// Token: 0x060005C5 RID: 1477 RVA: 0x00041CB0 File Offset: 0x0003FEB0
	public void updateData()
	{
		// Background phases come in normal/active pairs for each type, in the order of
		// BackgroundStates. For example, Telekinesis (1) when ACTIVATED gives 1*2+1 = 3, which is
		// TELEKINESES_ACTIVE. The Types order must match those pairs.
		this.Background.Phase = (int)this.Type * 2 + ((this.State != UIAbilityButton.States.ACTIVATED) ? 0 : 1);
		// The plate uses the same phase as the background.
		this.Plate.Phase = this.Background.Phase;
		this.SelectionOverlay.alpha = ((this.State != UIAbilityButton.States.ACTIVATED) ? 0f : 1f);
		// The shadow shows only for LEARNED and CAN_NOT_BE_LEARNED_YET.
		this.Shadow.alpha = ((this.State != UIAbilityButton.States.ACTIVATED && this.State != UIAbilityButton.States.CAN_BE_LEARNED) ? 1f : 0f);
		// The requirement and lock texts appear only in CAN_NOT_BE_LEARNED_YET and are empty in
		// every other state.
		this.RequirementsLabel.text = ((this.State != UIAbilityButton.States.CAN_NOT_BE_LEARNED_YET) ? string.Empty : this.Requirement);
		this.LockLabel.text = ((this.State != UIAbilityButton.States.CAN_NOT_BE_LEARNED_YET) ? string.Empty : Localization.Instance.Get("Abilities.Unavailable"));
		this.LevelLabel.text = UITools.ConvertToRomanNumerals(this.Level);
		this.HeaderLabel.text = this.Name;
		// Label phase 1 is used for ACTIVATED and 0 for everything else, matching LabelStates.
		this.StateLabel.Phase = ((this.State != UIAbilityButton.States.ACTIVATED) ? 0 : 1);
		// The text is cleared first, so the two learnable states show no state text.
		this.StateLabel.text = string.Empty;
		switch (this.State)
		{
		case UIAbilityButton.States.LEARNED:
			this.StateLabel.text = Localization.Instance.Get("Abilities.States.Learned");
			break;
		case UIAbilityButton.States.ACTIVATED:
			this.StateLabel.text = Localization.Instance.Get("Abilities.States.Activated");
			break;
		}
		// The learn button appears only in CAN_BE_LEARNED.
		this.ActionButton.Visible = (this.State == UIAbilityButton.States.CAN_BE_LEARNED);
		if (this.ActionButton.Visible)
		{
			// The CrystalTypes value is used directly as the button phase, so the phase order must
			// follow that enum.
			this.ActionButton.Phase = (int)this.CrystalType;
			this.ActionButton.SetText(Localization.Instance.Get("Abilities.LearnFor"));
			// The cost goes into label 1, next to the "learn for" text in label 0.
			this.ActionButton.SetText(1, this.Cost);
			// The handler is assigned, not added, so calling updateData again never stacks clicks.
			this.ActionButton.onClick = delegate(UIComplexImageButton b)
			{
				AbilitiesController.Instance.OnAbilityLearnClick(this);
			};
		}
	}

	// Token: 0x170003E3 RID: 995
	// (get) Token: 0x060005C6 RID: 1478 RVA: 0x00041F05 File Offset: 0x00040105
	// (set) Token: 0x060005C7 RID: 1479 RVA: 0x00041F0D File Offset: 0x0004010D
	public UICrystalItem.CrystalTypes CrystalType { get; set; }

	// Token: 0x170003E4 RID: 996
	// (get) Token: 0x060005C8 RID: 1480 RVA: 0x00041F16 File Offset: 0x00040116
	// (set) Token: 0x060005C9 RID: 1481 RVA: 0x00041F1E File Offset: 0x0004011E
	public string Requirement { get; set; }

	// Token: 0x170003E5 RID: 997
	// (get) Token: 0x060005CA RID: 1482 RVA: 0x00041F27 File Offset: 0x00040127
	// (set) Token: 0x060005CB RID: 1483 RVA: 0x00041F2F File Offset: 0x0004012F
	public string RequirementInformation { get; set; }

	// Token: 0x170003E6 RID: 998
	// (get) Token: 0x060005CC RID: 1484 RVA: 0x00041F38 File Offset: 0x00040138
	// (set) Token: 0x060005CD RID: 1485 RVA: 0x00041F40 File Offset: 0x00040140
	public string Cost { get; set; }

	// Token: 0x170003E7 RID: 999
	// (get) Token: 0x060005CE RID: 1486 RVA: 0x00041F49 File Offset: 0x00040149
	// (set) Token: 0x060005CF RID: 1487 RVA: 0x00041F51 File Offset: 0x00040151
	public string Name { get; set; }

	// Token: 0x170003E8 RID: 1000
	// (get) Token: 0x060005D0 RID: 1488 RVA: 0x00041F5A File Offset: 0x0004015A
	// (set) Token: 0x060005D1 RID: 1489 RVA: 0x00041F62 File Offset: 0x00040162
	public int Level { get; set; }

	// Token: 0x170003E9 RID: 1001
	// (get) Token: 0x060005D2 RID: 1490 RVA: 0x00041F6B File Offset: 0x0004016B
	// (set) Token: 0x060005D3 RID: 1491 RVA: 0x00041F73 File Offset: 0x00040173
	public UIAbilityButton.Types Type { get; set; }

	// Token: 0x170003EA RID: 1002
	// (get) Token: 0x060005D4 RID: 1492 RVA: 0x00041F7C File Offset: 0x0004017C
	// (set) Token: 0x060005D5 RID: 1493 RVA: 0x00041F84 File Offset: 0x00040184
	public UIAbilityButton.States State { get; set; }

	// Token: 0x170003EB RID: 1003
	// (get) Token: 0x0600065A RID: 1626 RVA: 0x0004474D File Offset: 0x0004294D
	// (set) Token: 0x0600065B RID: 1627 RVA: 0x00044755 File Offset: 0x00042955
	public AbilityStaticInfo Ability { get; set; }

	// Token: 0x170003EC RID: 1004
	// (set) Token: 0x0600065C RID: 1628 RVA: 0x0004475E File Offset: 0x0004295E
	public string IconName
	{
		set
		{
			// The texture is loaded from Textures/<quality path>/Icons/Abilities/<value>, and no
			// fallback name is given.
			UITexturesManager.LoadTexture(this.IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/Abilities/", value, null, true);
			this.IconTexture.MarkAsChangedLite();
		}
	}

	// Token: 0x020000A3 RID: 163
	public enum Types
	{
		// Token: 0x040004D6 RID: 1238
		Destruction,
		// Token: 0x040004D7 RID: 1239
		Telekinesis,
		// Token: 0x040004D8 RID: 1240
		Energy
	}

	// Token: 0x020000A4 RID: 164
	public enum States
	{
		// Token: 0x040004D9 RID: 1241
		LEARNED,
		// Token: 0x040004DA RID: 1242
		ACTIVATED,
		// Token: 0x040004DB RID: 1243
		CAN_BE_LEARNED,
		// Token: 0x040004DC RID: 1244
		CAN_NOT_BE_LEARNED_YET
	}

	// Token: 0x020000A5 RID: 165
	private enum BackgroundStates
	{
		// Token: 0x040004DE RID: 1246
		FLAMES_NORMAL,
		// Token: 0x040004DF RID: 1247
		FLAMES_ACTIVE,
		// Token: 0x040004E0 RID: 1248
		TELEKINESES_NORMAL,
		// Token: 0x040004E1 RID: 1249
		TELEKINESES_ACTIVE,
		// Token: 0x040004E2 RID: 1250
		LIGHTNING_NORMAL,
		// Token: 0x040004E3 RID: 1251
		LIGHTNING_ACTIVE
	}

	// Token: 0x020000A6 RID: 166
	private enum LabelStates
	{
		// Token: 0x040004E5 RID: 1253
		LEARNED,
		// Token: 0x040004E6 RID: 1254
		ACTIVATED
	}

	// Token: 0x020000A7 RID: 167
	public enum ArrowStates
	{
		// Token: 0x040004E8 RID: 1256
		DOWN_RED,
		// Token: 0x040004E9 RID: 1257
		UP_RED,
		// Token: 0x040004EA RID: 1258
		DOWN_BLUE,
		// Token: 0x040004EB RID: 1259
		UP_BLUE,
		// Token: 0x040004EC RID: 1260
		DOWN_GREEN,
		// Token: 0x040004ED RID: 1261
		UP_GREEN,
		// Token: 0x040004EE RID: 1262
		NONE
	}
}
