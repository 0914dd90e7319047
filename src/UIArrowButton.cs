using System;
using UnityEngine;

// Token: 0x020000AD RID: 173
[ExecuteInEditMode]
public class UIArrowButton : UICustomCollisionButton
{
	/// <summary>
	/// These are layer indexes in the order findLayers assigns them. They must match the layer
	/// order in the button's sprite data.
	/// </summary>
	private const int BackgroundGlowSpriteIndex = 0;

	private const int ArrowBackgroundSpriteIndex = 1;

	private const int OverlayGlowSpriteIndex = 2;

	private const int ArrowSpriteIndex = 3;

	/// <summary>
	/// These two are public because the old-state layers use the same ship indexes.
	/// </summary>
	public const int ShipBackgroundIndex = 4;

	public const int ShipIconIndex = 5;

	// Token: 0x04000513 RID: 1299
	public UISprite Background;

	// Token: 0x04000514 RID: 1300
	public UISprite ArrowBackground;

	// Token: 0x04000515 RID: 1301
	public UISprite Overlay;

	// Token: 0x04000516 RID: 1302
	public UISprite Arrow;

	// Token: 0x04000517 RID: 1303
	public UISprite ShipBackground;

	// Token: 0x04000518 RID: 1304
	public UISprite ShipIcon;

	// Token: 0x04000519 RID: 1305
	public UISprite OldShipBackground;

	// Token: 0x0400051A RID: 1306
	public UISprite OldShipIcon;

	// Token: 0x0400051B RID: 1307
	public UISprite EliteIcon;

	// Token: 0x0400051C RID: 1308
	public UITexture Image;

	// Token: 0x0400051D RID: 1309
	public Color[] BackgroundsColors = new Color[16];

	// Token: 0x0400051E RID: 1310
	public Color[] ArrowsColors = new Color[16];

	// Token: 0x0400051F RID: 1311
	public Color[] SelectedBackgroundsColors = new Color[16];

	// Token: 0x04000520 RID: 1312
	public Color[] SelectedArrowsColors = new Color[16];

	// Token: 0x04000521 RID: 1313
	public Color[] QuestArrowsColors = new Color[16];

	// Token: 0x04000522 RID: 1314
	public string[] FarthestObjectBackgroundSpriteNames = new string[16];

	// Token: 0x04000523 RID: 1315
	public string[] FarthestObjectArrowSpriteNames = new string[16];

	// Token: 0x04000527 RID: 1319
	private float squareAdditionalCollisionRadius;

	// Token: 0x0400052A RID: 1322
	private int maxTypeIndex;

	// Token: 0x0400052B RID: 1323
	private bool bQuestObject;

	// Token: 0x0400052C RID: 1324
	private bool bFarthestObject;

	// Token: 0x0400052D RID: 1325
	private bool bElite;

	// Token: 0x0400052E RID: 1326
	private string iconName = string.Empty;

	// Token: 0x06000630 RID: 1584 RVA: 0x000444D8 File Offset: 0x000426D8
	public override void Awake()
	{
		base.Awake();
		this.maxTypeIndex = Enum.GetValues(typeof(ArrowType)).Length;
		// An optional sphere on Contents provides the extra hit radius, stored squared (radius 3
		// gives 9). When that sphere is disabled, custom collisions are turned on.
		SphereCollider component = this.Contents.GetComponent<SphereCollider>();
		if (component != null)
		{
			this.squareAdditionalCollisionRadius = component.radius * component.radius;
			this.UseCustomCollisions = !component.enabled;
		}
		// The layers must be found before updateColors runs, because it colors these fields.
		this.ForEachSprite(new UIComplexImageButton.ProcessSprite(this.findLayers));
		// Only the ship layers are taken from the old states.
		base.ForEachSprite(this.OldStates, new UIComplexImageButton.ProcessSprite(this.findOldShipLayers));
		this.updateColors();
		// Ship icons are halved and rounded once in Awake. A scale of 64 gives 32, and 45 gives 22
		// because Mathf.Round sends 22.5 to the even number.
		float value = Mathf.Round(this.ShipIcon.cachedTransform.localScale.x * 0.5f);
		float value2 = Mathf.Round(this.ShipIcon.cachedTransform.localScale.y * 0.5f);
		UITools.SetScaleXY(this.ShipIcon.cachedTransform, value, value2);
		// The old ship icon takes the new icon's halved scale, not half of its own.
		UITools.SetScaleXY(this.OldShipIcon.cachedTransform, value, value2);
	}

	// Token: 0x06000631 RID: 1585 RVA: 0x000082EE File Offset: 0x000064EE
	public override void Update()
	{
		base.Update();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// This releases the texture that Checked loads into Image.
		UITexturesManager.UnloadTexture(this.Image);
	}

	// Token: 0x06000634 RID: 1588 RVA: 0x00044604 File Offset: 0x00042804
	public override string GetPhaseDescription(int phase)
	{
		// Phases past ArrowType use the base description; otherwise the enum name is returned.
		if (phase >= this.maxTypeIndex)
		{
			return base.GetPhaseDescription(phase);
		}
		return ((ArrowType)phase).ToString();
	}

	// Token: 0x06000635 RID: 1589 RVA: 0x00044627 File Offset: 0x00042827
	public override void OnPressCallback(bool bPressed)
	{
		base.OnPressCallback(bPressed);
		// While the button is pressed, the selected color set is used.
		if (this.bAnimate)
		{
			this.updateColors();
		}
	}

	// Token: 0x06000636 RID: 1590 RVA: 0x0004463F File Offset: 0x0004283F
	protected override void onPhaseChange()
	{
		base.onPhaseChange();
		this.updateColors();
	}

	// Token: 0x06000637 RID: 1591 RVA: 0x00044650 File Offset: 0x00042850
	protected override void changeSpriteDepth(UISprite sprite, int index)
	{
		int num = 0;
		if (sprite == this.Background || sprite == this.ArrowBackground)
		{
			// Both background layers sit one step above their base depth when checked and one step
			// below when not. Every other layer uses getDepthDelta.
			num = ((!this.Checked) ? -1 : 1);
		}
		else
		{
			num = this.getDepthDelta();
		}
		sprite.depth += num;
	}

	// Token: 0x06000638 RID: 1592 RVA: 0x00084E7C File Offset: 0x0008307C
	private void findLayers(UISprite sprite, int index)
	{
		// The index order is background glow, arrow background, overlay glow, arrow, ship
		// background, ship icon, matching the constants above.
		if (index == 0)
		{
			this.Background = sprite;
		}
		else if (index == 1)
		{
			this.ArrowBackground = sprite;
		}
		else if (index == 2)
		{
			this.Overlay = sprite;
		}
		else if (index == 3)
		{
			this.Arrow = sprite;
		}
		else if (index == 4)
		{
			this.ShipBackground = sprite;
		}
		else if (index == 5)
		{
			this.ShipIcon = sprite;
		}
	}

	// Token: 0x06000639 RID: 1593 RVA: 0x00084EF0 File Offset: 0x000830F0
	private void findOldShipLayers(UISprite sprite, int index)
	{
		if (index == 4)
		{
			this.OldShipBackground = sprite;
		}
		else if (index == 5)
		{
			this.OldShipIcon = sprite;
		}
	}

	// Token: 0x0600063A RID: 1594 RVA: 0x00084F18 File Offset: 0x00083118
	private void updateColors()
	{
		// Phase indexes every color array, so it must be a valid index into them (16 entries by
		// default).
		Color color = (this.Checked || this.bPressed) ? this.SelectedBackgroundsColors[this.Phase] : this.BackgroundsColors[this.Phase];
		Color color2 = (this.Checked || this.bPressed) ? this.SelectedArrowsColors[this.Phase] : this.ArrowsColors[this.Phase];
		// The quest color overrides the selection color, but only on the arrow and the overlay.
		if (this.QuestObject)
		{
			color2 = this.QuestArrowsColors[this.Phase];
		}
		this.updateSpriteColor(this.Background, color);
		this.updateSpriteColor(this.ArrowBackground, color);
		this.updateSpriteColor(this.ShipBackground, color);
		this.updateSpriteColor(this.Overlay, color2);
		this.updateSpriteColor(this.Arrow, color2);
	}

	// Token: 0x0600063B RID: 1595 RVA: 0x00044681 File Offset: 0x00042881
	private void updateSpriteColor(UISprite sprite, Color color)
	{
		if (sprite != null)
		{
			// Each sprite keeps its own alpha, so fades applied elsewhere survive a color change.
			color.a = sprite.color.a;
			sprite.color = color;
		}
	}

	// Token: 0x170003F2 RID: 1010
	// (get) Token: 0x06000619 RID: 1561 RVA: 0x0004456E File Offset: 0x0004276E
	// (set) Token: 0x0600061A RID: 1562 RVA: 0x0004457B File Offset: 0x0004277B
	public ArrowType Type
	{
		get
		{
			return (ArrowType)this.Phase;
		}
		set
		{
			this.Phase = (int)value;
		}
	}

	// Token: 0x170003F3 RID: 1011
	// (get) Token: 0x0600061B RID: 1563 RVA: 0x00044584 File Offset: 0x00042784
	// (set) Token: 0x0600061C RID: 1564 RVA: 0x0004458C File Offset: 0x0004278C
	public bool QuestObject
	{
		get
		{
			return this.bQuestObject;
		}
		set
		{
			this.bQuestObject = value;
			this.updateColors();
		}
	}

	// Token: 0x170003F4 RID: 1012
	// (get) Token: 0x0600061D RID: 1565 RVA: 0x0004459B File Offset: 0x0004279B
	// (set) Token: 0x0600061E RID: 1566 RVA: 0x000845C4 File Offset: 0x000827C4
	public bool FarthestObject
	{
		get
		{
			return this.bFarthestObject;
		}
		set
		{
			if (this.bFarthestObject != value)
			{
				this.bFarthestObject = value;
				// A farthest object cannot be clicked and its collision radius is zero; clearing
				// the flag brings back sphereCollisionRadius.
				this.Clickable = !this.bFarthestObject;
				if (this.sphereCollision != null)
				{
					this.sphereCollision.radius = ((!this.bFarthestObject) ? this.sphereCollisionRadius : 0f);
				}
				if (this.bFarthestObject)
				{
					// It is unchecked first, which also hides Image and EliteIcon.
					this.Checked = false;
					// Each phase has its own farthest-object sprite names, and these are looked up
					// by Phase.
					this.Background.spriteName = this.FarthestObjectBackgroundSpriteNames[this.Phase];
					this.Background.MakePixelPerfect();
					this.Arrow.spriteName = this.FarthestObjectArrowSpriteNames[this.Phase];
					this.Arrow.MakePixelPerfect();
					// The arrow background and overlay are switched to the "dummy" sprite while
					// the object is farthest.
					this.ArrowBackground.spriteName = "dummy";
					this.ArrowBackground.MakePixelPerfect();
					this.Overlay.spriteName = "dummy";
					this.Overlay.MakePixelPerfect();
				}
				else
				{
					// Leaving farthest mode restores the normal sprites from the phase data.
					this.ForEachSprite(this.Contents, new UIComplexImageButton.ProcessSprite(this.updateSprites));
				}
				this.updateColors();
			}
		}
	}

	// Token: 0x170003F5 RID: 1013
	// (get) Token: 0x0600061F RID: 1567 RVA: 0x000446A0 File Offset: 0x000428A0
	// (set) Token: 0x06000620 RID: 1568 RVA: 0x00084734 File Offset: 0x00082934
	public float Alpha
	{
		get
		{
			// The getter reads only Background, while the setter changes every layer.
			return this.Background.alpha;
		}
		set
		{
			UITools.SetWidgetAlpha(this.Background, value);
			UITools.SetWidgetAlpha(this.ArrowBackground, value);
			UITools.SetWidgetAlpha(this.Overlay, value);
			UITools.SetWidgetAlpha(this.Arrow, value);
			UITools.SetWidgetAlpha(this.ShipBackground, value);
			UITools.SetWidgetAlpha(this.ShipIcon, value);
			UITools.SetWidgetAlpha(this.Image, value);
			UITools.SetWidgetAlpha(this.EliteIcon, value);
		}
	}

	// Token: 0x170003F6 RID: 1014
	// (get) Token: 0x06000621 RID: 1569 RVA: 0x000446A8 File Offset: 0x000428A8
	// (set) Token: 0x06000622 RID: 1570 RVA: 0x000447C8 File Offset: 0x000429C8
	public float Angle
	{
		get
		{
			return this.cachedTransform.localEulerAngles.z;
		}
		set
		{
			UITools.SetRotationZ(this.cachedTransform, value);
			// The ship layers get the negated angle, which undoes the arrow's rotation on them.
			UITools.SetRotationZ(this.ShipBackground.cachedTransform, -value);
			UITools.SetRotationZ(this.ShipIcon.cachedTransform, -value);
			UITools.SetRotationZ(this.Image.cachedTransform, -value);
			UITools.SetRotationZ(this.EliteIcon.cachedTransform, -value);
			UITools.SetRotationZ(this.OldShipBackground.cachedTransform, -value);
			UITools.SetRotationZ(this.OldShipIcon.cachedTransform, -value);
		}
	}

	// Token: 0x170003F7 RID: 1015
	// (get) Token: 0x06000623 RID: 1571 RVA: 0x000446BD File Offset: 0x000428BD
	// (set) Token: 0x06000624 RID: 1572 RVA: 0x00084874 File Offset: 0x00082A74
	public bool Inverse
	{
		get
		{
			return (this.cachedTransform.localRotation * Vector3.forward).z < 0f;
		}
		set
		{
			// Inverse mirrors the button with a 180-degree Y turn, and the ship layers get the
			// opposite turn.
			float value2 = (!value) ? 0f : 180f;
			UITools.SetRotationY(base.transform, value2);
			UITools.SetRotationY(this.ShipBackground.cachedTransform, -value2);
			UITools.SetRotationY(this.ShipIcon.cachedTransform, -value2);
			UITools.SetRotationY(this.Image.cachedTransform, -value2);
			UITools.SetRotationY(this.EliteIcon.cachedTransform, -value2);
			UITools.SetRotationY(this.OldShipBackground.cachedTransform, -value2);
			UITools.SetRotationY(this.OldShipIcon.cachedTransform, -value2);
		}
	}

	// Token: 0x170003F8 RID: 1016
	// (get) Token: 0x06000625 RID: 1573 RVA: 0x000446C5 File Offset: 0x000428C5
	// (set) Token: 0x06000626 RID: 1574 RVA: 0x000446CD File Offset: 0x000428CD
	public bool IsElite
	{
		get
		{
			return this.bElite;
		}
		set
		{
			this.bElite = value;
			// The elite icon is visible only while the button is checked.
			this.EliteIcon.Visible = (this.Checked && value);
		}
	}

	// Token: 0x170003F9 RID: 1017
	// (get) Token: 0x06000627 RID: 1575 RVA: 0x000446E9 File Offset: 0x000428E9
	public float SquareAdditionalCollisionRadius
	{
		get
		{
			return this.squareAdditionalCollisionRadius;
		}
	}

	// Token: 0x170003FB RID: 1019
	// (get) Token: 0x06000629 RID: 1577 RVA: 0x00044702 File Offset: 0x00042902
	// (set) Token: 0x0600062A RID: 1578 RVA: 0x00084930 File Offset: 0x00082B30
	public string IconName
	{
		get
		{
			return this.iconName;
		}
		set
		{
			this.iconName = value;
			// The ship icon sprite layer is set to "dummy" in every state; the ship picture comes
			// from Image, which Checked loads.
			this.SetLayerSprite(5, "dummy", "dummy", "dummy", "dummy", "dummy");
			if (!this.Disabled && this.bChecked)
			{
				this.ShipIcon.spriteName = "dummy";
			}
		}
	}

	// Token: 0x170003FE RID: 1022
	// (get) Token: 0x0600063C RID: 1596 RVA: 0x000084FA File Offset: 0x000830FA
	// (set) Token: 0x0600063D RID: 1597 RVA: 0x00044733 File Offset: 0x00042933
	public override bool Checked
	{
		get
		{
			return base.Checked;
		}
		set
		{
			base.Checked = value;
			// Colors are refreshed on every set, including when Checked does not change.
			this.updateColors();
			if (!this.bChecked)
			{
				this.Image.Visible = false;
				this.EliteIcon.Visible = false;
			}
			else
			{
				// The ship texture is loaded by IconName from the quality folder, falling back to
				// noIcon.
				UITexturesManager.LoadTexture(this.Image, "Textures/" + UIQuality.GetPath(false) + "/Icons/Ships/", this.IconName, "noIcon", true);
				this.Image.MarkAsChangedLite();
				this.Image.Visible = true;
				this.EliteIcon.Visible = this.IsElite;
			}
		}
	}
}
