using System;
using UnityEngine;

// Token: 0x020000AF RID: 175
public class UIBattleCooldownButton : UICooldownImageButton
{
	// Token: 0x04000536 RID: 1334
	public UITexture IconTexture;

	// Token: 0x04000537 RID: 1335
	public UISprite HilightIcon;

	// Token: 0x06000640 RID: 1600 RVA: 0x000449CC File Offset: 0x00042BCC
	public override void Awake()
	{
		base.Awake();
		// HilightIcon is optional, so null is allowed here and in Hilight.
		if (this.HilightIcon != null)
		{
			this.HilightIcon.Visible = false;
		}
	}

	/// <summary>
	/// Icon layer names for the normal and the pressed look; the disabled look uses the normal one.
	/// </summary>
	public void setIconSprites(string normalSpriteName, string pushedSpriteName)
	{
		if (this.SetLayerSprite(UIComplexImageButton.OverlaySpriteIndex, normalSpriteName, pushedSpriteName, normalSpriteName))
		{
			this.ForEachSprite(this.Contents, new UIComplexImageButton.ProcessSprite(this.updateSprites));
		}
	}

	// Token: 0x06000642 RID: 1602 RVA: 0x00044A2B File Offset: 0x00042C2B
	public void forceUpdate()
	{
		this.ForEachSprite(new UIComplexImageButton.ProcessSprite(this.updateSprites));
	}

	// Token: 0x06000643 RID: 1603 RVA: 0x00085860 File Offset: 0x00083A60
	protected override void updateSprites(UISprite sprite, int index)
	{
		// Layer 1 is drawn with IconTexture and its sprite is hidden; all other layers use the
		// base logic.
		if (this.IconTexture != null && index == 1)
		{
			sprite.Visible = false;
			// The alpha is read before loading so it can be restored during a phase change.
			float alpha = this.IconTexture.alpha;
			string key = "noIcon";
			// Names are chosen in this order: custom when checked, then disabled, pressed, normal.
			// An index past the end of a list moves on to the next option and ends at noIcon.
			if (!this.Disabled && this.bChecked && index < this.CustomSpriteNames.Count)
			{
				key = this.CustomSpriteNames[index];
			}
			else if (this.Disabled && index < this.DisabledSpriteNames.Count)
			{
				key = this.DisabledSpriteNames[index];
			}
			else if (this.bPressed && index < this.PushedSpriteNames.Count)
			{
				key = this.PushedSpriteNames[index];
			}
			else if (!this.bPressed && index < this.NormalSpriteNames.Count)
			{
				key = this.NormalSpriteNames[index];
			}
			// The name "dummy" skips loading, so the current texture stays.
			if (key != "dummy")
			{
				UITexturesManager.LoadTexture(this.IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/" + this.TexturesFolderName + "/", key, "noIcon", true);
				this.IconTexture.MarkAsChangedLite();
			}
			if (this.bPhaseChange)
			{
				UITools.SetWidgetAlpha(this.IconTexture, alpha);
			}
		}
		else
		{
			base.updateSprites(sprite, index);
		}
	}

	// Token: 0x170003FC RID: 1020
	// (get) Token: 0x0600063F RID: 1599 RVA: 0x000449B0 File Offset: 0x00042BB0
	// (set) Token: 0x06000641 RID: 1601 RVA: 0x00044A1E File Offset: 0x00042C1E
	public string TexturesFolderName { get; set; }

	// Token: 0x170003FA RID: 1018
	// (get) Token: 0x06000644 RID: 1604 RVA: 0x00044A36 File Offset: 0x00042C36
	// (set) Token: 0x06000645 RID: 1605 RVA: 0x00044A51 File Offset: 0x00042C51
	public bool Hilight
	{
		get
		{
			// With no HilightIcon this reads false, and setting it does nothing.
			return this.HilightIcon != null && this.HilightIcon.Visible;
		}
		set
		{
			if (this.HilightIcon != null)
			{
				this.HilightIcon.Visible = value;
			}
		}
	}
}
