/*
 * Cooldown button that can draw its icon as a texture instead of a sprite and can show a highlight
 * sprite. For layer index 1, updateSprites hides the sprite and loads into IconTexture a texture
 * named by the sprite-name list that matches the button's state. All other layers go to the base.
 */
using System;
using UnityEngine;

public class UIBattleCooldownButton : UICooldownImageButton
{
	public UITexture IconTexture;

	public UISprite HilightIcon;

	public override void Awake()
	{
		base.Awake();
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

	/// <summary>
	/// Refreshes every layer unconditionally, while setIconSprites refreshes only when
	/// SetLayerSprite returns true.
	/// </summary>
	public void forceUpdate()
	{
		this.ForEachSprite(new UIComplexImageButton.ProcessSprite(this.updateSprites));
	}

	protected override void updateSprites(UISprite sprite, int index)
	{
		if (this.IconTexture != null && index == 1)
		{
			sprite.Visible = false;
			float alpha = this.IconTexture.alpha;
			string key = "noIcon";
			// The first matching branch wins: custom when enabled and checked, then disabled,
			// pushed and normal, each only if its list reaches index 1; if none matches, the key
			// stays noIcon.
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
			// A dummy name keeps whatever texture is already loaded.
			if (key != "dummy")
			{
				UITexturesManager.LoadTexture(this.IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/" + this.TexturesFolderName + "/", key, "noIcon", true);
				this.IconTexture.MarkAsChangedLite();
			}
			// During a phase change the texture's earlier alpha is put back after loading.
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

	public string TexturesFolderName { get; set; }

	public bool Hilight
	{
		get
		{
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
