/*
 * Represents one day's reward slot in the bonus window. BonusWindow sets the slot's type, quality,
 * icon source and selection flags, then calls updatePhases, which turns those values into sprite
 * phases and visibility. The icon comes from one of three setters. An item and a reward each pick
 * a sprite, while an artifact part swaps to a texture loaded through UITexturesManager. Clicking
 * the slot shows an item tooltip, but only when an item is assigned and the tutorial does not
 * block the interface.
 */
using UnityEngine;

using System;

public class BonusWindowItem : MonoBehaviour
{
	public enum ItemTypes
	{
		EQUIPMENT = 0,
		SINGLE_CONSUMABLE = 1,
		MULTIPLE_CONSUMABLES = 2,
	}
	/// <summary>
	/// Values double as sprite phase indices for Frame, and the same holds for the other private
	/// enums with their sprites.
	/// </summary>
	private enum FrameTypes
	{
		EQUIPMENT_COMMON = 0,
		EQUIPMENT_ADVANCED = 1,
		EQUIPMENT_RARE = 2,

		CONSUMABLE_COMMON = 3,
		CONSUMABLE_ADVANCED = 4,
		CONSUMABLE_RARE = 5,

		SPECIAL = 6,
	}
	private enum LabelTypes
	{
		NORMAL = 0,
		SELECTED = 1,
	}
	private enum PlateTypes
	{
		EQUIPMENT_COMMON = 0,
		EQUIPMENT_ADVANCED = 1,
		EQUIPMENT_RARE = 2,

		CONSUMABLE_COMMON = 3,
		CONSUMABLE_ADVANCED = 4,
		CONSUMABLE_RARE = 5,

		SELECTED = 6,
	}
	private enum SelectionTypes
	{
		EQUIPMENT = 0,
		CONSUMABLE = 1,
	}

	public UISprite Frame;
	public UISprite Icon;
	public UISprite Plate;
	public UISprite CheckIcon;
	public UISprite SelectionSprite;
	public UISprite Arrow;

	public UITexture Image;

	public UILabel QuantityLabel;
	public UILabel DayLabel;

    BoxCollider collision;

	private Item item;
	public ItemTypes Type
	{
		get
		{
			return itemType;
		}
		set
		{
			itemType = value;
		}
	}
	private ItemTypes itemType;
	public ItemQuality Quality
	{
		get
		{
			return quality;
		}
		set
		{
			quality = value;
		}
	}
	private ItemQuality quality;
	public Item CurrentItem
	{
		get
		{
			return item;
		}
		set
		{
			item = value;
			// A null item shows the "dummy" sprite. The texture image is hidden because the sprite
			// is used instead.
			Icon.spriteName = (item != null) ? item.Icon : "dummy";

			Image.Visible = false;
		}
	}

	public Rewards.Reward CurrentReward
	{
		set
		{
			Image.Visible = false;

			if (value is Rewards.GameMoneyReward)
				Icon.spriteName = "Credits";
			else if (value is Rewards.RealMoneyReward)
				Icon.spriteName = "Real";
			else if (value is Rewards.ExperienceReward)
				Icon.spriteName = "Experience";
			else if (value is Rewards.ReputationReward)
			{
				Rewards.ReputationReward reputationReward = (Rewards.ReputationReward)value;
				// Reputation for any other race leaves the icon as it was.
				switch (reputationReward.Race)
				{
				case Races.Geredo:
					Icon.spriteName = "Fraction_Geredo_rep";
					break;
				case Races.Aury:
					Icon.spriteName = "Fraction_Auri_rep";
					break;
				}
			}
		}
	}

	public string ArtifactPartIcon
	{
		set
		{
			// Artifact parts are shown as a texture, so the sprite is blanked and the image made
			// visible.
			Icon.spriteName = "dummy";
			Image.Visible = true;

			UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath(false) + "/Icons/ArtifactParts/", value, null, true);
			Image.MarkAsChangedLite();
		}
	}

	public string Quantity
	{
		get
		{
			return QuantityLabel.text;
		}
		set
		{
			QuantityLabel.text = value;
		}
	}
	public string Day
	{
		get
		{
			return DayLabel.text;
		}
		set
		{
			DayLabel.text = value;
		}
	}

	public bool Selected
	{
		get
		{
			return bSelected;
		}
		set
		{
			bSelected = value;
		}
	}
	public bool Special
	{
		get
		{
			return bSpecial;
		}
		set
		{
			bSpecial = value;
		}
	}
	public bool InactiveBonus
	{
		get
		{
			return bInactiveBonus;
		}
		set
		{
			bInactiveBonus = value;
		}
	}

	public bool ShowArrow
	{
		get
		{
			return Arrow.Visible;
		}
		set
		{
			Arrow.Visible = value;
		}
	}
	public bool ShowDayLabel
	{
		get
		{
			return DayLabel.Visible;
		}
		set
		{
			DayLabel.Visible = value;
		}
	}
	public bool Visible
	{
		get
		{
			return bVisible;
		}
		set
		{
			bVisible = value;
			// Hides the slot by setting its widgets' alpha to 0 and shows it by setting alpha back
			// to 1, rather than deactivating anything.
			float tValue = bVisible ? 1.0f : 0.0f;
			Frame.alpha = tValue;
			Icon.alpha = tValue;
			Image.alpha = tValue;
			Plate.alpha = tValue;
			SelectionSprite.alpha = tValue;
			QuantityLabel.alpha = tValue;
			DayLabel.alpha = tValue;
		}
	}

	private bool bSelected;
	private bool bSpecial;
	private bool bInactiveBonus;
	private bool bVisible = true;
	
	private void Awake()
	{
		// The collider is stored for the tooltip call, which receives it together with the
		// transform.
		UICamera.AddEventsListener(gameObject, onEventCallback);
        collision = GetComponent<BoxCollider>();
	}
	private void OnDestroy()
	{
		UICamera.RemoveEventsListener(gameObject);
		UITexturesManager.UnloadTexture(Image);
	}

	private void onEventCallback(UICamera.EventType eventType, object data)
	{
		// Days showing a reward or an artifact part have no CurrentItem, so clicking them does
		// nothing.
		if (CurrentItem == null || TutorialController.TutorialMode || PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
			return;

		if (eventType == UICamera.EventType.ON_CLICK)
			UIGlobal.ShowInfoTooltip(transform, collision, false, true, CurrentItem, null);
	}

	public void updatePhases()
	{
		// The frame defaults to SPECIAL. It keeps that value for special items and for any quality
		// other than the three handled below.
		FrameTypes frameType = FrameTypes.SPECIAL;
		if (!bSpecial)
		{
			switch (Quality)
			{
			case ItemQuality.Advanced:
				frameType = (itemType == ItemTypes.EQUIPMENT) ? FrameTypes.EQUIPMENT_ADVANCED : FrameTypes.CONSUMABLE_ADVANCED;
				break;
			case ItemQuality.Common:
				frameType = (itemType == ItemTypes.EQUIPMENT) ? FrameTypes.EQUIPMENT_COMMON : FrameTypes.CONSUMABLE_COMMON;
				break;
			case ItemQuality.Rare:
				frameType = (itemType == ItemTypes.EQUIPMENT) ? FrameTypes.EQUIPMENT_RARE : FrameTypes.CONSUMABLE_RARE;
				break;
			}
		}

		// Selection overrides the quality-based plate and uses the SELECTED phase, 6.
		PlateTypes plateType = PlateTypes.SELECTED;
		if (!Selected)
		{
			switch (quality)
			{
			case ItemQuality.Advanced:
				plateType = (itemType == ItemTypes.EQUIPMENT) ? PlateTypes.EQUIPMENT_ADVANCED : PlateTypes.CONSUMABLE_ADVANCED;
				break;
			case ItemQuality.Common:
				plateType = (itemType == ItemTypes.EQUIPMENT) ? PlateTypes.EQUIPMENT_COMMON : PlateTypes.CONSUMABLE_COMMON;
				break;
			case ItemQuality.Rare:
				plateType = (itemType == ItemTypes.EQUIPMENT) ? PlateTypes.EQUIPMENT_RARE : PlateTypes.CONSUMABLE_RARE;
				break;
			}
		}

		Frame.Phase = (int)frameType;
		Plate.Phase = (int)plateType;

		// Earlier days that are no longer selected show a check icon, tinted to match their plate
		// phase.
		CheckIcon.Visible = InactiveBonus && !Selected;
		if (CheckIcon.Visible)
			CheckIcon.Phase = Plate.Phase;

		SelectionSprite.Phase = (itemType == ItemTypes.EQUIPMENT) ? (int)SelectionTypes.EQUIPMENT : (int)SelectionTypes.CONSUMABLE;
		DayLabel.Phase = Selected ? (int)LabelTypes.SELECTED : (int)LabelTypes.NORMAL;
		QuantityLabel.Phase = Selected ? (int)LabelTypes.SELECTED : (int)LabelTypes.NORMAL;

		SelectionSprite.Visible = Selected;
		// Only MULTIPLE_CONSUMABLES shows the plate and its quantity label.
		Plate.Visible = (itemType == ItemTypes.MULTIPLE_CONSUMABLES);
		QuantityLabel.Visible = (itemType == ItemTypes.MULTIPLE_CONSUMABLES);
	}
}
