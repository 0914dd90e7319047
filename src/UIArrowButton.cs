/*
 * Direction arrow button whose phase is an ArrowType and indexes per-phase color and sprite-name
 * tables. Awake maps sprite layers by index to the named fields, reads an optional sphere collider
 * and halves the ship icon scale. After that, colors are recomputed whenever the phase, press,
 * checked or quest state changes. Checking the button loads the ship texture named by IconName and
 * shows the elite mark. Angle and Inverse give the ship layers the opposite rotation of the arrow.
 * Farthest mode swaps in special sprites and stops clicks.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UIArrowButton : UICustomCollisionButton
{
	/// <summary>
	/// Layer indices handed to findLayers; 4 and 5 are public and also pick the old-state ship
	/// layers.
	/// </summary>
	private const int BackgroundGlowSpriteIndex = 0;

	private const int ArrowBackgroundSpriteIndex = 1;

	private const int OverlayGlowSpriteIndex = 2;

	private const int ArrowSpriteIndex = 3;

	public const int ShipBackgroundIndex = 4;

	public const int ShipIconIndex = 5;

	public UISprite Background;

	public UISprite ArrowBackground;

	public UISprite Overlay;

	public UISprite Arrow;

	public UISprite ShipBackground;

	public UISprite ShipIcon;

	public UISprite OldShipBackground;

	public UISprite OldShipIcon;

	public UISprite EliteIcon;

	public UITexture Image;

	/// <summary>
	/// All per-phase tables are indexed by Phase, so every phase in use must be below 16.
	/// </summary>
	public Color[] BackgroundsColors = new Color[16];

	public Color[] ArrowsColors = new Color[16];

	public Color[] SelectedBackgroundsColors = new Color[16];

	public Color[] SelectedArrowsColors = new Color[16];

	public Color[] QuestArrowsColors = new Color[16];

	public string[] FarthestObjectBackgroundSpriteNames = new string[16];

	public string[] FarthestObjectArrowSpriteNames = new string[16];

	/// <summary>
	/// Squared radius of the sphere collider on Contents, read once in Awake: radius 3 gives 9; it
	/// stays zero when there is no collider.
	/// </summary>
	private float squareAdditionalCollisionRadius;

	private int maxTypeIndex;

	private bool bQuestObject;

	private bool bFarthestObject;

	private bool bElite;

	private string iconName = string.Empty;

	public override void Awake()
	{
		base.Awake();
		this.maxTypeIndex = Enum.GetValues(typeof(ArrowType)).Length;
		SphereCollider component = this.Contents.GetComponent<SphereCollider>();
		if (component != null)
		{
			this.squareAdditionalCollisionRadius = component.radius * component.radius;
			// A disabled sphere collider turns custom collisions on.
			this.UseCustomCollisions = !component.enabled;
		}
		this.ForEachSprite(new UIComplexImageButton.ProcessSprite(this.findLayers));
		// Only layers 4 and 5 of the old states are captured.
		base.ForEachSprite(this.OldStates, new UIComplexImageButton.ProcessSprite(this.findOldShipLayers));
		this.updateColors();
		// Halves and rounds the ship icon scale and gives both ship icons that size: 36 by 24
		// becomes 18 by 12.
		float value = Mathf.Round(this.ShipIcon.cachedTransform.localScale.x * 0.5f);
		float value2 = Mathf.Round(this.ShipIcon.cachedTransform.localScale.y * 0.5f);
		UITools.SetScaleXY(this.ShipIcon.cachedTransform, value, value2);
		UITools.SetScaleXY(this.OldShipIcon.cachedTransform, value, value2);
	}

	public override void Update()
	{
		base.Update();
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// Releases the ship texture that the Checked setter loads into Image.
		UITexturesManager.UnloadTexture(this.Image);
	}

	public override string GetPhaseDescription(int phase)
	{
		if (phase >= this.maxTypeIndex)
		{
			return base.GetPhaseDescription(phase);
		}
		return ((ArrowType)phase).ToString();
	}

	public override void OnPressCallback(bool bPressed)
	{
		base.OnPressCallback(bPressed);
		// Recolors only while animating, picking the selected tables while pressed.
		if (this.bAnimate)
		{
			this.updateColors();
		}
	}

	protected override void onPhaseChange()
	{
		base.onPhaseChange();
		this.updateColors();
	}

	protected override void changeSpriteDepth(UISprite sprite, int index)
	{
		// Background and arrow background rise one depth when checked and sink one otherwise, e.g.
		// 10 becomes 11 or 9; other layers take getDepthDelta.
		int num = 0;
		if (sprite == this.Background || sprite == this.ArrowBackground)
		{
			num = ((!this.Checked) ? -1 : 1);
		}
		else
		{
			num = this.getDepthDelta();
		}
		sprite.depth += num;
	}

	private void findLayers(UISprite sprite, int index)
	{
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

	private void updateColors()
	{
		// Checked or pressed picks the selected tables, and a quest object overrides only the
		// arrow color. The background color goes to Background, ArrowBackground and
		// ShipBackground, and the arrow color to Overlay and Arrow; ShipIcon is not tinted.
		Color color = (this.Checked || this.bPressed) ? this.SelectedBackgroundsColors[this.Phase] : this.BackgroundsColors[this.Phase];
		Color color2 = (this.Checked || this.bPressed) ? this.SelectedArrowsColors[this.Phase] : this.ArrowsColors[this.Phase];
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

	private void updateSpriteColor(UISprite sprite, Color color)
	{
		if (sprite != null)
		{
			// Keeps the sprite's current alpha so fades set through Alpha survive recoloring;
			// missing layers are skipped.
			color.a = sprite.color.a;
			sprite.color = color;
		}
	}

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
				// Farthest objects cannot be clicked and their sphere collider radius drops to
				// zero; leaving the mode restores sphereCollisionRadius.
				this.Clickable = !this.bFarthestObject;
				if (this.sphereCollision != null)
				{
					this.sphereCollision.radius = ((!this.bFarthestObject) ? this.sphereCollisionRadius : 0f);
				}
				if (this.bFarthestObject)
				{
					// Clearing Checked runs the override below, hiding the ship image and elite
					// mark. Then the farthest sprites for the current phase are set, and the two
					// unused layers get the dummy sprite.
					this.Checked = false;
					this.Background.spriteName = this.FarthestObjectBackgroundSpriteNames[this.Phase];
					this.Background.MakePixelPerfect();
					this.Arrow.spriteName = this.FarthestObjectArrowSpriteNames[this.Phase];
					this.Arrow.MakePixelPerfect();
					this.ArrowBackground.spriteName = "dummy";
					this.ArrowBackground.MakePixelPerfect();
					this.Overlay.spriteName = "dummy";
					this.Overlay.MakePixelPerfect();
				}
				else
				{
					// Leaving farthest mode rebuilds every layer through updateSprites.
					this.ForEachSprite(this.Contents, new UIComplexImageButton.ProcessSprite(this.updateSprites));
				}
				this.updateColors();
			}
		}
	}

	public float Alpha
	{
		get
		{
			// Reads Background alone; the setter applies the same alpha to all eight widgets.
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

	public float Angle
	{
		get
		{
			return this.cachedTransform.localEulerAngles.z;
		}
		set
		{
			// Each ship-related layer gets the opposite angle, so Angle 30 sets them to -30.
			UITools.SetRotationZ(this.cachedTransform, value);
			UITools.SetRotationZ(this.ShipBackground.cachedTransform, -value);
			UITools.SetRotationZ(this.ShipIcon.cachedTransform, -value);
			UITools.SetRotationZ(this.Image.cachedTransform, -value);
			UITools.SetRotationZ(this.EliteIcon.cachedTransform, -value);
			UITools.SetRotationZ(this.OldShipBackground.cachedTransform, -value);
			UITools.SetRotationZ(this.OldShipIcon.cachedTransform, -value);
		}
	}

	public bool Inverse
	{
		get
		{
			// True when the local forward axis points toward negative z, which the setter's
			// 180-degree Y rotation produces.
			return (this.cachedTransform.localRotation * Vector3.forward).z < 0f;
		}
		set
		{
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

	public bool IsElite
	{
		get
		{
			return this.bElite;
		}
		set
		{
			this.bElite = value;
			// The elite mark shows only while checked; the Checked setter applies it again.
			this.EliteIcon.Visible = (this.Checked && value);
		}
	}

	public float SquareAdditionalCollisionRadius
	{
		get
		{
			return this.squareAdditionalCollisionRadius;
		}
	}

	public string IconName
	{
		get
		{
			return this.iconName;
		}
		set
		{
			// The stored name is read only by the Checked setter, so set IconName before checking
			// the button; changing it while checked does not reload Image.
			this.iconName = value;
			this.SetLayerSprite(5, "dummy", "dummy", "dummy", "dummy", "dummy");
			if (!this.Disabled && this.bChecked)
			{
				this.ShipIcon.spriteName = "dummy";
			}
		}
	}

	public override bool Checked
	{
		get
		{
			return base.Checked;
		}
		set
		{
			// Base runs first so bChecked already holds the new value for the color and visibility
			// steps.
			base.Checked = value;
			this.updateColors();
			if (!this.bChecked)
			{
				this.Image.Visible = false;
				this.EliteIcon.Visible = false;
			}
			else
			{
				UITexturesManager.LoadTexture(this.Image, "Textures/" + UIQuality.GetPath(false) + "/Icons/Ships/", this.IconName, "noIcon", true);
				this.Image.MarkAsChangedLite();
				this.Image.Visible = true;
				this.EliteIcon.Visible = this.IsElite;
			}
		}
	}
}
