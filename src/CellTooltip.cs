using System;
using UnityEngine;

// Token: 0x020000A9 RID: 169
public class CellTooltip : UIEquipmentButton
{
	// Token: 0x040004F0 RID: 1264
	public UISprite TopLeftArrow;

	// Token: 0x040004F1 RID: 1265
	public UISprite TopRightArrow;

	// Token: 0x040004F2 RID: 1266
	public UISprite BottomLeftArrow;

	// Token: 0x040004F3 RID: 1267
	public UISprite BottomRightArrow;

	// Token: 0x040004F4 RID: 1268
	public float XOffset;

	// Token: 0x040004F5 RID: 1269
	public float YOffset;

	// Token: 0x040004F6 RID: 1270
	public float InverseXOffset;

	// Token: 0x040004F7 RID: 1271
	public float InverseYOffset;

	// Token: 0x040004F8 RID: 1272
	public float BeltXOffset;

	// Token: 0x040004F9 RID: 1273
	public float BeltYOffset;

	// Token: 0x040004FA RID: 1274
	public float ModuleYOffset;

	// Token: 0x040004FC RID: 1276
	private float defaultItemXOffset;

	// Token: 0x040004FD RID: 1277
	private Vector3 oldCollisionSize = Vector3.zero;

	// Token: 0x06000606 RID: 1542 RVA: 0x000439B4 File Offset: 0x00041BB4
	public void SetVisibleArrow(bool bRight, bool bBottom)
	{
		// Exactly one corner arrow is visible, and the two flags choose which one.
		this.TopLeftArrow.Visible = (!bBottom && !bRight);
		this.TopRightArrow.Visible = (!bBottom && bRight);
		this.BottomLeftArrow.Visible = (bBottom && !bRight);
		this.BottomRightArrow.Visible = (bBottom && bRight);
		// The info button's phase follows the item's quality; when there is no current item it
		// uses Common.
		this.EquipmentPanel.InfoButton.Phase = ((int)((this.EquipmentPanel.CurrentItem != null) ? this.EquipmentPanel.CurrentItem.Quality : ItemQuality.Common));
	}

	// Token: 0x06000607 RID: 1543 RVA: 0x00043A33 File Offset: 0x00041C33
	public void SetIconXOffset(float offset)
	{
		// The offset is added to the icon x saved in Start, so calling this again replaces the
		// offset instead of adding to it.
		UITools.RepositionX(this.EquipmentPanel.EquipmentButton.ItemIcon.cachedTransform, this.defaultItemXOffset + offset, true);
	}

	// Token: 0x06000610 RID: 1552 RVA: 0x00043A7C File Offset: 0x00041C7C
	public override void skipAnimation()
	{
		this.EquipmentPanel.SkipAnimation();
		// Calling Update right after the skip shows the final state now, instead of waiting for
		// the next frame.
		this.EquipmentPanel.Update();
	}

	// Token: 0x06000611 RID: 1553 RVA: 0x00043A94 File Offset: 0x00041C94
	public override void Awake()
	{
		base.Awake();
		this.EquipmentPanel.ArtifactsClockIcon.Visible = false;
		this.EquipmentPanel.ArtifactsDurationLabel.Visible = false;
		this.Contents = null;
	}

	// Token: 0x06000613 RID: 1555 RVA: 0x00043AD5 File Offset: 0x00041CD5
	private void Start()
	{
		// This captures the icon's base x. Before Start runs, SetIconXOffset measures from 0.
		this.defaultItemXOffset = this.EquipmentPanel.EquipmentButton.ItemIcon.cachedTransform.localPosition.x;
	}

	// Token: 0x06000615 RID: 1557 RVA: 0x00043B04 File Offset: 0x00041D04
	public override void OnPressCallback(bool bPressed)
	{
		// Presses are ignored unless bAnimate is set. When OnPressAction is set it runs instead of
		// hiding the tooltip.
		if (this.bAnimate)
		{
			if (this.OnPressAction != null)
			{
				this.OnPressAction();
			}
			else
			{
				this.Visible = false;
			}
		}
	}

	// Token: 0x06000616 RID: 1558 RVA: 0x00043B3E File Offset: 0x00041D3E
	public override void OnDragCallback(GameObject draggedObject, Vector2 delta)
	{
	}

	// Token: 0x06000617 RID: 1559 RVA: 0x00043B40 File Offset: 0x00041D40
	private void ResetCollision()
	{
		// A zero-size collider takes no hits while the tooltip is hidden. The non-zero check keeps
		// a second call from storing zero as the old size.
		if (this.boxCollision != null && this.boxCollision.size != Vector3.zero)
		{
			this.oldCollisionSize = this.boxCollision.size;
			this.boxCollision.size = Vector3.zero;
		}
	}

	// Token: 0x06000618 RID: 1560 RVA: 0x00043B96 File Offset: 0x00041D96
	private void RestoreCollision()
	{
		// The old size is put back only if the collider is still zeroed, so a size set somewhere
		// else is kept.
		if (this.boxCollision != null && this.boxCollision.size == Vector3.zero)
		{
			this.boxCollision.size = this.oldCollisionSize;
		}
	}

	// Token: 0x170003F0 RID: 1008
	// (get) Token: 0x060005FF RID: 1535 RVA: 0x000438C7 File Offset: 0x00041AC7
	// (set) Token: 0x06000600 RID: 1536 RVA: 0x000438CF File Offset: 0x00041ACF
	public Action OnPressAction { get; set; }

	// Token: 0x170003F1 RID: 1009
	// (get) Token: 0x06000601 RID: 1537 RVA: 0x000438D8 File Offset: 0x00041AD8
	// (set) Token: 0x06000602 RID: 1538 RVA: 0x000438E5 File Offset: 0x00041AE5
	public override bool Visible
	{
		get
		{
			return this.EquipmentPanel.Visible;
		}
		set
		{
			// Collider, animation and clickability changes happen only when visibility actually
			// changes.
			if (this.EquipmentPanel.Visible != value)
			{
				if (value)
				{
					this.RestoreCollision();
				}
				else
				{
					this.ResetCollision();
				}
				this.EquipmentPanel.InfoButton.skipAnimation();
				this.EquipmentPanel.ActionButton.skipAnimation();
				this.EquipmentPanel.InfoButton.Clickable = value;
				this.EquipmentPanel.ActionButton.Clickable = value;
				this.EquipmentPanel.Visible = value;
			}
			// This runs on every set, even when visibility stays the same.
			this.EquipmentPanel.ForceActionButtonState(true);
		}
	}
}
