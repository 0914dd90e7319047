/*
 * Tooltip that reuses an equipment button's panel to show one item, with a corner arrow and an
 * info button whose phase follows item quality. Its Visible property drives the panel. On hiding
 * it shrinks the box collider to zero size, and on showing it restores the saved size. A press
 * hides the tooltip unless OnPressAction is set, and dragging does nothing.
 */
using System;
using UnityEngine;

public class CellTooltip : UIEquipmentButton
{
	public UISprite TopLeftArrow;

	public UISprite TopRightArrow;

	public UISprite BottomLeftArrow;

	public UISprite BottomRightArrow;

	public float XOffset;

	public float YOffset;

	public float InverseXOffset;

	public float InverseYOffset;

	public float BeltXOffset;

	public float BeltYOffset;

	public float ModuleYOffset;

	private float defaultItemXOffset;

	private Vector3 oldCollisionSize = Vector3.zero;

	public void SetVisibleArrow(bool bRight, bool bBottom)
	{
		this.TopLeftArrow.Visible = (!bBottom && !bRight);
		this.TopRightArrow.Visible = (!bBottom && bRight);
		this.BottomLeftArrow.Visible = (bBottom && !bRight);
		this.BottomRightArrow.Visible = (bBottom && bRight);
		// With no current item the info button falls back to the Common quality phase.
		this.EquipmentPanel.InfoButton.Phase = ((int)((this.EquipmentPanel.CurrentItem != null) ? this.EquipmentPanel.CurrentItem.Quality : ItemQuality.Common));
	}

	public void SetIconXOffset(float offset)
	{
		// Adds the offset to the icon X recorded in Start rather than to the current X, e.g. 12 +
		// 5 = 17 on every call with offset 5.
		UITools.RepositionX(this.EquipmentPanel.EquipmentButton.ItemIcon.cachedTransform, this.defaultItemXOffset + offset, true);
	}

	public override void skipAnimation()
	{
		this.EquipmentPanel.SkipAnimation();
		this.EquipmentPanel.Update();
	}

	public override void Awake()
	{
		base.Awake();
		this.EquipmentPanel.ArtifactsClockIcon.Visible = false;
		this.EquipmentPanel.ArtifactsDurationLabel.Visible = false;
		this.Contents = null;
	}

	private void Start()
	{
		this.defaultItemXOffset = this.EquipmentPanel.EquipmentButton.ItemIcon.cachedTransform.localPosition.x;
	}

	public override void OnPressCallback(bool bPressed)
	{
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

	public override void OnDragCallback(GameObject draggedObject, Vector2 delta)
	{
	}

	private void ResetCollision()
	{
		// Saves the size only when it is not already zero, so hiding twice does not overwrite the
		// saved size with zero.
		if (this.boxCollision != null && this.boxCollision.size != Vector3.zero)
		{
			this.oldCollisionSize = this.boxCollision.size;
			this.boxCollision.size = Vector3.zero;
		}
	}

	private void RestoreCollision()
	{
		// Restores only a collapsed collider, so a size changed while visible is kept.
		if (this.boxCollision != null && this.boxCollision.size == Vector3.zero)
		{
			this.boxCollision.size = this.oldCollisionSize;
		}
	}

	public Action OnPressAction { get; set; }

	public override bool Visible
	{
		get
		{
			return this.EquipmentPanel.Visible;
		}
		set
		{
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
			// Runs on every assignment, even when visibility did not change.
			this.EquipmentPanel.ForceActionButtonState(true);
		}
	}
}
